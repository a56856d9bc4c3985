/*
 * Edits one chosen mesh from the base class's object list and lets a second mesh be picked from
 * AddingMeshes, which holds every other object after a leading empty entry. The constructor builds
 * UI properties that compute from each other: enabled states for commands, vertex-selection state
 * reported by D3DMain, and the hole-filling mode and method, which set each other. Commands either
 * call D3DMain directly or open separate tool view models with the editing mesh handle. Boundary
 * and vertex-selection events from D3DMain are subscribed when the view is shown and unsubscribed
 * when it is hidden. Each operation sets LastOperation, which labels the next history item;
 * restoring a history item reads back the adding index, both modes and the selected vertices.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.CAD.Tools;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.Interaction;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using static Dental.Utils.Conversions;
using static Dental.VisLibPP.Application3D.D3DApp;

namespace Dental.CAD.ViewModels;

public class MeshEditorEditViewModel : SelectMeshViewModelBase
{
    /// <summary>
    /// Signature of the static hook that ImportMeshImplAsync calls with this view model.
    /// </summary>
    public delegate void DSP(MeshEditorEditViewModel sender);

    #region Initialization

    /// <summary>
    /// Has no initializer, so it stays null until assigned; the null-conditional call in
    /// ImportMeshImplAsync then makes the GammaAligner import do nothing.
    /// </summary>
    public static DSP LinkToDSP;

    /// <summary>
    /// HoleFillingMethodImplAsync handles every value except Undefined. Partial and Bridge ask
    /// D3DMain for two boundary points, Complete for one, and Threshold for none.
    /// </summary>
    public enum EHoleFillingMethod : int
    {
        Undefined = -1,
        NoHoleFilling = 0,
        Partial = 1,
        Bridge = 2,
        Complete = 3,
        Threshold = 4
    }

    public MeshEditorEditViewModel() : this(CtorArgs.Default)
    {
    }

    public readonly ObservableCollection<FileListElement> AddingMeshes = new();

    public MeshEditorEditViewModel(CtorArgs args) : base(args)
    {
        // The nested calls are checked in the order PatientDesigner, OrthodonticPlanning,
        // DentalScanner, with DentalDesignerLite as the last fallback. The resulting mode selects
        // the module license that gates SaveHistoryCommand below.
        AffineAppMode = InAppModeOrDefault(EAppMode.PatientDesigner,
                                           InAppModeOrDefault(EAppMode.OrthodonticPlanning,
                                                              InAppModeOrDefault(EAppMode.DentalScanner,
                                                                                 EAppMode.DentalDesignerLite)));

        #region Workflow management

        InSimplifiedMode = new UIPropertyS<bool>(UID(nameof(InSimplifiedMode)));

        #endregion

        #region Selecting a mesh to add

        // Recomputed whenever EditingIndex changes, and true only while the index resolves to an
        // element. It gates the tool commands and the select all/none/invert commands.
        HasSelection = new UIPropertyS<bool>(UID(nameof(HasSelection)), UIAutoCompute.Get<bool, int>(EditingIndex, _ =>
        {
            return EditingIndexHelper.GetValue() != null;
        }));

        CanCutAndCrop = new UIPropertyS<bool>(UID(nameof(CanCutAndCrop)));
        // Splitting needs a partial vertex selection and is turned off in simplified mode, e.g.
        // CanCutAndCrop true with InSimplifiedMode true gives false.
        CanSplit = new UIPropertyS<bool>(UID(nameof(CanSplit)), UIAutoCompute.Get<bool, bool, bool>(InSimplifiedMode, CanCutAndCrop, (a, b) => b && !a));
        CanFlip = new UIPropertyS<bool>(UID(nameof(CanFlip)));

        // A change to the adding list or index re-runs SetUIAsync on the editing mesh. GetStyle
        // and SetVisualPropertiesAsync treat the adding mesh differently from the others.
        AddingIndex = new AsyncUIPropertyS<int>(UID(nameof(AddingIndex)), AddingMeshes.GetCA((_, __) =>
        {
            return SetUIAsync(EditingMesh);
        }));
        // AddingElement reads the selected FileListElement through this helper, which ties
        // AddingIndex to AddingMeshes.
        _addingIndexHelper = AddingMeshes.BindIndexAndCollectionC(AddingIndex);

        #endregion

        #region Commands

        // These tools all work on EditingElement, so they are enabled only while HasSelection is
        // true.
        MeshSmoothingCommand = new AsyncRelayCommand(RCCA(nameof(MeshSmoothingCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshSmoothingImplAsync);
        MeshDecimateCommand = new AsyncRelayCommand(RCCA(nameof(MeshDecimateCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshDecimateImplAsync);
        MeshRemeshingCommand = new AsyncRelayCommand(RCCA(nameof(MeshRemeshingCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshRemeshingImplAsync);
        MeshRelaxingCommand = new AsyncRelayCommand(RCCA(nameof(MeshRelaxingCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshRelaxingImplAsync);
        MeshCuttingCommand = new AsyncRelayCommand(RCCA(nameof(MeshCuttingCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshCuttingImplAsync);
        MeshComparisonCommand = new AsyncRelayCommand(RCCA(nameof(MeshComparisonCommand)), new AsyncRelayCommand.CA(true, HasSelection), MeshComparisonImplAsync);
        RegisterMeshCommand = new AsyncRelayCommand(RCCA(nameof(RegisterMeshCommand)), new AsyncRelayCommand.CA(true, HasSelection), RegisterMeshImplAsync);
        ImportMeshCommand = new AsyncRelayCommand(RCCA(nameof(ImportMeshCommand)), new AsyncRelayCommand.CA(true, InSimplifiedMode), ImportMeshImplAsync);
        SelectAllCommand = new RelayCommand(RCCA(nameof(SelectAllCommand)),
            new RelayCommand.CA(true, HasSelection),
            () =>
            {
                // LastOperation is only a label; SaveHistoryImplAsync uses it as the history item
                // name the next time history is saved.
                LastOperation = "MeshEditor_History_SelectAll";
                App.Current.D3DMain.VertexSelectAll();
            });

        SelectNoneCommand = new RelayCommand(RCCA(nameof(SelectNoneCommand)),
            new RelayCommand.CA(true, HasSelection),
            () =>
            {
                LastOperation = "MeshEditor_History_SelectNone";
                App.Current.D3DMain.VertexSelectNone();
            });

        InvertSelectionCommand = new RelayCommand(RCCA(nameof(InvertSelectionCommand)),
            new RelayCommand.CA(true, HasSelection),
            () =>
            {
                LastOperation = "MeshEditor_History_SelectInvert";
                App.Current.D3DMain.VertexSelectInvert();
            });

        DeleteSelectedCommand = new AsyncRelayCommand(RCCA(nameof(DeleteSelectedCommand)),
            new AsyncRelayCommand.CA(true, CanCutAndCrop),
            DeleteSelectedImplAsync);

        CropSelectedCommand = new AsyncRelayCommand(RCCA(nameof(CropSelectedCommand)),
            new AsyncRelayCommand.CA(true, CanCutAndCrop),
            CropSelectedImplAsync);

        SplitSelectedCommand = new AsyncRelayCommand(RCCA(nameof(SplitSelectedCommand)),
            new AsyncRelayCommand.CA(true, CanSplit),
            SplitSelectedMeshImplAsync);

        AddCommand = new AsyncRelayCommand(RCCA(nameof(AddCommand)),
            new AsyncRelayCommand.CA(true, InSimplifiedMode),
            AddMeshImplAsync);

        // Has no enable condition. After D3DMain drops the boundary selection, the mesh info is
        // refreshed.
        CancelHoleFillingCommand = new AsyncRelayCommand(RCCA(nameof(CancelHoleFillingCommand)),
            null,
            async () =>
            {
                await App.Current.D3DMain.CancelBoundarySelectionAsync();
                UpdateEditingMeshInfo();
            });

        FlipComponentsCommand = new AsyncRelayCommand(RCCA(nameof(FlipComponentsCommand)),
            new AsyncRelayCommand.CA(true, CanFlip),
            FlipComponentsImplAsync);

        // Saving history requires a valid license for the active app mode.
        UIPropertyS<ELicense> activeModuleLicense = LicenseDataService.Instance.GetModuleLicenseMapNoWait(AffineAppMode.ToString()).Value.ActualLicense;
        // Recomputed from the module license and true only for ELicense.Valid; any other license
        // state disables SaveHistoryCommand.
        Property<bool> hasWritingLicense = new Property<bool>(AutoCompute.Get<bool, ELicense>(activeModuleLicense, (ELicense license) => license is ELicense.Valid));
        SaveHistoryCommand = new AsyncRelayCommand(RCCA(nameof(SaveHistoryCommand)),
            new AsyncRelayCommand.CA(true, hasWritingLicense),
            SaveHistoryImplAsync);

        // Has no enable condition. TaskHoleFillingThresholdApplyImplAsync returns early when there
        // is no editing mesh.
        HoleFillingThresholdApplyCommand = new AsyncRelayCommand(RCCA(nameof(HoleFillingThresholdApplyCommand)),
           null,
           TaskHoleFillingThresholdApplyImplAsync);

        #endregion

        #region Hole filling

        string unitMM = Resources.GetString("Unit_MM");
        // Switching the mode off resets the method to NoHoleFilling. Switching it on resets
        // AddingIndex to 0, the empty entry, so no mesh to add stays selected. Either way the
        // boundary display is then updated without reloading the object.
        HoleFillingMode = new AsyncUIPropertyS<bool>(UID(nameof(HoleFillingMode)), new AsyncUIPropertyCA<bool>(new AsyncUIPropertyBase<bool>.OnChangedAsync(async (enforce, self) =>
        {
            if (!self.Value)
            {
                await HoleFillingMethod.SetAsync(EHoleFillingMethod.NoHoleFilling);
            }
            else
            {
                await AddingIndex.SetAsync(0);
            }
            await PrepareUIForHoleFillingAsync(false);
        })));

        // The inverse of HoleFillingMode, exposed for bindings that need the negated value.
        NotHoleFillingMode = new UIPropertyS<bool>(UID(nameof(NotHoleFillingMode)), UIAutoCompute.Get<bool, bool>(HoleFillingMode, a => !a));

        // Every method change goes through HoleFillingMethodImplAsync, which also sets
        // HoleFillingMode and the D3DMain selection method.
        HoleFillingMethod = new AsyncUIPropertyS<EHoleFillingMethod>(UID(nameof(HoleFillingMethod)), new AsyncUIPropertyCA<EHoleFillingMethod>(new AsyncUIPropertyBase<EHoleFillingMethod>.OnChangedAsync((enforce, self) => HoleFillingMethodImplAsync())));

        // True only for the Threshold method; PrepareUIForHoleFillingAsync then passes the
        // diameter as the boundary limit.
        ThresholdedHoleFilling = new UIPropertyS<bool>(UID(nameof(ThresholdedHoleFilling)), UIAutoCompute.Get(HoleFillingMethod, h => EHoleFillingMethod.Threshold == h));

        // Diameter in millimetres, used both as the boundary-size argument for
        // ShowBoundariesOfAsync and as the size given to Tools.Repair.
        _fillHolesDiameter = new SingleRangeParameter(DefaultPrefix(args) + "@MeshEditor_HoleSize_Name", 0.01f, 40f, 10f, 1f) { Unit = unitMM, HoldFeature = false };
        // Redraws boundaries only during thresholded hole filling; diameter changes in any other
        // state are ignored here.
        _fillHolesDiameter.ValueChangedAsync.Add(async e =>
        {
            if (!HoleFillingMode.Value) return;
            if (!ThresholdedHoleFilling.Value) return;
            await PrepareUIForHoleFillingAsync(false);
        });
        RegisterParameter(_fillHolesDiameter);

        #endregion

        // The change handler is empty. Syncing comes from the two-way setter below, which links
        // this property to D3DMain's own VertexSelectionMethod.
        VertexSelectionMethod = new AsyncUIPropertyS<EVertexSelectionMethod>(UID(nameof(VertexSelectionMethod)), new AsyncUIPropertyCA<EVertexSelectionMethod>(new AsyncUIPropertyBase<EVertexSelectionMethod>.OnChangedAsync((_, __) =>
        {
            return Task.CompletedTask;
        })));
        AsyncPropertyTwoWaySetter<EVertexSelectionMethod> _vertexSelectionMethod_setter;
        _vertexSelectionMethod_setter = new AsyncPropertyTwoWaySetter<EVertexSelectionMethod>(App.Current.D3DMain.VertexSelectionMethod, VertexSelectionMethod);
    }

    /// <summary>
    /// The show and hide branches mirror each other. Showing subscribes to the boundary and
    /// vertex-selection events, and hiding removes them in reverse order. Hiding then turns
    /// selection off and waits for queued parallel tasks to finish before returning.
    /// </summary>
    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        D3DApp target = App.Current.D3DMain;

        if (show)
        {
            // Simplified mode follows whether the view was activated statically or optionally.
            // This in turn gates import, add and split.
            InSimplifiedMode.Set(IsStaticOrOptionalActivation);
            // Passing true forces the reset to index 0, the empty entry, even if the index already
            // holds that value.
            await AddingIndex.SetAsync(0, true);

            await target.VertexSelectionMethod.SetAsync(EVertexSelectionMethod.BrushVisible);

            target.BoundarySelectionCancelledAsync.Add(D3DMain_BoundarySelectionCancelledAsync);
            target.BoundarySelectionCompletedAsync.Add(D3DMain_BoundarySelectionCompletedAsync);

            target.VertexSelectionChanged += TargetOnVertexSelectionChanged;
        }
        else
        {
            target.VertexSelectionChanged -= TargetOnVertexSelectionChanged;

            target.BoundarySelectionCancelledAsync.Remove(D3DMain_BoundarySelectionCancelledAsync);
            target.BoundarySelectionCompletedAsync.Remove(D3DMain_BoundarySelectionCompletedAsync);

            await target.VertexSelectionMethod.SetAsync(EVertexSelectionMethod.NoSelection);

            await ParallelAsyncTaskDispatcher.Instance.WaitUntilCompletedAsync();
        }
    }

    /// <summary>
    /// Cut and crop need some vertices selected but not all of them. For example, with 1000 mesh
    /// vertices a selection of 300 enables them, while 0 or 1000 does not. Flip only needs a
    /// non-empty selection. A null list counts as 0, and a missing renderer or vertex array counts
    /// as 0 vertices.
    /// </summary>
    private void TargetOnVertexSelectionChanged(object sender, Tuple<RendererBase, IEnumerable<int>> e)
    {
        int count = e.Item2?.Count() ?? 0;
        int selectedAll = e.Item1?.ExtVertices?.Length ?? 0;
        CanCutAndCrop.Set(count > 0 && count != selectedAll);
        CanFlip.Set(count > 0);
    }

    /// <summary>
    /// Clears any remembered selection method first, so SaveAndSetLastSelectionMethodAsync records
    /// the method active now before switching to NoSelection. Queued parallel tasks are awaited
    /// before the base activation runs.
    /// </summary>
    public override async Task BeforeActivationAsync()
    {
        _lastSelectionMethod = default;
        await SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod.NoSelection);

        await ParallelAsyncTaskDispatcher.Instance.WaitUntilCompletedAsync();

        await base.BeforeActivationAsync();
    }

    /// <summary>
    /// Runs when this view comes back, for example after one of the tool view models it opened. It
    /// refreshes the mesh info and restores the remembered selection method, or BrushVisible if
    /// none was saved. A history item is saved unless history is itself being restored.
    /// </summary>
    public override async Task OnReactivationAsync()
    {
        await base.OnReactivationAsync();

        UpdateEditingMeshInfo();
        await RestoreLastSelectionMethodAsync(EVertexSelectionMethod.BrushVisible);

        if (!HistoryManager.Instance.IsRestoring)
        {
            await SaveHistoryImplAsync();
        }
    }

    /// <summary>
    /// Only the renderer of the adding mesh is styled here: it is marked unused and not actively
    /// selected when advanced styles are on, placed globally, and refreshed. Every other renderer
    /// gets the base styling.
    /// </summary>
    protected override async Task SetVisualPropertiesAsync(DentalMeshRenderer r)
    {
        if (r == null) return;
        // With no adding mesh the comparison value is eDentalObject.Null, so renderers of real
        // objects fall through to the base styling.
        eDentalObject selection = AddingElement?.ObjectHandle ?? eDentalObject.Null;
        eDentalObject o = r.CurrentDentalObject;
        if (o == selection)
        {
            if (UseAdvancedRendererStyles)
            {
                await r.Unused.SetAsync(true);
                await r.ActiveSelection.SetAsync(false);
            }
            r.Position = ERendererPosition.Global;
            await r.RefreshToStyle();
        }
        else
        {
            await base.SetVisualPropertiesAsync(r);
        }
    }

    public override void AfterInitialization()
    {
        base.AfterInitialization();
        GetNameAndIcon("SymbolImage_MeshEditor");
    }

    #endregion
    #region Basics

    public override string HelpID => "VM_MeshEditorEdit";

    public IRelayCommand RegisterMeshCommand { get; }

    public IRelayCommand ImportMeshCommand { get; }

    public IRelayCommand SelectAllCommand { get; }

    public IRelayCommand SelectNoneCommand { get; }

    public IRelayCommand InvertSelectionCommand { get; }

    public IRelayCommand DeleteSelectedCommand { get; }

    public IRelayCommand CropSelectedCommand { get; }

    public IRelayCommand SplitSelectedCommand { get; }

    public IRelayCommand AddCommand { get; }

    public IRelayCommand CancelHoleFillingCommand { get; }

    public IRelayCommand FlipComponentsCommand { get; }

    public IRelayCommand SaveHistoryCommand { get; }

    public IRelayCommand MeshDecimateCommand { get; }

    public IRelayCommand MeshSmoothingCommand { get; }

    public IRelayCommand MeshRemeshingCommand { get; }

    public IRelayCommand MeshRelaxingCommand { get; }

    public IRelayCommand MeshCuttingCommand { get; }

    public IRelayCommand MeshComparisonCommand { get; }

    public IRelayCommand HoleFillingThresholdApplyCommand { get; }
    public readonly AsyncUIPropertyS<EVertexSelectionMethod> VertexSelectionMethod;

    public readonly AsyncUIPropertyS<int> AddingIndex;

    private readonly Dental.Utils.Extensions.IndexCollectionHelperC<FileListElement> _addingIndexHelper;

    public readonly AsyncUIPropertyS<bool> HoleFillingMode;

    public readonly UIPropertyS<bool> NotHoleFillingMode;

    public readonly AsyncUIPropertyS<EHoleFillingMethod> HoleFillingMethod;

    public readonly UIPropertyS<bool> ThresholdedHoleFilling;

    public readonly UIPropertyS<bool> InSimplifiedMode;

    public readonly UIPropertyS<bool> HasSelection;

    public readonly UIPropertyS<bool> CanCutAndCrop;

    public readonly UIPropertyS<bool> CanSplit;

    public readonly UIPropertyS<bool> CanFlip;

    /// <summary>
    /// Deleting and cropping change the vertex count, so the editing mesh info is refreshed after
    /// each.
    /// </summary>
    private async Task DeleteSelectedImplAsync()
    {
        LastOperation = "MeshEditor_History_SelectedDelete";
        await App.Current.D3DMain.VertexDeleteSelectedAsync();
        UpdateEditingMeshInfo();
    }

    private async Task CropSelectedImplAsync()
    {
        LastOperation = "MeshEditor_History_SelectedCrop";
        await App.Current.D3DMain.VertexCropSelectedAsync();
        UpdateEditingMeshInfo();
    }

    /// <summary>
    /// SaveHistoryBeforeOptionalTools(false) returns at once, so smoothing and decimation open
    /// without a history save, while remeshing, relaxing, cutting and comparison save one first.
    /// The vertex selection is stored so the tool can use it later.
    /// </summary>
    private async Task MeshSmoothingImplAsync()
    {
        LastOperation = "MeshEditor_History_Smoothing";
        await SaveHistoryBeforeOptionalTools(false);
        App.Current.D3DMain.SaveVertexSelectionForLater();
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshSmoothingViewModel>(this, EditingElement.ObjectHandle);
    }

    private async Task MeshDecimateImplAsync()
    {
        LastOperation = "MeshEditor_History_Decimation";
        await SaveHistoryBeforeOptionalTools(false);
        App.Current.D3DMain.SaveVertexSelectionForLater();
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshDecimateViewModel>(this, EditingElement.ObjectHandle);
    }

    private async Task MeshRemeshingImplAsync()
    {
        LastOperation = "MeshEditor_History_Remeshing";
        await SaveHistoryBeforeOptionalTools(true);
        App.Current.D3DMain.SaveVertexSelectionForLater();
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshRemeshViewModel>(this, EditingElement.ObjectHandle);
    }

    private async Task MeshRelaxingImplAsync()
    {
        LastOperation = "MeshEditor_History_Relaxing";
        await SaveHistoryBeforeOptionalTools(true);
        App.Current.D3DMain.SaveVertexSelectionForLater();
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshRelaxingViewModel>(this, EditingElement.ObjectHandle);
    }

    /// <summary>
    /// Unlike the four tools above, cutting and comparison do not store the vertex selection before
    /// opening.
    /// </summary>
    private async Task MeshCuttingImplAsync()
    {
        LastOperation = "MeshEditor_History_Cutting";
        await SaveHistoryBeforeOptionalTools(true);
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshCuttingViewModel>(this, EditingElement.ObjectHandle);
    }

    private async Task MeshComparisonImplAsync()
    {
        LastOperation = "MeshEditor_History_Comparison";
        await SaveHistoryBeforeOptionalTools(true);
        await StaticallyActivatedToolViewModelBase<eDentalObject>.ActivateInstanceAsync<MeshComparisonViewModel>(this, EditingElement.ObjectHandle);
    }

    /// <summary>
    /// Registration and import receive the editing index, not the object handle.
    /// </summary>
    private Task RegisterMeshImplAsync()
    {
        LastOperation = "MeshEditor_History_Registration";
        return StaticallyActivatedToolViewModelBase<int>.ActivateInstanceAsync<MeshEditorRegistrationViewModel>(this, EditingIndex.Value);
    }

    private Task ImportMeshImplAsync()
    {
        LastOperation = "MeshEditor_History_Import";
        // In GammaAligner mode import goes through the static LinkToDSP hook instead of the import
        // tool.
        if (Resources.AppModeProperty.Value == EAppMode.GammaAligner)
        {
            LinkToDSP?.Invoke(this);
            return Task.CompletedTask;
        }
        else
        {
            return StaticallyActivatedToolViewModelBase<int>.ActivateInstanceAsync<MeshEditorImportViewModel>(this, EditingIndex.Value);
        }
    }

    private async Task SplitSelectedMeshImplAsync()
    {
        LastOperation = "MeshEditor_History_SelectedSplit";
        // A null result becomes eDentalObject.Null, so a failed split returns before any list
        // change.
        eDentalObject newMesh = await App.Current.D3DMain.VertexSplitSelectedAsync() ?? eDentalObject.Null;
        if (newMesh.IsNull()) return;

        FileListElement oldItem = EditingElement;
        if (oldItem == null) return;

        // The new mesh is tagged with the "frommesheditor" attribute, but a null handle is still
        // wrapped in a FileListElement and added.
        HandleEx h = StateMachine.Instance.GetHandleExOf(newMesh);
        h?.AddAttribute("frommesheditor");
        FileListElement newObject = new FileListElement(h);
        Objects.UIAdd(newObject);

        PatchSlotAdd(0, newMesh);

        await App.Current.D3DMain.FetchObjectAsync(newMesh);
        int prevIndex = EditingIndex.Value;
        // Re-setting the unchanged editing index with true lets OnEditingIndexChangedAsync rebuild
        // AddingMeshes so it includes the new mesh.
        await EditingIndex.SetAsync(prevIndex, true);
        // The new mesh is last in Objects, and AddingMeshes has the same length (one entry
        // removed, Empty inserted). For example, with 4 objects the new mesh is at adding index 3
        // = Objects.Count - 1.
        await AddingIndex.SetAsync(Objects.Count - 1, true);
    }

    private async Task AddMeshImplAsync()
    {
        LastOperation = "MeshEditor_History_MeshAdd";
        FileListElement oldItem = EditingElement;
        if (oldItem == null) return;

        FileListElement newItem = AddingElement;
        if (newItem == null) return;

        int i1 = EditingIndex.Value;
        // Subtracting 1 drops the Empty entry at position 0 of AddingMeshes.
        int i2 = AddingIndex.Value - 1;

        // After the swap, newItem is the element at the lower index and receives the result, and
        // oldItem is destroyed. For example, editing 1 and AddingIndex 3 gives i2 = 2, so the
        // editing mesh is kept. Editing 3 and AddingIndex 2 gives i2 = 1, so the adding mesh is
        // kept and becomes the editing mesh at index 1.
        if (i1 < i2)
        {
            (oldItem, newItem) = (newItem, oldItem);
        }

        int prevIndex = Math.Min(i1, i2);

        HandleEx ri1 = StateMachine.Instance.GetHandleExOf(newItem.ObjectHandle);
        HandleEx ri2 = StateMachine.Instance.GetHandleExOf(oldItem.ObjectHandle);

        // Meshes whose handles share a file source, compared case-insensitively, are joined; any
        // other pair, or a missing handle, goes through AddMeshes.
        bool join = ri1 != null && ri2 != null && string.Equals(ri1.FileSource, ri2.FileSource, StringComparison.OrdinalIgnoreCase);

        DispatchedParallelTask task = join
            ? Tools.Tools.JoinMeshes(oldItem.ObjectHandle, newItem.ObjectHandle, newItem.ObjectHandle)
            : Tools.Tools.AddMeshes(oldItem.ObjectHandle, newItem.ObjectHandle, newItem.ObjectHandle);

        await task.WaitUntilFinished();
        // A failed merge returns before anything is removed, so both meshes stay in the list.
        if (!task.Succeeded) return;

        // Teardown order: patch slot, both renderers, the core object, then the list entry. Only
        // after that is the surviving mesh fetched and its renderer reloaded from the core.
        PatchSlotRemove(0, oldItem.ObjectHandle);

        await Dental.Utils.Extensions.WhenAllNonNull(new Task[] { AddingMesh?.DisposeAsync(), EditingMesh?.DisposeAsync() });
        await Dental.VisLib.Core.Tools.Destroy(new eDentalObject[] { oldItem.ObjectHandle }).WaitUntilFinished();

        Objects.UIRemove(oldItem);

        await App.Current.D3DMain.FetchObjectAsync(newItem.ObjectHandle);
        await Dental.Utils.Extensions.AwaitIfNonNull(App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(newItem.ObjectHandle)?.RefreshMeshFromCoreAsync());

        // The kept mesh sits at the lower of the two indices, so selecting prevIndex keeps it as
        // the editing mesh.
        await EditingIndex.SetAsync(prevIndex, true);
    }

    private async Task FlipComponentsImplAsync()
    {
        LastOperation = "MeshEditor_History_FlipComponents";
        await App.Current.D3DMain.ComponentFlipSelectedAsync();
    }

    private async Task TaskHoleFillingThresholdApplyImplAsync()
    {
        // A busy message covers the repair and the boundary redraw; disposing the region ends it
        // even on an early return.
        using (new BusyMessage.RegionByResource("MeshEditor_FillingHoles"))
        {
            LastOperation = "MeshEditor_History_HoleFilling_Threshold";
            DentalMeshRenderer m = EditingMesh;
            if (m == null) return;

            // Repairs the editing mesh using the current diameter, then redraws boundaries with a
            // reload so the repaired geometry is shown.
            await Tools.Tools.Repair(new eDentalObject[] { m.CurrentDentalObject }, _fillHolesDiameter.Value).WaitUntilFinished();
            await PrepareUIForHoleFillingAsync();
        }
    }

    #endregion
    #region Main program

    /// <summary>
    /// Rebuilds AddingMeshes from every object except the editing one, with Empty at the front. For
    /// example, objects A,B,C editing 1 gives Empty,A,C; index -1 gives Empty,A,B,C. The adding
    /// selection is then forced back to the empty entry.
    /// </summary>
    protected override async Task OnEditingIndexChangedAsync()
    {
        List<FileListElement> n = new(Objects);
        int idx = EditingIndex.Value;
        if (-1 != idx)
        {
            n.RemoveAt(idx);
        }
        n.Insert(0, FileListElement.Empty);
        AddingMeshes.UIAddRange(n, true, null, true);
        await AddingIndex.SetAsync(0, true);
    }

    /// <summary>
    /// The adding mesh gets a new default Style instead of the base style; Null handles always use
    /// the base style.
    /// </summary>
    public override Style GetStyle(eDentalObject o)
    {
        eDentalObject selection = AddingElement?.ObjectHandle ?? eDentalObject.Null;
        if (o == selection && !o.IsNull())
        {
            return new Style();
        }

        return base.GetStyle(o);
    }
    private FileListElement AddingElement => _addingIndexHelper.GetValue();
    private DentalMeshRenderer AddingMesh => App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(AddingElement?.ObjectHandle ?? eDentalObject.Null);
    /// <summary>
    /// Wraps the diameter parameter in an array for UI binding.
    /// </summary>
    public SingleRangeParameter[] BindingFillHolesDiameter => [_fillHolesDiameter];

    #region Hole filling

    private readonly SingleRangeParameter _fillHolesDiameter;

    /// <summary>
    /// Non-zero while HoleFillingMethodImplAsync runs, so a boundary-selection cancel raised during
    /// a method switch does not turn HoleFillingMode off.
    /// </summary>
    private int _inSetting;

    /// <summary>
    /// Each method sets the D3DMain point count and selection method before turning HoleFillingMode
    /// on. Threshold also clears the vertex selection, since it needs no picked points.
    /// NoHoleFilling turns the mode off and restores the remembered selection method. Undefined
    /// only redraws the boundary display.
    /// </summary>
    private async Task HoleFillingMethodImplAsync()
    {
        Interlocked.Increment(ref _inSetting);
        D3DApp target = App.Current.D3DMain;
        switch (HoleFillingMethod.Value)
        {
            case EHoleFillingMethod.NoHoleFilling:
                await HoleFillingMode.SetAsync(false);
                await RestoreLastSelectionMethodAsync(EVertexSelectionMethod.BrushVisible);
                break;
            case EHoleFillingMethod.Partial:
                LastOperation = "MeshEditor_History_HoleFilling_Partial";
                target.RequestedNumberOfPoints.Set(2);
                await SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod.Boundary);
                await HoleFillingMode.SetAsync(true);
                break;
            case EHoleFillingMethod.Bridge:
                LastOperation = "MeshEditor_History_HoleFilling_Bridge";
                target.RequestedNumberOfPoints.Set(2);
                await SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod.Boundary);
                await HoleFillingMode.SetAsync(true);
                break;
            case EHoleFillingMethod.Complete:
                LastOperation = "MeshEditor_History_HoleFilling_Complete";
                target.RequestedNumberOfPoints.Set(1);
                await SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod.Boundary);
                await HoleFillingMode.SetAsync(true);
                break;
            case EHoleFillingMethod.Threshold:
                LastOperation = "MeshEditor_History_HoleFilling_Threshold";
                target.RequestedNumberOfPoints.Set(0);
                await SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod.NoSelection);
                target.ResetVertexSelection(null);
                await HoleFillingMode.SetAsync(true);
                break;
        }
        await PrepareUIForHoleFillingAsync(false);
        Interlocked.Decrement(ref _inSetting);
    }

    /// <summary>
    /// Null means no method is remembered; RestoreLastSelectionMethodAsync clears it again after
    /// use.
    /// </summary>
    private EVertexSelectionMethod? _lastSelectionMethod;

    private async Task SaveAndSetLastSelectionMethodAsync(EVertexSelectionMethod newMethod)
    {
        // Only the first method seen is remembered, so a chain of switches such as Boundary then None
        // still restores the user's original method. A current value of None is never stored.
        if (!_lastSelectionMethod.HasValue)
        {
            EVertexSelectionMethod current = App.Current.D3DMain.VertexSelectionMethod.Value;
            if (current != EVertexSelectionMethod.NoSelection)
            {
                _lastSelectionMethod = current;
            }
        }

        await App.Current.D3DMain.VertexSelectionMethod.SetAsync(newMethod);
    }

    /// <summary>
    /// Falls back to the given method when nothing was remembered, then forgets the value so the
    /// next save records a fresh one.
    /// </summary>
    private async Task RestoreLastSelectionMethodAsync(EVertexSelectionMethod enforce)
    {
        await App.Current.D3DMain.VertexSelectionMethod.SetAsync(_lastSelectionMethod ?? enforce);
        _lastSelectionMethod = null;
    }

    /// <summary>
    /// Leaves hole-filling mode when the user cancels a boundary selection, except during a method
    /// switch.
    /// </summary>
    private async Task D3DMain_BoundarySelectionCancelledAsync()
    {
        if (_inSetting != 0) return;
        await HoleFillingMode.SetAsync(false);
    }

    /// <summary>
    /// Uses the points requested in HoleFillingMethodImplAsync: two boundary selections for Partial
    /// and Bridge, one index for Complete. Threshold and the other methods create no task, so
    /// nothing runs. Boundaries are redrawn with a reload only when the task succeeds.
    /// </summary>
    private async Task D3DMain_BoundarySelectionCompletedAsync(BoundarySelection[] e)
    {
        using (new BusyMessage.RegionByResource("MeshEditor_FillingHoles"))
        {
            DispatchedParallelTask task = null;
            switch (HoleFillingMethod.Value)
            {
                case EHoleFillingMethod.Partial:
                    task = Tools.Tools.PartialHoleFilling(EditingElement.ObjectHandle, e[0], e[1]);
                    break;
                case EHoleFillingMethod.Bridge:
                    task = Tools.Tools.BridgeHoleFilling(EditingElement.ObjectHandle, e[0], e[1]);
                    break;
                case EHoleFillingMethod.Complete:
                    task = Tools.Tools.CompleteHoleFilling(EditingElement.ObjectHandle, e[0].SelectedIndex);
                    break;
            }

            if (task != null)
            {
                await task.WaitUntilFinished();
                if (task.Succeeded)
                {
                    await PrepareUIForHoleFillingAsync();
                }
            }
        }
    }

    /// <summary>
    /// Outside hole-filling mode a null mesh is passed, which hides boundaries. The size limit is
    /// the diameter for Threshold and -1 for the other methods.
    /// </summary>
    private async Task PrepareUIForHoleFillingAsync(bool reloadObject = true)
    {
        await App.Current.D3DMain.ShowBoundariesOfAsync(HoleFillingMode.Value ? EditingMesh : null,
                                                        reloadObject,
                                                        ThresholdedHoleFilling.Value ? _fillHolesDiameter.Value : -1f);
    }

    #endregion
    #endregion
    #region History management

    /// <summary>
    /// Keys under which CollectOptionalParameters stores this view's state and
    /// RestoreToolStateAsync reads it back.
    /// </summary>
    protected const string TagAddingIndex = "addingindex";

    protected const string TagSelectionMethodIndex = "selectionmethodindex";

    protected const string TagHoleFillingMethod = "holefillingmethod";

    protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
        base.CollectOptionalParameters(parameters);
        parameters.Add(TagAddingIndex, AddingIndex.Value);
        parameters.Add(TagSelectionMethodIndex, VertexSelectionMethod.Value);
        parameters.Add(TagHoleFillingMethod, HoleFillingMethod.Value);
    }

    /// <summary>
    /// Stores the current vertex selection with the history item; without a LastOperation the item
    /// uses the default label.
    /// </summary>
    public async Task SaveHistoryImplAsync()
    {
        await HistoryManager.AddHistoryItemAsync(this, LastOperation ?? "MeshEditor_History_Default", App.Current.D3DMain.GetSelectedVertices());
    }

    /// <summary>
    /// LastOperation is cleared first so restoring does not relabel later saves. The hole-filling
    /// method is restored after the selection method because it may switch the selection method
    /// itself. Missing tags fall back to BrushVisible, NoHoleFilling and -1, and the stored vertex
    /// selection is applied last.
    /// </summary>
    protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
    {
        LastOperation = null;
        await base.RestoreToolStateAsync(e);

        e.ParseSafely(TagSelectionMethodIndex, out EVertexSelectionMethod vMode, EVertexSelectionMethod.BrushVisible, Conversions.AsEnum<EVertexSelectionMethod>);
        await VertexSelectionMethod.SetAsync(vMode);

        e.ParseSafely(TagHoleFillingMethod, out EHoleFillingMethod fMode, EHoleFillingMethod.NoHoleFilling, Conversions.AsEnum<EHoleFillingMethod>);
        await HoleFillingMethod.SetAsync(fMode);

        e.ParseSafely(TagAddingIndex, out int addingIndex, -1, Conversions.AsInt);
        await AddingIndex.SetAsync(addingIndex);

        App.Current.D3DMain.SetSelectedVertices(e?.GetBinaryData<int>());
    }

    /// <summary>
    /// Used before opening tools; skips the save when asked not to or while history is being
    /// restored, so a restore does not add new items.
    /// </summary>
    private Task SaveHistoryBeforeOptionalTools(bool save)
    {
        if (!save || HistoryManager.Instance.IsRestoring) return Task.CompletedTask;
        else return SaveHistoryImplAsync();
    }

    #endregion
}
