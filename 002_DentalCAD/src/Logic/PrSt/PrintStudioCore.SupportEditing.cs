/*
 * Runs the support-editing side of the print studio: automatic assignment of print items,
 * preparation-line editing, and the session in which supports are placed on the combined platform
 * meshes. Mesh data from several sources is appended into shared vertex and index lists, with each
 * batch's indices offset by the vertices already present. ActivateSupportStructuresAsync builds
 * one editable renderer from all platforms, restores their supports, and wires an undo provider
 * and change events. The AfterContentsChanged and SyncLegendAsync handlers then keep the preset
 * legends in step with the info names reported by `_preview`. The support point and curve methods
 * act on `_preview` and do nothing when it is null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Xml.Serialization;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLib.UndoRedoProvider;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;




using Microsoft.Win32;

using Newtonsoft.Json;

using Nito.AsyncEx;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using SkiaSharp;


using static Dental.Utils.eToolObject;
using static Dental.VisLibPP.Core.eDentalObject;



namespace Dental.CAD.Logic.PrSt
{
	/// <summary>
	/// Hilfsklasse, auf die ein 
	/// Projekt sicher zugreifen kann.
	/// </summary>
	public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked, IHistoryProvider
	{
		/// <summary>
		/// Uses the current selection if it has any items, otherwise all assignable items. Items
		/// are ordered by press program group, then material, then tooth colour, then heaviest
		/// first, with a missing mass counted as 0.
		/// </summary>
		public async Task TryAutomaticAssignmentAsync()
		{
			using (new BusyMessage.RegionByResource("Message_PS_ProcessAutoAssigning", false))
			{
				List<PrintStudioItem> items = await AssignableItems.Result.ToListAsync();
				if (SelectedItems.Result.UI.Any())
				{
					items = SelectedItems.Result.UI.ToList();
				}
				var success = false;
				var sorted = items.OrderBy(pi => pi.PressProgramsGroup.Value)
								  .ThenBy(pi => pi.Material.Value)
								  .ThenBy(pi => pi.ToothColor.Value)
								  .ThenByDescending(pi => pi.MassWithoutConnector.Value ?? 0f)
								  .ToList();
				foreach (PrintStudioItem pi in sorted)
				{
					// `|=` does not short-circuit, so every item is tried; one success is enough
					// to run the follow-up steps.
					success |= await pi.TryAutomaticAssignmentAsync(true);
				}
				if (success)
				{
					// Balancing runs only in expert mode; the after-setup step and the change
					// notification run on any success.
					if (SettingsStoreCAD.ExpertModeProperty.Value)
					{
						await BalanceAsync();
					}
					await AfterSetupManipulationAsync();
					await OnItemsChangedAsync(true);
				}
			}
		}


		/// <summary>
		/// Appends the mesh to the shared lists, shifting its indices by the vertex count already
		/// present. For example, with 100 vertices already in `vs`, index 0 is stored as 100, so
		/// several meshes can be concatenated.
		/// </summary>
		public static void UnpackMeshData(Core3D_WinRT.MeshData data, List<Vertex> vs, List<int> es)
		{
			var baseEs = vs.Count;
			(var vertices, var indices) = data.ConvertFromCore();
			vs.AddRange(vertices);
			es.AddRange(indices.Select(i => i + baseEs));
		}
		/// <summary>
		/// Same concatenation, but positions go through the renderer's VisibleWorld matrix and
		/// normals through the matching normal matrix, so the appended data is in world
		/// coordinates. SetMatrixConversion is called before VisibleWorld is read.
		/// </summary>
		public static void UnpackMeshData(RendererBase r, List<Vertex> vs, List<int> es)
		{
			var baseEs = vs.Count;
			r.SetMatrixConversion(0, false);
			var mV = r.VisibleWorld;
			var mN = Vertex.GetNormalTransformation(mV);
			vs.AddRange(r.ExtVertices.Select(v => v.Transform(ref mV, ref mN)));
			es.AddRange(r.ExtIndices.Select(i => i + baseEs));
		}


		/// <summary>
		/// Builds a renderer on the main D3D target from array copies of the lists. Attributes and
		/// regions are attached before FillBuffers, and only the filled renderer is stored into
		/// `dst`.
		/// </summary>
		public static async Task CreateAndSetRendererAsync(AsyncProperty<CorelessMeshRenderer> dst, List<Vertex> vs, List<int> es, List<CorelessMeshRenderer.VertexAttribute> xs = null, List<CorelessMeshRenderer.VertexAttribute> rs = null)
		{
			var target = App.Current.D3DMain;
			var r = new CorelessMeshRenderer(target) { ExtVertices = vs.ToArray(), ExtIndices = es.ToArray() };
			r.SetAttachedAttributes(xs);
			r.SetAttachedRegions(rs);
			r.FillBuffers();
			await dst.SetAsync(r);
		}


		/// <summary>
		/// Does nothing for a null mesh or an empty name. It writes through the mesh's own target,
		/// then creates a marker file named from the file name plus PRINTED_EXTENSION. Any
		/// exception is logged, not rethrown, and a failed write skips the marker.
		/// </summary>
		public static async Task ExportCoreAsync(LTSFolder dstFolder, CorelessMeshRenderer m, string fName)
		{
			if (m is null) return;
			if (string.IsNullOrEmpty(fName)) return;
			try
			{
				var target = m.Target;
				await target.GeometryManager.Write(Legacy.CombinePaths(dstFolder.Path, fName), m);
				// Datei als "bereits gedruckt" markieren
				await DataStorage.ZeroFileAsync(dstFolder, fName.GetFileName() + Dental.Utils.Core.Constants.PRINTED_EXTENSION);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
		}
		/// <summary>
		/// Same export for a plain Geometry, written through this core's `_target` instead of a
		/// renderer's target.
		/// </summary>
		public async Task ExportCoreAsync(LTSFolder dstFolder, Geometry g, string fName)
		{
			if (g is null) return;
			if (string.IsNullOrEmpty(fName)) return;
			try
			{
				await _target.GeometryManager.Write(Legacy.CombinePaths(dstFolder.Path, fName), g);
				// Datei als "bereits gedruckt" markieren
				await DataStorage.ZeroFileAsync(dstFolder, fName.GetFileName() + Dental.Utils.Core.Constants.PRINTED_EXTENSION);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
			}
		}


		/// <summary>
		/// Flips the insertion-direction flag and recomputes segmentation. The connector point is
		/// re-detected only after that recomputation, and the preview is rebuilt last.
		/// </summary>
		public async Task ReorientItemsInsertionDirectionAsync(PrintStudioItem pi)
		{
			if (pi is null) return;
			pi.InsertionDirectionFactor.Set(!pi.InsertionDirectionFactor.Value);
			await pi.ComputeSegmentationAsync();
			await _preview.ClearDataAsync();

			await AutoDetectConnectorPointAsync(pi);
			await SetItemPreviewRendererAsync(_preview);
		}


		/// <summary>
		/// Shows the selected item's preparation lines in item-local coordinates as editable
		/// curves.
		/// </summary>
		public async Task ActivatePreparationLineAsync()
		{
			var r = _preview;
			if (r is null) return;
			var pi = SelectedItem.Value;
			if (pi is null) return;

			await r.ClearDataAsync();
			Matrix4x4 m = pi.TransformationToLocalCS();
			var line1 = pi.PreparationLineA.Value.Select(v => Vector3.Transform(v, m)).ToArray();
			// The extended line is stored as Vector4; only XYZ is transformed and used.
			var line2 = pi.PreparationLineExA.Value.Select(v => Vector3.Transform(v.XYZ(), m)).ToArray();
			if (line1.Any() || line2.Any())
			{
				#pragma warning disable IDE0031 // Replace with '??'
				// Each loop is simplified against the item mesh along its insertion direction with
				// tolerance 0.05 before being added as a curve.
				foreach (var loop in line1.SplitIntoLoops())
				{
					await r.AddCurveAsync(PreparationLineInteraction, await Dental.VisLib.Core.Tools.SimplifyPolylineAsync(pi.MeshHandle.Value, loop, pi.GetInsertionDirection(), 0.05f));
				}
				foreach (var loop in line2.SplitIntoLoops())
				{
					await r.AddCurveAsync(PreparationLineInteraction, await Dental.VisLib.Core.Tools.SimplifyPolylineAsync(pi.MeshHandle.Value, loop, pi.GetInsertionDirection(), 0.05f));
				}
				#pragma warning restore IDE0031 // Replace with '??'
				// The preview renderer is set only when at least one line has points; otherwise
				// the preview stays cleared.
				await SetItemPreviewRendererAsync(r);
			}
		}


		/// <summary>
		/// Reverses ActivatePreparationLineAsync by taking the preview's curves back from local to
		/// item coordinates with the inverted matrix.
		/// </summary>
		public async Task DeactivatePreparationLineAsync()
		{
			var r = _preview;
			if (r is null) return;
			var pi = SelectedItem.Value;
			if (pi is null) return;

			Matrix4x4 m = pi.TransformationToLocalCS();
			Matrix4x4 invM = m.InvertM();
			var pts = new List<Vector3>();
			foreach (var curve in r.GetCurves(PreparationLineRequirement))
			{
				// Empty curves are skipped. Each other curve is appended followed by its first
				// point again, so a curve p0,p1,p2 contributes p0,p1,p2,p0 and every loop ends
				// closed.
				var lineData = curve.GetOriginalPoints().Select(v => Vector3.Transform(v, invM)).ToList();
				if (!lineData.Any())
				{
					continue;
				}
				pts.AddRange(lineData);
				pts.Add(lineData[0]);
			}
			// Invalidiert Bereich, modifiziert Segmentierung
			pi.PreparationLineA.Set(null);
			pi.PreparationLineExA.Set(pts.Select(pt => new Vector4(pt, 0f)).ToArray());
			await r.ClearDataAsync();
			await pi.ComputeSegmentationAsync();
			await AutoDetectConnectorPointAsync(pi);
			await SetItemPreviewRendererAsync(r);
		}


		// Hatching zu Beginn des Editieren setzen
		public async Task ActivateSupportStructuresAsync(Func<CurveRenderer, Task> callbackAsync)
		{
			// Collects every platform's pre-support mesh into world-space lists, together with its
			// support points, curves, overhangs and regions.
			var vs = new List<Vertex>();
			var es = new List<int>();
			var points = new List<SupportPoint>();
			var curves = new List<SupportCurve>();
			eDentalObject plaDO = eDentalObject.Null;
			var overhangPos = new List<Vector3>();
			var avoidVertices = new List<int>();
			float z = 0.05f;
			var regions = new List<CorelessMeshRenderer.VertexAttribute>();
			int regionID = 0;
			foreach (var pla in Platforms)
			{
				var origin = pla.MeshBeforeSupports;
				// Offset of this platform's vertices in `vs`, used both for its indices and for
				// its avoid-vertex indices.
				var baseE = vs.Count;
				Matrix4x4 mV = origin.VisibleWorld;
				Matrix4x4 mN = Vertex.GetNormalTransformation(mV);
				vs.AddRange(origin.ExtVertices.Select(v => v.Transform(ref mV, ref mN)));
				es.AddRange(origin.ExtIndices.Select(i => i + baseE));
				// Only points whose X is neither NaN nor infinite are taken, and each one's Position is
				// overwritten in place with its world position, so the platform's own SupportPoint
				// objects change too.
				points.AddRange(pla.UsedPoints.Where(p => !p.Position.X.IsNanOrInfinity()).Select(p => { p.Position = Vector3.Transform(p.Position, mV); return p; }));
				// Curve points are replaced in place, so the platforms' own curve objects end up
				// in world coordinates.
				curves.AddRange(pla.UsedCurves.Select(c => { for (int i = 0; i < c.Points.Count; i++) c.Points[i] = Vector3.Transform(c.Points[i], mV); return c; }));
				overhangPos.AddRange(pla.DisplayedOverhangs.Where(o => !o.X.IsNanOrInfinity()).Select(v => Vector3.Transform(v, mV)));
				// Region IDs are renumbered across all platforms. If the first has two regions and
				// the second one, they get 0, 1 and 2.
				regions.AddRange(origin.GetAttachedRegions().Select(a => new CorelessMeshRenderer.VertexAttribute(a.From, a.To, regionID++)));
				await pla.RefreshToStyleAsync(true);
				plaDO = pla.MeshHandle.Value;
				// Sammle alle Vertices, welche fuer Supportsetzung unzugaenglich sein muessen
				// => bereits von Platformen bedeckt
				// => keine offenen Randschlaufen & unterhalb Preparation (manuell definiert)
				var avoid = pla.AvoidVerticesEx.Value;
				// When present, the map turns a folded index into an unfolded one; -1 marks a
				// vertex with no unfolded counterpart, which is dropped.
				var backMap = pla.MeshIndicesMapEx.Value;
				if (!avoid.IsNullOrEmpty())
				{
					foreach (var i in avoid)
					{
						var idx = i;
						if (backMap is not null)
						{
							// Abb. auf ungefolterten Index
							// falls aus Folding exkludiert
							// und deshalb kein zugeh. Vertex hat,
							// wird er ignoriert
							if (-1 == (idx = backMap[idx]))
							{
								continue;
							}
						}
						// Array angehaengt
						// Unfolded-Index
						avoidVertices.Add(idx + baseE);
					}
				}
			}
			// Vertices ausserhalb von Platform-Bereichen verbergen
			foreach (var i in avoidVertices)
			{
				// Indices outside the merged vertex list are skipped.
				if (i < 0) continue;
				if (i >= vs.Count) continue;
				var v = vs[i];
				// The element is read, changed and stored back, which is what updates the list
				// when Vertex is a value type.
				v.Hatching = true;
				vs[i] = v;
			}
			// Initialisiere besonderen UndoRedo
			// => Kopiert (GetInfo ist PrintStudio-abhaengig)
			var urp = EditableMeshRendererURP.Instance;
			// The undo provider gets closures: a snapshot of the collected points and curves, and
			// restore actions that also pass restored curves to `callbackAsync`.
			urp.GetInfo = _ =>
			{
				var content = new EditableMeshRendererContent();
				content.Points.AddRange(points.Select(p => new PointInfo(p.Position, p.Preset)));
				content.Curves.AddRange(curves.Select(c => { var ci = new CurveInfo(c.SamplingRate, c.Closed, c.Preset); ci.Points.AddRange(c.Points); return ci; }));
				return content;
			};
			urp.AddCurveAsync = async (e, ci) =>
			{
				await callbackAsync(await e.AddCurveAsync(ci.Points, ci.Closed, ci.Info));
			};
			urp.AddPointAsync = async (pr, pi) =>
			{
				await RestorePointAsync(pr, pi);
			};
			var app = App.Current;
			app.MainViewModel.AddUndoRedoProvider(urp);
			// History is cleared after registration. Track is set only once all points and curves
			// below have been restored.
			urp.CleanHistory();
			// Erstelle Ansicht
			var result = new EditableMeshRenderer(_target) // ohne UndoRedoProvider
			{
				ExtVertices = vs.ToArray(),
				ExtIndices = es.ToArray(),
				CurrentToolObject = eToolObject.SupportStructures,
				World = Matrix4x4.Identity,
				SuppressMessages = true,
				CustomStyleName = "SupportsEditing"
			};
			result.SetAttachedRegions(regions);
			result.FillBuffers();
			// Erstelle Supports
			foreach (var p in points)
			{
				await RestorePointAsync(result, new PointInfo(p.Position, p.Preset));
			}
			foreach (var c in curves)
			{
				var ci = new CurveInfo(c.SamplingRate, c.Closed, c.Preset);
				ci.Points.AddRange(c.Points);
				await callbackAsync(await result.AddCurveAsync(ci.Points, ci.Closed, ci.Info));
			}
			urp.Track.Set(true);
			// A view saved by an earlier editing session is used once and then cleared. Without
			// one, the assembly-editing projection is chosen; LightRestore receives the view even
			// when it is null.
			_viewNormal = _target.GlobalView.Save();
			var view = _viewSupportStructuresEditing;
			_viewSupportStructuresEditing = null;
			if (view is null)
			{
				_target.SetViewProjection(D3DApp.EViewProjection.AssemblyEditing);
			}
			await SetPlatformPreviewRendererAsync(result);
			_target.GlobalView.LightRestore(view);
			result.SelectedCurveChangedAsync.Add(async curve =>
			{
				await callbackAsync(curve);
			});
			// These handlers drive BeforeSupportsChanged and the legend sync while editing.
			result.BeforeContentsChanged += BeforeContentsChanged;
			result.AfterContentsChanged += AfterContentsChanged;
			// Stelle Overhangs dar
			var overhangGlyphs = new List<(Vector4, Vector4)>();
			foreach (var overhang in overhangPos)
			{
				// Each overhang becomes a glyph from 3 units below it up to the point, with W 0.4
				// at the lower end and 1 at the point.
				overhangGlyphs.Add((new Vector4(overhang.X, overhang.Y, overhang.Z - 3, 0.4f), new Vector4(overhang.X, overhang.Y, overhang.Z, 1)));
			}
			// The overhangs of all platforms are handed to the first platform's glyph renderer.
			if (Platforms.Any())
			{
				var pla = Platforms.FirstOrDefault();
				await pla.UpdateOverhangGlyphRenderer(overhangGlyphs);
			}
		}


		// Erstelle Ansicht
		public async Task ActivateSupportPlatformsAsync()
		{
			// Same one-time view handling as for supports, falling back to the top view, then
			// switches the editing mode to platform interaction.
			_viewNormal = _target.GlobalView.Save();
			var view = _viewSupportPlatformsEditing;
			_viewSupportPlatformsEditing = null;
			if (view is null)
			{
				_target.SetViewProjection(D3DApp.EViewProjection.TopView);
			}
			_target.GlobalView.LightRestore(view);
			await _target.EditingMode.SetAsync(PlatformsInteraction);
		}
		private void SyncLegendUI(List<string> infos)
		{
			#region Alle Presets
			// A preset counts as used when its Name equals one of the info strings exactly
			// (ordinal comparison).
			var all = SupportStructurePresetManager.Instance.Entities.ToList();
			#endregion
			#region Presets, die von Supports benutzt werden
			var used = all.Where(preset => infos.Any(info => string.Equals(info, preset.Name))).ToList();
			UsedSSPresets.SyncCollection(used);
			#endregion
			#region Presets inkl. Overhangs, die von Supports benutzt werden
			// The same list is extended step by step, so each later collection contains the
			// earlier one plus Overhangs, then also PreparationArea.
			used.Add(Overhangs);
			UsedSSPresetsWithOverhangs.SyncCollection(used);
			#endregion
			#region Presets inkl. Overhangs/Preparation, die von Supports benutzt werden
			used.Add(PreparationArea);
			UsedSSPresetsWithOverhangsPreparationArea.SyncCollection(used);
			#endregion
		}
		private void AfterContentsChanged(object _, EditableMeshRenderer.EChange e)
		{
			// Task, region, configuration and camera changes leave the legend unchanged.
			if(e 
				is EditableMeshRenderer.EChange.Task
				or EditableMeshRenderer.EChange.Region
				or EditableMeshRenderer.EChange.Configuration
				or EditableMeshRenderer.EChange.CameraView)
			{
				return;
			}
			// The infos are read here, before the UI sync is queued without waiting.
			if (_preview?.GetInfos() is not { } infos)
			{
				return;
			}
			AsyncTasks.RunInUINoWait(() => SyncLegendUI(infos));
		}
		public async Task SyncLegendAsync()
		{
			// Awaitable form of the same sync; it returns at once when there is no preview or no
			// infos.
			if (_preview?.GetInfos() is not { } infos)
			{
				return;
			}
			await AsyncTasks.RunInUIAsync(() => SyncLegendUI(infos));
		}
		private void BeforeContentsChanged(object _, EditableMeshRenderer.EChange e)
			=> BeforeSupportsChanged.Invoke(e);


		public async Task AddSupportPointAsync(Vector3 pt)
		{
			var preview = _preview;
			if (preview is null) return;
			var info = PointPresetToSet.Value;
			// The preset's group mapping is registered before the point is created. The preset is
			// applied only if a point was actually added.
			StyleManager.Instance.AddGroupInfoMapping(info);
			var p = await preview.AddPointAsync(pt, PointsName, PointsName);
			if (p is not null)
			{
				await p.Info.SetAsync(info);
			}
		}
		public async Task AssignSupportPointAsync(Vector3 pt)
		{
			var preview = _preview;
			if (preview is null) return;
			var info = PointPresetToSet.Value;
			StyleManager.Instance.AddGroupInfoMapping(info);
			// Same as AddSupportPointAsync but through AssignPointAsync; a null result leaves the
			// preset unset.
			var p = await preview.AssignPointAsync(pt, PointsName, PointsName);
			if (p is not null)
			{
				await p.Info.SetAsync(info);
			}
		}
		public async Task AssignSupportPointsAsync()
		{
			var preview = _preview;
			if (preview is null) return;
			var info = PointPresetToSet.Value;
			StyleManager.Instance.AddGroupInfoMapping(info);
			// Every point returned by the bulk assignment receives the current preset.
			var ps = await _preview.AssignPointsAsync(PointsName, PointsName);
			foreach (var p in ps)
			{
				await p.Info.SetAsync(info);
			}
		}
		/// <summary>
		/// With no preview these return a completed task, an empty list or a null hash.
		/// </summary>
		public Task RemoveSupportPointAsync(Vector3 pt) => _preview?.RemovePointAsync(pt, PointsName) ?? Task.CompletedTask;
		public Task RemoveSupportPointsAsync() => _preview?.RemovePointsAsync(PointsName) ?? Task.CompletedTask;
		public List<Vector3> GetSupportPoints() => _preview?.GetPoints(PointsName) ?? new();
		public int? GetSupportPointsHash() => _preview?.GetContentHash();


		public Task RemoveSupportCurvesAsync() => _preview?.RemoveCurvesAsync() ?? Task.CompletedTask;
	}
}
