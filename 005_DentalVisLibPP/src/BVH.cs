/*
 * Builds a bounding volume hierarchy over the triangles of an indexed mesh and exports the node
 * boxes as one flat array. The constructor makes one box per index triple. RecursiveBuild then
 * splits triangle ranges at the midpoint of their centroids along the widest axis. It sorts each
 * sub-range of a shared list in place, so the two children own adjacent slices. Recursion stops at
 * one triangle, at _maxLevel, or when all centroids coincide, and Flatten writes the tree in heap
 * order.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP
{
    public static class BVHExtensions
    {
        /// <summary>
        /// Lets the split code address axes by number: 0, 1 and 2 map to X, Y and Z, and any other
        /// value throws ArgumentException.
        /// </summary>
        public static float GetComponent(this Vector3 v, int dimension)
        {
            switch (dimension)
            {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
                default: throw new ArgumentException("The input parameter dimension has a wrong value");
            }
        }

        /// <summary>
        /// Shifts box a by t1 and box b by t2, then requires overlap on all three axes; the
        /// comparisons are inclusive, so touching faces count.
        /// </summary>
        public static bool Intersects(this QuickBoundingBox a, QuickBoundingBox b, Vector3 t1, Vector3 t2)
        {
            return (a.Min.X + t1.X) <= (b.Max.X + t2.X) && (a.Max.X + t1.X) >= (b.Min.X + t2.X) &&
                (a.Min.Y + t1.Y) <= (b.Max.Y + t2.Y) && (a.Max.Y + t1.Y) >= (b.Min.Y + t2.Y) &&
                (a.Min.Z + t1.Z) <= (b.Max.Z + t2.Z) && (a.Max.Z + t1.Z) >= (b.Min.Z + t2.Z);
        }
    }
    public class BVH
    {
        private readonly BuildNode _root;
        private readonly List<QuickBoundingBox> _primitives;
        /// <summary>
        /// The root is level 0, so no node is deeper than _maxLevel, which is what Flatten's array
        /// size relies on.
        /// </summary>
        private readonly int _maxLevel;
        public BVH(RendererBase r, int maxLevel) : this(r.ExtVertices.Select((Vertex v) => v.Position).ToArray(), r.ExtIndices.ToArray(), maxLevel)
        {
        }
        public BVH(IReadOnlyList<Vector3> verts, IReadOnlyList<int> inds, int maxLevel)
        {
            _maxLevel = maxLevel;
            _primitives = new List<QuickBoundingBox>();
            var primitiveInfo = new List<PrimitiveInfo>();
            // Reads indices in triples and ignores leftovers that don't fill a triangle; at least
            // one triangle is required, since RecursiveBuild reads primitiveInfo[start]
            // unconditionally.
            for (var i = 2; i < inds.Count; i += 3)
            {
                // Triangle
                var t1 = verts[inds[i - 2]];
                var t2 = verts[inds[i - 1]];
                var t3 = verts[inds[i]];
                var t = new QuickBoundingBox(new[] { t1, t2, t3 });
                primitiveInfo.Add(new PrimitiveInfo(_primitives.Count, t, t.Center));
                _primitives.Add(t);
            }
            var orderedPrimitives = new List<QuickBoundingBox>();
            _root = RecursiveBuild(primitiveInfo, 0, _primitives.Count, orderedPrimitives, 0);
        }

        private struct PrimitiveInfo
        {
            public readonly int PrimitiveIndex;
            public QuickBoundingBox Bounds;
            public readonly Vector3 Centroid;

            public PrimitiveInfo(int primitiveIndex, QuickBoundingBox bounds, Vector3 centroid)
            {
                PrimitiveIndex = primitiveIndex;
                Bounds = bounds;
                Centroid = centroid;
            }
        }

        public class BuildNode
        {
            public QuickBoundingBox Bounds;
            public readonly BuildNode Children0;
            public readonly BuildNode Children1;
            /// <summary>
            /// SplitAxis is -1 on leaves; FirstPrimOffset and NPrimitives are meaningful only on
            /// leaves.
            /// </summary>
            public int SplitAxis, FirstPrimOffset, NPrimitives;

            public BuildNode(int first, int n, QuickBoundingBox b)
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
                Bounds = new QuickBoundingBox(c0.Bounds, c1.Bounds);
                SplitAxis = axis;
                NPrimitives = 0;
            }
        }

        private BuildNode RecursiveBuild(List<PrimitiveInfo> primitiveInfo, int start, int end, ICollection<QuickBoundingBox> orderedPrimitives, int level)
        {
            // Compute bounds of all primitives in BVH node
            QuickBoundingBox bounds = primitiveInfo[start].Bounds;
            // Folds each remaining triangle box into the running bounds with the two-box
            // constructor.
            for (int i = start + 1; i < end; i++)
            {
                bounds = new QuickBoundingBox(bounds, primitiveInfo[i].Bounds);
            }

            var nPrimitives = end - start;
            // Stopping at _maxLevel keeps every node index inside the array Flatten allocates.
            if (nPrimitives == 1 || level == _maxLevel)
            {
                // Create leaf BVHBuildNode
                return CreateLeaf(primitiveInfo, start, end, orderedPrimitives, bounds);
            }

            else
            {
                // Choose split dimension and position
                var centroidBounds = new QuickBoundingBox(primitiveInfo.GetRange(start, nPrimitives).Select((x) => x.Centroid));
                var extent = centroidBounds.Extent;
                var dim = IndexOfLargestComponent(extent);
                // A zero here means the centroids give no spread on any axis, so no midpoint can
                // separate them and the whole range becomes one leaf.
                if (extent.MaxComponent() == 0)
                {
                    // Create leaf BVHBuildNode
                    return CreateLeaf(primitiveInfo, start, end, orderedPrimitives, bounds);
                }
                else
                {
                    // Partition primitives at the midpoint of the centroid bounds
                    var pMid = centroidBounds.Center.GetComponent(dim);
                    // Sorts only [start, end) by centroid on the chosen axis and leaves the
                    // sibling ranges untouched, which turns the split into a single cut point.
                    primitiveInfo.Sort(start, end - start, Comparer<PrimitiveInfo>.Create((x, y) =>
                    {
                        var x1 = x.Centroid.GetComponent(dim);
                        var y1 = y.Centroid.GetComponent(dim);
                        if (x1 < y1) return -1;
                        if (x1 > y1) return 1;
                        return 0;
                    }));
                    // Takes the first sorted entry at or past the midpoint. For example, centroids
                    // 0, 1 and 4 give pMid 2, so mid is start + 2 and the children hold two
                    // triangles and one.
                    var mid = primitiveInfo.FindIndex(start, end - start, (x) => x.Bounds.Center.GetComponent(dim) >= pMid);
                    // For lots of prims with large overlapping bounding boxes, this
                    // may fail to partition; in that case, split into equal counts.
                    if (mid == start || mid == end) mid = (start + end) / 2;

                    var c0 = RecursiveBuild(primitiveInfo, start, mid, orderedPrimitives, level + 1);
                    var c1 = RecursiveBuild(primitiveInfo, mid, end, orderedPrimitives, level + 1);
                    return new BuildNode(dim, c0, c1);
                }
            }
        }

        /// <summary>
        /// Ties favour later axes: (3,3,1) picks Y and (2,2,2) picks Z.
        /// </summary>
        private static int IndexOfLargestComponent(Vector3 v)
        {
            return v.X > v.Y && v.X > v.Z ? 0 : (v.Y > v.Z ? 1 : 2);
        }

        private BuildNode CreateLeaf(IReadOnlyList<PrimitiveInfo> primitiveInfo, int start, int end, ICollection<QuickBoundingBox> orderedPrimitives, QuickBoundingBox bounds)
        {
            // The offset is the list length before appending, so the leaf's triangles sit at
            // [FirstPrimOffset, FirstPrimOffset + NPrimitives).
            var firstPrimOffset = orderedPrimitives.Count;
            for (int i = start; i < end; i++)
            {
                var primitiveNumber = primitiveInfo[i].PrimitiveIndex;
                orderedPrimitives.Add(_primitives[primitiveNumber]);
            }
            return new BuildNode(firstPrimOffset, end - start, bounds);
        }

        public QuickBoundingBox[] Flatten()
        {
            // The shift applies after the addition, as 1 << (_maxLevel + 1); maxLevel 2 gives 7
            // slots, a full binary tree of depth 2.
            var treeSize = (1 << _maxLevel + 1) - 1;
            var flat = new QuickBoundingBox[treeSize];
            Flatten(flat, 0, _root);
            return flat;
        }

        /// <summary>
        /// Heap layout: a node at i places its children at 2i+1 and 2i+2, so node 1 uses slots 3
        /// and 4.
        /// </summary>
        private void Flatten(QuickBoundingBox[] flat, int i, BuildNode node)
        {
            flat[i] = node.Bounds;
            if (node.Children0 != null) Flatten(flat, i * 2 + 1, node.Children0);
            if (node.Children1 != null) Flatten(flat, i * 2 + 2, node.Children1);
        }
    }
}
