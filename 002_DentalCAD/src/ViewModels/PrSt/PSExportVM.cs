/*
 * Drives a print-export tool step by linking reactive UI properties to the shared
 * PrintStudioCore.Instance, which holds the meshes, platforms, slicer and export settings. The
 * constructor builds computed properties and commands. Showing the step syncs the setup control,
 * sets the slicing step from the core resolution, reslices and checks bounds; hiding it tears that
 * down again. Parameter edits, slicing-step changes, mesh saves and material changes all lead to
 * SliceVolumeAsync. Tool history stores the slicing step plus the compensation entries, and the
 * step is restored from that data.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Pages;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM;
using Dental.Utils.Pages;
using Dental.Utils.Parameters;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP;
using System.Collections.ObjectModel;
using System.Resources;

namespace Dental.CAD.ViewModels.PrSt;

/// <summary>
/// Passed as owner to ExportVM and to each PSPrinterSelectionVM built in InitExportMVs.
/// </summary>
public class PSExportVM : ToolViewModelBase, IPSExportRoot
{
    #region Standard behaviors

    public PSExportVM() : this(CtorArgs.Default) {}

    public PSExportVM(CtorArgs args) : base(args)
    {
        // Captured so the VisualizationMethod delegate below can reach the core without looking it
        // up again.
        var core = PrintStudioCore.Instance;

        // Printer and platform sections are hidden here. Material and profile selection from this
        // control feed selectionChanged and ChangeMaterialImplAsync.
        SetupControl = new(this, true);
        SetupControl.HidePrinterSetup.Set(true, enforce: true);
        SetupControl.HidePlatformSetup.Set(true, enforce: true);

        OutOfBounds = new(UID());
        CompensationExpand = new(this);
        Slices = new(UID());
        // The default of 10 matches the fallback in RestoreToolStateAsync. Changes reslice through
        // OnSlicingStepZChangedAsync unless a state transition is running.
        SlicingStepZ = new( UID(), new AsyncUIPropertyCA<int>(OnSlicingStepZChangedAsync, defaultValue: 10) );
        // Each change pushes the method to the global 3D view and then refreshes core styles.
        VisualizationMethod = new( UID(), new AsyncUIPropertyCA<D3DApp.EVisualizationMethod>(
            async delegate(bool enforce, AsyncUIPropertyBase<D3DApp.EVisualizationMethod> self) {
                App.Current.D3DMain.VisualizationMethod = self.Value;
                await core.RefreshToStyleAsync(true);
            }, defaultValue: D3DApp.EVisualizationMethod.Volume)
        );
        // Shown only for the Slices method. The accurate-preview button below additionally
        // requires expert mode.
        ShowSlicingPanel = new(UID(), UIAutoCompute.Get(VisualizationMethod, property => property == D3DApp.EVisualizationMethod.Slices ));
        ShowAccuratePreviewButton = new(UID(), UIAutoCompute.Get(ShowSlicingPanel, ExpertMode, (b, mode) => b && mode));
        // Arguments read as min, max, default, step, as with the thickening radius (0–3, default
        // 1.5, step 0.25). The value is unitless, and SliceVolumeAsync reads its Max after the
        // core has sliced.
        _sliceViewPosition = new($"{DefaultPrefix(args)}@PrintStudio_SliceViewPosition_ParamName", 1f, 1f, 1f, 1f) {
            Unit = string.Empty
        };
        RegisterParameter(_sliceViewPosition);
        // Reslices with isAdvancedPreview true, which discards the existing sliced volume first.
        AdvancedPreviewCmd = new AsyncRelayCommand(RCCA(), null, async delegate {
            await SliceVolumeAsync(true);
        });
        // Has an effect only when the core slicer is a WelvirelSlicingService.
        ExternalGcodePreviewCmd = new AsyncRelayCommand(RCCA(), null, async delegate {
            await OpenExternalGcodeViewer();
        });

        var unit = Resources.GetString("Unit_MM");
        _thickeningR = new($"{DefaultPrefix(args)}@PrintStudio_ThickeningRadius_ParamName", 0f, 3f, 1.5f, 0.25f) {
            Unit = unit
        };
        RegisterParameter(_thickeningR);
        // Every radius change runs the full parameter callback, which reslices.
        _thickeningR.ValueChangedAsync.Add(ParameterCallbackAsync);
        ShowSlicingControls = new(UID(), true);
        ShowThickeningControls = new UIPropertyS<bool>(UID(), UIAutoCompute.Get(ExpertMode, Resources.AppModeProperty, delegate { return false; }));
        _snap = new($"{DefaultPrefix(args)}@PrintStudio_Snap_ParamName", false);
        RegisterParameter(_snap, true);
        // Snap changes take the same reslicing path as the thickening radius.
        _snap.ValueChangedAsync.Add(ParameterCallbackAsync);
        // The warning shows when NoFloodFill is set or the MSAA setting exceeds 2, for example
        // MSAA 4 gives true and MSAA 2 gives false.
        ShowHullWarning = new(UID(), UIAutoCompute.Get(core.NoFloodFill, SettingsStoreCAD.Slicing_MSAAProperty, (flood, msaa) => flood || msaa > 2));
        Rectangular = new(UID(), UIAutoCompute.Get(core.Rectangular));
        // True when the material short names differ ignoring case, when the profile names differ
        // ignoring case, or when the setup reports a changed profile. For example, "abc" against
        // "ABC" counts as unchanged. This value gates ChangeMaterialCmd.
        var selectionChanged = new Property<bool>(AutoCompute.Get(SetupControl.SelectedMaterial, _currentMaterial, SetupControl.SelectedProfile, _currentProfile, SetupControl.ChangedProfile,
            (cm, m, sp, p, changedP) => !String.Equals(cm?.Data.ShortName, m?.ShortName, StringComparison.OrdinalIgnoreCase) || !String.Equals(sp, p, StringComparison.OrdinalIgnoreCase) || changedP ));
        ChangeMaterialCmd = new AsyncRelayCommand(RCCA(), new AsyncRelayCommand.CA(true, selectionChanged), ChangeMaterialImplAsync);
        // Opens the general settings page, then the PS export settings sub-page inside it.
        ManagePrintersCmd = new RelayCommand(RCCA(), executeFunc: delegate {
            AppInitializer.Instance.SN.NavigateTo<Dental.Utils.Pages.SettingsPage>();
            Dental.Utils.Pages.SettingsPage.NavigateTo<SettingsPSExportPage>();
        });
        // Needs more than one material or profile to choose from, expert mode, and no preselected
        // entities.
        CanChangeMaterial = new(UID(), UIAutoCompute.Get(_hasMaterials, _hasProfiles, ExpertMode, core.PreselectedEntities, (mat, prof, mode, pre) => (mat || prof) && mode && !pre));

        // The complement for preselected entities: the change is then directed to the setup, in
        // expert mode or AppCAM2020 mode.
        ShouldChangeMaterialInSetup = new(UID(), UIAutoCompute.Get(_hasMaterials, _hasProfiles, ExpertMode, Resources.AppModeProperty, core.PreselectedEntities, (mat, prof, mode, appMode, pre) => (mat || prof) && (mode || appMode == EAppMode.AppCAM2020 ) && pre ));

        Expands.Add(CompensationExpand);
        // CompensationExpand stays in Expands, but it is visible only in expert mode without
        // preselection. Removing it before re-adding prevents duplicate entries when the condition
        // toggles.
        new ChangeResponse<bool>(p => { VisibleExpands.UIRemoveAll(vm => vm is CompensationExpand); if (p.ReadonlyValue) VisibleExpands.Add(CompensationExpand); }).Switch(new Property<bool>(AutoCompute.Get(SettingsStoreCAD.ExpertModeProperty, core.PreselectedEntities, (expert, pre) => expert && !pre)));

        // True when no module step contains a tool whose id maps to PSFinal. It is recomputed
        // whenever ModuleStepsVersion changes.
        NoFinalStep = new(UID(), UIAutoCompute.Get(Manager.StepSequence.Instance.ModuleStepsVersion, _ => Manager.StepSequence.Instance.ModuleSteps.All(s => -1 == s.Tools.IndexOf(t => t.Id.AsEnum<ETools>() == ETools.PSFinal))));
        // No source properties are given, so OnVisibilityChanged refreshes this value explicitly.
        IsSlicingExternal = new(UID(), UIAutoCompute.Get(()=> core.GetExportFormat().SlicingOption == ESlicingOption.External ));
        ShowPrintSettings = new(UID(), false);

        // The printer index is a dependency only to trigger recomputation, because the export
        // format can change with the printer. The lambda ignores it.
        ShowAdvancedSlicingOptions = new(UID(), UIAutoCompute.Get(SetupControl.SelectedPrinterIndex, ExpertMode, (idx, e) => e && core.GetExportFormat().SlicingOption == ESlicingOption.Internal ));


        ExportVM = new(this);

        // The returned property is discarded. It exists to rebuild ExportVMs whenever the printer
        // or material short name changes.
        new Property<bool>(AutoCompute.Get(core.PrinterShortName, core.PrintingMaterialShortName, (pID, mID) => { return InitExportMVs(); }));


        // True when the platform is not rectangular or a final step exists. Otherwise it needs the
        // export feature or ConsistencyCheck, no export lock, and a defined export target. For
        // example, a rectangular platform with no final step, the feature off and ConsistencyCheck
        // false gives false.
        var raceConditionmonitor = new Property<bool>(AutoCompute.Get(core.Rectangular, NoFinalStep, ExportVM.SelectedExportPrint, Manager.FeatureManager.ExportFeature, ConsistencyCheck, ExportVM.IsExportLocked, (coreRectangular, noFinalStep, selectedExportPrint, canExport, consistency, isExportLocked) => { if (!coreRectangular || !noFinalStep) return true; else if (!(canExport || consistency) || isExportLocked) return false; else { var a = selectedExportPrint != PrintStudioCore.EExportTarget.Undefined; return a; }; }));
        AddCondition(raceConditionmonitor);
    }

    /// <summary>
    /// An empty PrinterID matches any printer, and an empty MaterialIDs list matches any material.
    /// Old entries are disposed before new ones are added. The false return only serves the
    /// AutoCompute above.
    /// </summary>
    private bool InitExportMVs() {
        var core = PrintStudioCore.Instance;
        var printerID = core.PrinterShortName.Value;
        var materialID = core.PrintingMaterialShortName.Value;
        ExportVMs.UIDisposeAndAddRange(SettingsStoreCAD.HORNET_Export.Where(w => (string.IsNullOrEmpty(w.PrinterID) || w.PrinterID == printerID) && (!w.MaterialIDs.Any() || w.MaterialIDs.Contains(materialID))).Select(s => new PSPrinterSelectionVM(this, s)));

        return false;
    }

    public readonly PSSetupControl SetupControl;
    public readonly UIPropertyS<bool> CanChangeMaterial;
    public readonly UIPropertyS<bool> ShouldChangeMaterialInSetup;
    public readonly PSExportSubVM ExportVM;

    /// <summary>
    /// The last applied material and profile. They are set by FillEntriesAsync and at the end of
    /// ChangeMaterialImplAsync, and compared in selectionChanged.
    /// </summary>
    private readonly Property<Material> _currentMaterial = new();
    private readonly Property<string> _currentProfile = new();
    /// <summary>
    /// True when more than one material or profile is available, as computed in FillEntriesAsync.
    /// </summary>
    private readonly Property<bool> _hasMaterials = new();
    private readonly Property<bool> _hasProfiles = new();
    public readonly ObservableCollection<PSPrinterSelectionVM> ExportVMs = new();

    /// <summary>
    /// Can't hook up sliding start because initial states are set after InitializeAsync, see OnVisibilityChanged().
    /// </summary>
    public async Task ParameterCallbackAsync(IValueParameter? s) {
        // Held parameters are ignored. A null sender is allowed and is passed by
        // ChangeMaterialImplAsync.
        if (s?.Hold ?? false) return;

        // Captured first so the user's visualization mode and slice position can be put back after
        // reslicing rebuilds the volume.
        var mode = VisualizationMethod.Value;
        var slice = _sliceViewPosition.Value;
        var core = PrintStudioCore.Instance;
        core.DeleteSlicedVolume();

        // Overrides and core values are applied before RespondAsync and reslicing, so the new
        // slice sees the current thickening, snap and compensation.
        CompensationExpand.ApplyOverrides();
        core.ThickeningR.Set(_thickeningR.Value);
        core.Snap.Set(_snap.Value);
        await CompensationExpand.RespondAsync(s);
        await SliceVolumeAsync();
        await VisualizationMethod.SetAsync(mode);
        // The callback is invoked so the view updates to the restored slice.
        await _sliceViewPosition.SetValueAsync(slice, callCallback: true);
    }

    /// <summary>
    /// Each access builds a new one-element array.
    /// </summary>
    public IValueParameter[] SliceViewParameters => new IValueParameter[] { _sliceViewPosition };
    public IValueParameter[] ThickeningParameters => new IValueParameter[] { _thickeningR };
    public IValueParameter[] SnapParameters => new IValueParameter[] { _snap };

    protected override async Task InitializeAsync() {
        // Rectangular platforms get a top view with zoom 80 divided by the X size in mm, so an X
        // size of 160 gives 0.5.
        if(PrintStudioCore.Instance.Rectangular.Value ) {
            PreferredView = D3DApp.EViewProjection.TopView;
            PreferredZoom = 80f / (float) PrintStudioCore.Instance.XSizeMM.Value;
        }
        else {
            PreferredView = D3DApp.EViewProjection.FrontView;
        }

        // Paired with the Remove in UninitializeAsync. Without it, mesh saves would keep reslicing
        // through this instance.
        SelectMeshViewModelBase.OnSavingRenderer.Add(MeshEditorCallbackAsync);
        await base.InitializeAsync();
        await SetupControl.InitAsync();
    }

    public override Task UninitializeAsync(bool cleanupVisualization) {
        SelectMeshViewModelBase.OnSavingRenderer.Remove(MeshEditorCallbackAsync);
        return base.UninitializeAsync(cleanupVisualization);
    }

    public override Style GetStyle(eToolObject o) => PrintStudioCore.Instance.GetStyle(o);
    public override Style GetStyle(RendererBase o) => PrintStudioCore.Instance.GetStyle(o);

    public override bool ManagesPivotPoint() => true;

    public override async Task OnVisibilityChanged(bool show) {
        await base.OnVisibilityChanged(show);

        // Hides the view arrows while the step is shown and restores them when hidden.
        App.Current.D3DMain.HideArrows.Set(show, enforce: true);
        var core = PrintStudioCore.Instance;

        await SetVisibilityStateAsync(show);

        if (show) {
            // Refreshed by hand because its computation has no source properties.
            IsSlicingExternal.UpdateSelfAndDependent();
            // The order matters: reset overrides, show and fill the setup, take the Z step from
            // the core resolution, copy thickening to the core, then slice once, check meshes and
            // set overrides.
            CompensationExpand.ResetOverrides();
            await SetupControl.ShowAsync();
            await FillEntriesAsync();
            var z = core.ZResolutionUM;
            await SlicingStepZ.SetAsync(z, false, false);
            core.ThickeningR.Set(_thickeningR.Value);
            await SliceVolumeAsync();
            await core.CheckMeshesAsync(Issues);
            await CompensationExpand.SetOverridesAsync(false);
            // On rectangular platforms the mesh is synced to the platform bounding body, and any
            // non-zero count marks the mesh out of bounds.
            if (core.UnitedMesh != null) {
                core.SetCenteringOn(core.UnitedMesh);
                if(core.Rectangular.Value) {
                    var bb = core.GetBoundingBody();
                    core.UnitedMesh.SyncBoundingBodies([bb]);
                    OutOfBounds.Set(core.UnitedMesh.ComputeBBCounts() != 0, enforce: true);
                }
                else {
                    OutOfBounds.Set(false, enforce: true);
                }
            }
            // The flag is cleared before the dialog, so the migration notice is shown once.
            if(core.SupportPlatform) {
                core.SupportPlatform = false;
                await MainViewModel.InformationDialog(Resources.GetString("PrintStudio_Dialog_SupportPlatformMigration_Title"), Resources.GetString("PrintStudio_Dialog_SupportPlatformMigration"));
            }
        }
        else {
            await SetupControl.HideAsync();
            // Hiding clears the bounding bodies and drops the sliced volume.
            core.UnitedMesh?.SyncBoundingBodies(null);
            core.DeleteSlicedVolume();
        }

        // ExportVM is shown and hidden here only when there is no final step.
        if(NoFinalStep.Value) {
            if(show) await ExportVM.OnShowAsync();
            else ExportVM.OnHide();
        }

        // Stores the negated demo consistency result. Hiding resets it to false.
        if(show) ConsistencyCheck.Set(!await PrintStudioCore.Instance.CheckDemoConsistencyAsync());
        else ConsistencyCheck.Set(false, false, true, true);
    }

    public async Task SetVisibilityStateAsync(bool show) {
        var core = PrintStudioCore.Instance;
        // Muffles follow the visibility, and core styles are refreshed for it.
        core.MufflesVisible.Set(show, enforce: true);
        await core.RefreshToStyleAsync(show);

        if(show) {
            core.SetCenteringOn(core.UnitedMesh);
        }
    }

    protected override void DisposeManaged() {
        // Also disposes the shared core slicer, not just this view model's own parts.
        PrintStudioCore.Instance.Slicer?.Dispose();
        SetupControl.Dispose();
        ExportVM.Dispose();
        base.DisposeManaged();
    }

    /// <summary>
    /// Skips reslicing during state transitions, when values are being restored in bulk.
    /// </summary>
    private Task OnSlicingStepZChangedAsync(bool enforce, AsyncUIPropertyBase<int> self) => InStateTransition ? Task.CompletedTask : SliceVolumeAsync();

    /// <summary>
    /// Reslices for each platform whose united mesh is the saved renderer. The mesh check runs even
    /// when nothing matched.
    /// </summary>
    private async Task MeshEditorCallbackAsync(RendererBase? args) {
        var core = PrintStudioCore.Instance;
        foreach(var pla in core.Platforms) {
            if(args != pla.UnitedMesh.Value) continue;
            await SliceVolumeAsync();
        }

        await core.CheckMeshesAsync(Issues);
    }

    private async Task SliceVolumeAsync(bool isAdvancedPreview = false) {
        var core = PrintStudioCore.Instance;
        var format = core.GetExportFormat();
        // None and External both mean no internal slicing. In that case the output mesh is
        // computed and compensated directly.
        var hasSlicing = format.SlicingOption != ESlicingOption.None && format.SlicingOption != ESlicingOption.External;

        ShowSlicingControls.Set(hasSlicing, enforce: true);
        if(!ShowSlicingControls.Value) await core.GetAndCompensateOutputMeshAsync();
        // Recorded before slicing and re-applied afterwards, so slicing cannot leave the view in a
        // different mode.
        var methodBefore = App.Current.D3DMain.VisualizationMethod;
        if (ShowSlicingControls.Value) {
            // Delete sliced volume when advanced preview is requested, otherwise vast slowdown with hi gl
            if (isAdvancedPreview) core.DeleteSlicedVolume();
            // Without a platform the volume is dropped, and the method returns before the mode is
            // restored or OutOfBounds is updated.
            var platform = core.Platforms.FirstOrDefault();
            if(platform == null) {
                core.DeleteSlicedVolume();
                return;
            }
            await core.SliceVolumeAsync(platform, _sliceViewPosition, SlicingStepZ.Value, isAdvancedPreview: isAdvancedPreview);
            // Slices is one more than the slider maximum, so a Max of 99 gives 100.
            Slices.Set(_sliceViewPosition.Max + 1);
        }
        await VisualizationMethod.SetAsync(methodBefore, enforce:true);
        // Without a united mesh nothing can be out of bounds.
        if(core.Rectangular.Value && core.UnitedMesh != null) OutOfBounds.Set(core.UnitedMesh.ComputeBBCounts() != 0, enforce: true);
        else OutOfBounds.Set(false, enforce: true);
    }

    private async Task OpenExternalGcodeViewer() {
        var slicer = PrintStudioCore.Instance.Slicer;
        if (slicer is WelvirelSlicingService welvirelSlicer) {
            welvirelSlicer.OpenGcodeViewer();
        }
    }

    public readonly UIPropertyS<bool> ShowSlicingControls;
    public readonly UIPropertyS<bool> ShowThickeningControls;
    public readonly UIPropertyS<bool> ShowAdvancedSlicingOptions;
    public readonly AsyncUIPropertyS<D3DApp.EVisualizationMethod> VisualizationMethod;
    public readonly UIPropertyS<bool> ShowSlicingPanel;
    public readonly UIPropertyS<bool> ShowAccuratePreviewButton;
    public IRelayCommand AdvancedPreviewCmd { get; }
    public IRelayCommand ExternalGcodePreviewCmd { get; }
    public readonly AsyncUIPropertyS<int> SlicingStepZ;
    public readonly UIPropertyS<float> Slices;
    public readonly UIPropertyS<bool> ShowHullWarning;
    public readonly UIPropertyS<bool> Rectangular;
    public readonly UIPropertyS<bool> OutOfBounds;
    public readonly UIPropertyS<bool> NoFinalStep;
    public readonly UIPropertyS<bool> IsSlicingExternal;

    private readonly SingleRangeParameter _sliceViewPosition;
    private readonly SingleRangeParameter _thickeningR;
    private readonly BoolValueParameter _snap;
    public readonly CompensationExpand CompensationExpand;

    #endregion Standard behaviors

    #region Profile

    #region Storage

    private const string TagSlicingStepZ = "slicingstepz";

    /// <summary>
    /// Tags, values
    ///
    /// slicingstepz    - Z-height of the slicing steps on platform level
    /// </summary>
    protected Dictionary<string, object> CollectParameters() {
        // Keys are added case-insensitively. CompensationExpand adds its own entries to the same
        // dictionary.
        Dictionary<string, object> pars = new();

        pars.AddOrReplaceNoCase(TagSlicingStepZ, SlicingStepZ.Value);
        CompensationExpand.CollectParameters(pars);

        return pars;
    }

    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e) {
        await base.RestoreToolStateAsync(e);
        // Older history without the tag falls back to the core Z resolution. ParseSafely uses 10
        // if the value cannot be parsed as an int.
        if (!e.OptionalData.ContainsKey(TagSlicingStepZ)) {
            e.OptionalData.AddOrReplaceNoCase(TagSlicingStepZ, PrintStudioCore.Instance.ZResolutionUM.ToString());
        }

        e.ParseSafely(TagSlicingStepZ, out var slicingStepZ, 10, Conversions.AsInt);
        await SlicingStepZ.SetAsync(slicingStepZ);
        // Overrides are restored before the reslice so the slice uses them.
        CompensationExpand.RestoreOverrides(e);
        await SliceVolumeAsync();
    }

    protected override async Task<bool> ExecuteCoreAsync() {
        // Do NOT end the dialog - this is a workaround because further steps cannot be set in the dialog!
        // ReSharper disable once InvertIf
        if(!NoFinalStep.Value) {
            // History is written here only when a final step exists.
            await GenerateHistoryAsync();
        }

        return await base.ExecuteCoreAsync();
    }

    public override Task SaveMostRecentStateAsync(string evt) {
        // Saves the tool parameters together with the core state.
        return HistoryManager.AddHistoryItemAsync(this, evt, CollectParameters(), saveCoreState: true);
    }

    #endregion Storage

    #endregion Profile

    #region Change vm

    public IRelayCommand ChangeMaterialCmd { get; }
    public IRelayCommand ManagePrintersCmd { get; }

    private async Task ChangeMaterialImplAsync() {
        // Returns early without a new or old material. The old one is null when FillEntriesAsync
        // found no selection.
        var newMaterial = SetupControl.SelectedMaterial.Value; if(newMaterial is null) return;
        var oldMaterial = _currentMaterial.Value; if(oldMaterial is null) return;
        var newProfile = SetupControl.SelectedProfile.Value;

        // First: Apply the new material and profile to the setup mask and update afterwards
        var core = PrintStudioCore.Instance;
        // Scaling, offset and compensation are saved before SetupControl.ExecuteAsync and restored
        // after it, so the material change keeps the user's values.
        var oldScale = core.Scaling.Value; var oldScaleXY = core.ScalingXY.Value;
        var oldOffsetXY = core.OffsetXY.Value; 
        var oldUpperCompensation = core.UpperCompensation.Value; var oldLowerCompensation = core.LowerCompensation.Value; 
        await SetupControl.ExecuteAsync();
        CompensationExpand.ChangeMaterial();
        core.Scaling.Set(oldScale); core.ScalingXY.Set(oldScaleXY);
        core.OffsetXY.Set(oldOffsetXY); core.UpperCompensation.Set(oldUpperCompensation); core.LowerCompensation.Set(oldLowerCompensation); 
        await CompensationExpand.SetOverridesAsync(reset: true);

        // Takes the slicing step from the new material's resolution, then runs the full parameter
        // path with a null sender to reslice.
        var z = core.ZResolutionUM;
        await SlicingStepZ.SetAsync(z, false, false);
        await ParameterCallbackAsync(null);

        // Finally: Save it, so it can be restored for this ssession
        _currentMaterial.Set(newMaterial.Data);
        _currentProfile.Set(newProfile);
    }

    public override async Task OnReactivatingAfterSettingsAsync() {
        await base.OnReactivatingAfterSettingsAsync();
        // Rebuilds the export list, and refills entries only when the setup reports a change.
        InitExportMVs();

        if(await SetupControl.OnReactivatingAfterSettingsAsync()) await FillEntriesAsync();
    }

    private async Task FillEntriesAsync() {
        await SetupControl.SyncFromCoreAsync();
        var core = PrintStudioCore.Instance;
        var f = core.GetExportFormat();

        // Needs more than one entry, so a single material gives false.
        _hasMaterials.Set(SetupControl.FilteredContextedMaterials.Result.UI.Count > 1, enforce: true);
        _hasProfiles.Set( SetupControl.Profiles.Count > 1, enforce: true);

        var m = SetupControl.SelectedMaterial.Value;
        _currentMaterial.Set(m?.Data, enforce: true);
        _currentProfile.Set(SetupControl.GetProfile(), enforce: true);
    }

    #endregion Change vm

    #region Export

    public UIPropertyS<bool> ShowPrintSettings { get; }

    /// <summary>
    /// The history key is "HistoryItem_", then the VM prefix, then "_Finish", saved with the core
    /// state.
    /// </summary>
    public Task GenerateHistoryAsync() => HistoryManager.AddHistoryItemAsync(this, "HistoryItem_"  + GetVMPrefix()  + "_Finish", CollectParameters(), saveCoreState: true);

    /// <summary>
    /// True only in T4A app mode.
    /// </summary>
    public Property<bool> IsTrix4All { get; } = new(AutoCompute.Get(Resources.AppModeProperty, m => m == EAppMode.T4A));

    /// <summary>
    /// This is here to queue a consistency check when entering the module; if there is a modal open that locks the module, the dialog would stack above tho modal.
    /// Also, this is the right place to link status bar and hint panel content.
    /// </summary>
    public Property<bool> ConsistencyCheck { get; } = new();

    #endregion Export
}
