/*
 * Treats several outline meshes as one region. A point is inside when any mesh contains it. Line
 * clipping gathers each mesh's inside segments and merges those that overlap along the line
 * direction, so a span covered by several meshes comes back as one segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;

namespace Dental.VisLibPP
{
    public class OutlineMeshCollection : IEnclosing2DBody
    {
        private readonly List<OutlineMesh> _outlines;
        public OutlineMeshCollection(List<OutlineMesh> outlines)
        {
            _outlines = outlines;
        }
        public bool Contains(Vector2 p)
        {
            return _outlines.Any(x => x.Contains(p));
        }
        /// <summary>
        /// Segment order follows the meshes and then each mesh's own results; merging keeps the
        /// position of the earlier segment in that order.
        /// </summary>
        public Vector4[] ClipLine(Vector2 p0, Vector2 p1)
        {
            var segments = _outlines.SelectMany(x => x.ClipLine(p0, p1)).ToList();
            if (!segments.Any())
            {
                return Array.Empty<Vector4>();
            }
            var d = p1 - p0;
            var n = d.NormalizeVector();
            for (int i = 0; i < segments.Count; i++)
            {
                for (int j = i + 1; j < segments.Count; j++)
                {
                    // After a merge, segments[i] has grown, so j restarts from i + 1 to recheck every
                    // remaining element against the grown span.
                    var ln = Merge(segments[i], segments[j], n);
                    if (ln != null)
                    {
                        segments[i] = ln.Value;
                        segments.RemoveAt(j);
                        j = i;
                    }
                }
            }
            return segments.ToArray();
        }
        /// <summary>
        /// Orients both segments so they run along n. It returns null when they do not overlap and
        /// otherwise returns their union, from the earlier start to the later end. Segments that
        /// only touch also merge. For example, x 0..2 and x 1..3 along (1,0) give 0..3.
        /// </summary>
        private static Vector4? Merge(Vector4 a, Vector4 b, Vector2 n)
        {
            var (a0, b0) = (a.XY(), a.ZW());
            var (a1, b1) = (b.XY(), b.ZW());
            if (Vector2.Dot(b0 - a0, n) < 0f)
            {
                (b0, a0) = (a0, b0);
            }
            if (Vector2.Dot(b1 - a1, n) < 0f)
            {
                (b1, a1) = (a1, b1);
            }
            // a's end lies before b's start, or a's start lies after b's end, so the two segments
            // are disjoint along n.
            if (Vector2.Dot(b0 - a1, n) < 0f || Vector2.Dot(a0 - b1, n) > 0f)
            {
                return null;
            }
            var c0 = Vector2.Dot(a0 - a1, n) < 0f ? a0 : a1;
            var c1 = Vector2.Dot(b0 - b1, n) > 0f ? b0 : b1;
            return new Vector4(c0, c1.X, c1.Y);
        }
    }
}
