/*
 * Provides the view model for directly editing support points and support curves on a print
 * preview mesh. The constructor wires each UI property to the shared PrintStudioCore singleton and
 * the main 3D view. The local UpdateInteractionAsync turns the current mode, tool and visibility
 * flag into an interaction object, a selection renderer and a sticky flag. OnShowingAsync and
 * OnHidingAsync attach and detach the vertex-selection and lasso handlers, which call the native
 * Core3D API on worker tasks to segment the mesh, match existing points and compute new points.
 * Gaining focus activates support-structure editing and records a hash of the points; losing focus
 * deactivates it, recomputes the structures and saves a history entry only if the hash changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

using Dental.VisLib.Core;
using Dental.VisLibPP.DirectX.Controls;
using static Dental.VisLibPP.Interaction.OnToothObject;
using Dental.VisLib.Renderer;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Renderers;
using System.ComponentModel;
using Dental.VisLibPP;
using Dental.VisLibPP.Interaction;
using System.Runtime.InteropServices;
using Dental.VisLib;
using Dental.CAD.Logic.PrSt;
using static Dental.Utils.Extensions;
using System.Text;
using Dental.VisLibPP.Core;
using Dental.CAD.ViewModels.PrSt;
using Dental.VisLib.UndoRedoProvider;
using System.Collections.ObjectModel;
using System.Collections;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels.Expands
{
    /// <summary>
    /// Holds editing state as properties that raise change callbacks, so most behaviour here runs
    /// when a value is set rather than when a method is called.
    /// </summary>
    public class DirectSSEditingExpand : SizeableVMBase, IExpandVM
    {
        public readonly UIPropertyS<bool> Rectangular;
        public readonly UIPropertyS<bool> ExpertMode;
        public readonly AsyncUIPropertyS<EInteractionMode> Mode;
        public readonly AsyncUIPropertyS<ESelectionTool> Tool;
        public readonly AsyncUIPropertyS<bool> VisibilityMode;
        public readonly UIPropertyS<bool> VisibilityModeVisible;
        /// <summary>
        /// Mirrors the main view's editing-mode kind through a one-way setter built in the
        /// constructor; whenever it becomes Supports, Mode is forced back to Edit.
        /// </summary>
        public readonly AsyncProperty<EKind> Kind;

        // Distribution
        public readonly UIPropertyS<bool> DistributionParametersVisible;
        /// <summary>
        /// Selects the distribution method: 0 shows no angle or distance control, 1 uses the
        /// hex-grid distance and 2 uses the smart distance, as the visibility flags and MinDistance
        /// show.
        /// </summary>
        public readonly AsyncUIPropertyS<int> ArealDistributionMethod;
        public readonly UIPropertyS<bool> MaxInclinationAngleVisible;
        public readonly UIPropertyS<bool> DistanceHexGridVisible;
        public readonly UIPropertyS<bool> DistanceSmartVisible;

        // Polyline
        public readonly UIPropertyS<bool> PolylineClosureVisible;
        /// <summary>
        /// Two-way bound to core.PolylineClosure; LassoDrawnAsync reads it to decide whether a new
        /// curve is closed.
        /// </summary>
        public readonly UIPropertyS<bool> PolylineClosure;
        public readonly UIPropertyS<bool> PolylineSamplingRateVisible;

        // General
        public readonly UIPropertyS<bool> ShowAdvancedControls;
        public readonly UIPropertyS<bool> BrushParametersVisible;
        /// <summary>
        /// Two-way bound to core.UseAvoidVertices; when that flag is set, the avoid-vertex list of
        /// the first platform is passed to the point computation.
        /// </summary>
        public readonly UIPropertyS<bool> UseAvoidVertices;

        public IRelayCommand SaveCmd { get; }
        /// <summary>
        /// Runs SceneActionImplAsync, which applies the current selection mode to the whole mesh
        /// rather than to a selection.
        /// </summary>
        public IRelayCommand SceneActionCmd { get; }

        /// <summary>
        /// Each branch records an undo entry on the preview before changing anything, so one undo
        /// reverts the whole bulk action. Modes other than the three selection modes change nothing
        /// and only resync the legend. A missing platform or a null mesh handle returns before
        /// SyncLegendAsync runs.
        /// </summary>
        private async Task SceneActionImplAsync()
        {
            var core = PrintStudioCore.Instance;
            var r = core.Preview;
            if (r == null) return;
            switch (Mode.Value)
            {
                case EInteractionMode.RemoveSelection:
                    EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_RemoveAll"));
                    await core.RemoveSupportPointsAsync();
                    break;
                case EInteractionMode.AddSelection:
                    var pla = core.Platforms.FirstOrDefault();
                    if (pla == null) return;
                    var handle = pla.MeshHandle.Value;
                    if (handle.IsNull()) return;
                    var avoid = core.UseAvoidVertices.Value ? pla.AvoidVerticesEx.Value : null;

                    EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_AddAll"));
                    // Add-all first removes every existing point, so the result replaces the old
                    // points instead of adding to them.
                    await core.RemoveSupportPointsAsync();

                    var task = new DispatchedParallelTaskC<Vector3[]>(t =>
                    {
                        // Passes every preview vertex index, 0 to NumVertices-1, as the region,
                        // together with the current method, minimum distance and maximum
                        // inclination angle. On native failure the task is marked failed and the
                        // result stays null.
                        if (t.FailTaskIf(Core3D_WinRT.API.computeSupportPoints((ulong)handle, Enumerable.Range(0, r.NumVertices).ToArray(), avoid, (uint)ArealDistributionMethod.Value, MinDistance, _maxInclinationAngle.Value, out var pa), "computeSupportPoints", handle)) return;
                        // The native call returns a flat float array; it is grouped three at a
                        // time into points, so 6 floats become 2 Vector3 values.
                        t.SetTaskResult(pa.SplitByIntoArray<float, Vector3>(3, p => p.ToVector3()).ToArray());
                    }, [handle]);
                    // A failed or empty computation becomes an empty array, so the loop below adds
                    // nothing.
                    var pts = await task.WaitUntilFinishedAndGetResultEx() ?? Array.Empty<Vector3>();
                    foreach (var pt in pts)
                    {
                        // Points are added one at a time and each add is awaited, so they are
                        // added in the order the native call returned them.
                        await core.AddSupportPointAsync(pt);
                    }
                    break;
                case EInteractionMode.AssignSelection:
                    EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_AssignAll"));
                    await core.AssignSupportPointsAsync();
                    break;
            }
            // Refreshes the preset legend after any bulk change.
            await core.SyncLegendAsync();
        }
        private Task SaveImplAsync()
        {
            // Syncs the support structures into the core before the history snapshot is written,
            // so the saved entry includes the current edits.
            PrintStudioCore.Instance.SyncSS();
            return _root.SaveHistoryAsync("ManualSave");
        }

        /// <summary>
        /// Switches the main view model to tab index 0.
        /// </summary>
        public IRelayCommand FromEditingCmd { get; }

        private readonly PSSupportsVM _root;

        /// <summary>
        /// Hash of the support points taken when the expand gains focus; compared with a fresh hash
        /// on losing focus to decide whether a history entry is needed.
        /// </summary>
        private int? _hash = null;

        public DirectSSEditingExpand(PSSupportsVM root)
        {
            string mm = Resources.GetString("Unit_MM");
            string deg = Resources.GetString("Unit_DEG");
            // Brush size in pixels, range 1 to 200, starting from the app's current brush size,
            // step 10.
            BrushSize = new SingleRangeParameter("@PrintStudio_BrushSize_ParamName",
                1, 200, App.Current.D3DMain.BrushSize.Value, 10)
            { Unit = Resources.GetString("Unit_PIX") };
            var auxUI = new Property<float>();
            // Bridges the app's integer brush size and the float UI property: an integer change is
            // pushed into BrushSize, and a float from the UI is rounded back, so 12.6 becomes 13
            // and 12.4 becomes 12.
            var brush = new TypeCast<int, float>(App.Current.D3DMain.BrushSize, auxUI,
                i => { BrushSize.SetValueAsync(i); return i; },
                f => (int)Math.Round(f));
            BrushSize.AttachToProperty(auxUI);

            _root = root;

            // Point presets are every preset that is not a curve preset; CurvePresets below takes
            // the complement from the same source list.
            PointPresets = new FilteredObservableCollection<SupportStructurePreset>(
                new FilteredObservableCollection<SupportStructurePreset>.CtorArgs(
                    p => !p.IsCurvePreset),
                this,
                SupportStructurePresetManager.Instance.Entities);

            // Maximum inclination in degrees, 0 to 90, starting at 45, step 5; the
            // distribution-method callback toggles it between 45 and 70.
            _maxInclinationAngle = new SingleRangeParameter("@PrintStudio_MaxInclinationAngle_ParamName",
                0, 90, 45, 5) { Unit = deg };
            // Hex-grid and smart distances share the range 1.5 to 10 mm with a start of 4 and the
            // core's step size; MinDistance picks one of them by method.
            _distanceHexGrid = new SingleRangeParameter("@PrintStudio_DistanceHexGrid_ParamName",
                1.5f, 10, 4, PrintStudioCore.StepMinDistance) { Unit = mm };
            _distanceSmart = new SingleRangeParameter("@PrintStudio_DistanceSmart_ParamName",
                1.5f, 10, 4, PrintStudioCore.StepMinDistance) { Unit = mm };

            // When the method changes, the angle is swapped only if it still holds the other
            // method's default. Moving to method 2 with 45° sets 70°, moving to 0 or 1 with 70°
            // sets 45°, and a value such as 60° is kept. Values are compared with a tolerance of
            // 0.01.
            ArealDistributionMethod = new AsyncUIPropertyS<int>(UID("ArealDistributionMethod"), new AsyncUIPropertyCA<int>((_, self) =>
            {
                float angle = _maxInclinationAngle.Value;
                float newAngle = angle;
                switch (self.Value)
                {
                    case 0:
                    case 1:
                        if (Math.Abs(angle - 70f) < 0.01f) newAngle = 45f;
                        break;
                    case 2:
                        if (Math.Abs(angle - 45f) < 0.01f) newAngle = 70f;
                        break;
                }
                return Math.Abs(angle - newAngle) > 0.01f
                    ? _maxInclinationAngle.SetValueAsync(newAngle)
                    : Task.CompletedTask;
            }, null, 1));

            // Selecting a point preset copies its method, angle and distance into the parameters.
            // The method is set first because its callback may change the angle, and the preset's
            // own angle then overwrites that. One preset distance feeds both the hex-grid and the
            // smart distance.
            PointPresetIndex = new AsyncUIPropertyS<int>(UID("PointPresetIndex"), PointPresets.Result.UI.GetCA(async (_, __) =>
            {
                var p = PointPresetsHelper?.GetValue();
                if (p == null) return;
                await ArealDistributionMethod.SetAsync(p.ArealDistributionMethod);
                await _maxInclinationAngle.SetValueAsync(p.MaxInclinationAngle);
                await _distanceHexGrid.SetValueAsync(p.DistanceInMethod);
                await _distanceSmart.SetValueAsync(p.DistanceInMethod);
            }));
            // Binds the filtered UI list and the index property, so Selected follows the chosen
            // index.
            PointPresetsHelper = new IndexCollectionHelperC<SupportStructurePreset>(PointPresets.Result.UI, PointPresetIndex);

            CurvePresets = new FilteredObservableCollection<SupportStructurePreset>(
                new FilteredObservableCollection<SupportStructurePreset>.CtorArgs(
                    p => p.IsCurvePreset),
                this,
                SupportStructurePresetManager.Instance.Entities);
            CurvePresetIndex = new UIPropertyS<int>(UID("CurvePresetIndex"), CurvePresets.Result.UI.GetCA());
            CurvePresetsHelper = new IndexCollectionHelperC<SupportStructurePreset>(CurvePresets.Result.UI, CurvePresetIndex);

            // Follows the root view model's expert-mode flag.
            ExpertMode = new UIPropertyS<bool>(UID("ExpertMode"), UIAutoCompute.Get(_root.ExpertMode));
            var core = PrintStudioCore.Instance;
            DynamicLegend = core.UsedSSPresetsWithOverhangsPreparationArea;
            // Pushes the names of the selected point and curve presets into the core, so the core
            // knows which presets to apply; a null selection pushes a null name.
            var p1 = new PropertyOneWaySetter<SupportStructurePreset, string>(PointPresetsHelper.Selected.Value, core.PointPresetToSet, p => p?.Name);
            var p2 = new PropertyOneWaySetter<SupportStructurePreset, string>(CurvePresetsHelper.Selected.Value, core.CurvePresetToSet, p => p?.Name);
            var target = App.Current.D3DMain;
            // Mode, Tool and VisibilityMode all trigger UpdateInteractionAsync, so changing any
            // one of them rebuilds the whole interaction state from all three.
            Mode = new AsyncUIPropertyS<EInteractionMode>(UID("Mode"), new AsyncUIPropertyCA<EInteractionMode>((_, __, ___) => UpdateInteractionAsync(), null, EInteractionMode.Edit));
            Tool = new AsyncUIPropertyS<ESelectionTool>(UID("Tool"), new AsyncUIPropertyCA<ESelectionTool>((_, __, ___) => UpdateInteractionAsync(), null, ESelectionTool.Lasso));
            // True for both polyline drawing and polyline modification.
            CurveMode = new UIPropertyS<bool>(UID("CurveMode"), UIAutoCompute.Get(Mode, m => m == EInteractionMode.DrawPoly || m == EInteractionMode.ModifyPoly));

            VisibilityMode = new AsyncUIPropertyS<bool>(UID("VisibilityMode"), new AsyncUIPropertyCA<bool>((_, __, ___) => UpdateInteractionAsync(), null, false));
            // Shown only in combinations where the preview can go transparent, as decided by
            // ModesWithTransparency.
            VisibilityModeVisible = new UIPropertyS<bool>(UID("VisibilityModeVisible"), UIAutoCompute.Get(Mode, Tool, (m, t) => ModesWithTransparency(m, t)));

            Kind = new AsyncProperty<EKind>(new AsyncPropertyCA<EKind>(async () =>
            {
                var kind = Kind.ReadonlyValue;
                if (kind != EKind.Supports) return;
                await Mode.SetAsync(EInteractionMode.Edit);
            }));
            _ = new AsyncPropertyOneWaySetter<EKind>(App.Current.D3DMain.EditingModeKind, Kind);

            // Runs on every focus change. The highlighted preset is cleared first in both
            // directions.
            Focused = new AsyncUIPropertyS<bool>(UID("Focused"), new AsyncUIPropertyCA<bool>(async (_, __) =>
            {
                core.HighlightPreset.Set(null);
                if (Focused.Value)
                {
                    // Point Presets
                    string pointPreset = core.PointPresetToSet.Value;
                    // If no point preset name is pending, "Medium" is the fallback. A point preset
                    // already used on the model overrides both the pending name and the fallback.
                    if (string.IsNullOrEmpty(pointPreset)) pointPreset = "Medium";
                    var usedPointPreset = core.UsedSSPresets.FirstOrDefault(p => !p.IsCurvePreset)?.Name;
                    if (!string.IsNullOrEmpty(usedPointPreset)) pointPreset = usedPointPreset;
                    // Waits for pending filter operations so that the selection below searches the
                    // complete list.
                    await PointPresets.WaitOperationsCompletionAsync();
                    await PointPresetsHelper.SelectAsync(d => string.Equals(d?.Name, pointPreset), false, true, true);

                    // Curve Presets
                    string curvePreset = core.CurvePresetToSet.Value;
                    // The curve preset is chosen the same way, with "Polyline" as the fallback
                    // name.
                    if (string.IsNullOrEmpty(curvePreset)) curvePreset = "Polyline";
                    var usedCurvePreset = core.UsedSSPresets.FirstOrDefault(p => p.IsCurvePreset)?.Name;
                    if (!string.IsNullOrEmpty(usedCurvePreset)) curvePreset = usedCurvePreset;
                    await CurvePresets.WaitOperationsCompletionAsync();
                    await CurvePresetsHelper.SelectAsync(d => string.Equals(d?.Name, curvePreset), false, true, true);

                    // Focus always starts in Edit mode, then applies transparency and curve tick
                    // distance before support structures are activated. SelectCurveAsync is passed
                    // so that choosing a curve loads its tick distance into the sampling-rate
                    // parameter.
                    await Mode.SetAsync(EInteractionMode.Edit);
                    await core.PreviewIsTransparent.SetAsync(VisibilityMode.Value && ModesWithTransparency(Mode.Value, Tool.Value));
                    await core.PreviewCurveTickDistance.SetAsync(_supportStructureCurveSamplingRate.Value);
                    await core.ActivateSupportStructuresAsync(SelectCurveAsync);
                    // The hash is taken after activation and after the grab regions are reset, as
                    // the baseline for the check when focus is lost.
                    _hash = core.GetSupportPointsHash();
                    core.ResetCanGrabRegions();
                }
                else
                {
                    // The new hash is read before deactivation and recomputation. A history entry
                    // is saved only when it differs from the baseline, so focusing and leaving
                    // without edits adds none.
                    var newHash = core.GetSupportPointsHash();
                    await core.DeactivateSupportStructuresAsync();
                    await _root.RecomputeSupportStructuresAsync(false, false);
                    if (_hash != newHash)
                    {
                        _hash = newHash;
                        await _root.SaveHistoryAsync("EditedSupports");
                    }
                    core.SetCanGrabRegions();
                }
            }, null, false));

            // Follows core.Rectangular; it also controls the distribution parameters, the advanced
            // controls and the widget shown in OnShowingAsync.
            Rectangular = new UIPropertyS<bool>(UID("Rectangular"), UIAutoCompute.Get(core.Rectangular));

            SceneActionCmd = new AsyncRelayCommand(RCCA("SceneActionCmd"), null, SceneActionImplAsync);

            // Distribution
            DistributionParametersVisible = new UIPropertyS<bool>(UID("DistributionParametersVisible"), UIAutoCompute.Get(Mode, Rectangular, (m, r) => r));
            // The angle control is hidden for method 0; the hex-grid distance appears only for
            // method 1 and the smart distance only for method 2, all inside the distribution
            // section's visibility.
            MaxInclinationAngleVisible = new UIPropertyS<bool>(UID("MaxInclinationAngleVisible"), UIAutoCompute.Get(ArealDistributionMethod, DistributionParametersVisible, (m, b) => m != 0 && b));
            DistanceHexGridVisible = new UIPropertyS<bool>(UID("DistanceHexGridVisible"), UIAutoCompute.Get(ArealDistributionMethod, DistributionParametersVisible, (m, b) => m == 1 && b));
            DistanceSmartVisible = new UIPropertyS<bool>(UID("DistanceSmartVisible"), UIAutoCompute.Get(ArealDistributionMethod, DistributionParametersVisible, (m, b) => m == 2 && b));

            // Polyline
            PolylineClosureVisible = new UIPropertyS<bool>(UID("PolylineClosureVisible"), UIAutoCompute.Get(Mode, m => m == EInteractionMode.DrawPoly));
            PolylineClosure = new UIPropertyS<bool>(UID("PolylineClosure"));
            _ = new PropertyTwoWaySetter<bool>(core.PolylineClosure, PolylineClosure);
            // Curve sampling rate in millimetres, 0.1 to 5.0, starting at 0.9, step 0.1; pushed
            // into the core's preview tick distance.
            _supportStructureCurveSamplingRate = new SingleRangeParameter("@PrintStudio_SupportStructureCurveSamplingRate_ParamName",
                0.1f, 5.0f, 0.9f, 0.1f) { Unit = mm };
            // Each sampling-rate change records an undo entry and updates the preview tick
            // distance through SamplingRateAsync.
            _supportStructureCurveSamplingRate.ValueChangedAsync.Add(SamplingRateAsync);
            PolylineSamplingRateVisible = new UIPropertyS<bool>(UID("PolylineSamplingRateVisible"), UIAutoCompute.Get(Mode, m => m == EInteractionMode.DrawPoly || m == EInteractionMode.ModifyPoly));

            // General
            ShowAdvancedControls = new UIPropertyS<bool>(UID("ShowAdvancedControls"), UIAutoCompute.Get(Rectangular));

            // Lets a support change record an undo entry before it happens, as long as this expand
            // has focus.
            PrintStudioCore.Instance.BeforeSupportsChanged.Add(BeforeSupportsChanged);

            SaveCmd = new AsyncRelayCommand(RCCA("SaveCmd"), null, SaveImplAsync);
            FromEditingCmd = new AsyncRelayCommand(RCCA("FromEditingCmd"), null, () => App.Current.MainViewModel.FocusToTabAsync(0));

            // Brush size is shown only when the brush tool is active in one of the three selection
            // modes.
            BrushParametersVisible = new UIPropertyS<bool>(UID("BrushParametersVisible"), UIAutoCompute.Get(Mode, Tool, (m, t) => t == ESelectionTool.Brush && (m == EInteractionMode.AddSelection || m == EInteractionMode.RemoveSelection || m == EInteractionMode.AssignSelection)));

            UseAvoidVertices = new UIPropertyS<bool>(UID("UseAvoidVertices"));
            // Kept in a field so that DisposeManaged can dispose it.
            _avoidVerticesSetter = new PropertyTwoWaySetter<bool>(core.UseAvoidVertices, UseAvoidVertices);

            // Converts mode, tool and visibility flag into an interaction object for the main
            // view. Lasso, brush and polyline drawing also set the preview as the vertex-selection
            // renderer and turn sticky selection off. The other modes keep a null renderer and
            // sticky selection on. Only Edit makes the preview editable.
            async Task UpdateInteractionAsync()
            {
                RendererBase r = null;
                bool sticky = true;
                bool previewIsEditable = false;
                var mode = Mode.Value;
                var tool = Tool.Value;
                bool visibilityMode = VisibilityMode.Value;
                OnToothObject interaction;
                switch (mode)
                {
                    case EInteractionMode.Edit:
                        interaction = PrintStudioCore.SupportsEditInteraction;
                        previewIsEditable = true;
                        break;
                    case EInteractionMode.AddSelection:
                        switch (tool)
                        {
                            case ESelectionTool.Lasso:
                                // With VisibilityMode on, the "All" interaction is used; with it
                                // off, the "Visible" one. The same pattern repeats for remove and
                                // assign.
                                interaction = visibilityMode ? PrintStudioCore.SupportsAddLassoAllInteraction : PrintStudioCore.SupportsAddLassoVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Brush:
                                interaction = visibilityMode ? PrintStudioCore.SupportsAddBrushAllInteraction : PrintStudioCore.SupportsAddBrushVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Plane:
                            // Plane and Component share one interaction; VertexSelectionDoneAsync
                            // tells them apart later when it expands the single picked vertex.
                            case ESelectionTool.Component:
                                interaction = PrintStudioCore.SupportsAddPlaneInteraction;
                                break;
                            default:
                                interaction = null;
                                break;
                        }
                        break;
                    case EInteractionMode.RemoveSelection:
                        switch (tool)
                        {
                            case ESelectionTool.Lasso:
                                interaction = visibilityMode ? PrintStudioCore.SupportsRemoveLassoAllInteraction : PrintStudioCore.SupportsRemoveLassoVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Brush:
                                interaction = visibilityMode ? PrintStudioCore.SupportsRemoveBrushAllInteraction : PrintStudioCore.SupportsRemoveBrushVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Plane:
                            case ESelectionTool.Component:
                                interaction = PrintStudioCore.SupportsRemovePlaneInteraction;
                                break;
                            default:
                                interaction = null;
                                break;
                        }
                        break;
                    case EInteractionMode.AssignSelection:
                        switch (tool)
                        {
                            case ESelectionTool.Lasso:
                                interaction = visibilityMode ? PrintStudioCore.SupportsAssignLassoAllInteraction : PrintStudioCore.SupportsAssignLassoVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Brush:
                                interaction = visibilityMode ? PrintStudioCore.SupportsAssignBrushAllInteraction : PrintStudioCore.SupportsAssignBrushVisibleInteraction;
                                r = core.Preview;
                                sticky = false;
                                break;
                            case ESelectionTool.Plane:
                            case ESelectionTool.Component:
                                interaction = PrintStudioCore.SupportsAssignPlaneInteraction;
                                break;
                            default:
                                interaction = null;
                                break;
                        }
                        break;
                    case EInteractionMode.DrawPoly:
                        interaction = PrintStudioCore.SupportsDrawPolyInteraction;
                        r = core.Preview;
                        sticky = false;
                        break;
                    case EInteractionMode.RemovePoly:
                        interaction = PrintStudioCore.SupportsRemovePolyInteraction;
                        break;
                    case EInteractionMode.ModifyPoly:
                        interaction = PrintStudioCore.SupportsModifyPolyInteraction;
                        break;
                    default:
                        interaction = null;
                        break;
                }
                // The preview goes transparent only when VisibilityMode is on and the mode-tool
                // pair allows it. The renderer and sticky flag are set after the editing mode has
                // been applied.
                await core.PreviewIsTransparent.SetAsync(visibilityMode && ModesWithTransparency(mode, tool));
                await core.PreviewIsEditable.SetAsync(previewIsEditable);
                await target.EditingMode.SetAsync(interaction);
                target.VertexSelectionRenderer.Set(r);
                target.StickySelection.Set(sticky);
            }
        }

        #region Distribution

        private readonly SingleRangeParameter _maxInclinationAngle;
        private readonly SingleRangeParameter _distanceHexGrid;
        private readonly SingleRangeParameter _distanceSmart;

        /// <summary>
        /// Each getter builds a new one-element array that wraps the single parameter, so the
        /// parameter can be shown by a control that takes a list.
        /// </summary>
        public IValueParameter[] MaxInclinationAngle => new IValueParameter[] { _maxInclinationAngle };
        public IValueParameter[] DistanceHexGrid => new IValueParameter[] { _distanceHexGrid };
        public IValueParameter[] DistanceSmart => new IValueParameter[] { _distanceSmart };
        /// <summary>
        /// Method 1 uses the hex-grid distance; every other method, including 0, uses the smart
        /// distance.
        /// </summary>
        private float MinDistance => ArealDistributionMethod.Value == 1 ? _distanceHexGrid.Value : _distanceSmart.Value;

        #endregion

        #region Polyline

        public IValueParameter[] CurveParameters => new IValueParameter[] { _supportStructureCurveSamplingRate };
        private SingleRangeParameter _supportStructureCurveSamplingRate;

        #endregion

        #region Brush

        public IValueParameter[] BrushParameters => new IValueParameter[] { BrushSize };

        #endregion

        #region IExpandVM

        /// <summary>
        /// No activation property and no license restriction are given for this expand.
        /// </summary>
        public ISyncPropertyByType<bool> Active => null;
        public AsyncUIPropertyS<bool> Focused { get; }
        public string ExpandType => "Expand_DirectSSEditingExpand";
        public virtual string ExpandIcon => null;
        public EAppMode? License => null;

        #endregion

        /// <summary>
        /// Disposes the two-way avoid-vertices binding before the base class disposes the rest.
        /// </summary>
        protected override void DisposeManaged()
        {
            _avoidVerticesSetter.Dispose();
            base.DisposeManaged();
        }

        #region Support Structure Presets

        public readonly FilteredObservableCollection<SupportStructurePreset> PointPresets;
        public readonly FilteredObservableCollection<SupportStructurePreset> CurvePresets;

        public readonly IndexCollectionHelperC<SupportStructurePreset> PointPresetsHelper;
        public readonly AsyncUIPropertyS<int> PointPresetIndex;
        public readonly IndexCollectionHelperC<SupportStructurePreset> CurvePresetsHelper;
        public readonly UIPropertyS<int> CurvePresetIndex;

        public readonly UIPropertyS<bool> CurveMode;

        public readonly ObservableCollection<SupportStructurePreset> DynamicLegend;

        #endregion

        #region Brush

        public readonly SingleRangeParameter BrushSize;

        #endregion

        /// <summary>
        /// Default distribution method is 1. It becomes 2 when the printing material's display name
        /// contains a specific substring, compared case-insensitively. A null material or an empty
        /// name keeps 1.
        /// </summary>
        public async Task InitializeAsync()
        {
            int defaultArealDistributionMethod = 1;
            var material = PrintStudioCore.Instance.GetPrintingMaterial();
            if (!string.IsNullOrEmpty(material?.DisplayName) && material.DisplayName.Contains("VarseoSmile", StringComparison.OrdinalIgnoreCase))
            {
                defaultArealDistributionMethod = 2;
            }
            await ArealDistributionMethod.SetAsync(defaultArealDistributionMethod);
        }

        /// <summary>
        /// Reverses OnShowingAsync: removes the same two handlers and hides the widget, so
        /// selections made while the expand is hidden are not processed.
        /// </summary>
        public Task OnHidingAsync()
        {
            var core = PrintStudioCore.Instance;
            var app = App.Current.D3DMain;
            app.VertexSelectionDoneAsync.Remove(VertexSelectionDoneAsync);
            app.LassoDrawnAsync.Remove(LassoDrawnAsync);
            core.ControlWidget(false);
            return Task.CompletedTask;
        }

        public Task OnShowingAsync()
        {
            var core = PrintStudioCore.Instance;
            var app = App.Current.D3DMain;
            // The handlers are added on every show, so each show must be matched by OnHidingAsync
            // to avoid registering them twice.
            app.VertexSelectionDoneAsync.Add(VertexSelectionDoneAsync);
            app.LassoDrawnAsync.Add(LassoDrawnAsync);
            // The widget is shown only in rectangular mode; transparency is then re-applied for
            // the current mode and tool.
            core.ControlWidget(core.Rectangular.Value);
            return core.PreviewIsTransparent.SetAsync(VisibilityMode.Value && ModesWithTransparency(Mode.Value, Tool.Value));
        }

        public Task RestoreStateAsync(Messages.RestoreToolStateMessage e) => Task.CompletedTask;
        public void CollectOptionalParameters(Dictionary<string, object> parameters) { }
        public Task<bool> ExecuteAsync() => Task.FromResult(true);
        public Task UndoExecuteAsync() => Task.CompletedTask;
        public void SaveSettings() { }
        public Task OnReactivatingAfterSettingsAsync() => Task.CompletedTask;

        #region Core

        /// <summary>
        /// Member names are joined into undo label resource keys, such as
        /// "PrintStudio_Event_AddSelection", so renaming a member changes the key that is looked
        /// up.
        /// </summary>
        public enum EInteractionMode
        {
            Undefined = -1,
            Edit = 0,
            RemoveSelection = 1,
            AddSelection = 2,
            AssignSelection = 3,
            DrawPoly = 4,
            RemovePoly = 5,
            ModifyPoly = 6
        }
        public enum ESelectionTool
        {
            Undefined = -1,
            Lasso = 0,
            Plane = 1,
            Component = 2,
            Brush = 3
        }

        /// <summary>
        /// Builds the undo label from the change kind's name and records it on the preview. It does
        /// nothing when unfocused or when no preview exists.
        /// </summary>
        private void BeforeSupportsChanged(EditableMeshRenderer.EChange value)
        {
            if (!Focused.Value) return;
            var core = PrintStudioCore.Instance;
            var r = core.Preview;
            if (r == null) return;
            EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_" + value));
        }

        /// <summary>
        /// True for lasso or brush in the three selection modes, and for Edit, ModifyPoly and
        /// RemovePoly in any tool. For example, AddSelection with Plane or DrawPoly with Lasso
        /// gives false.
        /// </summary>
        private static bool ModesWithTransparency(EInteractionMode m, ESelectionTool t)
        {
            return ((m == EInteractionMode.AddSelection || m == EInteractionMode.RemoveSelection || m == EInteractionMode.AssignSelection) && (t == ESelectionTool.Lasso || t == ESelectionTool.Brush)) ||
                   m == EInteractionMode.Edit || m == EInteractionMode.ModifyPoly || m == EInteractionMode.RemovePoly;
        }

        /// <summary>
        /// Handles a finished vertex selection on the preview. It ignores calls when unfocused, in
        /// DrawPoly mode, for another renderer or for an empty selection. It first expands a single
        /// picked vertex into a region for Plane or Component. Lasso, brush and component indices
        /// are mapped through the platform's index map. Existing points inside the region are
        /// removed in Add and Remove and assigned in Assign, and Add then computes new points for
        /// the region.
        /// </summary>
        private async Task VertexSelectionDoneAsync(Tuple<RendererBase, IEnumerable<int>, InteractionSource> e)
        {
            if (!Focused.Value) return;
            var mode = Mode.Value;
            var tool = Tool.Value;
            if (mode == EInteractionMode.DrawPoly) return;
            var core = PrintStudioCore.Instance;
            var r = core.Preview;
            // Compares references, so only selections from the current preview renderer are
            // handled.
            if ((object)r != e.Item1) return;
            var pla = core.Platforms.FirstOrDefault();
            if (pla == null) return;
            var handle = pla.MeshHandle.Value;
            if (handle.IsNull()) return;
            var avoid = core.UseAvoidVertices.Value ? pla.AvoidVerticesEx.Value : null;
            var selection = e.Item2.ToArray();
            if (selection.Length == 0) return;
            var backMap = pla.IndicesMeshMap;
            // One undo entry per selection, recorded before any point changes, labelled with the
            // mode name.
            EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_" + mode));
            // For Plane, the position of the single picked vertex seeds a native region
            // segmentation. A null result becomes an empty array, so the later steps do nothing
            // for that region.
            if (tool == ESelectionTool.Plane && (mode == EInteractionMode.RemoveSelection || mode == EInteractionMode.AddSelection || mode == EInteractionMode.AssignSelection) && selection.Length == 1)
            {
                var pt = r.ExtVertices[selection[0]].Position;
                var task = new DispatchedParallelTaskC<int[]>(t =>
                {
                    if (t.FailTaskIf(Core3D_WinRT.API.segmentMeshRegion((ulong)handle, pt.ToArray(), 5, out var m), "segmentMeshRegion", handle)) return;
                    t.SetTaskResult(m ?? Array.Empty<int>());
                }, [handle]);
                selection = await task.WaitUntilFinishedAndGetResultEx() ?? Array.Empty<int>();
            }
            // For Component, the renderer's attached regions are tried first. Only if these give
            // nothing is the native connected-component segmentation used.
            if (tool == ESelectionTool.Component && (mode == EInteractionMode.RemoveSelection || mode == EInteractionMode.AddSelection || mode == EInteractionMode.AssignSelection) && selection.Length == 1)
            {
                var idx = selection[0];
                selection = [];
                if (r.HasAttachedRegions())
                {
                    selection = r.GetConnectedRegion(idx);
                }
                if (selection.Length == 0)
                {
                    selection = await VisLib.Core.Tools.SegmentMeshComponent(handle, idx).WaitUntilFinishedAndGetResultEx() ?? Array.Empty<int>();
                }
            }
            if ((tool == ESelectionTool.Lasso || tool == ESelectionTool.Brush || tool == ESelectionTool.Component) && (mode == EInteractionMode.RemoveSelection || mode == EInteractionMode.AddSelection || mode == EInteractionMode.AssignSelection))
            {
                // Plane results are not mapped here. Each index is replaced by its entry in the
                // platform's map, so with backMap [7, 3, 9] the selection [0, 2] becomes [7, 9].
                // An empty or null map leaves indices unchanged.
                if (backMap is { Length: > 0 }) selection = new List<int>(selection.Select(i => backMap[i])).ToArray();
            }
            // True for all four selection tools. With Undefined or another tool, no points are
            // removed, assigned or added.
            bool pointsEditing = tool == ESelectionTool.Lasso || tool == ESelectionTool.Brush || tool == ESelectionTool.Plane || tool == ESelectionTool.Component;
            {
                // Matches every current support point against the selected mesh segment. The
                // points are flattened into a float array and the matched ones are returned three
                // floats per point.
                var allPts = core.GetSupportPoints();
                var task = new DispatchedParallelTaskC<Vector3[]>(t =>
                {
                    if (t.FailTaskIf(Core3D_WinRT.API.matchPointsToMeshSegment((ulong)handle, selection, allPts.CombineUniformIntoArray(v => v.ToArray()), out var matched), "matchPointsToMeshSegment", handle)) return;
                    t.SetTaskResult(matched.SplitByIntoArray<float, Vector3>(3, p => p.ToVector3()).ToArray());
                }, [handle]);
                // Add also removes the matched points, so adding to a region replaces its existing
                // points instead of stacking new ones on them.
                if (pointsEditing && (mode == EInteractionMode.AddSelection || mode == EInteractionMode.RemoveSelection))
                {
                    var pts = await task.WaitUntilFinishedAndGetResultEx() ?? Array.Empty<Vector3>();
                    foreach (var pt in pts)
                    {
                        await core.RemoveSupportPointAsync(pt);
                    }
                }
                if (pointsEditing && mode == EInteractionMode.AssignSelection)
                {
                    var pts = await task.WaitUntilFinishedAndGetResultEx() ?? Array.Empty<Vector3>();
                    foreach (var pt in pts)
                    {
                        await core.AssignSupportPointAsync(pt);
                    }
                }
            }
            // Computes new points only inside the selection, with the same method, distance and
            // angle as the bulk add.
            if (pointsEditing && mode == EInteractionMode.AddSelection)
            {
                var task = new DispatchedParallelTaskC<Vector3[]>(t =>
                {
                    if (t.FailTaskIf(Core3D_WinRT.API.computeSupportPoints((ulong)handle, selection, avoid, (uint)ArealDistributionMethod.Value, MinDistance, _maxInclinationAngle.Value, out var pa), "computeSupportPoints", handle)) return;
                    t.SetTaskResult(pa.SplitByIntoArray<float, Vector3>(3, p => p.ToVector3()).ToArray());
                }, [handle]);
                var pts = await task.WaitUntilFinishedAndGetResultEx() ?? Array.Empty<Vector3>();
                foreach (var pt in pts)
                {
                    await core.AddSupportPointAsync(pt);
                }
            }
            await core.SyncLegendAsync();
            // Clears the selection in the main view so that the next selection starts empty.
            App.Current.D3DMain.ResetVertexSelection(null);
        }
        /// <summary>
        /// Turns a lasso stroke drawn in DrawPoly mode into a support curve. The stroke is
        /// projected onto the platform mesh as a polyline and added to the core with the current
        /// closure flag.
        /// </summary>
        private async Task LassoDrawnAsync(Tuple<RendererBase, Matrix4x4, Vector2[]> e)
        {
            var mode = Mode.Value;
            if (mode != EInteractionMode.DrawPoly) return;
            var core = PrintStudioCore.Instance;
            var r = core.Preview;
            if ((object)r != e.Item1) return;
            var pla = core.Platforms.FirstOrDefault();
            if (pla == null) return;
            var handle = pla.MeshHandle.Value;
            if (handle.IsNull()) return;
            var target = r.Target;
            // Maps pixel coordinates to the range -1 to 1 before the view matrix from the event:
            // on an 800 px wide target, x = 400 becomes 0.5, then 1, then 0.
            var m = Matrix4x4.CreateScale(1f / target.Width, 1f / target.Height, 1) * Matrix4x4.CreateScale(2, 2, 1) * Matrix4x4.CreateTranslation(-1, -1, 0) * e.Item2;
            var selection = e.Item3;
            // An empty stroke returns before the selection is reset.
            if (selection.Length == 0) return;
            bool closed = PolylineClosure.Value;
            var task = new DispatchedParallelTaskC<Vector3[]>(t =>
            {
                // Flips the vertical axis: with a height of 600, h is 599, so a pixel at y = 0
                // becomes 599.
                var h = target.Height - 1;
                // Temporary handle that receives the drawn polyline and is released when the task
                // body ends. Its type value gets an extra flag only when the curve is closed.
                using var tmp = new TemporaryDentalHandle(t, (eDentalObject)(0x0200000000000000L | (closed ? 0x0000020000000000L : 0L)));
                // If either native call fails, the task is marked failed and returns with no
                // result, so no curve is added.
                if (t.FailTaskIf(Core3D_WinRT.API.drawPolyline(selection.CombineUniformIntoArray(p => new float[] { p.X, h - p.Y }), m.ToArray(), (ulong)handle, 1.2f, tmp.Cast), "drawPolyline", handle) ||
                    t.FailTaskIf(Core3D_WinRT.API.getPolyline(tmp.Cast, out var points), "getPolyline", tmp.Cast))
                {
                    return;
                }
                t.SetTaskResult(points.SplitByIntoArray<float, Vector3>(3, p => p.ToVector3()).ToArray());
            }, [handle]);
            var pts = await task.WaitUntilFinishedAndGetResultEx();
            // A null or empty point list adds no curve, but the selection is still reset.
            if (pts != null && pts.Length != 0)
            {
                await core.AddSupportCurveAsync(pts, closed);
            }
            App.Current.D3DMain.ResetVertexSelection(null);
        }

        /// <summary>
        /// Records an undo entry before the tick distance changes, then applies the parameter's
        /// current value to the preview. It does nothing without a preview.
        /// </summary>
        private Task SamplingRateAsync(IValueParameter s)
        {
            var core = PrintStudioCore.Instance;
            var r = core.Preview;
            if (r == null) return Task.CompletedTask;
            EditableMeshRendererURP.Instance.AddUndo(r, Resources.GetString("PrintStudio_Event_ModifiedPolyline"));
            return core.PreviewCurveTickDistance.SetAsync(_supportStructureCurveSamplingRate.Value);
        }

        /// <summary>
        /// Called when a curve is selected; copies that curve's tick distance into the
        /// sampling-rate parameter. A null curve changes nothing.
        /// </summary>
        private Task SelectCurveAsync(CurveRenderer r)
        {
            if (r == null) return Task.CompletedTask;
            return _supportStructureCurveSamplingRate.SetValueAsync(r.TickDistance.Value);
        }

        #endregion

        private readonly PropertyTwoWaySetter<bool> _avoidVerticesSetter;
    }
}
