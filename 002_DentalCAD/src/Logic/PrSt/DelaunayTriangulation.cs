/*
 * Computes the edges of a Delaunay triangulation of 2D points as pairs of indices into the input
 * list. Compute scales the points and inserts them one by one into a Subdivision that starts as a
 * large enclosing triangle. It then walks the resulting quad-edge mesh to collect edges, dropping
 * any that touch the enclosing triangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt
{
    internal static class DelaunayTriangulation
    {
        private const float Eps = 1e-6f;

        public static List<(int, int)> Compute(List<Vector2> points)
        {
            // Returns null when two points lie within 2e-6 of each other or when fewer than two
            // points are given.
            if (HasDuplicates(points))
                return null;
            if (points.Count <= 1)
                return null;

            var edges = new List<(int, int)>();
            GetBoundingBox(points, out var min, out var max);
            var delta = max - min;
            var scaled = new List<Vector2>();
            // Maps the points into the unit square while keeping proportions. For example, (2,3)
            // and (6,5) give min (2,3), delta (4,2) and divisor 4, so they become (0,0) and
            // (1,0.5). The duplicate check makes sure the divisor is not zero.
            foreach (var p in points)
                scaled.Add((p - min) / MathF.Max(delta.X, delta.Y));

            // select three extremal points
            Vector2 p1 = new(-1000, -1000), p2 = new(0, 1000), p3 = new(1000, -1000);

            // The enclosing triangle reaches far beyond the unit square, so every scaled point
            // falls inside it.
            var mesh = new Subdivision(p1, p2, p3);
            foreach (var point in scaled)
                mesh.InsertSite(point, Eps);

            GetEdgesFromSubdivision(scaled, ref edges, mesh, new() { p1, p2, p3 });

            return edges;
        }

        private static bool HasDuplicates(List<Vector2> points, float minDist = Eps * 2)
        {
            var minSqrDist = Math.Pow(minDist, 2);
            for (var i = 0; i < points.Count; i++)
            {
                var v = points[i];
                for (var j = i + 1; j < points.Count; j++)
                {
                    var w = points[j];
                    if ((w - v).LengthSquared() <= minSqrDist)
                        return true;
                }
            }

            return false;
        }

        private static void GetEdgesFromSubdivision(List<Vector2> points, ref List<(int, int)> edges, Subdivision mesh, List<Vector2> exclude)
        {
            var q = new Queue<DirectedEdge>();
            var processed = new HashSet<DirectedEdge>();
            q.Enqueue(mesh.StartingDirectedEdge);

            while (q.Any())
            {
                var dEdge = q.Dequeue();
                processed.Add(dEdge);
                var v1 = dEdge.Org;
                var v2 = dEdge.Dest;
                // Edges touching a vertex of the enclosing triangle are left out of the result.
                var sharpCorner = exclude.Any(e => v1 == e || v2 == e);
                if (!sharpCorner)
                {
                    // IndexOf uses exact equality on the scaled points. Their order matches the
                    // input, so the indices refer to the caller's list.
                    var i1 = points.IndexOf(v1);
                    var i2 = points.IndexOf(v2);
                    edges.Add((Math.Min(i1, i2), Math.Max(i1, i2)));
                }

                // A directed edge is marked only when it is dequeued, so it can be queued more
                // than once. Each undirected edge is also seen in both directions, and Distinct
                // collapses these repeats at the end.
                if (!processed.Contains(dEdge.Onext))
                    q.Enqueue(dEdge.Onext);
                if (!processed.Contains(dEdge.Oprev))
                    q.Enqueue(dEdge.Oprev);
                if (!processed.Contains(dEdge.Dnext))
                    q.Enqueue(dEdge.Dnext);
                if (!processed.Contains(dEdge.Dprev))
                    q.Enqueue(dEdge.Dprev);
            }

            edges = edges.Distinct().ToList();
        }

        private static void GetBoundingBox(List<Vector2> points, out Vector2 min, out Vector2 max)
        {
            min = new(float.MaxValue);
            max = new(float.MinValue);
            foreach (var p in points)
            {
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
        }
    }
}
