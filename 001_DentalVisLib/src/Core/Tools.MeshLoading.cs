/*
 * Wraps native core calls on dental objects (polyline refinement and simplification, planes, mesh
 * boundaries, bridges, copying, cleaning and mesh loading) in dispatched parallel tasks. Each
 * method casts its eDentalObject handles to ulong for the native call and builds a task whose
 * delegate reports a failing return through FailTaskIf. On success the delegate sets the task
 * result and, where new handles appear, adds them as outputs. Some methods await the task and
 * return its value; others hand the task object back to the caller. The mesh loaders share
 * SetMeshInternal, which reads the content only once the task runs.
 */
using System.Numerics;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using static Dental.VisLibPP.Core.eDentalObject;
using static Core3D_WinRT.API;
using static System.Math;
using static System.Linq.Enumerable;
using static Dental.Utils.Extensions;
using static Dental.VisLibPP.Extensions;
using static Dental.VisLibPP.Extensions2;
using static Dental.VisLib.Core.DispatchedParallelTask;
using static Dental.VisLib.Core.DispatchedParallelTaskC<float[]>;
using static Dental.VisLib.Core.DispatchedParallelTaskS<Dental.VisLibPP.Core.eDentalObject>;

namespace Dental.VisLib.Core
{
	public static partial class Tools
	{
		/// <summary>
		/// Only refinePolyline runs here; the bool returned is whatever
		/// WaitUntilFinishedAndReportStatusEx reports once the task ends.
		/// </summary>
		public  static async Task<bool> RefineAsync(eDentalObject dst, float desiredSegmentLength = 0.1f)
		    => await new DispatchedParallelTask(t =>
		    {
			    t.PreventFetching = true;
			    t.FailTaskIf(refinePolyline((ulong)dst, desiredSegmentLength), nameof(refinePolyline), dst);
		    }, null, new[] { dst }).WaitUntilFinishedAndReportStatusEx();

		public  static async Task<System.Numerics.Vector3[]> RefineAndSimplify
		    (eDentalObject dst, float desiredSegmentLength = 0.1f, float simplificationError = 0.001f)
		    => await new DispatchedParallelTaskC<System.Numerics.Vector3[]>(t =>
		    {
			    t.PreventFetching = true;
			    t.UseStandardTracing = false;
			    // The || short-circuits, so simplification runs only if refinement did not fail;
			    // on either failure the delegate returns without setting a result.
			    if (t.FailTaskIf(refinePolyline((ulong)dst, desiredSegmentLength), nameof(refinePolyline), dst) ||
			        t.FailTaskIf(getSimplifiedRefinedPolyline((ulong)dst, out var points, simplificationError),
				        nameof(getSimplifiedRefinedPolyline), dst)) return;
			    // The core returns a flat float array that is grouped in threes, one Vector3 each,
			    // so [x0,y0,z0,x1,y1,z1] becomes two points.
			    t.SetTaskResult(points.SplitByIntoArray(3,  subSeq => subSeq.ToVector3()).ToArray());
		    }, null, new[] { dst }).WaitUntilFinishedAndGetResult();

		/// <summary>
		/// Same as RefineAndSimplify but without the refine step, so the polyline is simplified in
		/// whatever state it already has.
		/// </summary>
		public  static async Task<System.Numerics.Vector3[]> Simplify(eDentalObject dst, float simplificationError = 0.001f)
		    => await new DispatchedParallelTaskC<System.Numerics.Vector3[]>(t =>
		    {
			    t.PreventFetching = true;
			    t.UseStandardTracing = false;
			    if (t.FailTaskIf(getSimplifiedRefinedPolyline((ulong)dst, out var points, simplificationError),
				        nameof(getSimplifiedRefinedPolyline), dst)) return;
			    t.SetTaskResult(points.SplitByIntoArray(3,  subSeq => subSeq.ToVector3()).ToArray());
		    }, null, new[] { dst }).WaitUntilFinishedAndGetResult();

		/// <summary>
		/// If src.ExistsInSm() is false, this returns null without building or dispatching a task.
		/// </summary>
		public  static async Task<System.Numerics.Plane?> GetPlane(eDentalObject src)
		    => src.ExistsInSm() ? await new DispatchedParallelTaskS<System.Numerics.Plane>(t =>
		    {
			    if (t.FailTaskIf(getPlane((ulong)src, out var eqn), nameof(getPlane), src)) return;
			    t.SetTaskResult(eqn.ToPlane());
		    }, new[] { src }).WaitUntilFinishedAndGetResult() : null;

