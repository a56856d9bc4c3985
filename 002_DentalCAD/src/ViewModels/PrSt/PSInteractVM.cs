/*
 * Drives an interactive print-layout step: platforms, their plungers and the print items on them
 * are laid out, selected, moved, duplicated, deleted and checked through the shared
 * PrintStudioCore.Instance and the 3D view App.Current.D3DMain. The selector list holds (platform,
 * plunger) index pairs. SyncConfigurationAsync rebuilds it, the adapter callback passes the chosen
 * pair to the core, and GoToAsync, CallbackAsync and AfterUndoRedoAsync map clicks and undo back
 * to a list position. Showing the step subscribes every event handler, binds the transform
 * properties to the 3D view and runs a layout. Hiding it removes the same handlers and bindings in
 * the same groups, so the two branches of OnVisibilityChanged must stay in step. Most changes save
 * a named history entry before and after, and ExecuteCoreAsync finishes by uniting geometry and,
 * when no supports step follows, merging platforms.
 */
using Dental.VisLibPP;
using Windows.System;
using Windows.UI;

using Microsoft.UI.Xaml.Media;

using OxyPlot.Series;

using System.Collections.ObjectModel;
using System.Numerics;

using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Popups;

using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Widget;
using Dental.VisLibPP.XMLUtils;

using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.Expands;

namespace Dental.CAD.ViewModels.PrSt;

public partial class PSInteractVM : FlipControlledVMBase<Tuple<int, int>>, IGlobalActionVM {
  /// <summary>
  /// GetPlacement maps an item's PrintOnSurface to these values: true gives OnGround, false gives
  /// Supported, null gives Free, and differing values across the selection give Mixed. SetPlacement
  /// maps them back, and every value other than Supported and OnGround becomes null. GetPlacement
  /// never yields Undefined.
  /// </summary>
  public enum EVerticalPlacement { Undefined = -1, Mixed = 0, Supported = 1, OnGround = 2, Free = 3 }

  /// <summary>
  /// Set by OnConstraintChanged whenever ObjectSelection is entered, to the mode that was active
  /// before it (or to ObjectSelection itself in rectangular mode). CallbackAsync restores it after
  /// a click has picked a platform or plunger.
  /// </summary>
  private D3DApp.EConstraints _previousMode;

  private readonly CollectionWatcher<PrintStudioPlatform> _watcher;
  /// <summary>
  /// Shown in VisibleExpands only while the step is visible and the core is rectangular. It is
  /// unfocused and removed again when the step hides.
  /// </summary>
  private readonly OffsetExpand _expand;


  /// <summary>
  /// Holds references to the items whose mesh renderers were selected at Ctrl+C. Ctrl+V consumes
  /// and clears the list, and every visibility change clears it too, so copied items never survive
  /// leaving the step.
  /// </summary>
  private readonly List<PrintStudioItem> _copiedItems = [];


  /// <summary>
  /// Visible only while the step is shown and the core is rectangular.
  /// </summary>
  private readonly CoordinatesWidget _widget;


  /// <summary>
  /// Handle of the free-editing popup. The old popup is removed before a new one is added, so
  /// repeated toggles show at most one.
  /// </summary>
  private int _messageID;
  /// <summary>
  /// Indications
  /// </summary>
  public readonly ObservableCollection<string> Indications;
  /// <summary>
  /// Selected indication
  /// </summary>
  public readonly UIPropertyC<string> SelectedIndication;
  /// <summary>
  /// Re-executed forward on showing the step and after a history restore, so the orientation
  /// control reflects the current selection.
  /// </summary>
  private readonly TypeCast<PrintStudioItem[], PrintStudioItem.EOrientation> _orientationCast;
  private readonly TypeCast<PrintStudioItem[], EVerticalPlacement> _placementCast;
  private readonly TypeCast<PrintStudioItem[], string> _indicationCast;
  /// <summary>
  /// Handle of the copy/paste count popup, replaced in the same way as _messageID.
  /// </summary>
  private int _interactionMessageID;

  public PSInteractVM() : this(CtorArgs.Default) { }

  /// <summary>
  /// Lays out everything when no platform is selected, otherwise only the selected platform. The
  /// whole-layout branch sets constrained mode on the view model and on every item of every
  /// platform and turns core free editing off. The single-platform branch touches only that
  /// platform's items. Both switch free editing before laying out, and both lay out with enforce
  /// on, so the layout is wrapped in history entries and followed by a collision pass.
  /// </summary>
  private async Task CreateLayoutsAsync(bool simulatedAnnealing) {
    var core = PrintStudioCore.Instance;
    var selPla = SelectedPlatform.Value;
    if (selPla is null) {
      ConstrainedMode.Set(true, false, true, true);
      foreach (var pla in core.Platforms) {
        foreach (var pi in pla.EnumItems()) {
          pi.ConstrainedMode.Set(true, false, true, true);
        }
      }
      core.FreeEditing.Set(false, false, true, true);
      await core.SwitchFreeEditingModeAsync(true, false);
      await LayoutImplAsync(true, simulatedAnnealing);
    } else {
      foreach (var pi in selPla.EnumItems()) {
        pi.ConstrainedMode.Set(true, false, true, true);
      }
      await selPla.SwitchFreeEditingModeAsync(true, false);
      await LayoutImplAsync(selPla, true, simulatedAnnealing);
    }
  }

  /// <summary>
  /// True when no plunger is selected or the core is rectangular. The non-short-circuit | is
  /// harmless for two bools.
  /// </summary>
  internal static bool IsPlatformUsageVisible(PrintStudioPlunger selectedPlunger, bool coreRectangular) {
    return selectedPlunger is null | coreRectangular;
  }

  private void ApplyConstraint(IPropertyByType<D3DApp.EConstraints> e) {
    Constraint.Set(e.ReadonlyValue, false, true, true);
  }

  /// <summary>
  /// Runs on the caller's context. TightLayoutAsync instead pushes the simulated-annealing variant
  /// onto the thread pool.
  /// </summary>
  private async Task LayoutAsync() {
    await CreateLayoutsAsync(false);
  }

  private async Task TightLayoutAsync() {
    await Task.Run(() => CreateLayoutsAsync(true));
  }

  /// <summary>
  /// Core free editing is kept as the inverse of ConstrainedMode. Only entering constrained mode
  /// shows the 10_000 popup, replacing any earlier one. The core mode switch is started on the
  /// thread pool and not awaited, so this returns before it finishes.
  /// </summary>
  private void SwitchConstrainedMode() {
    var core = PrintStudioCore.Instance;
    core.FreeEditing.Set(!ConstrainedMode.Value, false, true, true);
    if (ConstrainedMode.Value) {
      D3DApp.RemovePopup(ref _messageID);
      _messageID = D3DApp.AddPopup(Resources.GetString("PrintStudio_Button_FreeEditing_Popup"), 10_000);
    }
    Task.Run(() => core.SwitchFreeEditingModeAsync(true, true));
  }

  #region Commands

  public IRelayCommand LayoutCmd { get; }
  public IRelayCommand TightLayoutCmd { get; }
  public IRelayCommand SaveCmd { get; }
  public IRelayCommand DuplicatePlatformCmd { get; }
  public IRelayCommand CenterLayoutCmd { get; }
  public IRelayCommand AddPlungerCmd { get; }
  public IRelayCommand SwitchToAutomaticCmd { get; }
  public IRelayCommand SwitchToFileCmd { get; }
  public IRelayCommand SwitchToMetadataCmd { get; }

  public IRelayCommand BalanceCmd { get; }
  #endregion

  /// <summary>
  /// Resets Constraint to GetDefaultConstraint whenever the current mode is not allowed by the
  /// flags. Each block lists modes and the flag combination that forbids them. Default is in every
  /// list, so it is always replaced. The blocks run in order on the possibly updated value.
  /// Example: ItemsInteractionMode true, Rectangular false, Constraint PrintItemRotationAroundZ:
  /// the first two blocks do not apply, and the third (!Rectangular) resets it. Nothing happens in
  /// the default instance or while the extension is hidden.
  /// </summary>
  private void ExitIncompatibleModes() {
    if (IsDefault) return;
    if (!ExtIsVisible.Value) return;

    if (!ItemsInteractionMode.Value) {
      switch (Constraint.Value) {
        case D3DApp.EConstraints.Default:
        case D3DApp.EConstraints.PrintItemClickAlign:
          Constraint.Set(GetDefaultConstraint(), false, true, true);
          break;
      }
    }
    if (!ItemsInteractionMode.Value || Rectangular.Value) {
      switch (Constraint.Value) {
        case D3DApp.EConstraints.Default:
        case D3DApp.EConstraints.DirectInteractionRotation:
        case D3DApp.EConstraints.PrintItemFreeRotation:
        case D3DApp.EConstraints.PrintItemAxisRotation:
          Constraint.Set(GetDefaultConstraint(), false, true, true);
          break;
      }
    }
    if (!ItemsInteractionMode.Value || !Rectangular.Value) {
      switch (Constraint.Value) {
        case D3DApp.EConstraints.Default:
        case D3DApp.EConstraints.DirectInteractionTranslation:
        case D3DApp.EConstraints.PrintItemRotationAroundZ:
          Constraint.Set(GetDefaultConstraint(), false, true, true);
          break;
      }
    }
    if (!ItemFreeModificationMode.Value || !AdvancedModes.Value) {
      switch (Constraint.Value) {
        case D3DApp.EConstraints.Default:
        case D3DApp.EConstraints.PrintItemAddRemoveConnector:
        case D3DApp.EConstraints.PrintItemConnectorPoint:
        case D3DApp.EConstraints.PrintItemPlungerPoint:
          Constraint.Set(GetDefaultConstraint(), false, true, true);
          break;
      }
    }
    if ((!ItemsInteractionMode.Value || !Rectangular.Value) && (!ItemFreeModificationMode.Value || !AdvancedModes.Value)) {
      switch (Constraint.Value) {
        case D3DApp.EConstraints.Default:
        case D3DApp.EConstraints.PrintItemHeightTranslation:
        case D3DApp.EConstraints.PrintItemRadiusTranslation:
        case D3DApp.EConstraints.PrintItemArcRotation:
        case D3DApp.EConstraints.PrintItemPanning:
          Constraint.Set(GetDefaultConstraint(), false, true, true);
          break;
      }
    }
  }

