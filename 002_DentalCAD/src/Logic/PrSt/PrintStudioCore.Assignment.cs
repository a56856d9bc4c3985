/*
 * Assigns print items to plungers and platforms of a print-studio core, first checking that
 * press-program group, material and tooth color match what is already there, and undoes those
 * assignments. It also runs file discovery through an ExtendedIOWatcher that creates an item per
 * discovered file and drops unassigned items when their file goes away. Watchers are swapped
 * atomically, and the old one is stopped in the background. Parameter getters match ShortName
 * case-insensitively and convert the text. Both assigning and unassigning wait for pending
 * AssignableItems operations and, unless automatic, then run the post-setup and items-changed
 * steps.
 */
using Dental.VisLib.Core;
using Dental.VisLibPP;
using System.Numerics;
using System.Text.RegularExpressions;
using Dental.VisLibPP.XMLUtils;
using System.Drawing.Drawing2D;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.History;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.Parameters;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.XMLUtils;
using Dental.VisLib;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Widget;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using Vortice.Mathematics;
using Point = System.Numerics.Vector3;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioCore : SerializedPropertyChangedBase, IAsyncInitializable, IPrintStudioChecked {
	#region AsyncInit

	public void ResetPlateTexture() => _printPlateTextureData = null;

	public async Task SwitchFreeEditingModeAsync(Boolean resetPts, bool excludeDirect) {
		foreach (var pla in Platforms)
			await pla.SwitchFreeEditingModeAsync(resetPts, excludeDirect);
	}
	public async Task LightUpdateConnectorAsync() {
		foreach (var pla in Platforms) {
			foreach (PrintStudioItem pi in pla.EnumItems(false)) {
				await pi.LightUpdateConnectorAsync();
			}
		}
	}
	/// <summary>
	/// A collider is built only when interaction analysis is on and the item has a mesh; otherwise
	/// -1 is stored. The cache key combines an identity transform with the mesh offset, cell size
	/// and radius.
	/// </summary>
	public async Task ComputeColliderAsync(PrintStudioItem pi) {
		var cache = VolumeCollisionsCC.Instance;
		var h = pi.MeshHandle.Value;

		if (InteractionAnalysis.Value && !h.IsNull())
			pi.ColliderVolume =
				await cache.InitAsync(h,
					Tuple.Create(Matrix4x4.Identity, ActualMeshOffset, CollisionCellsize, CollisionRad));
		else
			pi.ColliderVolume = -1;
	}

	/// <summary>
	/// Takes the first match in Parameters order, or default(T) when no parameter of type T has
	/// that short name.
	/// </summary>
	public T GetParameter<T>(string shortName) where T : IDentalField =>
		Parameters.OfType<T>().FirstOrDefault(o => String.Equals(o.ShortName, shortName, StringComparison.OrdinalIgnoreCase));

	/// <summary>
	/// The nullable getters tell "absent" from "present": null only when no parameter has the id,
	/// otherwise the converted value.
	/// </summary>
	public string? GetNullableParameter(String id) => HasParameter(id) ? GetParameter(id, string.Empty) : null;

	/// <summary>
	/// def is used when nothing matches or the first match has a null TextValue.
	/// </summary>
	public string? GetParameter(string id, string def) {
		var p = Parameters.Where(o => String.Equals(o.ShortName, id, StringComparison.OrdinalIgnoreCase));
		return p.ToList().FirstOrDefault()?.TextValue ?? def;
	}

	public int? GetNullableIntParameter(string id) => HasParameter(id) ? GetIntParameter(id, "0") : null;

	/// <summary>
	/// If the conversion of the text (or of def) yields null, the result is 0, not def.
	/// </summary>
	public int GetIntParameter(string id, string def) => GetParameter(id, def).AsInt() ?? 0;

	public float? GetNullableFloatParameter(string id) => HasParameter(id) ? GetFloatParameter(id, "0") : null;

	public float GetFloatParameter(string id, string def) => GetParameter(id, def).AsFloat() ?? 0;

	public decimal? GetNullableDecimalParameter(string id) => HasParameter(id) ? GetDecimalParameter(id, "0") : null;

	public decimal GetDecimalParameter(string id, string def) => GetParameter(id, def).AsDecimal() ?? 0.0m;

	public bool HasParameter(string id) => Parameters.FirstOrDefault(o => String.Equals(o.ShortName, id, StringComparison.OrdinalIgnoreCase)) != null;

	/// <summary>
	/// Printing data is loaded unless Trix4AllMode applies, and molding data only in the EMEXS and
	/// DIME app modes.
	/// </summary>
	public async Task InitializeAsync() {
		if (!Trix4AllMode()) {
			await PrintingWTDLPL.Instance.LoadOnceAsync();
		}

		if (Resources.AppModeProperty.Value == EAppMode.EMEXS || Resources.AppModeProperty.Value == EAppMode.DIME) {
			await MoldingWTDLPL.Instance.LoadOnceAsync();
		}
	}

	private async Task StartFileDiscoveryAsync() {
		var watched = await PrintStudioStatics.GetWatchedFolderAsync();
		var primary = PrimaryFileExtensions;
		var secondary = SecondaryFileExtensions;

		var w = new ExtendedIOWatcher<PrintStudioItem>(
			new(
				false,
				false,
				BackgroundComputationTasks,
				BackgroundIOTasks,
				null,
				false,
				true
			),
			(pi, a) => pi.SyncExtFiles(a),
			pi => pi.ProcessExtFilesAsync(true),
			secondary,
			async (f, outdated) => {
				// The watcher calls this for each discovered file; the new item is added to the
				// list by reference equality.
				var n = new PrintStudioItem(f);
				await WatcherItems.Source.UIAddAsync(n, ReferenceEquals);
				return n;
			},
			async f => await WatcherItems.Source.UIRemoveAllAsync(
				(o, _, _) => String.Equals(o.FullSourcePath, f, StringComparison.OrdinalIgnoreCase) && !o.IsAssigned.Value
			),
			connectorFile: pi => pi.MainHandle
		);
		// With the default condition false, a file passes only through an inclusion filter; ".*"
		// admits every file, so the exclusion filter below decides.
		w.DefaultFilterCondition = false;
		w.Progressive = true;
		w.AddInclusionFilter(new Regex(".*"));
		// Turns the backup filename format into a regex. Dots are escaped before the placeholders
		// become ".*", because the other order would escape the dots of ".*" too. For example
		// "{0}.bak" becomes ".*\.bak".
		var backupStr = Resources.GetString("BackupFilenameFormat");
		backupStr = backupStr.Replace(".", @"\.", StringComparison.OrdinalIgnoreCase);
		backupStr = backupStr.Replace("{0}", ".*", StringComparison.OrdinalIgnoreCase);
		backupStr = backupStr.Replace("{1}", ".*", StringComparison.OrdinalIgnoreCase);
		w.AddExclusionFilter(new Regex(backupStr));
		await SwapWatcherAsync(w, watched, primary);
	}

	public static IEnumerable<string> PrimaryFileExtensions => GeometryManager.EnumSupportedExtensions();

	public static string[] SecondaryFileExtensions => new[] {
		Constants.CONSTRUCTION_INFO_FILEEXTENSION,
		Constants.MODEL_INFO_FILEEXTENSION,
		Constants.SURGICAL_GUIDE_INFO_FILEEXTENSION,
		Constants.PRINTED_EXTENSION,
		Constants.PRECOMPUTED_EXTENSION,
		".png"
	};

	/// <summary>
	/// The watcher is detached first so it creates no new items; then only unassigned items are
	/// removed and assigned ones stay on their platforms.
	/// </summary>
	private async Task StopFileDiscoveryAsync() {
		await SwapWatcherAsync(null);
		await WatcherItems.Source.UIRemoveAllAsync(
			(o, _, _) => !o.IsAssigned.Value
		);
	}

	/// <summary>
	/// Interlocked.Exchange publishes the new watcher and returns the old one in one step. The old
	/// one is stopped on a background task, after the background work ends, by watching nothing.
	/// The new one is awaited when DirectFileDiscovery is set, and started fire-and-forget
	/// otherwise.
	/// </summary>
	private async Task SwapWatcherAsync(ExtendedIOWatcher<PrintStudioItem>? after, LTSFolder? folder = null, IEnumerable<string>? files = null) {
		var before = Interlocked.Exchange(ref _ioWatcher, after);
		_ioWatcherProperty.Set(after, false, true);

		if (before != null) {
			_ = Task.Run(async () => {
				await StopBackgroundTasksAsync();
				await before.WatchAsync(null, new string[0], false);
			});
		}

		if (after != null) {
			if (DirectFileDiscovery.Value)
				await after.WatchAsync(folder, files, false);
			else
				_ = Task.Run(() => after.WatchAsync(folder, files, false));
		}
	}

	#endregion

	#region Watcher

	/// <summary>
	/// With no watcher, f runs as a background IO task and is awaited; otherwise it runs inside the
	/// watcher's safe section.
	/// </summary>
	public async Task InSafeSectionAsync(Func<Task> f) =>
		await (_ioWatcher == null
			? BackgroundIOTasks.AddAndWaitUntilFinishedAsync((_, _) => f())
			: _ioWatcher.InSafeSectionAsync(f));

	public void IgnoreChange(String file, EFileChange change) =>
		_ioWatcher?.IgnoreChange(file, change);

	#endregion

	#region Management

	/// <summary>
	/// Registering with the watcher, when there is one, links later changes of the file to this
	/// item.
	/// </summary>
	public async Task AddUserItemAsync(LTSFile file, PrintStudioItem o) {
		await WatcherItems.Source.UIAddAsync(o, null);
		_ioWatcher?.RegisterItem(file, o);
	}

	/// <summary>
	/// The previous popup is removed first, so this core shows only its latest message.
	/// </summary>
	public void ShowMessage(string s) {
		D3DApp.RemovePopup(ref _messageID);
		_messageID = D3DApp.AddPopup(s, 5000);
	}


	/// <summary>
	/// Checks run in order: owning core, press-program group across all plungers of the platform,
	/// material and color across the platform's items, material and color across the plunger's
	/// items, then the item's own MinimalCheck. Any differing existing item rejects the move, so an
	/// empty target passes the comparisons. An automatic move rejects silently.
	/// </summary>
	private bool MovePrintItemTo(PrintStudioPlunger plu, PrintStudioItem item, bool automatic) {
		if (this != plu.Parent.Parent) {
			RunningLog.Instance.WriteLine("Weird, a plunger is assigned to a wrong core");
			return false;
		}

		if (plu.Parent.Plungers.SelectMany(pl => pl.Items).Any(i => !String.Equals(i.PressProgramsGroup.Value, item.PressProgramsGroup.Value, StringComparison.OrdinalIgnoreCase))) {
			if (!automatic)
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMaterialPlatform"));
			return false;
		}

		if (plu.Parent.Items.Any(i => !String.Equals(i.Material.Value, item.Material.Value, StringComparison.OrdinalIgnoreCase))) {
			if (!automatic)
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMaterialPlatformPlunger"));
			return false;
		}

		if (plu.Parent.Items.Any(i => !String.Equals(i.ToothColor.Value, item.ToothColor.Value, StringComparison.OrdinalIgnoreCase))){
			if (!automatic)
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchColorPlatformPlunger"));
			return false;
		}

		if (plu.Items.Any(i => !String.Equals(i.Material.Value, item.Material.Value, StringComparison.OrdinalIgnoreCase))) {
			if (!automatic)
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMaterialPlunger"));
			return false;
		}

		if (plu.Items.Any(i => !String.Equals(i.ToothColor.Value, item.ToothColor.Value, StringComparison.OrdinalIgnoreCase))) {
			if (!automatic)
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchColorPlunger"));
			return false;
		}

		if (item.MinimalCheck())
			return true;
		if (!automatic) ShowMessage(Resources.GetString("PrintStudio_Message_NotReadyPrintItem"));
		return false;
	}

	/// <summary>
	/// Unlike the plunger overload, the platform-wide material check is skipped after import and
	/// the color check depends on MakeColorChecks. A failed MinimalCheck shows no message here.
	/// </summary>
	private bool MovePrintItemTo(PrintStudioPlatform pla, PrintStudioItem item, bool automatic) {
		if (this != pla.Parent) {
			RunningLog.Instance.WriteLine("Weird, a platform is assigned to a wrong core");
			return false;
		}

		foreach (var pl in pla.Plungers) {
			if (pl.Items.Any(i => !String.Equals(i.Material.Value, item.Material.Value, StringComparison.OrdinalIgnoreCase))) {
				if (!automatic)
					ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMaterialPlatformPlunger"));
				return false;
			}

			if (pl.Items.Any(i => !String.Equals(i.ToothColor.Value, item.ToothColor.Value, StringComparison.OrdinalIgnoreCase))){
				if (!automatic)
					ShowMessage(Resources.GetString("PrintStudio_Message_MismatchColorPlatformPlunger"));
				return false;
			}
		}

		if (!AfterImport.Value) {
			if (pla.Items.Any(i => !String.Equals(i.Material.Value, item.Material.Value, StringComparison.OrdinalIgnoreCase))) {
				if (!automatic)
					ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMaterialPlatform"));
				return false;
			}
		}

		if (MakeColorChecks) {
			if (pla.Items.Any(i => !String.Equals(i.ToothColor.Value, item.ToothColor.Value, StringComparison.OrdinalIgnoreCase))) {
				if (!automatic)
					ShowMessage(Resources.GetString("PrintStudio_Message_MismatchColorPlatform"));
				return false;
			}
		}
		return item.MinimalCheck();
	}

	protected override void DisposeManaged() {
		PrintStudioStatics.GetWatchedFolderEventHandler().Remove(AfterWatchedFolderChangedAsync);
		_platformsWatcher.Dispose();
		base.DisposeManaged();
	}

	#endregion

	#region IDispose

	public async Task DisposeAsync() {
		Slicer?.Dispose();
		await ReleaseRenewableResourcesAsync();
	}

	public AsyncEventHandler<object?> OnDisposingAsync => AsyncEventHandler<object?>.Empty;

	#endregion

	public IRelayCommand ClickCmd { get; }

	public ExtendedIOWatcher<PrintStudioItem>? IOWatcher => _ioWatcher;

	/// <summary>
	/// In a non-rectangular layout, multi-teeth items go to the plunger's platform instead.
	/// </summary>
	public async Task<bool> AssignItemAsync(PrintStudioPlunger dst, PrintStudioItem pi, bool automatic = false) {
		if (!Rectangular.Value) {
			if (pi.MultiTeeth.Value) {
				return await AssignItemAsync(dst.Parent, pi, automatic);
			}
		}
		
		// The leading false only aligns the conditions; short-circuiting means AssignAsync runs
		// only after MovePrintItemTo accepts the move.
		if (
			false
			|| !MovePrintItemTo(dst, pi, automatic)
			|| !await pi.AssignAsync()
		) {
			return false;
		}

		await dst.Items.UIAddAsync(pi);
		pi.OwnerPlu.Set(dst, false, true);
		Instance.WatcherFilteredItems.TriggerUpdate();
		// The mass maximum is set only once, from the first assigned item's material.
		if (!dst.MassMaximum.HasValue) {
			dst.MassMaximum.Set(MoldingWTDLPL.Instance.GetMaxWaxWeight4Material(pi.Material.Value), false, true);
		}

		await AssignableItems.WaitOperationsCompletionAsync();

		if (!automatic) {
			await AfterSetupManipulationAsync();
			await OnItemsChangedAsync(false);
		}

		return true;
	}

	/// <summary>
	/// In a non-rectangular layout, a platform accepts only multi-teeth items; this message shows
	/// even for automatic calls.
	/// </summary>
	public async Task<bool> AssignItemAsync(PrintStudioPlatform dst, PrintStudioItem pi, bool automatic = false) {
		if (!Rectangular.Value) {
			if (!pi.MultiTeeth.Value) {
				ShowMessage(Resources.GetString("PrintStudio_Message_MismatchMultiTeethPlatform"));
				return false;
			}
		}

		if (
			false
			|| !MovePrintItemTo(dst, pi, automatic)
			|| !await pi.AssignAsync()
		) {
			return false;
		}
		
		// Files are moved only on platform assignment; the plunger path leaves them in place.
		await MoveFilesAsync(pi, true);

		await dst.Items.UIAddAsync(pi);
		pi.OwnerPla.Set(dst, false, true);
		Instance.WatcherFilteredItems.TriggerUpdate();

		await AssignableItems.WaitOperationsCompletionAsync();

		if (!automatic) {
			await AfterSetupManipulationAsync();
			await OnItemsChangedAsync(false);
		}

		return true;
	}

	public List<PrintStudioItem> EnumItems(bool exceptDirect = false) =>
		Platforms.SelectMany(pla => pla.EnumItems(exceptDirect)).ToList();

	/// <summary>
	/// The mesh handle is cleared first. Every plunger and then every platform is asked to release
	/// the item, and the follow-up steps run once for each one that did. Only platform removal
	/// moves the files back.
	/// </summary>
	public async Task UnassignItemAsync(PrintStudioItem pi, bool automatic) {
		await pi.MeshHandle.SetAsync(default);
		foreach (var plu in Platforms.SelectMany(m => m.Plungers)) {
			if (await plu.UnassignAsync(pi)) {
				await AfterUnassignmentAsync(pi);

				if (!automatic) {
					await AfterSetupManipulationAsync();
					await OnItemsChangedAsync(false);
				}
			}
		}

		foreach (var pla in Platforms) {
			if (await pla.UnassignAsync(pi)) {
				await MoveFilesAsync(pi, false);
				await AfterUnassignmentAsync(pi);

				if (!automatic) {
					await AfterSetupManipulationAsync();
					await OnItemsChangedAsync(false);
				}
			}
		}
	}

	/// <summary>
	/// Both owners are cleared, and an item with a balancing mass is disposed once pending
	/// operations finish.
	/// </summary>
	private async Task AfterUnassignmentAsync(PrintStudioItem pi) {
		pi.OwnerPla.Set(null, false, true);
		pi.OwnerPlu.Set(null, false, true);
		await AssignableItems.WaitOperationsCompletionAsync();

		if (pi.BalancingMass.Value.HasValue) {
			pi.Dispose();
		}
	}

	/// <summary>
	/// Widens the caller's range and never narrows it. For example, with zMin 0, zMax 10, scale 2
	/// and a vertex at z 6, zMax becomes 12.
	/// </summary>
	public void UpdateZRange(RendererBase r, ref float zMin, ref float zMax) {
		var min = zMin;
		var max = zMax;
		var scale = GetInteractiveScaleVector().Z;

		foreach (var v in r.ExtVertices) {
			min = Math.Min(min, v.Position.Z * scale);
			max = Math.Max(max, v.Position.Z * scale);
		}

		zMin = min;
		zMax = max;
	}

	/// <summary>
	/// A platform is shown when components are visible, visible is true, and either no platform is
	/// selected (-1) or it is the selected one.
	/// </summary>
	public async Task RefreshToStyleAsync(bool visible = true) {
		var platformComponentsVisible = DisplayPlatformComponents.Value;

		int pIdx = PlatformIdx.Value;
		var selPla = Platforms.ElementAtOrDefault(pIdx);
		var selPlu = selPla?.SelectedPlunger;

		bool hasPlatform = false;
		foreach (var pla in Platforms) {
			await pla.RefreshToStyleAsync(platformComponentsVisible && visible && (pIdx == -1 || pla == selPla));
			hasPlatform = true;
		}

		foreach (var v in EnumSlicedRenderers()) {
			await v.RefreshToStyle(new Style(visible));
		}

		var r = _outputFinalMesh.Value;
		if (r != null)
			await r.RefreshToStyle(new Style(visible));

		// hasPlatform is true when any platform exists; the 2D plate is hidden while a plunger is
		// selected.
		_platform2d.IsVisible =
			(AssignedItems.Value && platformComponentsVisible && hasPlatform && visible) && selPlu == null;
	}

	/// <summary>
	/// The slider's handler is moved from the old parameter to the new one, so only one parameter
	/// drives slicing.
	/// </summary>
	private void SetSlicePositionParameter(SingleRangeParameter? slicePosition) {
		var before = Interlocked.Exchange(ref _slicePosition, slicePosition);

		if (before != null) {
			before.ValueChangedAsync.Remove(OnSliderValueChanged);
		}

		if (slicePosition == null)
			return;

		slicePosition.ValueChangedAsync.Add(OnSliderValueChanged);

		// The slice distance is the slider value minus 1; for example, a value of 1 gives 0.
		_target.SliceDistance = slicePosition.Value - 1;
	}

}