		/// <summary>
		/// Unlike most methods here, fetching is left to the caller's flag rather than forced on,
		/// and the plane goes to the core as a float array.
		/// </summary>
		public  static DispatchedParallelTask SetPlane(eDentalObject dst, System.Numerics.Plane p, bool preventFetching = false)
		    => new DispatchedParallelTask(t =>
		    {
			    t.PreventFetching = preventFetching;
			    t.FailTaskIf(setPlane((ulong)dst, p.ToArray()), nameof(setPlane), dst);
		    }, null, null, new[] { dst });

		public  static DispatchedParallelTaskC<eDentalObject[]> GetPolylinePointHandles(eDentalObject src)
		    => new DispatchedParallelTaskC<eDentalObject[]>(t =>
		    {
			    t.PreventFetching = true;
			    t.UseStandardTracing = false;
			    if (t.FailTaskIf(getPolylinePointHandles((ulong)src, out var handles), nameof(getPolylinePointHandles), src)) return;
			    // A null handle array from the core becomes an empty result rather than null.
			    var o = handles?.Select(p => p.Cast()).ToArray() ?? Array.Empty<eDentalObject>();
			    t.SetTaskResult(o);
			    // Every returned point handle is also registered as an output of the task.
			    foreach (var e in o) t.AddOutput(e);
		    }, new[] { src });

		public static async Task Init(bool resetResources = true)
		{
			// The reset waits until the init task has finished, and runs only when resetResources
			// is true.
			await new DispatchedParallelTask(t => t.FailTaskIf(init(), nameof(init)), null, null, null, true).WaitUntilFinished();
			if (resetResources) await ParallelAsyncTaskDispatcher.Instance.ResetAsync();
		}

		public  static DispatchedParallelTask RemoveTeethCollisions(eDentalObject src, eDentalObject dst, System.Numerics.Matrix4x4 m)
		    => new DispatchedParallelTask(t =>
		    {
			    t.PreventFetching = true;
			    // The matrix is flattened with ToArray before the native call, and a failure is
			    // reported against dst.
			    t.FailTaskIf(removeTeethCollisions((ulong)src, (ulong)dst, m.ToArray()), nameof(removeTeethCollisions), dst);
		    }, new[] { src }, new[] { dst });

		public  static DispatchedParallelTaskS<eDentalObject> AddPolylinePoint(eDentalObject polyline, System.Numerics.Vector3 p)
		    => new DispatchedParallelTaskS<eDentalObject>(t =>
		    {
			    t.PreventFetching = true;
			    // The handle created by addPolylinePoint is both the task result and a task
			    // output.
			    if (t.FailTaskIf(addPolylinePoint((ulong)polyline, p.ToArray(), out var sc), nameof(addPolylinePoint), polyline)) return;
			    var o = sc.Cast();
			    t.SetTaskResult(o);
			    t.AddOutput(o);
		    }, null, new[] { polyline });

		public  static DispatchedParallelTaskC<int[][]> GetMeshBoundaries(float diameter, eDentalObject o)
		    => new DispatchedParallelTaskC<int[][]>(t =>
		    {
			    // A negative diameter is clamped to 0 by Max, so -2 is passed as 0.
			    if (t.FailTaskIf(getMeshBoundaries((ulong)o, Max(diameter, 0), out var vs, out var sizes), nameof(getMeshBoundaries), o)) return;
			    // The core returns the flat vertex indices vs together with sizes, and Roll
			    // combines them into the jagged result.
			    t.SetTaskResult(vs.Roll(sizes, true));
		    }, new[] { o }, null, null, false, "GetMeshBoundariesSMALLWAIT");

		public  static async Task<eDentalObject[]> GetDependencies(eDentalObject o)
		    => await new DispatchedParallelTaskC<eDentalObject[]>(t =>
		    {
			    if (t.FailTaskIf(getDependentLinkedObjects((ulong)o, out var dependencies), nameof(getDependentLinkedObjects), o)) return;
			    // A null dependency list gives a null result, which the ?? after the await turns
			    // into an empty array.
			    t.SetTaskResult(dependencies?.Select(e => e.Cast()).ToArray());
		    }, new[] { o }).WaitUntilFinishedAndGetResult() ?? Array.Empty<eDentalObject>();

