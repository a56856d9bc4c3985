/*
 * Drives a panel for one loaded item at a time: the user picks an item through a flip control,
 * paints a vertex region on it with an add or remove lasso, and sets an offset and a scale that
 * are stored on the item before its geometry is reloaded. Focusing the panel fills the item list,
 * disables grabbing, hooks vertex-selection events and clears the editing mode; unfocusing undoes
 * each of these. Changes to the flip selection and to Mode both call SetVisualizationAsync. That
 * method rebuilds the interaction and loads the item's stored values into the two parameters.
 * Apply and Reset write the parameters back through CoreApplyImplAsync and save a history entry.
 */
using System.Collections.ObjectModel;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels.Expands;

public class OffsetExpand : SizeableVMBase, IExpandVM, IFlipControlledVM
{
    /// <summary>
    /// SetVisualizationAsync treats Undefined, and any value other than the two lasso modes, as no
    /// interaction and no selected item.
    /// </summary>
    public enum EMode
    {
        Undefined = -1,
        AddLasso,
        RemoveLasso
    }

    #region members

    private readonly PSInteractVM _root;
    /// <summary>
    /// Holds the editing mode that was active before focus, so that unfocusing can restore it; it
    /// is cleared afterwards.
    /// </summary>
    private OnToothObject? _previousMode;

    public readonly FlipControlAdapter<PrintStudioItem> Adapter;

    /// <summary>
    /// Backs the flip control. Each focus replaces its contents, and unfocus iterates it to restore
    /// the renderers.
    /// </summary>
    private readonly ObservableCollection<PrintStudioItem> _items = new();

    private readonly SingleRangeParameter _scale;
    private readonly SingleRangeParameter _offset;

    public readonly AsyncUIPropertyS<EMode> Mode;
    #endregion

