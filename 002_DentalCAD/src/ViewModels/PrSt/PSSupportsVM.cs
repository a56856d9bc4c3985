/*
 * Drives the support-structure step of the print preparation workflow, with all generation work
 * handed to the shared PrintStudioCore instance. The constructor binds the enabled parameter, the
 * point-preset list and the four editing expands to core state, and it builds the Delete all,
 * Support all, Merge, Split and navigation commands. When the tool is shown, OnVisibilityChanged
 * loads the printing library and rebuilds the three preset lists from library profiles,
 * preselected data and built-ins via FillEntriesAsync. It then selects a preset, sets the enabled
 * flag and recomputes; when hidden, it syncs and saves presets and restores selection settings.
 * User changes pass through RecomputeSupportStructuresAsync or core.ComputeAllAsync, and then a
 * history item records the enabled flag under TagEnabled.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.Expands;
using Dental.Utils;
using Dental.Utils.MVVM;
using static Dental.Utils.Extensions;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Popups;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.History;
using static Dental.VisLibPP.Renderers.Primitive.CorelessMeshRenderer;
using System.Text.Json;
using Dental.Utils.WorkTypes.Json;
using static Dental.Utils.Resources;
using static Dental.CAD.Logic.PrSt.PrintingWTDLPL;
using Vortice.Mathematics;
using Dental.Utils.Managing;
using System.Collections.Generic;
using Dental.Utils.WorkTypes;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels.PrSt
{
    /// <summary>
    /// Tool view model that decides when support structures are recomputed, which point preset is
    /// selected and which history items are written, while PrintStudioCore holds the platforms,
    /// meshes and computed results.
    /// </summary>
    public class PSSupportsVM : ToolViewModelBase
    {
        /// <summary>
        /// Expanded provider of direct beam editing.
        /// </summary>
        private readonly DirectSSEditingExpand _pointEditingExpand;

        /// <summary>
        /// Expanded provider of support structure preset controlling.
        /// </summary>
        private readonly SupportStructurePresetEditingExpand _presetConfigExpand;

        /// <summary>
        /// Gets an alternatively sorted collection of SSPs that ignores "Direct" preset and puts the active preset to first place.
        /// </summary>
        public readonly ObservableCollection<SupportStructurePreset> DynamicLegend;

        /// <summary>
        /// Expanded provider of direct platform editing.
        /// </summary>
        private readonly DirectSPEditingExpand _platformsExpand;

        /// <summary>
        /// Expanded provider of direct carvings editing.
        /// </summary>
        private readonly DirectCEditingExpand _carvingsExpand;

        /// <summary>
        /// Gets a UI property of ParameterMode.
        /// </summary>
        public readonly UIPropertyS<bool> ParameterMode;

        /// <summary>
        /// Pushes the computed isEnabled value from the constructor into SkipGuidedInteraction; it
        /// is kept in a field, unlike the similar setters the constructor creates as locals.
        /// </summary>
        private readonly PropertyOneWaySetter<bool> _cast0;
        /// <summary>
        /// Two-way link between core.UseAvoidVertices and the UseAvoidVertices UI property; it is
        /// disposed in DisposeManaged before the base cleanup.
        /// </summary>
        private readonly PropertyTwoWaySetter<bool> _avoidVerticesSetter;

        /// <summary>
        /// Gets a UI property of IsEnabled.
        /// </summary>
        public readonly UIPropertyS<bool> IsEnabled;

        /// <summary>
        /// Gets a UI property of CanEditSupports.
        /// </summary>
        public readonly UIPropertyS<bool> CanEditSupports;

        /// <summary>
        /// Gets a UI property of Rectangular.
        /// </summary>
        public readonly UIPropertyS<bool> Rectangular;

        /// <summary>
        /// Gets a UI property of ShowModificationWarning.
        /// </summary>
        public readonly UIPropertyS<bool> ShowModificationWarning;

        /// <summary>
        /// Gets a UI property of ShowAdvancedControls.
        /// </summary>
        public readonly UIPropertyS<bool> ShowAdvancedControls;

        /// <summary>
        /// Gets a UI property of UseAvoidVertices.
        /// </summary>
        public readonly UIPropertyS<bool> UseAvoidVertices;

        /// <summary>
        /// Persisted on/off switch for supports; its value feeds IsEnabled, the Enabled flag of
        /// every request built by GetRequest, the visibility of the expands through
        /// AttachToProperty, and the history parameters under TagEnabled.
        /// </summary>
        private readonly BoolValueParameter _enabled;
        /// <summary>
        /// Key shared by CollectParameters and RestoreToolStateAsync; a stored item that lacks this
        /// key is restored with the computed default instead of its value.
        /// </summary>
        private const string TagEnabled = "supports_enabled";

        /// <summary>
        /// Gets a sorted collection of available values for PointPresetIndex and PointPresetsHelper.
        /// </summary>
        public readonly FilteredObservableCollection<SupportStructurePreset> PointPresets;

        /// <summary>
        /// Gets an indexed collection helper over PointPresets.
        /// </summary>
        public readonly IndexCollectionHelperC<SupportStructurePreset> PointPresetsHelper;

        /// <summary>
        /// Gets a single index property of PointPresets.
        /// </summary>
        public readonly AsyncUIPropertyS<int> PointPresetIndex;

        /// <summary>
        /// The multiple presets value.
        /// </summary>
        public static readonly SupportStructurePreset MultiplePresets = new(name: "Multiple", builtIn: true, locked: false, isCurvePreset: false,
            supportD: 0, supportMinD: 0, minDepth: 0, totalTipLength: 0, supportAngle: 0, avoidMesh: false, supportMaxWeight: 0, supportBase: false, crossbarConnectR: 0, vertCrossbarDist: 0,
            arealDistributionMethod: 0, maxInclinationAngle: 0, distanceInMethod: 0, isHatching: false);

        /// <summary>
        /// Set by BeforeActivationAsync and consumed once by the next OnVisibilityChanged, which
        /// reads and clears it before any await that could run another change.
        /// </summary>
        private bool _beforeStaticActivation;
        /// <summary>
        /// Set by OnReactivationAsync; while true, the next show skips the automatic enabled setup
        /// and recompute so the reactivated state is kept.
        /// </summary>
        private bool _beforeReactivation;
        /// <summary>
        /// Runtime version of the printing library seen at the last fill;
        /// OnReactivatingAfterSettingsAsync refills presets only when the library reports a
        /// different value.
        /// </summary>
        private int _libRuntimeVersion;

        /// <summary>
        /// Initializes a new instance of the PSSupportsVM class.
        /// </summary>
        public PSSupportsVM() : this(CtorArgs.Default)
        {
            // Parameterless constructor of VM can't be used to create instances of VM automatically by ViewFactory.
            // This constructor is only for UI constructor.
        }

        /// <summary>
        /// Initializes a new instance of the PSSupportsVM class.
        /// </summary>
        /// <param name="args">The construction args.</param>
        public PSSupportsVM(CtorArgs args) : base(args)
        {
            // expands
            _pointEditingExpand = new(this);
            // The expands are created before anything else because the bindings below read their
            // Focused properties, and readonly fields would still be null otherwise.
            _presetConfigExpand = new(this);
            _platformsExpand = new(this);
            _carvingsExpand = new(this);

            // point presets
            PointPresets = new(new FilteredObservableCollection<SupportStructurePreset>.CtorArgs(d => !d.IsCurvePreset,
                orderAfter: l => l.Insert(0, MultiplePresets)), this, SupportStructurePresetManager.Instance.Entities);
            // PointPresets keeps only non-curve presets from the manager and inserts
            // MultiplePresets at index 0 after sorting. The index callback recomputes only for a
            // change that is not flagged as code-driven, outside state transitions, history
            // restoring and preset editing in the preset expand, and only while the tool is
            // visible. Every other case returns a completed task.
            PointPresetIndex = new(UID("PointPresetIndex"), PointPresets.Result.UI.GetCA((enforce, code, self) =>
                !code && !InStateTransition && !HistoryManager.Instance.IsRestoring && !_presetConfigExpand.InPresetting && ExtIsVisible.Value
                    ? ComputeSupportStructuresAsync()
                    : Task.CompletedTask));
            // Helper that lets callers select by predicate and read the selected item, which keeps
            // PointPresetIndex and the UI list in step.
            PointPresetsHelper = new(PointPresets.Result.UI, PointPresetIndex);

            var core = PrintStudioCore.Instance;
            // The legend is the core's own collection instance, so changes made by the core appear
            // here without copying.
            DynamicLegend = core.UsedSSPresetsWithOverhangsPreparationArea;

            // Keeps the combo box in line with the presets actually in use: each time the callback
            // runs, it reselects by name from core.UsedSSPresets.
            new CollectionWatcher<SupportStructurePreset>(core.UsedSSPresets, () =>
            {
                // The callback returns at once; the selection runs on the thread pool and is not
                // awaited here.
                _ = Task.Run(async () => // avoiding deadlock
                {
                    // For example, used presets [Medium] give "Medium", while [Light, Heavy] or an
                    // empty collection give "Multiple".
                    var name = core.UsedSSPresets.Count == 1 ? core.UsedSSPresets[0].Name : MultiplePresets.Name;
                    // Names are compared with the default ordinal, case-sensitive string.Equals.
                    await PointPresetsHelper.SelectAsync(preset => string.Equals(preset.Name, name), skipInteractionEvent: false,
                        throwCanceledException: false).ConfigureAwait(false);
                });
            });
            // Maps the selected point preset into core.DefaultPointPreset. A real preset writes
            // its own name, and selecting MultiplePresets writes back the current default, so
            // choosing "Multiple" leaves the default unchanged; a null selection writes null.
            PropertyOneWaySetter<SupportStructurePreset, string> test = new(PointPresetsHelper.Selected.Value, core.DefaultPointPreset, s =>
            {
                var name = s?.Name;
                var def = core.DefaultPointPreset.Value;
                return string.Equals(name, MultiplePresets.Name) ? def : name;
            });

            // enabled
            _enabled = new(DefaultPrefix(args) + "@PrintStudio_SupportStructureSupportEnabled_ParamName", true);
            // Registered as an exposed tool parameter; the callback added next reacts to each
            // value change.
            RegisterParameter(_enabled, expose: true);
            _enabled.ValueChangedAsync.Add(ParCallbackAsync);

            // True only while neither the point-editing expand nor the preset expand is focused;
            // the platform and carving expands do not affect it.
            Property<bool> haveNoExpand = new(AutoCompute.Get(_pointEditingExpand.Focused, _presetConfigExpand.Focused, (a, b) => !a && !b));
            ParameterMode = new(UID("ParameterMode"), UIAutoCompute.Get(haveNoExpand));

            // Mirrors core.Rectangular for bindings and for the formulas that follow.
            Rectangular = new(UID("Rectangular"), UIAutoCompute.Get(core.Rectangular));

            // Evaluates (!expert && !rectangular) | preselected. For example, in simple mode on a
            // non-rectangular job it is true, and in expert mode it follows PreselectedEntities
            // alone.
            Property<bool> isEnabled = new(AutoCompute.Get(ExpertMode, Rectangular, core.PreselectedEntities, (a, b, c) => (!a && !b) | c));
            _cast0 = new(isEnabled, SkipGuidedInteraction);

            // The lambda reads the parameter directly, which is why every place that changes
            // _enabled calls IsEnabled.UpdateSelfAndDependent afterwards.
            IsEnabled = new(UID("IsEnabled"), UIAutoCompute.Get(() => _enabled.Value));
            // Editing is offered only when both expert mode and IsEnabled are true.
            CanEditSupports = new(UID("CanEditSupports"), UIAutoCompute.Get(ExpertMode, IsEnabled, (a, b) => a & b));

            // command 'Delete all supports'
            DeleteAllSupportsCmd = new AsyncRelayCommand(RCCA("DeleteAllSupportsCmd"), executeFuncAsync: DeleteAllSupportsImplAsync);

            // command 'Support all'
            SupportAllCmd = new AsyncRelayCommand(RCCA("SupportAllCmd"), executeFuncAsync: SupportAllImplAsync);

            // modification happened
            ShowModificationWarning = new(UID("ShowModificationWarning"), UIAutoCompute.Get(core.HasUnsupportedOverhangs));

            // conditions
            AddCondition(haveNoExpand);

            // expands
            Expands.Add(_pointEditingExpand);
            // Three expands start visible, while the carving expand is only registered; the code
            // below shows it only when the core uses internal slicing.
            VisibleExpands.UIAdd(_pointEditingExpand);
            Expands.Add(_presetConfigExpand);
            VisibleExpands.UIAdd(_presetConfigExpand);
            Expands.Add(_platformsExpand);
            VisibleExpands.UIAdd(_platformsExpand);
            Expands.Add(_carvingsExpand);

            // show advanced settings
            AsyncProperty<bool> focused = new(new AsyncPropertyCA<bool>(
            async self =>
            {
                // The slicing mode is read at each change, so the carving expand follows the
                // current setting rather than the one at construction time.
                bool useInternalSlicer = core.UseInternalSlicing();
                // True shows the expands and false removes them; this property is attached to
                // _enabled below, so turning supports off hides the editing panels.
                if (self.Value)
                {
                    await VisibleExpands.UIAddAsync(_pointEditingExpand);
                    await VisibleExpands.UIAddAsync(_presetConfigExpand);
                    await VisibleExpands.UIAddAsync(_platformsExpand);
                    if (useInternalSlicer) await VisibleExpands.UIAddAsync(_carvingsExpand);
                }
                else
                {
                    await VisibleExpands.UIRemoveAsync(_pointEditingExpand);
                    await VisibleExpands.UIRemoveAsync(_presetConfigExpand);
                    await VisibleExpands.UIRemoveAsync(_platformsExpand);
                    if (useInternalSlicer) await VisibleExpands.UIRemoveAsync(_carvingsExpand);
                }
            }));
            // Connects the parameter value to the focused property so the show or hide callback
            // above runs when the enabled state changes.
            _enabled.AttachToProperty(focused);
            // Advanced controls are shown in expert mode or for rectangular jobs, independent of
            // the enabled flag.
            ShowAdvancedControls = new(UID("ShowAdvancedControls"), UIAutoCompute.Get(ExpertMode, Rectangular, (a, b) => a | b));

            // command 'To editing'
            ToEditingCmd = new AsyncRelayCommand(RCCA("ToEditingCmd"), executeFuncAsync: () => App.Current.MainViewModel.FocusToTabAsync(1));

            // command 'To presets'
            ToPresetsCmd = new AsyncRelayCommand(RCCA("ToPresetsCmd"), executeFuncAsync: () => App.Current.MainViewModel.FocusToTabAsync(2));

            // Command 'Merge'
            var temp = new PropertyA<VertexAttribute>(TypeSafeChain.Get<VertexAttribute[]>(c => core.FirstPlatform.ChainValue(c)?.UnitedMesh.ChainValue(c)?.SelectedRegions.ChainValue(c) ?? []));
            // temp walks FirstPlatform, UnitedMesh and SelectedRegions null-safely and yields an
            // empty array when any link is null. Merge needs at least two selected regions, so 0
            // or 1 disables it.
            Property<bool> canMerge = new(AutoCompute.Get(temp, s => s != null && (s.Length >= 2)));
            // The command's CanExecute follows canMerge.
            MergeCmd = new AsyncRelayCommand(RCCA("MergeCmd"), new AsyncRelayCommand.CA(true, canMerge), MergeImplAsync);

            // Command 'Split'
            Property<bool> canSplit = new(AutoCompute.Get(temp, s => s != null && (s.Length == 1)));
            // Split is enabled for exactly one selected region; 0 or 2 or more disables it.
            SplitCmd = new AsyncRelayCommand(RCCA("SplitCmd"), new AsyncRelayCommand.CA(true, canSplit), SplitImplAsync);

            // skip adding actions
            PropertyOneWaySetter<bool> _cast1 = new(core.PreselectedEntities, SkipExpertInteraction);
            // PreselectedEntities is pushed into both SkipExpertInteraction and CanReturn.
            PropertyOneWaySetter<bool> _cast2 = new(core.PreselectedEntities, CanReturn);

            // Avoid vertices
            UseAvoidVertices = new(UID("UseAvoidVertices"), null);
            // The UI property starts with no auto-compute and receives its value only through this
            // two-way setter.
            _avoidVerticesSetter = new(core.UseAvoidVertices, UseAvoidVertices);
        }

        /// <summary>
        /// Callback for changes of _enabled.
        /// </summary>
        /// <param name="p">Source parameter</param>
        private async Task ParCallbackAsync(IValueParameter p)
        {
            // IsEnabled is refreshed before the early return, so the UI follows held and
            // programmatic changes too.
            IsEnabled.UpdateSelfAndDependent();

            // Held values, changes outside user interaction and changes during a state transition
            // stop here, so restoring or code-driven sets neither close the expands nor write
            // history.
            if (p.Hold || !InInteraction || InStateTransition)
                return;

            // close focused expands
            await _pointEditingExpand.Focused.SetAsync(false);
            await _presetConfigExpand.Focused.SetAsync(false);
            await _platformsExpand.Focused.SetAsync(false);
            // After the expands close, ExternalCallbackAsync recomputes everything and adds an
            // item whose text is formatted with the parameter's display name and string value.
            await _carvingsExpand.Focused.SetAsync(false);

            // save to history
            await ExternalCallbackAsync("HistoryItem_PSSupports_Parameter".FormatResourceStringWithValues(null, p.DisplayName, p.StringValue), false, false);
        }

        /// <summary>
        /// Callback for making history items.
        /// </summary>
        /// <param name="s">Optional text of the created history item.</param>
        /// <param name="spOnly">Value to change support platforms only.</param>
        /// <param name="cOnly">Value to change carvings only.</param>
        public async Task ExternalCallbackAsync(string? s, bool spOnly, bool cOnly)
        {
            // Recomputation always runs; a null or empty text skips only the history item. For
            // example, spOnly true with cOnly false recomputes platforms and carvings, but not the
            // points.
            await RecomputeSupportStructuresAsync(spOnly, cOnly);
            if (!string.IsNullOrEmpty(s))
            {
                await HistoryManager.AddHistoryItemAsync(this, s);
            }
        }

        /// <summary>
        /// Callback to start static activation process. This method should be overrided by a child class.
        /// </summary>
        public override Task BeforeActivationAsync()
        {
            // Marks that the coming visibility change follows a static activation;
            // OnVisibilityChanged uses it for SupportStructuresMode and for the clean flag when
            // saving presets.
            _beforeStaticActivation = true;
            return base.BeforeActivationAsync();
        }

        public override Task OnReactivationAsync()
        {
            // Marks the coming show as a reactivation, so OnVisibilityChanged keeps the existing
            // enabled state and results.
            _beforeReactivation = true;
            return base.OnReactivationAsync();
        }

        /// <summary>
        /// Notifies about the completed initializaiton process.
        /// </summary>
        /// <param name="show">Value that indicates whether the object should appear in workspace.</param>
        public override async Task OnVisibilityChanged(bool show)
        {
            // Arrows are hidden while the tool is shown and restored when it is hidden.
            await base.OnVisibilityChanged(show);
            App.Current.D3DMain.HideArrows.Set(show, enforce: true);

            var core = PrintStudioCore.Instance;
            await core.RefreshToStyleAsync(show);

            bool beforeStaticActivate = _beforeStaticActivation;
            _beforeStaticActivation = false;
            bool beforeReactivation = _beforeReactivation;
            _beforeReactivation = false;
            // The flags are copied and cleared before this await. Support mode stays on when
            // showing, and also when hiding right after a static activation.
            await core.SupportStructuresMode.SetAsync(show || beforeStaticActivate);

            if (show)
            {
                // resiliency
                if (core.GetPrintingMaterial() is null)
                {
                    // lacking built-in resin
                    await MessageBox.ShowOkAsync(GetString("PrintingMaterialLPLNotFound_Title"), GetString("PrintingMaterialLPLNotFound"), new());
                }

                // LoadOnceAsync loads the library on the first call only; the runtime version is
                // stored so a later reactivation can detect a device change.
                var lib = PrintingWTDLPL.Instance;
                await lib.LoadOnceAsync();
                _libRuntimeVersion = lib.GetRuntimeVersion();
                await FillEntriesAsync(lib);

                // Preset choice: the core's default point preset, or "Medium" when it is empty. It
                // is overridden by the first non-curve preset in use, and cleared when more than
                // one preset is in use, curve presets included. Example: default empty and used
                // [Light] gives "Light"; used [Light, Polyline] gives null.
                var preset = core.DefaultPointPreset.Value;
                if (string.IsNullOrEmpty(preset))
                    preset = "Medium";
                // Curve presets are skipped here because PointPresets never contains them.
                var usedPreset = core.UsedSSPresets.FirstOrDefault(p => !p.IsCurvePreset)?.Name;
                if (!string.IsNullOrEmpty(usedPreset))
                    preset = usedPreset;
                bool manyPresets = core.UsedSSPresets.Count > 1;
                // With several presets, the predicate below is true for every entry, and
                // MultiplePresets sits first in the list.
                if (manyPresets)
                    preset = null;

                // waiting for filling the list of presets
                await PointPresets.WaitOperationsCompletionAsync();
                // set a matching preset
                await PointPresetsHelper.SelectAsync(d => string.Equals(d?.Name, preset) | manyPresets, skipInteractionEvent: false, throwCanceledException: true);

                // Only internal slicing uses the carving expand, so it is never shown under
                // external slicing.
                if(core.UseInternalSlicing())
                {
                    VisibleExpands.UIRemove(_carvingsExpand); // focus and visibility
                    VisibleExpands.UIAdd(_carvingsExpand);
                }

                // restoring history or reactivating
                if (!HistoryManager.Instance.IsRestoring && !beforeReactivation)
                {
                    // enabled
                    if (ExpertMode.Value || core.UseExternalSlicing())
                    {
                        // In expert mode or with external slicing, the enabled flag follows
                        // PreselectedEntities; this block is skipped while restoring history or
                        // reactivating.
                        await _enabled.SetValueAsync(core.PreselectedEntities.Value);
                        IsEnabled.UpdateSelfAndDependent();
                    }

                    // compute after activation
                    await RecomputeSupportStructuresAsync();
                }

                // check meshes
                await core.CheckMeshesAsync(Issues);

                // enables by default in simple mode - after checking meshes
                if (!ExpertMode.Value && !core.UseExternalSlicing())
                {
                    // Simple mode with internal slicing enables supports for rectangular jobs or
                    // when overhangs were detected. This runs even while restoring or
                    // reactivating, and in a normal show it is the second recompute of the
                    // activation.
                    await _enabled.SetValueAsync(Rectangular.Value || core.OverhangsDetected.Value);
                    IsEnabled.UpdateSelfAndDependent();

                    // compute after activation
                    await RecomputeSupportStructuresAsync();
                }

                // toggle widget
                core.ControlWidget(core.Rectangular.Value);

                // 'Editing' segmentation
                _platformsExpand.ComputeSegmentationMaps(core.Platforms.FirstOrDefault()?.UnitedMesh.Value);
                // Both segmentation maps are built from the first platform's united mesh; with no
                // platforms, null is passed.
                _carvingsExpand.ComputeSegmentationMaps(core.Platforms.FirstOrDefault()?.UnitedMesh.Value);

                // highlight preparation areas
                core.HighlightPreparationAreas();
            }
            else
            {
                // clear
                core.HidePreparationAreas();
                // The widget is switched off regardless of the rectangular setting.
                core.ControlWidget(false);

                // expands
                await _pointEditingExpand.Focused.SetAsync(false);
                // All four expands are unfocused before the presets are saved, so no editing
                // expand remains focused after hiding.
                await _presetConfigExpand.Focused.SetAsync(false);
                await _platformsExpand.Focused.SetAsync(false);
                await _carvingsExpand.Focused.SetAsync(false);

                // obtaining unlocked presets
                var unlockedSSP = await SupportStructurePresetManager.Instance.GetUnlockedData();
                // The unlocked, user-editable presets are copied into the core first, because
                // FillEntriesAsync passes these lists to ReloadAsync the next time the presets are
                // rebuilt.
                core.UnlockedPresets.SyncCollection(unlockedSSP);
                var unlockedSPP = await SupportPlatformPresetManager.Instance.GetUnlockedData();
                core.UnlockedSPPresets.SyncCollection(unlockedSPP);
                var unlockedCP = await CarvingPresetManager.Instance.GetUnlockedData();
                core.UnlockedCPresets.SyncCollection(unlockedCP);

                // save support presets
                await SupportStructurePresetManager.Instance.SaveAsync(clean: !beforeStaticActivate);
                // clean is false only when hiding directly after a static activation; the same
                // flag is used for all three managers.
                await SupportPlatformPresetManager.Instance.SaveAsync(clean: !beforeStaticActivate);
                await CarvingPresetManager.Instance.SaveAsync(clean: !beforeStaticActivate);
            }
            var target = App.Current.D3DMain;
            if (show)
            {
                core.SetCanGrabRegions();

                // change selection color
                Vortice.Mathematics.Color selectionBase =
                    StyleManager.Instance.GetColor("System:Selection", new(255, 255, 0) /*yellow*/);
                // Selection highlighting uses the style's System:Selection color, with yellow as
                // the fallback, and the override flag makes it take effect.
                target.SelectionColor.Set(selectionBase.ToRgba(), enforce: true);
                target.SelectionColorOverride.Set(true, enforce: true);
            }
            else
            {
                core.ResetCanGrabRegions();

                // rollback selection color
                target.SelectionColor.Set(-16776961, enforce: true);
                // Hiding restores a fixed selection color and turns the override off, so other
                // tools draw selections with their own settings.
                target.SelectionColorOverride.Set(false, enforce: true);
            }
        }

        // 1
        /// <summary>
        /// Loads merged support presets into Support Structures preset manager with their filtering (preset reset may occur).
        /// </summary>
        /// <param name="merged">Merged loose presets from profiles.</param>
        private static async Task LoadSupportStructurePresetsAsync(Dictionary<string, string> merged)
        {
            // Builds the list for SupportStructurePresetManager: four hard-coded presets first,
            // then one preset per entry of merged. An entry with a built-in's name replaces that
            // built-in in place, and any other entry is appended.
            var core = PrintStudioCore.Instance;
            var builtInPresets = new List<SupportStructurePreset>();

            // Light, Medium and Heavy differ in diameter, tip diameter, depth, tip length and
            // vertical crossbar distance; for example, supportD rises 1, 1.3, 1.5.
            builtInPresets.Add(new("Light",
                                         builtIn: true,
                                         locked: false,
                                         isCurvePreset: false,
                                         supportD: 1,
                                         supportMinD: 0.3f,
                                         minDepth: 0.3f,
                                         totalTipLength: 2.0f,
                                         supportAngle: 50,
                                         avoidMesh: true,
                                         supportMaxWeight: 1,
                                         supportBase: false,
                                         crossbarConnectR: 4.5f,
                                         vertCrossbarDist: 5,
                                         arealDistributionMethod: 1,
                                         maxInclinationAngle: 45,
                                         distanceInMethod: 4,
                                         isHatching: false));

            builtInPresets.Add(new("Medium",
                                         builtIn: true,
                                         locked: false,
                                         isCurvePreset: false,
                                         supportD: 1.3f,
                                         supportMinD: 0.6f,
                                         minDepth: 0.6f,
                                         totalTipLength: 3.0f,
                                         supportAngle: 50,
                                         avoidMesh: true,
                                         supportMaxWeight: 1,
                                         supportBase: false,
                                         crossbarConnectR: 4.5f,
                                         vertCrossbarDist: 7.0f,
                                         arealDistributionMethod: 1,
                                         maxInclinationAngle: 45,
                                         distanceInMethod: 4,
                                         isHatching: false));

            builtInPresets.Add(new("Heavy",
                                         builtIn: true,
                                         locked: false,
                                         isCurvePreset: false,
                                         supportD: 1.5f,
                                         supportMinD: 1.0f,
                                         minDepth: 0.8f,
                                         totalTipLength: 4.0f,
                                         supportAngle: 50,
                                         avoidMesh: true,
                                         supportMaxWeight: 1,
                                         supportBase: false,
                                         crossbarConnectR: 4.5f,
                                         vertCrossbarDist: 7.0f,
                                         arealDistributionMethod: 1,
                                         maxInclinationAngle: 45,
                                         distanceInMethod: 4,
                                         isHatching: false));

            // Polyline is the only built-in curve preset, so PointPresets filters it out and it
            // does not appear in the point-preset combo box.
            builtInPresets.Add(new("Polyline",
                                         builtIn: true,
                                         locked: false,
                                         isCurvePreset: true,
                                         supportD: 1.2f,
                                         supportMinD: 0.3f,
                                         minDepth: 0.3f,
                                         totalTipLength: 2.0f,
                                         supportAngle: 60,
                                         avoidMesh: true,
                                         supportMaxWeight: 1,
                                         supportBase: false,
                                         crossbarConnectR: 4.5f,
                                         vertCrossbarDist: 5,
                                         arealDistributionMethod: 1,
                                         maxInclinationAngle: 45,
                                         distanceInMethod: 4,
                                         isHatching: false));

            // Each key is the preset name and each value a profile string of key=value settings
            // like those built in FillEntriesAsync.
            foreach (var pair in merged)
            {
                string name = pair.Key;
                // Profile presets are never curve presets, and the final constructor argument is
                // always false here.
                bool isCurvePreset = false, autoResolution = false;

                // Defaults for keys the profile omits; they are not the Medium values, so for
                // example a missing PenetrationDepth gives 0.25. supportMaxWeight defaults to 0.
                float supportD = 1, supportMinD = 0.3f, minDepth = 0.25f, totalTipLength = 2.0f, supportAngle = 45;
                uint supportMaxWeight = default;
                float crossbarConnectR = 5.0f, vertCrossbarDist = 5.0f;
                int arealDistributionMethod = 1;
                float maxInclinationAngle = 45;
                float distanceInMethod = 4;

                // Example: "DiameterSupports=1.2;TipLength=3" yields supportD 1.2 and
                // totalTipLength 3, and every other field keeps its default.
                foreach(var kvp in ProfileUtils.SplitProfileString(pair.Value))
                {
                    string pName = kvp.Key, pValue = kvp.Value;

                    // Keys match case-insensitively. A value that fails to parse keeps the current
                    // number, and when a key repeats, the last parsable value wins.
                    if (string.Equals(pName, "DiameterSupports", StringComparison.OrdinalIgnoreCase))
                        supportD = pValue.AsFloat() ?? supportD;
                    if (string.Equals(pName, "DiameterTip", StringComparison.OrdinalIgnoreCase))
                        supportMinD = pValue.AsFloat() ?? supportMinD;
                    if (string.Equals(pName, "PenetrationDepth", StringComparison.OrdinalIgnoreCase))
                        minDepth = pValue.AsFloat() ?? minDepth;
                    if (string.Equals(pName, "TipLength", StringComparison.OrdinalIgnoreCase))
                        totalTipLength = pValue.AsFloat() ?? totalTipLength;
                    if (string.Equals(pName, "MinInclinationAngle", StringComparison.OrdinalIgnoreCase))
                        supportAngle = pValue.AsFloat() ?? supportAngle;
                    if (string.Equals(pName, "MaximalWeightToSupport", StringComparison.OrdinalIgnoreCase))
                        supportMaxWeight = pValue.AsUInt() ?? supportMaxWeight;

                    if (string.Equals(pName, "HorizontalCrossbarDistance", StringComparison.OrdinalIgnoreCase))
                        crossbarConnectR = pValue.AsFloat() ?? crossbarConnectR;
                    if (string.Equals(pName, "VerticalCrossbarDistance", StringComparison.OrdinalIgnoreCase))
                        vertCrossbarDist = pValue.AsFloat() ?? vertCrossbarDist;
                    if (string.Equals(pName, "ArealDistributionMethod", StringComparison.OrdinalIgnoreCase))
                        arealDistributionMethod = pValue.AsInt() ?? arealDistributionMethod;
                    if (string.Equals(pName, "MaxInclinationAngle", StringComparison.OrdinalIgnoreCase))
                        maxInclinationAngle = pValue.AsFloat() ?? maxInclinationAngle;
                    if (string.Equals(pName, "GridPatternSize", StringComparison.OrdinalIgnoreCase))
                        distanceInMethod = pValue.AsFloat() ?? distanceInMethod;
                }

                // Every profile preset is built-in, unlocked, avoids the mesh and has no base,
                // whatever the profile says.
                SupportStructurePreset p = new(name, builtIn: true, locked: false, isCurvePreset, supportD, supportMinD, minDepth, totalTipLength, supportAngle,
                            avoidMesh: true, supportMaxWeight: supportMaxWeight, supportBase: false, crossbarConnectR, vertCrossbarDist,
                            arealDistributionMethod, maxInclinationAngle, distanceInMethod, autoResolution);

                // Names match case-sensitively. For example, a profile "Medium" overwrites the
                // built-in Medium at index 1, while "medium" is appended as a separate preset.
                var idx = builtInPresets.IndexOf(d => string.Equals(d.Name, name));
                if (idx == -1)
                {
                    builtInPresets.Add(p);
                }
                else
                {
                    builtInPresets[idx] = p;
                }
            }

            // Built-ins and profile presets are reloaded together with the user's unlocked
            // presets; FixMissingPresetsAsync then runs against the new list.
            await SupportStructurePresetManager.Instance.ReloadAsync(builtInPresets, core.UnlockedPresets.ToList());

            await core.FixMissingPresetsAsync();
        }

        // 2
        private static async Task LoadSupportPlatformPresetsAsync(Dictionary<string, string> merged)
        {
            // Builds support-platform presets the same way as the structure presets: the built-ins
            // depend on core.Rectangular, and each merged profile entry replaces a same-named
            // built-in or is appended.
            var core = PrintStudioCore.Instance;
            var builtInPresets = new List<SupportPlatformPreset>();

            // Rectangular jobs get four platform styles; every other job gets only ConedSupports.
            if (core.Rectangular.Value)
            {
                builtInPresets.Add(new("RegularGrid",
                            builtIn: true,
                            locked: false,
                            kind: ESupportPlatform.RegularGrid,
                            distance: 4,
                            margin: 2,
                            wall: 1,
                            thickness: 1,
                            scale: 0));
                builtInPresets.Add(new("Triangulated",
                            builtIn: true,
                            locked: false,
                            kind: ESupportPlatform.Triangulated,
                            distance: 0,
                            margin: 0,
                            wall: 0,
                            thickness: 1,
                            scale: 100));
                builtInPresets.Add(new("EnforcedSupports",
                            builtIn: true,
                            locked: false,
                            kind: ESupportPlatform.EnforcedSupports,
                            distance: 0,
                            margin: 0,
                            wall: 0,
                            thickness: 1,
                            scale: 100));
                // Smooth's scale is 1.6 / 3.0 * 100, about 53.33.
                builtInPresets.Add(new("Smooth",
                            builtIn: true,
                            locked: false,
                            kind: ESupportPlatform.Smooth,
                            distance: 3.0f,
                            margin: 3.0667f,
                            wall: 2.0f,
                            thickness: 1.5f,
                            scale: 1.6f / 3.0f * 100.0f));
            }
            else
            {
                builtInPresets.Add(new("ConedSupports",
                            builtIn: true,
                            locked: false,
                            kind: ESupportPlatform.ConedSupports,
                            distance: 0,
                            margin: 0,
                            wall: 0.5f,
                            thickness: 0.7f,
                            scale: 100));
            }

            foreach (var pair in merged)
            {
                string name = pair.Key;
                int kind = 0;
                // Defaults used when a profile omits a key; kind defaults to 0 and is cast
                // directly to ESupportPlatform below.
                float distance = 4.0f, margin = 1.0f, wall = 1.0f, thickness = 1.0f, scale = 100.0f;

                foreach (var kvp in ProfileUtils.SplitProfileString(pair.Value))
                {
                    string pName = kvp.Key, pValue = kvp.Value;

                    // Keys match case-insensitively, and unparsable values keep the current
                    // number, as in the structure presets.
                    if (string.Equals(pName, "SPlatformKind", StringComparison.OrdinalIgnoreCase))
                        kind = pValue.AsInt() ?? kind;
                    if (string.Equals(pName, "SPlatformDistance", StringComparison.OrdinalIgnoreCase))
                        distance = pValue.AsFloat() ?? distance;
                    if (string.Equals(pName, "SPlatformMargin", StringComparison.OrdinalIgnoreCase))
                        margin = pValue.AsFloat() ?? margin;
                    if (string.Equals(pName, "SPlatformWall", StringComparison.OrdinalIgnoreCase))
                        wall = pValue.AsFloat() ?? wall;
                    if (string.Equals(pName, "SPlatformThickness", StringComparison.OrdinalIgnoreCase))
                        thickness = pValue.AsFloat() ?? thickness;
                    if (string.Equals(pName, "SPlatformScale", StringComparison.OrdinalIgnoreCase))
                        scale = pValue.AsFloat() ?? scale;
                }

                // The integer kind is cast without a lookup, so the profile number maps straight
                // onto the enum value.
                SupportPlatformPreset p = new(name, builtIn: true, locked: false, (ESupportPlatform)kind, distance, margin, wall, thickness, scale);

                var idx = builtInPresets.IndexOf(d => string.Equals(d.Name, name));
                if (idx == -1)
                {
                    builtInPresets.Add(p);
                }
                else
                {
                    builtInPresets[idx] = p;
                }
            }

            // Rebuilt list plus the user's unlocked platform presets go to the manager.
            await SupportPlatformPresetManager.Instance.ReloadAsync(builtInPresets, core.UnlockedSPPresets.ToList());
        }

        // 3
        private static async Task LoadCarvingPresetsAsync(Dictionary<string, string> merged)
        {
            // Builds carving presets: three built-ins for rectangular jobs only, then one per
            // merged profile entry, replacing same-named entries or appending.
            var core = PrintStudioCore.Instance;
            var builtInPresets = new List<CarvingPreset>();

            // Non-rectangular jobs start with an empty list, so their carving presets come only
            // from profiles.
            if (core.Rectangular.Value)
            {
                builtInPresets.Add(new("Checkerboard",
                            builtIn: true,
                            locked: false,
                            kind: ECarving.Checkerboard,
                            anglePhase: 0.0f,
                            area: 4,
                            percentage: 0.25f,
                            height: 1.0f));
                builtInPresets.Add(new("Hatching",
                            builtIn: true,
                            locked: false,
                            kind: ECarving.Hatching,
                            anglePhase: 0.0f,
                            area: 4,
                            percentage: 0.25f,
                            height: 0.25f));
                builtInPresets.Add(new("Hilbert",
                            builtIn: true,
                            locked: false,
                            kind: ECarving.Hilbert,
                            anglePhase: 0.0f,
                            area: 4,
                            percentage: 0.25f,
                            height: 0.25f));
            }

            foreach (var pair in merged)
            {
                string name = pair.Key;
                int kind = 0;
                // Defaults for omitted keys. Percentage and height go through the percent
                // conversion below, so an omitted percentage becomes 0.01.
                float anglePhase = 1.0f, area = 1.0f, percentage = 1.0f, height = 1.0f;

                foreach (var kvp in ProfileUtils.SplitProfileString(pair.Value))
                {
                    string pName = kvp.Key, pValue = kvp.Value;

                    if (string.Equals(pName, "CarvingKind", StringComparison.OrdinalIgnoreCase))
                        kind = pValue.AsInt() ?? kind;
                    if (string.Equals(pName, "CarvingAnglePhase", StringComparison.OrdinalIgnoreCase))
                        anglePhase = pValue.AsFloat() ?? anglePhase;
                    if (string.Equals(pName, "CarvingArea", StringComparison.OrdinalIgnoreCase))
                        area = pValue.AsFloat() ?? area;
                    if (string.Equals(pName, "CarvingPercentage", StringComparison.OrdinalIgnoreCase))
                        percentage = pValue.AsFloat() ?? percentage;
                    if (string.Equals(pName, "CarvingHeight", StringComparison.OrdinalIgnoreCase))
                        height = pValue.AsFloat() ?? height;
                }

                // Profile percentage and height are given in percent and stored as fractions.
                // Example: CarvingPercentage=25 and CarvingHeight=100 give 0.25 and 1.0, matching
                // the built-ins' scale, while anglePhase and area are stored unchanged.
                CarvingPreset p = new(name, builtIn: true, locked: false, (ECarving)kind, anglePhase, area, percentage / 100.0f, height / 100);

                var idx = builtInPresets.IndexOf(d => string.Equals(d.Name, name));
                if (idx == -1)
                {
                    builtInPresets.Add(p);
                }
                else
                {
                    builtInPresets[idx] = p;
                }
            }

            // Rebuilt list plus the user's unlocked carving presets go to the manager.
            await CarvingPresetManager.Instance.ReloadAsync(builtInPresets, core.UnlockedCPresets.ToList());
        }

        /// <summary>
        /// Callback for execution at sucessful completion of the tool.
        /// </summary>
        /// <returns>Value indicating whether the execution was sucessful.</returns>
        protected override async Task<bool> ExecuteCoreAsync()
        {
            // reset debounced controls
            var core = PrintStudioCore.Instance;
            // Before finishing, the interactive controls are reset: scaling factors go back to 1,
            // and offset and compensations take their committed values. SupportPlatform is then
            // cleared, so a later FillEntriesAsync no longer adds the derived "Any" platform
            // preset.
            core.ScalingInteractive.Set(1, enforce: true);
            core.ScalingXYInteractive.Set(1, enforce: true);
            core.GlobalScalingXInteractive.Set(1, enforce: true);
            core.GlobalScalingYInteractive.Set(1, enforce: true);
            core.OffsetXYInteractive.Set(core.OffsetXY.Value, enforce: true);
            core.UpperCompensationInteractive.Set(core.UpperCompensation.Value, enforce: true);
            core.LowerCompensationInteractive.Set(core.LowerCompensation.Value, enforce: true);
            // reset support platform
            core.SupportPlatform = false;
            // save input mesh for supports mappers - temporary
            foreach (var pla in core.Platforms.Source)
            {
                // Each platform's cones are serialized to bytes; null cones or an empty
                // serialization store null instead of an empty array.
                List<byte> bytes = new();
                pla.SupportStructuresCones.Value?.SerializeToBinary(bytes);
                pla.SupportStructuresConesBackupEx.Set(bytes.Count == 0 ? null : bytes.ToArray());
            }
            // save the current history item 'Finish'
            await SaveHistoryAsync(nameof(EPrStStrings.Finish));
            // approve the mesh operations
            foreach (var pla in core.Platforms.Source)
            {
                // Support structures are merged into each platform only after the Finish history
                // item is saved, and the platforms are merged afterwards.
                await pla.MergeSupportStructuresAsync();
            }
            // merge platforms
            await core.MergePlatformsAsync();
            return await base.ExecuteCoreAsync();
        }

        /// <summary>
        /// Callback for initialization process. This method should be overrided by a child class.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            var core = PrintStudioCore.Instance;
            // Rectangular jobs use the top view with zoom 80 divided by the X size; for example,
            // XSizeMM 160 gives 0.5. Other jobs use the front view at the default zoom.
            if (core.Rectangular.Value)
            {
                PreferredView = D3DApp.EViewProjection.TopView;
                PreferredZoom = 80 / (float)core.XSizeMM.Value;
            }
            else
            {
                PreferredView = D3DApp.EViewProjection.FrontView;
            }

            // value subscription
            SelectMeshViewModelBase.OnSavingObject.Add(MeshEditorCallbackAsync);

            // mutex with deleting meshes in visualizers
            foreach (var platform in core.Platforms)
            {
                // Renderers are made read-only while the tool is active; UninitializeAsync clears
                // the flag on the same collections.
                foreach (var r in platform.UnitedMeshAndSupportStructures)
                {
                    r.Readonly = true;
                }
            }

            await base.InitializeAsync();
        }

        /// <summary>
        /// Callback for uninitialization process. This method should be overrided by a child class.
        /// </summary>
        /// <param name="cleanupVisualization">Value indicating whether the visualization bundle should be merged and improved.</param>
        public override Task UninitializeAsync(bool cleanupVisualization)
        {
            // Removes the subscription added in InitializeAsync, so mesh-editor saves no longer
            // trigger recomputation.
            SelectMeshViewModelBase.OnSavingObject.Remove(MeshEditorCallbackAsync);
            foreach (var platform in PrintStudioCore.Instance.Platforms)
            {
                foreach (var r in platform.UnitedMeshAndSupportStructures)
                {
                    r.Readonly = false;
                }
            }
            return base.UninitializeAsync(cleanupVisualization);
        }

        /// <summary>
        /// Indicates whether the object assures movements of the pivot point only in whole increments within the given range.
        /// </summary>
        /// <returns>A value that indicates whether the object assures movements of the pivot point only in whole increments within the given range.</returns>
        public override bool ManagesPivotPoint() => true;

        /// <summary>
        /// Callback for computing support structures.
        /// </summary>
        private async Task ComputeSupportStructuresAsync()
        {
            // Index 0 is MultiplePresets, which is not a real preset, so selecting it computes
            // nothing.
            var presetIndex = PointPresetIndex.Value;
            if (presetIndex == 0)
                return;
            using(new RegionByResource("Message_PS_ProcessSupportStructuresGeneration"))
            {
                var core = PrintStudioCore.Instance;

                // Backup output support structures
                await SaveHistoryAsync(nameof(EPrStStrings.RemappingAllSupports));

                // mapping support structures
                core.SetPresetToDefault();

                // The RemappingAllSupports history item is saved before the preset is reset and
                // everything is recomputed, so the item is written before any support changes.
                var req = GetRequest();
                await core.ComputeAllAsync(req);

                // We need this, because color mode may change
                await core.RefreshToStyleAsync(true);
            }
        }

        /// <summary>
        /// Callback for computing support structures.
        /// </summary>
        public async Task RecomputeSupportStructuresAsync(bool spOnly = false, bool cOnly = false)
        {
            using (new RegionByResource("Message_PS_ProcessSupportStructuresGeneration"))
            {
                var core = PrintStudioCore.Instance;
                
                var req = GetRequest();
                // Flags select the work: spOnly computes platforms and then carvings, cOnly
                // computes carvings alone, and neither computes everything. With both set, the
                // work is the same as spOnly.
                if (spOnly || cOnly)
                {
                    if(spOnly) await core.ComputeSPAsync(req);
                    await core.ComputeCAsync(req);
                }
                else
                    await core.ComputeAllAsync(req);

                await core.RefreshToStyleAsync(true);
            }
        }

        /// <summary>
        /// Validates the properties of the current view model.
        /// </summary>
        protected override Task<bool> ValidateAsync()
        {
            var core = PrintStudioCore.Instance;

            // Confirmation is needed when any platform has detected overhangs without computed
            // supports, and either internal slicing is used or supports are enabled. Under
            // external slicing with supports off, unsupported overhangs pass.
            bool has = core.Platforms.Any(pla => !pla.SupportsComputed.Value && pla.OverhangsDetected.Value && (!core.UseExternalSlicing() || _enabled.Value));
            if (!has)
                return Task.FromResult(true);

            // Title and text resource keys are built from the tool prefix; the result is the
            // user's answer to the confirmation dialog.
            string title = GetString($"Validation_{GetVMPrefix()}_Title");
            string text = GetString($"Validation_{GetVMPrefix()}_Text") + GetString($"Validation_{GetVMPrefix()}_Question");

            return MainViewModel.ConfirmationDialog(title, text, new());
        }

        #region Visibility
        /// <summary>
        /// Styles for tool objects and renderers come from the core, so this tool has no styling of
        /// its own.
        /// </summary>
        public override Style GetStyle(eToolObject o) => PrintStudioCore.Instance.GetStyle(o);
        public override Style GetStyle(RendererBase o) => PrintStudioCore.Instance.GetStyle(o);
        #endregion

        /// <summary>
        /// Synchronizes the changes from the Mesh Editor.
        /// </summary>
        private async Task MeshEditorCallbackAsync(eDentalObject args)
        {
            var core = PrintStudioCore.Instance;
            var req = GetRequest();
            // A snapshot array is iterated, and only the platform whose mesh handle equals the
            // saved object syncs its mesh back.
            foreach (var pla in core.Platforms.ToArray())
            {
                if (args != pla.MeshHandle.Value)
                    continue;
                await pla.SyncMeshBackAsync();
            }
            // All supports are recomputed and meshes rechecked after any save, even when no
            // platform matched.
            await core.ComputeAllAsync(req);
            await core.CheckMeshesAsync(Issues);

            _platformsExpand.ComputeSegmentationMaps(core.Platforms.FirstOrDefault()?.UnitedMesh.Value);
            _carvingsExpand.ComputeSegmentationMaps(core.Platforms.FirstOrDefault()?.UnitedMesh.Value);
        }
        protected override void DisposeManaged()
        {
            // The two-way setter is disposed before the base cleanup so it stops linking core and
            // UI values.
            _avoidVerticesSetter.Dispose();
            base.DisposeManaged();
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            var core = PrintStudioCore.Instance;
            // Without a stored value, supports are enabled for rectangular jobs or detected
            // overhangs, but never under external slicing.
            bool enabledDefault = (core.Rectangular.Value || core.OverhangsDetected.Value) && !core.UseExternalSlicing();
            e.ParseSafely(TagEnabled, out bool enabled, defaultValue: enabledDefault, Conversions.AsBool);
            await _enabled.SetValueAsync(enabled);
            // The parameter is set directly, and IsEnabled is refreshed by hand because it does
            // not track _enabled.
            IsEnabled.UpdateSelfAndDependent();

            // The presets are rebuilt from the library before recomputing, so the restored state
            // uses current profiles.
            var lib = PrintingWTDLPL.Instance;
            await lib.LoadOnceAsync();
            await FillEntriesAsync(lib);

            await RecomputeSupportStructuresAsync();

            await base.RestoreToolStateAsync(e);
        }

        #region History Managing
        private Dictionary<string, object?> CollectParameters()
        {
            // Only the enabled flag is stored, under TagEnabled, with a case-insensitive key.
            Dictionary<string, object?> dic = [];
            dic.AddOrReplaceNoCase(TagEnabled, _enabled.Value);
            return dic;
        }
        /// <summary>
        /// SaveHistoryAsync builds the resource key as HistoryItem_, the prefix and the event name;
        /// SaveMostRecentStateAsync uses evt as given.
        /// </summary>
        public Task SaveHistoryAsync(string evt) => HistoryManager.AddHistoryItemAsync(this, "HistoryItem_" + GetVMPrefix() + "_" + evt, CollectParameters());
        public override Task SaveMostRecentStateAsync(string evt) => HistoryManager.AddHistoryItemAsync(this, evt, CollectParameters());
        #endregion

        #region Actions
        /// <summary>
        /// Gets command 'Delete all supports'.
        /// </summary>
        public IRelayCommand DeleteAllSupportsCmd { get; }
        private async Task DeleteAllSupportsImplAsync()
        {
            // One history item is written before deletion and one after, so both states are
            // recorded.
            await SaveHistoryAsync(nameof(EPrStStrings.DeletingAllSupports));
            await PrintStudioCore.Instance.DeleteAllSupportsAsync(GetRequest());
            await SaveHistoryAsync(nameof(EPrStStrings.DeletedAllSupports));
        }

        /// <summary>
        /// Gets command 'Support all'.
        /// </summary>
        public IRelayCommand SupportAllCmd { get; }
        private async Task SupportAllImplAsync()
        {
            // All supports are deleted, the core is marked for update, and everything is
            // recomputed from scratch between the two history items.
            await SaveHistoryAsync(nameof(EPrStStrings.SupportingAll));
            var core = PrintStudioCore.Instance;
            var req = GetRequest();
            await core.DeleteAllSupportsAsync(req);
            core.MarkToUpdate();
            await core.ComputeAllAsync(req);
            await SaveHistoryAsync(nameof(EPrStStrings.SupportedAll));
        }

        /// <summary>
        /// Gets command 'To editing'.
        /// </summary>
        public IRelayCommand ToEditingCmd { get; }
        /// <summary>
        /// Gets command 'To presets'.
        /// </summary>
        public IRelayCommand ToPresetsCmd { get; }

        /// <summary>
        /// Gets command 'Merge'.
        /// </summary>
        public IRelayCommand MergeCmd { get; }
        private async Task MergeImplAsync()
        {
            // Only the first platform's united mesh is merged; with no platform or mesh, nothing
            // happens.
            CorelessMeshRenderer? mesh = PrintStudioCore.Instance.FirstPlatform.Value?.UnitedMesh?.Value;
            if (mesh is null)
                return;
            using (new RegionByResource("PrintStudio_Process_Merge"))
            {
                // When Merge returns false, no supports are deleted and no history is written.
                if (mesh.Merge())
                {
                    // Fix to support mapper
                    var mbs = PrintStudioCore.Instance.FirstPlatform.Value?.MeshBeforeSupports;
                    // MeshBeforeSupports receives copies of the merged vertices and indices,
                    // refills its buffers and takes the region and attribute attachments, so both
                    // meshes share the new region layout.
                    if (mbs is not null)
                    {
                        mbs.ExtVertices = [.. mesh.ExtVertices]; // bugs if avoiding copying and arrays then become null (seemingly it's not bug of [] but of property receiving)
                        mbs.ExtIndices = [.. mesh.ExtIndices];
                        mbs.FillBuffers();
                        mbs.SetAttachedRegions(mesh.GetAttachedRegions());
                        mbs.SetAttachedAttributes(mesh.GetAttachedAttributes());
                    }

                    // Needless to call Update
                    var core = PrintStudioCore.Instance;
                    var req = GetRequest();
                    // Supports are deleted before the forced update and full recompute, so none
                    // built for the old regions remain.
                    await core.DeleteAllSupportsAsync(req);
                    await core.ForceToUpdateAsync();
                    await core.ComputeAllAsync(req);

                    await SaveHistoryAsync(ENumericMeshToolCommands.Merge.ToString());

                    // segmentation maps
                    _platformsExpand.ComputeSegmentationMaps(mesh);
                    // Segmentation maps are rebuilt from the merged mesh, because the region
                    // layout changed.
                    _carvingsExpand.ComputeSegmentationMaps(mesh);
                }
            }
        }

        /// <summary>
        /// Gets command 'Split'.
        /// </summary>
        public IRelayCommand SplitCmd { get; }
        private async Task SplitImplAsync()
        {
            var core = PrintStudioCore.Instance;
            // Same flow as merge, but Split works on the single selected region of the first
            // platform's united mesh.
            CorelessMeshRenderer? mesh = core.FirstPlatform.Value?.UnitedMesh?.Value;
            if (mesh is null)
                return;
            using (new RegionByResource("PrintStudio_Process_Split"))
            {
                // When Split returns false, the mesh and supports stay as they were and no history
                // is written.
                if (mesh.Split())
                {
                    // Fix to support mapper
                    var mbs = core.FirstPlatform.Value?.MeshBeforeSupports;
                    if (mbs is not null)
                    {
                        mbs.ExtVertices = [.. mesh.ExtVertices]; // bugs if avoiding copying and arrays then become null (seemingly it's not bug of [] but of setter code below)
                        mbs.ExtIndices = [.. mesh.ExtIndices];
                        mbs.FillBuffers();
                        mbs.SetAttachedRegions(mesh.GetAttachedRegions());
                        mbs.SetAttachedAttributes(mesh.GetAttachedAttributes());
                    }

                    // Needless to call Update
                    var req = GetRequest();
                    // As in merge, supports are deleted, the core is updated and all supports
                    // recomputed before the history item.
                    await core.DeleteAllSupportsAsync(req);
                    await core.ForceToUpdateAsync();
                    await core.ComputeAllAsync(req);

                    await SaveHistoryAsync(ENumericMeshToolCommands.Split.ToString());

                    // segmentation maps
                    _platformsExpand.ComputeSegmentationMaps(mesh);
                    _carvingsExpand.ComputeSegmentationMaps(mesh);
                }
            }
        }
        #endregion

        /// <summary>
        /// Each request captures _enabled at the moment it is built; a later toggle does not change
        /// a request already passed to the core.
        /// </summary>
        private SupportStructuresRequest GetRequest() => new() { Enabled = _enabled.Value };

        /// <summary>
        /// Callback to reactivate the tool without destroying. This method should be overrided by a child class.
        /// </summary>
        public override async Task OnReactivatingAfterSettingsAsync() 
        {
            // After settings change, presets are refilled only when the library's runtime version
            // differs from the stored one, and the new version is stored first.
            await base.OnReactivatingAfterSettingsAsync();

            // to identify device changings, else nothing to reset
            var lib = PrintingWTDLPL.Instance;
            await lib.LoadOnceAsync();
            if (_libRuntimeVersion == lib.GetRuntimeVersion())
                return;

            _libRuntimeVersion = lib.GetRuntimeVersion();
            await FillEntriesAsync(lib);
        }

        private async Task FillEntriesAsync(PrintingWTDLPL lib)
        {
            var core = PrintStudioCore.Instance;

            // expert library resets guided input, refilling
            var mode = AppModeProperty.Value;
            // The printing material, mode, Z resolution text and printer short name select which
            // library profiles ExtractSSPresets copies into the three dictionaries.
            var m = core.GetPrintingMaterial();
            string tq = core.ZResolutionUM.ToString();
            string pq = core.PrinterShortName.Value;
            Dictionary<string, string> mergedSSPresets = new(), mergedSPPresets = new(), mergedCPresets = new();
            PrintingWTDLPL.Instance.ExtractSSPresets(m, mode, tq, pq, lib.Item.MaterialProperties, mergedSSPresets, mergedSPPresets, mergedCPresets);

            // merging with ours presets, first one have priority
            foreach (var p in core.PreselectedSSData)
                mergedSSPresets.TryAdd(p.Key, p.Value);
            // The library entries are added first, so TryAdd keeps a library preset when a
            // preselected entry has the same name; preselected data only adds new names.
            foreach (var p in core.PreselectedSPData)
                mergedSPPresets.TryAdd(p.Key, p.Value);
            foreach (var p in core.PreselectedCData)
                mergedCPresets.TryAdd(p.Key, p.Value);

            // Global library presets are added only when no "Any" entry exists yet. Their names
            // pass through ProfileUtils.Decorate, and entries whose first value is empty are
            // skipped.
            if (!mergedSSPresets.ContainsKey("Any"))
            {
                var globalSSPresets = lib.Item.GetProfileFields().FirstOrDefault(o => string.Equals(o.ShortName, "GlobalSSPreset", StringComparison.OrdinalIgnoreCase))?.Profiles;
                if (globalSSPresets is { })
                foreach (var p in globalSSPresets)
                {
                    string? v = p.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(v))
                    {
                        mergedSSPresets.TryAdd(ProfileUtils.Decorate(p.ShortName), v);
                    }
                }
            }
            if (core.SupportPlatform)
            {
                // Example: outer radius 2, shift 1, inner radius 1, inner height 1 and outer
                // height 2 give distance 3, margin 1.5, wall 1, thickness 2 and scale 50.
                // Invariant formatting keeps the decimal point regardless of culture.
                string v = FormattableString.Invariant($"SPlatformKind=4;SPlatformDistance={core.SupportPlatformOuterRadius + core.SupportPlatformShift};SPlatformMargin={core.SupportPlatformInnerRadius * (core.SupportPlatformInnerHeight / core.SupportPlatformOuterHeight + 1.0f)};SPlatformWall={core.SupportPlatformInnerRadius};SPlatformThickness={core.SupportPlatformOuterHeight};SPlatformScale={(core.SupportPlatformInnerHeight / core.SupportPlatformOuterHeight) * 100.0f};");
                // The derived preset overwrites any "Any" entry, so the global platform presets
                // below are then skipped.
                mergedSPPresets.AddOrReplace("Any", v);
            }
            // Without an active support platform, the global platform presets fill in only when no
            // "Any" entry came from the library or preselected data.
            if (!mergedSPPresets.ContainsKey("Any"))
            {
                var globalSPPresets = lib.Item.GetProfileFields().FirstOrDefault(o => string.Equals(o.ShortName, "GlobalSPPreset", StringComparison.OrdinalIgnoreCase))?.Profiles;
                if (globalSPPresets is { })
                foreach (var p in globalSPPresets)
                {
                    string? v = p.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(v))
                    {
                        mergedSPPresets.TryAdd(ProfileUtils.Decorate(p.ShortName), v);
                    }
                }
            }
            if (core.SparseSupportPlatform ?? false)
            {
                // Through LoadCarvingPresetsAsync this becomes kind 0, area 1.5, percentage 0.25
                // and height 1.0.
                string v = $"CarvingKind=0;CarvingAnglePhase=0;CarvingArea=1.5;CarvingPercentage=25;CarvingHeight=100";
                mergedCPresets.AddOrReplace("Any", v);
            }
            // Global carving presets are used only when no "Any" entry exists, including one just
            // set for sparse platforms.
            if (!mergedCPresets.ContainsKey("Any"))
            {
                var globalCPresets = lib.Item.GetProfileFields().FirstOrDefault(o => string.Equals(o.ShortName, "GlobalCPreset", StringComparison.OrdinalIgnoreCase))?.Profiles;
                if (globalCPresets is { })
                foreach (var p in globalCPresets)
                {
                    string? v = p.Values?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(v))
                    {
                        mergedCPresets.TryAdd(ProfileUtils.Decorate(p.ShortName), v);
                    }
                }
            }

            // Structure presets load first, then platforms and then carvings; only the structure
            // load also runs FixMissingPresetsAsync.
            await LoadSupportStructurePresetsAsync(mergedSSPresets);
            await LoadSupportPlatformPresetsAsync(mergedSPPresets);
            await LoadCarvingPresetsAsync(mergedCPresets);
        }
    }
}