		/// <summary>
		/// Mesh_Loaded is checked when the task is built, not when it runs. Without the flag, a new
		/// custom handle is created and becomes the result. With it, the mesh is written into o
		/// itself.
		/// </summary>
		private static DispatchedParallelTaskS<eDentalObject> SetMeshInternal
		    (Func<Task<byte[]>> content, eDentalObject o, bool preventFetching, AddRuntimeInformation? riProvider = null, bool cleanMesh = false)
		    => !o.HasFlag(Mesh_Loaded)
			    ? new DispatchedParallelTaskS<eDentalObject>(async (t) =>
		    {
			    t.PreventFetching = preventFetching;
			    // The content delegate is awaited inside the task, so the bytes are read only when
			    // the task runs; a null result fails the task.
			    var bytes = await content();
			    if (bytes is null)
			    {
				    t.FailTask(new NullReferenceException("f"));
				    return;
			    }
			    // The new handle is the CustomMesh value OR-ed with o's bits; with the default o
			    // of 0 it is CustomMesh itself.
			    if (t.FailTaskIf(createCustomHandle((ulong) eDentalObject.CustomMesh | (ulong) o, out var sc),
				        nameof(createCustomHandle))) return;
			    var oo = sc.Cast();
			    // SetMeshImpl returns true on failure. The handle created just above is then
			    // destroyed so that it is not left behind.
			    if (SetMeshImpl(t, oo, bytes, cleanMesh))
			    {
				    t.SafeDestroyObject(oo);
				    return;
			    }
			    t.SetTaskResult(oo);
			    t.AddOutput(oo);
			    // The runtime-information callback runs only after a successful load, with the
			    // handle that holds the mesh.
			    riProvider?.Invoke(t, oo);
		    })
			    : new DispatchedParallelTaskS<eDentalObject>(async (t) =>
		    {
			    t.PreventFetching = preventFetching;
			    var bytes = await content();
			    if (bytes is null)
			    {
				    t.FailTask(new NullReferenceException("f"));
				    return;
			    }
			    // Here o belongs to the caller, so a failure returns without destroying anything.
			    if (SetMeshImpl(t, o, bytes, cleanMesh)) return;
			    t.SetTaskResult(o);
			    riProvider?.Invoke(t, o);
		    }, null, null, new[] { o });

		/// <summary>
		/// A null array gives a failed task at once, without reaching SetMeshInternal.
		/// </summary>
		public  static DispatchedParallelTaskS<eDentalObject> SetMesh
		    (byte[] content, eDentalObject o = 0, bool preventFetching = false)
		    => content != null ? SetMeshInternal(() => Task.FromResult(content), o, preventFetching) : GetFailedTaskS();

		/// <summary>
		/// Loads the mesh file's bytes into the core; the file is kept as the object's source so
		/// ReloadAsync can read it again.
		/// </summary>
		public  static DispatchedParallelTaskS<eDentalObject> SetMesh
		    (LTSFile file, eDentalObject o = 0, bool preventFetching = false)
		    => file != null ? SetMeshInternal(() => file.ReadBinaryFileAsync(), o, preventFetching, (t, r) => t.RuntimeInformation.Add(new(r, new StateMachine.RuntimeInformation {Source = file}))) : GetFailedTaskS();

		/// <summary>
		/// Runs updateFunctionalLinks with no object handles, and the task is named after this
		/// method.
		/// </summary>
		public static DispatchedParallelTask UpdateFunctionalLinks()
		    => new DispatchedParallelTask(t => t.FailTaskIf(updateFunctionalLinks(), nameof(updateFunctionalLinks)),
			    null, null, null, true, nameof(UpdateFunctionalLinks));

		private static bool PatchNonManifoldData(DispatchedParallelTaskS<eDentalObject> t, ref float[] vs, ref int[] inds)
		{
			return false;
		}

