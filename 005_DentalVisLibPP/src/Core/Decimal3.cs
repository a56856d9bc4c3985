using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Dental.VisLibPP.Core
{
    /// <summary>
    /// Mutable 3D vector of exact decimals. Arithmetic is exact within decimal range, overflow
    /// throws OverflowException, and division rounds past 28 digits.
    /// </summary>
    public struct Decimal3 : IEquatable<Decimal3>, IFormattable
    {
        /// <summary>The X component of the vector.</summary>

        public decimal X;
        /// <summary>The Y component of the vector.</summary>

        public decimal Y;
        /// <summary>The Z component of the vector.</summary>

        public decimal Z;

        /// <summary>
        /// default gives (0,0,0) because decimal defaults to zero.
        /// </summary>
        public static readonly Decimal3 Zero = new();
        public static readonly Decimal3 UnitX = new (decimal.One, decimal.Zero, decimal.Zero);
        public static readonly Decimal3 UnitY = new (decimal.Zero, decimal.One, decimal.Zero);
        public static readonly Decimal3 UnitZ = new(decimal.Zero, decimal.Zero, decimal.One);
        public static readonly Decimal3 One = new (decimal.One, decimal.One, decimal.One);

        /// <summary>Constructs a vector whose elements are all the single specified value.</summary>
        public Decimal3(decimal value) { X = value; Y = value; Z = value; }

        /// <summary>Constructs a new instance from the specified values.</summary>
        public Decimal3(decimal x, decimal y, decimal z) { X = x; Y = y; Z = z; }

        /// <summary>Constructs a new instance from the specified sequence of values.</summary>
        public Decimal3(decimal[] values)
        {
            // Both checks run before any field is set, so bad input never yields a partial vector.
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (values.Length != 3) throw new ArgumentOutOfRangeException(nameof(values), "There must be three and only three input values for Decimal3.");
            X = values[0];  Y = values[1];  Z = values[2];
        }

        /// <summary>Allows indexed access to the x-, y-, and z-components of this instance.</summary>
        /// <param name="index">The zero-based index of the component to access: 0 = <see cref="X"/>, 1 = <see cref="Y"/>, 2 = <see cref="Z"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the <paramref name="index"/> is out of the range [0, 2].</exception>
        public decimal this[int index]
        {
            // Only indices 0 to 2 are valid; any other index throws for both get and set.
            get { switch (index) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new ArgumentOutOfRangeException(nameof(index), "Indices for Decimal3 run from 0 to 2, inclusive."); } }
            set { switch (index) { case 0: X = value; return; case 1: Y = value; return; case 2: Z = value; return; default: throw new ArgumentOutOfRangeException(nameof(index), "Indices for Decimal3 run from 0 to 2, inclusive."); } }
        }

        /// <summary>Copies this instance into a new array.</summary>
        /// <returns>A decimal array containing the individual X, Y, and Z components of this value.</returns>
        public decimal[] ToArray() => new[]{X,Y,Z};

        /// <summary>Performs vector addition on <paramref name="left"/> and <paramref name="right"/>, storing the result of the addition in <paramref name="result"/>.</summary>
        public static void Add(ref Decimal3 left, ref Decimal3 right, out Decimal3 result) { result = new Decimal3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }
        /// <summary>Performs vector addition on <paramref name="left"/> and <paramref name="right"/>.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Add(Decimal3 left, Decimal3 right) { return new Decimal3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }

        /// <summary>Subtracts the right vector from the left vector.</summary>
        public static void Subtract(ref Decimal3 left, ref Decimal3 right, out Decimal3 result) { result = new Decimal3(left.X - right.X, left.Y - right.Y, left.Z - right.Z); }
        /// <summary>Subtracts the right vector from the left vector.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Subtract(Decimal3 left, Decimal3 right) { return new Decimal3(left.X - right.X, left.Y - right.Y, left.Z - right.Z); }

        /// <summary>Scales a vector by the given value.</summary>
        public static void Multiply(ref Decimal3 value, int scale, out Decimal3 result) { result = new Decimal3(value.X * scale, value.Y * scale, value.Z * scale); }
        /// <summary>Scales a vector by the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Multiply(Decimal3 value, int scale) { return new Decimal3(value.X * scale, value.Y * scale, value.Z * scale); }

        /// <summary>Modulates a vector by another.</summary>
        public static void Modulate(ref Decimal3 left, ref Decimal3 right, out Decimal3 result) { result = new Decimal3(left.X * right.X, left.Y * right.Y, left.Z * right.Z); }
        /// <summary>Modulates a vector by another.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Modulate(Decimal3 left, Decimal3 right) { return new Decimal3(left.X * right.X, left.Y * right.Y, left.Z * right.Z); }

        /// <summary>Divides a vector by the given value.</summary>
        public static void Divide(ref Decimal3 value, int scale, out Decimal3 result) { result = new Decimal3(value.X / scale, value.Y / scale, value.Z / scale); }
        /// <summary>Divides a vector by the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Divide(Decimal3 value, int scale) { return new Decimal3(value.X / scale, value.Y / scale, value.Z / scale); }

        /// <summary>Reverses the direction of the given vector.</summary>
        /// <remarks>Negates all the elements in a given vector.</remarks>
        public static void Negate(ref Decimal3 value, out Decimal3 result) { result = new Decimal3(-value.X, -value.Y, -value.Z); }
        /// <summary>Reverses the direction of the given vector.</summary>
        /// <remarks>Negates all the elements in a given vector.</remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Negate(Decimal3 value) { return new Decimal3(-value.X, -value.Y, -value.Z); }

        /// <summary>Restricts a vector between a min and max value.</summary>
        public static void Clamp(ref Decimal3 value, ref Decimal3 min, ref Decimal3 max, out Decimal3 result)
        {
            // Each axis is capped at max and then raised to min, so min wins when min is greater
            // than max. For example, x=5, min=7, max=3 gives 7.
            var x = value.X;
            var cappedX = x > max.X ? max.X : x;
            var clampedX = cappedX < min.X ? min.X : cappedX;

            var y = value.Y;
            var cappedY = y > max.Y ? max.Y : y;
            var clampedY = cappedY < min.Y ? min.Y : cappedY;

            var z = value.Z;
            var cappedZ = z > max.Z ? max.Z : z;
            var clampedZ = cappedZ < min.Z ? min.Z : cappedZ;

            result = new Decimal3(clampedX, clampedY, clampedZ);
        }

        /// <summary>Restricts a vector between a min and max value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Clamp(Decimal3 value, Decimal3 min, Decimal3 max)
        {
            // The by-value overload copies its arguments, so the ref overload cannot alter the
            // caller's vectors.
            Clamp(ref value, ref min, ref max, out var result);
            return result;
        }

        /// <summary>Returns a <see cref="Decimal3"/> vector containing the largest components of the specified vectors.</summary>
        public static void Max(ref Decimal3 left, ref Decimal3 right, out Decimal3 result) { result.X = left.X > right.X ? left.X : right.X; result.Y = left.Y > right.Y ? left.Y : right.Y; result.Z = left.Z > right.Z ? left.Z : right.Z; }
        /// <summary>Returns a <see cref="Decimal3"/> vector containing the largest components of the specified vectors.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Max(Decimal3 left, Decimal3 right) { Max(ref left, ref right, out var result); return result; }

        /// <summary>Returns a <see cref="Decimal3"/> vector containing the smallest components of the specified vectors.</summary>
        public static void Min(ref Decimal3 left, ref Decimal3 right, out Decimal3 result) { result.X = left.X < right.X ? left.X : right.X; result.Y = left.Y < right.Y ? left.Y : right.Y; result.Z = left.Z < right.Z ? left.Z : right.Z; }
        /// <summary>Returns a <see cref="Decimal3"/> vector containing the smallest components of the specified vectors.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 Min(Decimal3 left, Decimal3 right) { Min(ref left, ref right, out var result); return result; }

        /// <summary>Adds two vectors.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator +(Decimal3 left, Decimal3 right) { return new Decimal3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }
        /// <summary>Returns the given vector unchanged.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator +(Decimal3 value) { return value; }

        /// <summary>Subtracts two vectors.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator -(Decimal3 left, Decimal3 right) { return new Decimal3(left.X - right.X, left.Y - right.Y, left.Z - right.Z); }
        /// <summary>Reverses the direction of a given vector.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator -(Decimal3 value) { return new Decimal3(-value.X, -value.Y, -value.Z); }

        /// <summary>Scales a vector by the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator *(int scale, Decimal3 value) { return new Decimal3(value.X * scale, value.Y * scale, value.Z * scale); }

        /// <summary>Scales a vector by the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator *(Decimal3 value, int scale) { return new Decimal3(value.X * scale, value.Y * scale, value.Z * scale); }

        /// <summary>Divides a vector by the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Decimal3 operator /(Decimal3 value, int scale) { return new Decimal3(value.X / scale, value.Y / scale, value.Z / scale); }

        /// <summary>Returns a boolean indicating whether the two given vectors are equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Decimal3 left, Decimal3 right) { return left.Equals(ref right); }

        /// <summary>Returns a boolean indicating whether the two given vectors are not equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Decimal3 left, Decimal3 right) { return !left.Equals(ref right); }

        /// <summary>Returns a <see cref="string"/> that represents this instance.</summary>
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
        /// <summary>Returns a <see cref="string"/> that represents this instance using the specified format to format individual elements.</summary>
        public string ToString(string format) => format == null ? ToString() : string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X.ToString(format,CultureInfo.CurrentCulture), Y.ToString(format,CultureInfo.CurrentCulture), Z.ToString(format,CultureInfo.CurrentCulture));
        /// <summary>Returns a <see cref="string"/> that represents this instance using the specified format provide to format individual elements.</summary>
        public string ToString(IFormatProvider formatProvider) => string.Format(formatProvider, "X:{0} Y:{1} Z:{2}", X, Y, Z);
        /// <summary>Returns a <see cref="string"/> that represents this instance using the specified format and format provider to format individual elements.</summary>
        public string ToString(string format, IFormatProvider formatProvider) => format == null ? ToString(formatProvider) : string.Format(formatProvider, "X:{0} Y:{1} Z:{2}", X.ToString(format,formatProvider), Y.ToString(format,formatProvider), Z.ToString(format,formatProvider));

        /// <summary>Returns a unique hash code for this <see cref="Decimal3"/> instance.</summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()=>(((X.GetHashCode() * 397) ^ Y.GetHashCode()) * 397) ^ Z.GetHashCode();

        /// <summary>Returns a boolean indicating whether the given <see cref="Decimal3"/> is equal to this <see cref="Decimal3"/> instance.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ref Decimal3 other) => other.X == X && other.Y == Y && other.Z == Z;

        /// <summary>Returns a boolean indicating whether the given <see cref="Decimal3"/> is equal to this <see cref="Decimal3"/> instance.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Decimal3 other) => Equals(ref other);

        /// <summary>Returns a boolean indicating whether the given Object is equal to this <see cref="Decimal3"/> instance.</summary>
        /// <param name="value">The Object to compare against.</param>
        /// <returns>True if the Object is equal to this <see cref="Decimal3"/> instance; False otherwise.</returns>
        public override bool Equals(object value) => value is Decimal3 v && Equals(ref v);


        /// <summary>
        /// Throws like the array constructor on a null array or a length other than 3, even though
        /// the conversion is implicit.
        /// </summary>
        public static implicit operator Decimal3(decimal[] input)=>new (input);
        /// <summary>
        /// Each conversion allocates a new three-element array.
        /// </summary>
        public static implicit operator decimal[](Decimal3 input)=>input.ToArray();

        /// <summary>
        /// Narrowing to float rounds each component and loses decimal exactness.
        /// </summary>
        public static explicit operator Vector3(Decimal3 value)=>new((float)value.X, (float)value.Y, (float)value.Z);
        /// <summary>
        /// Converting a float that is NaN, infinite, or beyond decimal range throws
        /// OverflowException.
        /// </summary>
        public static explicit operator Decimal3(Vector3 value)=>new((decimal)value.X, (decimal)value.Y, (decimal)value.Z);
    }
}
