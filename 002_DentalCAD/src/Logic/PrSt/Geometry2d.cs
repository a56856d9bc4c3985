using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// Collection of methods for 2D geometry manipulation.
/// </summary>
public class Geometry2d
{
    /// <summary>
    /// Cuts edges of line to stay in bounding box
    /// </summary>
    /// <param name="recMin">Lowest coordinates of bounding box</param>
    /// <param name="recMax">Highest coordinates of bounding box</param>
    /// <param name="l0">Start of line</param>
    /// <param name="l1">End of line</param>
    /// <param name="clipped">Clipped result</param>
    /// <returns> True when there is any part of the line in the box</returns>
    public static bool ClipLine(Vector2 recMin, Vector2 recMax, Vector2 l0, Vector2 l1, ref (Vector2, Vector2) clipped)
    {
        // Non-null result means some part of the segment lies inside the box; clipped is only
        // written in that case.
        var clip = ClipLine(recMin.X, recMin.Y, recMax.X, recMax.Y, l0.X, l0.Y, l1.X, l1.Y);
        if (clip is null)
            return false;
        clipped = (new Vector2(clip.Value.Item1, clip.Value.Item2), new Vector2(clip.Value.Item3, clip.Value.Item4));
        return true;
    }

    /// <summary>
    /// Clips a line segment to a rectangle using the Liang-Barsky algorithm
    /// </summary>
    public static (float, float, float, float)? ClipLine(float xmin, float ymin, float xmax, float ymax,
        float x0, float y0, float x1, float y1)
    {
        /* 
         * P1 < 0 segment is entering the clip region    P2 > 0 segment is exiting the clip region
         * If P1 and P2 are zero segment is parallel to the clip region
         */
        var p1 = new[]
        {
            -(x1 - x0), (x1 - x0), -(y1 - y0), (y1 - y0)
        };

        // Distances from the start point to the xmin, xmax, ymin and ymax edges, matching the
        // order of the directions in p1.
        var p2 = new[]
        {
            x0 - xmin, xmax - x0, y0 - ymin, ymax - y0
        };

        /* R0 and R1 are values of the parametric functions when r is equal to zero or one */
        var r = new[]
        {
            0f, 1f
        };

        // r[0] becomes the latest entry parameter and r[1] the earliest exit parameter along the
        // segment. Example: x0=-5, x1=5, box x 0..10 gives p1[0]=-10, p2[0]=-5, so r[0]=0.5.
        for (var i = 0; i < p1.Length; i++)
        {
            switch (p1[i])
            {
                // A negative direction component means this edge is crossed while entering, so it
                // can only move the start forward.
                case < 0:
                    r[0] = MathF.Max(r[0], p2[i] / p1[i]);
                    break;
                // A positive component means the edge is crossed while leaving, so it can only
                // pull the end back. Zero (parallel) matches neither case and is checked below.
                case > 0:
                    r[1] = MathF.Min(r[1], p2[i] / p1[i]);
                    break;
            }
        }

        /* 
         * P1[i] == 0 means that line is parallel to clip edge, if also P2[i] < 0 then the line lies outside
         * and no part of it is kept
         */
        if ((p1[0] == 0 && p2[0] < 0) ||
            (p1[1] == 0 && p2[1] < 0) ||
            (p1[2] == 0 && p2[2] < 0) ||
            (p1[3] == 0 && p2[3] < 0))
        {
            return null;
        }

        /* No part of line is in the box */
        if (r[0] > r[1])
            return null;

        // p1[1] and p1[3] are dx and dy, so both ends are points on the original segment at
        // parameters r[0] and r[1].
        var nx0 = x0 + p1[1] * r[0];
        var ny0 = y0 + p1[3] * r[0];

        var nx1 = x0 + p1[1] * r[1];
        var ny1 = y0 + p1[3] * r[1];
        return (nx0, ny0, nx1, ny1);
    }