		/// <summary>
		/// Tuple counterpart of the byte overload: it takes separate vertex and index arrays and
		/// has the same branch on Mesh_Loaded.
		/// </summary>
		private static DispatchedParallelTaskS<eDentalObject> SetMeshInternal
		    (Func<Task<(float[] vs, int[] inds)>> content, eDentalObject o, bool preventFetching, bool cleanMesh,
		    AddRuntimeInformation? riProvider = null)
		{
			async Task setOnNewHandle(DispatchedParallelTaskS<eDentalObject> t)
			{
				t.PreventFetching = preventFetching;
				var (vs, inds) = await content();
				// Either array being null fails the task, because the core needs both vertices and
				// indices.
				if (vs == null || inds == null)
				{
					t.FailTask(new NullReferenceException("f"));
					return;
				}
				if (t.FailTaskIf(createCustomHandle((ulong) eDentalObject.CustomMesh | (ulong) o, out var sc),
					    nameof(createCustomHandle))) return;
				var oo = sc.Cast();
				if (SetMeshImpl(t, oo, vs, inds, cleanMesh))
				{
					// On failure, a failed setMesh or clean destroys the freshly created handle, for
					// the same ownership reason as the byte overload.
					t.SafeDestroyObject(oo);
					return;
				}
				t.SetTaskResult(oo);
				t.AddOutput(oo);
				riProvider?.Invoke(t, oo);
			}

			async Task setOnLoaded(DispatchedParallelTaskS<eDentalObject> t)
			{
				t.PreventFetching = preventFetching;
				var (vs, inds) = await content();
				if (vs == null || inds == null)
				{
					t.FailTask(new NullReferenceException("f"));
					return;
				}
				// On an already loaded object, a failed setMesh or clean stops here, and o is left
				// for its owner.
				if (SetMeshImpl(t, o, vs, inds, cleanMesh)) return;
				t.SetTaskResult(o);
				riProvider?.Invoke(t, o);
			}

			// Only the loaded branch passes o in the object array, because the new-handle branch
			// has no existing object to name.
			return o.HasFlag(Mesh_Loaded)
				? new DispatchedParallelTaskS<eDentalObject>(setOnLoaded, null, null, new[] { o })
				: new DispatchedParallelTaskS<eDentalObject>(setOnNewHandle);
		}

		public  static DispatchedParallelTaskS<eDentalObject> SetMeshEx
		    (LTSFile file, GeometryManager gManager, eDentalObject o = 0, bool preventFetching = false, bool dropCache = true, bool cleanMesh = false)
		    => SetMeshInternal(async () =>
		    {
			    // Positions are flattened to x,y,z floats in vertex order, so the index array
			    // keeps referring to the same vertices. A file without geometry becomes
			    // (null, null), which the caller turns into a failed task.
			    var oo = await GetPairFromFlippedLTS(file, null, gManager, dropCache);
			    return (oo.Item1, oo.Item2);
		    }, o, preventFetching, cleanMesh, (t, r) => t.RuntimeInformation.Add(new(r, new StateMachine.RuntimeInformation {ExReading = true})));

		public  static DispatchedParallelTaskS<eDentalObject> SetMeshEx
		    (LTSFolder folder, string file, GeometryManager gManager, eDentalObject o = 0, bool preventFetching = false, bool dropCache = true, bool cleanMesh = false)
		{
			// The file is looked up in the folder; a missing file becomes (null, null).
			return SetMeshInternal(async () =>
			{
				var oo = await GetPairFromHonestLTS(file, folder, gManager, dropCache);
				if (oo is null) return (null, null);
				return (oo.Item1, oo.Item2);
			}, o, preventFetching, cleanMesh, (t, r) => t.RuntimeInformation.Add(new(r, new StateMachine.RuntimeInformation {ExReading = true})));
		}

		public  static DispatchedParallelTaskS<eDentalObject> FakeBlankMeshEx
		    (eDentalObject o = 0, System.Numerics.Matrix4x4? m = null, bool preventFetching = false, bool cleanMesh = false)
		    => SetMeshInternal(() =>
		    {
			    // The geometry is built in memory, and o.IsLower() selects which blank mesh
			    // FakeBlankMesh produces.
			    var geometry = new Geometry(string.Empty, true);
			    geometry.FakeBlankMesh(o.IsLower());
			    // When m is given, each vertex position is transformed by it before being
			    // flattened to x,y,z floats. Without m, positions are copied unchanged.
			    var vs = m == null ? geometry.Vertices.CombineUniformIntoArray(v => v.Position.ToArray()) 
				    : geometry.Vertices.CombineUniformIntoArray(v => System.Numerics.Vector3.Transform(v.Position, m.Value).ToArray());
			    var inds = geometry.Indices.ToArray();
			    // Nothing is awaited here, so the pair is wrapped in a completed Task.
			    return Task.FromResult((vs, inds));
		    }, o, preventFetching, cleanMesh, (t, r) => t.RuntimeInformation.Add(new(r, new StateMachine.RuntimeInformation{ExReading = true})));
		
		/// <summary>
		/// The body is the same as the LTSFile overload of SetMeshEx: it reads the file again and
		/// writes the mesh into o or into a new handle.
		/// </summary>
		public  static DispatchedParallelTaskS<eDentalObject> RefreshMeshEx
		(LTSFile file, GeometryManager gManager, eDentalObject o = 0, bool preventFetching = false, bool dropCache = true, bool cleanMesh = false)
		=> SetMeshInternal(async () =>
		{
			var oo = await GetPairFromFlippedLTS(file, null, gManager, dropCache);
			return (oo.Item1, oo.Item2);
		}, o, preventFetching, cleanMesh, (t, r) => t.RuntimeInformation.Add(new(r, new StateMachine.RuntimeInformation {ExReading = true})));
		
