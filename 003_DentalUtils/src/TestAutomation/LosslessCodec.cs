using Dental.Utils.Core;

namespace Dental.Utils.TestAutomation;

/// <summary>
/// Provides a generic way to Convert a specific variable into a string and back (with no loss).
/// </summary>
public class LosslessCodec<T> : ILosslessCodec
{
    /// <summary>
    /// Reserved token for null. The C and N variants match it case-insensitively, so a value whose
    /// own text is "null" would read back as null.
    /// </summary>
    public const string Null = "null";
    public const string Default = "default";
    
    public readonly Func<T, string> Convert;
    public readonly Func<string, T> ConvertBack;

    public LosslessCodec(Func<T, string> convert, Func<string, T> convertBack)
    {
        Convert = convert;
        ConvertBack = convertBack;
    }

    public Type OperationalType => typeof(T);
}

/// <summary>
/// This class is used for reference types.
/// </summary>
public class LosslessCodecC<T> : LosslessCodec<T?>
    where T: class
{
    /// <summary>
    /// Null is checked before the user delegate in both directions, so 'convert' never sees null.
    /// </summary>
    public LosslessCodecC(Func<T, string> convert, Func<string, T?> convertBack) 
        : base( o => o == null ? Null : convert(o),
            s => string.Equals(s, Null, StringComparison.OrdinalIgnoreCase) ? default : convertBack(s)  
        )
    {
    }
}

/// <summary>
/// This class is used for numeral value types.
/// </summary>
public class LosslessCodecS<T> : LosslessCodec<T>
    where T: struct
{
    public LosslessCodecS(Func<T, string> convert, Func<string, T> convertBack) : base(convert, convertBack) { }
}

/// <summary>
/// This class is used for this one special reference type: 'string', throwing null into the mix.
/// </summary>
public class LosslessCodecString: LosslessCodecC<string>
{
    /// <summary>
    /// Null is written as "null" by LosslessCodecC and reads back as null; empty text encodes as
    /// "default" and decodes to an empty string. Other text is Base64, which keeps '?' separators
    /// out of the payload.
    /// </summary>
    public LosslessCodecString() : base(a => string.IsNullOrEmpty(a) ? Default : a.EncodeBase64(), 
        s => string.Equals(s, Default, StringComparison.OrdinalIgnoreCase) 
            ? string.Empty : s.DecodeBase64()) { }
}

/// <summary>
/// Utility class that will provide a LosslessCodec for optional values ('T?') by extending
/// the non-nullable one given, and that will also provide support for nullability. All that using 'null'.
/// </summary>
public class LosslessCodecN<T> : LosslessCodec<T?>
    where T: struct
{
    /// <summary>
    /// Wraps a non-nullable codec so that null becomes the "null" token. Any other text goes to the
    /// inner codec.
    /// </summary>
    public LosslessCodecN(LosslessCodec<T> origin) : this (
        v => v != null ? origin.Convert(v.Value) : LosslessCodec<T?>.Null,
        s => string.Equals(s, LosslessCodec<T?>.Null, StringComparison.OrdinalIgnoreCase)? null : origin.ConvertBack(s)
    ) { }
    
    public LosslessCodecN(Func<T?, string> convert, Func<string, T?> convertBack) : base(convert, convertBack) { }
}

/// <summary>
/// Used to register codecs dynamically, using a NullableLosslessCodec templated registration function.
/// Usage is:
/// NullableLosslessStringification&lt;double&gt;.RegisterCodec(
///     x => x.ToHexString(), s => s.AsHexDouble() ?? 0, out var cps, out var cpsn
/// );
/// RegisterCodec(cps);
/// RegisterCodec(cpsn);
/// </summary>
public static class NullableLosslessStringification<T> where T: struct
{
    /// <summary>
    /// Builds the plain codec and the T? codec from one pair of delegates, so both share the same
    /// text format.
    /// </summary>
    public static void RegisterCodec(Func<T, string> convert, Func<string, T> convertBack, 
        out LosslessCodecS<T> codec, out LosslessCodecN<T> nullableCodec)
    {
        codec = new LosslessCodecS<T>(convert, convertBack);
        nullableCodec = new LosslessCodecN<T>(codec);
    }
}
