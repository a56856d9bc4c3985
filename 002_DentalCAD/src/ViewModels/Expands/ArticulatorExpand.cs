/*
 * Connects a chosen articulator to the main 3D view and to the jaw collision-removal settings held
 * by BalticCore. Setting SelectedArticulator runs SetArticulatorAsync. That detaches the previous
 * articulator: it clears its objects, unhooks its parameter-change handlers and empties the
 * parameter lists. It then attaches the new one: moving and fixed renderers, a visibility-tab
 * entry, and parameters that filtered, sorted views split by category. The Focused handler drives
 * the scene, the BalticCore cut flags and the license fallback, and history items are recorded
 * only while focused and not restoring. UI choices persist through SaveSettings and
 * LoadSettingsAsync, and the chosen articulator through CollectOptionalParameters and
 * RestoreStateAsync.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Messages;
using Dental.CAD.ViewModels.Baltic;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.DataServices;
using Dental.Utils.License;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Articulator;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DM = Dental.CAD.Manager.DataManager;

namespace Dental.CAD.ViewModels.Expands
{
    public partial class ArticulatorExpand : SizeableVMBase, IExpandVM
    {

        /// <summary>
        /// Key under which the saved articulator string is stored in the optional tool data;
        /// CollectOptionalParameters writes it and RestoreStateAsync reads it.
        /// </summary>
        public const string TagArticulatorData = "articulatordata";
        public virtual string HelpIDOverride => "Step_CollisionRemoval";

        /// <summary>
        /// When true, the Focused handler sets up and resets the scene, and SetArticulatorAsync
        /// skips SetSceneAsync and ResetSceneAsync when switching articulators.
        /// </summary>
        public bool ExternalVisibilityHandling = false;

        /// <summary>
        /// These Ext fields are read when articulators are attached or scanned, so they must be set
        /// before InitializeAsync, OnShowingAsync or a selection change to take effect.
        /// </summary>
        public bool ExtKeepWorld;
        public eDentalObject ExtMovingObject;
        public eDentalObject ExtFixedObject;
        public bool ExtComputeCollisions;
        /// <summary>
        /// Opacity applied by SetSceneAsync, and used by OpacityThreeState when it is indeterminate
        /// (null); OpacityIsThreeState is true only for values strictly between 0 and 1.
        /// </summary>
        public Property<float> DesiredOpacity = new Property<float>();
        /// <summary>
        /// Starts at 0.05 and is passed to the visibility tab when an articulator is attached in
        /// SetArticulatorAsync.
        /// </summary>
        public Property<float> VisibleDesiredOpacity = new Property<float>(new PropertyCA<float>(null, 0.05f));
        public UIPropertyS<bool> OpacityIsThreeState;
        public AsyncUIPropertyN<bool> OpacityThreeState;
        /// <summary>
        /// When false, a parameter named "Opacity" (in any casing) is left out of
        /// AllArticulatorParameters, and so out of every filtered list.
        /// </summary>
        public bool ExtExposeOpacity;
        /// <summary>
        /// Zoom factor saved by the first SetSceneAsync; ResetSceneAsync restores it and sets it
        /// back to null.
        /// </summary>
        private float? _savedZoom;

        /// <summary>
        /// Both renderer properties follow the selected articulator through chains and are null
        /// while no articulator is selected.
        /// </summary>
        public readonly Property<RendererBase> UpperRenderer;
        public readonly Property<RendererBase> LowerRenderer;
        public readonly UIPropertyS<bool> StaticPreviewInDynamic;

        public readonly Property<bool> DynamicInRange;
        public readonly UIPropertyS<bool> ShowDynamicOutOfRangeWarning;
        public readonly UIPropertyS<bool> IsDynamicOcclusionEnabled;
        public readonly UIPropertyS<bool> InPreviewMode;

        public readonly ToolViewModelBase Root;
        /// <summary>
        /// Callbacks awaited by the Focused handler; the constructor replaces a null argument with
        /// a delegate that returns a completed task.
        /// </summary>
        public readonly Func<Task> ResponseAsync;
        public readonly Func<Task> HackAsync;
        /// <summary>
        /// Every filtered list below takes its items from AllArticulatorParameters, so filling or
        /// clearing that one collection updates them all.
        /// </summary>
        public readonly FilteredObservableCollection<IArticulatorValueParameter> MovementParameters;
        public readonly FilteredObservableCollection<IArticulatorValueParameter, ArticulatorSingleMinMaxRangeParameter> ArticulationParameters;
        public readonly CastedObservableCollection<IArticulatorValueParameter, IValueParameter> CastedMovementParameters;
        public readonly CastedObservableCollection<ArticulatorSingleMinMaxRangeParameter, IValueParameter> CastedArticulationParameters;

        // combined bound lists for MovementArticulationParameters
        public readonly FilteredObservableCollection<IArticulatorValueParameter> MovementArticulationParameters;
        public readonly CastedObservableCollection<IArticulatorValueParameter, IValueParameter> CastedMovementArticulationParameters;

        // patient parameters and combined PatientMovementParameters
        public readonly FilteredObservableCollection<IArticulatorValueParameter> PatientParameters;
        public readonly CastedObservableCollection<IArticulatorValueParameter, IValueParameter> CastedPatientParameters;
        public readonly FilteredObservableCollection<IArticulatorValueParameter> PatientMovementParameters;
        public readonly CastedObservableCollection<IArticulatorValueParameter, IValueParameter> CastedPatientMovementParameters;

        /// <summary>
        /// Source list for all parameter views; SetArticulatorAsync clears it for the old
        /// articulator and fills it from the new one.
        /// </summary>
        protected readonly ObservableCollection<IArticulatorValueParameter> AllArticulatorParameters= new();

        /// <summary>
        /// Receives the selected articulator's Blending parameter; callers only ever read its first
        /// item.
        /// </summary>
        public readonly ObservableCollection<SingleRangeParameter> BlendingParameters = new ObservableCollection<SingleRangeParameter>();
        public readonly ObservableCollection<SingleRangeParameter> OpacityParameters1 = new ObservableCollection<SingleRangeParameter>();
        public readonly ObservableCollection<SingleRangeParameter> OpacityParameters2 = new ObservableCollection<SingleRangeParameter>();

        public readonly AsyncUIPropertyC<Articulator> SelectedArticulator;
        /// <summary>
        /// Articulator attached by the last SetArticulatorAsync run; exchanging it atomically lets
        /// a repeated callback with the same value return without work.
        /// </summary>
        private Articulator _previousArticulator;

        public readonly UIPropertyS<bool> NotFocused;

        public readonly AsyncUIPropertyS<bool> IsOcclusionDynamic;
        public readonly UIPropertyS<bool> ShowOnlyRanges;
        public readonly UIPropertyS<bool> ShowRangesAndValues;
        public readonly UIPropertyS<Articulator.ECollisionVisualization> CollisionsVisualization;
        public readonly AsyncUIPropertyS<bool> RemoveOcclusionCollision;
        public readonly UIPropertyS<bool> NoAntagonist;
        public readonly AsyncUIPropertyS<bool> RemoveOcclusionFromLowerOverride;
        public readonly UIPropertyC<string> UpperPremanufacturedKey;
        public readonly UIPropertyC<string> LowerPremanufacturedKey;
        public readonly string ActiveTag;
        public readonly string InactiveTag;
        public readonly Property<bool?> NoCollisions;
        public readonly UIPropertyC<string> TooltipUpperPremanufactured;
        public readonly UIPropertyC<string> TooltipLowerPremanufactured;
        public readonly UIPropertyS<bool> ManuallyRemoveCollisions;
        /// <summary>
        /// While true, AddHistoryAsync records nothing.
        /// </summary>
        private bool _noHistory;
        public readonly UIPropertyS<bool> BadUpperConfiguration;
        public readonly UIPropertyS<bool> BadLowerConfiguration;
        public readonly UIPropertyS<bool> ShowUpperJaw;
        public readonly UIPropertyS<bool> ShowLowerJaw;
        /// <summary>
        /// Watches the current articulator's Opacity and mirrors it into OpacityThreeState;
        /// SetArticulatorAsync switches it between articulators.
        /// </summary>
        private readonly ChangeResponse<float> _opacityResponse;
        public readonly Property<bool> RemoveFromLower;
        /// <summary>
        /// At most one of the two removal flags is true at a time, because one requires
        /// RemoveFromLower and the other its negation.
        /// </summary>
        private readonly Property<bool> _upperRemoval;
        private readonly Property<bool> _lowerRemoval;
        /// <summary>
        /// These one-way setters exist only while Focused is true; the Focused handler disposes
        /// them and recreates them when focus is gained.
        /// </summary>
        private PropertyOneWaySetter<bool, bool?> _upperSetter;
        private PropertyOneWaySetter<bool, bool?> _lowerSetter;
        public readonly UIPropertyC<string> UpperIcon;
        public readonly UIPropertyC<string> LowerIcon;

        /// <summary>
        /// Conditional data flags telling whether the lower or the upper jaw is the antagonist;
        /// NoAntagonist, RemoveFromLower and PreviewOcclusionCollisionRemovalAsync all use them.
        /// </summary>
        private readonly Property<bool> _lowerAntagonist = DM.Instance.GetConditionalProperty("antagonistlowerjaw");
        private readonly Property<bool> _upperAntagonist = DM.Instance.GetConditionalProperty("antagonistupperjaw");

        //###################################################################################################################################
        //ADDITIONAL
        //###################################################################################################################################

        public readonly ObservableCollection<KeyValuePair<int, string>> Articulators = new ObservableCollection<KeyValuePair<int, string>>();

        //###################################################################################################################################
        //FUNCTIONS
        //###################################################################################################################################

        public ArticulatorExpand(ToolViewModelBase root, Func<Task> responseAsync = null, ISyncPropertyByType<bool> active = null, Func<Task> hackAsync = null)
        {
            // Construction order matters: several computed properties read SelectedArticulator,
            // IsOcclusionDynamic and the removal properties, so those are created before the
            // values that depend on them.
            Root = root;
            ResponseAsync = responseAsync ?? (() => Task.CompletedTask);
            HackAsync = hackAsync ?? (() => Task.CompletedTask);
            // Enabled when the DentalCoreProcessor license is not Undefined; when it becomes
            // disabled while dynamic occlusion is on, dynamic occlusion is switched off on a
            // background task.
            IsDynamicOcclusionEnabled = new UIPropertyS<bool>(UID(nameof(IsDynamicOcclusionEnabled)), UIAutoCompute.Get<bool, ELicense>(Dental.Utils.DataServices.LicenseDataService.Instance.GetModuleLicenseMapNoWait(nameof(Dental.Utils.Core.EAppMode.DentalCoreProcessor)).Value.ActualLicense,
               s => s != ELicense.Undefined,
               (enforce, code, self) =>
               {
                   if (!self.Value && IsOcclusionDynamic.Value)
                       Task.Run(() => IsOcclusionDynamic.SetAsync(false));
               }));

            // Every change of the selection runs SetArticulatorAsync, which detaches the old
            // articulator and attaches the new one.
            SelectedArticulator = new AsyncUIPropertyC<Articulator>(UID(nameof(SelectedArticulator)),
               new AsyncUIPropertyCA<Articulator>(
                   (_, _) => SetArticulatorAsync()
               ), false);

            UpperRenderer = new Property<RendererBase>(TwoWayTypeSafeChain.Get<RendererBase>(c => SelectedArticulator.ChainValue(c)?.UpperRenderer.ChainValue(c)));
            LowerRenderer = new Property<RendererBase>(TwoWayTypeSafeChain.Get<RendererBase>(c => SelectedArticulator.ChainValue(c)?.LowerRenderer.ChainValue(c)));
            // Falls back to false when no articulator is selected or it has no value.
            DynamicInRange = new Property<bool>(TwoWayTypeSafeChain.Get<bool>(c => SelectedArticulator.ChainValue(c)?.DynamicInRange.ChainValueOrNull(c) ?? false));
            StaticPreviewInDynamic = new UIPropertyS<bool>(UID(nameof(StaticPreviewInDynamic)), UITwoWayTypeSafeChain.Get<bool>(c => SelectedArticulator.ChainValue(c)?.StaticPreviewInDynamic.ChainValueOrNull(c) ?? false));

            // A new visualization mode recolors the selected articulator's collision map, if one
            // is selected.
            CollisionsVisualization = new UIPropertyS<Articulator.ECollisionVisualization>(UID(nameof(CollisionsVisualization)),
               new UIPropertyCA<Articulator.ECollisionVisualization>((enforce, code, self) => SelectedArticulator.Value?.UpdateColormap(), null, default, null, null));
            // Keeps this property and the shared Articulator.CollisionsVisualization in step in
            // both directions.
            var collisionsVisualizationSetter = new PropertyTwoWaySetter<Articulator.ECollisionVisualization>(Articulator.CollisionsVisualization, CollisionsVisualization);

            // Parameters flagged Patient; every filtered list is kept sorted with Ordering.
            PatientParameters = new FilteredObservableCollection<IArticulatorValueParameter>(
               new FilteredObservableCollection<IArticulatorValueParameter>.CtorArgs(p => p.Category.HasFlag(EArticulatorParameterCategory.Patient), null, null, null, null, Ordering<IArticulatorValueParameter>, null, false),
               this, AllArticulatorParameters, null);
            // Parameters flagged Patient or Movement; a parameter with both flags appears once.
            PatientMovementParameters = new FilteredObservableCollection<IArticulatorValueParameter>(
               new FilteredObservableCollection<IArticulatorValueParameter>.CtorArgs(p => p.Category.HasFlag(EArticulatorParameterCategory.Patient) || p.Category.HasFlag(EArticulatorParameterCategory.Movement), null, null, null, null, Ordering<IArticulatorValueParameter>, null, false),
               this, AllArticulatorParameters, null);
            MovementArticulationParameters = new FilteredObservableCollection<IArticulatorValueParameter>(
               new FilteredObservableCollection<IArticulatorValueParameter>.CtorArgs(p => p.Category.HasFlag(EArticulatorParameterCategory.Movement) || p.Category.HasFlag(EArticulatorParameterCategory.Articulation), null, null, null, null, Ordering<IArticulatorValueParameter>, null, false),
               this, AllArticulatorParameters, null);           // combine the bound lists for MovementArticulationParameters
            // Keeps only min/max range parameters flagged Articulation and exposes them typed as
            // ArticulatorSingleMinMaxRangeParameter.
            ArticulationParameters = new FilteredObservableCollection<IArticulatorValueParameter, ArticulatorSingleMinMaxRangeParameter>(
               new FilteredObservableCollection<IArticulatorValueParameter, ArticulatorSingleMinMaxRangeParameter>.CtorArgs(p => new Tuple<bool, ArticulatorSingleMinMaxRangeParameter>(p is ArticulatorSingleMinMaxRangeParameter a && a.Category.HasFlag(EArticulatorParameterCategory.Articulation), p as ArticulatorSingleMinMaxRangeParameter), null, null, null, null, Ordering<ArticulatorSingleMinMaxRangeParameter>, null, false),
               this, AllArticulatorParameters, null);
            // Parameters flagged Movement only; the casted lists below expose each filtered list
            // as IValueParameter for generic bindings.
            MovementParameters = new FilteredObservableCollection<IArticulatorValueParameter>(
               new FilteredObservableCollection<IArticulatorValueParameter>.CtorArgs(p => p.Category.HasFlag(EArticulatorParameterCategory.Movement), null, null, null, null, Ordering<IArticulatorValueParameter>, null, false),
               this, AllArticulatorParameters, null);

            // make three casted parameter bound lists
            CastedPatientParameters = new CastedObservableCollection<IArticulatorValueParameter, IValueParameter>(PatientParameters, this);                   // patient
            CastedPatientMovementParameters = new CastedObservableCollection<IArticulatorValueParameter, IValueParameter>(PatientMovementParameters, this);   // patient|movement
            CastedMovementArticulationParameters = new CastedObservableCollection<IArticulatorValueParameter, IValueParameter>(MovementArticulationParameters, this);     // movement|attack
            // and two more from the other collections
            CastedMovementParameters = new CastedObservableCollection<IArticulatorValueParameter, IValueParameter>(MovementParameters, this);                 // movement
            CastedArticulationParameters = new CastedObservableCollection<ArticulatorSingleMinMaxRangeParameter, IValueParameter>(ArticulationParameters, this); // attack

            // Runs on every focus change in a fixed order: help ID, selection clear, preview flag,
            // scene setup, license fallback, ResponseAsync, scene reset, then the swap of the
            // BalticCore setters.
            Focused = new AsyncUIPropertyS<bool>(UID(nameof(Focused)), new AsyncUIPropertyCA<bool>(
                async (enforce, self) => {
                    // The help ID is cleared when focus is lost and set from HelpIDOverride when
                    // gained.
                    Root.HelpID = self.Value ? HelpIDOverride : string.Empty;
                    await App.Current.D3DMain.ClearSelectionAsync();
                    if (self.Value)
                    {
                        // Copies this screen's PreviewCollisionRemoval value into the shared
                        // articulator setting each time focus is gained.
                        Articulator.PreviewCollisionRemoval.Set(PreviewCollisionRemoval);
                    }

                    if(ExternalVisibilityHandling && self.Value)
                    {
                        await SetSceneAsync();
                    }

                    // The license is checked again on each focus change rather than read from
                    // IsDynamicOcclusionEnabled.
                    var lr = await LicenseDataService.Instance.CheckLicenseAsync(nameof(EAppMode.DentalCoreProcessor));

                    if (self.Value && lr.ActualLicense.Value == ELicense.Undefined && SelectedArticulator.Value is not null)
                    {
                        var a = SelectedArticulator.Value;
                        //when no valid license is present always use the standard articulator configuration
                        await a.ResetToDefaultAsync();
                    }

                    await ResponseAsync();

                    // The scene is reset only after ResponseAsync has run, and HackAsync runs
                    // after the reset.
                    if (ExternalVisibilityHandling && !self.Value)
                    {
                        await ResetSceneAsync();
                        await HackAsync();
                    }

                    // Exchange takes each setter and leaves null, so each one is disposed once;
                    // clearing on both focus gain and loss prevents two setters writing to the
                    // same BalticCore flag.
                    Interlocked.Exchange(ref _upperSetter, null)?.Dispose();
                    Interlocked.Exchange(ref _lowerSetter, null)?.Dispose();

                    // Teeth configuration constraints are enforced only when focus is lost.
                    if (!self.Value)
                        BalticCore.Instance.EnsureTeethConfigConstraints(this);

                    // While focused, _upperRemoval and _lowerRemoval are pushed one way into
                    // BalticCore's CutCollisionsFromUpper and CutCollisionsFromLower.
                    if (self.Value)
                    {
                        _upperSetter = new PropertyOneWaySetter<bool, bool?>(_upperRemoval, BalticCore.Instance.CutCollisionsFromUpper, b => b);
                        _lowerSetter = new PropertyOneWaySetter<bool, bool?>(_lowerRemoval, BalticCore.Instance.CutCollisionsFromLower, b => b);
                    }
                }
            ));
            NotFocused = new UIPropertyS<bool>(UID(nameof(NotFocused)), UIAutoCompute.Get(Focused, a => !a));

            // Toggling dynamic occlusion recomputes occlusion through ComputeOcclusionAsync.
            IsOcclusionDynamic = new AsyncUIPropertyS<bool>(UID(nameof(IsOcclusionDynamic)), new AsyncUIPropertyCA<bool>(
                (enforce, code, self) => ComputeOcclusionAsync()
            ));

            //###################################################################################################################################
            // transparency
            //###################################################################################################################################
            OpacityIsThreeState = new UIPropertyS<bool>(UID(nameof(OpacityIsThreeState)), UIAutoCompute.Get(DesiredOpacity, f => f > 0f && f < 1f));
            // Maps the three-state toggle to an opacity: true gives 1, false gives 0, and null
            // gives DesiredOpacity, e.g. 0.4 when DesiredOpacity is 0.4.
            OpacityThreeState = new AsyncUIPropertyN<bool>(UID(nameof(OpacityThreeState)), new AsyncUIPropertyCA<bool?>(
                (enforce, code, self) => SetOpacityAsync(self.Value.HasValue ? (self.Value.Value ? 1f : 0f) : DesiredOpacity.Value)
            ));
            // Maps an opacity back to the toggle: 0.3 gives null, 1 gives true and 0 gives false;
            // the 0.5 test only decides values outside the open range (0, 1).
            _opacityResponse = new ChangeResponse<float>(e =>
            {
                float opacity = e.ReadonlyValue; // fire and forget

                System.Threading.Tasks.Task.Run(() =>
                    OpacityThreeState.SetAsync((opacity > 0f && opacity < 1f) ? null : (opacity > 0.5f), false, false));
            }, false);

            //###################################################################################################################################
            // remove collision from the jaws
            //###################################################################################################################################
            RemoveOcclusionCollision = new AsyncUIPropertyS<bool>(UID(nameof(RemoveOcclusionCollision)), new AsyncUIPropertyCA<bool>(async (enforce, code, self) =>
            {
                // Does nothing when no blending parameter exists, i.e. no articulator has been
                // attached, so the preview is then not updated either.
                var p = BlendingParameters.FirstOrDefault();
                if (p is null)
                    return;
                // The on/off choice is turned into a blending value by TranslateOperation2Opacity
                // and written to the blending parameter.
                await p.SetValueAsync(Articulator.TranslateOperation2Opacity(self.Value), true);
                var a = SelectedArticulator.Value;
                if (a is null)
                    return;
                await a.UpdatePreviewStateAsync();
            } ));
            // True in dynamic mode without static preview; the non-short-circuit & gives the same
            // result as && for bool.
            ShowOnlyRanges = new UIPropertyS<bool>(UID(nameof(ShowOnlyRanges)),
                UIAutoCompute.Get(IsOcclusionDynamic, StaticPreviewInDynamic,
                    (a, b) => a & !b));
            ShowRangesAndValues = new UIPropertyS<bool>(UID(nameof(ShowRangesAndValues)),
                UIAutoCompute.Get(IsOcclusionDynamic, StaticPreviewInDynamic,
                    (a, b) => a && b));
            // True only when neither jaw is flagged as antagonist.
            NoAntagonist = new UIPropertyS<bool>(UID(nameof(NoAntagonist)),
                UIAutoCompute.Get(_lowerAntagonist, _upperAntagonist,
                    (a,b) => !a & !b));
            // A change of the override previews the collision removal again.
            RemoveOcclusionFromLowerOverride = new AsyncUIPropertyS<bool>(UID(nameof(RemoveOcclusionFromLowerOverride)),
                new AsyncUIPropertyCA<bool>(async (enforce, code, self) => await PreviewOcclusionCollisionRemovalAsync(), null, true ));
            // Warns only when dynamic mode with static preview is on and the articulator reports
            // it is out of range.
            ShowDynamicOutOfRangeWarning = new UIPropertyS<bool>(UID(nameof(ShowDynamicOutOfRangeWarning)),
                UIAutoCompute.Get(DynamicInRange, IsOcclusionDynamic, StaticPreviewInDynamic,
                    (a, b, c) => !a && b && c));
            // With no antagonist the override decides; otherwise removal is from the lower jaw
            // unless the lower jaw is the antagonist, e.g. lower antagonist true gives false, so
            // the upper jaw is cut.
            RemoveFromLower = new Property<bool>(AutoCompute.Get<bool, bool, bool, bool>(NoAntagonist, RemoveOcclusionFromLowerOverride, _lowerAntagonist, (a, o, l) => (a ? o : !l)));
            // With no articulator selected the chain falls back to this property's own current
            // value, so the last known state is kept.
            NoCollisions = new Property<bool?>(TypeSafeChain.Get<bool?>(c => SelectedArticulator.ChainValue(c)?.NoCollisions.ChainValue(c) ?? NoCollisions?.Value));
            // Brush resource keys that UpperPremanufacturedKey and LowerPremanufacturedKey choose
            // between.
            ActiveTag = "SystemControlForegroundBaseHighBrush";
            InactiveTag = "SystemControlBackgroundBaseLowBrush";
            // Cutting from the upper jaw needs removal on and not from the lower jaw; a null
            // NoCollisions counts as collisions present, so only a true value blocks it.
            _upperRemoval = new Property<bool>(AutoCompute.Get<bool, bool, bool, bool?>(RemoveOcclusionCollision, RemoveFromLower, NoCollisions, (r, l, n) => r && !l && !(n ?? false)));
            _lowerRemoval = new Property<bool>(AutoCompute.Get<bool, bool, bool, bool?>(RemoveOcclusionCollision, RemoveFromLower, NoCollisions, (r, l, n) => r && l && !(n ?? false)));
            var baltic = BalticCore.Instance;
            // A jaw counts as blocked when removal targets it and its base configuration is
            // neither milled variant.
            var upperPremanufactured = new Property<bool>(AutoCompute.Get<bool, bool, EBaseConfiguration>(_upperRemoval, baltic.UpperBaseConfiguration,
                (r, cfg) => r && cfg != EBaseConfiguration.MilledLoad && cfg != EBaseConfiguration.MilledConfigurableLoad));
            var lowerPremanufactured = new Property<bool>(AutoCompute.Get<bool, bool, EBaseConfiguration>(_lowerRemoval, baltic.LowerBaseConfiguration,
                (r, cfg) => r && cfg != EBaseConfiguration.MilledLoad && cfg != EBaseConfiguration.MilledConfigurableLoad));
            // Blocked jaws get the inactive brush and a tooltip; unblocked ones get the active
            // brush and no tooltip.
            UpperPremanufacturedKey = new UIPropertyC<string>(UID(nameof(UpperPremanufacturedKey)), UIAutoCompute.Get<string, bool>(upperPremanufactured, a => a ? InactiveTag : ActiveTag));
            LowerPremanufacturedKey = new UIPropertyC<string>(UID(nameof(LowerPremanufacturedKey)), UIAutoCompute.Get<string, bool>(lowerPremanufactured, a => a ? InactiveTag : ActiveTag));
            TooltipUpperPremanufactured = new UIPropertyC<string>(UID(nameof(TooltipUpperPremanufactured)), UIAutoCompute.Get<string, bool>(upperPremanufactured, a => a ? Resources.GetString("Blocked_TeethConfiguration_Premanufactured") : null));
            TooltipLowerPremanufactured = new UIPropertyC<string>(UID(nameof(TooltipLowerPremanufactured)), UIAutoCompute.Get<string, bool>(lowerPremanufactured, a => a ? Resources.GetString("Blocked_TeethConfiguration_Premanufactured") : null));
            // Offered when automatic removal is off and collisions are not known to be absent
            // (null counts as present).
            ManuallyRemoveCollisions = new UIPropertyS<bool>(UID(nameof(ManuallyRemoveCollisions)), UIAutoCompute.Get(RemoveOcclusionCollision, NoCollisions, (a, b) => !a && !(b ?? false)));
            // Default false; the TransformTeethViewModel constructor replaces both with values
            // mirrored from its settings expand.
            BadUpperConfiguration = new UIPropertyS<bool>(UID(nameof(BadUpperConfiguration)), false);
            BadLowerConfiguration = new UIPropertyS<bool>(UID(nameof(BadLowerConfiguration)), false);
            AttachProperties(NoCollisions);
            // A jaw is shown only when it is not flagged as antagonist.
            ShowUpperJaw = new UIPropertyS<bool>(UID(nameof(ShowUpperJaw)), UIAutoCompute.Get(DM.Instance.GetConditionalProperty("antagonistupperjaw"), a => !a));
            ShowLowerJaw = new UIPropertyS<bool>(UID(nameof(ShowLowerJaw)), UIAutoCompute.Get(DM.Instance.GetConditionalProperty("antagonistlowerjaw"), a => !a));
            InPreviewMode = new UIPropertyS<bool>(UID(nameof(InPreviewMode)));

            // Teethmaster roots use their own icon resources.
            UpperIcon = new UIPropertyC<string>(UID(nameof(UpperIcon)), root is TeethmasterViewModel ? ":CutUpperJaw_Visualitation" : ":CutUpperJaw");
            LowerIcon = new UIPropertyC<string>(UID(nameof(LowerIcon)), root is TeethmasterViewModel ? ":CutLowerJaw_Visualitation" : ":CutLowerJaw");
        }

        /// <summary>
        /// Runs the base constructor first, then replaces the constant BadUpper and BadLower
        /// configuration properties with ones computed from the root's SolbenorSettingsExpand.
        /// </summary>
        public ArticulatorExpand(TransformTeethViewModel root, Func<Task> responseAsync = null, ISyncPropertyByType<bool> active = null, Func<Task> hackAsync = null)
            : this((ToolViewModelBase)root, responseAsync, active, hackAsync)
        {
            BadUpperConfiguration = new UIPropertyS<bool>(UID(nameof(BadUpperConfiguration)), UIAutoCompute.Get(root.SolbenorSettingsExpand.BadUpperConfiguration));
            BadLowerConfiguration = new UIPropertyS<bool>(UID(nameof(BadLowerConfiguration)), UIAutoCompute.Get(root.SolbenorSettingsExpand.BadLowerConfiguration));
        }

        public ISyncPropertyByType<bool> Active => null;

        public virtual EAppMode? License => null;

        /// <summary>
        /// Sorts by Order through the shared comparer and breaks ties by Name ignoring case, e.g.
        /// (1,"z"), (2,"b"), (1,"A") become (1,"A"), (1,"z"), (2,"b").
        /// </summary>
        private void Ordering<T>(List<T> list) where T : IArticulatorValueParameter => list.Sort((a, b) => Dental.Utils.Extensions.Comparer<T, int>(p => p.Order)(a, b) is var c && c != 0 ? c : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

        public async Task InitializeAsync()
        {
            // Points every scanned articulator at the main view, applies ExtKeepWorld and hides it
            // with opacity 0; OnReactivatingAfterSettingsAsync repeats the same scan.
            await Articulator.Articulators.ScanData(async a =>
            {
                a.Target = App.Current.D3DMain;
                a.KeepWorld.Set(ExtKeepWorld);
                await a.Opacity.SetAsync(0f);
            });
        }

        public async Task OnHidingAsync()
        {
            // Clearing the selection makes SetArticulatorAsync detach the current articulator.
            await SelectedArticulator.SetAsync(null);
        }

        public async Task OnShowingAsync()
        {
            // The removal toggle starts from BalticCore's stored flag, or false when BalticCore is
            // not available.
            await RemoveOcclusionCollision.SetAsync(BalticCore.Instance?.OcclusionCollisionRemove.Value ?? false);

            var target = App.Current.D3DMain;
            // Resets both jaw mesh renderers; a missing renderer gives null, which WhenAllNonNull
            // skips.
            await new[] { target.GetRenderer<DentalMeshRenderer>(eDentalObject.Upper_Jaw_UMesh)?.ResetAllStatesAsync(true),
                        target.GetRenderer<DentalMeshRenderer>(eDentalObject.Lower_Jaw_UMesh)?.ResetAllStatesAsync(true)}.WhenAllNonNull();
            target.ColorLegendTextureID = 0;

            var all = Articulator.Articulators.GetAllArticulators();                                        // Update global articulator data
            await Articulators.UIClearAsync();
            await Articulators.UIAddRangeAsync(all.Select(p => new KeyValuePair<int, string>(p.Key, p.Value)));// UI: Update Presets
            var art = await Articulator.Articulators.GetSelectedAsync(a =>                                  // async&UI: Update selected articulator
            {
                a.Target = App.Current.D3DMain;
                a.KeepWorld.Set(ExtKeepWorld);
            });
            // Falls back to the default data source when no articulator is currently selected.
            await SetArticulatorFromSrcAsync(art?.DataSource ?? Articulator.Articulators.DefaultDataSource);// UI: Update selected articulator
        }

        //################################################################################################################################
        //COMMON FUNCTIONS FOR ALL ARTICULATORS SCREENS
        //################################################################################################################################

        public async Task RestoreStateAsync(RestoreToolStateMessage e)
        {
            // The stored text is split into parameters whose first element is the data source; the
            // full array goes to RestoreAsync only when it holds more than one element.
            var restoredArticulator = e?.OptionalData?.GetSafelyC(TagArticulatorData)?.SplitIntoParameterArray();
            var a = SelectedArticulator.Value;

            if (restoredArticulator is null || restoredArticulator.Length == 0)
                await a.RestoreAsync(null);
            else
            {
                var art = await SetArticulatorFromSrcAsync(restoredArticulator[0]);
                a = art;
                await a.RestoreAsync(restoredArticulator.Length > 1 ? restoredArticulator : null);
            }

            RaisePropertyChanged(nameof(a));
            RaisePropertyChanged("Parameters");
            // After restoring, collision computation follows ExtComputeCollisions and the UI
            // settings are reloaded from BalticCore.
            await a.SetComputeCollisionsAsync(ExtComputeCollisions);

            await LoadSettingsAsync();
        }

        private async Task<Articulator> SetArticulatorFromSrcAsync(string src)               // UI
        {
            // Setting SelectedArticulator runs SetArticulatorAsync before the index change is
            // announced.
            var a = Articulator.Articulators.SetSelected(src);
            await SelectedArticulator.SetAsync(a);
            RaisePropertyChanged(nameof(SelectedArticulatorIndex));
            return a;
        }

        public void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            // Stores an empty string when no articulator is selected; an existing key in any
            // casing is replaced.
            parameters.AddOrReplaceNoCase(TagArticulatorData, SelectedArticulator.Value?.Save() ?? string.Empty);
        }

        public async Task<bool> ExecuteAsync()
        {
            // Commits the removal choice to BalticCore and clears the cut flag before unfocusing,
            // since losing focus runs the Focused handler's reset and constraint steps.
            BalticCore.Instance?.OcclusionCollisionRemove.Set(RemoveOcclusionCollision.Value);
            BalticCore.Instance?.OcclusionCollisionCut.Set(false);
            await Focused.SetAsync(false);
            return true;
        }
        public Task UndoExecuteAsync() => Task.CompletedTask;

        public virtual string ExpandType => "Expand_ArticulatorExpand";
        public virtual string ExpandIcon => Root is TeethmasterViewModel ? "Expand_ArticulatorExpand2" : "Expand_ArticulatorExpand";

        public void SaveSettings()
        {
            var bc = BalticCore.Instance;
            // Stores 50 as the blending value when no blending parameter exists; ResetSceneAsync
            // calls this method on every reset.
            bc.UI_OcclusionCollision_Blending.Set(BlendingParameters.FirstOrDefault()?.Value??50);
            bc.UI_OcclusionCollision_IsDynamic.Set(IsOcclusionDynamic.Value);
            bc.UI_OcclusionCollision_RemoveCollisions.Set(RemoveOcclusionCollision.Value);
            bc.UI_OcclusionCollision_ShowArticulator.Set(OpacityThreeState.Value);
            bc.UI_OcclusionCollision_VisualizationType.Set(CollisionsVisualization.Value.ToString());
            bc.UI_OcclusionCollision_RemoveOcclusionFromLowerOverride.Set(RemoveOcclusionFromLowerOverride.Value);
        }

        public async Task OnReactivatingAfterSettingsAsync()
        {
            await Articulator.Articulators.ScanData(async a =>
            {
                a.Target = App.Current.D3DMain;
                a.KeepWorld.Set(ExtKeepWorld);
                await a.Opacity.SetAsync(0f);
            });
        }

        private async Task LoadSettingsAsync()
        {
            var bc = BalticCore.Instance;
            // The blending value is applied only when a blending parameter exists.
            if (BlendingParameters.FirstOrDefault() is var v && v is not null)
                await v.SetValueAsync(bc.UI_OcclusionCollision_Blending.Value, true);
            await IsOcclusionDynamic.SetAsync(bc.UI_OcclusionCollision_IsDynamic.Value);
            await RemoveOcclusionCollision.SetAsync(bc.UI_OcclusionCollision_RemoveCollisions.Value, true);
            await OpacityThreeState.SetAsync(bc.UI_OcclusionCollision_ShowArticulator.Value);
            // A stored name that does not parse as a visualization mode falls back to RIGHT.
            CollisionsVisualization.Set(bc.UI_OcclusionCollision_VisualizationType.Value.AsEnum<Articulator.ECollisionVisualization>() ?? Articulator.ECollisionVisualization.RIGHT);
            await RemoveOcclusionFromLowerOverride.SetAsync(bc.UI_OcclusionCollision_RemoveOcclusionFromLowerOverride.Value);
        }

        public AsyncUIPropertyS<bool> Focused { get; }

        public async Task SetCollidingObjectsAsync(RendererBase[] movingOs = null, RendererBase[] fixedOs = null)
        {
            // Does nothing without a selected articulator; fixed objects are set before moving
            // ones, and collision computation is then set again.
            Articulator a = SelectedArticulator.Value;
            if (a is null)
                return;

            await a.FixedObjects.SetAsync(fixedOs);
            await a.MovingObjects.SetAsync(movingOs);
            await a.SetComputeCollisionsAsync(ExtComputeCollisions);
        }

        public Task SetExtraMovingObjectsAsync(RendererBase[] extraOs = null)
        {
            Articulator a = SelectedArticulator.Value;
            // Returns a completed task when no articulator is selected.
            return a?.MovingExtras.SetAsync(extraOs) ?? Task.CompletedTask;
        }

        public Task SetOpacityAsync(float o) => SelectedArticulator.Value?.Opacity.SetAsync(o) ?? Task.CompletedTask;

        //#############################################################################################################
        //ADDITIONAL
        //#############################################################################################################
        public int SelectedArticulatorIndex
        {
            // The getter reads the shared selection index; the setter runs the update on the
            // thread pool, so the change and its notification arrive later.
            get => Articulator.Articulators.SelectedIndex;
            set => AsyncTasks.FireAndForget(Task.Run(() => SetSelectedArticulatorIndexAsync(value)));
        }
        private async Task SetSelectedArticulatorIndexAsync(int value)
        {
            // Continues only when Set reports that the locally copied index changed; -1 clears the
            // selection, any other index loads the articulator at that index.
            int oldValue = Articulator.Articulators.SelectedIndex;
            if (Set(ref oldValue, value))
            {
                Articulator.Articulators.SelectedIndex = value;
                if (-1 == value)
                    await SelectedArticulator.SetAsync(null);
                else
                {
                    var art = await Articulator.Articulators.GetSelectedAsync();
                    await SelectedArticulator.SetAsync(art);
                }
                RaisePropertyChanged(nameof(SelectedArticulatorIndex));
            }
        }

        //#############################################################################################################
        //FUNCTIONS
        //#############################################################################################################
        private async Task SetArticulatorAsync()
        {
            var target = App.Current.D3DMain;
            Articulator newArticulator = SelectedArticulator.Value;
            // The exchange records the new articulator before any await, so a second run for the
            // same value returns at once; switching from null to null also returns here.
            Articulator oldArticulator = Interlocked.Exchange(ref _previousArticulator, newArticulator);
            if (oldArticulator == newArticulator)
                return;

            //# remove #####################################################################################################
            if (oldArticulator != null)
            {
                //Unlink OpacityParameter
                _opacityResponse.Switch(null, true);
                // Unlinking before the old articulator's opacity is reset to 0 keeps that change
                // from turning OpacityThreeState false; its visibility-tab entry is removed as
                // well.
                App.Current.MainViewModel.VisibilityTab.RemoveCustomVI(oldArticulator.Opacity);

                //Clear articulator
                await oldArticulator.FixedObjects.SetAsync(null);
                // Fixed, moving and extra objects are cleared and collision computation stopped,
                // so the old articulator no longer works on the jaw renderers.
                await oldArticulator.MovingObjects.SetAsync(null);
                await oldArticulator.MovingExtras.SetAsync(null);
                await oldArticulator.SetComputeCollisionsAsync(false);
                if (!ExternalVisibilityHandling)
                {
                    // With internal visibility handling the old scene is reset here, restoring
                    // hidden objects and zoom and saving settings.
                    await ResetSceneAsync(oldArticulator);
                }

                // Removing the handlers stops edits to the old articulator from producing history
                // items.
                oldArticulator.ParameterValueChangedAsync.Remove(ArticulatorParameterValueChangedAsync);
                oldArticulator.ParameterRangeMinChangedAsync.Remove(ArticulatorParameterRangeMinChangedAsync);
                oldArticulator.ParameterRangeMaxChangedAsync.Remove(ArticulatorParameterRangeMaxChangedAsync);

                // Clearing the source list empties every filtered and casted parameter view with
                // it.
                await AllArticulatorParameters.UIClearAsync();
                await BlendingParameters.UIClearAsync();
                await OpacityParameters1.UIClearAsync();
                await OpacityParameters2.UIClearAsync();
            }

            //# Add ########################################################################################################
            if (newArticulator != null)
            {
                if (!ExternalVisibilityHandling)
                {
                    // The scene is prepared before collisions are enabled and objects assigned.
                    await SetSceneAsync(newArticulator);
                }

                await newArticulator.SetComputeCollisionsAsync(ExtComputeCollisions);
                // Each side gets a one-element array holding the renderer for ExtMovingObject or
                // ExtFixedObject.
                await newArticulator.MovingObjects.SetAsync(new[] { target.GetRenderer<RendererBase>(ExtMovingObject) });
                await newArticulator.FixedObjects.SetAsync(new[] { target.GetRenderer<RendererBase>(ExtFixedObject) });
                // The visibility-tab entry is labelled with the articulator's display information
                // and controls its Opacity, starting from VisibleDesiredOpacity.
                App.Current.MainViewModel.VisibilityTab.AddCustomVI(Resources.GetString("Articulator_Object", newArticulator.DisplayInformation), newArticulator.Opacity, VisibleDesiredOpacity.Value);

                await BlendingParameters.UIAddAsync(newArticulator.Blending);
                await OpacityParameters1.UIAddAsync(newArticulator.PartsOpacity1);
                await OpacityParameters2.UIAddAsync(newArticulator.PartsOpacity2);

                if (ExtExposeOpacity)
                {
                    await AllArticulatorParameters.UIAddRangeAsync(newArticulator.Parameters);
                }
                else
                {
                    await AllArticulatorParameters.UIAddRangeAsync(newArticulator.Parameters.Where(p => !string.Equals(p.Name, "Opacity", StringComparison.OrdinalIgnoreCase)));
                }

                //Link OpacityParameter
                _opacityResponse.Switch(newArticulator.Opacity, true);
                // Linking the opacity response before recording history; the history item is only
                // added while focused and not restoring.
                await AddHistoryOnArticulatorChangeAsync();
            }

            // The null-conditional calls make this safe when the selection was cleared; handlers
            // go onto the articulator that is now current.
            newArticulator?.ParameterValueChangedAsync.Add(ArticulatorParameterValueChangedAsync);
            newArticulator?.ParameterRangeMinChangedAsync.Add(ArticulatorParameterRangeMinChangedAsync);
            newArticulator?.ParameterRangeMaxChangedAsync.Add(ArticulatorParameterRangeMaxChangedAsync);
        }

        /// <summary>
        /// Shows the articulator in the main view: the current zoom is saved for ResetSceneAsync,
        /// the view is zoomed to the articulator on every resize, and its opacity and visibility
        /// are applied.
        /// </summary>
        private async Task SetSceneAsync(Articulator a = null)
        {
            var target = App.Current.D3DMain;

            a ??= SelectedArticulator.Value;
            if (a != null)
            {
                // The ??= keeps the earliest saved zoom, so repeated setups without a reset do not
                // overwrite it.
                _savedZoom ??= target.GetZoomFactor();
                // The same method group is removed in ResetSceneAsync; delegates for the same
                // method and target compare equal, so removal matches.
                target.AddSizeChanged(a.SetZoom); //add zoom event
                a.SetZoom();
                await a.Opacity.SetAsync(DesiredOpacity.Value);
                await RefreshVisibilityAsync(a);
            }
        }

        /// <summary>
        /// Zoom restore, clearing UpdateOcclusionCollisionInfo and SaveSettings run even when no
        /// articulator is available.
        /// </summary>
        private async Task ResetSceneAsync(Articulator a = null)
        {
            var target = App.Current.D3DMain;

            a ??= SelectedArticulator.Value;
            if (a != null)
            {
                target.RemoveSizeChanged(a.SetZoom); //remove zoom event
                // Hidden dental and tool objects are restored before the articulator is made
                // invisible and its own scene is reset.
                await a.SetHiddenDentalObjectsAsync();      // restore all hidden dental objects
                await a.SetHiddenToolObjectsAsync();
                await a.Opacity.SetAsync(0f);
                await a.ResetSceneAsync();
            }

            if (_savedZoom.HasValue)
            {
                target.SetZoomFactor(_savedZoom.Value);
                _savedZoom = null;
            }

            D3DApp.UpdateOcclusionCollisionInfo = null;

            SaveSettings();
        }

        /// <summary>
        /// Opacity changes never become history items; other parameter changes are recorded against
        /// the selected articulator.
        /// </summary>
        private Task ArticulatorParameterValueChangedAsync(IValueParameter e) => string.Equals(e?.Name, "Opacity", StringComparison.OrdinalIgnoreCase) ? Task.CompletedTask : AddHistoryOnParameterValueChangeAsync(SelectedArticulator.Value, e);
        private Task ArticulatorParameterRangeMinChangedAsync(IMinMaxRangeParameter e) => AddHistoryOnParameterRangeMinChangeAsync(SelectedArticulator.Value, e);
        private Task ArticulatorParameterRangeMaxChangedAsync(IMinMaxRangeParameter e) => AddHistoryOnParameterRangeMaxChangeAsync(SelectedArticulator.Value, e);

        private async Task AddHistoryOnArticulatorChangeAsync()
        {
            // Records an articulator switch only while focused, with an articulator selected and
            // no history restore running.
            if (!Focused.Value)
                return;

            var articulator = SelectedArticulator.Value;
            if (articulator is null)
                return;

            if (HistoryManager.Instance.IsRestoring)
                return;

            var m = Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_ArticulatorChanged", null, new[] { articulator.DisplayInformation });
            await HistoryManager.AddHistoryItemAsync(Root, m);
        }

        /// <summary>
        /// History messages carry the parameter's display name and its new value, minimum or
        /// maximum as text.
        /// </summary>
        private Task AddHistoryOnParameterValueChangeAsync(Articulator articulator, IValueParameter param) => AddHistoryAsync(articulator, Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_ArticulatorParameterChanged", null, new[] { param.DisplayName, param.StringValue }));
        private Task AddHistoryOnParameterRangeMinChangeAsync(Articulator articulator, IMinMaxRangeParameter param) => AddHistoryAsync(articulator, Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_ArticulatorParameterMinChanged", null, new[] { param.DisplayName, param.StringRangeMin }));
        private Task AddHistoryOnParameterRangeMaxChangeAsync(Articulator articulator, IMinMaxRangeParameter param) => AddHistoryAsync(articulator, Dental.Utils.Extensions.FormatResourceStringWithValues("HistoryItem_ArticulatorParameterMaxChanged", null, new[] { param.DisplayName, param.StringRangeMax }));

        private Task AddHistoryAsync(Articulator articulator, string m)
        {
            // Shared guard for parameter history: skipped when not focused, suppressed, without an
            // articulator, or during a history restore.
            if (!Focused.Value || _noHistory)
                return Task.CompletedTask;

            // No articulator
            if (articulator is null)
                return Task.CompletedTask;

            if (HistoryManager.Instance.IsRestoring)
                return Task.CompletedTask;

            return HistoryManager.AddHistoryItemAsync(Root, m);
        }

        private async Task ComputeOcclusionAsync()
        {
            Articulator a = SelectedArticulator.Value;
            if (a is null)
                return;

            // The articulator's dynamic flag is updated even when unfocused, and is true only when
            // both the toggle and DynamicOcclusionAllowed permit it.
            a.IsOcclusionDynamic.Set(IsOcclusionDynamic.Value && DynamicOcclusionAllowed);

            // Occlusion is computed and visibility refreshed only while focused.
            if (!Focused.Value)
                return;

            await a.ComputeAndDisplayOcclusionAsync();
            await RefreshVisibilityAsync(a);
        }

        public async Task PreviewOcclusionCollisionRemovalAsync()
        {
            Articulator a = SelectedArticulator.Value;
            if (a is null || !Focused.Value)
                return;

            // Chooses the jaw with the same rule as RemoveFromLower, then removes the opposite
            // state attribute and adds the chosen one, so this method leaves only one of the pair
            // set.
            bool lower = NoAntagonist.Value ? RemoveOcclusionFromLowerOverride.Value : !_lowerAntagonist.Value;
            StateMachine.Instance.RemoveAttribute(lower ? StateMachineAttributes.RemoveOcclusionUpper : StateMachineAttributes.RemoveOcclusionLower);
            StateMachine.Instance.AddAttribute(lower ? StateMachineAttributes.RemoveOcclusionLower : StateMachineAttributes.RemoveOcclusionUpper);

            // The choice is passed to the articulator before occlusion is recomputed with it.
            a.RemoveOcclusionFromLower.Set(lower);

            await ComputeOcclusionAsync();
        }

        /// <summary>
        /// Derived screens can change the visibility refresh, the preview flag applied on focus,
        /// and whether dynamic occlusion is allowed.
        /// </summary>
        protected virtual Task RefreshVisibilityAsync(Articulator a) => a.RefreshVisibility1Async();
        protected virtual bool PreviewCollisionRemoval => true;
        protected virtual bool DynamicOcclusionAllowed => true;

        /// <summary>State machine attributes telling which jaw the occlusion collision is cut from.</summary>
        private static class StateMachineAttributes
        {
            public const string RemoveOcclusionUpper = "removeocclusionupper";
            public const string RemoveOcclusionLower = "removeocclusionlower";
        }
    }
}
