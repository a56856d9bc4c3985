/*
 * This tool view model splits a dental mesh into jaw objects. It segments the bottom region of the
 * current source into a vertex index set, computes an editable outline polyline from that set, and
 * cuts the mesh into one or two destination objects. CutSelection decides the current source, the
 * view projection and how GetStyle shows objects. While the tool is shown, handlers for polyline
 * edits and renderer visibility keep the current object, the highlighted area and history in step.
 * Two dictionaries map each source to its polyline and to its highlighted area; CanCutMesh keeps
 * the cut disabled until segmentation succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.CAD.Manager;
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Nito.AsyncEx;
using Vortice.DXGI;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
	public class CutAllInOneViewModel : ToolViewModelBase
	{
		public readonly UIPropertyC<string> SourceName;
		public readonly UIPropertyC<string> Destination1Name;
		public readonly UIPropertyC<string> Destination2Name;

		public readonly AsyncUIPropertyS<ECutSelection> CutSelection;

		/// <summary>
		/// The first three output slots, in order. The first two are swapped when the first is a
		/// lower object, because the rest of the code pairs Upper with _dst1 and Lower with _dst2.
		/// </summary>
		private readonly eDentalObject _dst1;
		private readonly eDentalObject _dst2;
		private readonly eDentalObject _dst3;

		public CutAllInOneViewModel() : this(CtorArgs.Default) { }

		public CutAllInOneViewModel(CtorArgs args) : base(args)
		{
			SourceName = new UIPropertyC<string>(base.UID(nameof(SourceName)));
			Destination1Name = new UIPropertyC<string>(base.UID(nameof(Destination1Name)));
			Destination2Name = new UIPropertyC<string>(base.UID(nameof(Destination2Name)));

			// Runs on every change of the current object: it refreshes the source label (showing
			// Cut_SrcEmpty for Null) and recomputes both destination labels.
			CurrentDentalObject = new(new PropertyCA<eDentalObject>(
				callback: () =>
				{
					SourceName.Set(CurrentDentalObject.Value == eDentalObject.Null ? Resources.GetString("Cut_SrcEmpty") : CurrentDentalObject.Value.DisplayName());
					UpdateDestinations();
				}));

			// Missing slots become Null; with two outputs, for example, _dst3 is Null.
			var list = Outputs;
			_dst1 = list.Count > 0 ? list.ElementAt(0) : eDentalObject.Null;
			_dst2 = list.Count > 1 ? list.ElementAt(1) : eDentalObject.Null;
			_dst3 = list.Count > 2 ? list.ElementAt(2) : eDentalObject.Null;
			if (_dst1.IsLower())
			{
				(_dst1, _dst2) = (_dst2, _dst1);
			}

			// BothJawsCut becomes true only when both destination objects exist in the state
			// machine.
			var lExists = StateMachine.Instance.GetExistenceProperty(_dst1);
			var uExists = StateMachine.Instance.GetExistenceProperty(_dst2);
			BothJawsCut = new(base.UID(nameof(BothJawsCut)), UIAutoCompute.Get(lExists, uExists, (a, b) => a && b));
			// The tool's condition holds when a functional impression is set or both jaws are
			// already cut.
			var funcImpression = new Property<bool>(new(null, DataManager.Instance.FunctionalImpression));
			var buttonEnableOrDisable = new Property<bool>(AutoCompute.Get(funcImpression, BothJawsCut, (a, b) => a || b));
			AddCondition(buttonEnableOrDisable);

			// This setter callback maps the selection to a source, refreshes the styles of all
			// three meshes, then picks a projection. With enforce set, it also stores that
			// projection as PreferredView and forgets saved settings.
			CutSelection = new AsyncUIPropertyS<ECutSelection>(
				base.UID(nameof(CutSelection)),
				new(async (enforce, fromCode) =>
				{
					switch (CutSelection.Value)
					{
						case ECutSelection.NoCut:
							// Once both jaws are cut, NoCut leaves no source. Otherwise the raw
							// antagonist remains the mesh to cut.
							CurrentDentalObject.Set(BothJawsCut.Value ? eDentalObject.Null : eDentalObject.RawAntagonist);
							break;
						case ECutSelection.Lower:
							CurrentDentalObject.Set(_dst2);
							break;
						case ECutSelection.Upper:
							CurrentDentalObject.Set(_dst1);
							break;
					}

					// The refreshes run concurrently and missing renderers contribute null tasks
					// that are skipped. They finish before the projection changes, so the view
					// shows styles for the new selection.
					await new Task?[]
					{
						App.Current.D3DMain.GetRenderer<RendererBase>(_dst2)?.RefreshToStyle(),
						App.Current.D3DMain.GetRenderer<RendererBase>(_dst1)?.RefreshToStyle(),
						App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.RawAntagonist)?.RefreshToStyle()
					}.WhenAllNonNull();

					// Later assignments win. For NoCut with neither destination existing, TopView
					// is set and then replaced by FrontView. If only _dst1 exists, TopView stays.
					D3DApp.EViewProjection pv = D3DApp.EViewProjection.BackView;
					if (!BothJawsCut.Value)
						pv = D3DApp.EViewProjection.FrontView;
					switch (CutSelection.Value)
					{
						case ECutSelection.Lower:
							pv = D3DApp.EViewProjection.TopView;
							break;
						case ECutSelection.Upper:
							pv = D3DApp.EViewProjection.FrontView;
							break;
						case ECutSelection.NoCut:
							if (!_dst2.ExistsInSm())
								pv = D3DApp.EViewProjection.TopView;
							if (!_dst1.ExistsInSm())
								pv = D3DApp.EViewProjection.FrontView;
							break;
					}

					App.Current.D3DMain.SetViewProjection(pv);
					if (enforce)
					{
						PreferredView = pv;
						ForgetSettings();
					}
				}));

			// Segmenting is allowed before both jaws are cut, or afterwards when a jaw is
			// selected. BothJawsCut true with NoCut gives false.
			CanSegmentMesh = new Property<bool>(
				AutoCompute.Get(BothJawsCut, CutSelection, (a, b) => !a || b != ECutSelection.NoCut));
			// Set true by a successful segmentation, or by a visibility change when the visible
			// mesh has a polyline. Set false on initialization and after a cut.
			CanCutMesh = new Property<bool>();
			// Inversion needs both a segmentable selection and an existing segmentation.
			var buttonEnableOrDisable2 = new Property<bool>(AutoCompute.Get(CanSegmentMesh, CanCutMesh, (a, b) => a && b));

			SegmentMeshCommand = new AsyncRelayCommand(
				base.RCCA(nameof(SegmentMeshCommand)),
				new AsyncRelayCommand.CA(true, CanSegmentMesh),
				SegmentMeshImplAsync);

			InvertSegmentationCommand = new AsyncRelayCommand(
				base.RCCA(nameof(InvertSegmentationCommand)),
				new AsyncRelayCommand.CA(true, buttonEnableOrDisable2),
				InvertSegmentationImplAsync);

			CutMeshCommand = new AsyncRelayCommand(base.RCCA(nameof(CutMeshCommand)), new AsyncRelayCommand.CA(true, CanCutMesh),
				CutMeshImplAsync);
		}

		/// <summary>
		/// Order matters. The lookup texture is registered before the base shows the tool, the
		/// selection is reset after it, and the handlers are attached only after that. Hiding
		/// deletes the texture and detaches the handlers.
		/// </summary>
		public override async Task OnVisibilityChanged(bool show)
		{
			var target = App.Current.D3DMain;
			if (show)
			{
				_textureID = await target.TextureManager.RegisterAsync(() =>
				{
					var colorTexture = new DX_Texture2D<int>(target.ImmediateContext, Format.R8G8B8A8_UNorm, 2, 1);
					// Two packed RGBA texels, one for each column of the 2x1 texture.
					var data = new[] { -1, unchecked((int)0xFF0000FF) };
					colorTexture.Upload(data);
					return colorTexture;
				});
			}
			else
			{
				target.TextureManager.DeleteAndDispose(ref _textureID, true);
			}

			await base.OnVisibilityChanged(show);

			if (show)
			{
				// enforce is true, so PreferredView is stored and saved settings are forgotten on
				// every show.
				await CutSelection.SetAsync(ECutSelection.NoCut, true);
			}

			if (show)
			{
				// These handler lists belong to the renderer types, so every registration is
				// paired with a removal on hide.
				DentalLineRenderer.ContentChangedAsync.Add(ContentChangedAsync);
				RendererBase.VisibilityChangedAsync.Add(VisibilityChangedAsync);
			}
			else
			{
				DentalLineRenderer.ContentChangedAsync.Remove(ContentChangedAsync);
				RendererBase.VisibilityChangedAsync.Remove(VisibilityChangedAsync);
			}

			if (show)
			{
				UpdateDestinations();
			}
		}

		public override async Task UninitializeAsync(bool cleanupVisualization)
		{
			// Areas and polylines are dropped before the base uninitializes, so no highlighted
			// area or outline object survives the tool.
			_areas.Clear();
			await DestroyAllPolylinesAsync();
			await base.UninitializeAsync(cleanupVisualization);
		}

		public override void ResetToStandardView()
		{
			base.ResetToStandardView();
			PreferredView = D3DApp.EViewProjection.FrontView;
		}

		/// <summary>
		/// Replaces the polyline mapped to src. The same handle is a no-op, Null removes the entry,
		/// and a new source adds one. Both locks are held: the async lock serializes this with
		/// polyline creation, and the monitor guards against GetStyle's synchronous reads.
		/// </summary>
		public async Task SetPolylineForAsync(eDentalObject src, eDentalObject poly)
		{
			var polyToDelete = eDentalObject.Null;
			using (await _lock.LockAsync())
			lock (_mapLock)
			{
				if (_polylines.ContainsKey(src))
				{
					if (_polylines[src] == poly)
						return;
					polyToDelete = _polylines[src];
					if (poly.IsNull())
					{
						_polylines.Remove(src);
					}
					else
					{
						_polylines[src] = poly;
					}
				}
				else
				{
					if (!poly.IsNull())
					{
						_polylines.Add(src, poly);
					}
				}
			}

			// The replaced polyline is destroyed after the locks are released, because C# does not
			// allow an await inside a lock statement.
			await App.Current.D3DMain.SafeDestroyObjectAsync(polyToDelete);
		}

		/// <summary>
		/// Returns the existing polyline for src. When create is true and none exists, it creates
		/// one. Creation happens under the async lock, so two concurrent callers cannot create two
		/// polylines for the same source.
		/// </summary>
		private async Task<eDentalObject> GetPolylineForAsync(eDentalObject src, bool create = true)
		{
			using (await _lock.LockAsync())
			{
				if (_polylines.ContainsKey(src))
					return _polylines[src];

				if (!create)
					return eDentalObject.Null;

				// A Null result is returned to the caller without being stored.
				var poly = await VisLib.Core.Tools.CreateObjectAsync((eDentalObject)0x0200_0200_0000_0000);
				if (!poly.IsNull())
				{
					lock (_mapLock)
						_polylines.Add(src, poly);
				}

				return poly;
			}
		}

		/// <summary>
		/// A synchronous lookup for style queries. It takes only the monitor, so it can run while
		/// an async creation holds _lock. A Null source returns Null without locking.
		/// </summary>
		private eDentalObject GetPolylineFor(eDentalObject src)
		{
			if (src.IsNull())
				return src;

			lock (_mapLock)
			{
				return _polylines.ContainsKey(src) ? _polylines[src] : eDentalObject.Null;
			}
		}

		/// <summary>
		/// Applies the lookup texture and grayscale mode, then highlights the given vertex indices
		/// on the source mesh. The indices are recorded even when no renderer exists, because
		/// inversion, cutting and mask refreshes read them from _areas.
		/// </summary>
		private void ShowArea(eDentalObject src, int[]? segmentation)
		{
			var renderer = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(src);
			if (renderer != null)
			{
				renderer.LookupTextureID = _textureID;
				renderer.GrayscaleOnTexture = true;
				renderer?.HighlightVertices(segmentation, 1);
			}

			_areas.AddOrReplace(src, segmentation);
		}

		private uint _textureID;

		/// <summary>
		/// Fetches the polyline's renderer and ties it to its source mesh as the reference object.
		/// </summary>
		private async Task ShowPolylineAsync(eDentalObject src, eDentalObject poly)
		{
			if (src.IsNull() || poly.IsNull())
				return;

			var polyRenderer = await App.Current.D3DMain.FetchObjectAsync(poly);
			if (polyRenderer != null)
			{
				polyRenderer.ReferenceDentalObject = src;
			}
		}

		/// <summary>
		/// Takes a snapshot and clears the map under both locks. Each object is destroyed
		/// afterwards, outside the lock statement.
		/// </summary>
		private async Task DestroyAllPolylinesAsync()
		{
			eDentalObject[] polylineToDestroy;
			using (await _lock.LockAsync())
			lock (_mapLock)
			{
				polylineToDestroy = _polylines.Values.ToArray();
				_polylines.Clear();
			}

			foreach (var poly in polylineToDestroy)
			{
				await App.Current.D3DMain.SafeDestroyObjectAsync(poly);
			}
		}

		/// <summary>
		/// Maps a source mesh to its outline polyline handle.
		/// </summary>
		private readonly Dictionary<eDentalObject, eDentalObject> _polylines = new();
		/// <summary>
		/// Maps a source mesh to the vertex indices currently highlighted on it.
		/// </summary>
		private readonly Dictionary<eDentalObject, int[]> _areas = new();
		/// <summary>
		/// Serializes async polyline creation and replacement across awaits.
		/// </summary>
		private readonly AsyncLock _lock = new();
		/// <summary>
		/// Guards _polylines against the synchronous readers.
		/// </summary>
		private readonly object _mapLock = new();

		/// <summary>
		/// Acts only after both jaws are cut. It refreshes the polyline of whichever mesh changed
		/// visibility, then makes the visible mesh current and enables cutting when that mesh has a
		/// polyline. The antagonist is checked last, so when it is visible it wins.
		/// </summary>
		private async Task VisibilityChangedAsync(RendererBase.VisibilityChangedEventArgs e)
		{
			if (!BothJawsCut.Value)
				return;
			// Keeps one byte of the handle; sources whose masked value falls in the tested range
			// are ignored.
			var customHandle = e.Src & (eDentalObject)0xFF00_0000;
			if ((ulong)customHandle is >= 0x4000_0000 and <= 0xFF00_0000)
				return;

			// create is false, so a visibility change never creates a polyline.
			var uPoly = await GetPolylineForAsync(_dst1, false);
			var lPoly = await GetPolylineForAsync(_dst2, false);
			var aPoly = await GetPolylineForAsync(eDentalObject.RawAntagonist, false);

			if (e.Src == _dst1 && !uPoly.IsNull())
			{
				var renderUPoly = App.Current.D3DMain.GetRenderer<RendererBase>(uPoly);
				await (renderUPoly?.RefreshToStyle()).AwaitIfNonNull();
			}

			if (e.Src == _dst2 && !lPoly.IsNull())
			{
				var renderLPoly = App.Current.D3DMain.GetRenderer<RendererBase>(lPoly);
				await (renderLPoly?.RefreshToStyle()).AwaitIfNonNull();
			}

			if (e.Src == eDentalObject.RawAntagonist && !aPoly.IsNull())
			{
				var renderAPoly = App.Current.D3DMain.GetRenderer<RendererBase>(aPoly);
				await (renderAPoly?.RefreshToStyle()).AwaitIfNonNull();
			}

#pragma warning disable CA1806
			var uVisibility = App.Current.D3DMain.GetRenderer<RendererBase>(_dst1)?.IsVisible ?? false;
			var lVisibility = App.Current.D3DMain.GetRenderer<RendererBase>(_dst2)?.IsVisible ?? false;
			var aVisibility = App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.RawAntagonist)?.IsVisible ?? false;
#pragma warning restore CA1806
			if (uVisibility && !lVisibility && !aVisibility)
			{
				CurrentDentalObject.Set(_dst1);
				CanCutMesh.Set(uPoly != eDentalObject.Null);
			}

			if (lVisibility && !uVisibility && !aVisibility)
			{
				CurrentDentalObject.Set(_dst2);
				CanCutMesh.Set(lPoly != eDentalObject.Null);
			}

			if (aVisibility)
			{
				CurrentDentalObject.Set(eDentalObject.RawAntagonist);
				CanCutMesh.Set(aPoly != eDentalObject.Null);
			}

		}

		/// <summary>
		/// Each polyline edit becomes a history item whose key depends on the action; other actions
		/// leave the description empty. The segmentation is then recomputed from the edited
		/// polyline, which is created first if the current object has none.
		/// </summary>
		private async Task ContentChangedAsync(DentalLineRenderer.ContentChangedArgs e)
		{
			string? description = string.Empty;
			switch (e.Action)
			{
				case EActionTaken.Changed:
					description = "HistoryItem_Move_Point";
					break;
				case EActionTaken.Added:
					description = "HistoryItem_Add_Point";
					break;
				case EActionTaken.Deleted:
					description = "HistoryItem_Delete_Point";
					break;
			}

			var p = await GetPolylineForAsync(CurrentDentalObject.Value);
			Dictionary<string, object?> dict = new()
			{
				{ TagPolylineHandle, p },
				{ TagDentalObject, CurrentDentalObject.Value }
			};
			await HistoryManager.AddHistoryItemAsync(this, description, dict);
			await RefreshSegmentationMaskAsync(p);
		}

		/// <summary>
		/// The stored area seeds the inside region. Without one, a one-element array holding index
		/// 0 is passed. The result replaces the stored area.
		/// </summary>
		private async Task RefreshSegmentationMaskAsync(eDentalObject p)
		{
			var src = CurrentDentalObject.Value;
			var vsInside = _areas.ContainsKey(src) ? _areas[src] : new int[1];
			int[]? segmentation = await Tools.Tools.SegmentInsidePolylineWithErosion(src, p, vsInside)
				.WaitUntilFinishedAndGetResult();

			ShowArea(src, segmentation);
		}

		public override void AfterInitialization()
		{
			base.AfterInitialization();
			GetNameAndIcon("SymbolImage_CutAllInOne");
		}

		protected override async Task InitializeAsync()
		{
			await base.InitializeAsync();
			// The raw antagonist in the first input slot is preferred over the scanned antagonist;
			// with neither, the source is Null.
			var inputs = ConvertInputSlot(0, outputs: false).ToArray();
			CurrentDentalObject.Set(inputs.Contains(eDentalObject.RawAntagonist)
				? eDentalObject.RawAntagonist
				: inputs.Contains(eDentalObject.ScannedAntagonist)
					? eDentalObject.ScannedAntagonist
					: eDentalObject.Null);
			CanCutMesh.Set(false);
		}

		/// <summary>
		/// Meshes carrying the first flag are shown by selection. Once both jaws are cut, Upper
		/// passes true only for _dst1, Lower only for _dst2, and NoCut gives the default style.
		/// Polylines carrying the second flag follow the visibility of the mesh they outline and
		/// can be grabbed.
		/// </summary>
		public override Style GetStyle(eDentalObject o)
		{
			if (o.HasFlag((eDentalObject)0x0400_0000_0000_0000))
			{
				if (o.HasIndexType((eDentalObject)0x0400_0000_000E_0000))
					return Style.Invisible;
				if (o == eDentalObject.ScannedAntagonist)
					return new Style();

				if (!BothJawsCut.Value)
					return new Style(o == eDentalObject.RawAntagonist);

				switch (CutSelection.Value)
				{
					case ECutSelection.Upper:
						return new Style(o == _dst1);
					case ECutSelection.Lower:
						return new Style(o == _dst2);
					default:
						return new Style();
				}
			}

			if (o.HasFlag((eDentalObject)0x0200_0000_0000_0000))
			{
				var sPoly = GetPolylineFor(eDentalObject.RawAntagonist);
				var lPoly = GetPolylineFor(_dst2);
				var uPoly = GetPolylineFor(_dst1);
				var visible = false;
				// The checks run in sequence, so a later match overrides an earlier one.
				if (o == sPoly)
				{
#pragma warning disable CA1806
					visible = App.Current.D3DMain.GetRenderer<RendererBase>(eDentalObject.RawAntagonist)?.IsVisible ??
					          false;
#pragma warning restore CA1806
				}

				if (o == lPoly)
				{
#pragma warning disable CA1806
					visible = App.Current.D3DMain.GetRenderer<RendererBase>(_dst2)?.IsVisible ?? false;
#pragma warning restore CA1806
				}

				if (o == uPoly)
				{
#pragma warning disable CA1806
					visible = App.Current.D3DMain.GetRenderer<RendererBase>(_dst1)?.IsVisible ?? false;
#pragma warning restore CA1806
				}

				return new Style(visible) { CanGrab = true, Reference = CurrentDentalObject.Value };
			}

			return base.GetStyle(o);
		}

		public IRelayCommand SegmentMeshCommand { get; }
		public IRelayCommand InvertSegmentationCommand { get; }
		public IRelayCommand CutMeshCommand { get; }

		public readonly Property<eDentalObject> CurrentDentalObject;
		public readonly Property<bool> CanSegmentMesh;
		public readonly Property<bool> CanCutMesh;
		public readonly UIPropertyS<bool> BothJawsCut;

		/*Begin messaging and history*/

		protected const string TagPolylineHandle = "polylinehandle";
		protected const string TagDentalObject = "dentalobject";

		/// <summary>
		/// Any object other than _dst1, the raw antagonist included, gets the lower-jaw key. The
		/// polyline and current object are stored for RestoreToolStateAsync.
		/// </summary>
		private Task SendSegmentedHistoryMessageAsync(eDentalObject dentalObject, eDentalObject polyline)
		{
			var typeKeyTool = dentalObject == _dst1
				? "HistoryItem_CutAllInOne_SuggestSegmentationUJ"
				: "HistoryItem_CutAllInOne_SuggestSegmentationLJ";

			Dictionary<string, object?> dict = new()
			{
				{ TagPolylineHandle, polyline },
				{ TagDentalObject, CurrentDentalObject.Value }
			};
			return HistoryManager.AddHistoryItemAsync(this, typeKeyTool, dict);
		}

		/// <summary>
		/// A Null polyline is stored, so restoring this item clears the mapping instead of
		/// re-segmenting.
		/// </summary>
		private Task SendCutHistoryMessageAsync()
		{
			string? typeKeyTool = CurrentDentalObject.Value == _dst1
				? "HistoryItem_Cut_MeshUJ"
				: "HistoryItem_Cut_MeshLJ";

			Dictionary<string, object?> dict = new()
			{
				{ TagPolylineHandle, eDentalObject.Null },
				{ TagDentalObject, CurrentDentalObject.Value }
			};
			return HistoryManager.AddHistoryItemAsync(this, typeKeyTool, dict);
		}

		/// <summary>
		/// Restores the selection from the stored object, then the polyline mapping. With a
		/// non-Null polyline it re-runs segmentation and refreshes the mask from the restored
		/// outline. While restoring, segmentation neither recomputes the outline nor writes
		/// history.
		/// </summary>
		protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
		{
			e.ParseSafelyAndMigrate(TagDentalObject, out eDentalObject dentalObjectHandle);
			// A missing object falls back to the same source that NoCut chooses.
			if (dentalObjectHandle.IsNull())
				dentalObjectHandle = BothJawsCut.Value ? eDentalObject.Null : eDentalObject.RawAntagonist;

			if (dentalObjectHandle == _dst1)
			{
				await CutSelection.SetAsync(ECutSelection.Upper, true);
			}
			else if (dentalObjectHandle == _dst2)
			{
				await CutSelection.SetAsync(ECutSelection.Lower, true);
			}
			else
			{
				await CutSelection.SetAsync(ECutSelection.NoCut, true);
			}

			e.ParseSafelyAndMigrate(TagPolylineHandle, out eDentalObject polyHandle);

			if (polyHandle.IsNull())
			{
				await SetPolylineForAsync(dentalObjectHandle, polyHandle);
				return;
			}
			
			await SetPolylineForAsync(dentalObjectHandle, polyHandle);
			await SegmentMeshImplAsync();
			await RefreshSegmentationMaskAsync(polyHandle);
			UpdateDestinations();
		}

		/*End messaging and history*/

		private void UpdateDestinations()
		{
			// The slider image follows the first destination. When that destination is one fixed
			// handle and the second is the raw antagonist, the label names the scanned antagonist
			// instead.
			GetDestinations(out var dst1, out var dst2);
			StepSequence.Instance.CurrentStep.ContentSlider?.ShowSliderImage(dst1);
			if (dst1 == (eDentalObject)0x0400_0420_0001_0000 && dst2 == eDentalObject.RawAntagonist)
			{
				dst2 = eDentalObject.ScannedAntagonist;
			}

			Destination1Name.Set(dst1 == eDentalObject.Null
				? Resources.GetString("Cut_DstEmpty")
				: dst1.DisplayName());
			Destination2Name.Set(dst2 == eDentalObject.Null
				? Resources.GetString("Cut_DstEmpty")
				: dst2.DisplayName());
		}

		#region Operative helpers

		private async Task SegmentMeshImplAsync()
		{
			using (new RegionByResource("MessageCutAllInOne_Segementation", false))
			{
				var o = CurrentDentalObject.Value;
				// The second argument is true only when the raw antagonist is the source.
				var t1 = Tools.Tools.SegmentMeshBottom(o, o == eDentalObject.RawAntagonist);
				var result1 = await t1.WaitUntilFinishedAndGetResult();
				// On failure the dialog names the lower jaw when the source is _dst2 and the upper
				// jaw otherwise. The area, the polyline and CanCutMesh are left untouched.
				if (!t1.Succeeded)
				{
					MainViewModel.InformationDialogNoWait(Resources.GetString("Step_CutAllInOne_Segmentation_Error"),
						Resources.GetString("Step_CutAllInOne_Jaw_Already_Cut_Out",
							Resources.GetString(CurrentDentalObject.Value == _dst2 ? "LowerJaw" : "UpperJaw")),
						new DialogID(1));
					return;
				}
				
				ShowArea(o, result1.Indices);
				
				var p = await GetPolylineForAsync(o);
				// During a restore the outline comes from the stored polyline, so it is not
				// recomputed.
				if (!HistoryManager.Instance.IsRestoring)
				{
					var t = Tools.Tools.ComputeOutline(o, p, result1);
					await t.WaitUntilFinished();
					if (!t.Succeeded)
					{
						MainViewModel.InformationDialogNoWait(Resources.GetString("Step_CutAllInOne_Segmentation_Error"),
							Resources.GetString("Step_CutAllInOne_Jaw_Already_Cut_Out",
								Resources.GetString(CurrentDentalObject.Value == _dst2 ? "LowerJaw" : "UpperJaw")),
							new DialogID(2));
						return;
					}
				}
				
				await ShowPolylineAsync(o, p);
				CanCutMesh.Set(true);
				if (!HistoryManager.Instance.IsRestoring)
				{
					await SendSegmentedHistoryMessageAsync(result1.Handle, p);
				}
			}
		}

		/// <summary>
		/// Replaces the stored area with its complement over the renderer's vertices. For example,
		/// 5 vertices with area {0,1,2} become {3,4}. An area covering every vertex becomes {0}, so
		/// the stored area is never empty. An entry for the current object must already exist in
		/// _areas.
		/// </summary>
		private async Task InvertSegmentationImplAsync()
		{
			using (new RegionByResource("MessageCutAllInOne_Segementation", false))
			{
				await Task.Run(() =>
				{
					var o = CurrentDentalObject.Value;
					var indices = _areas[o];

					var renderer = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(o);
					var numVertices = renderer!.NumVertices;

					var list = new HashSet<int>();
					for (var i = 0; i < numVertices; i++)
						list.Add(i);

					if (indices != null)
					{
						list.ExceptWith(indices);
					}

					if (list.Count == 0)
						list.Add(0);
					ShowArea(o, list.ToArray());
				});
			}
		}

		/// <summary>
		/// Cuts the current object along its area and polyline into the destinations from
		/// GetDestinations. A null result shows an error and stops. Afterwards the polyline mapping
		/// for a jaw or antagonist result is cleared, cutting is disabled and a history item is
		/// written. Destination labels update after the busy region closes.
		/// </summary>
		private async Task CutMeshImplAsync()
		{
			var o = CurrentDentalObject.Value;
			var cut = Resources.GetString("DentalObject_" + o);
			using (new RegionByResource("MessageCutAllInOne_Cut", cut))
			{
				GetDestinations(out var dst1, out var dst2);
				var o1 = o;
				var o2 = _areas?[o];
				var o3 = await GetPolylineForAsync(o);

				var result = await Tools.Tools.CutAsync(o1, o2, o3, dst1, dst2);
				if (result == null)
				{
					MainViewModel.InformationDialogByResourcesNoWait("Error_CutAllInOne_Cut_Title", "Error_CutAllInOne_Cut",
						new DialogID(0));
					return;
				}

				// With a single destination, the source is copied into one of two fixed handles
				// chosen by IsUpper.
				if (dst2.IsNull())
				{
					await Tools.Tools.Copy([o], [o.IsUpper() ? (eDentalObject)0x0400_0410_000E_0000 : (eDentalObject)0x0400_0420_000E_0000]).WaitUntilFinished();
				}

				if (_areas.ContainsKey(o)) _areas.Remove(o);

				// Once both jaws exist, both are copied to fixed handles. The source is moved into
				// _dst3 when that slot is set but not yet present, and destroyed when there is no
				// _dst3 and it is neither of the two other fixed handles.
				if (_dst1.ExistsInSm() && _dst2.ExistsInSm())
				{
					await Tools.Tools
						.Copy([_dst1, _dst2], [(eDentalObject)0x0400_0410_000E_0000, (eDentalObject)0x0400_0420_000E_0000]).WaitUntilFinished();

					var src = o;

					if (!_dst3.IsNull() && !_dst3.ExistsInSm())
					{
						await Tools.Tools.Copy([src], [_dst3]).WaitUntilFinished();
						await App.Current.D3DMain.SafeDestroyObjectAsync(src);
						await App.Current.D3DMain.FetchObjectAsync(_dst3);
					}

					if (_dst3.IsNull() && src != (eDentalObject)0x0400_0410_0001_0000 && src != (eDentalObject)0x0400_0420_0001_0000)
					{
						await App.Current.D3DMain.SafeDestroyObjectAsync(src);
					}
				}
				else
				{
					// The projection follows the jaw side of the first destination.
					App.Current.D3DMain.SetViewProjection(dst1.IsUpper() ? D3DApp.EViewProjection.TopView :
						dst1.IsLower() ? D3DApp.EViewProjection.FrontView : D3DApp.EViewProjection.BackView);
				}

				CanCutMesh.Set(false);
				if (result.CutObject == eDentalObject.RawAntagonist || result.CutObject == _dst1 || result.CutObject == _dst2)
				{
					await SetPolylineForAsync(result.CutObject, eDentalObject.Null);
				}

				if (BothJawsCut.Value)
				{
					// enforce is not set here, so PreferredView and saved settings stay as they
					// are.
					await CutSelection.SetAsync(ECutSelection.NoCut);
				}

				await SendCutHistoryMessageAsync();
			}

			UpdateDestinations();
		}

		/// <summary>
		/// Normally the source is its own single destination and dst2 is Null. For the raw
		/// antagonist, dst2 is the antagonist itself and dst1 is _dst1 if it does not exist yet,
		/// otherwise _dst2. For example, an existing upper jaw sends the cut to _dst2.
		/// </summary>
		private void GetDestinations(out eDentalObject dst1, out eDentalObject dst2)
		{
			dst1 = CurrentDentalObject.Value;
			dst2 = eDentalObject.Null;
			if (dst1 == eDentalObject.RawAntagonist)
			{
				dst2 = dst1;
				dst1 = !_dst1.ExistsInSm() ? _dst1 : _dst2;
			}
		}

		#endregion
	}
}