  /// <summary>
  /// Without enforce this only restyles and runs the automatic layout. With enforce it also saves a
  /// "BeforeAutoLayout" entry, if unsaved history exists, so the previous layout can be restored.
  /// It then runs the collision pass, saves "AfterAutoLayout" and selects index 0.
  /// </summary>
  private async Task LayoutImplAsync(bool enforce = false, bool simulatedAnnealing = false) {
    if (enforce && App.Current.MainViewModel.HasUnsavedHistory()) await SaveHistoryAsync("BeforeAutoLayout");
    var core = PrintStudioCore.Instance;
    await core.RefreshToStyleAsync(true);
    await core.AutomaticLayoutAsync(enforce, false, simulatedAnnealing);
    if (enforce) {
      await core.CollideAsync();
      await SaveHistoryAsync("AfterAutoLayout");
      // Index 0 is the overview entry, or the first platform in rectangular mode, whose list has
      // no overview.
      await Adapter.SelectedIndex.SetAsync(0);
    }
  }
  /// <summary>
  /// Same sequence for one platform. The index selected on entry is read before anything runs and
  /// is re-selected after an enforced layout, so the user stays on the same entry.
  /// </summary>
  private async Task LayoutImplAsync(PrintStudioPlatform pla, bool enforce = false, bool simulatedAnnealing = false) {
    var idx = Adapter.SelectedIndex.Value;
    if (enforce && App.Current.MainViewModel.HasUnsavedHistory()) await SaveHistoryAsync("BeforeAutoLayout");
    var core = PrintStudioCore.Instance;
    await core.RefreshToStyleAsync(true);
    await core.AutomaticLayoutAsync(pla, enforce, true, simulatedAnnealing);
    if (enforce) {
      await core.CollideAsync();
    }
    if (enforce) await SaveHistoryAsync("AfterAutoLayout");
    if (enforce) await Adapter.SelectedIndex.SetAsync(idx);
  }
  /// <summary>
  /// Rebuilds the selector pairs first, selects index 0, and then rebuilds the flat Items list, so
  /// both lists describe the same layout.
  /// </summary>
  private async Task OnLayoutChangedAsync() {
    await SyncConfigurationAsync();
    await Adapter.SelectedIndex.SetAsync(0, false);
    await OnItemsChangedAsync();
  }
  /// <summary>
  /// Flattens into this order per platform: the platform, then each plunger followed by that
  /// plunger's items, then the platform's own Items. Example: one platform with plunger P1 holding
  /// a and b, plunger P2 empty, and item c gives [platform, P1, a, b, P2, c].
  /// </summary>
  private async Task OnItemsChangedAsync() {
    var l = new List<IPrintStudioChecked>();
    foreach (var pla in PrintStudioCore.Instance.Platforms) {
      l.Add(pla);
      foreach (var plu in pla.Plungers) {
        l.Add(plu);
        l.AddRange(plu.Items);
      }
      l.AddRange(pla.Items);
    }
    await Items.SyncCollectionAsync(l);
  }

  #region Policies

  public override bool AllowReiteration => true;
  public override bool AllowNoSelection => false;

  /// <summary>
  /// History parameter keys written by CollectParameters and read back in RestoreToolStateAsync.
  /// </summary>
  protected const string TagPlatformIndex = "platformindex";
  private const string TagPlungerIndex = "plungerindex";

  /// <summary>
  /// Builds the selector pairs. (-1,-1) is the overview and exists only outside rectangular mode.
  /// Every platform gets (i,-1), and a plunger gets (i,j) only when it has items. Example, not
  /// rectangular: platform 0 with plunger 0 holding items and plunger 1 empty, and platform 1 with
  /// one plunger holding items, gives [(-1,-1),(0,-1),(0,0),(1,-1),(1,0)].
  /// </summary>
  private async Task SyncConfigurationAsync() {
    var core = PrintStudioCore.Instance;
    var indices = new List<Tuple<int, int>>() { new(-1, -1) };
    if (core.Rectangular.Value) indices.Clear();
    var i = -1;
    foreach (var pla in core.Platforms) {
      ++i;
      var j = -1;
      indices.Add(new Tuple<int, int>(i, j));
      foreach (var plu in pla.Plungers) {
        ++j;
        if (plu.Items.Any()) {
          indices.Add(new Tuple<int, int>(i, j));
        }
      }
    }

    await Adapter.Items.SyncCollectionAsync(indices);
  }
  /// <summary>
  /// Falls back to index 0 when the list has no overview pair, which is the rectangular case.
  /// </summary>
  private Task ToOverviewAsync() {
    var index = Adapter.Items.IndexOf(t => t.Item1 == -1 && t.Item2 == -1);
    return index == -1 ? Adapter.SelectedIndex.SetAsync(0, false) : Adapter.SelectedIndex.SetAsync(index, false);
  }
  /// <summary>
  /// Turns a click in ObjectSelection mode into a selector entry. A platform renderer match ends
  /// the whole scan. A plunger renderer match sets only the platform. A plunger content match sets
  /// both, and an item on the platform sets the platform. The inner breaks leave only the plunger
  /// loop, so later platforms are still scanned and a later match overwrites the result. setJ is
  /// only ever set together with setI, so the early return fires exactly when nothing matched.
  /// </summary>
  private async Task CallbackAsync(HitTestResult args) {
    if (IsDefault) return;
    if (Constraint.Value != D3DApp.EConstraints.ObjectSelection) return;
    var r = args.Renderer;
    if (r is null) return;
    var setI = -1;
    var setJ = -1;
    var core = PrintStudioCore.Instance;
    var i = -1;
    foreach (var pla in core.Platforms) {
      ++i;
      if (pla.MatchRenderer(r)) {
        setI = i;
        break;
      }
      var j = -1;
      foreach (var plu in pla.Plungers) {
        ++j;
        if (plu.MatchRenderer(r)) {
          setI = i;
          break;
        }
        if (plu.MatchContent(r)) {
          setI = i;
          setJ = j;
          break;
        }
      }
      if (pla.Items.Any(pi => pi.MatchRenderer(r))) {
        setI = i;
      }
    }
    if (-1 == setI && -1 == setJ) return;
    // After navigating, the mode active before ObjectSelection comes back and is checked against
    // the current flags.
    await Adapter.SelectedIndex.SetAsync(Adapter.Items.IndexOf(t => t.Item1 == setI && t.Item2 == setJ), false);
    Constraint.Set(_previousMode, false, true, true);
    ExitIncompatibleModes();
  }
  /// <summary>
  /// Rectangular gives ObjectSelection. Otherwise the mode is translation without item interaction
  /// and rotation with it.
  /// </summary>
  private static D3DApp.EConstraints GetDefaultConstraint() {
    var core = PrintStudioCore.Instance;
    return core.Rectangular.Value ? D3DApp.EConstraints.ObjectSelection :
      !core.ItemInteractionMode.Value ? D3DApp.EConstraints.DirectInteractionTranslation :
      D3DApp.EConstraints.DirectInteractionRotation;
  }
  /// <summary>
  /// Saves only when unsaved history exists, so the state before the deletion is kept as its own
  /// entry.
  /// </summary>
  private async Task BeforeItemDeletingAsync() {
    if (App.Current.MainViewModel.HasUnsavedHistory()) await SaveHistoryAsync("DeletingItem");
  }
  /// <summary>
  /// Items is rebuilt before saving, so the list shows the deletion when the entry is written.
  /// </summary>
  private async Task AfterItemDeletedAsync() {
    await OnItemsChangedAsync();
    await SaveHistoryAsync("DeletedItem");
  }
  private async Task BeforeItemDuplicatingAsync() {
    if (App.Current.MainViewModel.HasUnsavedHistory()) await SaveHistoryAsync("DuplicatingItem");
  }
  /// <summary>
  /// After the entry is saved, the 3D selection is cleared.
  /// </summary>
  private async Task AfterItemDuplicatedAsync() {
    await OnItemsChangedAsync();
    await SaveHistoryAsync("DuplicatedItem");
    await App.Current.D3DMain.ClearSelectionAsync();
  }
  /// <summary>
  /// Starts empty and is filled by SyncConfigurationAsync.
  /// </summary>
  protected override ObservableCollection<Tuple<int, int>> GetAdapterDataOnce() {
    return [];
  }
  /// <summary>
  /// A null selection is passed as (-1,-1), the overview.
  /// </summary>
  protected override Task AdapterCallbackImplAsync(Tuple<int, int> selValue, int selIndex) {
    return PrintStudioCore.Instance.InteractWithPlatformPlungerAsync(selValue?.Item1 ?? -1, selValue?.Item2 ?? -1);
  }
  /// <summary>
  /// Shows 1-based numbers. Example: (0,2) is formatted as platform 1, plunger 3. (1,-1) uses the
  /// platform-only text, and (-1,-1) the overview text.
  /// </summary>
  protected override string AdapterText(Tuple<int, int> selValue, int selIndex, int a) {
    var pla = selValue?.Item1 ?? -1;
    var plu = selValue?.Item2 ?? -1;
    return -1 == pla ? Resources.GetString("PrintStudio_Text_PlatformNPlungerN") :
      -1 == plu ? Resources.GetString("PrintStudio_Text_PlatformXPlungerN", pla + 1) :
      Resources.GetString("PrintStudio_Text_PlatformXPlungerY", pla + 1, plu + 1);
  }
  /// <summary>
  /// In rectangular mode the view is the top view, zoomed to 80 / XSizeMM. Example: XSizeMM 160
  /// gives 0.5. The mesh editor callback and five undo/redo providers registered here are removed
  /// one for one in UninitializeAsync, so the two lists must match.
  /// </summary>
  protected override async Task InitializeAsync() {
    await base.InitializeAsync();

    var core = PrintStudioCore.Instance;

    if (PrintStudioCore.Instance.Rectangular.Value) {
      PreferredView = D3DApp.EViewProjection.TopView;
      PreferredZoom = 80.0f / (float)core.XSizeMM.Value;
    } else {
      PreferredView = null;
    }

    SelectMeshViewModelBase.OnSavingObject.Add(MeshEditorCallbackAsync);

    var vm = App.Current.MainViewModel;
    vm.AddUndoRedoProvider(core.UndoRedo4);
    vm.AddUndoRedoProvider(core.UndoRedo5);
    vm.AddUndoRedoProvider(core.UndoRedo7);
    vm.AddUndoRedoProvider(core.UndoRedo8);
    vm.AddUndoRedoProvider(core.UndoRedo9);
  }
  public override Task UninitializeAsync(bool cleanupVisualization) {
    var vm = App.Current.MainViewModel;
    var core = PrintStudioCore.Instance;
    vm.RemoveUndoRedoProvider(core.UndoRedo4);
    vm.RemoveUndoRedoProvider(core.UndoRedo5);
    vm.RemoveUndoRedoProvider(core.UndoRedo7);
    vm.RemoveUndoRedoProvider(core.UndoRedo8);
    vm.RemoveUndoRedoProvider(core.UndoRedo9);
    SelectMeshViewModelBase.OnSavingObject.Remove(MeshEditorCallbackAsync);
    return base.UninitializeAsync(cleanupVisualization);
  }
  public override Style GetStyle(eToolObject o) {
    return PrintStudioCore.Instance.GetStyle(o);
  }
  public override Style GetStyle(RendererBase o) {
    return PrintStudioCore.Instance.GetStyle(o);
  }
  /// <summary>
  /// In rectangular mode, direct interaction ends first, and a confirmation is asked when any item
  /// on any platform has open boundaries. Declining returns false and nothing else runs. Then
  /// analysis is disabled and "Finish" is saved before the geometry is united, so the entry holds
  /// the un-united layout. Platforms are merged only when no step in the sequence has
  /// DisplayInformation "PSSupports".
  /// </summary>
  protected override async Task<bool> ExecuteCoreAsync() {
    var core = PrintStudioCore.Instance;

    if (core.Rectangular.Value) {
      await App.Current.D3DMain.EndDirectInteractionAsync();
      var hasProblem = false;
      foreach (var pla in core.Platforms) {
        foreach (var pi in pla.EnumItems()) {
          if (pi.HasOpenBoundaries.Value) {
            hasProblem = true;
          }
        }
      }
      if (hasProblem) {
        var q = await MainViewModel.ConfirmationDialog(Resources.GetString("Warning_PSInteract_OpenBoundaries_Title"), Resources.GetString("Warning_PSInteract_OpenBoundaries"), new DialogID(0));
        if (!q) return false;
      }
    }

    await core.DisableAnalysisAsync();
    await SaveHistoryAsync("Finish");
    await core.UniteGeometryAsync();
    await core.EndInteractionAsync();
    var hasSupportsStep = StepSequence.Instance.ModuleSteps.Any(s => s.DisplayInformation.Value == "PSSupports");
    if (!hasSupportsStep) {
      await core.MergePlatformsAsync();
    }
    return await base.ExecuteCoreAsync();
  }

