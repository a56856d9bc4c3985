using System.Collections.Concurrent;
using Dental.Utils.Core;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// This class provides the registry and the means to perform flat and reversible operations
/// on types like 'double', 'float' or 'string'. It is needed in the
/// application managing test automation.
/// 
/// To register new codecs and make them accessible, use the following example:
/// 
/// NullableLosslessStringification&lt;double&gt;.RegisterCodec(
///     x => x.ToHexString(), s => s.AsHexDouble() ?? 0,
///     out var cps, out var cpsn
/// );
///
/// RegisterCodec(cps);
/// RegisterCodec(cpsn);
///
/// Where 'cps' allows to serialize a double variable into a string, AND CONVERT IT BACK at a
/// later stage. On the other hand, 'cpsn' does the same for *nullable* double variables ('double?').
/// 
/// Note that 'LosslessStringification' is a singleton accessed via:
/// LosslessStringification.Instance.
/// </summary>
[Singleton]
public class LosslessStringification
{
    /// <summary>
    /// Keyed by exact runtime type. T and T? are distinct keys, which is why each pair is
    /// registered twice.
    /// </summary>
    private readonly ConcurrentDictionary<Type, ILosslessCodec> _codecs = new();
    
    public readonly LosslessCodecString StringCodec;
    
    public readonly LosslessCodecS<long> LongCodec;
    public readonly LosslessCodecS<double> DoubleCodec;
    public readonly LosslessCodecS<int> IntCodec;
    
    private LosslessStringification()
    {
        StringCodec = new LosslessCodecString();
        RegisterCodec(StringCodec);
        
        // Bool is encoded as "1" or "0". Any other text reads back as false.
        NullableLosslessStringification<bool>.RegisterCodec(
            a => a ? "1" : "0", s => s == "1",
            out var cb, out var cbn
        );
        
        RegisterCodec(cb);
        RegisterCodec(cbn);
        
        // Integer parsers fall back to 0 on unparsable text, so corrupted input becomes 0 and does
        // not throw.
        NullableLosslessStringification<byte>.RegisterCodec(
            a => a.ToString(), s => s.AsByte() ?? 0,
            out var cu, out var cun
        );
        
        RegisterCodec(cu);
        RegisterCodec(cun);
        
        NullableLosslessStringification<sbyte>.RegisterCodec(
            a => a.ToString(), s => s.AsSByte() ?? 0,
            out var cus, out var cusn
        );
        
        RegisterCodec(cus);
        RegisterCodec(cusn);
        
        NullableLosslessStringification<short>.RegisterCodec(
            a => a.ToString(), s => s.AsInt16() ?? 0,
            out var s1, out var s1n
        );
        
        RegisterCodec(s1);
        RegisterCodec(s1n);
        
        NullableLosslessStringification<ushort>.RegisterCodec(
            a => a.ToString(), s => s.AsUShort() ?? 0,
            out var s2, out var s2n
        );
        
        RegisterCodec(s2);
        RegisterCodec(s2n);
        
        NullableLosslessStringification<int>.RegisterCodec(
            a => a.ToString(), s => s.AsInt32() ?? 0,
            out IntCodec, out var s4n
        );
        
        RegisterCodec(IntCodec);
        RegisterCodec(s4n);
        
        NullableLosslessStringification<uint>.RegisterCodec(
            a => a.ToString(), s => s.AsUInt32() ?? 0,
            out var s4, out var s4u
        );
        
        RegisterCodec(s4);
        RegisterCodec(s4u);
        
        NullableLosslessStringification<long>.RegisterCodec(
            a => a.ToString(), s => s.AsLong() ?? 0,
            out LongCodec, out var s8n
        );
        
        RegisterCodec(LongCodec);
        RegisterCodec(s8n);
        
        NullableLosslessStringification<ulong>.RegisterCodec(
            a => a.ToString(), s => s.AsULong() ?? 0,
            out var s8, out var s8u
        );
        
        RegisterCodec(s8);
        RegisterCodec(s8u);
        
        // Floating-point types use hex text so every bit pattern round-trips. Decimal ToString
        // would not guarantee that.
        NullableLosslessStringification<float>.RegisterCodec(
            a => a.ToHexString(), s => s.AsHexFloat() ?? 0,
            out var cps, out var cpsn
        );
        
        RegisterCodec(cps);
        RegisterCodec(cpsn);
        
        NullableLosslessStringification<double>.RegisterCodec(
            a => a.ToHexString(), s => s.AsHexDouble() ?? 0,
            out DoubleCodec, out var cpsd
        );
        
        RegisterCodec(DoubleCodec);
        RegisterCodec(cpsd);
        
        // Unparsable GUID text becomes Guid.Empty.
        NullableLosslessStringification<Guid>.RegisterCodec(
            a => a.ToString(), s => Guid.TryParse(s, out var g) ? g : Guid.Empty,
            out var cpsg, out var cpsgn
        );
        
        RegisterCodec(cpsg);
        RegisterCodec(cpsgn);
    }

    /// <summary>
    /// TryAdd keeps the first codec registered for a type. Later registrations for the same type
    /// are silently ignored.
    /// </summary>
    public void RegisterCodec(ILosslessCodec codec) => _codecs.TryAdd(codec.OperationalType, codec);

    public LosslessCodec<T>? GetCodec<T>()
    {
        var type = typeof(T);

        if (_codecs.TryGetValue(type, out var codec))
            return codec as LosslessCodec<T>;
        
        // Enums without a registered codec get one built on demand. Every other type returns null.
        if (!type.IsEnum)
            return null;
        
        // Enums are stored by name inside the string codec, so renaming an enum member breaks
        // older recordings.
        var enumCodec = new LosslessCodec<T>(
            a => StringCodec.Convert(a?.ToString() ?? string.Empty),
            s => StringCodec.ConvertBack(s).AsEnumFixed<T>()
            );
        
        // Concurrent first calls may each build a codec. TryAdd keeps one, but each caller gets
        // back the codec it built itself.
        _codecs.TryAdd(type, enumCodec);
        
        return enumCodec;
    }
    
    public static LosslessStringification Instance => Nested.SingletonInstance;

    private class Nested
    {
        /// <summary>
        /// The explicit static constructor makes the singleton's creation lazy, so it happens on
        /// first access to Instance.
        /// </summary>
        static Nested() { }

        internal static readonly LosslessStringification SingletonInstance = new();
    }
}
