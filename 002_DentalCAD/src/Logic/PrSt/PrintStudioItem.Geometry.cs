/*
 * Adds geometry handling to a print studio item. It resets geometry state before deserialization
 * and copies its collections onto a clone. It reloads the mesh into the renderer and the core,
 * shrinking the preparation region when needed, and turns the preparation lines into a set of mesh
 * vertex indices. It also picks the nearest plunger for a connector, applies orientation modes,
 * toggles hatching on preparation vertices and maps those vertices onto another mesh.
 * PreparationAreaEx, filled by ComputePreparationAreaAsync, is read by the reload, highlight,
 * orientation-suggestion and mapping methods, so it has to be computed before they can use it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Newtonsoft.Json;
using Vortice.Mathematics;
using static Dental.Utils.Extensions;
using Dental.Utils.JSONUtils;

namespace Dental.CAD.Logic.PrSt
{
	public partial class PrintStudioItem : TileItem, IDirectSearchable, IPrintStudioChecked
	{
		public static AsyncEventHandler<PrintStudioItem> ModifyMaterialImplAsync = new AsyncEventHandler<PrintStudioItem>();

		[JsonIgnore]
		public static readonly AsyncEventHandler<IPrintStudioChecked> ClickAsync = new AsyncEventHandler<IPrintStudioChecked>();

		private AsyncPropertyA<CorelessMeshRenderer> GetConnectors() => _connectors;
		private AsyncProperty<CorelessMeshRenderer> GetConnector() => _connector;

		#region Helpers
		/// <summary>
		/// Denture base and monoblock indications give 1; every other indication gives 2.
		/// </summary>
		internal static float ItemDistTo2D(EIndication indication)
		{
			switch (indication)
			{
				case EIndication.DentureBase:
				case EIndication.DentureMonoblock:
					return 1f;
				default:
					return 2f;
			}
		}
		/// <summary>
		/// A null volume gives null; otherwise the volume is multiplied by
		/// PrintStudioCore.VolumeToMass.
		/// </summary>
		internal static float? ComputeMass(float? volumeWithoutConnector) => volumeWithoutConnector is float s ? s * PrintStudioCore.VolumeToMass : null;
		private void Readjust_Disp_Size() => this.DisplaySize.UpdateSelfAndDependent();
		/// <summary>
		/// When r is true the volume is formatted, otherwise the mass, each with two decimals (mass
		/// 1.234 becomes "1.23"); a null value yields the matching "not yet available" message
		/// instead.
		/// </summary>
		internal static string FormatMassOrVol(float? massWithConnector, float? volumeWithoutConnector, bool r)
		{
			return r ? volumeWithoutConnector is { } v ? Resources.GetString("Message_PS_VolumeText", v.ToString("0.00")) : Resources.GetString("Message_PS_NoVolumeYetAvailable")
				: massWithConnector is { } m ? Resources.GetString("Message_PS_MassText", m.ToString("0.00")) : Resources.GetString("Message_PS_NoMassYetAvailable");
		}
		#region Loc
		/// <summary>
		/// Null or empty input gives an empty string, and in Rectangular mode the material string
		/// is returned as given; otherwise Traverse is asked for a Material, and its DisplayNameMUL
		/// is used or the raw string if none is found.
		/// </summary>
		internal static string GetMaterialDisplayNameMULProtected(string material, int a)// return material name corresponding to current material language configuration
		{
			return string.IsNullOrEmpty(material) ? string.Empty : PrintStudioCore.Instance.Rectangular.Value ? material : MoldingWTDLPL.Instance.Traverse(material).Item1 is Material mat ? mat.DisplayNameMUL : material;
		}
		/// <summary>
		/// In Rectangular mode there is no manufacturer; otherwise the first attribute from
		/// Traverse whose ShortName is "Manufacturer", case-insensitively, supplies the value, or
		/// an empty string.
		/// </summary>
		internal static string GetMaterialManufacturerProtected(string material, int a)
		{
			return string.IsNullOrEmpty(material) ? string.Empty : PrintStudioCore.Instance.Rectangular.Value ? string.Empty : MoldingWTDLPL.Instance.Traverse(material).Item2.FirstOrDefault(o => string.Equals(o.ShortName, "Manufacturer", StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
		}
		#endregion
		/// <summary>
		/// With no collisions the renderer tooltip is cleared and an empty string returned;
		/// otherwise the heading names the platform when plungerNr is empty or the plunger
		/// otherwise, one line is added per collision kind, and the same text becomes the tooltip.
		/// </summary>
		private string FormatViolationResult(bool collisionsDetected, bool partialCollisionsDetected, string platformNr, string plungerNr, string itemNr)
		{
			if (!collisionsDetected && !partialCollisionsDetected)
			{
				if (MeshRenderer is { } r) r.TooltipText = string.Empty;
				return string.Empty;
			}
			string s = string.IsNullOrEmpty(plungerNr) ? Resources.GetString("PrintStudio_Violation_PlaItem", itemNr, platformNr) : Resources.GetString("PrintStudio_Violation_Item", itemNr, plungerNr);
			if (collisionsDetected) s += Environment.NewLine + Resources.GetString("PrintStudio_Violation_Collision");
			if (partialCollisionsDetected) s += Environment.NewLine + Resources.GetString("PrintStudio_Violation_PartialCollision");
			if (MeshRenderer is { } r2) r2.TooltipText = s;
			return s;
		}

		/// <summary>
		/// Null while PrintOnSurface is unset; 0.01 when printing on the surface, 4 otherwise.
		/// </summary>
		public float? RectangularLevel => PrintOnSurface.Value is null ? null : PrintOnSurface.Value.Value ? 0.01f : 4f;
		/// <summary>
		/// An unset PrintOnSurface counts as false here, giving 4.
		/// </summary>
		public float RectangularLevelNoNull => PrintOnSurface.Value is true ? 0.01f : 4f;
		#endregion
		#region Callbacks
		/// <summary>
		/// Runs the base copy first, then for a PrintStudioItem target brings its file list,
		/// overhang, air bubbles and collections into line with this item; it reports true for any
		/// target.
		/// </summary>
		protected override bool CopyFieldsTo(IPropertyChanged dst)
		{
			base.CopyFieldsTo(dst);
			if (dst is PrintStudioItem dest)
			{
				var l = ExtFilesSnapshot; // snapshot is better because we can run into synchronization issues
				dest.SetExtFiles(l);
				// Clearing before AddRange makes the destination an exact copy instead of
				// appending to what it already held.
				dest._overhang.Clear(); dest._overhang.AddRange(_overhang);
				dest._airBubbles.Clear(); dest._airBubbles.AddRange(_airBubbles);
				dest.ToothNumbers.SyncCollection(ToothNumbers);
				dest.PreparationLine.SyncCollection(PreparationLine);
				dest.PreparationLineEx.SyncCollection(PreparationLineEx);
				dest.Segmentation.SyncCollection(Segmentation);
				dest.PreparationArea.SyncCollection(PreparationArea);
				dest.OpenBoundaries.SyncCollection(OpenBoundaries);
			}
			return true;
		}
		/// <summary>
		/// Puts every geometry-related property back to its default after the base preparation, so
		/// values left from a previous state cannot survive into the newly read data.
		/// </summary>
		public override async Task BeforeDeserializingAsync(bool flag)
		{
			await base.BeforeDeserializingAsync(flag);

			PreparationLineA.Set(null);
			PreparationLineExA.Set(null);
			InsertionDirection.Set(Vector3.UnitZ);
			OverriddenInsertionDirection.Set(null);
			PreparationArea.Clear();
			PreparationAreaEx.Set(null);
			IndividualScale.Set(null);
			IndividualOffset.Set(null);
			IndividualDefaultScale.Set(0);
			IndividualDefaultOffset.Set(0);
			CustomOrientation.Set(false);
			ConnectorPoints.Set(null);
			ConnectorPointsXML.Set(null);
			AxisPoints.Set(null);
			ConstrainedMode.Set(false);
			InsertionDirectionFactor.Set(false);
			PrintOnSurface.Set(false);
			// The backing counter is zeroed under a lock on the property object and then the
			// property itself is set, keeping both at 0.
			lock (MultiTeethExactMassUsage)
			{
				_multiTeethExactMassUsage = 0;
			}
			MultiTeethExactMassUsage.Set(0);
			MainHandle.Set(null);
			OriginalScaling.Set(null);
			// Core handles are set back to Null one after another and the connector is destroyed
			// before the indication and orientation defaults are restored.
			await MeshHandle.SetAsync(eDentalObject.Null).ConfigureAwait(false);
			await CylinderHandle.SetAsync(eDentalObject.Null).ConfigureAwait(false);
			await CylindersHandles.SetAsync(null).ConfigureAwait(false);
			await TransformedHandle.SetAsync(eDentalObject.Null).ConfigureAwait(false);
			await DestroyConnectorAsync();
			Indication.Set(EIndication.Default);
			OpenBoundaries.Clear();
			OpenBoundariesEx.Set(null);
			Orientation.Set(EOrientation.Automatic);
			BalancingMass.Set(null);
			StartingIndex.Set(null);
		}

		/// <remarks>provides coordinates in core coordinate system</remarks>
		public async Task<bool> ReloadGeometryAsync(bool recreateIndices = true, bool preventFetching = false)
		{
			// Without a renderer the reload fails; when BalancingMass is set it reports success
			// without touching the geometry.
			var r = MeshRenderer;
			if (r is null)
				return false;
			if (BalancingMass.Value != null)
				return true;
			// The mesh is shifted by minus OriginalCenter and scaled by OriginalOrActualScaling,
			// the same transform ComputePreparationAreaAsync applies to the preparation lines, so
			// its vertex indices refer to this mesh.
			await r.ReloadGeometryAsync(FullSourcePath, -OriginalCenter.Value, OriginalOrActualScaling, recreateIndices);
			if (!r.CurrentDentalObject.IsNull())
			{
				await VisLib.Core.Tools.UploadMeshToCoreAsync(r, preventFetching);
			}

			var offset = IndividualOffset.Value;
			var scale = IndividualScale.Value;
			var vs = PreparationAreaEx.Value;
			// Shrinking happens only when an individual offset or scale is set and the preparation
			// area holds indices.
			if ((offset != null || scale != null) && vs.Any())
			{
				// A missing offset or scale counts as 0.
				var nOffset = offset ?? 0;    // shrink
				var nScale = scale ?? 0;    // shrink 
				r.SetMatrixConversion();
				var up = Vector3.UnitZ;
				// World up is taken into mesh space through the inverse visible world, so the
				// shrink direction is the build-plate up in the mesh's own frame.
				var m = r.VisibleWorld.InvertM();
				up = Vector3.TransformNormal(up, m).PatchedNormalize();
				var h = r.CurrentDentalObject;
				// The scale percentage becomes a factor (5 gives 0.95); the core call runs as a
				// dispatched task that writes to h.
				var t = new DispatchedParallelTask(a => a.FailTaskIf(API.shrinkMeshSegmentForPrinting((ulong)h, vs, up.ToArray(), 1 - (float)nScale / 100, nOffset), "shrinkMeshSegmentForPrinting", h), inputsRW: new[] { h });
				var res = await t.WaitUntilFinishedAndReportStatusEx();
				if (!res)
					return false;
			}

			return true;
		}
		/// <summary>
		/// PreparationAreaEx is cleared first, so a null mesh handle or an empty result leaves it
		/// null.
		/// </summary>
		public async Task ComputePreparationAreaAsync()
		{
			PreparationAreaEx.Set(null);
			var h = MeshHandle.Value;
			if (h.IsNull())
				return;
			var (id, l) = await ComputePreparationAreaAsync(h, Matrix4x4.Identity);
			if (l.Any())
			{
				PreparationAreaEx.Set(l.ToArray());
			}
		}
		/// <summary>
		/// Returns the insertion direction in the CI_M frame together with the mesh vertex indices
		/// enclosed by the preparation lines.
		/// </summary>
		public async Task<(Vector3 id, HashSet<int> result)> ComputePreparationAreaAsync(eDentalObject h, Matrix4x4 extraM, bool forceCopy = false, MeshCopy mc = null)
		{
			const float maxPrepDist2Mesh = 0.1f;
			var mP = Matrix4x4.CreateTranslation(-(OriginalCenter).Value) * Matrix4x4.CreateScale(OriginalOrActualScaling);
			var mV = CI_M.Value is JSONMatrix jm ? jm.Cvt() : Matrix4x4.Identity;
			// By default the insertion direction is negated; the listed indications keep it as
			// stored, and denture teeth skip the preparation lines altogether.
			int sign = -1;
			bool usePreparation = true;
			switch (Indication.Value)
			{
				case var i and (EIndication.DentureBase or EIndication.DentureMonoblock or EIndication.CustomTray or EIndication.GothicArch or EIndication.Die or EIndication.Gingiva):
					sign = 1;
					break;
				case EIndication.DentureTeeth:
					usePreparation = false;
					break;
			}

			// With default sign, an insertion direction of +Z becomes -Z before rotation by mV.
			var id = Vector3.TransformNormal(InsertionDirection.Value * sign, mV);// rotates but does not translate
			int[] remapping = null;
			var useH = h;
			// Only with forceCopy and a MeshCopy is segmentation done on a temporary mesh moved by
			// the inverse of extraM: either the single component whose transformed center lies
			// nearest the origin, with an index map back to h, or a full copy when there are no
			// components.
			if (forceCopy && mc != null)
			{
				var m = extraM.InvertM();
				int[] component = null;
				var dist = float.MaxValue;
				for (int i = 0; i < mc.Components.Count; i++)
				{
					var center = Vector3.Transform(mc.Centers[i], m);
					var d = center.LengthSquared();
					// A strictly smaller squared distance is required, so on ties the earlier
					// component wins.
					if (d >= dist)
						continue;
					component = mc.Components[i];
					dist = d;
				}
				if (component != null)
				{
					useH = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.NonVisibleMesh, true);
					remapping = await VisLib.Core.Tools.CopySegmentAndMap(h, useH, component).WaitUntilFinishedAndGetResultEx();
					await VisLib.Core.Tools.Transform(m, useH, true).WaitUntilFinished();
				}
				else
				{
					useH = await VisLib.Core.Tools.CreateCopyAsync(eDentalObject.NonVisibleMesh, h, true);
					await VisLib.Core.Tools.Transform(m, useH, true).WaitUntilFinished();
				}
			}

			var result = new HashSet<int>();
			var line1 = PreparationLineA.Value.ToList();
			// Runs only when the line has points and the indication uses preparations; both
			// operands are always evaluated.
			if (line1.Any() & usePreparation)
			{
				// Each loop of the line, pushed 0.1 along the insertion direction and brought into
				// mesh coordinates, bounds one region of the preparation area.
				foreach (var loop in line1.Select(o => Vector3.Transform(o + id * maxPrepDist2Mesh, mP)).SplitIntoLoops())
					result.UnionWith(await PrintStudioTasks.SegmentMeshRegionAsync(useH, loop, id) ?? []);
			}

			// The extended line contributes its XYZ part of each point and is handled like the
			// first line.
			var line2 = PreparationLineExA.Value.ToList();
			if (line2.Any() & usePreparation)
			{
				foreach (var loop in line2.Select(o => Vector3.Transform(o.XYZ() + id * maxPrepDist2Mesh, mP)).SplitIntoLoops())
					result.UnionWith(await PrintStudioTasks.SegmentMeshRegionAsync(useH, loop, id) ?? []);
			}
			// A temporary mesh made above is destroyed once segmentation is done.
			if (h != useH)
			{
				await VisLib.Core.Tools.Destroy(useH).WaitUntilFinished();
			}
			// Indices found on a component copy are translated back to indices of the source mesh
			// through the map.
			if (remapping != null)
			{
				var temp = result.ToArray();
				result.Clear();
				foreach (var v in temp)
				{
					result.Add(remapping[v]);
				}
			}

			return (id, result);
		}
		/// <summary>
		/// A single-tooth item just returns its owner plunger. For multi-teeth, connector c's
		/// position comes from PlungersPoints, or else from ConnectorPoints moved into the visible
		/// world; the plunger nearest in XY wins, and null comes back when the platform has no
		/// plungers.
		/// </summary>
		public PrintStudioPlunger GetConnector2Plunger(int c)
		{
			if (!MultiTeeth.Value)
				return OwnerPlu.Value;
			var modPos1 = PlungersPoints.Value?.ElementAtOrNullN(c);
			if (modPos1 is null)
			{
				var modPos2 = ConnectorPoints.Value?.ElementAtOrNullS(c);
				if (modPos2 != null)
				{
					// do NOT use World coordinates (these are in relative coordinates in SideBar for selected item), use MeshRendererWorld+MeshRendererPostWorld
					var p2 = MeshRendererWorld.Value.Cvt() * MeshRendererPostWorld.Value.Cvt();// only visible world
					modPos1 = Vector3.Transform(modPos2.Value, p2);
				}
			}
			var ps = OwnerPla.Value?.Plungers;
			if (ps is null)
				return null;
			// A connector with no position is measured from the origin.
			var pc1l = modPos1 ?? Vector3.Zero;
			var pr = ps.FirstOrDefault();
			var pc2l = pr?.CoreCSOrigin ?? Vector3.Zero;
			foreach (var p in ps)
			{
				var pc3 = p?.CoreCSOrigin ?? Vector3.Zero;
				// Keeps the current plunger unless the new one is strictly nearer in XY: with the
				// connector at (3,0), a plunger at (0,0) scores 9 and one at (4,0) scores 1, so
				// the second wins.
				if ((pc1l - pc2l).XY().LengthSquared() <= (pc1l - pc3).XY().LengthSquared())
					continue;
				pr = p;
				pc2l = pc3;
			}
			return pr;
		}
		public Task<Matrix4x4?> SuggestItemOrientationAsync() => PrintStudioTasks.SuggestItemOrientationAsync(MeshHandle.Value, Indication.Value.ToString(), PreparationAreaEx.Value, GetInsertionDirection());
		/// <summary>
		/// Each mode keeps the current translation and replaces only the rotation: identity for
		/// FromFile, M then CI_M then identity for FromMetadata, and the suggestion or identity for
		/// Automatic; renderer World and MeshRendererWorld are both updated.
		/// </summary>
		public async Task UpdateForOrientationChangeAsync()
		{
			var sourceM = MeshRendererWorld.Value.Cvt();
			switch (Orientation.Value)
			{
				case EOrientation.FromFile:
					var targetM = Matrix4x4.Identity;
					targetM.Translation = sourceM.Translation;
					if (MeshRenderer is { } r) r.World = targetM;
					MeshRendererWorld.Set(targetM.Cvt());
					break;
				case EOrientation.FromMetadata:
					var m = M.Value is { } t1 ? t1.Cvt() : CI_M.Value is { } t2 ? t2.Cvt() : Matrix4x4.Identity;
					m.Translation = sourceM.Translation;
					if (MeshRenderer is { } r2) r2.World = m;
					MeshRendererWorld.Set(m.Cvt());
					break;
				case EOrientation.Automatic:
					var m2 = await SuggestItemOrientationAsync() ?? Matrix4x4.Identity;
					m2.Translation = sourceM.Translation;
					if (MeshRenderer is { } r3) r3.World = m2;
					MeshRendererWorld.Set(m2.Cvt());
					break;
			}
		}
		/// <summary>
		/// First clears hatching on every vertex, then sets it on the preparation indices that fall
		/// inside the vertex count; each vertex is read, changed and written back, and the buffer
		/// is updated once at the end.
		/// </summary>
		public void HighlightPreparationAreas()
		{
			var r = MeshRenderer;
			if (r is null)
				return;
			var color = StyleManager.Instance.GetColor("Builder:PrintItem:PreparationArea");
			var n = r.NumVertices;
			for (int i = 0; i < n; i++)
			{
				var vertex = r.ExtVertices[i];
				vertex.Hatching = false;
				r.ExtVertices[i] = vertex;
			}

			foreach (var v in PreparationAreaEx.Value)
			{
				if (v < 0)
					continue;
				if (v >= n)
					continue;
				var vertex = r.ExtVertices[v];
				vertex.Hatching = true;
				r.ExtVertices[v] = vertex;
			}
			r.UpdateVertexBufferShallow();
		}

		/// <summary>
		/// Clears hatching on every vertex and pushes one buffer update.
		/// </summary>
		public void HidePreparationAreas()
		{
			var r = MeshRenderer;
			if (r is null)
				return;
			var n = r.NumVertices;
			for (int i = 0; i < n; i++)
			{
				var vertex = r.ExtVertices[i];
				vertex.Hatching = false;
				r.ExtVertices[i] = vertex;
			}

			r.UpdateVertexBufferShallow();
		}
		/// <summary>
		/// With a StartingIndex in Rectangular mode and a platform index map, in-range indices are
		/// offset and looked up directly (index 5 with StartingIndex 100 reads map[105]). Otherwise
		/// positions are matched against h by the core with tolerance 0.8.
		/// </summary>
		public async Task<HashSet<int>> MapPreparationAreaAsync(float scale, eDentalObject h)
		{
			var itemResult = new HashSet<int>();
			var r = MeshRenderer;
			if (r is null)
				return itemResult;
			var region = PreparationAreaEx.Value.ToList();
			var vs = r.ExtVertices;
			if (StartingIndex.Value is {} idx && PrintStudioCore.Instance.Rectangular.Value)
			{
				var nvs = vs.Length;
				var pla = OwnerPla.Value;
				var verticesCS = region.Where(v => v >= 0 && v < nvs).Select(v => v + idx).ToArray();
				if (pla?.IndicesMeshMap is { } map)
				{
					foreach (var index in verticesCS)
					{
						if (index < 0)
							continue;
						if (index >= map.Length)
							continue;
						itemResult.Add(map[index]);
					}
					return itemResult;
				}
			}
			// The scale applies to X and Y only; Z keeps factor 1.
			var m = MeshRendererWorld.Value.Cvt() * MeshRendererPostWorld.Value.Cvt() * Matrix4x4.CreateScale(scale, scale, 1);
			var cvt = new List<float>();
			foreach (var i in region)
			{
				if (i < 0 || i >= vs.Length)
					continue;
				var pt = Vector3.Transform(vs[i].Position, m);
				cvt.Add(pt.X);
				cvt.Add(pt.Y);
				cvt.Add(pt.Z);
			}
			var t = new DispatchedParallelTask(d =>
			{
				if (d.FailTaskIf(API.toVertexIndices((ulong)h, cvt.ToArray(), 0.8f, out var map), "toVertexIndices", h)) return;
				if (map != null)
					itemResult.UnionWith(map);
				// The -1 value is dropped from the result set.
				itemResult.Remove(-1);
			}, new[] { h });
			await t.WaitUntilFinishedAndReportStatusEx();
			return itemResult;
		}
		#endregion
	}
}
