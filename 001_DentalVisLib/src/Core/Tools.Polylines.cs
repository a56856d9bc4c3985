/*
 * Helpers that run mesh, polyline and image work through the native `API` calls inside dispatched
 * parallel tasks, returning managed arrays, handles or flags to async callers. Each polyline
 * helper has the same shape: a public async entry point allocates temporary handles and calls a
 * private `Core` pair. The outer core loads the input points into a handle. The inner core chains
 * the native steps with `||`, so the first failing `FailTaskIf` stops the chain and the result is
 * set only when every step passed. The image helpers build `GridBuffer` values or PNG bytes
 * directly, without a task.
 */
using Dental.VisLibPP.Renderers;
using Dental.Utils.Graphics;
using Core3D_WinRT;
using System.Numerics;
using Dental.Utils.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Core;
using Dental.VisLibPP;
using Dental.Utils;
using SkiaSharp;

namespace Dental.VisLib.Core
{
    public static partial class Tools
    {
        /// <summary>
        /// Simplifies an outline over a renderer's own geometry. The vertex positions and indices
        /// are uploaded into a temporary matrix-typed handle first, so the native routines can
        /// address the mesh by handle.
        /// </summary>
        public static async Task<Vector3[]> SimplifyPolylineAsync(RendererBase mesh, IList<Vector3> poly, int index = -1, float error = .07f)
        {
            // An empty input returns at once, without dispatching a task or allocating handles.
            if (poly.Count == 0) return Array.Empty<Vector3>();
            return await new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                // Each `using var` handle is disposed when the lambda exits, in reverse
                // declaration order. The result must therefore be copied into managed memory
                // before then, which `getPolyline` does in the core.
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_4x4DiagStaticMatrix);
                using var meshh = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                using var polyh = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                var positions = mesh.ExtVertices.CombineUniformIntoArray(v => v.Position.ToArray());
                var indices = mesh.ExtIndices.ToArray();
                // If the mesh upload fails, the task is marked failed and no result is set.
                if (t.FailTaskIf(API.setMesh(h1.Cast, positions, indices), nameof(API.setMesh), h1.Handle))
                    return;
                SimplifyPolylineCore(h1.Handle, poly, index, error, t, meshh.Handle, polyh.Handle);
            }).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Loads `poly` into `src`, bound to `mesh`, runs the index-based refine/segment/outline
        /// chain into `dst`, then reads `dst` back. The returned flag is true on failure, so
        /// callers test it negated.
        /// </summary>
        private static bool SimplifyPolylineCore(eDentalObject mesh, IList<Vector3> poly, int index, float error,
            DispatchedParallelTaskC<Vector3[]> t, eDentalObject src, eDentalObject dst)
        {
            float[] p = null;
            var failed = t.FailTaskIf(API.setPolyline((ulong)src, (ulong)mesh, poly.CombineUniformIntoArray(v => v.ToArray())), nameof(API.setPolyline), mesh) ||
                SimplifyPolylineCore(mesh, src, dst, index, error, t) ||
                t.FailTaskIf(API.getPolyline((ulong)dst, out p), nameof(API.getPolyline), dst);
            if (!failed)
                t.SetTaskResult(p.SplitByIntoArray(3, v => v.ToVector3()).ToArray());
            return failed;
        }
        /// <summary>
        /// The steps run in order: refine `src` to the `error` tolerance, segment a mesh region
        /// using `index`, then write the outline of those segments into `dst`. Each step consumes
        /// the previous one's output, so the order cannot change.
        /// </summary>
        private static bool SimplifyPolylineCore(eDentalObject mesh, eDentalObject src, eDentalObject dst, int index, float error, DispatchedParallelTask t)
        {
            int[] segments;
            return t.FailTaskIf(API.refinePolyline((ulong)src, error), nameof(API.refinePolyline), src) ||
                t.FailTaskIf(API.segmentMeshRegion((ulong)src, index, out segments), nameof(API.segmentMeshRegion), src) ||
                t.FailTaskIf(API.computeMeshSegmentOutline((ulong)mesh, segments, error, (ulong)dst), nameof(API.computeMeshSegmentOutline), mesh);
        }
        /// <summary>
        /// In-place variant: the simplified result is built in a temporary handle and copied back
        /// into `poly` only when every step succeeded, so a failure leaves `poly` untouched. `poly`
        /// is passed in the third constructor slot, the same slot `Offset` uses for the handle it
        /// changes.
        /// </summary>
        public static async Task<bool> SimplifyPolylineAsync(eDentalObject mesh, eDentalObject poly, Vector3 dir, float error = .05f)
        {
            return await new DispatchedParallelTask(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                if (!SimplifyPolylineCore(mesh, poly, h1.Handle, dir, error, t))
                    t.FailTaskIf(API.copy(h1.Cast, (ulong)poly), nameof(API.copy), h1.Handle);
            }, new[] { mesh }, new[] { poly }).WaitUntilFinishedAndReportStatusEx();
        }
        /// <summary>
        /// Same as the renderer overload, but `mesh` is already a native handle, so no upload is
        /// needed, and `dir` selects the region instead of an index.
        /// </summary>
        public static async Task<Vector3[]> SimplifyPolylineAsync(eDentalObject mesh, IList<Vector3> poly, Vector3 dir, float error = .05f)
        {
            if (poly.Count == 0) return Array.Empty<Vector3>();
            return await new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                using var h2 = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                SimplifyPolylineCore(mesh, poly, dir, error, t, h1.Handle, h2.Handle);
            }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Renderer overload using a direction: it uploads the geometry as above, then follows the
        /// direction-based chain.
        /// </summary>
        public static async Task<Vector3[]> SimplifyPolylineAsync(RendererBase mesh, IList<Vector3> poly, Vector3 dir, float error = .05f)
        {
            if (poly.Count == 0) return Array.Empty<Vector3>();
            return await new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_4x4DiagStaticMatrix);
                using var meshh = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                using var polyh = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure);
                var positions = mesh.ExtVertices.CombineUniformIntoArray(v => v.Position.ToArray());
                var indices = mesh.ExtIndices.ToArray();
                if (t.FailTaskIf(API.setMesh(h1.Cast, positions, indices), nameof(API.setMesh), h1.Handle))
                    return;
                SimplifyPolylineCore(h1.Handle, poly, dir, error, t, meshh.Handle, polyh.Handle);
            }).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Direction-based counterpart of the index-based outer core. It has the same load,
        /// simplify and read-back flow and the same true-means-failed return.
        /// </summary>
        private static bool SimplifyPolylineCore(eDentalObject mesh, IList<Vector3> poly, Vector3 dir, float error,
    DispatchedParallelTaskC<Vector3[]> t, eDentalObject src, eDentalObject dst)
        {
            float[] p = null;
            var failed = t.FailTaskIf(API.setPolyline((ulong)src, (ulong)mesh, poly.CombineUniformIntoArray(v => v.ToArray())), nameof(API.setPolyline), mesh) ||
                SimplifyPolylineCore(mesh, src, dst, dir, error, t) ||
                t.FailTaskIf(API.getPolyline((ulong)dst, out p), nameof(API.getPolyline), dst);
            if (!failed)
                t.SetTaskResult(p.SplitByIntoArray(3, v => v.ToVector3()).ToArray());
            return failed;
        }
        /// <summary>
        /// Identical to the index-based chain, except that `segmentMeshRegion` receives `dir`
        /// flattened to three floats.
        /// </summary>
        private static bool SimplifyPolylineCore(eDentalObject mesh, eDentalObject src, eDentalObject dst, Vector3 dir, float error, DispatchedParallelTask t)
        {
            int[] segments;
            return t.FailTaskIf(API.refinePolyline((ulong)src, error), nameof(API.refinePolyline), src) ||
                t.FailTaskIf(API.segmentMeshRegion((ulong)src, dir.ToArray(), out segments), nameof(API.segmentMeshRegion), src) ||
                t.FailTaskIf(API.computeMeshSegmentOutline((ulong)mesh, segments, error, (ulong)dst), nameof(API.computeMeshSegmentOutline), mesh);
        }
        /// <summary>
        /// Returns the task object without awaiting it, so the caller decides when to wait.
        /// `preventFetching` is copied onto the task before the offset runs.
        /// </summary>
        public static DispatchedParallelTask Offset(eDentalObject dst, float offset, bool preventFetching = false)
        {
            return new DispatchedParallelTask(t =>
            {
                t.PreventFetching = preventFetching;
                OffsetCore(t, dst, offset);
            }, null, new[] { dst });
        }
        /// <summary>
        /// Exposed separately so an already running task can apply an offset inline. It returns
        /// true when `offsetMesh` failed.
        /// </summary>
        public static bool OffsetCore(DispatchedParallelTask t, eDentalObject dst, float offset)
        {
            return t.FailTaskIf(API.offsetMesh((ulong)dst, offset, 1), nameof(API.offsetMesh), dst);
        }
        /// <summary>
        /// Creates a new handle of the same kind as `o` and copies `o` into it. It returns the new
        /// handle, or the default value if any step failed.
        /// </summary>
        public static async Task<eDentalObject> DuplicateAsync(eDentalObject o, bool? doNotSave = null)
        {
            return (await new DispatchedParallelTaskS<eDentalObject>(t =>
            {
                t.PreventFetching = true;
                var isFixed = HasFixedMask(o);
                // An explicit `doNotSave` argument wins. Otherwise the flag is read from the
                // source handle's extended info in the state machine.
                var isDoNotSave = doNotSave ?? (StateMachine.Instance!.GetHandleExOfNoBlock(o).DoNotSave);
                // Strips the extended-info bits from `o`, so the copy's type comes only from the
                // remaining bits plus the fixed mask chosen below.
                var copyMask = o & ~eDentalObject.HandleExInfoMask;
                t.TriggerDoNotSaveUpdates = !isDoNotSave;
                t.TriggerFixUpdates = !isFixed;
                // The steps run in order: create the handle, clear its save flag when needed, then
                // copy. The chain stops at the first failure, and no result is set in that case.
                if (t.FailTaskIf(API.createCustomHandle((ulong)(copyMask | GetFixedMask(isFixed)), out var copy), nameof(API.createCustomHandle)) ||
                    (isDoNotSave && t.FailTaskIf(API.setDoSave(copy, false), nameof(API.setDoSave), copy)) || t.FailTaskIf(API.copy((ulong)o, copy), nameof(API.copy), o))
                    return;
                var c = copy.Cast();
                // Registers the copy on the task lists that match its flags, then publishes it as
                // both the result and a task output.
                if (isDoNotSave) t.DoNotSaves.Add(c);
                if (isFixed) t.Fixes.Add(c);
                t.SetTaskResult(c);
                t.AddOutput(c);
            }, new[] { o }, [], []).WaitUntilFinishedAndGetResultEx()).GetValueOrDefault();
        }
        /// <summary>
        /// Flattens the points into an x,y,z float array and defers to the float overload.
        /// </summary>
        public static Task<Vector3[]> SamplePolylineAsync(eDentalObject mesh, Vector3[] poly, bool closed, float dist = .9f)
        {
            return SamplePolylineAsync(mesh, poly.CombineUniformIntoArray(v => v.ToArray()), closed, dist);
        }
        /// <summary>
        /// `closed` decides whether the temporary handle carries `CircularClosure`. An empty array
        /// returns without dispatching.
        /// </summary>
        public static async Task<Vector3[]> SamplePolylineAsync(eDentalObject mesh, float[] poly, bool closed, float dist = .9f)
        {
            if (poly.Length == 0) return Array.Empty<Vector3>();
            return await new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | (closed ? eDentalObject.CircularClosure : 0));
                SamplePolylineCore(mesh, poly, dist, t, h1.Handle);
            }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Loads the flat points into `src` over `mesh`, resamples them, and converts the returned
        /// floats to points. It returns true on failure.
        /// </summary>
        private static bool SamplePolylineCore(eDentalObject mesh, float[] poly, float dist,
            DispatchedParallelTaskC<Vector3[]> t, eDentalObject src)
        {
            float[] p = null;
            var failed = t.FailTaskIf(API.setPolyline((ulong)src, (ulong)mesh, poly), nameof(API.setPolyline), mesh) ||
                SamplePolylineCore(src, dist, t, out p);
            if (!failed)
                t.SetTaskResult(p.SplitByIntoArray(3, v => v.ToVector3()).ToArray());
            return failed;
        }
        /// <summary>
        /// Refines with a fixed 0.1 tolerance, then asks for evenly spaced points `dist` apart,
        /// with `normal` fixed to +Z. `data` stays null if a step fails.
        /// </summary>
        private static bool SamplePolylineCore(eDentalObject src, float dist, DispatchedParallelTask t, out float[] data)
        {
            data = null;
            float[] normal = [0, 0, 1];
            return t.FailTaskIf(API.refinePolyline((ulong)src, .1f), nameof(API.refinePolyline), src) ||
                t.FailTaskIf(API.getEquidistPolyline((ulong)src, dist, normal, out data), nameof(API.getEquidistPolyline), src);
        }
        /// <summary>
        /// Wraps the request's volume as a grid. The dimensions come from `EntireD`, and the
        /// voxel-to-world transform is flattened into `World`.
        /// </summary>
        public static Core3D_WinRT.GridBuffer AsGridBuffer(this Dental.VisLibPP.Application3D.SlicingRequest rq)
        {
            var whd = rq.Results.EntireD;
            return new GridBuffer { Data = rq.Volume, Width = (uint)whd.X, Height = (uint)whd.Y, Depth = (uint)whd.Z, World = rq.Results.IJK2XYZ.ToArray() };
        }
        /// <summary>
        /// Each float pixel is stored by its raw bit pattern as a `uint`, not by a numeric
        /// conversion. `Depth` is 1 because a 2D image is one slice.
        /// </summary>
        public static Core3D_WinRT.GridBuffer AsGridBuffer(this Dental.Utils.Graphics.SoftwareImageF img, Matrix4x4 ij2xy)
        {
            return new GridBuffer
            {
                Data = img.Data.Select(f => new Float2UInt(f).UInt32Bits).ToArray(),
                Width = (uint)img.Width,
                Height = (uint)img.Height,
                Depth = 1,
                World = ij2xy.ToArray()
            };
        }
        public static SoftwareImagePNG? SKEncodeAsPNG(SoftwareImage4 src)
        {
            return (SoftwareImagePNG?)SoftwareImagePNG.FromImage(src);
        }
        /// <summary>
        /// Encodes one-byte-per-pixel data as an opaque Gray8 PNG using every filter at compression
        /// level 9. `src.Data` must hold at least `Width*Height` bytes, because the pixmap uses the
        /// default row stride of `Width`.
        /// </summary>
        public static unsafe SoftwareImagePNG? SKEncodeAsGrayScalePNG(SoftwareImage1 src)
        {
            var encoder_opts = new SKPngEncoderOptions(SKPngEncoderFilterFlags.AllFilters, 9);
            var opts = new SKImageInfo(src.Width, src.Height, SKColorType.Gray8);
            var o2 = opts.WithAlphaType(SKAlphaType.Opaque);
            // The array is pinned only while the pixmap and encoded data live. `ToArray` copies
            // the bytes out before both are disposed.
            fixed (byte* raw_data = src.Data)
            using (var pm = new SKPixmap(o2, new IntPtr(raw_data)))
            using (var data = pm.Encode(encoder_opts))
            {
                return new SoftwareImagePNG(data.ToArray(), src.Width, src.Height, src.Empty);
            }
        }

        public static SoftwareImagePNG? OldEncodeAsPNG(SoftwareImage4 src)
        {
            // Returns null whenever the native encoder reports anything other than `Success`.
            return API.encodeAsPNG(src.Data, (uint)src.Width, (uint)src.Height, out var res) == eStatus.Success ? new SoftwareImagePNG(res, src.Width, src.Height, src.Empty) : null;
        }
        /// <summary>
        /// Returns the nearest vertex index for the direction, or -1 when the native call fails.
        /// </summary>
        public static async Task<int> SearchNearestVertexAsync(eDentalObject mesh, Vector3 direction)
        {
            return (await new DispatchedParallelTaskS<int>(t =>
            {
                if (t.FailTaskIf(API.searchNearestVertex((ulong)mesh, direction.ToArray(), out var o), nameof(API.searchNearestVertex), mesh))
                    return;
                t.SetTaskResult(o);
            }, new[] { mesh }).WaitUntilFinishedAndGetResultEx()).GetValueOrDefault(-1);
        }
        /// <summary>
        /// `compareMeshes` yields one distance per position. An index is kept when its absolute
        /// distance is strictly below `r`. For example, with r=0.2 and distances [0.1, -0.3, 0.2],
        /// only index 0 is kept.
        /// </summary>
        public static async Task<int[]> FindSamePointsOn1stMeshAsync(eDentalObject first, eDentalObject second, float r)
        {
            return await new DispatchedParallelTaskC<int[]>(t =>
            {
                float[] dst;
                if (t.FailTaskIf(API.compareMeshes((ulong)first, (ulong)second, r, 0, 0, out dst), nameof(API.compareMeshes), first))
                    return;
                var s = new List<int>();
                for (int i = 0; i < dst.Length; i++)
                {
                    if (Math.Abs(dst[i]) < (r))
                    {
                        s.Add(i);
                    }
                }
                t.SetTaskResult(s.ToArray());
            }, new[] { second, first }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Cuts the `srcEs` patch out of `src` into a temporary handle, compares `dst` against that
        /// patch, and returns the indices whose absolute distance is strictly below `r`.
        /// </summary>
        public static async Task<int[]> RemapPointsAsync(eDentalObject src, int[] srcEs, eDentalObject dst, float r)
        {
            return await new DispatchedParallelTaskC<int[]>(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_4x4DiagStaticMatrix);
                if (t.FailTaskIf(API.extractMeshPatch((ulong)src, srcEs, true, h1.Cast), nameof(API.extractMeshPatch), src))
                    return;
                float[] dists;
                if (t.FailTaskIf(API.compareMeshes((ulong)dst, h1.Cast, r, 0, 0, out dists), nameof(API.compareMeshes), dst))
                    return;
                var s = new List<int>();
                for (int i = 0; i < dists.Length; i++)
                {
                    if (Math.Abs(dists[i]) < (r))
                    {
                        s.Add(i);
                    }
                }
                t.SetTaskResult(s.ToArray());
            }, new[] { dst, src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Compares `src` against a patch of itself with a search radius of `maxDist*1.5`. It keeps
        /// indices whose absolute distance lies inside the inclusive range `[minDist, maxDist]`.
        /// For example, with 0.5 and 1, distances of exactly 0.5 and 1.0 are kept.
        /// </summary>
        public static async Task<int[]> SelectVerticesAsync(eDentalObject src, int[] srcEs, float minDist, float maxDist)
        {
            return await new DispatchedParallelTaskC<int[]>(t =>
            {
                using var h1 = new TemporaryDentalHandle(t, eDentalObject.Type_4x4DiagStaticMatrix);
                if (t.FailTaskIf(API.extractMeshPatch((ulong)src, srcEs, true, h1.Cast), nameof(API.extractMeshPatch), src))
                    return;
                float[] dst;
                if (t.FailTaskIf(API.compareMeshes((ulong)src, h1.Cast, maxDist * 1.5f, 0, 0, out dst), nameof(API.compareMeshes), src))
                    return;
                var minDist2 = minDist;
                var maxDist2 = maxDist;
                var s = new List<int>();
                for (int i = 0; i < dst.Length; i++)
                {
                    var v = Math.Abs(dst[i]);
                    if (minDist2 <= v && v <= maxDist2)
                    {
                        s.Add(i);
                    }
                }
                // `Except` drops the seed indices and any duplicates, keeping the first-occurrence
                // order.
                t.SetTaskResult(s.ToArray().Except(srcEs).ToArray());
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
        }
        /// <summary>
        /// Comparing a handle with itself returns false without dispatching. Otherwise a failed
        /// native call yields a null result rather than false.
        /// </summary>
        public static Task<bool?> ArePolylinesIntersecting(eDentalObject poly1, eDentalObject poly2, float margin)
        {
            return poly1 != poly2 ? new DispatchedParallelTaskS<bool>(t =>
            {
                if (t.FailTaskIf(API.arePolylinesIntersecting((ulong)poly1, (ulong)poly2, margin, out var b), nameof(API.arePolylinesIntersecting), poly1))
                    return;
                t.SetTaskResult(b);
            }, new[] { poly1, poly2 }).WaitUntilFinishedAndGetResultEx() : Task.FromResult<bool?>(false);
        }
    }
}
