/*
 * Drives the single-tooth editor for a tooth library of 28 slots: a flip control over indices 0–27
 * picks a tooth, and SetShowToothAsync shows and pins that tooth in App.Current.D3DMain and
 * rebuilds its list of editing modes. Property chains built in the constructor keep editing mode,
 * z-shadow and context in sync with the renderer and the shown tooth, and they derive the enable
 * state of each command. Save and gingiva recomputation write edited teeth and copy each onto its
 * paired mirror tooth. Split and Join rename tooth files on disk, rewrite config.xml, then close
 * and reopen the library and show the same tooth again. Visibility changes save and restore the
 * view constraints, arrow visibility and the z-shadow flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels;

/// <summary>
/// Implements IFlipControlledVM by forwarding its members to Adapter, whose items are the tooth
/// indices held in _modes.
/// </summary>
public class ToothEditorViewModel : EditableToothToolViewModelBase, IFlipControlledVM
{
    /// <summary>
    /// Editing mode captured when a tooth switch starts, so that SetToothObjectsAsync can select it
    /// again for the new tooth if that tooth still offers it; it is set back to null once the
    /// switch completes.
    /// </summary>
    private OnToothObject _previousMode;
    public readonly AsyncUIPropertyS<bool> IsClosedCurve;
    public readonly UIPropertyS<bool> IsCurveAvailable;
    public readonly AsyncUIPropertyC<OnToothObject> EditingMode;
    /// <summary>
    /// Renderer that is currently pinned; UpdatePinnedStatusAsync swaps it atomically so that the
    /// previous one can be unpinned.
    /// </summary>
    private RendererBase _pinnedTooth;

    public ToothEditorViewModel() : this(CtorArgs.Default) { }

    public ToothEditorViewModel(CtorArgs args): base(args)
    {
        var target = App.Current.D3DMain;

        // The adapter's items are the fixed list 0–27. Picking an item runs AdapterCallbackAsync,
        // which shows that tooth, and AdapterText builds the label.
        Adapter = new(GetAdapterDataOnce(), AdapterCallbackAsync, AdapterText);
        Translator = new(GetTranslatorText);
        AdapterMaxIndex = Adapter.MaxIndex;
        AdapterTextLabel = Adapter.Text;
        AdapterSelectedIndex = Adapter.SelectedIndex;

        CanSwitch = Adapter.CanSwitch;

        ContainsMultipleItems = new(UID(nameof(ContainsMultipleItems)));
        // Copies the adapter's multiple-item flag into ContainsMultipleItems in one direction
        // only.
        PropertyOneWaySetter<bool> a = new(Adapter.ItemsCW.ContainsMultipleItems, ContainsMultipleItems);
        VerifiedEverything = new(UID(nameof(VerifiedEverything)), new UIPropertyCA<bool>(null, true, null, null));

        // Both curve flags read from the current EditableTeeth and fall back to false when no
        // teeth are loaded; IsClosedCurve is two-way, so the UI can also write it.
        IsCurveAvailable = new(UID(nameof(IsCurveAvailable)), UITypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.IsCurveAvailable.ChainValue(c) ?? false));
        IsClosedCurve = new(UID(nameof(IsClosedCurve)), AsyncUITwoWayTypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.IsClosedCurve.ChainValue(c) ?? false));

        // The editing-mode choices are indexed over EditingModes, and the property's own callback
        // does nothing. The setter that follows keeps it two-way with the renderer's EditingMode,
        // so the renderer holds the real state.
        EditingMode = new(UID(nameof(EditingMode)), new AsyncUIPropertyCA<OnToothObject>((enforce, self) => Task.CompletedTask, null, null, null, false, new IndexedOn<OnToothObject>(() => EditingModes)), false);
        AsyncPropertyTwoWaySetter<OnToothObject> b = new(target.EditingMode, EditingMode);
        // Save is enabled only while IsSavingNecessary is true.
        SaveCommand = new AsyncRelayCommand(RCCA(nameof(SaveCommand)), new AsyncRelayCommand.CA(true, IsSavingNecessary), SaveImplAsync);

        // Each time _dynamicLegendSource changes, _dynamicLegend is filled from that renderer's
        // DynamicLegend, or from the empty list when the source is null.
        PropertyCollectionAdapter<EditableMeshRenderer, OnToothObject> pca = new(_dynamicLegendSource, r => r?.DynamicLegend ?? _emptyLegend, _dynamicLegend);
        // The filter accepts every item, so this view only sorts the legend.
        SortedDynamicLegend = new(new FilteredObservableCollection<OnToothObject>.CtorArgs(to => true, null, null, null, null, l => l.Sort(), null, false), this, _dynamicLegend, null, null);

        // Additional controls are shown only while the editing-mode kind is Bleaching.
        DisplayAdditionalControls = new(UID(nameof(DisplayAdditionalControls)), UIAutoCompute.Get<bool, OnToothObject.EKind>(target.EditingModeKind, k => k == OnToothObject.EKind.Bleaching));

        // Arrows are hidden for every editing-mode kind other than Bleaching and Default. The
        // setter is attached only while the editor is visible, as switched in OnVisibilityChanged.
        _arrowsSetter = new(_ => { target.HideArrows.Set(_.ReadonlyValue != OnToothObject.EKind.Bleaching && _.ReadonlyValue != OnToothObject.EKind.Default); }, false);

        // Two-way with the shown tooth's UseZShadow, and true when no tooth is shown.
        UseZShadow = new(UID(nameof(UseZShadow)), UITwoWayTypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShownTooth.ChainValue(c)?.UseZShadow.ChainValueOrNull(c) ?? true));
        Shadow = new(UID(nameof(Shadow)));
        // Split is enabled only for a shown tooth that is in use and paired.
        var removeShadow = new Property<bool>(TypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShownTooth.ChainValue(c) is { } t && !t.Unused.ChainValue(c) && t.IsPaired.ChainValue(c)));

        SplitCmd = new AsyncRelayCommand(RCCA(nameof(SplitCmd)), new AsyncRelayCommand.CA(true, removeShadow), SplitImplAsync);

        // Join requires a tooth that is in use and not paired, so Split and Join are never enabled
        // at the same time.
        var joinShadow = new Property<bool>(TypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShownTooth.ChainValue(c) is { } t && !t.Unused.ChainValue(c) && !t.IsPaired.ChainValue(c)));
        JoinCmd = new AsyncRelayCommand(RCCA(nameof(JoinCmd)), new AsyncRelayCommand.CA(true, joinShadow), JoinImplAsync);

        // Copy only requires an unpaired tooth, whether or not it is marked Unused.
        var copyShadow = new Property<bool>(TypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShownTooth.ChainValue(c) is { } t && !t.IsPaired.ChainValue(c)));
        CopyCmd = new AsyncRelayCommand(RCCA(nameof(CopyCmd)), new AsyncRelayCommand.CA(true, copyShadow), CopyImplAsync);

        // The six rotate commands pass axis 1, 2 or 3 and a step of -1 or +1, and have no enable
        // condition.
        RotateOxMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOxMinusCmd)), null, () => RotateImplAsync(1, -1));
        RotateOxPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOxPlusCmd)), null, () => RotateImplAsync(1, +1));
        RotateOyMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOyMinusCmd)), null, () => RotateImplAsync(2, -1));
        RotateOyPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOyPlusCmd)), null, () => RotateImplAsync(2, +1));
        RotateOzMinusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOzMinusCmd)), null, () => RotateImplAsync(3, -1));
        RotateOzPlusCmd = new AsyncRelayCommand(RCCA(nameof(RotateOzPlusCmd)), null, () => RotateImplAsync(3, +1));

        // Rotation and gingiva recomputation are available only while the app mode is ToothEditor.
        CanRotate = new(UID(nameof(CanRotate)), UIAutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, static k => k == EAppMode.ToothEditor));
        var useGingivaComputing = new Property<bool>(AutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, static am => am == EAppMode.ToothEditor));
        RecomputeGingivaCmd = new AsyncRelayCommand(RCCA(nameof(RecomputeGingivaCmd)), new AsyncRelayCommand.CA(true, useGingivaComputing), RecomputeGingivaImplAsync);

        MirrorCmd = new AsyncRelayCommand(RCCA(nameof(MirrorCmd)), null, MirrorImplAsync);
        FlipCmd = new AsyncRelayCommand(RCCA(nameof(FlipCmd)), null, FlipImplAsync);

        HolesDetected = new(UID(nameof(HolesDetected)), UITypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShownTooth.ChainValue(c)?.WithHoles.ChainValue(c) ?? false));
        ShowContext = new(UID(nameof(ShowContext)), AsyncUITwoWayTypeSafeChain.Get<bool>(c => EditableTeeth.ChainValue(c)?.ShowContext.ChainValue(c) ?? true));
    }

    public override void ResetToStandardView()
    {
        base.ResetToStandardView();
        // Matches the -Z projection that OnVisibilityChanged applies when the editor is shown.
        PreferredView = D3DApp.EViewProjection.NegativeZ;
    }

    public override void AfterInitialization()
    {
        base.AfterInitialization();
        GetNameAndIcon("SymbolImageEditor");
    }

    public override async Task OnStaticActivationAsync()
    {
        // ActivationData is a 0-based tooth index, and null falls back to tooth 0. The z-shadow
        // value saved on the last hide is applied again after base activation.
        await SetAsync(ActivationData ?? 0);
        await base.OnStaticActivationAsync();
        UseZShadow.Set(_zShadowState);
    }

    public override async Task OnVisibilityChanged(bool show)
    {
        // Teeth are locked before the editor hides, while EditableTeeth is still available.
        if (!show && EditableTeeth.Value is { } et)
        {
            await et.LockTeethAfterEditing();
        }

        var target = App.Current.D3DMain;
        if (show)
        {
            // On show, the view faces -Z at zoom 5. On hide, the pinned tooth is unpinned.
            target.SetViewProjection(D3DApp.EViewProjection.NegativeZ);
            target.SetZoomFactor(5.0f);
        }
        else
        {
            await UpdatePinnedStatusAsync(null);
        }
        
        await target.SetGlobalCSAsync(show);
        // While the editor is hidden, rotation and translation are constrained. While it is shown,
        // the default constraints apply.
        target.Constraints.Set(show ? D3DApp.EConstraints.Default : D3DApp.EConstraints.Rotation | D3DApp.EConstraints.Translation);

        if (show)
        {
            // The shadow brush is the default tooth diffuse colour at half intensity. For example,
            // a diffuse of (0.8, 0.6, 0.4) gives bytes (102, 76, 51), since 76.5 truncates to 76.
            var shadowColor = StyleManager.Instance["Tooth:Default"].Diffuse.Vector3;
            await AsyncTasks.RunInUIAsync(() =>
            {
                var color = Color.FromArgb(255,
                    (byte)(shadowColor.X * 0.5f * 255.0f),
                    (byte)(shadowColor.Y * 0.5f * 255.0f),
                    (byte)(shadowColor.Z * 0.5f * 255.0f));
               
                Shadow.Set(new SolidColorBrush(color));
            });
            // The current arrow visibility is saved before the setter starts driving it, and it is
            // restored and reset on hide.
            _arrowsState = target.HideArrows.Value;
            _arrowsSetter.Switch(target.EditingModeKind, callEvent: true);
        }
        else
        {
            _arrowsSetter.Switch(null, callEvent: true);
            target.HideArrows.Set(_arrowsState);
            _arrowsState = false;
        }

        await base.OnVisibilityChanged(show);
        if (!show)
        {
            // The z-shadow value is saved for the next activation and turned off while the editor
            // is hidden.
            _zShadowState = UseZShadow.Value;
            UseZShadow.Set(false);
        }
    }

    public override string HelpID => "VM_ToothEditor";

    /// <summary>
    /// Checks run in order: the shown tooth is visible, then any context renderer is visible, then
    /// MarkPosterior1/2 objects are invisible, and every other renderer falls back to the base
    /// style.
    /// </summary>
    public override Style GetStyle(RendererBase r) => 
        r == EditableTeeth.Value?.ShownTooth.Value ?
            Style.Visible :
            r.Context.Value ?
                Style.Visible :
                r.CurrentToolObject == eToolObject.MarkPosterior1 || r.CurrentToolObject == eToolObject.MarkPosterior2 ?
                    Style.Invisible :
                    base.GetStyle(r);

    protected override async Task SetToothObjectsAsync()
    {
        var singleton = OnToothObjects.Instance;
        await singleton.LoadAsync();
            
        var tos = singleton.ToothObjects;
        // A shown tooth marked Unused only gets tool objects of kind Default. With no teeth
        // loaded, -1 is passed to CheckConditions.
        var fixedTooth = EditableTeeth.Value?.ShownTooth.Value?.Unused.Value is true;
        var numTooth = EditableTeeth.Value?.ShowTooth ?? -1;


        var filteredTos = new List<OnToothObject>();
        foreach (var to in tos)
        {
            if (fixedTooth && to.Kind != OnToothObject.EKind.Default)
                continue;
            if (!to.CheckConditions(numTooth))
                continue;
            filteredTos.Add(to);
        }

        // The list is cleared first so that modes from the previous tooth are dropped before the
        // filtered set is added.
        await AsyncTasks.RunInUIAsync(() => EditingModes.Clear());
        await EditingModes.UIAddRangeAsync(filteredTos);
            
        // ReadOnly becomes the fallback tool in the ToothEditor, PreGingivaLineEdit and PreAll app
        // modes, and TranslationRotation in the rest.
        var defaultTool = D3DApp.TranslationRotation;
        if (Resources.AppModeProperty.Value is
            EAppMode.ToothEditor or
            EAppMode.PreGingivaLineEdit or
            EAppMode.PreAll)
        {
            defaultTool = D3DApp.ReadOnly;
        }

        // The previous mode is kept only if the new list still contains it. Otherwise the first
        // filtered object is used, and the default tool when the list is empty.
        var previous = _previousMode;
        if (!filteredTos.Contains(previous))
            previous = null;

        await EditingMode.SetAsync(previous ?? filteredTos.FirstOrDefault() ?? defaultTool);
    }

    protected override Task PointerPressedImplAsync(string index) => Task.CompletedTask;

    /// <summary>
    /// Both jaws are hidden and the teeth switch between edit mode (shown) and overview mode
    /// (hidden); assembly mode is always off.
    /// </summary>
    protected override async Task SetTeethPropertiesAsync(bool show)
    {
        if (EditableTeeth.Value is null)
            return;

        await EditableTeeth.Value.SetShowLJAsync(false);
        await EditableTeeth.Value.SetShowUJAsync(false);

        await EditableTeeth.Value.SetExtOverviewModeAsync(!show);
        await EditableTeeth.Value.SetExtEditModeAsync(show);
        await EditableTeeth.Value.SetExtAssemblyModeAsync(false);
    }

    /// <summary>
    /// The argument is 1-based and is decremented here, which is why callers pass index + 1.
    /// </summary>
    private async Task SetShowToothAsync(int value)
    {
        await App.Current.D3DMain.ClearSelectionAsync();

        _previousMode = EditingMode.Value;

        var zShadowState = UseZShadow.Value;
        var before = EditableTeeth.Value?.ShowTooth ?? 0;
        value--;

        if (EditableTeeth.Value is not null)
        {
            // The tooth is shown and any pin is cleared, and the legend is detached. If the index
            // did not change, the method returns here.
            await EditableTeeth.Value.SetShowToothAsync(value % 28, zShadowState);
        }
        await UpdatePinnedStatusAsync(null);

        _dynamicLegendSource.Set(null);
        if (before == value)
            return;

        if (EditableTeeth.Value is not null)
        {
            // For a new index, the tooth is shown, pinned and made the sticky vertex-selection
            // target.
            await EditableTeeth.Value.SetShowToothAsync(value, zShadowState);
        }

        var set = EditableTeeth.Value?.ShownTooth.Value;
        await UpdatePinnedStatusAsync(set);

        var target = App.Current.D3DMain;
        target.VertexSelectionRenderer.Set(set);
        target.StickySelection.Set(set is not null);
        if (set is not null)
        {
            // DisplayContent is turned off and then on again, so a change is raised even when it
            // was already true.
            await set.DisplayContent.SetAsync(false);
            await set.DisplayContent.SetAsync(true);

            // Editing modes are rebuilt for the new tooth while _previousMode still holds the
            // earlier selection, then the legend is attached and curve and point selection are
            // cleared.
            await SetToothObjectsAsync();

            _dynamicLegendSource.Set(set);

            await set.SetSelectedCurveAsync(null);
            await set.SetSelectedPointAsync(null);
        }

        _previousMode = null;
    }

    private async Task UpdatePinnedStatusAsync(RendererBase set)
    {
        // The new renderer is swapped in atomically. The old one is unpinned before the new one is
        // pinned, and passing null only unpins.
        var unSet = Interlocked.Exchange(ref _pinnedTooth, set);
        if (unSet is not null)
        {
            await unSet.Pinned.SetAsync(false, callCallback: true);
        }
        if (set is not null)
        {
            await set.Pinned.SetAsync(true, callCallback: true);
        }
    }

    public IRelayCommand SaveCommand { get; }

    /// <summary>
    /// Only edited teeth are saved. Each saved tooth is then copied onto its mirror, with the
    /// mirror's own number, when that mirror exists, is paired and has an index.
    /// </summary>
    private async Task SaveImplAsync()
    {
        var et = EditableTeeth.Value;
        if (et is null)
            return;

        foreach (var t in et.GetAllTeeth())
        {
            if (t is null)
                continue;
            if (!t.Edited.Value)
                continue;

            await t.SaveAsync();

            var anotherT = et.GetMirrorOf(t);
            if (anotherT is null)
                continue;
            if (!anotherT.IsPaired.Value)
                continue;

            var anotherIndex = et.GetIndexOfMirrorOf(t);
            if (anotherIndex == -1)
                continue;

            await anotherT.CopyOfAsync(t, number: anotherIndex);
        }
    }

    public IRelayCommand RecomputeGingivaCmd { get; }

    /// <summary>
    /// Ensures the shown tooth has a gingiva line, saves it, and then propagates it to a paired
    /// mirror the same way SaveImplAsync does.
    /// </summary>
    protected async Task RecomputeGingivaImplAsync()
    {
        var et = EditableTeeth.Value;
        if (et is null)
            return;

        var t = et.ShownTooth.Value;
        if (t is null)
            return;

        await t.EnsureGingivaLineExistsAsync(true);
        await t.SaveAsync();

        var anotherT = et.GetMirrorOf(t);
        if (anotherT is null)
            return;
        if (!anotherT.IsPaired.Value)
            return;
        
        var anotherIndex = et.GetIndexOfMirrorOf(t);
        if (anotherIndex == -1)
            return;

        await anotherT.CopyOfAsync(t, number: anotherIndex);
    }

    /// <summary>
    /// 28 slots, which AdapterText decodes as 4 sides of 7 teeth.
    /// </summary>
    private readonly ObservableCollection<int> _modes = new(Enumerable.Range(0, 28));
    private readonly Property<EditableMeshRenderer> _dynamicLegendSource = new();
    private readonly ObservableCollection<OnToothObject> _emptyLegend = new();
    private readonly ObservableCollection<OnToothObject> _dynamicLegend = new();
    /// <summary>
    /// Z-shadow value saved when the editor hides and applied again on activation; it starts as
    /// true.
    /// </summary>
    private bool _zShadowState = true;
    public readonly FlipControlAdapter<int> Adapter;
    public readonly UIPropertyS<bool> VerifiedEverything;
    public readonly FilteredObservableCollection<OnToothObject> SortedDynamicLegend;
    public readonly UIPropertyS<bool> UseZShadow;
    public readonly UIPropertyC<Brush> Shadow;

    private ObservableCollection<int> GetAdapterDataOnce() => _modes;
    private Task AdapterCallbackAsync(int selValue, int selIndex) => AdapterCallbackImplAsync(selValue, selIndex);
    /// <summary>
    /// Adds 1 because SetShowToothAsync takes a 1-based index.
    /// </summary>
    private Task AdapterCallbackImplAsync(int selValue, int selIndex) => SetShowToothAsync(selValue + 1);
    /// <summary>
    /// Shows the tooth for a 0-based index and then moves the flip control's selection to match it.
    /// </summary>
    private async Task SetAsync(int value, bool enforce = false)
    {
        await SetShowToothAsync(value + 1);
        await Adapter.SetSelectedItemAsync(value, enforce: enforce);
    }
    /// <summary>
    /// Index 9 gives side 1 + 9/7 = 2 and tooth 1 + 9%7 = 3, which are formatted through the
    /// LibEd_Side_Tooth resource.
    /// </summary>
    private string AdapterText(int selValue, int _, int __)
    {
        var side = 1 + selValue / 7;
        var tooth = 1 + selValue % 7;
        return Resources.GetString("LibEd_Side_Tooth", side, tooth);
    }

    public ISyncPropertyByType<int> AdapterMaxIndex { get; }
    public ISyncPropertyByType<string> AdapterTextLabel { get; }
    public IAsyncPropertyByType<int> AdapterSelectedIndex { get; }
    public bool AllowReiteration => true;
    public bool AllowNoSelection => false;
    public UIPropertyS<bool> ContainsMultipleItems { get; }
    public UIPropertyS<bool> CanSwitch { get; }
    public void AddCanSwitchCondition(IPropertyByType<bool> b) => Adapter.AddCondition(b);
    public void AddCanSwitchCondition(IPropertyByType<bool?> b) => Adapter.AddCondition(b);
    public void ClearCanSwitchConditions() => Adapter.ClearConditions();

    /// <summary>
    /// An index outside Adapter.Items is labelled as item 0.
    /// </summary>
    private string GetTranslatorText(int index) => AdapterText(index >= 0 && index < Adapter.Items.Count ? Adapter.Items[index] : 0, index, -1);
    public FlipControlTranslator Translator { get; }
    public IRelayCommand SplitCmd { get; }
    /// <summary>
    /// Turns one shared tooth file set into two per-side copies. Edits are saved first so that the
    /// copied files include them.
    /// </summary>
    private async Task SplitImplAsync()
    {
        var folder = DataStorage.ProjectFolder.Value;
        if (folder is null)
            return;

        var rootFolder = folder;
        var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(rootFolder, "config.xml");
        var teethmaster = solbenor?.AllItems.FirstOrDefault();

        await SaveImplAsync();
        
        var tn = EditableTeeth.Value?.ShowTooth ?? 0;
        var side = tn / 7 + 1;
        var tooth = tn % 7 + 1;
        // XOR with 1 swaps sides 0↔1 and 2↔3. For tn = 9 this gives side 2, tooth 3 and mirrorSide
        // 1, so sides 1 and 2 use UpperJaw.
        var mirrorSide = (tn / 7 ^ 1) + 1;
        var folderName = side <= 2 ? "UpperJaw" : "LowerJaw";

        folder = await folder.TryGetFolderAsync(folderName);
        if (folder is null)
            return;

        // For tn = 9, the file "3" becomes "23" by copying and "13" by renaming, for each
        // extension found.
        var originalName = tooth.ToString();
        var newName1 = side + tooth.ToString();
        var newName2 = mirrorSide + tooth.ToString();

        // Covers every geometry extension plus .png, .xml and .tfm; missing files are skipped.
        var exts = GeometryManager.EnumSupportedExtensions().Union([".png", ".xml", ".tfm"]).ToArray();
        foreach (var ext in exts)
        {
            var f = await folder.TryGetFileAsync(originalName + ext);
            if (f is null)
            {
                continue;
            }
            await f.CopyAsync(folder, newName1 + ext, NameCollisionOption.ReplaceExisting);
            await f.RenameAsync(newName2 + ext, NameCollisionOption.ReplaceExisting);
        }

        // The library is closed before config.xml is rewritten and reopened, so the teeth that are
        // loaded again come from the renamed files.
        await AllEditableToothToolViewModelBases.CloseTeethAsync();
        await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();

        if (teethmaster is not null)
        {
            foreach (var td in teethmaster.TeethDescriptors.List)
            {
                if (td.Name != newName1 && td.Name != newName2)
                    continue;

                // Descriptors for either new name point to folderName\name and keep their previous
                // file extension.
                td.FilePath = folderName + "\\" + td.Name + Legacy.GetExtension(td.FilePath);
            }
            await LibraryReader.SaveDataIntoFile(rootFolder, "config.xml", solbenor);
        }

        // Reopens the library, restores the teethmaster and teeth, rebuilds modes and properties,
        // and shows the same tooth again (tn + 1 because of the 1-based argument).
        await AllEditableToothToolViewModelBases.OpenTeethmaster(null);
        await AllEditableToothToolViewModelBases.OpenTeeth(null);

        Teethmaster.Set(await AllEditableToothToolViewModelBases.GetDefaultTeethmaster());
        await SetTeethmasterPropertiesAsync(true);

        EditableTeeth.Set(await AllEditableToothToolViewModelBases.GetDefaultTeeth());
        await SetToothObjectsAsync();
        await SetTeethPropertiesAsync(true);
        await SetShowToothAsync(tn + 1);
    }

    public IRelayCommand JoinCmd { get; }
    /// <summary>
    /// The reverse of Split: the file set for this side becomes the shared set, and the mirror
    /// side's set is deleted.
    /// </summary>
    private async Task JoinImplAsync()
    {
        var folder = DataStorage.ProjectFolder.Value;
        if (folder is null)
            return;

        var rootFolder = folder;
        var solbenor = await LibraryReader.ReadDataFromFile<Solbenor>(rootFolder, "config.xml");
        var teethmaster = solbenor?.AllItems.FirstOrDefault();

        await SaveImplAsync();

        var tn = EditableTeeth.Value?.ShowTooth ?? 0;
        var side = tn / 7 + 1;
        var tooth = tn % 7 + 1;
        var mirrorSide = (tn / 7 ^ 1) + 1;
        var folderName = side <= 2 ? "UpperJaw" : "LowerJaw";

        folder = await folder.TryGetFolderAsync(folderName);
        if (folder is null)
            return;

        // For tn = 9, "23" is renamed to "3" and "13" is deleted. The delete only runs for
        // extensions where "23" exists.
        var oldName = side + tooth.ToString();
        var newName = tooth.ToString();
        var delName = mirrorSide + tooth.ToString();

        var exts = GeometryManager.EnumSupportedExtensions().Union([".png", ".xml", ".tfm"]).ToArray();
        foreach (var ext in exts)
        {
            var f = await folder.TryGetFileAsync(oldName + ext);
            if (f is null)
            {
                continue;
            }
            await f.RenameAsync(newName + ext, NameCollisionOption.ReplaceExisting);
            await folder.DeleteFileAsync(delName + ext, StorageDeleteOption.PermanentDelete);
        }

        await AllEditableToothToolViewModelBases.CloseTeethAsync();
        await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();

        if (teethmaster is not null)
        {
            foreach (var td in teethmaster.TeethDescriptors.List)
            {
                if (td.Name != oldName && td.Name != delName)
                    continue;

                // Both side descriptors are pointed at the shared file folderName\newName, keeping
                // their previous extension.
                td.FilePath = folderName + "\\" + newName + Legacy.GetExtension(td.FilePath);
            }
            await LibraryReader.SaveDataIntoFile(rootFolder, "config.xml", solbenor);
        }

        await AllEditableToothToolViewModelBases.OpenTeethmaster(null);
        await AllEditableToothToolViewModelBases.OpenTeeth(null);

        Teethmaster.Set(await AllEditableToothToolViewModelBases.GetDefaultTeethmaster());
        await SetTeethmasterPropertiesAsync(true);

        EditableTeeth.Set(await AllEditableToothToolViewModelBases.GetDefaultTeeth());
        await SetToothObjectsAsync();
        await SetTeethPropertiesAsync(true);
        await SetShowToothAsync(tn + 1);
    }

    public IRelayCommand CopyCmd { get; }
    /// <summary>
    /// Saves pending edits before copying, so the copy starts from saved data.
    /// </summary>
    private async Task CopyImplAsync()
    {
        await SaveImplAsync();
        await (EditableTeeth.Value?.CopyAsync() ?? Task.CompletedTask);
    }

    public IRelayCommand RotateOxMinusCmd { get; }
    public IRelayCommand RotateOxPlusCmd { get; }
    public IRelayCommand RotateOyMinusCmd { get; }
    public IRelayCommand RotateOyPlusCmd { get; }
    public IRelayCommand RotateOzMinusCmd { get; }
    public IRelayCommand RotateOzPlusCmd { get; }
    /// <summary>
    /// Does nothing when no teeth are loaded, which is also true of Mirror and Flip.
    /// </summary>
    private Task RotateImplAsync(int axis, int delta) => EditableTeeth.Value?.RotateImplAsync(axis, delta, false) ?? Task.CompletedTask;
        
    public IRelayCommand MirrorCmd { get; }
    public IRelayCommand FlipCmd { get; }
    private Task MirrorImplAsync() => EditableTeeth.Value?.MirrorAsync() ?? Task.CompletedTask;

    private Task FlipImplAsync() => EditableTeeth.Value?.FlipAsync() ?? Task.CompletedTask;

    public readonly UIPropertyS<bool> DisplayAdditionalControls;
    /// <summary>
    /// Arrow visibility that was in effect before the editor was shown.
    /// </summary>
    private bool _arrowsState;
    /// <summary>
    /// Drives HideArrows from the editing-mode kind while it is attached to EditingModeKind.
    /// </summary>
    private readonly ChangeResponse<OnToothObject.EKind> _arrowsSetter;
    public readonly UIPropertyS<bool> CanRotate;
    public readonly UIPropertyS<bool> HolesDetected;
    public readonly AsyncUIPropertyS<bool> ShowContext;
}
