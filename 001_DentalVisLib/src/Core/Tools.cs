/*
 * Wraps native API calls on eDentalObject handles into dispatched parallel tasks: reading hashes,
 * transforms, points and polylines, creating, copying and destroying objects, combining meshes,
 * editing polylines, transforming and exporting meshes. Each task body calls an API function and
 * passes its status to t.FailTaskIf; when that reports failure the body returns early, so no
 * result is set and no output is added. Methods that return a task type leave waiting to the
 * caller, while the async methods wait here and return null or a default value when a handle does
 * not exist or a call fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Extensions2;

namespace Dental.VisLib.Core;

public static partial class Tools
{
    private static int _bridgePopupId;

#region Reading
    /// <summary>
    /// Returns the task unstarted from the caller's view; the hash comes from API.computeHash and
    /// is set as the result only if the call succeeds.
    /// </summary>
    public static DispatchedParallelTaskS<ulong> ComputeHash(eDentalObject src)
    {
        return new DispatchedParallelTaskS<ulong>(t =>
        {
            if (t.FailTaskIf(API.computeHash((ulong)src, out var result), nameof(API.computeHash), src))
                return;

            t.SetTaskResult(result);
        }, new[] { src });
    }

    public static DispatchedParallelTaskS<Matrix4x4> GetTotalTransform(eDentalObject src)
    {
        return new DispatchedParallelTaskS<Matrix4x4>(t =>
        {
            if (t.FailTaskIf(API.getTotalTransform((ulong)src, out var transform), nameof(API.getTotalTransform), src))
                return;

            t.SetTaskResult(transform.ToMatrix4x4());
        }, new[] { src });
    }

    /// <summary>
    /// Reads transforms in the order srcs yields them and stops at the first failing handle, so a
    /// partial list is never set as the result.
    /// </summary>
    public static DispatchedParallelTaskC<List<Matrix4x4>> GetTotalTransforms(IEnumerable<eDentalObject> srcs)
    {
        return new DispatchedParallelTaskC<List<Matrix4x4>>(t =>
        {
            var returns = new List<Matrix4x4>();

            foreach (var src in srcs)
            {
                if (t.FailTaskIf(API.getTotalTransform((ulong)src, out var transform), nameof(API.getTotalTransform), src))
                    return;

                returns.Add(transform.ToMatrix4x4());
            }

            t.SetTaskResult(returns);
        }, srcs);
    }

    /// <summary>
    /// Answers null without dispatching anything when src does not exist; otherwise the value is
    /// whatever the waited task yields.
    /// </summary>
    public static async Task<Matrix4x4?> GetTotalTransformAsync(eDentalObject src)
    {
        if (!src.ExistsInSm())
            return null;

        return await GetTotalTransform(src).WaitUntilFinishedAndGetResult();
    }
#endregion

#region Creation and Destruction
    /// <summary>
    ///     Destroys target dental objects without any fail check.
    /// </summary>
    /// <param name="dsts"></param>
    /// <returns></returns>
    public static DispatchedParallelTask Destroy(params eDentalObject[] dsts) => Destroy((IEnumerable<eDentalObject>)dsts);

    /// <summary>
    /// Only handles that still exist are batched, so destroying an already removed object adds no
    /// work and no failure.
    /// </summary>
    public static DispatchedParallelTask Destroy(IEnumerable<eDentalObject> dsts)
    {
        // unary does not harm
        return AllDispatchedParallelTasks.Batch(dsts.Where(dst => dst.ExistsInSm()).ToArray(),
            (t, dst, _) => t.SafeDestroyObject(dst), false, false, false, true);
    }

    /// <summary>
    /// Yields the Fixed flag or zero, which is OR-ed into the creation flags; for example fix =
    /// true with flags Mesh asks for Mesh | Fixed.
    /// </summary>
    private static eDentalObject GetFixedMask(bool fix) => fix ? eDentalObject.Fixed : 0L;
    private static bool HasFixedMask(eDentalObject h) => ((long)h & (long)eDentalObject.Fixed) != 0;

    /// <summary>
    ///     Creates the target dental object in the 'objects' subfolder. However, the object won't be saved within this
    ///     folder unless fix = true.
    ///     Usually, this method is unavailable to call. You
    ///     SHOULD us DispatchedParallelTask related methods (or inside of DispatchedParallelTask) to create your new
    ///     object to avoid potential invalid disk access (e.g., .stl is deleted by others) or memory leakage.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="doNotSave"></param>
    /// <param name="preventFetching"></param>
    /// <param name="flags"></param>
    /// <param name="fix"></param>
    /// <returns></returns>
    public static async Task<eDentalObject> CreateObjectAsync(eDentalObject flags, bool doNotSave = false,
        bool preventFetching = true, bool fix = false, string? message = null)
    {
        // The task flags are inverted on purpose: asking for doNotSave turns
        // TriggerDoNotSaveUpdates off, and asking for fix turns TriggerFixUpdates off.
        return (await new DispatchedParallelTaskS<eDentalObject>(t =>
        {
            t.TriggerDoNotSaveUpdates = !doNotSave;
            t.TriggerFixUpdates = !fix;
            t.PreventFetching = preventFetching;

            // Short-circuit order matters: setDoSave runs only when doNotSave is set and only
            // after the handle was created.
            if (t.FailTaskIf(API.createCustomHandle((ulong)(flags | GetFixedMask(fix)), out var h),
                    nameof(API.createCustomHandle)) ||
                doNotSave && t.FailTaskIf(API.setDoSave(h, false), nameof(API.setDoSave), h))
                return;

            // The handle is recorded in DoNotSaves or Fixes to match the flags, then set as result
            // and output; on any failure the awaited result is empty and GetValueOrDefault returns
            // the zero handle.
            var handle = h.Cast();
            if (doNotSave)
                t.DoNotSaves.Add(handle);
            if (fix)
                t.Fixes.Add(handle);
            t.SetTaskResult(handle);
            t.AddOutput(handle);
        }).WaitUntilFinishedAndGetResultEx(message)).GetValueOrDefault();
    }

    public static Task SetRefinementAsync(eDentalObject o, float desiredSegmentLength = 0.1f)
    {
        // Refines the polyline of o in place so its segments approach desiredSegmentLength; o is
        // passed as the task's third argument, and the status is reported when the task finishes.
        return new DispatchedParallelTask(t => { t.FailTaskIf(API.refinePolyline((ulong)o, desiredSegmentLength), nameof(API.refinePolyline), o); }, null,
            new[] { o }).WaitUntilFinishedAndReportStatusEx();
    }

    public static async Task<eDentalObject> CreateCopyAsync(eDentalObject flags, eDentalObject src, bool doNotSave = false,
        bool preventFetching = true, bool fix = false, string? message = null)
    {
        return (await new DispatchedParallelTaskS<eDentalObject>(t =>
        {
            t.TriggerDoNotSaveUpdates = !doNotSave;
            t.TriggerFixUpdates = !fix;
            t.PreventFetching = preventFetching;

            // Same sequence as CreateObjectAsync plus a final API.copy from src into the new
            // handle; a failed copy leaves the created handle unregistered and no result set.
            if (t.FailTaskIf(API.createCustomHandle((ulong)(flags | GetFixedMask(fix)), out var h),
                    nameof(API.createCustomHandle)) ||
                doNotSave && t.FailTaskIf(API.setDoSave(h, false), nameof(API.setDoSave), h) ||
                t.FailTaskIf(API.copy((ulong)src, h), nameof(API.copy), src))
                return;

            var handle = h.Cast();
            if (doNotSave)
                t.DoNotSaves.Add(handle);
            if (fix)
                t.Fixes.Add(handle);
            t.SetTaskResult(handle);
            t.AddOutput(handle);
        }).WaitUntilFinishedAndGetResultEx(message)).GetValueOrDefault();
    }

    /// <summary>
    /// Unlike the creation methods, the caller gives no flags here; the handle gets only the
    /// noreset constant and the optional Fixed bit, and the cylinder runs from a to b with radius
    /// rad.
    /// </summary>
    public static DispatchedParallelTaskS<eDentalObject> DrawCylinderMesh(Vector3 a, Vector3 b, float rad,
        float maxEdgeLength = 0.1f, bool doNotSave = false, bool fix = false, bool preventFetching = true)
    {
        return new DispatchedParallelTaskS<eDentalObject>(t =>
        {
            t.TriggerDoNotSaveUpdates = !doNotSave;
            t.TriggerFixUpdates = !fix;
            t.PreventFetching = preventFetching;
            const eDentalObject noreset = (eDentalObject)0x04_00_00_00_00_00_00_00U;

            if (t.FailTaskIf(API.createCustomHandle((ulong)noreset | (ulong)GetFixedMask(fix), out var h),
                    nameof(API.createCustomHandle)) ||
                doNotSave && t.FailTaskIf(API.setDoSave(h, false), nameof(API.setDoSave), h) ||
                t.FailTaskIf(API.drawCylinderMesh(a.ToArray(), b.ToArray(), rad, maxEdgeLength, h),
                    nameof(API.drawCylinderMesh), h))
                return;

            var handle = h.Cast();
            if (doNotSave)
                t.DoNotSaves.Add(handle);
            if (fix)
                t.Fixes.Add(handle);
            t.SetTaskResult(handle);
            t.AddOutput(handle);
        });
    }
#endregion

#region Mesh Generation and Modification Stuff

    /// <summary>
    /// Maps the union status onto three outcomes: zero or exactly Warning gives Failure, any other
    /// status gives Success, or PartialSuccess when it also carries the Warning bit.
    /// </summary>
    public static DispatchedParallelTaskS<ETernary> MeshUnion(IEnumerable<eDentalObject> srcs, eDentalObject dst,
        bool clampAfterJoin = true, bool preventFetching = true)
    {
        return new DispatchedParallelTaskS<ETernary>(t =>
        {
            t.PreventFetching = preventFetching;

            // Sources are read through t.InputsR, which the task builds from the srcs array passed
            // below, not from the original enumerable.
            var result = API.meshUnion(t.InputsR.Select(src => (ulong)src).ToArray(), clampAfterJoin, (ulong)dst);
            // The failure is only reported here; the body does not return, so the status check
            // below still sets a result.
            t.FailTaskIf(result, nameof(API.meshUnion));

            if (result == 0 || result == eStatus.Warning)
            {
                t.SetTaskResult(ETernary.Failure);
            }
            else
            {
                // Recover is called only on the success paths, after a status that FailTaskIf may
                // have flagged.
                t.Recover();
                t.SetTaskResult(result.HasFlag(eStatus.Warning)
                    ? ETernary.PartialSuccess
                    : ETernary.Success);
            }
        }, srcs.ToArray(), new[] { dst });
    }

    /// <summary>
    /// Concatenates all source meshes into one vertex and face list and writes it to dst through
    /// SetMeshImpl; any getMesh failure returns before dst is touched.
    /// </summary>
    public static DispatchedParallelTask MeshSum(IEnumerable<eDentalObject> srcs, eDentalObject dst,
        bool preventFetching = true)
    {
        return new DispatchedParallelTask(t =>
        {
            t.PreventFetching = preventFetching;

            var vs = new List<float>();
            var fs = new List<int>();
            foreach (var src in t.InputsR)
            {
                if (t.FailTaskIf(API.getMesh((ulong)src, out var mesh), nameof(API.getMesh), src))
                    return;

                // Vertices are stored as flat xyz floats, so vs.Count / 3 is the number of
                // vertices already added; if the first mesh has 4 vertices (12 floats), face index
                // 0 of the second mesh becomes 4.
                var prev = vs.Count / 3;
                vs.AddRange(mesh.Vertices);
                fs.AddRange(mesh.Faces.Select(i => i + prev));
            }

            SetMeshImpl(t, dst, vs.ToArray(), fs.ToArray(), false);
        }, srcs.ToArray(), new[] { dst });
    }

    /// <summary>
    /// Works on a temporary polyline handle, so src is only read: the points are loaded with src as
    /// association, refined, given pt, and read back as the new point list.
    /// </summary>
    public static DispatchedParallelTaskC<Vector3[]?> InjectPointIntoPolyline(eDentalObject src, Vector3[] pts,
        Vector3 pt, bool closed, float desiredSegmentLength = 0.1f)
    {
        return new DispatchedParallelTaskC<Vector3[]?>(t =>
        {
            // The Closed flag is set when closed is true; the using declaration releases the
            // temporary handle when the body ends, including on early return.
            using var wrapper =
                new TemporaryDentalHandle(t, eDentalObject.Polyline | (closed ? eDentalObject.Closed : 0UL));

            if (t.FailTaskIf(
                    API.setPolyline(wrapper.Cast, (ulong)src,
                        pts.CombineUniformIntoArray(p => p.ToArray()).ToArray()), nameof(API.setPolyline), src) ||
                t.FailTaskIf(API.refinePolyline(wrapper.Cast, desiredSegmentLength), nameof(API.refinePolyline), wrapper.Handle) ||
                t.FailTaskIf(API.addPolylinePoint(wrapper.Cast, pt.ToArray(), out _),
                    nameof(API.addPolylinePoint), wrapper.Handle) ||
                t.FailTaskIf(API.getPolyline(wrapper.Cast, out var coords), nameof(API.getPolyline),
                        wrapper.Handle))
                return;

            // The flat coordinate array is regrouped in threes, so 9 floats become 3 Vector3
            // values.
            t.SetTaskResult(coords.SplitByIntoArray(3, a => a.ToVector3()).ToArray());
        }, new[] { src });
    }

    /// <summary>
    /// Unlike the overload above, this edits dst in place and returns the index
    /// API.addPolylinePointI reports for pt; src is passed only as a task input.
    /// </summary>
    public static DispatchedParallelTaskS<int> InjectPointIntoPolyline(eDentalObject src, eDentalObject dst, Vector3 pt,
        float desiredSegmentLength = 0.1f)
    {
        return new DispatchedParallelTaskS<int>(t =>
        {
            // Refinement runs before insertion, so the returned index refers to the refined
            // polyline.
            if (t.FailTaskIf(API.refinePolyline((ulong)dst, desiredSegmentLength), nameof(API.refinePolyline), dst) ||
                t.FailTaskIf(
                    API.addPolylinePointI((ulong)dst, pt.ToArray(),
                        false, out var index),
                    nameof(API.addPolylinePointI), dst))
                return;

            t.SetTaskResult((int)index);
        }, new[] { src }, new[] { dst });
    }

    public static DispatchedParallelTask SetPolyline(eDentalObject dst, float[] data,
        eDentalObject associateTo = (eDentalObject)0uL, bool preventFetching = false)
    {
        return new DispatchedParallelTask(t =>
        {
            t.PreventFetching = preventFetching;

            // A zero associateTo selects the plain setPolyline overload; any other handle uses the
            // overload that also receives that handle.
            if (t.FailTaskIf(associateTo.IsNull() ? API.setPolyline((ulong)dst, data) : API.setPolyline((ulong)dst, (ulong)associateTo, data),
                    nameof(API.setPolyline)))
                return;

            t.AddOutput(dst);
        }, null, null, new[] { dst });
    }

#endregion

#region View Command Stuff

    public static DispatchedParallelTask Transform(Matrix4x4 src, IEnumerable<eDentalObject> dsts, bool preventFetching = false)
    {
        // The matrix is converted once here and the same array is shared by every per-object call
        // in the batch.
        var m = src.ToArray();

        return AllDispatchedParallelTasks.Batch(dsts,
            (t, dst, _) => t.FailTaskIf(API.transform((ulong)dst, m), nameof(API.transform), dst), preventFetching: preventFetching);
    }

    public static DispatchedParallelTask Transform(Matrix4x4 src, eDentalObject dst, bool preventFetching = false)
    {
        return Transform(src, new[] { dst }, preventFetching);
    }

    /// <summary>
    /// Moves each mesh so that its bounding-body center lands on offset, or on the origin when
    /// offset is null.
    /// </summary>
    public static DispatchedParallelTask Center(IEnumerable<eDentalObject> dsts, Vector3? offset = null,
        bool preventFetching = false)
    {
        return AllDispatchedParallelTasks.Batch(dsts,
            (t, dst, _) =>
            {
                if (t.FailTaskIf(API.getMesh((ulong)dst, out var mesh), nameof(API.getMesh), dst))
                    return true;

                var verts = mesh.Vertices.SplitByIntoArray(3, a => a.ToVector3());

                var center = verts.ToArray().ComputeBoundingBodyCenter();
                // The translation is -center + offset; a center at (1, 2, 3) with no offset gives
                // a translation of (-1, -2, -3).
                return t.FailTaskIf(
                    API.transform((ulong)dst,
                        Matrix4x4.CreateTranslation(-center + (offset ?? Vector3.Zero)).ToArray()),
                    nameof(API.transform), dst);
            }, preventFetching: preventFetching);
    }
#endregion

#region Exporting

    // NO waiting until finished
    public static DispatchedParallelTask ExportMeshDirectly(eDentalObject src)
    {
        // The file name is the handle's string form plus .stl.
        return ExportMeshDirectly(src, $"{src}.stl");
    }

    public static DispatchedParallelTask EncryptExportMeshDirectly(eDentalObject src)
    {
        // Same export path as the .stl variant; only the file extension differs.
        return ExportMeshDirectly(src, $"{src}.stc");
    }

    public static DispatchedParallelTask ExportMeshDirectly(eDentalObject src, string name)
    {
        return new DispatchedParallelTask(async t =>
        {
            // The mesh is read from a temporary copy of src, and the copy is released when the
            // body ends.
            using var w = new TemporaryDentalCopy(t, eDentalObject.Mesh, src);

            var folder = await DataStorage.LocalFolder.GetLTSAsync();
            if (t.FailTaskIf(API.getMesh(w.Cast, out var packed), nameof(API.getMesh), w.Handle))
                return;

            // An existing file with the same name in the LTS folder is replaced, then the mesh is
            // written to its path by the geometry manager.
            var file = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
            await D3DApp.MainInstance.GeometryManager.Write(file.Path, packed.AsGeometry());
        }, new[] { src });
    }

#endregion

#region Point

    /// <summary>
    /// Returns null when src does not exist, without dispatching a task.
    /// </summary>
    public static async Task<Vector3?> GetPoint(eDentalObject src)
    {
        if (!src.ExistsInSm())
            return null;

        return await new DispatchedParallelTaskS<Vector3>(t =>
        {
            if (t.FailTaskIf(API.getPoint((ulong)src, out var package), nameof(API.getPoint), src))
                return;

            t.SetTaskResult(package.ToVector3());
        }, new[] { src }).WaitUntilFinishedAndGetResult();
    }

    public static DispatchedParallelTask SetPoint(eDentalObject dst, Vector3 value, bool preventFetching = false)
    {
        // The dependency arrays are computed before the task is built: the owning polyline is
        // added only when it exists, so a point in an existing polyline yields { dst, polyline }.
        var noDepBreaking = !dst.ExistsInSm();
        var polyline = dst.GetPolylineOf(); // safe
        var refreshDeps = polyline.ExistsInSm() ? new[] { dst, polyline } : [dst];

        // For a dst that does not exist yet, the dependencies go in the fourth constructor
        // argument; for an existing dst they go in the third.
        return new DispatchedParallelTask(t =>
        {
            t.PreventFetching = preventFetching;
            t.FailTaskIf(API.setPoint((ulong)dst, value.ToArray()), nameof(API.setPoint), dst);
        }, null, noDepBreaking ? null : refreshDeps, noDepBreaking ? refreshDeps : null);
    }
#endregion

#region Advanced Reading

    /// <summary>
    /// Null or empty input returns null; otherwise every point is read in one batch.
    /// </summary>
    public static async Task<Vector3[]?> GetPoints(IEnumerable<eDentalObject>? srcs)
    {
        if (srcs == null)
            return null;

        var array = srcs as eDentalObject[] ?? srcs.ToArray();
        if (array.Length == 0)
            return null;

        var count = array.Length;
        var returns = new Vector3[count];
        var failures = new bool[count];

        // Each result is stored by its index i, so the output keeps input order even though reads
        // run as a batch.
        await AllDispatchedParallelTasks.Batch(array, (t, o, i) =>
        {
            if (t.FailTaskIf(API.getPoint((ulong)o, out var package), nameof(API.getPoint), o))
            {
                failures[i] = true;
                return true;
            }

            returns[i] = package.ToVector3();
            return true;
        }).WaitUntilFinished();

        // A single failed read discards all points and the method returns null.
        if (failures.Any(failure => failure))
            return null;

        return returns;
    }

    public static async Task<Vector3[]?> GetPolyline(eDentalObject src)
    {
        return await new DispatchedParallelTaskC<Vector3[]?>(t =>
        {
            if (t.FailTaskIf(API.getPolyline((ulong)src, out var coords), nameof(API.getPolyline), src))
                return;

            // A successful call with null coordinates leaves the result unset, just like a failed
            // call.
            if (coords == null)
                return;

            var vs = coords.SplitByIntoArray(3, coords => coords.ToVector3()).ToArray();
            t.SetTaskResult(vs);
        }, new[] { src }).WaitUntilFinishedAndGetResult();
    }
#endregion
}
