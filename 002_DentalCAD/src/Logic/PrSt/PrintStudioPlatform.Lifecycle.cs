/*
 * Manages a print platform's lifecycle: it picks render styles for the platform's renderers,
 * resets state before loading, and migrates legacy fields after loading. It also creates, syncs or
 * drops the core mesh handle. BeforeDeserializingAsync empties support collections, plunger and
 * item state, and mesh handles and maps, so a load starts from nothing. AfterUpdateAsync then
 * moves legacy data into UsedPoints, UsedCurves and the Ex properties, and runs the post-load step
 * of each plunger and item. It also computes an item height range and the flat recess geometry of
 * a muffle base.
 */
using Core3D_WinRT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.Logic.PrSt {
	public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked {

		/// <summary>
		/// Returns null for any renderer that none of the branches match. A matched renderer gets a
		/// style only when its CurrentToolObject fits that branch. A plunger ring is visible when
		/// PlungerIdx is -1 or equals its index plus one, so the ring at index 0 shows for
		/// PlungerIdx 1. Recesses show only on rectangular platforms, other components only on
		/// non-rectangular ones, and the custom muffle volume is never visible.
		/// </summary>
		public Style GetStyle (bool visible, RendererBase r) {
			bool componentsVisible = ComponentsVisible ();
			bool mufflesVisible = Parent.MufflesVisible.Value;
			return
			r == SupportStructuresOverhangGlyphs.Value ? (r.CurrentToolObject == eToolObject.SupportStructuresOverhangGlyphs ? new Style (visible && componentsVisible) : null) :
			r == TextLabels.Value ? (r.CurrentToolObject == eToolObject.TextLabels ? PrintStudioCore.GetBaseStyle (visible && componentsVisible) : null) :
			PlungerRings.Value.IndexOf (check => r == check) is int j && j != -1 ? (r.CurrentToolObject == eToolObject.PlungerRings ? PrintStudioCore.GetBaseStyle (visible && (Parent.PlungerIdx.Value == -1 || j + 1 == Parent.PlungerIdx.Value)) : null) :
			SelectedPlatformComponents.FirstOrDefault (check => check==r) is CorelessMeshRenderer r2 ? 
				r2.CurrentToolObject == eToolObject.PrintStudioPla_Recesses ? new Style (visible && componentsVisible && Rectangular.Value) :
				r2.CurrentToolObject == eToolObject.PrintStudioPla_CustomMufflePartVolume ? new Style (false) { OpacityFactor = .25f } :
				r2.CurrentToolObject == eToolObject.PrintStudioPla_CustomMufflePart ? new Style (visible && componentsVisible && mufflesVisible) { OpacityFactor = .25f } :
				PrintStudioCore.GetBaseStyle (visible && componentsVisible && !Rectangular.Value)
			: null;
		}

		/// <summary>
		/// ElementAtOrDefault gives null when SelectedPlungerIndex is negative or past the end of
		/// Plungers.
		/// </summary>
		public PrintStudioPlunger SelectedPlunger => Plungers.ElementAtOrDefault (SelectedPlungerIndex.Value);

		protected override async Task AfterUpdateAsync () {
			await base.AfterUpdateAsync ();

			BitmapBase64.Set (null, callCallback: false);
			BitmapBase64_100.Set (null, callCallback: false);
			BitmapBase64_200.Set (null, callCallback: false);

			// The legacy cone backup is read, then nulled, before migrating. A second update then
			// finds nothing to move. Only a non-empty value passes through
			// MaterialConesRenderer.Fix into the Ex property.
			string s = SupportStructuresConesBackup.Value;
			SupportStructuresConesBackup.Set (null, callCallback: false);
			if (!string.IsNullOrEmpty (s)) {
				SupportStructuresConesBackupEx.Set (MaterialConesRenderer.Fix (s), callCallback: false);
			}

			int[] avoidVertices = AvoidVertices.Value;
			AvoidVertices.Set (null, callCallback: false);
			if (avoidVertices != null) {
				AvoidVerticesEx.Set (avoidVertices, callCallback: false);
			}

			#pragma warning disable CS0618
			// The obsolete map arrays are cleared as they are read. Only non-null values overwrite
			// the Ex properties, so data already stored in the Ex form is kept.
			int[] meshHandleMap = MeshHandleMap; MeshHandleMap = null;
			if (meshHandleMap != null) {
				MeshHandleMapEx.Set (meshHandleMap, callCallback: false);
			}

			int[] meshIndicesMap = MeshIndicesMap; MeshIndicesMap = null;
			if (meshIndicesMap != null) {
				MeshIndicesMapEx.Set (meshIndicesMap, callCallback: false);
			}
			#pragma warning restore CS0618

			// Legacy overhangs become SupportPoints with the flag false and stabilities with the
			// flag true, both using the "Medium" preset. The source lists are cleared so that a
			// repeated update adds no duplicates.
			string defaultPointPreset = "Medium";
			foreach (var p in UsedOverhangs) {
				UsedPoints.Add (new SupportPoint (p, false, defaultPointPreset));
			}
			UsedOverhangs.Clear ();
			foreach (var p in UsedStabilities) {
				UsedPoints.Add (new SupportPoint (p, true, defaultPointPreset));
			}
			UsedStabilities.Clear ();

			// Closed polylines become curves with the flag true and open ones with false, keeping
			// their sampling rate and points.
			string defaultCurvePreset = "Polyline";
			foreach (var c in UsedPolylines) {
				UsedCurves.Add (new SupportCurve (c.SamplingRate, c.Points, true, defaultCurvePreset));
			}
			UsedPolylines.Clear ();
			foreach (var c in UsedOpenPolylines) {
				UsedCurves.Add (new SupportCurve (c.SamplingRate, c.Points, false, defaultCurvePreset));
			}
			UsedOpenPolylines.Clear ();


			foreach (var plu in Plungers) {
				await plu.UpdateAfterDeserializationAsync();
			}

			foreach (var pi in Items) {
				// The owner is set before each item's own post-load update runs.
				pi.OwnerPla.Set (this, callCallback: false);

				await pi.UpdateAfterDeserializationAsync ();
			}

			// When a pre-support mesh exists, any OldMesh components are dropped from the
			// selection. SetPlatformComponentsAsync disposes them.
			if (MeshBeforeSupports != null) {
				await SetPlatformComponentsAsync (SelectedPlatformComponents.Where(r => r.CurrentToolObject != eToolObject.PrintStudioPla_OldMesh).ToList());
			}

			SetTessellation ();
		}

		/// <summary>
		/// Child plungers and items are reset and renewable resources released before the base
		/// reset runs. The mesh handle, maps and cached lookup are cleared only after that.
		/// </summary>
		public override async Task BeforeDeserializingAsync (bool flag) {
			UsedPoints.Clear ();
			UsedCurves.Clear ();
			UsedOverhangs.Clear ();
			DisplayedOverhangs.Clear ();
			UsedStabilities.Clear ();
			UsedPolylines.Clear ();
			UsedOpenPolylines.Clear ();
			UsedSupportPlatforms.Clear ();
			UsedCarvings.Clear ();
			AllowOneExtraIngot.Set (false, callCallback: false);
			ChannelsMassUsage.Set(0f, callCallback: false);

			foreach (var plu in Plungers) {
				await plu.BeforeDeserializingAsync (flag);
			}

			foreach (var pi in Items) {
				await pi.BeforeDeserializingAsync (flag);
			}

			await ReleaseRenewableResourcesAsync ();

			await base.BeforeDeserializingAsync (flag);

			Shift.Set (null, false, false);

			Configuration.Set (null, callCallback: false);
			ActualConfiguration.Set (null, callCallback: false);

			// Setting the handle to Null means CreateMeshAsync can rebuild it from
			// MeshBeforeSupports later.
			await MeshHandle.SetAsync (eDentalObject.Null, false, false);

			#pragma warning disable CS0618
			MeshHandleMap = null;
			#pragma warning restore CS0618
			MeshHandleMapEx.Set (null, callCallback: false);

			#pragma warning disable CS0618
			MeshIndicesMap = null;
			#pragma warning restore CS0618
			MeshIndicesMapEx.Set (null, callCallback: false);

			_indicesMeshMap = null;


			AvoidVertices.Set (null, callCallback: false);
			AvoidVerticesEx.Set (null, callCallback: false);

			_computedSupportPlatforms.Set (false, callCallback: false);
			_computedCarvings.Set (false, callCallback: false);

			PlatformToOutline.Clear ();
		}

		/// <summary>
		/// Null counts as an empty list, which disposes every current component. With current {A,B}
		/// and new {B,C}, A is disposed and removed, C is appended, and B stays untouched.
		/// </summary>
		public async Task SetPlatformComponentsAsync (List<CorelessMeshRenderer> renderers) {
			if (renderers == null) renderers = new List<CorelessMeshRenderer> ();

			var toRemove = SelectedPlatformComponents.Except (renderers).ToList ();
			var toAdd = renderers.Except (SelectedPlatformComponents).ToList ();

			foreach (var r in toRemove) {
				// Undisposable is cleared first so DisposeAsync acts on the renderer.
				r.Undisposable = false;
				await r.DisposeAsync ();
				SelectedPlatformComponents.Remove (r);
			}

			SelectedPlatformComponents.AddRange (toAdd);
		}

		/// <summary>
		/// Works only in Trix4All mode. It collects the base's upward-facing triangles lying below
		/// its top, as 2D triangles and edges, and flags their vertices for hatching.
		/// </summary>
		public void SetT4AMuffleBase (CorelessMeshRenderer baseR) {
			if (baseR == null || !PrintStudioCore.Trix4AllMode ()) return;

			_T4AMuffleBaseRenderer = baseR;
			_T4AMuffleBaseRecessionsTriangles = new List<Vector2[]> ();
			_T4AMuffleBaseRecessionsEdges = new List<Vector2[]> ();

			// epsZ leaves out triangles within 0.1 of the top height. epsC is cos(1°), about
			// 0.99985, so a normal must lie within one degree of +Z.
			double epsZ = .1;
			double epsC = Math.Cos (Math.PI / 180);

			// Compute max z:
			Vertex[] vertices = baseR.ExtVertices;
			int[] indices = baseR.ExtIndices;
			double maxZ = double.MinValue;
			foreach (var v in vertices) maxZ = Math.Max (v.Position.Z, maxZ);
			maxZ -= epsZ;

			// Find and mark interesting triangles:
			for (int i = 0; i < indices.Length; i += 3) {
				var p0 = vertices[indices[i]].Position;
				var p1 = vertices[indices[i + 1]].Position;
				var p2 = vertices[indices[i + 2]].Position;

				// A triangle with any vertex above maxZ, such as one on the top face, is skipped.
				if (p0.Z > maxZ || p1.Z > maxZ || p2.Z > maxZ) continue;

				var d1 = p1 - p0;
				var d2 = p2 - p0;
				// The normal follows the winding order, so a triangle wound the other way faces -Z
				// and fails the test.
				var n = Vector3.Normalize (Vector3.Cross (d1, d2));
				if (Vector3.Dot (n, Vector3.UnitZ) > epsC) {
					var tri = new Vector2[] {
						p0.XY(), p1.XY(), p2.XY()
					};
					_T4AMuffleBaseRecessionsTriangles.Add (tri);
					for (uint j = 0; j < 3; j++)
						_T4AMuffleBaseRecessionsEdges.Add (new Vector2[] { tri[j], tri[(j + 1) % 3] });
					vertices[indices[i]].Hatching = true;
					vertices[indices[i + 1]].Hatching = true;
					vertices[indices[i + 2]].Hatching = true;
				}

				_T4AMuffleBaseRecessionsEdges = _T4AMuffleBaseRecessionsEdges.Distinct ().ToList ();
			}

			// Pushes the changed Hatching flags to the vertex buffer.
			baseR.UpdateVertexBufferShallow ();
		}

		/// <summary>
		/// Returns a (lower, upper) range for the item height above the plunger connection. With no
		/// items it returns (MaxValue, MinValue), an empty range.
		/// </summary>
		public async Task<Tuple<float, float>> ComputeItemMaxHeightRangeAsync () {
			// Each item is measured on its own thread-pool task, all in world space through
			// MeshRendererWorld.
			var tasks = EnumItems (false).Select (i => Task.Run (() => {
				var m = i.MeshRendererWorld.Value.Cvt ();
				// Multi-teeth items measure from their lowest connector point.
				float plungerHeight = i.MultiTeeth.Value switch {
					true => i.ConnectorPoints.Value.Min (p => Vector3.Transform (p, m).Z),
					false => Vector3.Transform (i.ConnectorPoint.ValueOrDefault, m).Z
				};

				var vertices = i.MeshRenderer.ExtVertices;
				float itemMaxHeight = vertices.Max (v => Vector3.Transform (v.Position, m).Z);
				float itemMaxHeightOverPlunger = itemMaxHeight - plungerHeight;

				// The bounds add connector heights computed with the arguments 1 and 8.
				float lbItemMaxHeight = itemMaxHeightOverPlunger + i.ComputeConnectorHeight (m, 1f);
				float ubItemMaxHeight = itemMaxHeightOverPlunger + i.ComputeConnectorHeight (m, 8f);

				return new Tuple<float, float> (lbItemMaxHeight, ubItemMaxHeight);
			})).ToArray ();

			var results = await Task.WhenAll (tasks);
			if (!results.Any ()) return new Tuple<float, float> (float.MaxValue, float.MinValue);

			// The cap is the platform height minus the first plunger's height, or minus 0 when
			// there are no plungers. Example: with a platform of 20 and a plunger of 5, the cap is
			// 15. Item upper bounds 18 and 12 give 12, and lower bounds 6 and 9 give 9, cut to at
			// most 12.
			var pluH = Plungers.Select (plu => plu.Height.Value).FirstOrDefault ();
			var plaH = Height.Value;
			var limitH = plaH - pluH;

			float ubItmH = Math.Min (results.Select (x => x.Item2).Union (new float [] { limitH }).Min (), limitH);
			float lbItmH = Math.Min (results.Select (x => x.Item1).Max(), ubItmH);
			return new Tuple<float, float> (lbItmH, ubItmH);
		}

		/// <summary>
		/// Runs only on a platform with no direct Items. It removes plungers that have no items,
		/// returns false if none were removed, and updates connectors only after a removal.
		/// </summary>
		public async Task<bool> RemoveEmptyPlungersAsync () {
			if (Items.Any ()) return false;
			if (!(await Plungers.UIRemoveAllAsync ((p, i, _) => !p.Items.Any (), true)).Any ()) return false;

			await UpdateConnectorsAsync ();

			return true;
		}


		/// <summary>
		/// Copies the core mesh back into the three mesh renderers. It clears their attached
		/// attributes and regions, along with the handle and index maps. Preparation areas are
		/// recomputed before every support collection is emptied.
		/// </summary>
		public async Task SyncMeshBackAsync () {
			#region Overwrite back:
			eDentalObject h = MeshHandle.Value;
			MeshData md = await VisLib.Core.Tools.GetMesh(h).WaitUntilFinishedAndGetResultEx ();
			UnitedMeshBackup.Value?.DownloadMeshFromCore (md);
			SummatedMeshBackup.Value?.DownloadMeshFromCore (md);
			UnitedMesh.Value?.DownloadMeshFromCore (md);

			UnitedMeshBackup.Value?.SetAttachedAttributes (null);
			UnitedMeshBackup.Value?.SetAttachedRegions (null);

			SummatedMeshBackup.Value?.SetAttachedAttributes (null);
			SummatedMeshBackup.Value?.SetAttachedRegions (null);
			
			UnitedMesh.Value?.SetAttachedAttributes (null);
			UnitedMesh.Value?.SetAttachedRegions (null);

			MeshHandleMapEx.Set (null, callCallback: false);
			MeshIndicesMapEx.Set (null, callCallback: false);
			_indicesMeshMap = null;

			await ComputePreparationAreasAsync ();
			#endregion

			#region Delete all support data:
			UsedPoints.Clear ();
			UsedCurves.Clear();
			UsedOverhangs.Clear ();
			DisplayedOverhangs.Clear ();
			UsedStabilities.Clear ();
			UsedPolylines.Clear ();
			UsedOpenPolylines.Clear ();
			UsedSupportPlatforms.Clear ();
			UsedCarvings.Clear ();
			#endregion
		}
		/// <summary>
		/// Releases the core object and every map tied to its indices, including the avoid-vertices
		/// data.
		/// </summary>
		private async Task DeleteMeshAsync () {
			await MeshHandle.SetAsync (eDentalObject.Null, callCallback: false);
			MeshHandleMapEx.Set (null, callCallback: false);
			MeshIndicesMapEx.Set (null, callCallback: false);
			_indicesMeshMap = null;

			AvoidVerticesEx.Set (null, callCallback: false);
		}
		/// <summary>
		/// Returns true at once if a handle already exists. Otherwise it builds a new core object
		/// from MeshBeforeSupports, logging and returning false if there is none.
		/// </summary>
		private async Task<bool> CreateMeshAsync () {
			if (!MeshHandle.Value.IsNull ()) return true;

			CorelessMeshRenderer src = MeshBeforeSupports;
			if (src == null) {
				RunningLog.Instance.LogStacktrace("Couldn't restore the mesh data");
				return false;
			}

			var newH = await VisLib.Core.Tools.CreateObjectAsync (eDentalObject.ePrintStudioPla) ;
			if (newH.IsNull ()) return false;

			// The result's Item1 becomes the handle map and Item2 the indices map. A null result
			// leaves MeshHandle unset and returns false.
			var res = await VisLib.Core.Tools.SetMesh (newH, src).WaitUntilFinishedAndGetResultEx();
			if (res != null) {
				await MeshHandle.SetAsync (newH, false);
				MeshHandleMapEx.Set (res.Item1, callCallback: false);
				MeshIndicesMapEx.Set (res.Item2, callCallback: false);
				_indicesMeshMap = null;

				await ComputePreparationAreasAsync ();

				return true;
			}

			return false;
		}
	}
}
