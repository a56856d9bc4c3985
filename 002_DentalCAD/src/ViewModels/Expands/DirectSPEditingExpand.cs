/*
 * Lets the user edit support platforms directly on a mesh: a preset and an interaction mode are
 * chosen, then clicking a segment in the 3D view adds, removes or replaces the platform assigned
 * to that segment. Picking a preset copies its five values into range parameters and lists only
 * those that fit its kind. Later edits to the parameters reach the base class through
 * CallbackAsync. Showing the expand subscribes to vertex selection and hiding unsubscribes.
 * Gaining focus activates platforms in PrintStudioCore, and losing focus deactivates them and
 * writes one history entry if any click changed something.
 */
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Managing;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Interaction;

namespace Dental.CAD.ViewModels.Expands
{
    public class DirectSPEditingExpand : PresetsExpandBase<SupportPlatformPreset, DeletablePresetBase<SupportPlatformPreset>>
    {
        public enum EInteractionMode
        {
            Undefined=-1,
            Edit,
            Remove,
            Add
        }

        /// <summary>
        /// Chooses what a click on a segment does; clicks are ignored while it is Undefined.
        /// </summary>
        public readonly UIPropertyS<EInteractionMode> Mode;

        #region Parameters

        /// <summary>
        /// Rebuilt on every preset change so that it holds only the parameters that apply to the
        /// selected preset's kind.
        /// </summary>
        public readonly ObservableCollection<IValueParameter> PlatformParameters = [];

        private readonly PSSupportsVM _root;
        private readonly SingleRangeParameter _distance;
        private readonly SingleRangeParameter _margin;
        private readonly SingleRangeParameter _wall;
        private readonly SingleRangeParameter _thickness;
        private readonly SingleRangeParameter _scale;

        #endregion

        #region SegmentationMap

        /// <summary>
        /// Clicks count only when they come from this renderer, the one last passed to
        /// ComputeSegmentationMaps.
        /// </summary>
        private RendererBase? _segmentationSource;
        /// <summary>
        /// Each entry is a list of vertex indices for one segment of the source mesh; a click is
        /// matched to the first list that contains the picked index.
        /// </summary>
        private List<int>[]? _segmentationMaps;

        #endregion

        /// <summary>
        /// Raised for the duration of OnPresetIndexChangedAsync and passed to OnChangeAsync by
        /// CallbackAsync.
        /// </summary>
        private readonly Property<bool> _inSetting = new();
        /// <summary>
        /// Set by a successful click and cleared when focus is gained or once its history entry has
        /// been saved, so a focus session produces at most one "EditedPlatforms" entry.
        /// </summary>
        private bool _edited;
        /// <summary>
        /// False while no preset is loaded, which stops parameter changes from being forwarded.
        /// </summary>
        private bool _hasActivePreset;

