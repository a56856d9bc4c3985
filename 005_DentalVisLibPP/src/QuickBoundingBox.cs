/*
 * An immutable axis-aligned box held as a Min and Max corner, with queries and operations that
 * each return a new box rather than changing this one. Every constructor that folds a sequence
 * starts from float.MaxValue/float.MinValue and widens by component-wise Min/Max, so an empty
 * input yields an inverted box (Min greater than Max) that IsDegenerate reports. Several members
 * use only X and Y: Contains(Vector2), ContainsExceptBoundary, Constrain, ClipLine, Get2DCorner,
 * Area, Translate and Intersection. Intersection also sets Z to 0 in its result.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP;

public struct QuickBoundingBox : IEnclosing2DBody, IBoundingBox<Vector3>
{
    public QuickBoundingBox(Vector3 min, Vector3 max)
    {
        Min = min;
        Max = max;
    }

    public QuickBoundingBox(IEnumerable<Vector3> pts)
    {
        // Starting at the extremes lets the first point set both corners; with no points the box
        // stays inverted.
        var localMin = new Vector3(float.MaxValue);
        var localMax = new Vector3(float.MinValue);
        foreach (var p in pts)
        {
            localMin = Vector3.Min(localMin, p);
            localMax = Vector3.Max(localMax, p);
        }

        Min = localMin;
        Max = localMax;
    }

    public QuickBoundingBox(IEnumerable<Vector4> pts)
    {
        var localMin = new Vector3(float.MaxValue);
        var localMax = new Vector3(float.MinValue);
        foreach (var p in pts)
        {
            // W widens only X and Y, leaving Z as is; for (1,2,3,0.5) the point contributes min
            // (0.5,1.5,3) and max (1.5,2.5,3).
            localMin = Vector3.Min(localMin, p.XYZ() - new Vector3(p.W, p.W, 0f));
            localMax = Vector3.Max(localMax, p.XYZ() + new Vector3(p.W, p.W, 0f));
        }

        Min = localMin;
        Max = localMax;
    }

    public QuickBoundingBox(QuickBoundingBox a, QuickBoundingBox b)
    {
        Min = Vector3.Min(a.Min, b.Min);
        Max = Vector3.Max(a.Max, b.Max);
    }

    public QuickBoundingBox(IEnumerable<QuickBoundingBox> boxes)
    {
        var localMin = new Vector3(float.MaxValue);
        var localMax = new Vector3(float.MinValue);
        foreach (var p in boxes)
        {
            localMin = Vector3.Min(localMin, p.Min);
            localMax = Vector3.Max(localMax, p.Max);
        }

        Min = localMin;
        Max = localMax;
    }

    /// <summary>
    /// Only the first size entries are read, so a partly filled array can be passed; size 0 gives
    /// the inverted empty box.
    /// </summary>
    public QuickBoundingBox(QuickBoundingBox[] boxes, int size)
    {
        var localMin = new Vector3(float.MaxValue);
        var localMax = new Vector3(float.MinValue);
        for (var i = 0; i < size; i++)
        {
            var p = boxes[i];
            localMin = Vector3.Min(localMin, p.Min);
            localMax = Vector3.Max(localMax, p.Max);
        }

        Min = localMin;
        Max = localMax;
    }

    public Vector3 Min { get; }
    public Vector3 Max { get; }

    public Vector3 Size => Max - Min;
    public Vector3 Center => (Max + Min) * 0.5f;
    public Vector3 Extent => (Max - Min) * 0.5f;
    /// <summary>
    /// Only X is checked; an empty-built box has Width = float.MinValue - float.MaxValue, which is
    /// negative.
    /// </summary>
    public bool IsDegenerate => Width < 0;


    public float Width => Size.X;
    public float Height => Size.Y;
    public float Depth => Size.Z;


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QuickBoundingBox Enlarge(float v)
    {
        // A negative v shrinks the box and can push Min past Max.
        return new QuickBoundingBox(Min - new Vector3(v), Max + new Vector3(v));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QuickBoundingBox Enlarge(Vector3 v)
    {
        return new QuickBoundingBox(Min - v, Max + v);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Vector3 p)
    {
        return Min.X <= p.X && Min.Y <= p.Y && Min.Z <= p.Z &&
               p.X <= Max.X && p.Y <= Max.Y && p.Z <= Max.Z;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(Vector2 p)
    {
        return Min.X <= p.X && Min.Y <= p.Y &&
               p.X <= Max.X && p.Y <= Max.Y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ContainsExceptBoundary(Vector2 p)
    {
        // Strict comparisons, so points lying on an edge count as outside, unlike Contains.
        return Min.X < p.X && p.X < Max.X &&
               Min.Y < p.Y && p.Y < Max.Y;
    }

    public IEnumerable<Vector3> EnumCorners()
    {
        // The eight corners come in order with X varying slowest and Z fastest.
        yield return new Vector3(Min.X, Min.Y, Min.Z);
        yield return new Vector3(Min.X, Min.Y, Max.Z);
        yield return new Vector3(Min.X, Max.Y, Min.Z);
        yield return new Vector3(Min.X, Max.Y, Max.Z);
        yield return new Vector3(Max.X, Min.Y, Min.Z);
        yield return new Vector3(Max.X, Min.Y, Max.Z);
        yield return new Vector3(Max.X, Max.Y, Min.Z);
        yield return new Vector3(Max.X, Max.Y, Max.Z);
    }

    public Vector2? Constrain(Vector2 a, Vector2 b)
    {
        // A target already inside the box is returned unchanged.
        if (Contains(b))
            return b;
        var p = a;
        var dir = (b - a).PatchedNormalize();
        // Moves a to the origin and rotates so that dir points along +X, the frame passed to
        // UniversalMesh.Intersects for each edge.
        var mat = Matrix4x4.CreateTranslation(-p.X, -p.Y, 0) *
                  Matrix4x4.CreateRotationZ(-MathF.Atan2(dir.Y, dir.X));
        var dist = dir.Length();

        float? FindIntersection(Vector2 s1, Vector2 s2)
        {
            if (UniversalMesh.Intersects(s1, s2, mat, dist, out var unused, false))
                return unused;
            return null;
        }

        var x00 = FindIntersection(new Vector2(Min.X, Min.Y), new Vector2(Min.X, Max.Y));
        var x01 = FindIntersection(new Vector2(Min.X, Min.Y), new Vector2(Max.X, Min.Y));
        var x10 = FindIntersection(new Vector2(Min.X, Max.Y), new Vector2(Max.X, Max.Y));
        var x11 = FindIntersection(new Vector2(Max.X, Min.Y), new Vector2(Max.X, Max.Y));
        // The largest value reported over the four edges is taken as the distance along dir from
        // a; if no edge reports a hit, null is returned.
        var maxX = x00;
        if (x01 != null)
            maxX = maxX != null ? Math.Max(maxX.Value, x01.Value) : x01;
        if (x10 != null)
            maxX = maxX != null ? Math.Max(maxX.Value, x10.Value) : x10;
        if (x11 != null)
            maxX = maxX != null ? Math.Max(maxX.Value, x11.Value) : x11;
        if (maxX == null)
            return null;
        return p + dir * maxX.Value;
    }


    /// <summary>
    /// Liang–Barsky clipping. p holds the signed direction for each edge (left, right, bottom, top)
    /// and q the distance from p0 to that edge. u[0] is the entering and u[1] the leaving
    /// parameter. With box (0,0)-(10,10), p0 (-5,5) and p1 (5,5): p = [-10,10,0,0] and q =
    /// [-5,15,5,5]. u becomes [0.5,1], giving (0,5,5,5).
    /// </summary>
    public Vector4[] ClipLine(Vector2 p0, Vector2 p1)
    {
        var p = new[]
        {
            -(p1.X - p0.X),
            (p1.X - p0.X),
            -(p1.Y - p0.Y),
            (p1.Y - p0.Y)
        };
        var q = new[]
        {
            p0.X - Min.X,
            Max.X - p0.X,
            p0.Y - Min.Y,
            Max.Y - p0.Y
        };
        var u = new[] { 0f, 1f };
        for (var i = 0; i < p.Length; i++)
        {
            if (p[i] < 0)
                u[0] = MathF.Max(u[0], q[i] / p[i]);
            else if (p[i] > 0)
                u[1] = MathF.Min(u[1], q[i] / p[i]);
        }

        // A segment parallel to an edge (p zero) but outside it (q negative) misses the box,
        // whatever u holds.
        if ((p[0] == 0 && q[0] < 0) || (p[1] == 0 && q[1] < 0) || (p[2] == 0 && q[2] < 0) || (p[3] == 0 && q[3] < 0))
            return Array.Empty<Vector4>();

        if (u[0] > u[1])
            return Array.Empty<Vector4>();

        var x0 = p0.X + p[1] * u[0];
        var y0 = p0.Y + p[3] * u[0];
        var x1 = p0.X + p[1] * u[1];
        var y1 = p0.Y + p[3] * u[1];

        // The result packs start X, start Y, end X and end Y into one Vector4 in a one-element
        // array; a miss gives an empty array.
        return new[] { new Vector4(x0, y0, x1, y1) };
    }

    public QuickBoundingBox Transform(Matrix4x4 m)
    {
        // Transforming all eight corners and re-bounding them keeps a rotated box fully enclosed,
        // though usually larger.
        return new QuickBoundingBox(EnumCorners().Select(pt => Vector3.Transform(pt, m)));
    }

    public Vector2 Get2DCorner(int c)
    {
        // The index works as two bits, with the higher bit choosing Max.X and the lower choosing
        // Max.Y; other values throw.
        return c switch
        {
            0 => new Vector2(Min.X, Min.Y),
            1 => new Vector2(Min.X, Max.Y),
            2 => new Vector2(Max.X, Min.Y),
            3 => new Vector2(Max.X, Max.Y),
            _ => throw new Exception("That should not happen!")
        };
    }

    /// <summary>
    /// Clamping each extent at zero makes inverted or empty boxes report an area of 0.
    /// </summary>
    public float Area => MathF.Max(0, Max.X - Min.X) * MathF.Max(0, Max.Y - Min.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QuickBoundingBox Intersection(QuickBoundingBox b)
    {
        var my = Max.Y;
        var mx = Max.X;
        var by = b.Max.Y;
        var bx = b.Max.X;
        var minY = Min.Y;
        var minX = Min.X;
        var bx0 = b.Min.X;
        var by0 = b.Min.Y;

        var mx0 = Math.Min(mx, bx);
        var my0 = Math.Min(my, by);
        // The new minimum is clamped to the new maximum so disjoint boxes give zero width instead
        // of an inverted box. For X ranges [0,2] and [5,7], mx0 is 2 and x is min(5,2) = 2.
        var x = Math.Min(Math.Max(minX, bx0), mx0);
        var y = Math.Min(Math.Max(minY, by0), my0);

        return new QuickBoundingBox(new Vector3(x, y, 0), new Vector3(mx0, my0, 0));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QuickBoundingBox Union(QuickBoundingBox b)
    {
        // Unlike Intersection, this combines all three axes, including Z.
        return new QuickBoundingBox(this, b);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QuickBoundingBox Translate(Vector2 v)
    {
        // Shifts X and Y only; Z is kept.
        return new QuickBoundingBox(Min + new Vector3(v.X, v.Y, 0), Max + new Vector3(v.X, v.Y, 0));
    }
}