    public OffsetExpand(PSInteractVM root)
    {
        _root = root;
        // Zero means unset: CoreApplyImplAsync stores null on the item for any non-positive value.
        _offset = new SingleRangeParameter("@Expand_OffsetExpand_Offset_ParamName", 0f, 0.25f, 0f, .001f);
        _offset.Unit = Resources.GetString("Unit_MM");

        _scale = new SingleRangeParameter("@Expand_OffsetExpand_Scale_ParamName", 0f, 2.5f, 0f, .01f);
        _scale.Unit = Resources.GetString("Unit_PCT");

        // These plain properties mirror the parameter values, so that applyMask can compare them
        // with the selected item's stored values.
        var offsetCommon = new Property<float>();
        _offset.AttachToProperty(offsetCommon);
        var scaleCommon = new Property<float>();
        _scale.AttachToProperty(scaleCommon);

        var target = App.Current.D3DMain;
        var core = PrintStudioCore.Instance;

        Focused = new AsyncUIPropertyS<bool>(UID(nameof(Focused)),
            new AsyncUIPropertyCA<bool>(async (enforce, self) =>
            {
                if (self.Value)
                {
                    core.HidePreparationAreas();
                    _previousMode = target.EditingMode.Value;

                    // Items with a balancing mass are left out of the list.
                    var loadedItems = core.EnumItems().Where(pi => !pi.BalancingMass.Value.HasValue).ToList();
                    await _items.UIAddRangeAsync(loadedItems, replaceExisting: true);
                    // Starts on the item whose mesh is already selected, or on index 0 if none is.
                    var sel = loadedItems.IndexOf(pi => pi.MeshRenderer?.UISelectionProperty.Value ?? false);
                    if (-1 == sel)
                        sel = 0;
                    foreach (var pi in loadedItems)
                    {
                        RendererBase? r = pi.MeshRenderer;
                        if (null == r)
                            continue;
                        // Every mesh is deselected and made non-grabbable while the panel has
                        // focus; unfocus sets CanGrab back to true.
                        await r.DeselectAsync();
                        await r.RefreshToStyle(new Style() { CanGrab = false });
                    }

                    await Adapter.SelectedIndex.SetAsync(sel);
                    target.VertexSelectionChanged += TargetOnVertexSelectionChanged;
                    await target.EditingMode.SetAsync(null);
                    await SetVisualizationAsync();
                }
                else
                {
                    // Focus lost. Index -1 clears the selection before the renderers are made
                    // interactive and grabbable again.
                    core.HighlightPreparationAreas();
                    await Adapter.SelectedIndex.SetAsync(-1);

                    foreach (var pi in _items)
                    {
                        RendererBase? r = pi.MeshRenderer;
                        if (null == r)
                            continue;
                        await r.IsInteractive.SetAsync(true);
                        await r.RefreshToStyle(new Style() { CanGrab = true });
                    }

                    await core.RefreshToStyleAsync();
                    target.VertexSelectionChanged -= TargetOnVertexSelectionChanged;
                    // The saved mode is restored only after the vertex handler has been detached.
                    await target.EditingMode.SetAsync(_previousMode);
                    _previousMode = null;
                }
            }));

        // Every selection change re-renders, which also reloads the parameters from the newly
        // chosen item.
        Adapter = new FlipControlAdapter<PrintStudioItem>(_items,
            async (a, _) => await SetVisualizationAsync(), AdapterText);

        Mode = new AsyncUIPropertyS<EMode>(UID(nameof(Mode)),
            new AsyncUIPropertyCA<EMode>(async (enforce, code, self) => { await SetVisualizationAsync(); }));

        Translator = TranslatorInit;

        AdapterMaxIndex = Adapter.MaxIndex;
        AdapterTextLabel = Adapter.Text;
        AdapterSelectedIndex = Adapter.SelectedIndex;
        CanSwitch = Adapter.CanSwitch;
        // This is a one-way copy of the adapter's multiple-items flag.
        ContainsMultipleItems = new UIPropertyS<bool>(UID(nameof(ContainsMultipleItems)));
        {
            new PropertyOneWaySetter<bool>(Adapter.ItemsCW.ContainsMultipleItems,
                ContainsMultipleItems);
        }

        // Tracks the selected item's stored offset. Null, or no item, maps to 0, matching the
        // parameter's unset value.
        var individualOffset = new Property<float>(TypeSafeChain
            .Get(c => Adapter.SelectedItem.ChainValue(c)?.IndividualOffset.ChainValue(c) ?? null, f => f ?? 0f));
        var individualScale = new Property<float>(TypeSafeChain
            .Get(c => Adapter.SelectedItem.ChainValue(c)?.IndividualScale.ChainValue(c) ?? null, f => f ?? 0f));
        // Apply is enabled only while an item is selected and either value differs. Example:
        // stored offset null (0) and slider at 0.05 gives 0 != 0.05, so Apply is enabled.
        var applyMask = new Property<bool>(AutoCompute.Get(
            Adapter.SelectedIndex,
            individualOffset, offsetCommon,
            individualScale, scaleCommon,
            (index, io, po, @is, ps) => -1 != index && (io != po || @is != ps)));

        ApplyCmd = new AsyncRelayCommand(RCCA(nameof(ApplyCmd)),
            new AsyncRelayCommand.CA(true, applyMask), ApplyImplAsync);

        // Reset is enabled only if the selected item has a nonzero stored offset or scale.
        var resetMask = new Property<bool>(AutoCompute.Get(
            Adapter.SelectedIndex,
            individualOffset,
            individualScale,
            (index, io, @is) => -1 != index && (io != 0f || @is != 0f)));

        ResetCmd = new AsyncRelayCommand(RCCA(nameof(ResetCmd)),
            new AsyncRelayCommand.CA(true, resetMask), ResetImplAsync);
    }

