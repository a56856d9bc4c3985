/*
 * Extension helpers for colour and geometry maths on System.Numerics and Vortice.Mathematics
 * types. The colour methods read byte channels as 0..1 floats to get HSL lightness and saturation,
 * HSV saturation and value, and a hue in degrees. HsvToColor turns those back into bytes, and both
 * Desaturate overloads pass hue, HSV saturation and value through it. The geometry methods convert
 * vectors, planes and matrices to and from flat float arrays, read and write matrix rows and
 * columns, build planes from points, intersect rays with planes and extract Euler angles. The
 * three-point ToPlane relies on PatchedCross and PatchedNormalize, and the float IsZero tolerance
 * decides when normalizing is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Dental.VisLibPP;

#pragma warning disable IDE1006 // Naming Styles
public static class Extensions2
{
    // https://www.30secondsofcode.org/c-sharp/s/hsb-color
    public static float GetBrightness(this Vortice.Mathematics.Color @this)
    {
        // Lightness in the HSL sense is the mean of the largest and smallest channel, not the HSV
        // value that GetHsvValue returns. Example: (255, 0, 0) gives (1 + 0) / 2 = 0.5.
        var r = @this.R / 255f;
        var g = @this.G / 255f;
        var b = @this.B / 255f;

        var cmax = Math.Max(Math.Max(r, g), b);
        var cmin = Math.Min(Math.Min(r, g), b);

        return (cmax + cmin) / 2;
    }
    public static float GetHue(this Vortice.Mathematics.Color @this)
    {
        // Greys have no dominant channel and would make diff below zero, so they return hue 0
        // before any division.
        if (@this.R == @this.G
         && @this.G == @this.B)
        {
            return 0; // Achromatic
        }

        var r = @this.R / 255f;
        var g = @this.G / 255f;
        var b = @this.B / 255f;

        const float q = 60f;
        const float d = 360f;

        var h = 0f;
        var cmax = Math.Max(Math.Max(r, g), b);
        var cmin = Math.Min(Math.Min(r, g), b);
        var diff = cmax - cmin;

        // The sector is chosen by whichever channel is largest, with red tested first and then
        // green, so ties go to red. Each branch gives a position in sixths of the circle, which is
        // scaled by 60 into degrees. Example: magenta (255, 0, 255) takes the red branch, h = (0 -
        // 1) / 1 = -1, times 60 is -60, and the wrap below turns it into 300.
        if (r == cmax)
        {
            h = (g - b) / diff;
        }
        else if (g == cmax)
        {
            h = 2 + (b - r) / diff;
        }
        else if (b == cmax)
        {
            h = 4 + (r - g) / diff;
        }

        h *= q;

        // Only the red branch can go negative, down to -1 sixth, so a single addition of 360
        // brings the result into 0..360.
        if (h < 0)
        {
            h += d;
        }

        return h;
    }
    public static float GetSaturation(this Vortice.Mathematics.Color @this)
    {
        var r = @this.R / 255f;
        var g = @this.G / 255f;
        var b = @this.B / 255f;

        var cmax = Math.Max(Math.Max(r, g), b);
        var cmin = Math.Min(Math.Min(r, g), b);
        // Equal max and min means a grey. Returning here also avoids dividing by zero for black,
        // where cmax + cmin is 0.
        if (cmax <= cmin)
        {
            return 0f;
        }
        // The HSL saturation denominator switches at lightness 0.5. Example: (128, 0, 0) gives
        // cmax 0.502, cmin 0 and lightness 0.251, so saturation is 0.502 / 0.502 = 1.
        var luminance = (cmax + cmin) / 2;
        return luminance <= 0.5 ?
            (cmax - cmin) / (cmax + cmin) :
            (cmax - cmin) / (2 - cmax - cmin);
    }

    public static float GetHsvSaturation(this Vortice.Mathematics.Color c)
    {
        var cmax = Math.Max(Math.Max(c.R, c.G), c.B) / 255f;
        var cmin = Math.Min(Math.Min(c.R, c.G), c.B) / 255f;
        // Black returns 0 instead of dividing by a zero maximum.
        return cmax <= 0 ? 0f : (cmax - cmin) / cmax;
    }
    public static float GetHsvValue(this Vortice.Mathematics.Color c)
    {
        // HSV value is the largest channel alone, so (255, 0, 0) and (255, 255, 255) both give 1.
        return Math.Max(Math.Max(c.R, c.G), c.B) / 255f;
    }

    public static Vortice.Mathematics.Color3 ToColor3(this Vortice.Mathematics.Color4 @this)
    {
        return new(@this.R, @this.G, @this.B);
    }
    public static Vortice.Mathematics.Color3 Mul(this Vortice.Mathematics.Color3 @this, float f)
    {
        // Each channel is scaled without clamping, so factors above 1 can push components past 1.
        return new(@this.R * f, @this.G * f, @this.B * f);
    }
    public static int Clamp(int i)
    {
        if (i < 0)
            return 0;
        if (i > 255)
            return 255;
        return i;
    }
    public static Vortice.Mathematics.Color HsvToColor(float h, float s, float v)
    {
        // The loops wrap any hue into 0 up to but not including 360. For example, -30 becomes 330
        // and 720 becomes 0.
        var phase = h;

        while (phase < 0)
            phase += 360;

        while (phase >= 360)
            phase -= 360;

        float r, g, b;
        // A value of zero or less gives black, and a saturation of zero or less gives a grey at
        // level v, before the hue is used.
        if (v <= 0)
        {
            r = g = b = 0;
        }
        else if (s <= 0)
        {
            r = g = b = v;
        }
        else
        {
            // The hue circle is split into six 60-degree sectors: index is the sector and f is the
            // position inside it. pv, qv and tv are the channel levels for the floor, the falling
            // edge and the rising edge of that sector.
            var x = phase / 60;
            var index = (int)Math.Floor(x);
            var f = x - index;

            var pv = v * (1 - s);
            var qv = v * (1 - s * f);
            var tv = v * (1 - s * (1 - f));

            // Each case assigns v, pv and the rising or falling level to the channels in its
            // sector's order. Example: h = 90, s = 1, v = 1 gives x = 1.5, index 1, f = 0.5, pv =
            // 0 and qv = 0.5, so r = 0.5, g = 1, b = 0, which becomes bytes (127, 255, 0).
            switch (index)
            {
                case 0:
                    r = v;
                    g = tv;
                    b = pv;
                    break;
                case 1:
                    r = qv;
                    g = v;
                    b = pv;
                    break;
                case 2:
                    r = pv;
                    g = v;
                    b = tv;
                    break;
                case 3:
                    r = pv;
                    g = qv;
                    b = v;
                    break;
                case 4:
                    r = tv;
                    g = pv;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = pv;
                    b = qv;
                    break;
                // Case 6 repeats sector 0 and case -1 repeats sector 5, which continues the circle
                // past each end. Any other index falls back to a grey at level v.
                case 6:
                    r = v;
                    g = tv;
                    b = pv;
                    break;
                case -1:
                    r = v;
                    g = pv;
                    b = qv;
                    break;
                default:
                    r = g = b = v;
                    break;
            }
        }

        // The cast truncates instead of rounding, so 0.5 * 255 = 127.5 becomes 127, and Clamp
        // bounds any result outside 0..1.
        return new(Clamp((int)(r * 255.0)), Clamp((int)(g * 255.0)), Clamp((int)(b * 255.0)));
    }
    public static Vortice.Mathematics.Color3 Desaturate(this Vortice.Mathematics.Color3 @this, float f = 0.5f)
    {
        // The float channels are wrapped in a byte-based colour with full alpha so that the hue
        // and HSV helpers can read them.
        var c = new Vortice.Mathematics.Color(@this.R, @this.G, @this.B, 1f);
        // Feeds HSV saturation and value into the HSV conversion, so desaturating with f = 1
        // returns the input color up to byte truncation.
        c = HsvToColor(c.GetHue(), GetHsvSaturation(c) * f, GetHsvValue(c));
        return c.ToColor4().ToColor3();
    }
    public static Vortice.Mathematics.Color4 Desaturate(this Vortice.Mathematics.Color4 @this, float f = 0.5f)
    {
        var c = new Vortice.Mathematics.Color(@this.R, @this.G, @this.B, 1f);
        // Only saturation is multiplied by f, so hue and value are kept, and f = 0 yields a grey
        // at the colour's HSV value.
        c = HsvToColor(c.GetHue(), GetHsvSaturation(c) * f, GetHsvValue(c));
        var c4 = c.ToColor4();
        // Only RGB goes through the byte conversion, and the original alpha is copied back
        // unchanged.
        return new(c4.R, c4.G, c4.B, @this.A);
    }

    public static bool IsZero(this float v)
    {
        // Any value with magnitude under 1e-6 counts as zero, unlike the Vector2 and Vector3
        // overloads below, which compare exactly.
        const float epsilon = 1e-6f;
        var len = Math.Abs(v);
        if (len < epsilon)
        {
            return true;
        }
        return false;
    }
    public static bool IsNormalized(this Vector3 @this)
    {
        // The squared length is compared to 1 within the 1e-6 tolerance, so no square root is
        // needed.
        return (Vector3.Dot(@this, @this) - 1f).IsZero();
    }
    public static Vector3 IntersectsOnAnySide(this Vortice.Mathematics.Ray @this, Plane p)
    {
        // The ray is tried as given first, then from the same origin in the opposite direction, so
        // a plane behind the origin is still found. When neither direction hits, the origin itself
        // is returned.
        if (@this.Intersects(ref p, out var hitDistance))
        {
            return @this.Position + @this.Direction * hitDistance;
        }

        var b = new Vortice.Mathematics.Ray(ref @this.Position, -@this.Direction);
        if (b.Intersects(ref p, out hitDistance))
        {
            return b.Position + b.Direction * hitDistance;
        }
        return b.Position;
    }

    public static bool Intersects(this Vortice.Mathematics.Ray @this, Plane p, out Vector3 pt)
    {
        if (@this.Intersects(ref p, out var hitDistance))
        {
            pt = @this.Position + @this.Direction * hitDistance;
            return true;
        }
        // Vector3.Zero is only a placeholder on a miss, and a real hit can also be at the origin,
        // so callers must check the returned bool.
        pt = Vector3.Zero;
        return false;
    }

    public static Plane ToPlane(this Vector3 p, Vector3 n)
    {
        // D = -dot(p, n) puts p on the plane, because dot(n, p) + D is then 0. Example: p = (0, 0,
        // 5) with n = (0, 0, 1) gives D = -5. n is used as passed, without normalizing.
        return new Plane(n, -Vector3.Dot(p, n));
    }
    public static Plane ToPlane(this Vector3 a, Vector3 b, Vector3 c)
    {
        // The normal follows the winding a, b, c through the cross product of the two edges
        // leaving a. Collinear points give a zero cross product, which PatchedNormalize returns
        // unchanged, so the plane then has a zero normal and D = 0.
        return a.ToPlane(PatchedNormalize(PatchedCross(b - a, c - a)));
    }
    public static Vortice.Mathematics.Int4 Mul(this Vortice.Mathematics.Int4 @this, int a)
    {
        return new Vortice.Mathematics.Int4(@this.X * a, @this.Y * a, @this.Z * a, @this.W * a);
    }
    /// <summary>
    /// The items of this sequence followed by those of a.
    /// </summary>
    public static IEnumerable<T> Plus<T>(this IEnumerable<T> @this, IEnumerable<T> a) => @this.Concat(a);
    public static Vortice.Mathematics.Int3 Plus(this Vortice.Mathematics.Int3 @this, Vortice.Mathematics.Int3 a)
    {
        return new Vortice.Mathematics.Int3(@this.X + a.X, @this.Y + a.Y, @this.Z + a.Z);
    }

    public static bool IsZero(this Vector2 @this)
    {
        return @this.X == 0 && @this.Y == 0;
    }
    public static bool IsZero(this Vector3 @this)
    {
        return @this.X == 0 && @this.Y == 0 && @this.Z == 0;
    }
    public static int[] ToArray(this Vortice.Mathematics.Int4 @this)
    {
        return new int[] { @this.X, @this.Y, @this.Z, @this.W };
    }
    public static float[] ToArray(this Vector3 @this)
    {
        return [@this.X, @this.Y, @this.Z];
    }
    public static Vector3 ToVector3(this float[] @this)
    {
        // The array needs at least three elements; extra elements are ignored, and shorter arrays
        // throw IndexOutOfRangeException.
        return new Vector3(@this[0], @this[1], @this[2]);
    }
    public static Vector4 ToVector4(this float[] @this)
    {
        return new Vector4(@this[0], @this[1], @this[2], @this[3]);
    }

    // https://handwiki.org/wiki/Plane_(geometry)
    public static float[] ToArray(this Plane @this)
    {
        // The layout is normal X, Y, Z followed by D, the same order ToPlane(float[]) reads, so
        // the two round-trip.
        return [@this.Normal.X, @this.Normal.Y, @this.Normal.Z, @this.D];
    }
    public static Plane ToPlane(this float[] @this)
    {
        return new Plane(@this[0], @this[1], @this[2], @this[3]);
    }

    public static float[] ToArray(this Matrix4x4 @this)
    {
        // Values are stored in row-major order, M11..M14 then M21 onward. ToMatrix4x4 reads the
        // same order, so the pair round-trips.
        return [
            @this.M11, @this.M12, @this.M13, @this.M14,
            @this.M21, @this.M22, @this.M23, @this.M24,
            @this.M31, @this.M32, @this.M33, @this.M34,
            @this.M41, @this.M42, @this.M43, @this.M44,
        ];
    }
    public static Matrix4x4 ToMatrix4x4(this float[] @this)
    {
        return new Matrix4x4(
            @this[0], @this[1], @this[2], @this[3],
            @this[4], @this[5], @this[6], @this[7],
            @this[8], @this[9], @this[10], @this[11],
            @this[12], @this[13], @this[14], @this[15]);
    }
    public static Matrix4x4 InvertM(this Matrix4x4 @this)
    {
        // A singular input returns default, which for Matrix4x4 is the all-zero matrix, not
        // identity.
        if (!Matrix4x4.Invert(@this, out var r))
        {
            return default;
        }
        return r;
    }
    public static Vector4 GetColumn1(this Matrix4x4 @this)
    {
        // A column collects the element at the same index from each row, so GetColumn1 is (M11,
        // M21, M31, M41).
        return new(@this.M11, @this.M21, @this.M31, @this.M41);
    }
    public static Vector4 GetColumn2(this Matrix4x4 @this)
    {
        return new(@this.M12, @this.M22, @this.M32, @this.M42);
    }
    public static Vector4 GetColumn3(this Matrix4x4 @this)
    {
        return new(@this.M13, @this.M23, @this.M33, @this.M43);
    }
    public static void SetColumn1(this ref Matrix4x4 @this, Vector4 value)
    {
        // The matrix is written in place through ref, so the caller's variable changes; the
        // receiver has to be a variable, not a returned value.
        @this.M11 = value.X;
        @this.M21 = value.Y;
        @this.M31 = value.Z;
        @this.M41 = value.W;
    }
    public static void SetColumn2(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M12 = value.X;
        @this.M22 = value.Y;
        @this.M32 = value.Z;
        @this.M42 = value.W;
    }
    public static void SetColumn3(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M13 = value.X;
        @this.M23 = value.Y;
        @this.M33 = value.Z;
        @this.M43 = value.W;
    }

    public static Vector4 GetRow1(this Matrix4x4 @this)
    {
        return new(@this.M11, @this.M12, @this.M13, @this.M14);
    }
    public static Vector4 GetRow2(this Matrix4x4 @this)
    {
        return new(@this.M21, @this.M22, @this.M23, @this.M24);
    }
    public static Vector4 GetRow3(this Matrix4x4 @this)
    {
        return new(@this.M31, @this.M32, @this.M33, @this.M34);
    }
    public static Vector4 GetRow4(this Matrix4x4 @this)
    {
        return new(@this.M41, @this.M42, @this.M43, @this.M44);
    }
    public static void SetRow1(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M11 = value.X;
        @this.M12 = value.Y;
        @this.M13 = value.Z;
        @this.M14 = value.W;
    }
    public static void SetRow2(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M21 = value.X;
        @this.M22 = value.Y;
        @this.M23 = value.Z;
        @this.M24 = value.W;
    }
    public static void SetRow3(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M31 = value.X;
        @this.M32 = value.Y;
        @this.M33 = value.Z;
        @this.M34 = value.W;
    }
    public static void SetRow4(this ref Matrix4x4 @this, Vector4 value)
    {
        @this.M41 = value.X;
        @this.M42 = value.Y;
        @this.M43 = value.Z;
        @this.M44 = value.W;
    }

    // https://www.gamedev.net/forums/topic/604833-c-get-the-scale-values-of-a-matrix/
    public static Vector3 GetScale(this Matrix4x4 @this)
    {
        // Only the diagonal is read, and it equals the scale factors only while the upper 3x3
        // holds no rotation or shear.
        return new(@this.M11, @this.M22, @this.M33);
    }
    public static void SetScale(this ref Matrix4x4 @this, Vector3 value)
    {
        // The diagonal is overwritten, and every other element, including any rotation terms, is
        // left as it was.
        @this.M11 = value.X;
        @this.M22 = value.Y;
        @this.M33 = value.Z;
    }

    public static Vector3 GetForward(this Matrix4x4 @this)
    {
        // Forward is the negated third row, the -Z direction of a matrix whose rows hold its local
        // axes. GetUp returns the second row as it is.
        return new Vector3(-@this.M31, -@this.M32, -@this.M33);
    }
    public static Vector3 GetUp(this Matrix4x4 @this)
    {
        return new Vector3(@this.M21, @this.M22, @this.M23);
    }

    public static Matrix4x4 Orthogonalize(this Matrix4x4 @this)
    {
        // Gram-Schmidt runs on the rows of a copy, subtracting from each later row its projections
        // onto the already adjusted earlier rows, in order, so row 3 uses the new row 2. Rows
        // become orthogonal but are not normalized, and all four components take part. A zero row
        // makes the division produce NaN. The input is unchanged because it is passed by value.
        var m = @this;
        m.SetRow2(m.GetRow2() - Vector4.Dot(m.GetRow1(), m.GetRow2()) / Vector4.Dot(m.GetRow1(), m.GetRow1()) * m.GetRow1());
        m.SetRow3(m.GetRow3() - Vector4.Dot(m.GetRow1(), m.GetRow3()) / Vector4.Dot(m.GetRow1(), m.GetRow1()) * m.GetRow1());
        m.SetRow3(m.GetRow3() - Vector4.Dot(m.GetRow2(), m.GetRow3()) / Vector4.Dot(m.GetRow2(), m.GetRow2()) * m.GetRow2());
        m.SetRow4(m.GetRow4() - Vector4.Dot(m.GetRow1(), m.GetRow4()) / Vector4.Dot(m.GetRow1(), m.GetRow1()) * m.GetRow1());
        m.SetRow4(m.GetRow4() - Vector4.Dot(m.GetRow2(), m.GetRow4()) / Vector4.Dot(m.GetRow2(), m.GetRow2()) * m.GetRow2());
        m.SetRow4(m.GetRow4() - Vector4.Dot(m.GetRow3(), m.GetRow4()) / Vector4.Dot(m.GetRow3(), m.GetRow3()) * m.GetRow3());
        return m;
    }

    public static Vector3 PatchedCross(this Vector3 left, Vector3 right)
    {
        // Each product and difference is computed in double and cast to float once, which keeps
        // cancellation error lower for nearly parallel inputs than float arithmetic would.
        return new
        (
            (float)(((double)left.Y * right.Z) - ((double)left.Z * right.Y)),
            (float)(((double)left.Z * right.X) - ((double)left.X * right.Z)),
            (float)(((double)left.X * right.Y) - ((double)left.Y * right.X))
        );
    }
    public static Vector3 PatchedNormalize(this Vector3 value)
    {
        float length = value.Length();

        // Lengths under 1e-6 return the input unchanged instead of dividing, so a zero vector
        // stays zero and does not become NaN.
        if (length.IsZero())
        {
            return value;
        }

        float ilength = 1.0f / length;

        return new Vector3(value.X * ilength, value.Y * ilength, value.Z * ilength);
    }
    public static Vector2 PatchedNormalize(this Vector2 value)
    {
        float length = value.Length();

        if (length.IsZero())
        {
            return value;
        }

        float ilength = 1.0f / length;

        return new Vector2(value.X * ilength, value.Y * ilength);
    }

    public static Vector3 ComputeBoundingBodyCenter(this System.Collections.Generic.IEnumerable<Vector3> pts)
    {
        // Starting at the extreme float values lets the first point set both min and max. The
        // result is the centre of the axis-aligned box, not the mean of the points. An empty
        // sequence returns (0, 0, 0), because float.MaxValue + float.MinValue is exactly 0.
        Vector3 min = new(float.MaxValue);
        Vector3 max = new(float.MinValue);
        foreach (var pt in pts)
        {
            min = Vector3.Min(min, pt);
            max = Vector3.Max(max, pt);
        }
        return (min + max) * 0.5f;
    }
    public static void ComputeBoundingSphere(System.Collections.Generic.IEnumerable<Vector3> pts, out Vector3 center, out float radius)
    {
        // OBB would be better, but this is a fair try
        var qbb = new QuickBoundingBox(pts);
        center = qbb.Center;
        // The radius is half the length of the box's Size vector, which is half its diagonal when
        // Size holds the edge lengths.
        radius = qbb.Size.Length() * 0.5f;
    }

    public static Vector3? DecomposeToEulerAngles(this Matrix4x4 @this)
    {
        Quaternion q;
        Vector3 t, s;
        // When Decompose returns false the result is null. Scale and translation are discarded.
        if (!Matrix4x4.Decompose(@this, out s, out q, out t))
            return null;
        return q.DecomposeToEulerAngles();
    }
    public static Vector3? DecomposeToEulerAngles(this Quaternion q)
    {
        Vector3 euler;

        float _x = q.X, _y = q.Y, _z = q.Z, _w = q.W;
        // The rotation is converted to angles in radians about X, Y and Z. X and Z come from
        // atan2, so they span -pi..pi.
        float t0 = 2.0f * (_w * _x + _y * _z);
        float t1 = 1.0f - 2.0f * (_x * _x + _y * _y);
        euler.X = (float)System.Math.Atan2(t0, t1);

        double t2 = 2.0f * (_w * _y - _z * _x);
        // Near the poles the pitch snaps to plus or minus pi/2, which also keeps Asin away from
        // inputs past 1 caused by rounding. With the 0.997 threshold, any pitch above about 1.4934
        // radians (85.6 degrees) jumps straight to 1.5708.
        if (System.Math.Abs(t2) > 0.997f)
            euler.Y = (float)(t2 < 0.0 ? -1.5707963267948966 : 1.5707963267948966);
        else
            euler.Y = (float)System.Math.Asin(t2);

        float t3 = 2.0f * (_w * _z + _x * _y);
        float t4 = 1.0f - 2.0f * (_y * _y + _z * _z);
        euler.Z = (float)System.Math.Atan2(t3, t4);

        // This overload always returns a value; only the matrix overload returns null.
        return euler;
    }
}
#pragma warning restore IDE1006 // Naming Styles
