/*
 * Runs native CAD operations for print preparation and turns their results back into
 * System.Numerics types: overhang detection, orientation suggestions, plunger layouts, preparation
 * lines, connector channels and mesh region segmentation. A separate helper checks whether an FTP
 * location answers. Each geometry method flattens its vectors and matrices into float arrays and
 * runs its API calls inside a dispatched parallel task, which also receives the eDentalObjects it
 * works on. Most API statuses pass through FailTaskIf, and the lambda returns early when that
 * reports a failure, so no result is set. Value results such as matrices, vectors and flags use
 * the S task variant and come back as nullable; array and tuple results use the C variant.
 */
using Dental.CAD;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Core3D_WinRT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt
{
    public static class PrintStudioTasks
    {
        /// <summary>
        /// Serves as the default polyline refinement in SegmentMeshRegionAsync and as the largest
        /// point-to-mesh distance accepted when a stored preparation line is checked.
        /// </summary>
        public const float RefineParam = 0.1f;

        /// <summary>
        /// The connector points are flattened into one float array before the call, and the raw
        /// byte array from the native call is returned unchanged.
        /// </summary>
        public static async Task<byte[]> DetectOverhangsAndAirBubbleTrapsAsync(eDentalObject src, Vector3 upDir,
            Vector3[] connP, float connR)
        {
            return await new DispatchedParallelTaskC<byte[]>(t =>
            {
                if (t.FailTaskIf(API.detectOverhangsAndAirBubbleTraps((ulong)src,
                    upDir.ToArray(), connP.CombineUniformIntoArray(p => p.ToArray()),
                    connR, out var bytes), nameof(API.detectOverhangsAndAirBubbleTraps), src)) return;
                t.SetTaskResult(bytes);
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// The channel direction is sent as a unit vector from pt1 toward pt2. For example, pt1
        /// (0,0,0) and pt2 (0,0,5) give (0,0,1). If pt1 equals pt2, the direction has zero length.
        /// </summary>
        public static async Task<Matrix4x4?> SuggestItemOrientationAsync(eDentalObject src, string indication,
            int[] segmentation, Vector3 pt1, Vector3 pt2, float maxHeight, float minChLength)
        {
            return await new DispatchedParallelTaskS<Matrix4x4>(t =>
            {
                if (t.FailTaskIf(API.suggestItemOrientation((ulong)src, indication, segmentation, pt1.ToArray(),
                    (pt2 - pt1).NormalizeVector().ToArray(), maxHeight, minChLength, out var m), nameof(API.suggestItemOrientation), src)) return;
                t.SetTaskResult(m.ToMatrix4x4());
            }, new[] { src }).WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// Calls the same native function as the overload above, but with an empty segmentation,
        /// the points flattened into one array, and a fixed direction of +Z.
        /// </summary>
        public static async Task<Matrix4x4?> SuggestItemOrientationAsync(eDentalObject src, string indication,
            Vector3[] pts, float maxHeight, float minChLength)
        {
            return await new DispatchedParallelTaskS<Matrix4x4>(t =>
            {
                if (t.FailTaskIf(API.suggestItemOrientation((ulong)src, indication, [],
                    pts.CombineUniformIntoArray(pt => pt.ToArray()),
                    new[] { 0, 0, 1f }, maxHeight, minChLength, out var m), nameof(API.suggestItemOrientation), src)) return;
                t.SetTaskResult(m.ToMatrix4x4());
            }, new[] { src }).WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// Calls suggestPrintOrientation rather than suggestItemOrientation, passing the vertex
        /// indices to avoid and the insertion direction.
        /// </summary>
        public static async Task<Matrix4x4?> SuggestItemOrientationAsync(eDentalObject src, string indication,
            int[] avoidVs, Vector3 insDir)
        {
            return await new DispatchedParallelTaskS<Matrix4x4>(t =>
            {
                if (t.FailTaskIf(API.suggestPrintOrientation(
                    (ulong)src, indication, avoidVs, insDir.ToArray(), out var m), nameof(API.suggestPrintOrientation), src)) return;
                t.SetTaskResult(m.ToMatrix4x4());
            }, new[] { src }).WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// Returns the cache's own initialisation task without awaiting it. The seed is the
        /// identity transform, the current mesh offset and two fixed values.
        /// </summary>
        public static Task<long> TransformOffsetAndCollideAsync(eDentalObject src,
            CoreComputationCache<Tuple<Matrix4x4, float, float, float>> ccc)
        {
            return ccc.InitAsync(src,
                Tuple.Create(Matrix4x4.Identity, PrintStudioCore.Instance.ActualMeshOffset, 0.3f, -0.1f), true);
        }

        public static async Task<bool?> PreparePrintItemAsync(eDentalObject itm)
        {
            return await new DispatchedParallelTaskS<bool>(t =>
            {
                // PreventFetching is set before the native call, as it is in the other tasks here
                // that change or build geometry.
                t.PreventFetching = true;
                if (t.FailTaskIf(API.preparePrintItemMesh(
                    (ulong)itm, out bool changedMesh), nameof(API.preparePrintItemMesh))) return;
                t.SetTaskResult(changedMesh);
            }, new[] { itm }).WaitUntilFinishedAndGetResult();
        }

        /// <summary>
        /// The inputs are adjusted before dispatch. Half of minD is added to maxHeight, and the
        /// plunger radius is reduced by 0.05. For example, minD 2, maxHeight 10 and plunR 1 become
        /// minD 1, maxHeight 11 and plunR 0.95.
        /// </summary>
        public static async Task<Matrix4x4[]> SuggestPlungerLayoutAsync(eDentalObject[] tmps,
            Vector3[] dirs, Matrix4x4[] ms, float plunR, uint numPlun, float maxHeight, float minD)
        {
            minD /= 2;
            maxHeight += minD;
            plunR -= .05f;
            return await new DispatchedParallelTaskC<Matrix4x4[]>(t =>
            {
                t.PreventFetching = true;
                if (t.FailTaskIf(API.suggestPlungerLayout(tmps.Select(tmp => (ulong)tmp).ToArray(),
                    ms.CombineUniformIntoArray(m => m.ToArray()),
                    dirs.CombineUniformIntoArray(v => v.ToArray()),
                    1.5f, maxHeight, plunR,
                    numPlun, out var floats), nameof(API.suggestPlungerLayout))) return;
                // The native output is one flat float list, and each group of 16 floats is turned
                // into one matrix, so 32 floats give two plunger placements.
                t.SetTaskResult(floats.SplitByIntoArray(16, m => m.ToMatrix4x4())
                    .ToArray());
            }, tmps).WaitUntilFinishedAndGetResult();
        }

        public static async Task<Matrix4x4[]> SuggestMultiPlungerLayoutAsync(eDentalObject[] tmps,
            Matrix4x4[] ms1, Matrix4x4[] ms2, int[] nums, float plunR, float muffR, float minD, float minDToMuffle)
        {
            return await new DispatchedParallelTaskC<Matrix4x4[]>(t =>
            {
                t.PreventFetching = true;
                // The allowed distance is the muffle radius, minus the required gap to the muffle,
                // plus half of minD. For example, muffR 20, minDToMuffle 2 and minD 3 give 19.5.
                float MAX_DISTANCE = muffR - minDToMuffle + minD / 2;
                if (t.FailTaskIf(API.suggestMultiPlungerLayout(tmps.Select(tmp => (ulong)tmp).ToArray(),
                    ms2.CombineUniformIntoArray(m => m.ToArray()),
                    nums, plunR, MAX_DISTANCE, out var floats), nameof(API.suggestMultiPlungerLayout))) return;
                var res = floats.SplitByIntoArray(16, m => m.ToMatrix4x4())
                    .ToArray();
                // This adjustment applies only in Trix4All mode and only when exactly two layouts
                // come back. With row-vector System.Numerics matrices, each layout is applied
                // first, then a 90° turn about Z, then a shift of -2.3 along X, so a point at
                // (1,0,0) after the layout ends at (-2.3,1,0).
                if (PrintStudioCore.Trix4AllMode() && res.Count() == 2)
                {
                    var mZ = Matrix4x4.CreateRotationZ(MathF.PI / 2);
                    var mX = Matrix4x4.CreateTranslation(-2.3f, 0, 0);
                    for (var i = 0; i < res.Length; i++)
                        res[i] = res[i] * mZ * mX;
                }
                t.SetTaskResult(res);
            }, tmps).WaitUntilFinishedAndGetResult();
        }

        public static async Task<Vector3[]> ComputePreparationLineAsync(PrintStudioItem pi, Matrix4x4 m1)
        {
            // An item with a balancing mass has no preparation line. Both flags are cleared and an
            // empty array is returned without dispatching a task.
            if (pi.BalancingMass.Value.HasValue)
            {
                pi.HasUncontrolledPrepLine.Set(false);
                pi.HasBadPrepLine.Set(false);
                return [];
            }
            float maxPrepDist2Mesh = RefineParam;
            float minPropPrepPointsOnMesh = 0.8f;
            var src = pi.MeshHandle.Value;
            var prepLine1 = pi.PreparationLineA.Value.ToList();
            var prepLine2 = pi.PreparationLineExA.Value.ToList();
            // These flags are set on the calling thread before the task runs. The line counts as
            // uncontrolled only when both stored lines are empty.
            pi.HasUncontrolledPrepLine.Set(!prepLine1.Any() && !prepLine2.Any());
            pi.HasBadPrepLine.Set(false);
            return await new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                using var cpl = new TemporaryDentalHandle(t, eDentalObject.CAD_POLYLINE);
                if (t.FailTaskIf(API.getTotalTransform((ulong)src,
                    out var t1), nameof(API.getTotalTransform), src)) return;
                Matrix4x4 m2 = t1.ToMatrix4x4();
                // Stored points are mapped by m1 first and then by the mesh's total transform,
                // which puts them in the same space as the mesh that isOnMesh tests against.
                var m = m1 * m2;
                var res = new List<float>();
                bool changed = false;
                // When entities are preselected, every stored loop is accepted even if it does not
                // lie on the mesh.
                bool keepLine = PrintStudioCore.Instance.PreselectedEntities.Value;
                if (prepLine1.Any())
                    foreach (var pl in prepLine1.Select(p => Vector3.Transform(p, m)).SplitIntoLoops())
                    {
                        var ls = pl.CombineUniformIntoArray(p => p.ToArray());
                        // A loop is accepted when at least 80% of its points lie within
                        // RefineParam of the mesh. Rejected loops are skipped, and they do not
                        // fail the task.
                        if (t.FailTaskIf(API.isOnMesh(ls, (ulong)src, minPropPrepPointsOnMesh,
                            maxPrepDist2Mesh, out bool onMesh), nameof(API.isOnMesh), src)) return;
                        if (keepLine) onMesh = true;
                        if (!onMesh) continue;
                        // The accepted loop is set on the temporary polyline against the mesh and
                        // read back. The points added to the result are the ones the polyline
                        // returns, not the stored ones.
                        if (t.FailTaskIf(API.setPolyline(cpl.Cast, (ulong)src, ls),
                            nameof(API.setPolyline), src) || t.FailTaskIf(API.getPolyline(
                                cpl.Cast, out var bretto), nameof(API.getPolyline), src))
                            return;
                        res.AddRange(bretto);
                        changed = true;
                    }
                if (prepLine2.Any())
                    foreach (var pl in prepLine2.Select(p => Vector3.Transform(p.XYZ(), m)).SplitIntoLoops())
                    {
                        var ls = pl.CombineUniformIntoArray(p => p.ToArray());
                        if (t.FailTaskIf(API.isOnMesh(ls, (ulong)src, minPropPrepPointsOnMesh,
                            maxPrepDist2Mesh, out bool onMesh), nameof(API.isOnMesh), src)) return;
                        if (keepLine) onMesh = true;
                        if (!onMesh) continue;
                        if (t.FailTaskIf(API.setPolyline(cpl.Cast, (ulong)src, ls),
                            nameof(API.setPolyline), src) || t.FailTaskIf(API.getPolyline(
                                cpl.Cast, out var bretto), nameof(API.getPolyline), src))
                            return;
                        res.AddRange(bretto);
                        changed = true;
                    }
                // This branch also runs when both stored lines were empty. The estimated line
                // becomes the result, and it is stored back into the item in its local space
                // through the inverse of m, with w set to 0.
                if (!changed)
                {
                    pi.HasBadPrepLine.Set(true);
                    res.Clear();
                    if (t.FailTaskIf(API.estimatePreparationLine((ulong)src, cpl.Cast),
                        nameof(API.estimatePreparationLine), src) || t.FailTaskIf(API.getPolyline(
                            cpl.Cast, out var lins), nameof(API.getPolyline), src))
                        return;
                    lins = lins ?? [];
                    res.AddRange(lins);
                    var pl = lins.SplitByIntoArray(3, cs => cs.ToVector3()).ToArray();
                    var invM = m.InvertM();
                    pi.PreparationLineA.Set(null);
                    // The existing extended loops are read again and kept, and the estimate is
                    // appended to them. PreparationLineA is cleared.
                    var pl2 = pi.PreparationLineExA.Value.ToList();
                    pl2.AddRange(pl.Select(p => new Vector4(Vector3.Transform(p, invM), 0f)));
                    pi.PreparationLineExA.Set(pl2.ToArray());
                }
                t.SetTaskResult(res.SplitByIntoArray(3, cs => cs.ToVector3()).ToArray());
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        public static async Task<Vector3?> SuggestConnectorChannelDirectionAsync(eDentalObject src, Vector3? pt)
        {
            // A missing point returns null without dispatching any native work.
            if (!pt.HasValue) return null;
            return await new DispatchedParallelTaskS<Vector3>(t =>
            {
                t.PreventFetching = true;
                if (t.FailTaskIf(API.suggestConnectorChannelDir((ulong)src, pt.Value.ToArray(),
                    out var cdir), nameof(API.suggestConnectorChannelDir), src)) return;
                t.SetTaskResult(cdir.ToVector3());
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        public static async Task<Tuple<eDentalObject, ETernary>> DrawConnectorChannelAsync(eDentalObject src,
            Matrix4x4 m, int[] segmentation, Vector3 a, Vector3 b, bool dipInPlun)
        {
            return await new DispatchedParallelTaskC<Tuple<eDentalObject, ETernary>>(t =>
            {
                using var temp = new TemporaryDentalCopy(t, eDentalObject.CAD_MESH, src);
                // The transform is applied to the temporary handle, not to src. The result handle
                // is created before drawing, so the native call can write the channel into it.
                if (t.FailTaskIf(API.transform(temp.Cast, m.ToArray()), nameof(API.transform), temp.Handle) ||
                    t.FailTaskIf(API.createCustomHandle((ulong)eDentalObject.CAD_MESH,
                        out var resH), nameof(API.createCustomHandle))) return;
                // b is passed before a. The two numeric constants are sent to the native call as
                // they are.
                var st = API.drawConnectorChannel(temp.Cast, segmentation, b.ToArray(), a.ToArray(),
                    1.5f, 30f,
                    dipInPlun, resH);
                // The failure is recorded first. The warning branch below then calls Recover, so a
                // partial channel is still returned.
                t.FailTaskIf(st, nameof(API.drawConnectorChannel), resH);
                const eStatus pro = eStatus.Warning;
                // The second tuple value tells the caller what happened: LOGICAL_FALSE means a
                // clean result, and NULL means a result that was recovered from a warning status.
                // For any other status no result is set.
                if (st == eStatus.Success)
                {
                    var res = resH.Cast();
                    t.SetTaskResult(Tuple.Create(res, ETernary.No));
                    // The result handle is registered as a task output in both the success branch
                    // and the warning branch.
                    t.AddOutput(res);
                }
                else if (st.HasFlag(pro))
                {
                    t.Recover();
                    var res = resH.Cast();
                    t.SetTaskResult(Tuple.Create(res, ETernary.Maybe));
                    t.AddOutput(res);
                }
            }, new[] { src }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// The three native steps are chained with ||, so the first failure stops the rest. The
        /// temporary polyline is disposed when the using statement ends, whichever way it ends. The
        /// result is the index array that segmentMeshRegion returns.
        /// </summary>
        public static async Task<int[]> SegmentMeshRegionAsync(eDentalObject mesh, Vector3[] poly, Vector3 refN, float refinement = RefineParam)
        {
            return await new DispatchedParallelTaskC<int[]>(t =>
            {
                using (var h = new TemporaryDentalHandle(t, eDentalObject.CAD_POLYLINE))
                    if (t.FailTaskIf(API.setPolyline(
                        h.Cast, (ulong)mesh, poly.CombineUniformIntoArray(p => p.ToArray())),
                        nameof(API.setPolyline), mesh) ||
                        t.FailTaskIf(API.refinePolyline(h.Cast, refinement), nameof(API.refinePolyline), h.Cast) ||
                        t.FailTaskIf(API.segmentMeshRegion(h.Cast, refN.ToArray(), out var res),
                        nameof(API.segmentMeshRegion), mesh)) return;
                    else t.SetTaskResult(res);
            }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
        }

        /// <summary>
        /// Here the polyline already exists and is segmented directly. The mesh is passed to the
        /// task only in its input list.
        /// </summary>
        public static async Task<int[]> SegmentMeshRegionAsync(eDentalObject mesh, eDentalObject poly, Vector3 refN)
        {
            return await new DispatchedParallelTaskC<int[]>(t =>
            {
                if (t.FailTaskIf(API.segmentMeshRegion((ulong)poly, refN.ToArray(), out var res),
                        nameof(API.segmentMeshRegion), poly)) return;
                else t.SetTaskResult(res);
            }, new[] { mesh, poly }).WaitUntilFinishedAndGetResultEx();
        }

        public static async Task<bool> TestFTPAsync(string ftp, CancellationToken ct = default)
        {
            try
            {
                var url = ftp.StartsWith("ftp", StringComparison.InvariantCultureIgnoreCase) ? ftp : "ftp://" + ftp;
                if (!url.EndsWith("/")) url += "/";
                var request = (FtpWebRequest)WebRequest.Create(url);
                // NLST asks for a directory listing, so a successful response shows that the
                // location can be reached and listed.
                request.Method = "NLST";
                using var x = await request.GetResponseAsync().WaitAsync(ct);
                return true;
            }
            catch
            {
                // Any exception, including cancellation through ct, a bad address or a login
                // error, is reported as false instead of being thrown.
                return false;
            }
        }
    }
}