    /// <summary>
    /// Copies the painted vertex indices into PreparationAreaEx of the item whose renderer raised
    /// the event. Only the first match is updated, and events from other renderers change nothing.
    /// </summary>
    private void TargetOnVertexSelectionChanged(object? a, Tuple<RendererBase?, IEnumerable<int>?> e)
    {
        var ren = e.Item1;
        foreach (var pi in PrintStudioCore.Instance.EnumItems())
        {
            if (ren != pi.MeshRenderer)
                continue;
            pi.PreparationAreaEx.Set(e.Item2!.ToArray());
            return;
        }
    }

    /// <summary>
    /// Rebuilds the view from Mode and the selected item. It dims the other items, loads the stored
    /// vertices and values, and configures the 3D target.
    /// </summary>
    private async Task SetVisualizationAsync()
    {
        var target = App.Current.D3DMain;
        var sticky = false;
        var selection = Adapter.SelectedItem.Value;
        var inverted = false;
        OnToothObject? interaction;
        // Both lasso modes crop to the tooth and use sticky selection; RemoveLasso also inverts
        // it.
        switch (Mode.Value)
        {
            case EMode.AddLasso:
                interaction = new OnToothObject() { VerticesSelection = OnToothObject.EVerticesSelection.CropTooth };
                sticky = true;
                break;
            case EMode.RemoveLasso:
                interaction = new OnToothObject() { VerticesSelection = OnToothObject.EVerticesSelection.CropTooth };
                sticky = true;
                inverted = true;
                break;
            default:
                interaction = null;
                // Without a lasso mode the selection is dropped, so every item is dimmed and the
                // vertex renderer is cleared.
                selection = null;
                break;
        }

        // If no item matches, vs stays empty and the target's vertex selection is cleared.
        var vs = new List<int>();
        foreach (var pi in PrintStudioCore.Instance.EnumItems())
        {
            if (selection != pi)
                continue;
            vs = pi.PreparationAreaEx.Value.ToList();
            // A null stored value falls back to the item's default, so the slider shows the
            // effective value rather than 0.
            await _offset.SetValueAsync(pi.IndividualOffset.Value ?? pi.IndividualDefaultOffset.Value);
            await _scale.SetValueAsync(pi.IndividualScale.Value ?? pi.IndividualDefaultScale.Value);
            break;
        }

        foreach (var pi in _items)
        {
            RendererBase? r = pi.MeshRenderer;
            if (null == r)
                continue;
            await r.IsInteractive.SetAsync(false);
            // The selected item is drawn fully opaque and the others at 0.1, and none of them are
            // interactive.
            await r.RefreshToStyle(new Style()
            {
                Opacity = ReferenceEquals(selection, pi) ? 1f : .1f, OpacityFactorOverride = 1f
            });
        }

        // The inversion and the renderer are set before the editing mode, and the vertices are set
        // last.
        target.InvertedSelectionMode.Set(inverted);
        target.VertexSelectionRenderer.Set(selection?.MeshRenderer);
        await target.EditingMode.SetAsync(interaction);
        target.StickySelection.Set(sticky);
        target.SetSelectedVertices(vs);
    }

    /// <summary>
    /// Reads both parameters before the loop, stores them on the selected item and reloads its
    /// geometry. Returns the item, or null if nothing is selected.
    /// </summary>
    private async Task<PrintStudioItem?> CoreApplyImplAsync()
    {
        var offset = _offset.Value;
        var scale = _scale.Value;

        var selection = Adapter.SelectedItem.Value;
        foreach (var pi in PrintStudioCore.Instance.EnumItems())
        {
            if (selection != pi)
                continue;
            // A zero scale is stored as null. The following SetVisualizationAsync then shows
            // IndividualDefaultScale in the slider.
            pi.IndividualOffset.Set(offset > 0 ? offset : null);
            pi.IndividualScale.Set(scale > 0 ? scale : null);
            await pi.ReloadGeometryAsync();
            // This call overwrites _offset and _scale with the stored-or-default values.
            await SetVisualizationAsync();
            return pi;
        }

        return null;
    }

    #region properties

