/*
 * Stores one PLY property column of a fixed numeric type and converts it to and from ASCII tokens
 * or raw bytes. The generic base keeps the values in a list and owns the cursor logic. Each
 * subclass supplies only the per-type parse, format and byte conversion. Reading appends one value
 * per call. Writing walks the same list with one position shared by ToText and ToBinary, so the
 * column is written once, in one format, before it runs out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Dental.Utils;

namespace Dental.VisLibPP.FileFormats;

public abstract class ScalarPLYProperty<T> : ITypedPLYProperty<T> where T : struct
{
    private readonly List<T> _data = new List<T>();
    public string Name       { get; set; }
    /// <summary>
    /// Bytes per value in binary data, for example 4 for float. FromBinary bounds-checks against it
    /// and advances by it, so it must match the type.
    /// </summary>
    public int    ItemSize   { get; set; }
    public int    IndexSize  { get; set; }
    public List<T> Data => _data;
    /// <summary>
    /// Write cursor shared by ToText and ToBinary; it only moves forward, and nothing here resets
    /// it.
    /// </summary>
    private int _position;
    public Type ItemType  => typeof(T);
    /// <summary>
    /// A scalar has no list-length prefix, so there is no index type.
    /// </summary>
    public Type IndexType => typeof(void);
    protected abstract T?   FromTextImpl(string s);
    protected abstract void ToTextImpl(T val, StringBuilder sb);
    /// <summary>
    /// The index advances even when the text fails to parse; a bad token raises a FormatException
    /// rather than leaving this column one entry short.
    /// </summary>
    public void FromText(string[] s, ref   int    index)
    {
        var value = FromTextImpl(s[index++]);
        if (!value.HasValue)
        {
            throw new FormatException("Invalid value for property " + Name + ": " + s[index - 1]);
        }
        _data.Add(value.Value);
    }

    /// <summary>
    /// Appends only the next value, with no separators, and does nothing once every value has been
    /// written.
    /// </summary>
    public void ToText(StringBuilder sb)
    {
        if (_position >= _data.Count)
        {
            return;
        }
        ToTextImpl(_data[_position++], sb);
    }

    protected abstract T    FromBinaryImpl(byte[] a, int    idx);
    protected abstract void ToBinaryImpl(List<byte> dst, T src);
    
    /// <summary>
    /// If fewer than ItemSize bytes remain, nothing is added and idx stays where it is. A truncated
    /// buffer therefore leaves the column short without an error, unlike the text path.
    /// </summary>
    public void FromBinary(byte[] array, ref int idx)
    {
        var size = ItemSize;
        if (idx + size > array.Length)
        {
            return;
        }
        _data.Add(FromBinaryImpl(array, idx));
        idx += size;
    }
    
    public void ToBinary(List<byte> dst)
    {
        if (_position >= _data.Count)
        {
            return;
        }
        ToBinaryImpl(dst, _data[_position++]);
    }
}

public class Int8ScalarPlyProperty : ScalarPLYProperty<sbyte>
{
    protected override sbyte? FromTextImpl(string s)
    { 
        return Conversions.AsInt8(s);
    }
    
    protected override void ToTextImpl(sbyte val, StringBuilder sb)
    {
        sb.Append(val);
    }
    
    /// <summary>
    /// The raw byte is reinterpreted, so 0xFF reads as -1 and is written back as 0xFF.
    /// </summary>
    protected override sbyte FromBinaryImpl(byte[] a, int    idx)
    {
        return (sbyte) a[idx];
    }
    protected override void ToBinaryImpl(List<byte> dst, sbyte src)
    {
        dst.Add((byte) src);
    }
}

public class UInt8ScalarPlyProperty : ScalarPLYProperty<byte>
{
    protected override byte? FromTextImpl(string s)
    { 
        return Conversions.AsUInt8(s);
    }
    
    protected override void ToTextImpl(byte val, StringBuilder sb)
    {
        sb.Append(val);
    }
    
    protected override byte FromBinaryImpl(byte[] a, int    idx)
    {
        return a[idx];
    }
    protected override void ToBinaryImpl(List<byte> dst, byte src)
    {
        dst.Add(src);
    }
}

public class Int16ScalarPlyProperty : ScalarPLYProperty<short>
{
    protected override short? FromTextImpl(string s)
    { 
        return Conversions.AsInt16(s);
    }
    
    protected override void ToTextImpl(short val, StringBuilder sb)
    {
        sb.Append(val);
    }
    
    /// <summary>
    /// BitConverter uses the machine's byte order, both here and in the other multi-byte columns,
    /// so binary data is read in the order the running machine uses.
    /// </summary>
    protected override short FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToInt16(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, short src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}

public class UInt16ScalarPlyProperty : ScalarPLYProperty<ushort>
{
    protected override ushort? FromTextImpl(string s)
    { 
        return Conversions.AsUInt16(s);
    }
    
    protected override void ToTextImpl(ushort val, StringBuilder sb)
    {
        sb.Append(val);
    }
    protected override ushort FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToUInt16(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, ushort src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}

public class Int32ScalarPlyProperty : ScalarPLYProperty<int>
{
    protected override int? FromTextImpl(string s)
    { 
        return Conversions.AsInt32(s);
    }
    
    protected override void ToTextImpl(int val, StringBuilder sb)
    {
        sb.Append(val);
    }
    
    protected override int FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToInt32(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, int src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}

public class UInt32ScalarPlyProperty : ScalarPLYProperty<uint>
{
    protected override uint? FromTextImpl(string s)
    { 
        return Conversions.AsUInt32(s);
    }
    
    protected override void ToTextImpl(uint val, StringBuilder sb)
    {
        sb.Append(val);
    }
    
    protected override uint FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToUInt32(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, uint src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}

public class Float32ScalarPlyProperty : ScalarPLYProperty<float>
{
    protected override float? FromTextImpl(string s)
    { 
        return Conversions.AsFloat32(s);
    }
    
    protected override void ToTextImpl(float val, StringBuilder sb)
    {
        // Values are formatted with the invariant culture, so the decimal separator is always a
        // period.
        sb.Append(val.ToString(CultureInfo.InvariantCulture));
    }
    
    protected override float FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToSingle(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, float src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}

public class Float64ScalarPlyProperty : ScalarPLYProperty<double>
{
    protected override double? FromTextImpl(string s)
    { 
        return Conversions.AsFloat64(s);
    }
    
    protected override void ToTextImpl(double val, StringBuilder sb)
    {
        sb.Append(val.ToString(CultureInfo.InvariantCulture));
    }
    
    protected override double FromBinaryImpl(byte[] a, int    idx)
    {
        return BitConverter.ToDouble(a, idx);
    }
    protected override void ToBinaryImpl(List<byte> dst, double src)
    {
        dst.AddRange(BitConverter.GetBytes(src));
    }
}