    /// <summary>
    /// Intersects a line with a circle
    /// </summary>
    /// <param name="l0">Start of line</param>
    /// <param name="l1">End of line</param>
    /// <param name="c">Center of circle</param>
    /// <param name="r">Radius</param>
    /// <param name="intersects">Output 2x Vertex</param>
    /// <returns>True if exist 2x intersect</returns>
    public static bool CircleLineIntersection(Vector2 l0, Vector2 l1, Vector2 c, float r,
        out Vector2[]? intersects)
    {
        // Shifting to the circle centre lets the origin-centred formula be used; the centre is
        // added back to each result.
        l0 -= c;
        l1 -= c;

        var d = l1 - l0;
        var dr = MathF.Sqrt(MathF.Pow(d.X, 2) + MathF.Pow(d.Y, 2));
        var det = l0.X * l1.Y - l1.X * l0.Y;
        // This works on the infinite line, not the segment. A tangent line (discriminant zero)
        // counts as no intersection, so a returned array always has exactly two points.
        var discriminant = MathF.Pow(r, 2) * MathF.Pow(dr, 2) - MathF.Pow(det, 2);
        if (discriminant <= 0)
        {
            intersects = null;
            return false;
        }

        intersects = new Vector2[2];

        for (int i = 0; i < 2; i++)
        {
            var l = i == 0 ? -1 : 1;
            // Treats a zero dy as positive so that a horizontal line still yields two distinct
            // points.
            var sign = d.Y < 0 ? -1 : 1;
            intersects[i].X = (det * d.Y + l * sign * d.X * MathF.Sqrt(discriminant)) / MathF.Pow(dr, 2);
            intersects[i].Y = (-det * d.X + l * MathF.Abs(d.Y) * MathF.Sqrt(discriminant)) / MathF.Pow(dr, 2);
            intersects[i] += c;
        }

        return true;
    }

    /// <summary>
    /// Removes circle from a line (Equivalent to removing from a line segment).
    /// Is not commutative if there are more intersections, returned values are reliable only if segment ends lie outside circle!!!
    /// </summary>
    /// <param name="l0">Start of line</param>
    /// <param name="l1">End of line</param>
    /// <param name="c">Center of circle</param>
    /// <param name="r">Circle radius</param>
    /// <param name="segments">Line vertices</param>
    /// <param name="eps">Deviation</param>
    /// <returns>True if there exist a line that is not covered by circle </returns>
    public static bool SubtractCircleFromLine(Vector2 l0, Vector2 l1, Vector2 c, float r,
        out List<(Vector2, Vector2)> segments, float eps = 1e-5f)
    {
        segments = new();
        /* 
         * Both segment ends lie inside circle - whole segment is removed
         */
        if ((l0 - c).Length() < r && (l1 - c).Length() < r)
            return true;

        // The length check can never be true here because CircleLineIntersection returns either
        // null or two points.
        if (!CircleLineIntersection(l0, l1, c, r, out var intersections) || intersections!.Length == 1)
        {
            segments.Add((l0, l1));
            return false;
        }


        Trace.Assert(intersections.Length == 2);

        var ints = intersections.ToList();
        var outOfL = new List<Vector2>();

        // Remove intersections not on the line
        foreach (var isec in ints)
        {
            // a is the projection of the point onto the segment direction, scaled by its length
            // squared. 0 ≤ a ≤ b means the point lies between l0 and l1.
            var a = Vector2.Dot(l1 - l0, isec - l0);
            var b = Vector2.Dot(l1 - l0, l1 - l0);
            if (a < 0 || a > b)
                outOfL.Add(isec);

            // intersection coincides with segment start
            if (MathF.Abs(a) < eps)
                outOfL.Add(isec);

            // intersection coincides with segment end
            if (Math.Abs(a - b) < eps)
                outOfL.Add(isec);
        }

        // A point may be added more than once; RemoveAll removes it either way. Points within eps
        // of an end are dropped, so a circle that only touches an end leaves the segment whole.
        ints.RemoveAll(outOfL.Contains);

        switch (ints.Count)
        {
            case 0:
                segments.Add((l0, l1));
                return false;
            case 1:
                // Exactly one crossing means one end is inside. The part on the side of the end
                // outside the circle is kept.
                segments.Add((l0 - c).Length() <= r + eps ? (ints[0], l1) : (l0, ints[0]));
                // one segment end lies inside circle
                return true;
            default:
                Trace.Assert(ints.Count == 2);
                // Ordering by distance from l0 keeps both output pieces pointing the same way as
                // the input, with the covered middle removed.
                var a0 = (ints[0] - l0).LengthSquared();
                var a1 = (ints[1] - l0).LengthSquared();
                if (a0 < a1)
                {
                    segments.Add((l0, ints[0]));
                    segments.Add((ints[1], l1));
                }
                else
                {
                    segments.Add((l0, ints[1]));
                    segments.Add((ints[0], l1));
                }

                return true;
        }
    }
}
