/*
 * Lets the user pick carving presets, tune their parameters and apply carvings to the first
 * support platform by clicking mesh components in the main 3D view. Choosing a preset loads its
 * values into the range parameters. Later user edits to those parameters flow back through the
 * base class's change handling. Showing the expand subscribes to vertex selection. Each accepted
 * click looks up the clicked component in maps built by ComputeSegmentationMaps, then adds,
 * removes or replaces carvings and recomputes supports. Losing focus writes one history entry if
 * anything was edited.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Managing;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;

#endregion Using Directives

namespace Dental.CAD.ViewModels.Expands;

public class DirectCEditingExpand : PresetsExpandBase<CarvingPreset, DeletablePresetBase<CarvingPreset>>
{
    #region Private fields

    /// <summary>
    /// Parameters bound to the view. They are filled with angle phase, size, percentage and height
    /// for checkerboard, hatching and Hilbert presets, and cleared for any other kind or when no
    /// preset is selected.
    /// </summary>
    public readonly ObservableCollection<IValueParameter> CarvingParameters = [];

    /// <summary>
    /// Indicates whether the parameters or presets are being changed programmatically rather than by user input.
    /// </summary>
    private readonly Property<bool> _inSetting = new();

    /// <summary>
    /// Parent view model, used for history saves, support recomputation and external callbacks.
    /// </summary>
    private readonly PSSupportsVM _root;
    /// <summary>
    /// _area is loaded from the preset but never shown or read back, because GenAndPatchAsync
    /// derives the area from _size instead.
    /// </summary>
    private readonly SingleRangeParameter _anglePhase;
    private readonly SingleRangeParameter _area;
    private readonly SingleRangeParameter _size;
    private readonly SingleRangeParameter _percentage;
    private readonly SingleRangeParameter _height;

    /// <summary>
    /// Set only by ComputeSegmentationMaps. Selections from any other renderer are ignored, and
    /// until the maps exist no click has an effect.
    /// </summary>
    private RendererBase? _segmentationSource;
    private List<int>[]? _segmentationMaps;

    /// <summary>
    /// Raised after each applied carving change. It is cleared on focus gain and after the history
    /// save on focus loss, so a focus session yields at most one EditedPlatforms entry.
    /// </summary>
    private bool _edited;
    /// <summary>
    /// False while a preset is being loaded or when none is selected, so CallbackAsync ignores
    /// those parameter changes.
    /// </summary>
    private bool _hasActivePreset;

    #endregion Private fields

    #region Constructor and Destructor

    public DirectCEditingExpand(PSSupportsVM root) : base(root)
    {
        _root = root;
        _anglePhase = new SingleRangeParameter("@PrintStudio_CarvingAnglePhase_ParamName", 0, 360, 0, 1) { Unit = Resources.GetString("Unit_DEG") };
        _size = new SingleRangeParameter("@PrintStudio_CarvingSize_ParamName", 0.1f, 5, 1, 0.1f) { Unit = Resources.GetString("Unit_MM") };
        _area = new SingleRangeParameter("@PrintStudio_CarvingArea_ParamName", 0, 20, 1, 0.1f) { Unit = Resources.GetString("Unit_MM2") };
        _percentage = new SingleRangeParameter("@PrintStudio_CarvingPercentage_ParamName", 1, 100, 10, 1) { Unit = Resources.GetString("Unit_PCT") };
        _height = new SingleRangeParameter("@PrintStudio_CarvingHeight_ParamName", 1, 100, 10, 1) { Unit = Resources.GetString("Unit_PCT") };

        // Every parameter change goes through the same filter before reaching OnChangeAsync.
        _anglePhase.ValueChangedAsync.Add(CallbackAsync);
        _size.ValueChangedAsync.Add(CallbackAsync);
        _area.ValueChangedAsync.Add(CallbackAsync);
        _percentage.ValueChangedAsync.Add(CallbackAsync);
        _height.ValueChangedAsync.Add(CallbackAsync);

        var core = PrintStudioCore.Instance;
        Mode = new(UID(nameof(Mode)));

        Focused = new
        (
            UID(nameof(Focused)),
            new AsyncUIPropertyCA<bool>(async (_, self) =>
            {
                // Gaining focus activates platforms and disables region grabbing. Losing focus
                // reverses this in the opposite order, and grabbing is re-enabled only after any
                // history save.
                if (self.Value)
                {
                    await core.ActivateSupportPlatformsAsync();
                    _edited = false;
                    core.ResetCanGrabRegions();
                    core.HidePreparationAreas();
                }
                else
                {
                    core.HighlightPreparationAreas();
                    await core.DeactivateSupportPlatformsAsync();
                    if (_edited)
                    {
                        _edited = false;
                        await _root.SaveHistoryAsync("EditedPlatforms");
                    }
                    core.SetCanGrabRegions();
                }
            })
        );

        SaveCmd = new AsyncRelayCommand(RCCA(nameof(SaveCmd)), null, SaveImplAsync);
    }

    /// <summary>
    /// Changes are ignored while a parameter is held, while the base class is presetting, or before
    /// a preset has finished loading. Any remaining change is passed on with _inSetting.
    /// </summary>
    private async Task CallbackAsync(IValueParameter p)
    {
        if (p.Hold)
            return;
        if (_inPresetting.Value)
            return;
        if (!_hasActivePreset)
            return;
        await OnChangeAsync(_inSetting);
    }

    private async Task VertexSelectionDoneAsync(Tuple<RendererBase, IEnumerable<int>, InteractionSource> e)
    {
        // Every condition must hold: focused, the segmented renderer, not a right click, a carving
        // preset selected, a defined mode and a non-empty selection.
        if (Focused.Value)
            if (e.Item1 == _segmentationSource)
                if (!e.Item3.IsRightMouseButtonClicked)
                    if (PresetsHelper.GetValue() is CarvingPreset r)
                        if (Mode.Value != EInteractionMode.Undefined)
                            if (e.Item2.ToArray() is { Length: > 0 } vi)
                            {
                                // Only the first selected vertex counts. With maps [[0,1,2],[3,4]]
                                // and selection {4,0}, idx is 4 and the component [3,4] is used.
                                var idx = vi[0];
                                var cmp = _segmentationMaps?.FirstOrDefault(cmp => cmp.Contains(idx));
                                if (cmp is not null)
                                {
                                    var core = PrintStudioCore.Instance;
                                    // The platform list is assumed to be non-empty, since the
                                    // null-forgiving operator suppresses the check.
                                    var platform = core.Platforms.FirstOrDefault()!;
                                    switch (Mode.Value)
                                    {
                                        case EInteractionMode.Add:
                                            platform.UsedCarvings.Add(new Carving(cmp, r.Name));
                                            break;

                                        case EInteractionMode.Remove:
                                            // Drops every carving that shares at least one vertex
                                            // index with the clicked component, not just exact
                                            // matches.
                                            platform.UsedCarvings.RemoveAll(p => p.IndicesEx.Value.Intersect(cmp).Any()); // removes all indices wise intersections
                                            break;

                                        case EInteractionMode.Edit:
                                            // Edit replaces overlapping carvings with a single
                                            // carving built from the current preset.
                                            platform.UsedCarvings.RemoveAll(p => p.IndicesEx.Value.Intersect(cmp).Any()); // removes all indices wise intersections
                                            platform.UsedCarvings.Add(new Carving(cmp, r.Name));                           // then add new one
                                            break;
                                    }

                                    // Supports are rebuilt first, then the selection is reset so
                                    // the next click starts from an empty selection.
                                    await _root.RecomputeSupportStructuresAsync(false);

                                    App.Current.D3DMain.ResetVertexSelection();

                                    _edited = true;
                                }
                            }
    }

    public void ComputeSegmentationMaps(RendererBase r)
    {
        _segmentationSource = r;
        // A null renderer clears both the source and the maps, which disables clicking.
        _segmentationMaps = r?.SegmentMeshComponents();
    }

    #endregion Constructor and Destructor

    #region Public enum

    public enum EInteractionMode
    {
        /// <summary>
        /// With Undefined, vertex selections are ignored.
        /// </summary>
        Undefined = -1,
        Edit = 0,
        Remove,
        Add
    }

    public readonly UIPropertyS<EInteractionMode> Mode;

    #endregion Public enum

    #region properties, indexers and events

    public IRelayCommand SaveCmd { get; }

    private Task SaveImplAsync() => _root.SaveHistoryAsync("ManualSave");

    public override DataManager<CarvingPreset> Manager => CarvingPresetManager.Instance;
    protected override async Task OnPresetIndexChangedAsync()
    {
        // _inSetting stays true for the whole load and is reset in finally, even if a set call
        // throws.
        _inSetting.Set(true);
        try
        {
        var preset = PresetsHelper?.GetValue();
        // Cleared before loading so the set calls below don't trigger CallbackAsync.
        _hasActivePreset = false;
        if (preset is not null)
        {
            await HoldOffAsync();
            await _anglePhase.SetValueAsync(preset.AnglePhase);
            // Size is the square root of the stored area. An area of 4 gives a size of 2.
            await _size.SetValueAsync(MathF.Sqrt(preset.Area));
            await _area.SetValueAsync(preset.Area);
            // Stored fractions are shown as percents. A stored 0.1 becomes 10.
            await _percentage.SetValueAsync(preset.Percentage * 100);
            await _height.SetValueAsync(preset.Height * 100);
            await HoldOffAsync();
            _hasActivePreset = true;
        }

        ECarving? kind = preset?.Kind;
        if (kind is ECarving.Checkerboard or ECarving.Hatching or ECarving.Hilbert)
            await CarvingParameters.UIAddRangeAsync([_anglePhase, _size, _percentage, _height], true);
        else
            await CarvingParameters.UIClearAsync();
        }
        finally
        {
            _inSetting.Set(false);
        }
    }

    public override ObservableCollection<CarvingPreset> Presets => CarvingPresetManager.Instance.Entities;
    public override ObservableCollection<CarvingPreset> UsedPresets => PrintStudioCore.Instance.UsedCPresets;
    #endregion properties, indexers and events

    #region Methods

    #region IDataExpandBase

    public override string GetResourceNameSpace() => "Expand_" + nameof(DirectCEditingExpand) + '_';

    protected override CarvingPreset Lock(CarvingPreset o, string name) => o.Lock(name);
    protected override string GetDefaultName(CarvingPreset o) => "Checkerboard";

    protected override Task OnLockingAsync(CarvingPreset o)
        => _root.ExternalCallbackAsync("HistoryItem_PSSupports_Parameter_LockedCPreset".FormatResourceStringWithValues(null, o.DisplayName.Value), SPOnly, COnly);

    protected override Task OnDeletingAsync(CarvingPreset o)
        => _root.ExternalCallbackAsync("HistoryItem_PSSupports_DeletedCPreset".FormatResourceStringWithValues(null, o.DisplayName.Value), SPOnly, COnly);

    protected override DeletablePresetBase<CarvingPreset> GenItem(CarvingPreset data, PresetsExpandBase<CarvingPreset, DeletablePresetBase<CarvingPreset>> context)
        => new DeletableCPreset(data, context);

    protected override async Task HoldOffAsync()
    {
        await _anglePhase.HoldOffAsync();
        await _size.HoldOffAsync();
        await _area.HoldOffAsync();
        await _percentage.HoldOffAsync();
        await _height.HoldOffAsync();
    }
    protected override async Task<CarvingPreset> GenAndPatchAsync(string newName, CarvingPreset oldPreset)
    {
        // Area is size squared. A size of 1.5 gives an area of 2.25, and percent values are
        // divided back to fractions, so 10 becomes 0.1.
        var area = _size.Value * _size.Value;
        // A built-in or locked preset is copied into a new unlocked, non-built-in preset under
        // newName. Otherwise the existing preset is updated in place and passed as both arguments
        // to PatchAsync.
        var newPreset = oldPreset is not { BuiltIn: false, Locked: false }
            ? new CarvingPreset(
                newName,
                false, false,
                oldPreset.Kind,
                _anglePhase.Value,
                area,
                _percentage.Value / 100,
                _height.Value / 100
            )
            : oldPreset;

        if (oldPreset is { BuiltIn: false, Locked: false })
        {
            oldPreset.AnglePhase = _anglePhase.Value;
            oldPreset.Area = area;
            oldPreset.Percentage = _percentage.Value / 100;
            oldPreset.Height = _height.Value / 100;
        }
        await Manager.PatchAsync(oldPreset, newPreset);
        return newPreset;
    }
    /// <summary>
    /// These two flags are passed to every external callback from OnLockingAsync and
    /// OnDeletingAsync.
    /// </summary>
    protected override bool SPOnly => false;
    protected override bool COnly => true;

    #endregion IDataExpandBase

    #region ViewModelBase

    public override Task InitializeAsync() => Task.CompletedTask;
    /// <summary>
    /// Unsubscribes from vertex selection, so clicks have no effect while hidden, and turns the
    /// widget off.
    /// </summary>
    public override Task OnHidingAsync()
    {
        var r = App.Current.D3DMain;
        r.VertexSelectionDoneAsync.Remove(VertexSelectionDoneAsync);
        PrintStudioCore.Instance.ControlWidget(false);
        return Task.CompletedTask;
    }
    public override async Task OnShowingAsync()
    {
        var core = PrintStudioCore.Instance;
        var r = App.Current.D3DMain;
        // Subscribes before the preset is selected, so clicks are handled as soon as the expand is
        // shown.
        r.VertexSelectionDoneAsync.Add(VertexSelectionDoneAsync); // append this event anyway at first
        core.ControlWidget(core.Rectangular.Value);
        // Selects the first preset when any exist, which runs OnPresetIndexChangedAsync to load
        // its values.
        if (Presets.Any())
            await PresetIndex.SetAsync(0, false, true, true);
    }
    public override Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;

    public override void CollectOptionalParameters(Dictionary<string, object?> parameters) { }
    public override Task<bool> ExecuteAsync() => Task.FromResult(true);
    public override Task UndoExecuteAsync() => Task.CompletedTask;
    public override void SaveSettings() { }
    public override Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

    /// <summary>
    /// This expand has no active toggle, icon or licence requirement, and its execute and undo
    /// hooks do nothing.
    /// </summary>
    public override ISyncPropertyByType<bool>? Active { get; } = null;
    public override AsyncUIPropertyS<bool> Focused { get; }
    public override string ExpandType => "Expand_" + nameof(DirectCEditingExpand);
    public override string? ExpandIcon { get; } = null;
    public override EAppMode? License { get; } = null;

    #endregion ViewModelBase

    #endregion Methods
}
