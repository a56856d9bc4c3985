/*
 * Builds the same kind of hierarchy over triangles in the plane, with each box held in a Vector4
 * that FastBoundingBox2D computes, merges and measures. The constructor boxes every index triple.
 * RecursiveBuild picks X or Y by the spread of centroids, sorts the current slice in place and
 * cuts it at the centroid midpoint. It falls back to an even split when that cut leaves one side
 * empty. Leaves append their boxes to an ordered list, and Flatten lays the node bounds out in a
 * heap-indexed array.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP
{
    public static class BVH2DExtensions
    {
        /// <summary>
        /// Only 0 and 1 are accepted here, for X and Y; any other value throws ArgumentException.
        /// </summary>
        public static float GetComponent(this Vector2 v, int dimension)
        {
            switch (dimension)
            {
                case 0: return v.X;
                case 1: return v.Y;
                default: throw new ArgumentException("The input parameter dimension has a wrong value");
            }
        }

        /// <summary>
        /// Shifts each packed box by its own offset and reads its corners through
        /// FastBoundingBox2D.Min and Max; edges that only touch still count as intersecting.
        /// </summary>
        public static bool Intersects(this Vector4 a, Vector4 b, Vector2 t1, Vector2 t2)
        {
            return (FastBoundingBox2D.Min(a).X + t1.X) <= (FastBoundingBox2D.Max(b).X + t2.X) && (FastBoundingBox2D.Max(a).X + t1.X) >= (FastBoundingBox2D.Min(b).X + t2.X) &&
                (FastBoundingBox2D.Min(a).Y + t1.Y) <= (FastBoundingBox2D.Max(b).Y + t2.Y) && (FastBoundingBox2D.Max(a).Y + t1.Y) >= (FastBoundingBox2D.Min(b).Y + t2.Y);
        }
    }
    public class BVH2D
    {
        private readonly BuildNode _root;
        private readonly List<Vector4> _primitives;
        private readonly int _maxLevel;
        /// <summary>
        /// Each vertex contributes only the result of Position.XY(), so the tree is built from two
        /// coordinates per vertex.
        /// </summary>
        public BVH2D(RendererBase r, int maxLevel) : this(r.ExtVertices.Select((Vertex v) => v.Position.XY()).ToArray(), r.ExtIndices.ToArray(), maxLevel)
        {
        }
        public BVH2D(IReadOnlyList<Vector2> verts, IReadOnlyList<int> inds, int maxLevel)
        {
            _maxLevel = maxLevel;
            _primitives = new List<Vector4>();
            var primitiveInfo = new List<PrimitiveInfo>();
            // Trailing indices short of a full triple are skipped; an index list with no complete
            // triangle leaves nothing for RecursiveBuild to read at start.
            for (var i = 2; i < inds.Count; i += 3)
            {
                // Triangle
                var t1 = verts[inds[i - 2]];
                var t2 = verts[inds[i - 1]];
                var t3 = verts[inds[i]];
                var t = FastBoundingBox2D.Compute(new []{t1, t2, t3});
                primitiveInfo.Add(new PrimitiveInfo(_primitives.Count, t, FastBoundingBox2D.Center(t)));
                _primitives.Add(t);
            }
            var orderedPrimitives = new List<Vector4>();
            _root = RecursiveBuild(primitiveInfo, 0, _primitives.Count, orderedPrimitives, 0);
        }

        private struct PrimitiveInfo
        {
            public readonly int PrimitiveIndex;
            public Vector4 Bounds;
            public readonly Vector2 Centroid;

            public PrimitiveInfo(int primitiveIndex, Vector4 bounds, Vector2 centroid)
            {
                PrimitiveIndex = primitiveIndex;
                Bounds = bounds;
                Centroid = centroid;
            }
        }

        public class BuildNode
        {
            public Vector4 Bounds;
            public readonly BuildNode Children0;
            public readonly BuildNode Children1;
            /// <summary>
            /// Interior nodes keep NPrimitives at 0 and leaves keep SplitAxis at -1, which
            /// separates the two kinds apart from the null children.
            /// </summary>
            public int SplitAxis, FirstPrimOffset, NPrimitives;

            public BuildNode(int first, int n, Vector4 b)
            {
                FirstPrimOffset = first;
                NPrimitives = n;
                Bounds = b;
                Children0 = null;
                Children1 = null;
                SplitAxis = -1;
            }
            public BuildNode(int axis, BuildNode c0, BuildNode c1)
            {
                Children0 = c0;
                Children1 = c1;
                Bounds = FastBoundingBox2D.Merge(c0.Bounds, c1.Bounds);
                SplitAxis = axis;
                NPrimitives = 0;
            }
        }

        private BuildNode RecursiveBuild(List<PrimitiveInfo> primitiveInfo, int start, int end, ICollection<Vector4> orderedPrimitives, int level)
        {
            // Compute bounds of all primitives in BVH node
            var bounds = primitiveInfo[start].Bounds;
            for (int i = start + 1; i < end; i++)
            {
                // Merge is folded pairwise, so this node's box covers every triangle box in
                // [start, end).
                bounds = FastBoundingBox2D.Merge(bounds, primitiveInfo[i].Bounds);
            }

            var nPrimitives = end - start;
            if (nPrimitives == 1 || level == _maxLevel)
            {
                // Create leaf BVHBuildNode
                return CreateLeaf(primitiveInfo, start, end, orderedPrimitives, bounds);
            }

            else
            {
                // Choose split dimension and position
                var centroidBounds = FastBoundingBox2D.Compute(primitiveInfo.GetRange(start, nPrimitives).Select((x) => x.Centroid));
                var extent = FastBoundingBox2D.Extent(centroidBounds);
                var dim = IndexOfLargestComponent(extent);
                // A zero spread means every centroid is the same point; no axis cut could separate
                // them, so the range ends as one leaf.
                if (extent.MaxComponent() == 0)
                {
                    // Create leaf BVHBuildNode
                    return CreateLeaf(primitiveInfo, start, end, orderedPrimitives, bounds);
                }
                // Partition primitives at the midpoint of the centroid bounds
                var pMid = FastBoundingBox2D.Center(centroidBounds).GetComponent(dim);
                // The sort runs over this node's slice alone, so ranges owned by other subtrees
                // keep their order.
                primitiveInfo.Sort(start, end - start, Comparer<PrimitiveInfo>.Create((x, y) =>
                {
                    var x1 = x.Centroid.GetComponent(dim);
                    var y1 = y.Centroid.GetComponent(dim);
                    if (x1 < y1) return -1;
                    if (x1 > y1) return 1;
                    return 0;
                }));
                // Because the slice is sorted, this is the boundary between centroids below pMid
                // and the rest. For example, centroids 1, 2, 9 and 10 give pMid 5.5, so the left
                // child gets two triangles.
                var mid = primitiveInfo.FindIndex(start, end - start, (x) => FastBoundingBox2D.Center(x.Bounds).GetComponent(dim) >= pMid);
                // For lots of prims with large overlapping bounding boxes, this
                // may fail to partition; in that case, split into equal counts.
                if (mid == start || mid == end) mid = (start + end) / 2;

                var c0 = RecursiveBuild(primitiveInfo, start, mid, orderedPrimitives, level + 1);
                var c1 = RecursiveBuild(primitiveInfo, mid, end, orderedPrimitives, level + 1);
                return new BuildNode(dim, c0, c1);
            }
        }

        private static int IndexOfLargestComponent(Vector2 v)
        {
            // Equal extents choose Y.
            return v.X > v.Y  ? 0 : 1;
        }

        private BuildNode CreateLeaf(IReadOnlyList<PrimitiveInfo> primitiveInfo, int start, int end, ICollection<Vector4> orderedPrimitives, Vector4 bounds)
        {
            // Each leaf records where its run starts in the shared ordered list, and the left
            // subtree is built first, so its runs come earlier.
            var firstPrimOffset = orderedPrimitives.Count;
            for (int i = start; i < end; i++)
            {
                var primitiveNumber = primitiveInfo[i].PrimitiveIndex;
                orderedPrimitives.Add(_primitives[primitiveNumber]);
            }
            return new BuildNode(firstPrimOffset, end - start, bounds);
        }

        public Vector4[] Flatten()
        {
            // With maxLevel 3 this allocates 15 entries; indices that no node reaches stay at the
            // default Vector4.
            var treeSize = (1 << _maxLevel + 1) - 1;
            var flat = new Vector4[treeSize];
            Flatten(flat, 0, _root);
            return flat;
        }

        private void Flatten(Vector4[] flat, int i, BuildNode node)
        {
            // Root at 0 and children at 2i+1 and 2i+2; with leaves capped at _maxLevel, no index
            // goes past the array end.
            flat[i] = node.Bounds;
            if (node.Children0 != null) Flatten(flat, i * 2 + 1, node.Children0);
            if (node.Children1 != null) Flatten(flat, i * 2 + 2, node.Children1);
        }
    }
}