		public  static DispatchedParallelTask Copy(eDentalObject[] srcs, eDentalObject[] dsts, bool preventFetching = false)
		    => srcs.Length != dsts.Length
			    ? GetFailedTask()
			    : new DispatchedParallelTask(t =>
		    {
			    t.PreventFetching = preventFetching;
			    // Pairs are copied index by index, srcs[i] into dsts[i], and each failure is
			    // reported against its destination.
			    for (var i = 0; i < srcs.Length; i++) t.FailTaskIf(copy((ulong)srcs[i], (ulong)dsts[i]), nameof(copy), dsts[i]);
		    }, srcs, null, dsts);

		public  static DispatchedParallelTask CleanMeshes(IEnumerable<eDentalObject> dsts, bool preventFetching = false)
		    => AllDispatchedParallelTasks.Batch(dsts, (t, o, i) => t.FailTaskIf(cleanMesh((ulong)o), nameof(cleanMesh), o), preventFetching: preventFetching);

		public  static DispatchedParallelTaskC<System.Numerics.Vector3[]> BuildMeshBridgePath
		    (eDentalObject src, int v0, int v1, int[] bdr0, int[] bdr1)
		    => new DispatchedParallelTaskC<System.Numerics.Vector3[]>(t =>
		    {
			    // If CheckBridge rejects the pair of vertices, the path is not built and no result
			    // is set.
			    if (CheckBridge(src, v0, v1, bdr0, bdr1, t)) return;
			    if (t.FailTaskIf(buildMeshBridgePath((ulong)src, v0, v1, out var points, 1u), nameof(buildMeshBridgePath), src)) return;
			    // The path points arrive as flat floats and are regrouped in threes into Vector3
			    // values.
			    t.SetTaskResult(points.SplitByIntoArray(3, pt => pt.ToVector3()).ToArray());
		    }, null, new[] { src }, null, false, "BuildMeshBridgePathTINYWAIT");

		/// <summary>
		/// Returns true when the caller should stop: either checkMeshBridge itself failed, or its
		/// code m is 1 to 4, which also shows the matching message popup.
		/// </summary>
		public static bool CheckBridge(eDentalObject src, int v0, int v1, int[] bdr0, int[] bdr1, DispatchedParallelTask t)
		{
			if (t.FailTaskIf(checkMeshBridge((ulong)src, v0, v1, bdr0, bdr1, out var m), nameof(checkMeshBridge), src)) return true;
			// The previous bridge popup is removed before m is inspected, so a later check, even a
			// passing one, clears the earlier message.
			D3DApp.RemovePopup(ref _bridgePopupId);
			switch (m)
			{
				case 1:
					_bridgePopupId = D3DApp.AddPopup(Resources.GetString(nameof(Resources.Message_BridgeFailure_OppositeSides)), 10000);
					return true;
				case 2:
					_bridgePopupId = D3DApp.AddPopup(Resources.GetString(nameof(Resources.Message_BridgeFailure_TooSharp)), 10000);
					return true;
				case 3:
					_bridgePopupId = D3DApp.AddPopup(Resources.GetString(nameof(Resources.Message_BridgeFailure_Interior)), 10000);
					return true;
				case 4:
					_bridgePopupId = D3DApp.AddPopup(Resources.GetString(nameof(Resources.Message_BridgeFailure_TwoBoundaries)), 10000);
					return true;
				default:
				    // Any other code, including 0, lets the bridge proceed.
				    return false;
			}
		}
		
		public  static async Task UploadMeshToCoreAsync(this RendererBase @this, bool preventFetching = true)
		{
			// A null current object is only logged, and no task is dispatched.
			if (@this.CurrentDentalObject.IsNull())
			{
				RunningLog.Instance.WriteLine("{0} *** Uploading '{1}' was not successful since the Null object does not exist in the Core", nameof(RendererBase), @this.CurrentDentalObject);
				return;
			}
			// The task names the renderer's current object and awaits completion. It returns no
			// status to the caller.
			await new DispatchedParallelTask(t => UploadMeshToCoreInner(@this, t, preventFetching), null, null,
				new[] { @this.CurrentDentalObject }).WaitUntilFinished();
		}
	}
}