        public DirectSPEditingExpand(PSSupportsVM root)
            : base(root)
        {
            // Local factory for the five ranges, taking min, max, default and step; for example
            // distance is 0 to 10 mm with a default of 4 in 0.1 steps, and scale is 33 to 300
            // percent with a default of 100.
            SingleRangeParameter S(string name, float min, float max, float v, float step, string unit) => new(name, min, max, v, step) {Unit=unit };

            var MM = Resources.GetString("Unit_MM");
            var PCT = Resources.GetString("Unit_PCT");
            _root = root;
            _distance = S("@PrintStudio_SPlatformDistance_ParamName", 0, 10, 4, (float).1,MM);
            _margin = S("@PrintStudio_SPlatformMargin_ParamName", 0, 5, 1, (float).1,MM);
            _wall = S("@PrintStudio_SPlatformWall_ParamName", 0, 2, 1, (float).1,MM);
            _thickness = S("@PrintStudio_SPlatformThickness_ParamName", 0, 2, 1, (float).1,MM);
            _scale = S("@PrintStudio_SPlatformScale_ParamName", 33, 300, 100, 1,PCT);
            // All five parameters share one change handler, so a change to any of them is filtered
            // and forwarded the same way.
            _distance.ValueChangedAsync.Add(CallbackAsync);
            _margin.ValueChangedAsync.Add(CallbackAsync);
            _wall.ValueChangedAsync.Add(CallbackAsync);
            _thickness.ValueChangedAsync.Add(CallbackAsync);
            _scale.ValueChangedAsync.Add(CallbackAsync);
            var core = PrintStudioCore.Instance;
            Mode = new(UID(nameof(Mode)));
            Focused = new(UID(nameof(Focused)), new AsyncUIPropertyCA<bool>(async (enforce, self) =>
            {
                // On focus gain, platforms are activated first, then grabbing regions is reset and
                // preparation areas are hidden; losing focus undoes these steps in reverse order.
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
                        // Saving after deactivation means the history entry is written once the
                        // platforms have left the editing state.
                        await _root.SaveHistoryAsync("EditedPlatforms");
                    }
                    core.SetCanGrabRegions();
                }
            }));
            SaveCmd = new AsyncRelayCommand(RCCA(nameof(SaveCmd)), null, SaveImplAsync);
        }

        private async Task CallbackAsync(IValueParameter p)
        {
            // Skips changes while the parameter is held, while the base class is applying a
            // preset, or when no preset is loaded.
            if (p.Hold) return;
            if (_inPresetting.Value) return;
            if (!_hasActivePreset) return;
            await OnChangeAsync(_inSetting);
        }
        private async Task VertexSelectionDoneAsync(Tuple<RendererBase, IEnumerable<int>, InteractionSource> e)
        {
            // Ignores the event unless the expand is focused, the click hit the segmented
            // renderer, it was not a right click, a preset is selected and a mode is set.
            if (!Focused.Value) return;
            if (e.Item1 != _segmentationSource) return;
            if (e.Item3.IsRightMouseButtonClicked) return;
            var sp = PresetsHelper.GetValue();
            if(sp==null) return;
            var md = Mode.Value;
            if (md == EInteractionMode.Undefined) return;
            var indices = e.Item2.ToArray();
            if (indices.Length == 0) return;
            // Only the first picked vertex decides the segment; for example, if indices 57 and 60
            // are picked, the segment whose list contains 57 is used.
            var idx=indices[0];
            var cmp = _segmentationMaps!.FirstOrDefault(map => map.Contains(idx));
            if (cmp == null) return;
            var core = PrintStudioCore.Instance;
            // Platforms are edited only on the first avatar in the core's list.
            var avatar = core.Platforms.FirstOrDefault()!;
            switch (md)
            {
                case EInteractionMode.Add:
                    avatar.UsedSupportPlatforms.Add(new(cmp, sp.Name));
                    break;
                case EInteractionMode.Remove:
                    // Removes every used platform that shares at least one vertex with the clicked
                    // segment, not just an exact match.
                    avatar.UsedSupportPlatforms.RemoveAll(p => p.IndicesEx.Value.Intersect(cmp).Any());
                    break;
                case EInteractionMode.Edit:
                    // Edit removes the overlapping platforms and then adds one with the current
                    // preset's name, so the segment is left with one platform from that preset.
                    avatar.UsedSupportPlatforms.RemoveAll(p => p.IndicesEx.Value.Intersect(cmp).Any());
                    avatar.UsedSupportPlatforms.Add(new(cmp, sp.Name));
                    break;
            }
            // Support structures are recomputed before the selection is cleared, so the next click
            // starts with nothing selected.
            await _root.RecomputeSupportStructuresAsync(true, false);
            App.Current.D3DMain.ResetVertexSelection(null);
            _edited = true;
        }

        public void ComputeSegmentationMaps(RendererBase? r)
        {
            _segmentationSource = r;
            _segmentationMaps = r?.SegmentMeshComponents();
        }

        #region Manual Save

        public IRelayCommand SaveCmd { get; }
        private Task SaveImplAsync() => _root.SaveHistoryAsync("ManualSave");

        #endregion

        public override DataManager<SupportPlatformPreset> Manager => SupportPlatformPresetManager.Instance;

        protected override async Task OnPresetIndexChangedAsync()
        {
            _inSetting.Set(true);
            try
            {
                var entity = PresetsHelper?.GetValue();
                // Cleared before loading so that, if there is no preset or loading fails,
                // parameter changes stay blocked.
                _hasActivePreset = false;
                if (entity is not null)
                {
                    await HoldOffAsync();
                    // Each value is copied from the preset into its range parameter, between two
                    // HoldOffAsync calls.
                    await _distance.SetValueAsync(entity.Distance);
                    await _margin.SetValueAsync(entity.Margin);
                    await _wall.SetValueAsync(entity.Wall);
                    await _thickness.SetValueAsync(entity.Thickness);
                    await _scale.SetValueAsync(entity.Scale);
                    await HoldOffAsync();
                    _hasActivePreset = true;
                }
                await PlatformParameters.UIClearAsync();
                // Picks which parameters to show; for example a Round or Narrow preset shows only
                // thickness and scale, while Type6 shows all five.
                switch (entity?.Kind)
                {
                    case ESupportPlatform.Round
                    or ESupportPlatform.Narrow:
                        await PlatformParameters.UIAddRangeAsync([_thickness, _scale]);
                        break;
                    case ESupportPlatform.Solid:
                        await PlatformParameters.UIAddRangeAsync([_thickness, _distance, _margin, _wall]);
                        break;
                    case ESupportPlatform.Crossbar:
                        await PlatformParameters.UIAddRangeAsync([_thickness, _wall]);
                        break;
                    case ESupportPlatform.Type6:
                        await PlatformParameters.UIAddRangeAsync([_thickness, _distance, _margin, _wall, _scale]);
                        break;
                    default:
                        // A null preset or an unlisted kind leaves the list empty.
                        await PlatformParameters.UIClearAsync();
                        break;
                }
            }
            finally
            {
                // Always lowered, even if loading throws.
                _inSetting.Set(false);
            }
        }

        public override ObservableCollection<SupportPlatformPreset> Presets => SupportPlatformPresetManager.Instance.Entities;
        public override ObservableCollection<SupportPlatformPreset> UsedPresets => PrintStudioCore.Instance.UsedSPPresets;
        public override string GetResourceNameSpace() => "Expand_DirectSPEditingExpand_";
        protected override SupportPlatformPreset Lock(SupportPlatformPreset o, string name) => o.Lock(name);
        protected override string GetDefaultName(SupportPlatformPreset o) => "RegularGrid";
        protected override Task OnLockingAsync(SupportPlatformPreset o) => _root.ExternalCallbackAsync("HistoryItem_PSSupports_Parameter_LockedSPPreset".FormatResourceStringWithValues(null, new[] { o.DisplayName.Value }), SPOnly, COnly);
        protected override Task OnDeletingAsync(SupportPlatformPreset o) => _root.ExternalCallbackAsync("HistoryItem_PSSupports_DeletedSPPreset".FormatResourceStringWithValues(null, new[] { o.DisplayName.Value }), SPOnly, COnly);
        protected override DeletablePresetBase<SupportPlatformPreset> GenItem(SupportPlatformPreset data,PresetsExpandBase<SupportPlatformPreset,DeletablePresetBase<SupportPlatformPreset>> context) => new DeletableSPPreset(data, context);
        protected override async Task HoldOffAsync()
        {
            await _distance.HoldOffAsync();
            await _margin.HoldOffAsync();
            await _wall.HoldOffAsync();
            await _thickness.HoldOffAsync();
            await _scale.HoldOffAsync();
        }
        protected override async Task<SupportPlatformPreset> GenAndPatchAsync(string newName,SupportPlatformPreset oldPreset)
        {
            // A built-in or locked preset is never changed: a new unlocked preset of the same kind
            // is made from the current parameter values. Any other preset is updated in place, so
            // PatchAsync gets the same object as old and new.
            var newPreset = (oldPreset.BuiltIn || oldPreset.Locked) ? new SupportPlatformPreset(newName, false, false, oldPreset.Kind, _distance.Value, _margin.Value, _wall.Value, _thickness.Value, _scale.Value) : oldPreset;
            if (!oldPreset.BuiltIn && !oldPreset.Locked)
            {
                oldPreset.Distance = _distance.Value;
                oldPreset.Margin = _margin.Value;
                oldPreset.Wall = _wall.Value;
                oldPreset.Thickness = _thickness.Value;
                oldPreset.Scale = _scale.Value;
            }
            await Manager.PatchAsync(oldPreset, newPreset);
            return newPreset;
        }
        protected override bool SPOnly => true;
        protected override bool COnly => false;
        public override Task InitializeAsync() => Task.CompletedTask;
        /// <summary>
        /// Unsubscribing here pairs with the subscription in OnShowingAsync, so clicks on a hidden
        /// expand change nothing.
        /// </summary>
        public override Task OnHidingAsync()
        {
            var target = App.Current.D3DMain;
            target.VertexSelectionDoneAsync.Remove(VertexSelectionDoneAsync);
            PrintStudioCore.Instance.ControlWidget(false);
            return Task.CompletedTask;
        }
        public override async Task OnShowingAsync()
        {
            var core = PrintStudioCore.Instance;
            var target = App.Current.D3DMain;
            target.VertexSelectionDoneAsync.Add(VertexSelectionDoneAsync);
            // The widget is shown only when the core's Rectangular flag is set.
            core.ControlWidget(core.Rectangular.Value);
            if (Presets.Any())
            {
                // Selecting the first preset on show loads its values and parameter list through
                // OnPresetIndexChangedAsync.
                await PresetIndex.SetAsync(0, false, true, true);
            }
        }
        public override Task RestoreStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;
        public override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
        }
        /// <summary>
        /// Reports success without doing anything, since edits are applied click by click.
        /// </summary>
        public override Task<bool> ExecuteAsync() => Task.FromResult(true);
        public override Task UndoExecuteAsync() => Task.CompletedTask;
        public override void SaveSettings()
        {
        }
        public override Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;
        public override ISyncPropertyByType<bool> Active => null!;

        public override AsyncUIPropertyS<bool> Focused { get; }

        public override string ExpandType => "Expand_DirectSPEditingExpand";
        public override string? ExpandIcon => null;
        public override EAppMode? License => null;
    }
}
