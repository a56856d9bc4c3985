/*
 * A two-component decimal value type with exact component-wise equality, hashing, integer scaling
 * and an explicit narrowing cast to the single-precision Vector2.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Dental.VisLibPP.Core;

public struct Decimal2
{
    public decimal X;
    public decimal Y;

    public Decimal2(decimal x, decimal y) { X = x; Y = y; }

    public override string ToString()=> string.Format("({0},{1})", X, Y);
    [MethodImpl(MethodImplOptions.AggressiveInlining)] public bool Equals(ref Decimal2 other)=> other.X == X && other.Y == Y;
    [MethodImpl(MethodImplOptions.AggressiveInlining)] public bool Equals(Decimal2 other)=> Equals(ref other);
    public override bool Equals(object? obj)=> obj is Decimal2 other && Equals(ref other);

    /// <summary>
    /// The X hash is multiplied before the XOR, so swapped pairs such as (1,2) and (2,1) usually
    /// hash apart. The unchecked block lets that product wrap instead of throwing.
    /// </summary>
    public override int GetHashCode(){ unchecked { return (X.GetHashCode() * 397) ^ Y.GetHashCode(); } }

    public static Decimal2 operator *(Decimal2 value, int scale)=> new (value.X * scale, value.Y * scale);

    [MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool operator ==(Decimal2 left, Decimal2 right)=> left.Equals(ref right);
    [MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool operator !=(Decimal2 left, Decimal2 right)=> !left.Equals(ref right);

    public static readonly Decimal2 Zero = new Decimal2(0,0);

    /// <summary>
    /// Each decimal is cast to float, so digits beyond roughly seven significant places are lost.
    /// </summary>
    public static explicit operator Vector2(Decimal2 value)=>new((float)value.X, (float)value.Y);
}