    /// <summary>
    /// A new list is built on each access.
    /// </summary>
    public List<IValueParameter> Parameters => new() { _offset, _scale };

    /// <summary>
    /// None of these lifecycle members do any work; the panel acts only through Focused, Apply and
    /// Reset.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public Task OnHidingAsync() => Task.CompletedTask;

    public Task OnShowingAsync() => Task.CompletedTask;

    public Task RestoreStateAsync(RestoreToolStateMessage? e) => Task.CompletedTask;

    public void CollectOptionalParameters(Dictionary<string, object> parameters)
    {
    }

    public Task<bool> ExecuteAsync() => Task.FromResult(true);

    public Task UndoExecuteAsync() => Task.CompletedTask;

    public void SaveSettings()
    {
    }

    public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;


    public ISyncPropertyByType<bool>? Active => null;

    public AsyncUIPropertyS<bool> Focused { get; }

    public string ExpandType => "Expand_OffsetExpand";
    public virtual string? ExpandIcon => null;
    public EAppMode? License => null;


    public ISyncPropertyByType<int> AdapterMaxIndex { get; }
    public ISyncPropertyByType<string> AdapterTextLabel { get; }
    public IAsyncPropertyByType<int> AdapterSelectedIndex { get; }
    public bool AllowReiteration => false;
    public bool AllowNoSelection => false;
    public UIPropertyS<bool> ContainsMultipleItems { get; }


    public UIPropertyS<bool> CanSwitch { get; }

    public void AddCanSwitchCondition(IPropertyByType<bool> b) => Adapter.AddCondition(b);
    public void AddCanSwitchCondition(IPropertyByType<bool?> b) => Adapter.AddCondition(b);
    public void ClearCanSwitchConditions() => Adapter.ClearConditions();

    public FlipControlTranslator Translator { get; }

    /// <summary>
    /// Returns the no-item text when there is no item or its DataPath is null or empty; otherwise
    /// the text is formatted with the DataPath.
    /// </summary>
    protected string AdapterText(PrintStudioItem? selValue, int selIndex, int maxIndex) => selValue?.MeshRenderer
        ?.DataPath is null or ""
        ? Resources.GetString("Expand_OffsetExpand_Flip_NoItem")
        : Resources.GetString("Expand_OffsetExpand_Flip_SelectItem", selValue.MeshRenderer.DataPath);

    /// <summary>
    /// An out-of-range index gives the no-item text. The maxIndex of -1 is not read by AdapterText.
    /// </summary>
    private string TranslatorInit(int index) => AdapterText(
        index >= 0 && index < Adapter.Items.Count ? Adapter.Items[index] : null, index, -1);

    #endregion

    #region Apply

    public IRelayCommand ApplyCmd { get; }

    /// <summary>
    /// History is saved only when an item was updated.
    /// </summary>
    private async Task ApplyImplAsync()
    {
        var pi = await CoreApplyImplAsync();

        if (null != pi)
        {
            var path = pi.SourcePath.Value;

            // These are read after CoreApplyImplAsync, so they hold the stored-or-default values.
            // An applied offset of 0 is recorded as the item's default.
            var offset = _offset.Value;
            var scale = _scale.Value;
            await _root.SaveHistoryAsync
                ("ShrunkItem".FormatResourceStringWithValues(new[] { offset, scale }, new[] { path}));
        }
    }

    public IRelayCommand ResetCmd { get; }

    private async Task ResetImplAsync()
    {
        // Zeroing both parameters makes CoreApplyImplAsync store null for offset and scale.
        await _offset.SetValueAsync(0f);
        await _scale.SetValueAsync(0f);
        var pi = await CoreApplyImplAsync();
        if (null != pi)
        {
            var path = pi.SourcePath.Value;
            // Passes no float values; only the path goes into the message.
            await _root.SaveHistoryAsync
                ("ResetItem".FormatResourceStringWithValues(default(float[]), new[] { path }));
        }

    }
    #endregion
}
