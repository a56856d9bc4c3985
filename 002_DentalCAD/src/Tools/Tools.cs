/*
 * Wraps native geometry calls on dental objects (orienting normals, centering, changing the
 * coordinate system, copying, segmenting, outlining and cutting meshes) in dispatched parallel
 * tasks. Each public method declares which objects the task reads, modifies or creates, and
 * returns the task without waiting, except CreateBaseAsync, which awaits its result. Inside a
 * task, every API call goes through FailTaskIf; a true result means the failure is already
 * recorded, so the body returns and any later call chained with || is skipped. The index array
 * from a SegmentMeshBottom task can be passed to ComputeOutline to build a polyline, and CutMesh
 * takes a vertex array together with a polyline.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppLifecycle;

using Nito.AsyncEx;

using Core3D_WinRT;
using Dental.CAD.Tools;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;


using SkiaSharp;

using Color = Windows.UI.Color;

using static Dental.VisLib.Core.AllDispatchedParallelTasks;
using static Dental.VisLib.Extensions;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Extensions2;

#pragma warning disable CS0108 
#pragma warning disable CS0114 
#pragma warning disable CA1416
#pragma warning disable CA1822 // Mark members as static

namespace Dental.CAD.Tools
{
    public static partial class Tools
    {
        public const float SimplificationErr = 1.2f;
        public const float FineSimplificationErr = 0.1f;
        private static int _abutmentMessageID;
        /// <summary>
        /// Tolerance passed to API.computeMeshSegmentOutline by ComputeOutlineCore.
        /// </summary>
        public const float PolylineSimplificationErr = 1.2f;

        /// <summary>
        /// Batch gives every object the same body, which fails the task for that object when
        /// API.orientNormalsOutward reports failure.
        /// </summary>
        public static DispatchedParallelTask AutoOrientNormals(IEnumerable<eDentalObject> dsts)
        {
            return Batch(dsts, (t, dst, i) => t.FailTaskIf(API.orientNormalsOutward((ulong)dst), nameof(API.orientNormalsOutward), dst));
        }

        /// <summary>
        /// src is declared as a read input and dst as a created output, but API.createBase receives
        /// only the upper/lower flag of dst and the thickness, not either handle. The returned task
        /// finishes with the bool from WaitUntilFinishedAndReportStatusEx.
        /// </summary>
        public static Task<bool> CreateBaseAsync(eDentalObject src, eDentalObject dst, float thickness)
        {
            return new DispatchedParallelTask((t) =>
                {
                    t.FailTaskIf(API.createBase(dst.IsUpper(), thickness), nameof(API.createBase), src);
                }, [src], null, [dst]).WaitUntilFinishedAndReportStatusEx();
        }

        /// <summary>
        /// C# % keeps the sign of a, so the loop adds b until the result is non-negative. For
        /// example, a = -7, b = 3 gives -7 % 3 = -1, then -1 + 3 = 2. This requires a positive b,
        /// and b = 0 throws DivideByZeroException.
        /// </summary>
        public static int FixMod(int a, int b)
        {
            int modulus = a % b;
            while (modulus < 0)
                modulus += b;

            return modulus;
        }

    
        public static DispatchedParallelTask Center(IEnumerable<eDentalObject> os)
        {
            // Objects that do not exist per ExistsInSm are filtered out before batching. If no
            // centering transform can be obtained, the || skips the transform call.
            return Batch(os.Where(o => o.ExistsInSm()), (t, o, i) =>
            {
                return t.FailTaskIf(API.getCenterAlignTransform((ulong)o, out var transform), nameof(API.getCenterAlignTransform), o)
                    || t.FailTaskIf(API.transform((ulong)o, transform), nameof(API.transform), o);
            });
        }

        public static DispatchedParallelTask ChangeCS(IEnumerable<eDentalObject> dsts, IEnumerable<eDentalObject> pts)
        {
            // The points are materialized once because they are enumerated several times: in the
            // loop, in both FirstOrDefault lookups and in the Union that declares the task inputs.
            eDentalObject[] localPts = pts as eDentalObject[] ?? pts.ToArray();
            return new DispatchedParallelTask((t) =>
            {
                List<Vector3> points = [];
                foreach (eDentalObject p in localPts)
                {
                    if (t.FailTaskIf(API.getPoint((ulong)p, out float[] point), nameof(API.getPoint), p))
                    {
                        // A point that cannot be read is recovered and skipped rather than failing
                        // the whole task. The count check below then decides whether enough points
                        // remain.
                        t.Recover();
                        continue;
                    }

                    points.Add(point.ToVector3());
                }

                // Exactly three readable points are required. Both fewer and more end the task as
                // incomplete without any transform.
                if (points.Count != 3)
                {
                    t.SignalIncomplete("Not enough points to compute the transformation!");
                    return;
                }

                // translate to origin
                var plane = points[1].ToPlane(points[2], points[0]);
                // System.Numerics multiplies row vectors, so the translation that moves the first
                // point to the origin is applied before the rotation RotateFromTo builds between
                // UnitZ and the plane normal.
                Matrix4x4 totalTransformation = Matrix4x4.CreateTranslation(-points.First()) *
                    RendererBase.RotateFromTo(Vector3.UnitZ, plane.Normal);

                // The left and right points must be among pts. Each one is located by its flag and
                // re-read, then moved through the same transformation.
                eDentalObject p5 = localPts.FirstOrDefault(p => p.IsLeft());
                if (p5.IsNull())
                {
                    t.SignalIncomplete("Didn't find left point");
                    return;
                }

                if (t.FailTaskIf(API.getPoint((ulong)p5, out float[] p2), nameof(API.getPoint), p5))
                    return;

                Vector3 pl = p2.ToVector3();
                pl = Vector3.Transform(pl, totalTransformation);
                eDentalObject p6 = localPts.FirstOrDefault(p => p.IsRight());
                if (p6.IsNull())
                {
                    t.SignalIncomplete("Didn't find right point");
                    return;
                }

                if (t.FailTaskIf(API.getPoint((ulong)p6, out float[] p3), nameof(API.getPoint), p6))
                    return;

                Vector3 pr = p3.ToVector3();
                // The right point is normalized and then scaled to the left point's length, so the
                // midpoint lies on the bisector of their directions. For example, pl = (0,2,0) and
                // a transformed pr = (3,0,0) gives pr = (2,0,0) and middle = (1,1,0).
                pr = Vector3.Transform(pr, totalTransformation).PatchedNormalize();
                pr *= pl.Length();

                Vector3 middle = (pl + pr) / 2;
                // Atan2 lies in [-π, π], so π minus it lies in [0, 2π], and the check below folds
                // it into (-π, π]. With middle = (1,1,0), atan2 gives π/4 and rad = 3π/4. Rotating
                // by that moves the 45° midpoint direction to 180°, which is the negative X axis.
                float rad = (float)(Math.PI - Math.Atan2(middle.Y, middle.X));
                if (rad > Math.PI) //keep angle between -180 and 180
                    rad -= (float)Math.PI * 2;

                Matrix4x4 rotation = Matrix4x4.CreateRotationZ(rad);

                // Every read-write input receives the combined transform, including the point
                // objects, because the task inputs are the union of dsts and pts.
                InternalBatch(t.InputsRW, (t1, dst, i) => t.FailTaskIf(API.transform((ulong)dst, (totalTransformation * rotation).ToArray()), nameof(API.transform), dst), t, false, false, false);
            }, null, dsts.Union(localPts), null);
        }

        public static DispatchedParallelTask Copy(IEnumerable<eDentalObject> srcs, IEnumerable<eDentalObject> dsts)
        {
            eDentalObject[] srcArray = srcs as eDentalObject[] ?? srcs.ToArray();
            eDentalObject[] dstArray = dsts as eDentalObject[] ?? dsts.ToArray();
            // When the counts differ, an already completed task is returned and nothing is copied.
            if (srcArray.Length != dstArray.Length)
                return DispatchedParallelTask.GetCompletedTask();

            return new DispatchedParallelTask((t) =>
            {
                eDentalObject[] inputs = [.. t.InputsR];
                eDentalObject[] outputs = [.. t.InputsC];

                // Read inputs and created outputs are paired by position, so the counts are
                // checked again inside the task.
                if (inputs.Length != outputs.Length)
                {
                    t.FailTask(new ArgumentOutOfRangeException());
                    return;
                }

                // Where with index copies inputs[i] into outputs[i]. Any stops at the first pair
                // whose copy fails, so later pairs are not copied.
                bool res = inputs.Where((o, index) => t.FailTaskIf(API.copy((ulong)o, (ulong)outputs[index]), nameof(API.copy), o)).Any();
            }, srcArray, null, dstArray);
        }

        public static DispatchedParallelTaskC<int[]> SegmentMeshBottom(RendererBase r, float height = 20f, float maxAngle = MathF.PI / 2, float closeR = 6.5f)
        {
            if (r == null)
                return DispatchedParallelTaskC<int[]>.GetFailedTaskC();

            var src = r.CurrentDentalObject;
            // The view direction is taken on the calling thread before the task starts. The screen
            // Z axis is converted into object space and is normalized only when it is non-zero.
            r.UpdateMatrixConversion();
            var mtx = r.ExtFromScreenToObject;
            var proj = Vector3.TransformNormal(Vector3.UnitZ, mtx);

            if (!proj.IsZero())
            {
                proj = proj.PatchedNormalize();
            }

            return new DispatchedParallelTaskC<int[]>((t) =>
            {
                if (t.FailTaskIf(API.segmentMeshBottom((ulong)src, proj.ToArray(), height, maxAngle, closeR, out int[] segmentedVertices), nameof(API.segmentMeshBottom), src))
                    return;

                // A null index array from the API becomes an empty array, so the result is never
                // null.
                t.SetTaskResult(segmentedVertices ?? []);
            }, [src]);
        }

        public static DispatchedParallelTaskC<MeshSplitInfo> SegmentMeshBottom(eDentalObject src, bool isAllInOne)
        {
            // Returns a failed task when no renderer is registered for src.
            RendererBase r = App.Current.D3DMain.GetRenderer<RendererBase>(src);
            if (r == null)
                return DispatchedParallelTaskC<MeshSplitInfo>.GetFailedTaskC();

            r.UpdateMatrixConversion();
            var mtx = r.ExtFromScreenToObject;
            Vector3? proj = Vector3.TransformNormal(Vector3.UnitZ, mtx);

            if (!proj.Value.IsZero())
            {
                proj = proj.Value.PatchedNormalize();
            }

            // For upper and lower objects, the renderer view direction is replaced by -Z and +Z
            // respectively. Any other object keeps the projected direction.
            if (src.IsUpper())
                proj = -Vector3.UnitZ;
            
            if (src.IsLower())
                proj = Vector3.UnitZ;

            // True when the chosen direction points toward +Z, for example for lower objects. This
            // selects one of the two fixed handles used below.
            bool? downOrUp = proj.Value.Z > 0;
            return new DispatchedParallelTaskC<MeshSplitInfo>((t) =>
            {
                eDentalObject dent = src;
                if (isAllInOne)
                {
                    if (!downOrUp.HasValue)
                    {
                        t.FailTask(new ArgumentNullException("segmentedVertices"));
                        return;
                    }

                    // In all-in-one mode the result refers to one of two fixed handles chosen by
                    // direction, and the task fails if that object already exists. Otherwise the
                    // result refers to src.
                    dent = (eDentalObject)(downOrUp.Value ? 0x0400042000000000 : 0x0400041000000000);
                    if (dent.ExistsInSm())
                    {
                        t.FailTask(new ArgumentNullException("segmentedVertices"));
                        return;
                    }
                }

                // These parameters are fixed here, unlike the other overload, which takes them as
                // arguments; closeR is 65 here against a default of 6.5 there.
                float height = 20;
                float maxAngle = MathF.PI / 2;
                float closeR = 65f;
                if (t.FailTaskIf(API.segmentMeshBottom((ulong)src, proj.Value.ToArray(), height, maxAngle, closeR, out int[] segmentedVertices), nameof(API.segmentMeshBottom), src))
                    return;

                t.SetTaskResult(new(segmentedVertices, dent));
            }, [src]);
        }

        public static DispatchedParallelTask ComputeOutline(eDentalObject src, eDentalObject dstPolyline, MeshSplitInfo segmentTaskOutput)
        {
            return new DispatchedParallelTask((t) =>
            {
                // Indices come from a SegmentMeshBottom task result, and a null array fails the
                // task before any API call.
                int[] segmentedVertices = segmentTaskOutput.Indices;
                if (segmentedVertices is null)
                {
                    t.FailTask(new ArgumentNullException(nameof(segmentedVertices)));
                    return;
                }

                ComputeOutlineCore(src, dstPolyline, segmentedVertices, t);
            }, [src], [dstPolyline]);
        }

        public static DispatchedParallelTaskS<eDentalObject> ComputeOutline(eDentalObject src, int[] indices, bool doNotSave = false)
        {
            return new DispatchedParallelTaskS<eDentalObject>((t) =>
            {
                // When doNotSave is set, the new polyline is marked not to be saved and recorded
                // in DoNotSaves, and TriggerDoNotSaveUpdates is turned off.
                t.TriggerDoNotSaveUpdates = !doNotSave;
                t.PreventFetching = true;
                if (t.FailTaskIf(API.createCustomHandle(0x0200020000000000, out ulong dstHandle), nameof(API.createCustomHandle))
                || (doNotSave && t.FailTaskIf(API.setDoSave(dstHandle, false), nameof(API.setDoSave), dstHandle)))
                    return;

                eDentalObject dstPolyline = Dental.VisLib.Extensions.Cast(dstHandle);
                // The polyline is registered as an output before computing, so it stays registered
                // even if ComputeOutlineCore fails. The result is set only on success.
                t.AddOutput(dstPolyline);
                if (doNotSave)
                    t.DoNotSaves.Add(dstPolyline);
                if (ComputeOutlineCore(src, dstPolyline, indices, t))
                    return;

                t.SetTaskResult(dstPolyline);
            }, [src]);
        }

        public static DispatchedParallelTask ComputeOutline(eDentalObject src, eDentalObject dstPolyline, int[] indices)
        {
            return new DispatchedParallelTask((t) =>
            {
                ComputeOutlineCore(src, dstPolyline, indices, t);
            }, [src], [dstPolyline]);
        }

        private static bool ComputeOutlineCore(eDentalObject src, eDentalObject dstPolyline, int[] indices, DispatchedParallelTask t)
        {
            // Returns true if either step failed: the outline is built from the vertex indices
            // with PolylineSimplificationErr, then refined with 0.5.
            return t.FailTaskIf(API.computeMeshSegmentOutline((ulong)src, indices, PolylineSimplificationErr, (ulong)dstPolyline), nameof(API.computeMeshSegmentOutline), dstPolyline) ||
                    t.FailTaskIf(API.refinePolyline((ulong)dstPolyline, 0.5f), nameof(API.refinePolyline), dstPolyline);
        }

        public static DispatchedParallelTaskS<eDentalObject> ComputeBoundary(eDentalObject src, bool doNotSave = false)
        {
            return new DispatchedParallelTaskS<eDentalObject>((t) =>
            {
                t.TriggerDoNotSaveUpdates = !doNotSave;
                t.PreventFetching = true;
                // Uses the same handle creation and do-not-save handling as ComputeOutline, but
                // fills the polyline from the mesh boundary instead of from indices.
                if (t.FailTaskIf(API.createCustomHandle(0x0200020000000000, out ulong dstHandle), nameof(API.createCustomHandle))
                || (doNotSave && t.FailTaskIf(API.setDoSave(dstHandle, false), nameof(API.setDoSave), dstHandle)))
                    return;

                eDentalObject dstPolyline = Dental.VisLib.Extensions.Cast(dstHandle);
                t.AddOutput(dstPolyline);
                if (doNotSave)
                    t.DoNotSaves.Add(dstPolyline);
                if (ComputeBoundaryCore(src, dstPolyline, t))
                    return;

                t.SetTaskResult(dstPolyline);
            }, [src]);
        }

        public static DispatchedParallelTask ComputeBoundary(eDentalObject src, eDentalObject dstPolyline)
        {
            return new DispatchedParallelTask((t) =>
            {
                ComputeBoundaryCore(src, dstPolyline, t);
            }, [src], [dstPolyline]);
        }

        private static bool ComputeBoundaryCore(eDentalObject src, eDentalObject dstPolyline, DispatchedParallelTask t)
        {
            // Returns true if either the boundary extraction, which is passed 0.3, or the
            // refinement with 0.5 failed.
            return t.FailTaskIf(API.computeMeshBoundary((ulong)src, 0.3f, (ulong)dstPolyline), nameof(API.computeMeshBoundary), dstPolyline) ||
                    t.FailTaskIf(API.refinePolyline((ulong)dstPolyline, 0.5f), nameof(API.refinePolyline), dstPolyline);
        }

        public static DispatchedParallelTaskC<MeshCutInfo> CutMesh(eDentalObject src, int[] vertices, eDentalObject srcPoly, eDentalObject dst1 = 0, eDentalObject dst2 = 0)
        {
            // A null or empty vertex array, or a null source or polyline, gives a failed task
            // without any API call.
            if (vertices == null)
                return DispatchedParallelTaskC<MeshCutInfo>.GetFailedTaskC();

            if (vertices.Length == 0)
                return DispatchedParallelTaskC<MeshCutInfo>.GetFailedTaskC();

            if (src.IsNull())
                return DispatchedParallelTaskC<MeshCutInfo>.GetFailedTaskC();

            if (srcPoly.IsNull())
                return DispatchedParallelTaskC<MeshCutInfo>.GetFailedTaskC();

            // Without a first destination, the cut result is written back into src.
            if (dst1.IsNull())
                dst1 = src;

            // A destination that already exists is declared as read-write. One that is null or not
            // yet in the model is declared as 0 instead.
            eDentalObject dst1Poly = !dst1.IsNull() && dst1.ExistsInSm() ? dst1 : 0;
            eDentalObject dst2Poly = !dst2.IsNull() && dst2.ExistsInSm() ? dst2 : 0;
            return new DispatchedParallelTaskC<MeshCutInfo>((t) =>
            {
                t.PreventFetching = true;
                // The index suggested from the polyline and the vertex array is passed to cutMesh
                // together with both destinations.
                if (t.FailTaskIf(API.suggestVertexInside((ulong)srcPoly, vertices, out int suggestedIndex), nameof(API.suggestVertexInside), srcPoly))
                    return;

                if (t.FailTaskIf(API.cutMesh((ulong)src, (ulong)srcPoly, suggestedIndex, (ulong)dst1, (ulong)dst2), nameof(API.cutMesh), src))
                    return;

                // Each destination is refined in turn, and a failure in the first one skips the
                // second.
                if (RefineMeshAfterCut(dst1, t)) return;
                if (RefineMeshAfterCut(dst2, t)) return;

                t.AddOutput(dst1);
                t.AddOutput(dst2);
                t.SetTaskResult(new MeshCutInfo(src, dst1, dst2));
            }, null, [src, dst1Poly, dst2Poly, srcPoly]);
        }

        private static bool RefineMeshAfterCut(eDentalObject src, DispatchedParallelTaskC<MeshCutInfo> t)
        {
            // Only objects flagged ROOT or MESH_BACKUP are refined. A true return means a failure
            // was already recorded on the task.
            if (!src.HasFlag(eDentalObject.ROOT) && !src.HasFlag(eDentalObject.MESH_BACKUP))
                return false;

            if (t.FailTaskIf(API.getMeshBoundaries((ulong)src, 0, out int[] out1, out int[] out2), nameof(API.getMeshBoundaries), src))
                return true;

            // When the second array from getMeshBoundaries has fewer than two entries, no repair
            // is done. After repairMesh the same check runs again before remeshing.
            if (out2.Length < 2)
                return false;

            if (t.FailTaskIf(API.repairMesh((ulong)src, 50, true), nameof(API.repairMesh), src))
                return true;

            if (t.FailTaskIf(API.getMeshBoundaries((ulong)src, 0, out int[] out3, out int[] out4), nameof(API.getMeshBoundaries), src))
                return true;

            if (out4.Length < 2)
                return false;

            if (t.FailTaskIf(API.getMeshCounts((ulong)src, out uint nVertices, out uint nIndices), nameof(API.getMeshCounts), src))
                return true;
            
            const uint vertexToTriangleRatio = 2;
            // Remeshes with a vertex-to-triangle ratio of 2, passing the vertex count read just
            // before.
            if (t.FailTaskIf(API.remesh((ulong)src, 9, false, vertexToTriangleRatio, nVertices), nameof(API.remesh), src))
                return true;

            return false;
        }
    }
}
