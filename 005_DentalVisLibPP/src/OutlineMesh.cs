/*
 * Turns triangle-mesh boundaries, or ready-made loops of 2D points, into closed outline loops and
 * answers two questions about them: whether a point lies inside, and which parts of a line segment
 * lie inside. The mesh constructor gathers the boundary edges of the selected triangles, chains
 * them into closed loops and marks as cavities any loop that lies wholly inside another. Both
 * queries cast a ray from a point that lies below and to the left of every outline vertex. They
 * then walk the ray's crossings in order of distance, toggling whether the ray is inside each
 * loop. A position counts as inside when the ray is within some non-cavity loop and within no
 * cavity loop.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using SharpGen.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using Vortice.D3DCompiler;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.System.Profile;
using Windows.UI;

namespace Dental.VisLibPP
{
    public class OutlineMesh : IEnclosing2DBody
    {
        /// <summary>
        /// Closed polylines: in loops built by the mesh constructor, the last point repeats the
        /// first, so walking consecutive points covers every edge including the closing one.
        /// </summary>
        private readonly List<List<Vector2>> _outline;
        private readonly Vector2 _externalPoint;
        /// <summary>
        /// Indices into _outline of loops whose every point lies inside some other loop; stays null
        /// when no such loop exists or the list constructor is used.
        /// </summary>
        private readonly HashSet<int>? _cavities;
        /// <summary>
        /// vs supplies positions, es holds triangles as index triplets, and cc selects vertices;
        /// only triangles touching at least one selected vertex contribute edges.
        /// </summary>
        public OutlineMesh(Vertex[] vs, int[] es, List<int> cc)
        {
            var h = new Dictionary<long, int>();
            var cs = new HashSet<int>(cc);
            // A trailing partial triplet in es is ignored because the loop needs all three
            // indices.
            for (int i = 0; i + 2 < es.Length; i += 3)
            {
                int c = es[i + 0];
                int n = es[i + 1];
                int x = es[i + 2];
                if (!(cs.Contains(c) || cs.Contains(n) || cs.Contains(x)))
                {
                    continue;
                }
                int u, v;
                long key;
                u = Math.Min(c, n); v = Math.Max(c, n);
                // Packs the undirected edge into one key, smaller index in the low 32 bits and
                // larger in the high bits, so (5,9) and (9,5) both give 5 + (9 << 32) and are
                // counted together.
                key = u + ((long)v << 32);
                if (h.ContainsKey(key)) h[key]++;
                else h.Add(key, 1);
                u = Math.Min(c, x); v = Math.Max(c, x);
                key = u + ((long)v << 32);
                if (h.ContainsKey(key)) h[key]++;
                else h.Add(key, 1);
                u = Math.Min(n, x); v = Math.Max(n, x);
                key = u + ((long)v << 32);
                if (h.ContainsKey(key)) h[key]++;
                else h.Add(key, 1);
            }
            List<Int2> edges = new List<Int2>();
            foreach (var pair in h)
            {
                // An edge used by exactly one selected triangle lies on the boundary; edges shared
                // by two triangles are interior and dropped.
                if (pair.Value == 1)
                {
                    // Unpacks the key built above: low 32 bits give the smaller index, the high 32
                    // bits give the larger.
                    int i0 = (int)(pair.Key & 0xFFFFFFFF);
                    int i1 = (int)((pair.Key >> 32) & 0xFFFFFFFF);
                    if (i0 >= vs.Length || i1 >= vs.Length)
                    {
                        RunningLog.Instance.WriteLine("{0} *** Edge representation failure", nameof(OutlineMesh));
                        continue;
                    }
                    edges.Add(new Int2(i0, i1));
                }
            }
            _outline = new List<List<Vector2>>();
            while (edges.Any())
            {
                List<Vector2> loop = new List<Vector2>();

                // Each pass starts a new loop from the first remaining edge and consumes edges
                // until the walk returns to the start vertex.
                var edge = edges.First();
                edges.RemoveAt(0);
                int start = edge.X;
                loop.Add(vs[start].Position.XY());
                int current = edge.Y;
                while (current != start)
                {
                    loop.Add(vs[current].Position.XY());
                    int loc = -1;
                    for (int i = 0; i < edges.Count; i++)
                    {
                        var ed = edges[i];
                        if (ed.X == current || ed.Y == current)
                        {
                            loc = i;
                            // Steps to the other end of the first remaining edge that touches the
                            // current vertex; where more than two boundary edges meet at a vertex,
                            // list order decides which one is taken.
                            current = ed.X == current ? ed.Y : ed.X;
                            edges.RemoveAt(i);
                            break;
                        }
                    }
                    // No remaining edge touches the current vertex, so the walk stops and the loop
                    // is closed with whatever points were gathered.
                    if (loc == -1)
                    {
                        RunningLog.Instance.WriteLine("{0} *** Untraceable loop is detected", nameof(OutlineMesh));
                        break;
                    }
                }
                // Repeats the first point so that the edge walks in the ray tests include the
                // closing edge.
                loop.Add(loop[0]);
                _outline.Add(loop);
            }
            // Must be set before the cavity pass, because Contains(p, i) casts its rays from this
            // point.
            _externalPoint = ComputeOutlineExternalPoint();
            for (int i = 0; i < _outline.Count; i++)
            {
                for (int j = 0; j < _outline.Count; j++)
                {
                    if (i == j)
                    {
                        continue;
                    }
                    // Loop j is a cavity when all its points test inside loop i by single-loop
                    // parity; a loop nested at any depth is marked this way.
                    if (_outline[j].All(p => Contains(p, i)))
                    {
                        _cavities ??= new HashSet<int>();
                        _cavities.Add(j);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the caller's loops as they are, copying only the outer list; cavities are not
        /// detected, so every loop counts as an outer boundary.
        /// </summary>
        public OutlineMesh(List<List<Vector2>> outline)
        {
            _outline = outline.ToList();
            _externalPoint = ComputeOutlineExternalPoint();
        }
        /// <summary>
        /// Casts the ray from _externalPoint toward p. It toggles membership of each loop at every
        /// crossing in distance order and keeps the state after the last crossing no farther than
        /// p. For example, a square with a square hole inside it gives crossings outer, hole, hole,
        /// outer; a point in the hole sees {outer} plus {hole} and returns false.
        /// </summary>
        public bool Contains(Vector2 p)
        {
            var d = p - _externalPoint;
            var n = d.NormalizeVector();
            var intersections = ComputeIntersectionsWithRay(_externalPoint, n);
            var ret = false;
            var max = d.Length();
            HashSet<int> essentialOutlines = new(), maybeCavities = new();
            foreach (var it in intersections.OrderBy(i => i.Item2))
            {
                if (_cavities?.Contains(it.Item1) == true)
                {
                    if (maybeCavities.Contains(it.Item1))
                    {
                        maybeCavities.Remove(it.Item1);
                    }
                    else
                    {
                        maybeCavities.Add(it.Item1);
                    }

                }
                else if (essentialOutlines.Contains(it.Item1))
                {
                    essentialOutlines.Remove(it.Item1);
                }
                else
                {
                    essentialOutlines.Add(it.Item1);
                }
                // max is the distance from the external point to p, so crossings beyond p do not
                // affect the result.
                if (it.Item2 <= max)
                {
                    ret = essentialOutlines.Any() && !maybeCavities.Any();
                }
            }
            return ret;
        }
        /// <summary>
        /// Even-odd test against one loop only: the parity after the last crossing not beyond p
        /// decides the result.
        /// </summary>
        private bool Contains(Vector2 p, int loopIndex)
        {
            var d = p - _externalPoint;
            var n = d.NormalizeVector();
            var intersections = ComputeIntersectionsWithRay(_externalPoint, n, loopIndex);
            var ret = false;
            var max = d.Length();
            bool s = false;
            foreach (var it in intersections.OrderBy(v => v))
            {
                s = !s;
                if (it <= max)
                {
                    ret = s;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the parts of segment p0–p1 inside the outline, each as (startX, startY, endX,
        /// endY), or an empty array when there are no outline points.
        /// </summary>
        public Vector4[] ClipLine(Vector2 p0, Vector2 p1)
        {
            var d = p1 - p0;
            List<Vector4> segment = new List<Vector4>();
            var n = d.NormalizeVector();
            List<float> distances = new List<float>();
            foreach (var loop in _outline)
            {
                foreach (var l in loop)
                {
                    distances.Add(Vector2.Dot(l - p0, n));
                }
            }
            if (distances.Count == 0)
            {
                return Array.Empty<Vector4>();
            }
            // Moves the ray origin back along the line to one unit before the smallest projection
            // of any outline point, so the ray starts outside all loops. For example, with p0 =
            // (-1,1), n = (1,0) and a square spanning x 0..2, the smallest projection is 1, so o =
            // p0.
            var o = p0 + n * (distances.Min() - 1.0f);
            var intersections = ComputeIntersectionsWithRay(o, n);
            HashSet<int> currentOutlines = new(), maybeCavities = new();
            Vector2? lastHit = null;
            foreach (var it in intersections.OrderBy(i => i.Item2))
            {
                var previous = currentOutlines.Any() && !maybeCavities.Any();
                if (_cavities?.Contains(it.Item1) == true)
                {
                    if (maybeCavities.Contains(it.Item1))
                    {
                        maybeCavities.Remove(it.Item1);
                    }
                    else
                    {
                        maybeCavities.Add(it.Item1);
                    }
                }
                else if (currentOutlines.Contains(it.Item1))
                {
                    currentOutlines.Remove(it.Item1);
                }
                else
                {
                    currentOutlines.Add(it.Item1);
                }
                // Each change of the inside state is a boundary hit; hits pair up as entry then
                // exit to form one segment. In the square example, hits at k = 1 and k = 3 give
                // (0,1)–(2,1).
                if ((currentOutlines.Any() && !maybeCavities.Any()) != previous)
                {
                    var cur = o + it.Item2 * n;
                    if (lastHit != null)
                    {
                        segment.Add(new Vector4(lastHit.Value.X, lastHit.Value.Y, cur.X, cur.Y));
                        lastHit = null;
                    }
                    else
                    {
                        lastHit = cur;
                    }
                }
            }
            // Drops segments that lie wholly before p0 or after p1 along n and clamps the rest to
            // them, so (0,1)–(2,1) against p1 = (1,1) becomes (0,1)–(1,1).
            var segmentClipped = new List<Vector4>();
            foreach(var s in segment)
            {
                var (s0, s1) = (s.XY(), s.ZW());
                if (Vector2.Dot(s1 - p0, n) < 0f || Vector2.Dot(s0 - p1, n) > 0f)
                {
                    continue;
                }
                if (Vector2.Dot(s0 - p0, n) < 0f)
                {
                    s0 = p0;
                }
                if (Vector2.Dot(s1 - p1, n) > 0f)
                {
                    s1 = p1;
                }
                segmentClipped.Add(new Vector4(s0.X, s0.Y, s1.X, s1.Y));
            }
            return segmentClipped.ToArray();
        }
        /// <summary>
        /// Collects, for every loop, the ray parameters of its edge crossings, tagged with the loop
        /// index.
        /// </summary>
        private List<Tuple<int, float>> ComputeIntersectionsWithRay(Vector2 rs, Vector2 rd)
        {
            List<Tuple<int, float>> intersections = new List<Tuple<int, float>>();
            for (int i = 0; i < _outline.Count; i++)
            {
                var loop = _outline[i];
                Vector2? v0 = null;
                foreach (var v in loop)
                {
                    if (v0 != null)
                    {
                        if (UniversalMesh.Intersects(v0.Value, v, rs, rd, out var k, true))
                        {
                            intersections.Add(new Tuple<int, float>(i, k));
                        }
                    }
                    v0 = v;
                }
            }
            List<Tuple<int, float>> manifold = new List<Tuple<int, float>>();
            foreach(var group in intersections.GroupBy(pair => pair.Item1))
            {
                var project = new List<float>(group.Select(v=>v.Item2).OrderBy(v=>v).ToList());
                // Parity toggling needs an even count per loop, so one crossing is removed: the
                // one that starts the widest gap between consecutive sorted values. For example,
                // [1, 3, 3.5] has gaps 2 and 0.5, so 1 is dropped. A single crossing is always
                // removed, which leaves an empty list.
                if (project.Count % 2 == 1)
                {
                    RunningLog.Instance.WriteLine("{0} *** Suspicious intersection result", nameof(OutlineMesh));
                    int lp = 0;
                    for (int j = 0; j + 1 < project.Count; j++)
                    {
                        float pl = project[j];
                        if (project[j + 1] - pl > project[lp + 1] - project[lp])
                        {
                            lp = j;
                        }
                    }
                    project.RemoveAt(lp);
                }
                manifold.AddRange(project.Select(i0 => new Tuple<int, float>(group.Key, i0)));
            }
            return manifold;
        }
        /// <summary>
        /// Single-loop version of the routine above; the odd-count pruning uses the order in which
        /// crossings are found, and the caller sorts the result afterward.
        /// </summary>
        private List<float> ComputeIntersectionsWithRay(Vector2 rs, Vector2 rd, int loopIndex)
        {
            List<float> intersections = new List<float>();
            var loop = _outline[loopIndex];
            Vector2? v0 = null;
            foreach (var v in loop)
            {
                if (v0 != null)
                {
                    if (UniversalMesh.Intersects(v0.Value, v, rs, rd, out var k, true))
                    {
                        intersections.Add(k);
                    }
                }
                v0 = v;
            }
            var result = new List<float>(intersections);
            if (result.Count % 2 == 1)
            {
                RunningLog.Instance.WriteLine("{0} *** Suspicious intersection result", nameof(OutlineMesh));
                int lp = 0;
                for (int j = 0; j + 1 < result.Count; j++)
                {
                    float pl = result[j];
                    if (result[j + 1] - pl > result[lp + 1] - result[lp])
                    {
                        lp = j;
                    }
                }
                result.RemoveAt(lp);
            }
            return result;
        }
        /// <summary>
        /// Every outline point has coordinates at least one unit greater than this point on both
        /// axes, so rays cast from it start outside all loops.
        /// </summary>
        private Vector2 ComputeOutlineExternalPoint()
        {
            var (x, y) = (float.MaxValue, float.MaxValue);
            foreach (var loop in _outline)
            {
                foreach (var l in loop)
                {
                    x = MathF.Min(x, l.X);
                    y = MathF.Min(y, l.Y);
                }
            }
            return new Vector2(x - 1.0f, y - 1.0f);
        }
    }
}