  #endregion

  /// <summary>
  /// Maps the core's current platform and plunger back to a list position. ComputeIndex gives -1
  /// when the pair is not listed.
  /// </summary>
  private Task AfterUndoRedoAsync() {
    var core = PrintStudioCore.Instance;
    var index = ComputeIndex(core.PlatformIdx.Value, core.PlungerIdx.Value);
    return Adapter.SelectedIndex.SetAsync(index, false, false);
  }

  /// <summary>
  /// Showing and hiding mirror each other. Every handler, cast and flag set in the show branch is
  /// removed or reset in the hide branch.
  /// </summary>
  public override async Task OnVisibilityChanged(bool show) {
    var core = PrintStudioCore.Instance;

    // A static flag, set before anything else so code running during the switch already sees it.
    PrintStudioCore.InInteractionStep = show;
    App.Current.D3DMain.HideArrows.Set(show, false, true, true);

    // Copied items never carry over into another visit of the step.
    _copiedItems.Clear();

    if (_expand is not null) {
      if (!show) {
        await _expand.Focused.SetAsync(false, false);
        await VisibleExpands.UIRemoveAllAsync((e, _, __) => e == _expand, false);
      } else {
        // The rings parameter is reloaded from the core before the expand is shown, so it reflects
        // the core's value.
        await _ringsH.SetValueAsync(core.RingsHeight.Value, false);
        if (core.Rectangular.Value) {
          await VisibleExpands.UIAddAsync(_expand);
        }
      }
    }

    var target = App.Current.D3DMain;
    if (show) {
      // Warns once on show when no printing material is found, except in Trix4All mode. The step
      // continues after the dialog.
      if (!PrintStudioCore.Trix4AllMode() && core.GetPrintingMaterial() is null)
        await MessageBox.ShowOkAsync(Resources.GetString("PrintingMaterialLPLNotFound_Title"),
          Resources.GetString("PrintingMaterialLPLNotFound"), new DialogID(0));
      // Every existing item renderer is refreshed to flat-only, as imported items are in
      // ResponseAsync.
      foreach (var pla in core.Platforms) {
        foreach (var pi in pla.EnumItems()) {
          await SetRendererAsync(pi);
        }
      }
    }
    core.InteractionMode.Set(show, false, true, true);
    await core.InteractionAnalysis.SetAsync(show, false, true, true);
    // Click, layout, undo/redo and selection handlers. The hide branch removes exactly these.
    if (show) {
      core.LayoutModifiedAsync.Add(OnLayoutChangedAsync);
      PrintStudioItem.ClickAsync.Add(GoToAsync);
      PrintStudioPlunger.ClickAsync.Add(GoToAsync);
      PrintStudioPlatform.ClickAsync.Add(GoToAsync);
      App.Current.MainViewModel.AfterUndoRedoAsync.Add(AfterUndoRedoAsync);
      target.SelectionChangedAsync.Add(RenderersSelectionChangedAsync);
      core.HighlightPreparationAreas();
    } else {
      PrintStudioItem.ClickAsync.Remove(GoToAsync);
      PrintStudioPlunger.ClickAsync.Remove(GoToAsync);
      PrintStudioPlatform.ClickAsync.Remove(GoToAsync);
      core.LayoutModifiedAsync.Remove(OnLayoutChangedAsync);
      App.Current.MainViewModel.AfterUndoRedoAsync.Remove(AfterUndoRedoAsync);
      target.SelectionChangedAsync.Remove(RenderersSelectionChangedAsync);
      core.HidePreparationAreas();
    }

    // The base visibility logic runs after the handlers are in place and before connectors and the
    // 3D constraints change.
    await base.OnVisibilityChanged(show);

    core.ShowConnectors.Set(show, false, true, true);

    // The colours are read here and turned into brushes on the UI thread, because XAML brushes
    // must be created there.
    if (show) {
      Color collidingColor = StyleManager.Instance.GetColor("Builder:Collision:Partial").Cvt();
      Color overhangColor = StyleManager.Instance.GetColor("Builder:Issue:InstablePoints").Cvt();
      Color airBubbleColor = StyleManager.Instance.GetColor("Builder:Issue:AirTraps").Cvt();
      Color preparationColor = StyleManager.Instance.GetColor("Builder:PrintItem:PreparationArea").Cvt();
      Color preparationBackgroundColor = StyleManager.Instance.GetColor("Builder:PrintItem:PreparationAreaBackground1").Cvt();

      await AsyncTasks.RunInUIAsync(() => {
        OverhangsBrush.Set(new SolidColorBrush(overhangColor), false, true, true);
        AirTrapsBrush.Set(new SolidColorBrush(airBubbleColor), false, true, true);
        CollisionBrush.Set(new SolidColorBrush(collidingColor), false, true, true);
        PreparationAreaBrush.Set(new SolidColorBrush(preparationColor), false, true, true);
        PreparationAreaBackground.Set(new SolidColorBrush(preparationBackgroundColor), false, true, true);
      });

      // From here Constraint follows the 3D view's Constraints. Hiding switches this off before
      // resetting the view to Default.
      _constraintsResponse.Switch(target.Constraints);
      target.Constraints.Set(GetDefaultConstraint(), false, true, true);
      // Empty entities are removed before the non-enforced layout, which writes no history
      // entries.
      await core.RemoveEmptyEntitiesAsync(false);
      await LayoutImplAsync();
      // While shown, attached renderers come from the core's plunger lookup. Hiding restores
      // D3DApp.DefaultGetAttachedRenderers.
      D3DApp.GetAttachedRenderersAsync = r => Task.FromResult(
        core.EnumRenderersFromPlunger(r)
        );
      core.BeforeItemDeletingAsync.Add(BeforeItemDeletingAsync);
      core.AfterItemDeletedAsync.Add(AfterItemDeletedAsync);
      core.BeforeItemDuplicatingAsync.Add(BeforeItemDuplicatingAsync);
      core.AfterItemDuplicatedAsync.Add(AfterItemDuplicatedAsync);
      // No "Computed" entry is written while history is being restored, so a restore does not add
      // to history.
      if (!HistoryManager.Instance.IsRestoring)
        await SaveHistoryAsync("Computed");
      await core.EnableAnalysisAsync();
      await OnLayoutChangedAsync();
      // An empty selection sets HasSelection false and clears _selectedItems.
      await RenderersSelectionChangedAsync([]);
      target.EventDispatcher.HitTestResultChangedAsync.Add(CallbackAsync);
      // Same index rule as after layout: index 0, the first platform in rectangular mode,
      // otherwise the overview.
      await Adapter.SelectedIndex.SetAsync(0);
      _widget.IsVisible = core.Rectangular.Value;
    } else {
      // The hit-test handler is removed first, so clicks during teardown do not navigate.
      target.EventDispatcher.HitTestResultChangedAsync.Remove(CallbackAsync);
      await ToOverviewAsync();
      await core.DisableAnalysisAsync();
      core.BeforeItemDeletingAsync.Remove(BeforeItemDeletingAsync);
      core.AfterItemDeletedAsync.Remove(AfterItemDeletedAsync);
      core.BeforeItemDuplicatingAsync.Remove(BeforeItemDuplicatingAsync);
      core.AfterItemDuplicatedAsync.Remove(AfterItemDuplicatedAsync);
      D3DApp.GetAttachedRenderersAsync = D3DApp.DefaultGetAttachedRenderers;
      _constraintsResponse.Switch(null, true);
      // Clears the 3D mode before the items are restyled for leaving and the core's platform and
      // plunger are reset to (-1,-1).
      target.Constraints.Set(D3DApp.EConstraints.Default, false, true, true);
      await core.RefreshToStyleAsync(false);
      await core.InteractWithPlatformPlungerAsync(-1, -1);
      _widget.IsVisible = false;
    }

    if (show) {

      // Each cast links a 3D-view decimal to a view-model double. A null double is written back as
      // 0 for translation and rotation.
      _casts.Add(new TypeCast<decimal, double?>(target.TranslationX, TranslationX,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      _casts.Add(new TypeCast<decimal, double?>(target.TranslationY, TranslationY,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      _casts.Add(new TypeCast<decimal, double?>(target.TranslationZ, TranslationZ,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      _casts.Add(new TypeCast<decimal, double?>(target.RotationX, RotationX,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      _casts.Add(new TypeCast<decimal, double?>(target.RotationY, RotationY,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      _casts.Add(new TypeCast<decimal, double?>(target.RotationZ, RotationZ,
        d => (double)d,
        f => (decimal)f.GetValueOrDefault()));
      // The 3D view stores scaling as a factor and the view model as a percentage. Example: 1.05m
      // shows as 105.0, and a null percentage is written back as 100 × 0.01 = 1.00.
      _casts.Add(new TypeCast<decimal, double?>(target.ScalingX, ScalingX,
        d => (double)d * 100.0,
        f => (decimal)f.GetValueOrDefault(100) * 0.01m));
      _casts.Add(new TypeCast<decimal, double?>(target.ScalingY, ScalingY,
        d => (double)d * 100.0,
        f => (decimal)f.GetValueOrDefault(100) * 0.01m));
      _casts.Add(new TypeCast<decimal, double?>(target.ScalingZ, ScalingZ,
        d => (double)d * 100.0,
        f => (decimal)f.GetValueOrDefault(100) * 0.01m));
      // One-way copies into the 3D view. CanTranslateZ is not forced on below, since
      // _canTranslateZ drives it.
      _casts.Add(new PropertyOneWaySetter<bool>(_canTranslateZ, target.CanTranslateZ));
      _casts.Add(new PropertyOneWaySetter<decimal?>(_scalingMin, target.ScalingMin));
      _casts.Add(new PropertyOneWaySetter<decimal?>(_scalingMax, target.ScalingMax));

      // X and Y translation and every rotation and scaling axis are enabled. Hiding disables all
      // of them, Z translation included, and clears the scaling limits.
      target.CanTranslateX.Set(true, false, true, true);
      target.CanTranslateY.Set(true, false, true, true);
      target.CanRotateX.Set(true, false, true, true);
      target.CanRotateY.Set(true, false, true, true);
      target.CanRotateZ.Set(true, false, true, true);
      target.CanScaleX.Set(true, false, true, true);
      target.CanScaleY.Set(true, false, true, true);
      target.CanScaleZ.Set(true, false, true, true);
    } else {
      // The casts are disposed and the list cleared, because the show branch adds a fresh set each
      // time and would otherwise duplicate bindings.
      foreach (var cast in _casts) {
        cast.Dispose();
      }
      _casts.Clear();

      target.CanTranslateX.Set(false, false, true, true);
      target.CanTranslateY.Set(false, false, true, true);
      target.CanTranslateZ.Set(false, false, true, true);
      target.CanRotateX.Set(false, false, true, true);
      target.CanRotateY.Set(false, false, true, true);
      target.CanRotateZ.Set(false, false, true, true);
      target.CanScaleX.Set(false, false, true, true);
      target.CanScaleY.Set(false, false, true, true);
      target.CanScaleZ.Set(false, false, true, true);
      target.ScalingMin.Set(null, false, true, true);
      target.ScalingMax.Set(null, false, true, true);
    }

    // Runs last, after the casts and selection are in place, so orientation, placement and
    // indication reflect the current selection.
    if (show) {
      _orientationCast.ExecuteForward();
      _placementCast.ExecuteForward();
      _indicationCast.ExecuteForward();
    }
  }

  private void OnItemsInteractionModeChanged(bool enforce, UIPropertyBase<bool> self) {
    ExitIncompatibleModes();
  }

  /// <summary>
  /// Changes made from code or on the default instance are ignored, so only user toggles switch the
  /// mode.
  /// </summary>
  private void OnConstrainedModeChanged(bool enforce, bool fromCode, UIPropertyBase<bool> self) {
    if (IsDefault | fromCode) return;
    SwitchConstrainedMode();
  }

  /// <summary>
  /// Opacity is copied to the core, then every item is restyled so the change is visible.
  /// </summary>
  private async Task OnOpacityChangedAsync(bool enforce, bool code, AsyncUIPropertyBase<float> self) {
    PrintStudioCore.Instance.PrintItemOpacity.Set(self.Value, false, true, true);
    await PrintStudioCore.Instance.RefreshToStyleAsync(true);
  }
  private void OnItemFreeModificationModeChanged(bool enforce, bool code, UIPropertyBase<bool> self) {
    ExitIncompatibleModes();
  }

  /// <summary>
  /// Rings height is copied from the parameter to the core, then the rings are rebuilt.
  /// </summary>
  private async Task OnRingsHeightChangedAsync(IValueParameter a) {
    PrintStudioCore.Instance.RingsHeight.Set(_ringsH.Value, false, true, true);
    await PrintStudioCore.Instance.UpdateRingsAsync();
  }

  /// <summary>
  /// False when no platform is selected.
  /// </summary>
  private bool SelectedPlatformHasMultiTeethItems(ITypeSafeChain c) {
    return SelectedPlatform.ChainValue(c)?.HasMultiTeethItems.ChainValue(c) ?? false;
  }

  /// <summary>
  /// True only outside rectangular mode, in expert mode, when the core's selected platform has
  /// multi-teeth items and no plunger is selected.
  /// </summary>
  private bool ComputeCanAddPlunger(ITypeSafeChain c) {
    var core = PrintStudioCore.Instance;
    return !Rectangular.ChainValue(c) && ExpertMode.ChainValue(c) && (core.SelectedPlatformProperty.ChainValue(c)?.HasMultiTeethItems.ChainValue(c) ?? false) && core.SelectedPlungerProperty.ChainValue(c) is null;
  }

  /// <summary>
  /// 0 when no platform is selected or its usage is null. The same pattern holds for the
  /// neighbouring usage, capacity and ingot getters.
  /// </summary>
  private float SelectedPlatformUsage(ITypeSafeChain c) {
    return SelectedPlatform.ChainValue(c)?.TotalExactMassUsage.ChainValueOrNull(c) ?? 0;
  }

  private float SelectedPlatformMassMaximum(ITypeSafeChain c) {
    return SelectedPlatform.ChainValue(c)?.MassMaximum.ChainValue(c) ?? 0;
  }

  private int SelectedPlatformExtraIngots(ITypeSafeChain c) {
    return SelectedPlatform.ChainValue(c)?.ExtraIngots.ChainValue(c) ?? 0;
  }

  private float SelectedPlungerUsage(ITypeSafeChain c) {
    return SelectedPlunger.ChainValue(c)?.ExactMassUsage.ChainValueOrNull(c) ?? 0;
  }

  /// <summary>
  /// Unlike the platform getter this stays null. MassMaximumOrZero turns null into 0 later.
  /// </summary>
  private float? SelectedPlungerMassMaximum(ITypeSafeChain c) {
    return SelectedPlunger.ChainValue(c)?.MassMaximum.ChainValue(c);
  }

  /// <summary>
  /// Saves a user-requested history entry.
  /// </summary>
  private Task UserSaveAsync() => SaveHistoryAsync("UserSave");

  /// <summary>
  /// True selects the connector upper point text and tooltip, false the radius translation ones.
  /// </summary>
  internal static string RadiusButtonTextOf(bool a) => Resources.GetString(a ? "PrintStudio_Button_ConnectorUpperPoint" : "PrintStudio_Button_RadiusTranslation");
  internal static string RadiusButtonTooltipOf(bool a) => Resources.GetString(a ? "PrintStudio_Button_ConnectorUpperPoint_Tooltip" : "PrintStudio_Button_RadiusTranslation_Tooltip");
  /// <summary>
  /// Radius button text
  /// </summary>
  public readonly UIPropertyC<string> RadiusButtonText;
  /// <summary>
  /// Radius button tooltip
  /// </summary>
  public readonly UIPropertyC<string> RadiusButtonTooltip;
  /// <summary>
  /// Radius button icon
  /// </summary>
  public readonly UIPropertyC<string> RadiusButtonIcon;
  private readonly string _rbIcon1;
  private readonly string _rbIcon2;
  /// <summary>
  /// True selects _rbIcon1, false _rbIcon2.
  /// </summary>
  private string RadiusButtonIconOf(bool a) => a ? _rbIcon1 : _rbIcon2;

  private ObservableCollection<string> GetIndications() => Indications;

  /// <summary>
  /// Constraint
  /// </summary>
  public readonly UIPropertyS<D3DApp.EConstraints> Constraint;
  /// <summary>
  /// Interaction mode
  /// </summary>
  public readonly UIPropertyS<bool> ItemsInteractionMode;
  private readonly Property<bool> _freeMode;
  /// <summary>
  /// Constrained mode.
  /// </summary>
  public readonly UIPropertyS<bool> ConstrainedMode;
  /// <summary>
  /// Item free modification mode.
  /// </summary>
  public readonly UIPropertyS<bool> ItemFreeModificationMode;
  /// <summary>
  /// Connectors interaction mode.
  /// </summary>
  public readonly UIPropertyS<bool> ConnectorsInteractionMode;
  /// <summary>
  /// Whether plunger usage should be visible.
  /// </summary>
  public readonly UIPropertyS<bool> PlungerUsageVisible;
  /// <summary>
  /// Plunger usage.
  /// </summary>
  public readonly UIPropertyS<float> PlungerUsage;
  /// <summary>
  /// Plunger capacity.
  /// </summary>
  public readonly UIPropertyS<float> PlungerCapacity;
  /// <summary>
  /// Plunger usage state.
  /// </summary>
  public readonly UIPropertyS<EState> PlungerUsageState;
  /// <summary>
  /// Plunger usage text.
  /// </summary>
  public readonly UIPropertyC<string> PlungerUsageText;
  /// <summary>
  /// Plunger usage help.
  /// </summary>
  public readonly UIPropertyC<string> PlungerUsageHelp;
  /// <summary>
  /// Whether platform usage should be visible.
  /// </summary>
  public readonly UIPropertyS<bool> PlatformUsageVisible;
  /// <summary>
  /// Platform usage.
  /// </summary>
  public readonly UIPropertyS<float> PlatformUsage;
  /// <summary>
  /// Platform capacity.
  /// </summary>
  public readonly UIPropertyS<float> PlatformCapacity;
  /// <summary>
  /// Platform usage state.
  /// </summary>
  public readonly UIPropertyS<EState> PlatformUsageState;
  /// <summary>
  /// Platform usage text.
  /// </summary>
  public readonly UIPropertyC<string> PlatformUsageText;
  /// <summary>
  /// Platform usage help.
  /// </summary>
  public readonly UIPropertyC<string> PlatformUsageHelp;
  /// <summary>
  /// Rectangular.
  /// </summary>
  public readonly UIPropertyS<bool> Rectangular;
  /// <summary>
  /// Whether advanced layout configurations (only equidistant) are enabled.
  /// </summary>
  public readonly UIPropertyS<bool> IsAdvancedLayoutEnabled;
  /// <summary>
  /// Brush of highlightning points
  /// </summary>
  public readonly UIPropertyC<Brush> OverhangsBrush;
  /// <summary>
  /// Brush of highlightning points
  /// </summary>
  public readonly UIPropertyC<Brush> AirTrapsBrush;
  /// <summary>
  /// Brush of highlightning of partial colisions.
  /// </summary>
  public readonly UIPropertyC<Brush> CollisionBrush;
  /// <summary>
  /// Brush of highlightning of preparation areas.
  /// </summary>
  public readonly UIPropertyC<Brush> PreparationAreaBrush;
  /// <summary>
  /// Preparation area background
  /// </summary>
  public readonly UIPropertyC<Brush> PreparationAreaBackground;
  /// <summary>
  /// Selected platform
  /// </summary>
  public readonly Property<PrintStudioPlatform> SelectedPlatform;
  /// <summary>
  /// Selected plunger
  /// </summary>
  public readonly Property<PrintStudioPlunger> SelectedPlunger;
  /// <summary>
  /// Advanced mode
  /// </summary>
  public readonly Property<bool> AdvancedModes;
  /// <summary>
  /// Toggle constraints.
  /// </summary>
  public readonly UIPropertyS<bool> ToggleConstraints;
  /// <summary>
  /// Show advanced interaction panel.
  /// </summary>
  public readonly UIPropertyS<bool> ShowAdvancedInteraction;

  #region Primitives and basic visibility rules

  #region Interaction with items

  /// <summary>
  /// Items
  /// </summary>
  public readonly ObservableCollection<IPrintStudioChecked> Items;
  /// <summary>
  /// Filtered items
  /// </summary>
  public readonly FilteredObservableCollection<IPrintStudioChecked> FilteredItems;

  /// <summary>
  /// Whether we are at root of the approach horiezontal tree
  /// </summary>
  public readonly UIPropertyS<bool> AtRoot;
  /// <summary>
  /// Whether we allow item height adjustment
  /// </summary>
  public readonly UIPropertyS<bool> CanAdjustHeight;
  /// <summary>
  /// Whether we allow item height or rotation.
  /// </summary>
  public readonly UIPropertyS<bool> ItemsPlusInteractionMode;
  /// <summary>
  /// Whether there's a selection.
  /// </summary>
  public readonly UIPropertyS<bool> HasSelection;
  /// <summary>
  /// Whether we allow items radius or angle adjustment
  /// </summary>
  public readonly UIPropertyS<bool> CanAdjustRadiusAndAngle;
  /// <summary>
  /// Whether we allow revolving the selected item around global Z axis.
  /// </summary>
  public readonly UIPropertyS<bool> CanPan;
  /// <summary>
  /// Avoid platform's seam line
  /// </summary>
  public readonly UIPropertyS<bool> AvoidSeamLine;
  /// <summary>
  /// Whether avoid seam line toggle button is visible.
  /// </summary>
  public readonly UIPropertyS<bool> AvoidSeamLineVisible;
  /// <summary>
  /// Placement of item
  /// </summary>
  public readonly UIPropertyS<EVerticalPlacement> Placement;
  /// <summary>
  /// Upper point mode toggled
  /// </summary>
  public readonly Property<bool> UpperPointMode;
  /// <summary>
  /// Whether constraint primary button is main
  /// </summary>
  public readonly UIPropertyS<bool> CoreChanges;
  /// <summary>
  /// The opacity used to render print items
  /// </summary>
  public readonly AsyncUIPropertyS<float> Opacity;
  /// <summary>
  /// Whether automatic oritenation should be performed
  /// </summary>
  public readonly UIPropertyS<bool> AutoOrient;
  /// <summary>
  /// Whether rings height parameter should be visible.
  /// </summary>
  public readonly UIPropertyS<bool> ShowRingsParameters;
  /// <summary>
  /// Whether multi-teethitem interaction mode.
  /// </summary>
  public readonly UIPropertyS<bool> MultiTeethItemsInteractionMode;
  /// <summary>
  /// Whether free rotation around axis is enabled.
  /// </summary>
  public readonly UIPropertyS<bool> CanRotateAroundAxis;
  /// <summary>
  /// Simple or slave-master theory (MultiTeethItemsInteractionMode, ExpertMode = false)
  /// </summary>
  public readonly UIPropertyS<bool> GuidedMultiTeethItemsInteractionMode;
  /// <summary>
  /// Expert or classic theory (MultiTeethItemsInteractionMode, ExpertMode = true)
  /// </summary>
  public readonly UIPropertyS<bool> ExpertMultiTeethItemsInteractionMode;
  /// <summary>
  /// Double load mixed or pure master-master on two platforms in multiteeth mode.
  /// </summary>
  public readonly UIPropertyS<bool> DoubleLoadOnPlatforms;
  /// <summary>
  /// Triple or full pmaster-master on more then two platforms in multiteeth mode.
  /// </summary>
  public readonly UIPropertyS<bool> TripleOrMoreLoadOnPlatforms;
  /// <summary>
  /// Whether any item has their seam line crossed.
  /// </summary>
  public readonly UIPropertyS<bool> IsSeamLineCrossed;
  /// <summary>
  /// Lower point text
  /// </summary>
  public readonly UIPropertyC<string> LowerPointText;
  /// <summary>
  /// Lower point help
  /// </summary>
  public readonly UIPropertyC<string> LowerPointHelp;
  /// <summary>
  /// Lower point icon
  /// </summary>
  public readonly UIPropertyC<string> LowerPointIcon;
  /// <summary>
  /// Whether expert single-tooth items interaction rules apply
  /// </summary>
  public readonly UIPropertyS<bool> ExpertSingleToothItemsInteractionMode;
  /// <summary>
  /// Whether we allow adding extra plungers
  /// </summary>
  public readonly UIPropertyS<bool> CanAddPlunger;
  /// <summary>
  /// Orientation to be displayed by the item orientation segmented control
  /// </summary>
  public readonly UIPropertyC<string> ItemsOrientationTitleKey;
  /// <summary>
  /// Orientation to be displayed by the item orientation segmented control
  /// </summary>
  public readonly UIPropertyS<PrintStudioItem.EOrientation> SelectedOrientation;
  /// <summary>
  /// Vertical placement to be displayed by the item orientation segmented control
  /// </summary>
  public readonly UIPropertyC<string> ItemsPlacementTitleKey;
  /// <summary>
  /// Whether the item oritenation per items should be shown.
  /// </summary>
  public readonly UIPropertyS<bool> ShowOrientationPerItems;
  /// <summary>
  /// Platform 1 imbalanced
  /// </summary>
  public readonly UIPropertyS<bool> Platform1Imbalanced;
  /// <summary>
  /// Platform 2 imbalanced
  /// </summary>
  public readonly UIPropertyS<bool> Platform2Imbalanced;
  /// <summary>
  /// Filled by RenderersSelectionChangedAsync only in rectangular mode, and null otherwise or when
  /// no item is selected. Indication, orientation and placement edits apply to it, and a null or
  /// empty value means "defaults for new imports".
  /// </summary>
  private readonly PropertyA<PrintStudioItem> _selectedItems;
  #endregion

  /// <summary>
  /// Watches the 3D view's Constraints only while the step is shown.
  /// </summary>
  private readonly ChangeResponse<D3DApp.EConstraints> _constraintsResponse;
  #endregion

  private readonly SingleRangeParameter _ringsH;

  /// <summary>
  /// Bound to the 3D view through _casts only while the step is visible.
  /// </summary>
  public readonly UIPropertyN<double> TranslationX;
  public readonly UIPropertyN<double> TranslationY;
  public readonly UIPropertyN<double> TranslationZ;
  public readonly UIPropertyN<double> RotationX;
  public readonly UIPropertyN<double> RotationY;
  public readonly UIPropertyN<double> RotationZ;
  public readonly UIPropertyN<double> ScalingX;
  public readonly UIPropertyN<double> ScalingY;
  public readonly UIPropertyN<double> ScalingZ;
  public readonly UIPropertyS<bool> InDirectInteraction;
  /// <summary>
  /// Holds the bindings created on show. They are disposed and cleared on hide.
  /// </summary>
  private readonly List<ITypeCast> _casts = [];
  private readonly Property<bool> _canTranslateZ;
  private readonly Property<decimal?> _scalingMin;
  private readonly Property<decimal?> _scalingMax;

  #region Validation

  /// <summary>
  /// Passes straight through when entities were preselected, or when none of the five core issue
  /// flags is set. Otherwise it builds a message from resource keys prefixed by GetVMPrefix: the
  /// text, one line per issue, then the question, and returns the user's answer. Example: air
  /// bubbles and bad connectors give the text, two issue lines and the question.
  /// </summary>
  protected override Task<bool> ValidateAsync() {
    var core = PrintStudioCore.Instance;
    if (core.PreselectedEntities.Value) return Task.FromResult(true);
    var airBubbles = core.AirBubblesDetected.Value;
    var collision = core.CollisionsDetected.Value;
    var partialCollisions = core.PartialCollisionsDetected.Value;
    var badConnectorDetected = core.BadConnectorDetected.Value;
    var isPlungerCollisionDetected = core.PlungerCollisionsDetected.Value;

    if (!airBubbles && !collision && !isPlungerCollisionDetected && !partialCollisions && !badConnectorDetected) return Task.FromResult(true);

    var title = Resources.GetString("Validation_" + GetVMPrefix() + "_Title");
    var text = Resources.GetString("Validation_" + GetVMPrefix() + "_Text");

    if (airBubbles) {
      text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_AirBubbles");
    }
    if (collision) {
      text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_SafetyMarginItems");
    }
    if (partialCollisions) {
      text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_SafetyMarginMuffle");
    }
    if (badConnectorDetected) {
      text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_BadConnectors");
    }
    if (isPlungerCollisionDetected) {
      text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Issue_BadPlungers");
    }
    text += "\r\n" + Resources.GetString("Validation_" + GetVMPrefix() + "_Question");
    return MainViewModel.ConfirmationDialog(title, text, new DialogID(0));
  }

  #endregion

  #region Drag and Drop

  /// <summary>
  /// The per-item callback does nothing, and the whole batch is handled in ResponseAsync. Matrices
  /// follow GetMatrices.
  /// </summary>
  public override Task DragNDropAsync(List<LTSFile> files) {
    return PrintStudioCore.Instance.AddFilesAsync(files, item => Task.CompletedTask, ResponseAsync, GetMatrices(files.Count));
  }

  #endregion

  #region Layout events

  /// <summary>
  /// Every imported item goes onto the first platform. Without any platform the user is informed
  /// and nothing is added.
  /// </summary>
  private async Task ResponseAsync(List<PrintStudioItem> items) {

    var core = PrintStudioCore.Instance;
    var pla = core.Platforms.FirstOrDefault();

    if (pla is null) {
      await MainViewModel.InformationDialog(Resources.GetString("Warning_PS_NoPlatform_Title"), Resources.GetString("Warning_PS_NoPlatform"), new DialogID(0));
      return;
    }

    // The progress region is sized for the items plus two steps.
    using var progress = new ProgressRegion(items.Count + 2);
    foreach (var item in items) {
      // Each item inherits the core's vertical placement and the current orientation choice. It is
      // marked new and not skipped, then analysed, given a collider, rendered flat and shown with
      // its preparation area.
      item.PrintOnSurface.Set(core.PrintOnSurface.Value, false, true, true);
      item.NewItem.Set(true, false, true, true);
      item.SkipItem.Set(false, false, true, true);
      item.Orientation.Set(SelectedOrientation.Value, false, true, true);
      await core.AssignItemAsync(pla, item, true);
      await item.AnalysisIsPerformed.SetAsync(true, false, true, true);
      await core.ComputeColliderAsync(item);
      await SetRendererAsync(item);
      await item.ComputePreparationAreaAsync();
      item.HighlightPreparationAreas();
      progress.Increment();
    }
    // An enforced layout of everything follows. In rectangular mode the core is then pointed at
    // platform 0 rather than the current selector entry, before "Imported" is saved and Items is
    // rebuilt.
    await core.AutomaticLayoutAsync(true, true, false);
    progress.Increment();
    var selValue = Adapter.SelectedItem.Value;
    if (core.Rectangular.Value) selValue = new Tuple<int, int>(0, -1);
    await core.InteractWithPlatformPlungerAsync(selValue?.Item1 ?? -1, selValue?.Item2 ?? -1);
    await SaveHistoryAsync("Imported");
    await OnItemsChangedAsync();
  }

  #endregion

  #region Rendering

  /// <summary>
  /// A null mesh handle is skipped. An existing renderer is reused, otherwise one is created from
  /// the handle. Renderers are set flat-only and their vertex buffer is refreshed.
  /// </summary>
  private static async Task SetRendererAsync(PrintStudioItem pi) {
    var h = pi.MeshHandle.Value;
    if (h.IsNull()) return;
    var r = await App.Current.D3DMain.FetchObjectAsync(h);
    r ??= await App.Current.D3DMain.UpdateRendererDataAsync(h);
    if (r is null) return;
    r.FlatOnly = true;
    r.UpdateVertexBuffer(false, true);
  }

  #endregion

  #region Navigation

  public override bool ManagesPivotPoint() => true;

  /// <summary>
  /// The numbers on the clicked entity are 1-based text, and a missing one becomes 0 and so -1. An
  /// entity without an item number is a platform or plunger, and it selects the platform entry
  /// (plunger -1). Example: PlatformNr "2", PlungerNr "1", ItemNr "3" gives (1,0).
  /// </summary>
  private async Task GoToAsync(IPrintStudioChecked selection) {
    if (selection is null) return;
    var pla = selection.PlatformNr.Value.AsInt().GetValueOrDefault() - 1;
    var plu = selection.PlungerNr.Value.AsInt().GetValueOrDefault() - 1;
    if (string.IsNullOrEmpty(selection.ItemNr.Value)) plu = -1;
    var ind = ComputeIndex(pla, plu);
    await Adapter.SelectedIndex.SetAsync(ind, false);
  }

  /// <summary>
  /// Returns the last position whose pair matches, or -1. SyncConfigurationAsync never lists a pair
  /// twice, so this is the only match.
  /// </summary>
  private int ComputeIndex(int pla, int plu) {
    var sel = new Tuple<int, int>(pla, plu);
    int ind = -1;
    for (var i = 0; i < Adapter.Items.Count; i++) {
      var o = Adapter.Items[i];
      if (sel.Item1 == o.Item1 && sel.Item2 == o.Item2) {
        ind = i;
      }
    }
    return ind;
  }
  #endregion


  #region Renderers

  /// <summary>
  /// HasSelection tracks any renderer selection. Outside rectangular mode, or when none of the
  /// selected renderers is an item, _selectedItems is cleared.
  /// </summary>
  private Task RenderersSelectionChangedAsync(RendererBase[] newSelection) {
    HasSelection.Set(newSelection.Any(), false, true, true);
    var core = PrintStudioCore.Instance;
    if (!core.Rectangular.Value) {
      _selectedItems.Set(null);
      return Task.CompletedTask;
    }
    var mr = core.EnumerateItemsOf(newSelection).ToArray();
    if (!mr.Any()) {
      _selectedItems.Set(null);
      return Task.CompletedTask;
    }
    _selectedItems.Set(mr);
    return Task.CompletedTask;
  }


  #endregion

  #region Mesh editing

  /// <summary>
  /// After a mesh is saved in the editor, every item using that mesh handle reloads its geometry
  /// from its source path. The load is shifted by the negated original centre and uses the original
  /// or actual scaling. Items without a renderer and balancing masses are skipped.
  /// </summary>
  private async Task MeshEditorCallbackAsync(eDentalObject args) {
    var core = PrintStudioCore.Instance;
    var plas = core.Platforms.ToArray();
    foreach (var pla in plas) {
      foreach (var pi in pla.EnumItems()) {
        if (args != pi.MeshHandle.Value) continue;
        var r = pi.MeshRenderer;
        if (r is null) continue;
        if (pi.BalancingMass.Value is not null) continue;
        await r.ReloadGeometryAsync(pi.FullSourcePath, -pi.OriginalCenter.Value, pi.OriginalOrActualScaling, true);
      }
    }
  }

  #endregion

  public override bool ProcessKey(VirtualKey k, bool ctrl) {
    var core = PrintStudioCore.Instance;
    var target = App.Current.D3DMain;

    // Collects the items whose mesh renderer is selected and deletes them without awaiting. Delete
    // is always reported as handled, even with nothing selected, so the base never sees it.
    if ((k) == VirtualKey.Delete) {
      var items = core.EnumItems();
      var rs = target.SelectedObjects.ToArray();
      var deletedItems = new List<PrintStudioItem>();
      foreach (var item in items) {
        var r = item.MeshRenderer;
        if (r is null) continue;
        if (rs.Contains(r)) {
          deletedItems.Add(item);
        }
      }
      if (deletedItems.Any())
        Task.Run(async () => {
          await core.DeletePrintItemsFromRendererAsync(deletedItems);
        });
      return true;
    } else if (k == VirtualKey.Escape) {
      Constraint.Set(D3DApp.EConstraints.ObjectSelection, false, true, true);
      Task.Run(async () => {
        await target.ClearSelectionAsync();
      });
      return true;
    } else if (ctrl) {
      switch (k) {

        // Selects the mesh renderers of every item in the core.
        case VirtualKey.A: {
            var items = core.EnumItems();
            var rs = items.Select((PrintStudioItem item) => item.MeshRenderer);
            Task.Run(async () => await target.SetSelectionAsync(rs));
            return true;
          }
        // Stores references to the selected items, not copies, and shows their count. An empty
        // selection stores an empty list.
        case VirtualKey.C: {
            var items = core.EnumItems();
            var rs = target.SelectedObjects.ToArray();
            _copiedItems.Clear();
            foreach (var item in items) {
              var r = item.MeshRenderer;
              if (r is null) continue;
              if (rs.Contains(r)) {
                _copiedItems.Add(item);
              }
            }
            D3DApp.RemovePopup(ref _interactionMessageID);
            _interactionMessageID = D3DApp.AddPopup(Resources.GetString("PSInteract_CopiedItems", _copiedItems.Count), 3000);
            return true;
          }
        // The list is taken and cleared first, so a second Ctrl+V pastes nothing until the next
        // Ctrl+C. The duplication runs on the thread pool, and the popup shows after it finishes.
        case VirtualKey.V: {
            var itemsToCopy = _copiedItems.ToList();
            _copiedItems.Clear();
            if (itemsToCopy.Any()) {
              Task.Run(async () => {
                await core.DuplicateItemsForInteractionAsync(itemsToCopy);
                D3DApp.RemovePopup(ref _interactionMessageID);
                _interactionMessageID = D3DApp.AddPopup(Resources.GetString("PSInteract_PastedItems", itemsToCopy.Count), 3000);
              });
            }
            return true;
          }

      }
    }
    // Any other key falls through to the base handling.
    return base.ProcessKey(k, ctrl);
  }

  #region History

  /// <summary>
  /// No selection is stored as (-1,-1).
  /// </summary>
  protected Dictionary<string, object> CollectParameters() {
    var l = Adapter.SelectedItem.Value ?? new Tuple<int, int>(-1, -1);
    return new Dictionary<string, object> {
      { TagPlatformIndex, l.Item1 },
      { TagPlungerIndex, l.Item2 }
    };
  }

  /// <summary>
  /// Missing or unparsable parameters default to -1. A non-enforced layout runs before the entry is
  /// selected, which writes no new history. Rectangular mode always returns to (0,-1), since that
  /// list has no overview. IndexOf may return -1 when the pair is no longer listed.
  /// </summary>
  protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e) {
    await base.RestoreToolStateAsync(e);
    e.ParseSafely(TagPlatformIndex, out int pla, -1, Conversions.AsInt);
    e.ParseSafely(TagPlungerIndex, out int plu, -1, Conversions.AsInt);
    await LayoutImplAsync();
    if (PrintStudioCore.Instance.Rectangular.Value) {
      pla = 0;
      plu = -1;
    }
    await Adapter.SelectedIndex.SetAsync(Adapter.Items.IndexOf(t => t.Item1 == pla && t.Item2 == plu));
    _orientationCast.ExecuteForward();
    _placementCast.ExecuteForward();
    _indicationCast.ExecuteForward();
  }

  /// <summary>
  /// Stores evt as given. SaveHistoryAsync instead builds "HistoryItem_" + GetVMPrefix() + "_" +
  /// evt, so "Finish" becomes "HistoryItem_&lt;prefix&gt;_Finish".
  /// </summary>
  public override Task SaveMostRecentStateAsync(string evt) {
    return Dental.CAD.History.HistoryManager.AddHistoryItemAsync(this, evt, CollectParameters());
  }
  public Task SaveHistoryAsync(string evt) {
    return Dental.CAD.History.HistoryManager.AddHistoryItemAsync(
      this,
      "HistoryItem_" + GetVMPrefix() + "_" + evt,
      CollectParameters()
      );
  }

  #endregion
  /// <summary>
  /// Global action visible.
  /// </summary>
  public UIPropertyS<bool> DisplayGlobalAction { get; }
  /// <summary>
  /// Global action label.
  /// </summary>
  public UIPropertyC<string> GlobalActionLabel { get; }
  /// <summary>
  /// Global action button caption.
  /// </summary>
  public UIPropertyC<string> GlobalActionButtonCaption { get; }
  /// <summary>
  /// Global action button help.
  /// </summary>
  public UIPropertyC<string> GlobalActionButtonHelp { get; }
  /// <summary>
  /// Global action menu caption.
  /// </summary>
  public string GlobalActionMenuCaption => "Menu_AddPrintItem_Content";

  /// <summary>
  /// Only supported geometry extensions can be picked. Cancelling, or picking nothing, returns
  /// without changes.
  /// </summary>
  public async Task GlobalActionAsync() {
    var core = PrintStudioCore.Instance;
    var files = await DataStorage.PickFilesAsync(new DialogID(0), null, GeometryManager.EnumSupportedExtensions().ToArray(), PickerViewMode.List, PickerLocationId.ComputerFolder, "PrintStudioImportId");
    if (!files.Any()) return;
    await core.AddFilesAsync(files.ToList(), item => Task.CompletedTask, ResponseAsync, GetMatrices(files.Count));
  }

  /// <summary>
  /// Automatic orientation passes null. Any other choice passes one identity matrix per file, so 3
  /// files give three identity matrices.
  /// </summary>
  private List<Matrix4x4> GetMatrices(int size) {
    return PrintStudioCore.Instance.ItemsOrientation.Value == PrintStudioItem.EOrientation.Automatic ? null :
      Enumerable.Range(0, size).Select(m => Matrix4x4.Identity).ToList();
  }

  /// <summary>
  /// Ringsh parameter.
  /// </summary>
  public IValueParameter[] RingsParameters => [_ringsH];
  /// <summary>
  /// Command to perform direct commit.
  /// </summary>
  public IRelayCommand CommitChangesCmd { get; }
  /// <summary>
  /// Command to perform direct revert.
  /// </summary>
  public IRelayCommand RevertChangesCmd { get; }
  /// <summary>
  /// Commit changes.
  /// </summary>
  private async Task CommitChangesAsync() {
    await App.Current.D3DMain.CommitDirectInteractionAsync();
  }
  /// <summary>
  /// Revert changes.
  /// </summary>
  private async Task RevertChangesAsync() {
    await App.Current.D3DMain.RevertDirectInteractionAsync();
  }
  /// <summary>
  /// Delete items because user pressed trashcan
  /// </summary>
  public IRelayCommand DeleteItemsCmd { get; }
  /// <summary>
  /// Delete items because user pressed trashcan
  /// </summary>
  public async Task DeleteItemsImplAsync() {
    // Deletes the items behind the 3D view's selected renderers, converted by the core. The Delete
    // key instead matches each item's MeshRenderer.
    var target = App.Current.D3DMain;
    var selectedRs = target.SelectedRenderers.Value;
    var core = PrintStudioCore.Instance;
    var selectedPIs = core.Convert(selectedRs).ToList();
    await core.DeletePrintItemsFromRendererAsync(selectedPIs);
  }
  public IRelayCommand DuplicateItemsCmd { get; }
  /// <summary>
  /// Duplicate the selected items
  /// </summary>
  public async Task DuplicateItemsImplAsync() {
    var target = App.Current.D3DMain;
    var selectedRs = target.SelectedRenderers.Value;
    var core = PrintStudioCore.Instance;
    var selectedPIs = core.Convert(selectedRs).ToList();
    await core.DuplicateItemsForInteractionAsync(selectedPIs);
  }
  public IRelayCommand AlignLeftCmd { get; }
  public IRelayCommand AlignRightCmd { get; }
  public IRelayCommand AlignMiddleCmd { get; }
  public IRelayCommand AlignTopCmd { get; }
  public IRelayCommand AlignBottomCmd { get; }
  public IRelayCommand AlignCenterCmd { get; }
  public IRelayCommand SpreadHorizontallyCmd { get; }
  public IRelayCommand SpreadVerticallyCmd { get; }

  /// <summary>
  /// Without a selected platform nothing is balanced.
  /// </summary>
  public async Task BalanceImplAsync() {
    var pla = PrintStudioCore.Instance.SelectedPlatformProperty.Value;
    if (pla is null) return;
    await pla.BalanceImplAsync(true);
  }

  #region Automatic Layout

  /// <summary>
  /// Direct interaction is ended before the platforms are moved and restarted afterwards. A
  /// collision pass runs before "Centered" is saved, so the entry includes the updated collision
  /// state.
  /// </summary>
  private async Task CenterLayoutImplAsync() {
    var core = PrintStudioCore.Instance;
    await App.Current.D3DMain.EndDirectInteractionAsync();
    foreach (var pla in core.Platforms.Source) {
      pla.CenterLayout();
    }
    await core.CollideAsync();
    await SaveHistoryAsync("Centered");
    App.Current.D3DMain.StartDirectInteraction();
  }
  /// <summary>
  /// "AddingExtraPlunger" is always saved. "AddedExtraPlunger" and the restyle follow only when the
  /// platform reports success.
  /// </summary>
  private async Task AddPlungerImplAsync() {
    var core = PrintStudioCore.Instance;
    var pla = core.SelectedPlatformProperty.Value;
    if (pla is null) return;
    await SaveHistoryAsync("AddingExtraPlunger");
    if (await pla.AddPlungerImplAsync(false)) {
      await pla.RefreshToStyleAsync(true);
      await SaveHistoryAsync("AddedExtraPlunger");
    }
  }
  /// <summary>
  /// Saves an entry on each side of the duplication.
  /// </summary>
  private async Task DuplicatePlatformAsync() {
    await SaveHistoryAsync("DuplicatingPlatform");
    await PrintStudioCore.Instance.DuplicatePlatformAsync();
    await SaveHistoryAsync("DuplicatedPlatform");
  }
  #endregion

  #region Constraints

  /// <summary>
  /// The default instance is ignored. The new mode is mirrored to the 3D view, and the core's
  /// connector flag follows whether it is one of the three connector modes.
  /// </summary>
  private void OnConstraintChanged(bool enforce, UIPropertyBase<D3DApp.EConstraints> self) {
    if (IsDefault) return;
    var core = PrintStudioCore.Instance;
    var target = App.Current.D3DMain;
    var previous = self.GetAndResetPrevious();
    var current = self.Value;
    target.Constraints.Set(current, false, true, true);
    // Only entering or leaving PrintItemAddRemoveConnector counts as a free-editing change. Moving between
    // the connector-related modes is handled by connectorChanged, which takes priority in the
    // if/else below.
    var freeEditingChanged = (previous == D3DApp.EConstraints.PrintItemAddRemoveConnector) != (current == D3DApp.EConstraints.PrintItemAddRemoveConnector);
    var wasConnector = previous is D3DApp.EConstraints.PrintItemAddRemoveConnector or D3DApp.EConstraints.PrintItemConnectorPoint or D3DApp.EConstraints.PrintItemPlungerPoint;
    var isConnector = current is D3DApp.EConstraints.PrintItemAddRemoveConnector or D3DApp.EConstraints.PrintItemConnectorPoint or D3DApp.EConstraints.PrintItemPlungerPoint;
    var connectorChanged = wasConnector != isConnector;
    core.ConnectorInteractionMode.Set(isConnector, false, true, true);
    // Entering ObjectSelection remembers the previous mode for CallbackAsync and moves to the
    // overview without awaiting.
    if (current == D3DApp.EConstraints.ObjectSelection) {
      _previousMode = Rectangular.Value ? D3DApp.EConstraints.ObjectSelection : previous;
      Task.Run(ToOverviewAsync);
    }
    // Example: ObjectSelection to PrintItemConnectorPoint switches free editing, while
    // PrintItemConnectorPoint to PrintItemAddRemoveConnector only updates connectors lightly.
    if (connectorChanged) {
      Task.Run(() => core.SwitchFreeEditingModeAsync(false, true));
    } else if (freeEditingChanged) {
      Task.Run(() => core.LightUpdateConnectorAsync());
    }
  }

  /// <summary>
  /// True for the translation, rotation and scaling direct-interaction modes.
  /// </summary>
  private static bool IsDirectInteraction(D3DApp.EConstraints c) {
    return c is D3DApp.EConstraints.DirectInteractionTranslation or D3DApp.EConstraints.DirectInteractionRotation or D3DApp.EConstraints.DirectInteractionScaling;
  }

  #endregion

  #region Configuration

  /// <summary>
  /// Both look up the pair in the core's configuration, platform first, plunger second.
  /// </summary>
  private PrintStudioPlatform PlatformOf(Tuple<int, int> selectedItem) => PrintStudioCore.Instance.GetConfiguration(selectedItem).Item1;

  private PrintStudioPlunger PlungerOf(Tuple<int, int> selectedItem) => PrintStudioCore.Instance.GetConfiguration(selectedItem).Item2;

  /// <summary>
  /// Item issues count overhangs only outside rectangular mode. Plungers count only plunger
  /// collisions, and any other entry counts as issue-free.
  /// </summary>
  private bool HasIssues(IPrintStudioChecked item) {
    var core = PrintStudioCore.Instance;
    return item is PrintStudioItem && ((item.OverhangsDetected.Value && !core.Rectangular.Value) || item.CollisionsDetected.Value || item.PartialCollisionsDetected.Value || item.AirBubblesDetected.Value || item.BadConnectorDetected.Value)
      || item is PrintStudioPlunger && item.PlungerCollisionsDetected.Value;
  }

  private PrintStudioItem[] ConvertRenderers(RendererBase[] rs) => PrintStudioCore.Instance.Convert(rs).ToArray();

  private bool AnyPlacementDefined(ITypeSafeChain c) {
    return _selectedItems.ChainValue(c).Any(pi => pi.PrintOnSurface.ChainValue(c).HasValue);
  }

  /// <summary>
  /// Works in percent. A null value gives 100. The lower bound is ScalingMin × 100, or 1 when
  /// unset. The upper bound is ScalingMax × 100, or no limit when unset. Example with limits 0.95
  /// and 1.05: 110 gives 105, and 90 gives 95.
  /// </summary>
  private double? ClampScaling(double? value, PropertyBase<double?> self) {
    if (!value.HasValue) return 100.0;
    var target = App.Current.D3DMain;
    var min = Math.Max(value.Value, (double)(target.ScalingMin.Value.GetValueOrDefault(0.01m) * 100m));
    return Math.Min(min, (double)(target.ScalingMax.Value * 100m).GetValueOrDefault(decimal.MaxValue));
  }

  #endregion

  #region Indications

  /// <summary>
  /// An empty selection, or items with differing indications, gives Indications[0]. Otherwise it
  /// gives the resource key "Indication_&lt;value&gt;_Name" of the shared value.
  /// </summary>
  private string GetIndication(PrintStudioItem[] items) {
    if (items is null || items.Length == 0) return Indications[0];
    EIndication? indication = null;
    foreach (var pi in items) {
      var v = pi.Indication.Value;
      if (!indication.HasValue) {
        indication = v;
      } else if (indication.Value != v) return Indications[0];
    }
    return indication.HasValue ? $"Indication_{indication.Value}_Name" : Indications[0];
  }

  /// <summary>
  /// The position of str in Indications picks the EIndication value at the same position, with
  /// Undefined left out of the enumeration. Undo data is backed up before any item changes. An
  /// unknown string or no selection changes nothing.
  /// </summary>
  private PrintStudioItem[] ApplyIndication(string str) {
    var items = _selectedItems.Value;
    var index = Indications.IndexOf(str);
    if (-1 != index && items is not null) {
      var values = Dental.Utils.Extensions.GetValues<EIndication>().Where(v => v != EIndication.Undefined).ToArray();
      var indication = values[index];
      PrintStudioCore.Instance.UndoRedo7.BackupData(items, Resources.GetString("UndoRedo_Item_SetIndication", items.Length, Resources.GetString($"Indication_{indication}_Name")));
      foreach (var pi in items) {
        pi.Indication.Set(indication, false, true, true);
      }
    }
    return items;
  }

  #endregion

  /// <summary>
  /// Items orientation.
  /// </summary>
  private async Task SetOrientationAsync(PrintStudioItem[] items, PrintStudioItem.EOrientation orientation) {
    var core = PrintStudioCore.Instance;
    if (items is null || items.Length == 0) {
      PrintStudioCore.Instance.ItemsOrientation.Set(orientation, false, true, true);
      return;
    }

    Constraint.Set(D3DApp.EConstraints.ObjectSelection, false, true, true);
    core.UndoRedo8.BackupData(items, Resources.GetString("UndoRedo_Item_SetOrientation", items.Length, Resources.GetString($"Orientation_{orientation}_Name")));

    foreach (var pi in items) {
      pi.Orientation.Set(orientation, false, true, true);
      await pi.UpdateForOrientationChangeAsync();
    }
    await PrintStudioCore.Instance.ReanalyzeItemsAsync(items, true);
  }

  /// <summary>
  /// Items orientation.
  /// </summary>
  private PrintStudioItem[] ApplyOrientation(PrintStudioItem.EOrientation orientation) {
    // Starts the change on the thread pool and returns the selection at once, before orientation
    // is applied.
    var items = _selectedItems.Value;

    Task.Run(() => SetOrientationAsync(items, orientation));
    return items;
  }
  /// <summary>
  /// Items orientation.
  /// </summary>
  private Task SwitchToAutomaticAsync() {
    var items = _selectedItems.Value;

    return SetOrientationAsync(items, PrintStudioItem.EOrientation.Automatic);
  }
  /// <summary>
  /// Items orientation.
  /// </summary>
  private Task SwitchToFileAsync() {
    var items = _selectedItems.Value;

    return SetOrientationAsync(items, PrintStudioItem.EOrientation.FromFile);
  }
  /// <summary>
  /// Items orientation.
  /// </summary>
  private Task SwitchToMetadataAsync() {
    var items = _selectedItems.Value;

    return SetOrientationAsync(items, PrintStudioItem.EOrientation.FromMetadata);
  }

  /// <summary>
  /// Differing orientations give Mixed. No selection gives the orientation used for imports.
  /// </summary>
  private static PrintStudioItem.EOrientation GetOrientation(PrintStudioItem[] items) {
    if (items is null || items.Length == 0) return PrintStudioCore.Instance.ItemsOrientation.Value;
    PrintStudioItem.EOrientation? orientation = null;
    foreach (var pi in items) {
      var o = pi.Orientation.Value;
      if (!orientation.HasValue) {
        orientation = o;
      } else if (orientation.Value != o) return PrintStudioItem.EOrientation.Mixed;
    }
    return orientation.GetValueOrDefault();
  }

  /// <summary>
  /// With nothing selected, the imports label is used, since the control then sets defaults for new
  /// imports.
  /// </summary>
  private static string OrientationTitleKeyOf(PrintStudioItem[] items) {
    return !(items is not null && items.Length != 0) ? "PrintStudio_Label_ImportsOrientation" : "PrintStudio_Label_ItemsOrientation";
  }

  private static string PlacementTitleKeyOf(PrintStudioItem[] items) {
    return !(items is not null && items.Length != 0) ? "PrintStudio_Label_ImportsVerticalPlacement" : "PrintStudio_Label_VerticalPlacement";
  }

  /// <summary>
  /// Items placement.
  /// </summary>
  private void SetPlacement(PrintStudioItem[] items, EVerticalPlacement placement) {
    // Free, Mixed and Undefined all become null.
    var core = PrintStudioCore.Instance;
    bool? value = null;
    switch (placement) {
      case EVerticalPlacement.Supported:
        value = false;
        break;
      case EVerticalPlacement.OnGround:
        value = true;
        break;
    }

    // No selection sets the placement used for future imports.
    if (items is null || items.Length == 0) {
      core.PrintOnSurface.Set(value, false, true, true);
      return;
    }

    // Leaves the current mode and backs up undo data, then sets each item. Height equalisation is
    // started on the thread pool.
    Constraint.Set(D3DApp.EConstraints.ObjectSelection, false, true, true);
    core.UndoRedo9.BackupData(items, Resources.GetString("UndoRedo_Item_SetPlacement", items.Length, Resources.GetString($"Placement_{placement}_Name")));
    foreach (var pi in items) {
      pi.PrintOnSurface.Set(value, false, true, true);
    }
    Task.Run(() => core.ForceHeightEqualization.DirectExecuteAsync());
  }

  /// <summary>
  /// Vertical placement.
  /// </summary>
  private PrintStudioItem[] ApplyPlacement(EVerticalPlacement placement) {
    var items = _selectedItems.Value;
    SetPlacement(items, placement);
    return items;
  }

  /// <summary>
  /// Example: PrintOnSurface true on all items gives OnGround, and true and false mixed gives
  /// Mixed. With no selection the core's value decides, and null there gives Free.
  /// </summary>
  private EVerticalPlacement GetPlacement(PrintStudioItem[] items) {
    var core = PrintStudioCore.Instance;
    bool? test = null;
    if (items is null || items.Length == 0) {
      test = core.PrintOnSurface.Value;
    } else {
      foreach (var i in items) {
        var v = i.PrintOnSurface.Value;
        if (!test.HasValue) {
          test = v;
        } else if (test.Value != v) return EVerticalPlacement.Mixed;
      }
    }

    if (test.HasValue) {
      return test.Value ? EVerticalPlacement.OnGround : EVerticalPlacement.Supported;
    } else return EVerticalPlacement.Free;
  }


  private bool HasItems(PrintStudioItem[] items) {
    return items is not null && items.Length != 0;
  }

  #region Auxiliary Layouts
  private bool HasMultipleItems(PrintStudioItem[] items) {
    return items is not null && items.Length > 1;
  }

  private Task SpreadYAsync() {
    return App.Current.D3DMain.SpreadYAsync();
  }

  private Task SpreadXAsync() {
    return App.Current.D3DMain.SpreadXAsync();
  }

  /// <summary>
  /// The first argument of AlignAsync takes Top, Bottom and Center, and the second takes Left,
  /// Right and Middle. Both are relative to the core's bounding box.
  /// </summary>
  private static Task AlignLeftAsync() => App.Current.D3DMain.AlignAsync(null, ETernary.Yes, PrintStudioCore.Instance.GetBoundingBox());
  private static Task AlignRightAsync() => App.Current.D3DMain.AlignAsync(null, ETernary.No, PrintStudioCore.Instance.GetBoundingBox());
  private static Task AlignMiddleAsync() => App.Current.D3DMain.AlignAsync(null, ETernary.Maybe, PrintStudioCore.Instance.GetBoundingBox());
  private static Task AlignTopAsync() => App.Current.D3DMain.AlignAsync(ETernary.Yes, null, PrintStudioCore.Instance.GetBoundingBox());
  private static Task AlignBottomAsync() => App.Current.D3DMain.AlignAsync(ETernary.No, null, PrintStudioCore.Instance.GetBoundingBox());
  private static Task AlignCenterAsync() => App.Current.D3DMain.AlignAsync(ETernary.Maybe, null, PrintStudioCore.Instance.GetBoundingBox());
  #endregion

  /// <summary>
  /// True leaves scaling unbounded. False limits it to 0.95 to 1.05, shown as 95 to 105 percent.
  /// </summary>
  private decimal? ScalingMinOf(bool e) {
    return e ? null : 0.95m;
  }

  private decimal? ScalingMaxOf(bool e) {
    return e ? null : 1.05m;
  }

  private bool CanModifyItems(PrintStudioItem[] items) {
    return items is not null && items.Length != 0;
  }

  private bool HasPlatform(PrintStudioPlatform pla) {
    return pla is not null;
  }

  #region Bindings

  private static bool IsSet(bool a) => a;
  private static bool IsNotSet(bool a) => !a;
  private static bool Both(bool a, bool b) => a & b;
  private static bool Either(bool a, bool b) => a | b;
  private static bool AnyOf(bool a, bool b, bool c) => a | b | c;
  private static bool All(bool a, bool b, bool c) => a & b & c;
  private static bool Neither(bool a, bool b) => !a && !b;
  private static bool FirstButNotSecond(bool a, bool b) => a && !b;
  private static bool SecondButNotFirst(bool a, bool b) => !a & b;
  /// <summary>
  /// &amp; binds tighter than ||, so this is (a or (b and c)) and not d. Example: a false, b true,
  /// c true, d false gives true.
  /// </summary>
  private static bool AnyModeUnlessBlocked(bool a, bool b, bool c, bool d) => (a || b & c) && !d;
  private static bool BothPositive(int a, int b) => a > 0 && b > 0;

  private static IProperty OverhangsDetectedOf(IPrintStudioChecked item) => item.OverhangsDetected;
  private static IProperty CollisionsDetectedOf(IPrintStudioChecked item) => item.CollisionsDetected;
  private static IProperty PartialCollisionsDetectedOf(IPrintStudioChecked item) => item.PartialCollisionsDetected;
  private static IProperty AirBubblesDetectedOf(IPrintStudioChecked item) => item.AirBubblesDetected;
  private static IProperty BadConnectorDetectedOf(IPrintStudioChecked item) => item.BadConnectorDetected;
  private static IProperty PlungerCollisionsDetectedOf(IPrintStudioChecked item) => item.PlungerCollisionsDetected;

  /// <summary>
  /// The capacity with p extra ingots is m × (p + 1). The state turns to Error above m × (p +
  /// 0.999). Example: m 10, p 1 gives capacity 20 and an error once usage passes 19.99.
  /// </summary>
  private static EState PlatformUsageStateOf(float u, float m, int p) => u > m * (p + 0.999f) ? EState.Error : EState.Success;
  /// <summary>
  /// Capacity never falls below usage, so usage 25 against capacity 20 reports capacity 25.
  /// </summary>
  private static float PlatformCapacityOf(float u, float m, int p) => Math.Max(u, m * (p + 1));
  private static string PlatformUsageTextOf(float u, float m, int p) => Resources.GetString("Message_PS_PlatformUsageText", u, m * (p + 1));
  private static string PlatformUsageHelpOf(float u, float m, int p) => Resources.GetString("Message_PS_PlatformUsageHelp", u, m * (p + 1));

  private static bool IsPlungerUsageVisible(PrintStudioPlunger a, bool b) => a is not null && !b;
  /// <summary>
  /// Turns a null plunger maximum into 0.
  /// </summary>
  private static float MassMaximumOrZero(float? m) => m.GetValueOrDefault();
  /// <summary>
  /// Error above 99.9% of the maximum. With a maximum of 0, from MassMaximumOrZero, any positive
  /// usage is an error.
  /// </summary>
  private static EState PlungerUsageStateOf(float u, float m) => u > m * 0.999f ? EState.Error : EState.Success;
  private static string PlungerUsageTextOf(float u, float m) => Resources.GetString("Message_PS_PlungerUsageText", u, m);
  private static string PlungerUsageHelpOf(float u, float m) => Resources.GetString("Message_PS_PlungerUsageHelp", u, m);

  /// <summary>
  /// Only rectangular and the free-rotation flag decide. The placement arguments do not affect the
  /// result.
  /// </summary>
  private static bool CanRotateAroundAxisOf(bool rectangular, bool canAdjustPlacement, EVerticalPlacement placement, bool multiTeethPrintItemFreeRotation) => !rectangular | multiTeethPrintItemFreeRotation;

  private static string LowerPointTextKeyOf(bool b) => b ? "PrintStudio_Button_ConnectorLowerPoint" : "PrintStudio_Button_ConnectorFreeLowerPoint";
  private static string LowerPointHelpKeyOf(bool b) => b ? "PrintStudio_Button_ConnectorLowerPoint_Tooltip" : "PrintStudio_Button_ConnectorFreeLowerPoint_Tooltip";
  /// <summary>
  /// True selects the connector lower point, false the free lower point.
  /// </summary>
  private static string LowerPointIconOf(bool b) => b ? ":LowerPoint" : ":LowerPointFree";

  #endregion
}
