/*
 * Wraps native mesh-editing calls (upload, update, segment delete and copy, split, component
 * enumeration, height-limited compression, boundary checks, polyline simplification) in
 * DispatchedParallelTask objects. The second and third constructor arguments list the dental
 * objects a task reads and writes; the upload helpers check the target against InputsC and
 * InputsRW. Builder methods return the task without awaiting it, while the Async methods build,
 * run and await it themselves. Every native status goes through t.FailTaskIf, whose true result
 * makes later steps return early. Raw vertex arrays are handled by loading them into a
 * TemporaryDentalHandle that the using block releases.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.VisLib.Core;

public static partial class Tools
{

    /// <summary>
    /// The current dental object must already be in one of the task's input lists; otherwise a
    /// NullReferenceException is thrown before any native call, and preventFetching is passed on
    /// unchanged.
    /// </summary>
    static void UploadMeshToCoreInner(RendererBase @this, DispatchedParallelTask t, bool preventFetching)
    {
        eDentalObject currentDentalObject = @this.CurrentDentalObject;
        if (!t.InputsC.Contains(currentDentalObject) && !t.InputsRW.Contains(currentDentalObject))
            throw new NullReferenceException("Input list has a problem: the target mesh is not set to be either RW or C.");
        SetMeshToCore(@this, t, currentDentalObject, preventFetching);
    }

    /// <summary>
    /// Each vertex position is flattened into one float array for the native side. PreventFetching
    /// is set before setMesh runs so that the flag is already in place when the call completes.
    /// </summary>
    public static void SetMeshToCore(RendererBase @this, DispatchedParallelTask t, eDentalObject @do, bool preventFetching)
    {
        Vertex[] vertices = @this.ExtVertices;
        int[] tris = @this.ExtIndices;
        var ver = vertices.CombineUniformIntoArray(v => v.Position.ToArray());
        // With no index buffer the vertices are read as a plain triangle list: 6 vertices give
        // indices 0..5, that is triangles (0,1,2) and (3,4,5).
        if(tris == null)
            tris = Enumerable.Range(0, vertices.Length).ToArray();
        int[] ind = tris;
        t.PreventFetching = preventFetching;
        t.FailTaskIf(API.setMesh((ulong)@do, ver, ind), nameof(API.setMesh), @do);
    }

    /// <summary>
    /// Same upload as the renderer overload, but from a Geometry, with PreventFetching always true.
    /// A null Indices falls back to 0..Vertices.Count-1.
    /// </summary>
    public static void SetMeshToCore(Geometry @this, DispatchedParallelTask t, eDentalObject @do)
    {
        int[] tris = @this.Indices?.ToArray();
        var ver = @this.Vertices.CombineUniformIntoArray(v => v.Position.ToArray());             
        if (tris == null)
            tris = Enumerable.Range(0, @this.Vertices.Count).ToArray();
        int[] ind = tris;
        t.PreventFetching = true;
        t.FailTaskIf(API.setMesh((ulong)@do, ver, ind), nameof(API.setMesh), @do);
    }


    /// <summary>
    /// A null current object is only logged and nothing is sent. Otherwise the current object is
    /// passed as the only written object, which satisfies the list check in the inner method.
    /// </summary>
    public static async Task UploadMeshToCoreAsync(this RendererBase @this, int[] indices, float[] vertices)
    {
        if (@this.CurrentDentalObject.IsNull())
        {
            RunningLog.Instance.WriteLine("{0} *** Uploading '{1}' was not successful since the Null object does not exist in the Core", nameof(RendererBase), @this.CurrentDentalObject);
            return;
        }
        await new DispatchedParallelTask(
            t =>
            {
                UploadMeshToCoreInner(@this, indices, vertices, t);
            }, null, new eDentalObject[] { @this.CurrentDentalObject }).WaitUntilFinished();
    }

    /// <summary>
    /// updateMesh takes indices before vertices, the reverse of setMesh, and sets PreventFetching
    /// unconditionally.
    /// </summary>
    static void UploadMeshToCoreInner(RendererBase @this, int[] indices, float[] vertices, DispatchedParallelTask t)
    {       
        t.PreventFetching = true;
        if(!t.InputsC.Contains(@this.CurrentDentalObject) && !t.InputsRW.Contains(@this.CurrentDentalObject))
            throw new NullReferenceException("Input list has a problem: the target mesh is not set to be either RW or C.");
        t.FailTaskIf(API.updateMesh((ulong)@this.CurrentDentalObject, indices, vertices), nameof(API.updateMesh), @this.CurrentDentalObject);
    }

    /// <summary>
    /// vSelection is enumerated only when the task body runs, so a lazy sequence is read at
    /// execution time, not when the task is built.
    /// </summary>
    public static DispatchedParallelTask DeleteMeshSegment(eDentalObject dst, IEnumerable<int> vSelection)
    {
        return new(
            (t) =>
            {
                t.PreventFetching = true;
                t.FailTaskIf(API.deleteMeshSegment((ulong)dst, vSelection.ToArray()), nameof(API.deleteMeshSegment), dst);
            },
            null,
            new[] { dst });
    }

    /// <summary>
    /// src is declared read and dst written; a failure is reported against src.
    /// </summary>
    public static DispatchedParallelTask CopySegment(eDentalObject src, eDentalObject dst, IEnumerable<int> vs, bool preventFetching = false)
    {
        return new(
             (t) =>
             {
                 t.PreventFetching = preventFetching;
                 t.FailTaskIf(API.copySegment((ulong)src, (ulong)dst, vs.ToArray()), nameof(API.copySegment), src);
             },
             new[] { src },
            new[] { dst }
             );
    }

    /// <summary>
    /// An empty vertex map is turned into null, so callers test for null only and never for an
    /// empty array.
    /// </summary>
    public static DispatchedParallelTaskC<int[]> CopySegmentAndMap(eDentalObject src, eDentalObject dst, IEnumerable<int> vs)
    {
        return new(
             (t) =>
             {
                 t.PreventFetching = true;
                 t.FailTaskIf(API.copySegment((ulong)src, (ulong)dst, vs.ToArray(), out int[] map), nameof(API.copySegment), src);
                 if (map != null && map.Length == 0)
                     map = null;
                 t.SetTaskResult(map);
             },
             new[] { src },
            new[] { dst }
             );
    }

    /// <summary>
    /// On a native failure no result is set. On success an empty map is reported as null, the same
    /// rule as in CopySegmentAndMap.
    /// </summary>
    public static DispatchedParallelTaskC<int[]> DeleteMeshSegmentAndMap(eDentalObject dst, IEnumerable<int> vSelection)
    {
        return new(
            (t) =>
            {
                t.PreventFetching = true;
                if (t.FailTaskIf(API.deleteMeshSegment((ulong)dst, vSelection.ToArray(), out int[] map), nameof(API.deleteMeshSegment), dst))
                    return;
                if (map != null && map.Length == 0)
                    map = null; //Nothing found of interest, so returning a null
                t.SetTaskResult(map);
            },
            null,
            new[] { dst });
    }

    /// <summary>
    /// Runtime and handle information of dst is read before any native call, so it can be attached
    /// to the new object afterwards.
    /// </summary>
    public static DispatchedParallelTaskS<eDentalObject> SplitMesh(eDentalObject dst, IEnumerable<int> vSelection)
    {
        return new(
            (t) =>
            {
                var ri = StateMachine.Instance.GetRuntimeInformationOf(dst);
                var hex = StateMachine.Instance.GetHandleExOfNoBlock(dst);

                t.PreventFetching = true;
                // A new Mesh-typed handle is created to receive the split-off geometry.
                if (t.FailTaskIf(API.createCustomHandle((ulong)eDentalObject.Mesh, out ulong h), nameof(API.createCustomHandle)))
                    return;
                // dst is passed as the source and as one target, and h as the other. If the split
                // fails, h is destroyed so that the unused handle does not remain.
                if (t.FailTaskIf(API.splitMesh((ulong)dst, vSelection.ToArray(), (ulong)dst, h), nameof(API.splitMesh), dst))
                {
                    t.SafeDestroyObject(h.Cast());
                    return;
                }
                // The new object becomes the task result and a registered output, and inherits
                // dst's runtime and source information when those were found.
                eDentalObject dh = h.Cast();
                t.SetTaskResult(dh);
                t.AddOutput(dh);
                if (ri != null)
                    t.RuntimeInformation.Add(new(dh, ri));
                if (hex != null)
                    t.SourceInformation.Add(new(dh, hex.Source));
            },
            null,
            new[] { dst });
    }

    public static DispatchedParallelTask FlipMeshComponent(eDentalObject dst, int vertexID)
    {
        return new(
            (t) =>
            {
                t.PreventFetching = true;
                t.FailTaskIf(API.flipMeshComponent((ulong)dst, vertexID), nameof(API.flipMeshComponent), dst);
            },
            null,
            new[] { dst });
    }

    /// <summary>
    /// Read-only task with no PreventFetching setting. The array from segmentMeshComponent is
    /// returned as is, null included.
    /// </summary>
    public static DispatchedParallelTaskC<int[]> SegmentMeshComponent(eDentalObject src, int vertexID)
    {
        return new(
             (t) =>
             {
                 if (t.FailTaskIf(API.segmentMeshComponent((ulong)src, vertexID, out int[] dst), nameof(API.segmentMeshComponent), src))
                     return;
                 t.SetTaskResult(dst);
             },
             new[] { src }
             );
    }

    /// <summary>
    /// A null array from the native side becomes an empty array, the reverse of the map
    /// normalization above, so callers can test Length directly.
    /// </summary>
    public static DispatchedParallelTaskC<int[]> EnumMeshComponents(eDentalObject src, int[] alreadyProcessed)
    {
        return new(
             (t) =>
             {
                 if (t.FailTaskIf(API.enumMeshComponents((ulong)src, alreadyProcessed, out int[] dst), nameof(API.enumMeshComponents), src))
                     return;
                 t.SetTaskResult(dst ?? Array.Empty<int>());
             },
             new[] { src }
             );
    }

    public static DispatchedParallelTaskC<List<int[]>> GetMeshComponents(eDentalObject src)
    {
        return new(
             (t) =>
             {
                 t.SetTaskResult(GetMeshComponentsCore(src, t));
             },
             new[] { src }
             );
    }

    /// <summary>
    /// Each call passes every vertex gathered so far, and the loop ends when an empty segment comes
    /// back. Example: if the calls return [0,1,2], then [3,4], then nothing, the result is those
    /// two arrays. A native failure returns the components gathered up to that point.
    /// </summary>
    public static List<int[]> GetMeshComponentsCore(eDentalObject src, DispatchedParallelTask t)
    {
        List<int[]> ret = new();
        List<int> alreadyProcessed = new();
        for (bool @continue = true; @continue;)
        {
            if (t.FailTaskIf(API.enumMeshComponents((ulong)src, alreadyProcessed.ToArray(), out int[] segment), nameof(API.enumMeshComponents), src))
                return ret;
            segment ??= Array.Empty<int>();
            @continue = false;
            if (segment.Length != 0)
            {
                @continue = true;
                ret.Add(segment);
                alreadyProcessed.AddRange(segment);
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns true on failure, the convention callers use to stop. All vertices with Z at or below
    /// height are collected and passed to thinoutMesh with the ratio. Example: height 2 and Z
    /// values 1, 2, 3 give indices 0 and 1.
    /// </summary>
    private static bool CompressMeshRatioCore(eDentalObject o, float height, float ratio, DispatchedParallelTask t)
    {
        if (t.FailTaskIf(API.getMesh((ulong)o, out var results), nameof(API.getMesh), o))
            return true;
        var verticesAndVertexNormalPairs = results.ConvertFromCoreRaw();
        var vertices = verticesAndVertexNormalPairs.Item1.ToArray();
        var maxHeightIndices = new List<int>();
        for (int i = 0; i < vertices.Length; i++)
        {
            if (vertices[i].Z <= height)
                maxHeightIndices.Add(i);
        }
        return t.FailTaskIf(API.thinoutMesh((ulong)o, ratio, maxHeightIndices.ToArray()), nameof(API.thinoutMesh), o);
    }

    /// <summary>
    /// The core's return value is ignored here; the outcome is reported through
    /// WaitUntilFinishedAndReportStatusEx. The default ratio is 0.01, while the array overload
    /// defaults to 0.1.
    /// </summary>
    public static async Task CompressMeshRatioAsync(eDentalObject o, float height, float ratio = 0.01f, bool preventFetching = false)
    {
        await new DispatchedParallelTask((t) =>
        {
            t.PreventFetching = preventFetching;
            CompressMeshRatioCore(o, height, ratio, t);
        }, null, new[] { o }).WaitUntilFinishedAndReportStatusEx();
    }

    /// <summary>
    /// The arrays are loaded into a temporary handle, compressed in place and read back as
    /// MeshData. Any failing step returns without a result, and the handle is released on every
    /// path by the using block.
    /// </summary>
    public static async Task<MeshData> CompressMeshRatioAsync(Vector3[] inVs, int[] inEs, float height, float ratio = 0.1f, bool preventFetching = false)
    {
        return await new DispatchedParallelTaskC<MeshData>(t =>
        {
            t.PreventFetching = preventFetching;
            using (var tmp = new TemporaryDentalHandle(t))
            {
                if (t.FailTaskIf(API.setMesh(tmp.Cast, inVs.CombineUniformIntoArray(v => v.ToArray()), inEs), nameof(API.setMesh), tmp.Handle))
                    return;
                if (CompressMeshRatioCore(tmp.Handle, height, ratio, t))
                    return;
                if (t.FailTaskIf(API.getMesh(tmp.Cast, out var results), nameof(API.getMesh), tmp.Handle))
                    return;
                t.SetTaskResult(results);
            }
        }
        ).WaitUntilFinishedAndGetResultEx();
    }

    /// <summary>
    /// Same contract as CompressMeshRatioCore, but only vertices with h2 &lt;= Z &lt;= h1 are
    /// passed to limitCompressMesh. Example: h1 5 and h2 2 keep Z 3 and drop Z 1 and Z 6.
    /// </summary>
    private static bool CompressMeshErrorCore(eDentalObject o, float h1, float h2, float error, DispatchedParallelTask t)
    {
        if (t.FailTaskIf(API.getMesh((ulong)o, out var results), nameof(API.getMesh), o))
            return true;
        var verticesAndVertexNormalPairs = results.ConvertFromCoreRaw();
        var vertices = verticesAndVertexNormalPairs.Item1.ToArray();
        var maxHeightIndices = new List<int>();
        for (int i = 0; i < vertices.Length; i++)
        {
            var v = vertices[i];
            if (v.Z > h1)
                continue;
            if (!(v.Z < h2)) //Rescue boundaries
                maxHeightIndices.Add(i);
        }
        return t.FailTaskIf(API.limitCompressMesh((ulong)o, error, maxHeightIndices.ToArray()), nameof(API.limitCompressMesh), o);
    }

    /// <summary>
    /// Runs the error-bounded core on an existing object. The core's boolean is ignored, and status
    /// is reported when the task finishes.
    /// </summary>
    public static async Task CompressMeshErrorAsync(eDentalObject o, float h1, float h2, float error = 0.01f, bool preventFetching = false)
    {
        await new DispatchedParallelTask((t) =>
        {
            t.PreventFetching = preventFetching;
            CompressMeshErrorCore(o, h1, h2, error, t);
        }, null, new[] { o }).WaitUntilFinishedAndReportStatusEx();
    }

    /// <summary>
    /// Temporary-handle round trip like the ratio overload, with an error default of 0.1 instead of
    /// 0.01.
    /// </summary>
    public static async Task<MeshData> CompressMeshErrorAsync(Vector3[] inVs, int[] inEs, float h1, float h2, float error = 0.1f, bool preventFetching = false)
    {
        return await new DispatchedParallelTaskC<MeshData>(t =>
        {
            t.PreventFetching = preventFetching;
            using (var tmp = new TemporaryDentalHandle(t))
            {
                if (t.FailTaskIf(API.setMesh(tmp.Cast, inVs.CombineUniformIntoArray(v => v.ToArray()), inEs), nameof(API.setMesh), tmp.Handle))
                    return;
                if (CompressMeshErrorCore(tmp.Handle, h1, h2, error, t))
                    return;
                if (t.FailTaskIf(API.getMesh(tmp.Cast, out var results), nameof(API.getMesh), tmp.Handle))
                    return;
                t.SetTaskResult(results);
            }
        }
        ).WaitUntilFinishedAndGetResultEx();
    }

    /// <summary>
    /// Boundaries are queried with a 0 argument and only the second array is inspected. A null or
    /// empty array means no holes; on failure no result is set.
    /// </summary>
    static void AnalyzeHoles(eDentalObject src, DispatchedParallelTaskS<bool> t)
    {
        if (t.FailTaskIf(API.getMeshBoundaries((ulong)src, (float)0, out var _, out var ns), nameof(API.getMeshBoundaries), src))
            return;
        if (ns == null || ns.Length == 0)
        {
            t.SetTaskResult(false);
            return;
        }
        t.SetTaskResult(true);
    }

    /// <summary>
    /// A null object returns false at once without creating a task.
    /// </summary>
    public static async Task<bool?> HasHolesAsync(eDentalObject src)
    {
        if (src.IsNull())
            return false;
        return await new DispatchedParallelTaskS<bool>(
            (t) =>
            {
                AnalyzeHoles(src, t);
            }, new[] { src }
            ).WaitUntilFinishedAndGetResultEx();

    }

    /// <summary>
    /// A null renderer returns false. Otherwise the renderer's mesh is copied into a temporary
    /// handle so that the same hole analysis can run on it.
    /// </summary>
    public static async Task<bool?> HasHolesAsync(RendererBase src)
    {
        if (src == null)
            return false;
        return await new DispatchedParallelTaskS<bool>(
            (t) =>
            {
                var vs = src.ExtVertices.CombineUniformIntoArray(v => v.Position.ToArray());
                // Without an index buffer the vertex list is treated as a plain triangle list, as in SetMeshToCore.
                var ts = src.ExtIndices?.ToArray() ?? Enumerable.Range(0, src.ExtVertices.Length).ToArray();
                using (var tmp = new TemporaryDentalHandle(t))
                {
                    if (t.FailTaskIf(API.setMesh(tmp.Cast, vs, ts), nameof(API.setMesh), tmp.Handle))
                        return;
                    AnalyzeHoles(tmp.Handle, t);
                }
            }).WaitUntilFinishedAndGetResultEx();
    }

    /// <summary>
    /// The core writes into a temporary closed control-point array. Only when it returns false, the
    /// success signal under this file's convention, is that array copied over poly, so poly stays
    /// unchanged on failure.
    /// </summary>
    public static async Task<bool> SimplifyPolylineAsync(eDentalObject mesh, eDentalObject poly, int index = -1, float error = 0.07f)
    {
        return await new DispatchedParallelTask((t) =>
        {
            using (var TMP_TriCrossPolyline = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure))
            {
                if (!SimplifyPolylineCore(mesh, poly, TMP_TriCrossPolyline.Handle, index, error, t))
                    t.FailTaskIf(API.copy(TMP_TriCrossPolyline.Cast, (ulong)poly), nameof(API.copy), TMP_TriCrossPolyline.Handle);
            }
        }, new[] { mesh }, new[] { poly }).WaitUntilFinishedAndReportStatusEx();
    }

    /// <summary>
    /// An empty polyline returns an empty array without starting a task. Two temporary closed
    /// control-point handles serve as the input and output buffers for the core and are released
    /// when it returns.
    /// </summary>
    public static async Task<Vector3[]> SimplifyPolylineAsync(eDentalObject mesh, IList<Vector3> poly, int index = -1, float error = 0.07f)
    {
        if (poly.Count == 0)
            return Array.Empty<Vector3>();
        return await new DispatchedParallelTaskC<Vector3[]>((t) =>
        {
            using (var inpoly = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure))
            using (var outpoly = new TemporaryDentalHandle(t, eDentalObject.Type_ControlPointsArray | eDentalObject.CircularClosure))
                SimplifyPolylineCore(mesh, poly, index, error, t, inpoly.Handle, outpoly.Handle);
        }, new[] { mesh }).WaitUntilFinishedAndGetResultEx();
    }
}
