/*
 * Computes bounds and normalization transforms for a renderer's mesh, keeps a list of CPU bounding
 * bodies mirrored into GPU buffers, and runs compute-shader queries and CPU analyses over the
 * vertex and index arrays. Normalization transforms vertices by VisibleWorld, reduces them to a
 * centre and radius (a sphere in 3D, an axis-aligned square in 2D), then translates that centre to
 * the origin and scales the radius to a fixed span. Every bounding-body mutator edits
 * `_boundingBodies` under GPULock, then calls UpdateBBB to rebuild `_bbb` and `_vb`, then
 * RequestUpdate; ComputeBBCounts reads those two buffers. MeshRaysTest and SegmentMeshComponents
 * read Vertices and Indices as a triangle list.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Interaction;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers
{
    public abstract partial class RendererBase : IRendererBase
    {

        #region Implementation of BaseRenderer

        // metrics
        protected void CalculateBoundingBox()
		{
			// Built from the raw vertex positions, so the box is in model space; VisibleWorld is
			// not applied here.
			OrientedBoundingBox = new QuickBoundingBox(Vertices.Select(v => v.Position).ToArray());
		}

        protected virtual bool ForbidFresnelTransparency => false;

        protected virtual bool AlwaysVisible => false;

        public virtual bool CanBeFocused => false;
        public virtual bool CanBeBaseForHitTest => true;

        public string DataPath { get; set; }
        public string FormattedPath
        {
            get
            {
                var _path = DataPath;
                // For a path Legacy reports as rooted, this yields the quoted file name without
                // extension followed by the full path in parentheses; any other path is returned
                // unchanged.
                return Legacy.IsPathRooted(_path) ? $"'{Legacy.GetFileNameWithoutExtension(_path)}' ({_path})" : _path;
            }
        }
        public bool IsDecoration { get; set; } = false;
        public bool IsDecorationOrContext => this.IsDecoration || Context.Value;

        public bool OmitFromShowHide { get; set; } = false;

        /// <summary>
        /// Five parts joined by semicolons; two renderers whose five parts all format the same
        /// produce the same key.
        /// </summary>
        public string UniqueKey =>
            $"{CurrentDentalObject.ToString()};" +
            $"{ReferenceDentalObject.ToString()};" +
            $"{CurrentToolObject.ToString()};" +
            $"{DataPath};" +
            $"{UniquePart}";

        // normalization
        public Matrix4x4 GetNormalizationMatrix()
        {
            // VisibleWorld is read once so every vertex in the lazy query is transformed by the
            // same matrix.
            var m = VisibleWorld;
            return GetNormalizationMatrix(Vertices.Select(v => Vector3.Transform(v.Position, m)));
        }

        /// <summary>
        /// System.Numerics uses row vectors, so the translation by -centroid applies before the
        /// scale; the bounding-sphere radius s becomes maxSpan afterwards. Example: centroid
        /// (1,2,3) and radius 10.665601 give translation (-1,-2,-3) and scale 2.
        /// </summary>
        public static Matrix4x4 GetNormalizationMatrix(IEnumerable<Vector3> pts)
        {
            var n = ComputeCentroidAndRadiusSphere(pts);
            var c = n.XYZ();
            var s = n.W;
            var maxSpan = 21.331202f;
            return Matrix4x4.CreateTranslation(-c) * Matrix4x4.CreateScale(maxSpan / s);
        }
        /// <summary>
        /// Each renderer's vertices go through its own VisibleWorld, so one matrix normalizes all
        /// meshes together in a shared world frame.
        /// </summary>
        public static Matrix4x4 GetNormalizationMatrix(IEnumerable<RendererBase> rs)
            => GetNormalizationMatrix
            (
                rs.SelectMany(r =>
                {
                    var m = r.VisibleWorld;
                    return r.Vertices.Select(v => Vector3.Transform(v.Position, m));
                })
            );

        public Matrix4x4 GetNormalizationMatrix2D()
        {
            var m = VisibleWorld;
            return GetNormalizationMatrix2D(Vertices.Select(v => Vector3.Transform(v.Position, m)));
        }

        /// <summary>
        /// Only Y and Z are measured and translated; X keeps its offset but is still scaled, since
        /// the scale is uniform. s is half the longest side of the YZ bounding square, not a circle
        /// radius.
        /// </summary>
        public static Matrix4x4 GetNormalizationMatrix2D(IEnumerable<Vector3> pts)
        {
            var n = ComputeCentroidAndRadiusQuad(pts.Select(pt => pt.YZ()));
            var c = n.XY();
            var s = n.Z;
            var maxSpan = 21.331202f;
            return Matrix4x4.CreateTranslation(-new Vector3(0, c.X, c.Y)) * Matrix4x4.CreateScale(maxSpan / s);
        }
        /// <summary>
        /// Same as the YZ variant but on the XY plane, so Z is scaled without being translated.
        /// </summary>
        public static Matrix4x4 GetNormalizationMatrix2DXY(IEnumerable<Vector3> pts)
        {
            var n = ComputeCentroidAndRadiusQuad(pts.Select(pt => pt.XY()));
            var c = n.XY();
            var s = n.Z;
            var maxSpan = 21.331202f;
            return Matrix4x4.CreateTranslation(-new Vector3(c.X, c.Y, 0)) * Matrix4x4.CreateScale(maxSpan / s);
        }
        /// <summary>
        /// Gathers every renderer's world-space YZ coordinates into one set, so all of them share
        /// one centre and scale.
        /// </summary>
        public static Matrix4x4 GetNormalizationMatrix2D(IEnumerable<RendererBase> rs)
        {
            var n = ComputeCentroidAndRadiusQuad
            (
                rs.SelectMany(r =>
                {
                    var m = r.VisibleWorld;
                    return r.Vertices.Select(v => Vector3.Transform(v.Position, m).YZ());
                })
            );
            var c = n.XY();
            var s = n.Z;
            var maxSpan = 21.331202f;
            return Matrix4x4.CreateTranslation(-new Vector3(0, c.X, c.Y)) * Matrix4x4.CreateScale(maxSpan / s);
        }
        public static Matrix4x4 GetNormalizationMatrix2DXY(IEnumerable<RendererBase> rs)
        {
            var n = ComputeCentroidAndRadiusQuad
            (
                rs.SelectMany(r =>
                {
                    var m = r.VisibleWorld;
                    return r.Vertices.Select(v => Vector3.Transform(v.Position, m).XY());
                })
            );
            var c = n.XY();
            var s = n.Z;
            var maxSpan = 21.331202f;
            return Matrix4x4.CreateTranslation(-new Vector3(c.X, c.Y, 0)) * Matrix4x4.CreateScale(maxSpan / s);
        }

        public Vector3 Centroid => _centroid;
        public float Radius => _radius;
        /// <summary>
        /// World-space counterpart of Centroid, which is stored in model space.
        /// </summary>
        public Vector3 CentroidW => Vector3.Transform(_centroid, VisibleWorld);

        public ETernary? OverrideIsUpper { get; set; }

        /// <summary>
        /// While the target splits upper and lower halves, the getter derives the half from
        /// CurrentDentalObject and falls back to ReferenceDentalObject when the current object is
        /// neither; the setter only stores `_position`, which is returned only when splitting is
        /// off.
        /// </summary>
        public ERendererPosition Position
		{
			get
            {
                if (Target.ActualSplitUpperAndLower.Value)
                {
                    if (CurrentDentalObject.IsLower())
                    {
                        return ERendererPosition.LowerHalf;
                    }
                    else if (CurrentDentalObject.IsUpper())
                    {
                        return ERendererPosition.UpperHalf;
                    }
                    else
                    {
                        return ReferenceDentalObject.IsLower() ? ERendererPosition.LowerHalf : ERendererPosition.UpperHalf;
                    }
                }
                else
                {
                    return _position;
                }
			}
			set
			{
                _position = value;
			}
		}

        #endregion

        #region static

        /// <summary>
        /// Packs centre into XYZ and radius into W; an empty set returns all zeros instead of
        /// calling into Extensions2.
        /// </summary>
        public static Vector4 ComputeCentroidAndRadiusSphere(IEnumerable<Vector3> pts)
        {
            var _pts = pts.ToArray();
			if (_pts.Length == 0)
			{
				return Vector4.Zero;
			}
            Extensions2.ComputeBoundingSphere(_pts, out var centroid, out var radius);
            return new Vector4(centroid, radius);
        }

        /// <summary>
        /// Radius is half the largest size component. Example: size (4,10,6) gives radius 5.
        /// </summary>
        public static Vector4 ComputeCentroidAndRadiusBox(IEnumerable<Vector3> pts)
        {
            var _pts = pts.ToArray();
			if (_pts.Length == 0)
			{
				return Vector4.Zero;
			}
            var bbox = new QuickBoundingBox(_pts);
            return new Vector4(bbox.Center, bbox.Size.MaxComponent() / 2);
        }
        public static float ComputeZMiddle(IEnumerable<Vector3> pts)
        {
            var _pts = pts.ToArray();
            // The midpoint of the Z range; points from Z 2 to Z 10 give 6.
            return _pts.Length == 0 ? 0 : (_pts.Min(pt => pt.Z) + _pts.Max(pt => pt.Z)) * 0.5f;
        }
        /// <summary>
        /// Centre is the mean of the points and radius is the largest distance from it, found on
        /// squared distances with one square root at the end. Example: (0,0),(2,0),(4,0) give
        /// centre (2,0) and radius 2.
        /// </summary>
        public static Vector3 ComputeCentroidAndRadiusCircle(IEnumerable<Vector2> pts)
        {
            var _pts = pts.ToArray();
            var count = _pts.Length;
            if (count == 0)
            {
                return Vector3.Zero;
            }
            var centroid = Vector2.Zero;
            for (int i = 0; i < count; ++i)
            {
                centroid += _pts[i];
            }
            centroid /= count;
            float maxSoFar = 0.0f;
            for (int i = 0; i < count; ++i)
            {
                maxSoFar = Math.Max(maxSoFar, Vector2.DistanceSquared(centroid, _pts[i]));
            }
            var r = (float)Math.Sqrt(maxSoFar);
            return new Vector3(centroid, r);
        }
        /// <summary>
        /// Returns the centre of the axis-aligned bounds in XY and half the longer side in Z.
        /// Example: (0,0) and (4,2) give centre (2,1) and half-extent 2.
        /// </summary>
        public static Vector3 ComputeCentroidAndRadiusQuad(IEnumerable<Vector2> pts)
        {
            var _pts = pts.ToArray();
            var count = _pts.Length;
            if (count == 0)
            {
                return Vector3.Zero;
            }
            // Seeded with the float extremes so the first point replaces both bounds.
            var minSoFar = new Vector2(float.MaxValue);
            var maxSoFar = new Vector2(float.MinValue);
            for (int i = 0; i < count; ++i)
            {
				minSoFar = Vector2.Min(minSoFar, _pts[i]);
				maxSoFar = Vector2.Max(maxSoFar, _pts[i]);
			}
            return new Vector3((minSoFar + maxSoFar) * 0.5f, (maxSoFar - minSoFar).MaxComponent() / 2);
        }

        #endregion

        public async Task SaveAsAsync(string dst)
        {
            // Wraps this renderer in a Geometry and lets the target's GeometryManager write it to
            // dst.
            var geoToSave = new Geometry(this, false);
            await Target.GeometryManager.Write(dst, geoToSave);
        }

        // custom rendering
        protected virtual void CustomRendering() { }
        protected virtual void CustomRendering(DX_Buffer_Vertex<DirectX.Vertex> v, DX_Buffer_Index i) { }

        /// <summary>
        /// With no Target this does nothing.
        /// </summary>
        protected virtual void RequestUpdate()
        {
            Target?.RequestUpdate();
        }

        /// <summary>
        /// The lock covers only the list edit; UpdateBBB takes GPULock again itself, then a redraw
        /// is requested.
        /// </summary>
        public void AddBoundingBody(BoundingBodyCPU b)
        {
            lock (GPULock)
            {
                _boundingBodies.Add(b);
            }
            UpdateBBB();
            RequestUpdate();
        }
        /// <summary>
        /// Removing a body that is not in the list still rebuilds the buffers and requests a
        /// redraw.
        /// </summary>
        public void RemoveBoundingBody(BoundingBodyCPU b)
        {
            lock (GPULock)
            {
                _boundingBodies.Remove(b);
            }
            UpdateBBB();
            RequestUpdate();
        }
        public void ClearBoundingBodies()
        {
            lock (GPULock)
            {
                _boundingBodies.Clear();
            }
            UpdateBBB();
            RequestUpdate();
        }
        /// <summary>
        /// Null counts as an empty list. When the counts match and every pair, compared by index,
        /// converts to equal values, it returns with no rebuild or redraw; the same bodies in a
        /// different order count as a change.
        /// </summary>
        public void SyncBoundingBodies(IList<BoundingBodyCPU> bs)
        {
            bs = bs ?? Array.Empty<BoundingBodyCPU>();
            lock (GPULock)
            {
                if (_boundingBodies.Count == bs.Count)
                {
                    var equal = true;
                    for (int i = 0; i < bs.Count; ++i)
                    {
                        var bbn = bs[i];
                        var bbe = this._boundingBodies[i];
                        if (bbn.Convert() != bbe.Convert())
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                    {
                        return;
                    }
                }
                _boundingBodies.Clear();
                _boundingBodies.AddRange(bs);
            }
            UpdateBBB();
            RequestUpdate();
        }
        /// <summary>
        /// No bodies means both GPU buffers are deleted. Otherwise they are resized to the body
        /// count and vertex count, then filled with converted bodies and model-space vertex
        /// positions.
        /// </summary>
        private void UpdateBBB()
        {
            lock (GPULock)
            {
                var count = _boundingBodies.Count;
                if (count == 0)
                {
                    DX_Resource.Delete(ref _bbb);
                    DX_Resource.Delete(ref _vb);
                }
                else
                {
                    var ic = Target.ImmediateContext;
                    DX_Resource.Resize(ref _bbb, ic, count);
                    _bbb.Upload(_boundingBodies.Select(b => b.Convert()).ToArray());
                    DX_Resource.Resize(ref _vb, ic, Vertices.Length);
                    _vb.Upload(Vertices.Select(v => v.Position).ToArray());
                }
            }
        }
        /// <summary>
        /// Returns 0 without GPU work when there are no bodies. Otherwise, inside the target's
        /// lock-step call, it binds the vertex and body buffers plus a temporary args buffer and a
        /// zeroed one-int counter, dispatches CountVerticesInBBs over all vertices, and downloads
        /// the counter.
        /// </summary>
        public int ComputeBBCounts()
        {
            if (_boundingBodies.Any())
            {
                var shader = Target.MeshProcessingShader;
                var ic = Target.ImmediateContext;
                return Target.ExecuteInLockStep(() =>
                {
                    // The using declarations dispose these temporary buffers and bindings when the
                    // lambda returns.
                    using var count = new DX_Buffer_Structured<int>(ic, 1);
                    using var args = new DX_Buffer_Structured<PerObject>(ic, 1);
                    using var _ = SRVBinding.Generate(_vb, shader, "Vertices");
                    using var __ = SRVBinding.Generate(_bbb, shader, "BoundingBodies");
                    using var ___ = SRVBinding.Generate(args, shader, "Args");
                    using var ____ = UAVBinding.Generate(count, shader, "Count");
                    count.ClearUAV();
                    args.Upload(new[] { GeneratePerObject() });
                    shader.Invoke1D("CountVerticesInBBs", _vb.Count, 1024);
                    var res = new int[1];
                    count.Download(res);
                    return res[0];
                });
            }
            return 0;
        }
        /// <summary>
        /// Returns one entry per ray, null for a miss; an empty list returns an empty array without
        /// GPU work. A hit holds the first Indices position of the struck triangle, barycentric
        /// weights a and b, and the hit point in model space.
        /// </summary>
        public Tuple<int, float, float, Vector3>[] MeshRaysTest(List<Ray> rays)
        {
            var count = rays.Count;
            var res = new Tuple<int, float, float, Vector3>[count];
            if (rays.Any())
            {
                var shader = Target.MeshProcessingShader;
                var ic = Target.ImmediateContext;
                var vs = Vertices.Select(v => v.Position).ToArray();
                // Groups Indices into triangles of three; these are uploaded and also used to
                // rebuild hit points on the CPU.
                var es = Indices.SplitByIntoArray(3, a => new Int3(a)).ToArray();
                var hs = Target.ExecuteInLockStep(() =>
                {
                    using var vb = new DX_Buffer_Structured<Vector3>(ic, Vertices.Length);
                    using var eb = new DX_Buffer_Structured<Int3>(ic, Indices.Length / 3);
                    // Two Vector3 entries per ray, position then direction, which is why the size
                    // is count * 2.
                    using var rb = new DX_Buffer_Structured<Vector3>(ic, count * 2);
                    using var cb = new DX_Buffer_Structured<Int3>(ic, 1);
                    vb.Upload(vs);
                    eb.Upload(es);
                    rb.Upload(rays.SelectMany(r => new[] { r.Position, r.Direction }).ToArray());
                    // Counters carry the ray count and the triangle count, with the third slot 0.
                    cb.Upload(new[] { new Int3(count, eb.Count, 0) });
                    using var hb = new DX_Buffer_Structured<Int3>(ic, count);
                    using var _ = SRVBinding.Generate(vb, shader, "Vertices");
                    using var __ = SRVBinding.Generate(eb, shader, "Indices");
                    using var ___ = SRVBinding.Generate(rb, shader, "Rays");
                    using var ____ = SRVBinding.Generate(cb, shader, "Counters");
                    using var _____ = UAVBinding.Generate(hb, shader, "Hits");
                    hb.ClearUAV();
                    shader.Invoke1D("MeshRaysTest", count, 512);
                    var res = new Int3[count];
                    hb.Download(res);
                    return res;
                });
                for (int i = 0; i < count; ++i)
                {
                    var hit = hs[i];
                    // In X the shader writes the triangle index plus one, so 0 means no hit.
                    if (hit.X == 0)
                    {
                        res[i] = null;
                    }
                    else
                    {
                        var id = hit.X - 1;
                        var e = es[id];
                        var e0 = e.X;
                        var e1 = e.Y;
                        var e2 = e.Z;
                        // Y and Z are stored as int bits because the Hits buffer is Int3; they are
                        // reinterpreted here as float weights.
                        var a = BitConverter.Int32BitsToSingle(hit.Y);
                        var b = BitConverter.Int32BitsToSingle(hit.Z);
                        var p = vs[e0] * (1.0f - a - b) + vs[e1] * a + vs[e2] * b;
                        // Example: hit.X 5 is triangle 4, reported as index offset 12; a 0.25 and
                        // b 0.5 weight the corners 0.25, 0.25 and 0.5.
                        res[i] = new Tuple<int, float, float, Vector3>(id * 3, a, b, p);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Union-find over vertex indices in which a root always points to a smaller index, so
        /// `ids[k] &lt;= k` holds and each root walk ends. Returns one list of vertex indices per
        /// connected component, ordered by first appearance of each root. Example: triangles
        /// (0,1,2) and (2,3,4) with vertex 5 in no triangle give {0,1,2,3,4} and {5}.
        /// </summary>
        public virtual List<int>[] SegmentMeshComponents()
        {
            var ids = Enumerable.Range(0, Vertices.Length).ToArray();
            for (int i = 0; i < Indices.Length; i += 3)
            {
                var a = Indices[i];
                var b = Indices[i + 1];
                var c = Indices[i + 2];
                while (a != ids[a]) a = ids[a];
                while (b != ids[b]) b = ids[b];
                while (c != ids[c]) c = ids[c];
                // The three roots are merged under the smallest, keeping roots pointing only
                // downward.
                var min = Math.Min(Math.Min(a, b), c);
                if (a > min) ids[a] = min;
                if (b > min) ids[b] = min;
                if (c > min) ids[c] = min;
            }
            // Second pass points every vertex directly at its root, so comparing ids values below
            // groups correctly.
            for (int i = 0; i < Vertices.Length; ++i)
            {
                var j = i;
                while (j != ids[j]) j = ids[j];
                ids[i] = j;
            }
            var segIDs = ids.Distinct().ToArray();
            var segIs = new List<int>[segIDs.Length];
            // Scans all vertices once per component, so cost grows with components times vertices.
            for (int i = 0; i < segIDs.Length; ++i)
            {
                var t = segIDs[i];
                var l = new List<int>();
                for (int j = 0; j < Vertices.Length; ++j)
                {
                    if (ids[j] == t)
                    {
                        l.Add(j);
                    }
                }
                segIs[i] = l;
            }
            return segIs;
        }

        public void AppendData(List<DirectX.Vertex> vs, List<int> es)
        {
            // The old count is read before Vertices is replaced, so appended indices are shifted
            // past the existing vertices. Example: with 100 vertices, appended triangle (0,1,2)
            // becomes (100,101,102).
            var indexBefore = NumVertices;
            Vertices = Vertices.Plus(vs).ToArray();
            Indices = Indices.Plus(es.Select(i => i + indexBefore)).ToArray();
            FillBuffers();
        }
        /// <summary>
        /// Passes straight through to World, and subclasses may override it.
        /// </summary>
        public virtual Matrix4x4 WorldM
        {
            get => World;
            set => World = value;
        }
        public virtual void ModifyWorldM(Func<Matrix4x4, Matrix4x4> f)
        {
            ModifyWorld(f);
        }
        /// <summary>
        /// Copies all three transformation matrices so both renderers place their geometry the same
        /// way.
        /// </summary>
        public void SetTransformationsFrom(RendererBase src)
        {
            World = src.World;
            PostWorld = src.PostWorld;
            CurrentMoveWorld = src.CurrentMoveWorld;
        }
        /// <summary>
        /// Bakes mV into the vertex data in place, with normals transformed by a separate matrix
        /// derived from mV, then refreshes the vertex buffer; World is not changed.
        /// </summary>
        public void Transform(Matrix4x4 mV)
        {
            var mN = DirectX.Vertex.GetNormalTransformation(mV);
            for (int i = 0; i < Vertices.Length; ++i)
            {
                var v = Vertices[i];
                Vertices[i] = v.Transform(ref mV, ref mN);
            }
            UpdateVertexBuffer();
        }

        /// <summary>
        /// Forwards to the mesh held in `_universalMesh`.
        /// </summary>
        public bool DiagnoseAndCloseHoles(bool patch) => _universalMesh.Value.DiagnoseAndCloseHoles(patch);

        public UniversalMesh.RaftType6Plate RaftType6Trace(Int2 plateInPixels, Vector2 pixelInUMs, bool flipY, List<Vector3> lines, float bottomInnerRadius, float bottomOuterRadius, float topInnerRadius, float outerHeight, float innerHeight, Vector3 scaling3, IList<int> indices)
        => _universalMesh.Value.RaftType6Trace(plateInPixels, pixelInUMs, flipY, lines, bottomInnerRadius, bottomOuterRadius, topInnerRadius, outerHeight, innerHeight, scaling3, indices);
    }
}
