/*
 * Treats a Vector4 as an axis-aligned 2D box, with the minimum corner in X and Y and the maximum
 * corner in Z and W, and measures, merges, intersects and builds such boxes. Both Transform
 * overloads map the four corners and pass them back through Compute. The result is the
 * axis-aligned box around the transformed rectangle, so it grows under rotation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System;

namespace Dental.VisLibPP;

// X ~= MIN_X
// Y ~= MIN_Y
// Z ~= MAX_X
// W ~= MAX_Y
public static class FastBoundingBox2D
{
    #region Factory
    public static Vector2 Min(this Vector4 v) => v.XY();
    public static Vector2 Max(this Vector4 v) => v.ZW();

    // -X to +X
    public static Vector2 Size(this Vector4 v) => v.Max() - v.Min();
    public static Vector2 Extent(this Vector4 v) => v.Size() / 2;

    public static Vector2 Center(this Vector4 v) => (v.Min() + v.Max()) / 2;

    public static float Width(this Vector4 v) => v.Size().X;
    public static float Height(this Vector4 v) => v.Size().Y;

    public static IEnumerable<Vector2> EnumCorners(this Vector4 v)
    {
        yield return new(v.Min().X, v.Min().Y);
        yield return new(v.Min().X, v.Max().Y);
        yield return new(v.Max().X, v.Min().Y);
        yield return new(v.Max().X, v.Max().Y);
    }
    public static Vector4 Transform(this Vector4 v, Matrix3x2 m)
    {
        return Compute(v.EnumCorners().Select(pt => Vector2.Transform(pt, m)));
    }
    public static Vector4 Transform(this Vector4 v, Matrix4x4 m)
    {
        return Compute(v.EnumCorners().Select(pt => Vector2.Transform(pt, m)));
    }

    public static bool Contains(this Vector4 v, Vector2 p)
    {
        // Both edges are inclusive, so points on the border count as inside.
        return v.X <= p.X && v.Y <= p.Y // p1 is 'top left'
            && p.X <= v.Z && p.Y <= v.W; // p2 is 'bottom right'
    }
    public static Vector4 Merge(this Vector4 v1, Vector4 v2)
    {
        var min = Vector2.Min(v1.XY(), v2.XY());
        var max = Vector2.Max(v1.ZW(), v2.ZW());
        return new Vector4(min, max.X, max.Y);
    }
    public static Vector4 Intersection(this Vector4 a, Vector4 b)
    {
        // The minimum corner is clamped to the maximum, so disjoint boxes give a zero-size box.
        // Example: (0, 0, 2, 2) and (5, 5, 8, 8) give (2, 2, 2, 2), with area 0.
        var x2 = Math.Min(a.Z, b.Z);
        var y2 = Math.Min(a.W, b.W);
        var x1 = Math.Min(Math.Max(a.X, b.X), x2);
        var y1 = Math.Min(Math.Max(a.Y, b.Y), y2);
        return new(x1, y1, x2, y2);
    }
    public static float Area(this Vector4 v)
    {
        var t = v.Size();
        return t.X * t.Y;
    }
    public static Vector4 Compute(IEnumerable<Vector2> points)
    {
        // With no points the box stays inverted, and Merge with it returns the other box
        // unchanged.
        Vector2 min = new(float.MaxValue);
        Vector2 max = new(float.MinValue);
        foreach (var pt in points)
        {
            min = Vector2.Min(min, pt);
            max = Vector2.Max(max, pt);
        }
        return new(min, max.X, max.Y);
    }
    #endregion
}
