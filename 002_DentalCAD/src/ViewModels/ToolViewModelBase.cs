/*
 * Serves as the shared base for every CAD tool view model. A tool is built from its XML
 * description, matches its input slots against the state machine, renders and styles the matched
 * objects, and executes its expands before its own work. The constructor turns the XML into output
 * sets, input slot defaults, visibility conditions and numeric parameter ranges. After that,
 * CodeInitializeAsync, SetIsVisible (through CodeOnVisibilityChangedAsync and
 * OnVisibilityChanged), ExecuteAsync and UninitializeAsync drive the life cycle, calling virtual
 * hooks that subclasses override. Static state is shared by all tools: the per-type Instances
 * registry, the StaticActivation flag with its Caller guarded by Lock, and the LicenseValidator
 * set that backs the license-problem flag and the "nolicense_" state machine modifiers. Each tool
 * also saves the 3D views it finds when it is shown and puts them back when it is hidden, keeping
 * its own views for the next time it is shown.
 */
using Dental.CAD.Caml;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.License;
using Dental.Utils.Messages;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLib.Managing;
using Dental.VisLib.Renderer;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.UI.Popups;
using static Dental.VisLibPP.Core.eDentalObject;
using ExportContext = Dental.CAD.Tools.Tools.ExportContext;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    public abstract class ToolViewModelBase : ParameterizedVMBase
    {
        #region VMs implementing Units
        /// <summary>
        /// Static, so one handler sees every tool; it is raised by UpdateSlotMatchesAsync after
        /// matching, with the tool as sender, whether or not the match succeeded, but not when a
        /// generic or nested tool returns early.
        /// </summary>
        public static event EventHandler SlotMatchingChanged;
        #endregion

        #region VM Main Settings

        /// <summary>
        /// Shared by all tools: when a statically activated tool is hidden, OnVisibilityChanged
        /// clears this flag and reads Caller under Lock, then hands control back to that caller.
        /// </summary>
        protected static bool StaticActivation;
        protected static ToolViewModelBase Caller;
        protected static readonly object Lock = new();

        /// <summary>
        /// Resource key used by ExecuteAsync for its busy message only when the lookup of
        /// Tool_Message_{Id} yields text containing "Missing: ".
        /// </summary>
        protected string executeMessage;
        /// <summary>
        /// While true, SetIsVisible does not redirect the showing of an optional tool to
        /// AllViewModels and runs the visibility code directly.
        /// </summary>
        protected bool InStaticInvocation;

        public readonly UIPropertyC<string> Name;
        public UIPropertyS<bool> CanActivateTool;

        /// <summary>
        /// Owner and Conditions feed ShowIf, which combines the owner step's breadcrumb conditions,
        /// the step's conditions and the tool's own XML conditions.
        /// </summary>
        public readonly Property<Step> Owner;
        public readonly Property<XElement> Conditions;
        public readonly UIProperty<bool> ShowIf;

        public readonly UIPropertyC<string> WizardImagePath;
        public readonly UIPropertyC<string> WizardDescription;
        public readonly UIPropertyC<string> SymbolImagePath;

        public readonly UIPropertyS<bool> ExpertMode;

        /// <summary>
        /// Refers to the tool's own configuration list, whose entries the constructor may rewrite
        /// with ranges from the treatment or the default work type.
        /// </summary>
        public readonly List<NumericParameter> XMLConfigurations;

        /// <summary>
        /// When true, CodeInitializeAsync neither syncs render objects nor refreshes tool object
        /// styles, EnsureSlotContentsAsync returns at once, and ExecuteAsync re-matches the slots
        /// before running.
        /// </summary>
        protected readonly bool AutoExec;

        public readonly Property<bool> SkipGuidedInteraction;
        public readonly Property<bool> SkipExpertInteraction;
        public readonly Property<bool> CanReturn;

        /// <summary>
        /// Written into every optional-parameter string under TagHistoryVersion by
        /// AugmentOptionalParametersString.
        /// </summary>
        public const ulong CurrentHistoryVersion = 1;
        public const string TagHistoryVersion = "historyversion";

        public readonly UIPropertyC<string> Issues;
        public readonly UIPropertyC<string> CustomNextCaption;
        public readonly UIPropertyN<bool> HideObjectsOnOrientation;

        /// <summary>
        /// Kept in order: active expands (those whose Active is null or true) are initialized,
        /// shown, restored and executed in list order, and hidden in reverse order.
        /// </summary>
        protected readonly List<IExpandVM> Expands = new();
        public readonly ObservableCollection<IExpandVM> VisibleExpands = new();

        /// <summary>
        /// Recomputed from the conditions registered through AddCondition; it is true when there
        /// are none.
        /// </summary>
        public readonly UIPropertyS<bool> CanGoNext;

        public readonly UIPropertyS<bool> SupportDragNDrop;
        public readonly UIPropertyC<string> DragNDropText;
        public readonly UIPropertyC<string> DragNDropImageURI;

        /// <summary>
        /// Stays false while the constructor makes its first OnInputsChange call, so the base
        /// SetMediaElements is skipped until the slots and ID are in place; every later input
        /// change refreshes the wizard image and text.
        /// </summary>
        private readonly bool _canSetMediaElements;

        public readonly Property<bool> DisableViewButtons = new();

        /// <summary>
        /// Set only through CtorArgs; only CtorArgs.Default carries true.
        /// </summary>
        public readonly bool IsDefault;

        /// <summary>
        /// Set by AddLicenseValidation and RemoveLicenseValidation; its change callback
        /// OnLicenseProblemChanged rebuilds LicenseProblemDescription.
        /// </summary>
        public readonly UIPropertyS<bool> LicenseProblem;
        public readonly UIPropertyC<string> LicenseProblemDescription;

        #region Tool Visibility

        /// <summary>
        /// The tool's own visibility request; ExtIsVisible exposes it ANDed with ShowIf, so a tool
        /// whose conditions fail is never shown externally.
        /// </summary>
        private readonly Property<bool> IntIsVisible = new();
        public readonly UIProperty<bool> ExtIsVisible;

        /// <summary>
        /// Does nothing if the value is unchanged and stores the new value before any awaiting.
        /// Tools with extended optional activation are handled differently in two cases. When an
        /// optional tool that is not the current step's main VM is shown outside a static
        /// invocation, the request is handed to AllViewModels and the visibility code here does not
        /// run. When a tool is hidden during an optional activation, it hides and then leaves that
        /// activation.
        /// </summary>
        public async Task SetIsVisible(bool value) 
        {
            if (IntIsVisible.Value == value) return;

            IntIsVisible.Set(value);

            if (UsesExtendedOptionalActivation())
            {
                // The main view model of the step currently shown; comparing against it tells
                // whether this tool is the step's own tool or an optional add-on.
                var vm = App.Current.MainViewModel.CurrentStep.Value.MainVM;

                if (value && IsOptional && !InStaticInvocation && vm != this)
                {
                    AllViewModels.ActivateInstanceNoWait(vm, this);
                    return;
                }

                if (!value && AllViewModels.OptionalActivation)
                {
                    await CodeOnVisibilityChangedAsync(false);
                    await AllViewModels.LeaveInstanceAsync();
                    return;
                }
            }

            await CodeOnVisibilityChangedAsync(value);
        }

        /// <summary>
        /// Raises InStateTransition for the whole change and clears it in finally, even if a hook
        /// throws. On hide, interaction stops and active expands are hidden newest-first before
        /// OnVisibilityChanged runs. On show, expands are shown after OnVisibilityChanged, followed
        /// by AfterShowedExpandsAsync, and interaction resumes only at the end.
        /// </summary>
        public async Task CodeOnVisibilityChangedAsync(bool show)
        {
            try
            {
                InStateTransition = true;

                if (!show)
                {
                    InInteraction = false;
                }

                if (!show)
                {
                    // A copy is reversed so the order of Expands itself is left intact.
                    List<IExpandVM> reverse = new(Expands);

                    reverse.Reverse();

                    foreach (var expand in reverse.Where(expand => expand.Active?.ReadonlyValue ?? true))
                    {
                        await expand.OnHidingAsync();
                    }
                }

                // Renderer restyling in OnVisibilityChanged runs only after the shaders report
                // ready.
                await App.Current.D3DMain.WaitUntilShadersReadyAsync();

                await OnVisibilityChanged(show);

                if (show)
                {
                    foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
                    {
                        await expand.OnShowingAsync();
                    }

                    await AfterShowedExpandsAsync();
                }

                if (show)
                {
                    InInteraction = true;
                }
            }
            finally
            {
                InStateTransition = false;
            }
        }

        /// <summary>
        /// On hide, the order is: OnHideAsync, then license cleanup, then tool and dental object
        /// renderers reset and set invisible, then the static activation hand-back, then the views
        /// restored through OnHide and finally the caller's OnShow. On show, the order is: license
        /// fetch and validation, then axes reset, then OnShowAsync, then the preferred view and
        /// center override, then OnShow to apply this tool's views.
        /// </summary>
        public virtual async Task OnVisibilityChanged(bool show)
        {
            if (!show) await OnHideAsync();

            #region License Management

            // Only tools bound to an app mode take part; AfterInitialization fills AffineAppMode
            // from the current app mode when a subclass has left it at NULL.
            if (AffineAppMode != EAppMode.NULL)
            {
                if (show)
                {
                    await App.Current.FetchLicenseOfAsync(AffineAppMode);

                    AddLicenseValidation(AffineAppMode);

                    // While the tool is shown, every license change re-runs the validation through
                    // Callback; hiding unsubscribes so a hidden tool stops updating
                    // LicenseProblem.
                    App.Current.LicensesChangedAsync.Add(Callback);
                }
                else
                {
                    App.Current.LicensesChangedAsync.Remove(Callback);

                    RemoveLicenseValidation(AffineAppMode);
                }
            }

            #endregion

            #region Static Activation Management

            // Runs on both show and hide while the flag is set, before the hide branch below
            // clears it.
            if (StaticActivation)
                App.Current.MainViewModel.WizardVisible.Set(true);

            var target = App.Current.D3DMain;

            if (!show)
            {
                // Objects without a renderer are skipped; tool objects are reset with false and
                // dental objects with true before both are turned invisible.
                foreach (var o in toolObjectsToRender)
                {
                    var r = target.GetRenderer<RendererBase>(o);
                    if (r is null) continue;
                    await r.ResetAllStatesAsync(false);
                    await r.RefreshToStyle(Style.Invisible, true);
                }

                foreach (var o in dentalObjectsToRender)
                {
                    var r = target.GetRenderer<RendererBase>(o);
                    if (r is null) continue;
                    await r.ResetAllStatesAsync(true);
                    await r.RefreshToStyle(Style.Invisible, true);
                }

                target.ColorLegendTextureID = 0;

                await target.ShowBoundariesOfAsync(null, false);
            }

            ToolViewModelBase caller = null;

            // The flag is cleared and the caller captured together under the lock. From here to
            // the end of the method, interaction stays limited while the caller's license
            // validation is dropped, the main VM leaves static activation, this tool is
            // uninitialized with its renderers disposed, and the caller re-matches its slots and
            // runs its reactivation hook.
            if (!show && StaticActivation)
            {
                using var region = new RegionByResource("Message_VMDeactivation");

                lock (Lock)
                {
                    StaticActivation = false;
                    caller = Caller;
                }

                using var _ = new D3DApp.LimitInteractionRegion();

                RemoveLicenseValidation(caller.AffineAppMode);

                App.Current.MainViewModel.LeaveStaticActivation();
                OnLeavingStaticActivation();

                await UninitializeAsync(true);
                await caller.UpdateSlotMatchesAsync(true);
                await caller.OnReactivationAsync();
            }

            #endregion

            if (show)
            {
                target.ResetAxes();
            }

            if (show) await OnShowAsync();

            if (show)
            {
                // The preferred view is applied once and then forgotten; it is not applied during
                // a stateless core restore.
                if (!HistoryManager.Instance.IsStateLessCoreRestore && PreferredView.HasValue)
                {
                    target.SetViewProjection(PreferredView.Value);

                    PreferredView = null;
                }

                // The target's center override is set only by tools that provide one, and on hide
                // it is reset only by such tools, so a tool without one never clears another's.
                var toCenter = ToCenterOverride;

                if (toCenter.HasValue)
                {
                    target.ToCenterOverride = toCenter;
                }

                OnShow();
            }
            else
            {
                var toCenter = ToCenterOverride;

                if (toCenter.HasValue)
                {
                    target.ToCenterOverride = null;
                }

                OnHide();
            }

            // Runs last, after this tool's OnHide has put back the views saved at its show, so the
            // caller re-captures them and applies its own.
            caller?.OnShow();
        }

        public virtual Task AfterShowedExpandsAsync() => Task.CompletedTask;

        public virtual Task OnShowAsync() => Task.CompletedTask;

        public virtual Task OnHideAsync() => Task.CompletedTask;

        /// <summary>
        /// Removing and then re-adding makes LicenseProblem follow the new license state: if the
        /// mode now counts as licensed, AddLicenseValidation returns early and the removal has
        /// already cleared the flag.
        /// </summary>
        private Task Callback()
        {
            var a = AffineAppMode;

            RemoveLicenseValidation(a);

            AddLicenseValidation(a);

            return Task.CompletedTask;
        }

        #endregion

        #region VM Manual Configuration

        /// <summary>
        /// The public constructor always gives IsDefault false; only the static Default instance,
        /// with a Null ID and no XML tool, has IsDefault true.
        /// </summary>
        public class CtorArgs
        {
            public CtorArgs(ETools id, XMLTool tool) : this(id, tool, false)
            {
                // Nothing here!
            }

            private CtorArgs(ETools id, XMLTool tool, bool isDefault)
            {
                ID = id;
                Tool = tool;
                IsDefault = isDefault;
            }

            public static CtorArgs Default = new(ETools.Null, null, true);
            public readonly ETools ID;
            public readonly XMLTool Tool;

            public readonly bool IsDefault;
        }

        protected ToolViewModelBase(CtorArgs args) : this(args.ID, args.Tool)
        {
            IsDefault = args.IsDefault;
        }

        /// <summary>
        /// One entry per concrete type: every construction with a non-Null ID replaces the previous
        /// instance of that type, while tools built from CtorArgs.Default are not registered.
        /// </summary>
        protected static readonly Dictionary<Type, ToolViewModelBase> Instances = new();

        /// <summary>
        /// Builds all properties first, then parses outputs, registers in Instances and with the
        /// history manager, copies the input slots, applies the XML conditions, adjusts and
        /// registers the numeric parameters, and reads the AutoExec, Optional and orientation
        /// flags. A null tool yields no outputs, no slots and no parameters.
        /// </summary>
        private ToolViewModelBase(ETools id, XMLTool tool)
        {
            #region Name

            Name =
                new UIPropertyC<string>(
                    UID(nameof(Name)),
                    new UIPropertyCA<string>(
                        null,
                        string.Empty
                    )
                );

            // Asks the main view model to toggle this tool as an optional tool.
            ToggleSelfCommand = new AsyncRelayCommand(RCCA(), null, () => App.Current.MainViewModel.ToggleOptionalToolAsync(this));

            #endregion

            #region Main Parameters

            Owner =
                new Property<Step>();

            Conditions =
                new Property<XElement>();

            // The chain also observes the condition field state and the state machine attributes,
            // which the lambda ignores, so ShowIf is re-evaluated whenever either changes.
            ShowIf =
                new UIProperty<bool>(
                    UID(nameof(ShowIf)),
                    UIMultiChain.Get<bool, Step, XElement, XElement, XElement, int, int>(
                        () => Owner,
                        () => Owner.Value?.Breadcrumb.Conditions,
                        () => Owner.Value?.Conditions,
                        () => Conditions,
                        () => DataManager.Instance.ConditionFieldsState,
                        () => StateMachine.Instance.AttributesState,
                        (owner, conditions0, conditions1, conditions2, _, _) =>
                        {
                            // A tool not yet attached to a step is treated as visible.
                            if (owner == null) return true;

                            return CamlConditions.Evaluate(conditions0) &&
                                   CamlConditions.Evaluate(conditions1) &&
                                   CamlConditions.Evaluate(conditions2);
                        }
                    )
                );

            // The non-short-circuit & combines two plain bools; ExtIsVisible is true only when the
            // tool is both requested visible and allowed by ShowIf.
            ExtIsVisible =
                new UIProperty<bool>(
                    UID(nameof(ExtIsVisible)),
                    UIAutoCompute.Get<bool, bool, bool>(
                        IntIsVisible,
                        ShowIf,
                        (a, b) => a & b
                    )
                );

            SupportDragNDrop =
                new UIPropertyS<bool>(
                    UID(nameof(SupportDragNDrop))
                );

            DragNDropText =
                new UIPropertyC<string>(
                    UID(nameof(DragNDropText))
                );

            DragNDropImageURI =
                new UIPropertyC<string>(
                    UID(nameof(DragNDropImageURI))
                );

            CanGoNext =
                new UIPropertyS<bool>(
                    UID(nameof(CanGoNext)),
                    UIAutoCompute.Get<bool>(
                        CanGoNextEvaluator
                    )
                );

            CustomNextCaption =
                new UIPropertyC<string>(
                    UID(nameof(CustomNextCaption))
                );

            // Follows the expert mode setting from the CAD settings store.
            ExpertMode =
                new UIPropertyS<bool>(
                    UID(nameof(ExpertMode)),
                    UIAutoCompute.Get<bool>(SettingsStoreCAD.ExpertModeProperty)
                );

            SkipGuidedInteraction = new Property<bool>();
            SkipExpertInteraction = new Property<bool>();

            CanReturn = new Property<bool>();

            LicenseProblem =
                new UIPropertyS<bool>(
                    UID(nameof(LicenseProblem)),
                    new UIPropertyCA<bool>(
                        OnLicenseProblemChanged
                    )
                );

            LicenseProblemDescription =
                new UIPropertyC<string>(
                    UID(nameof(LicenseProblemDescription))
                );

            WizardImagePath =
                new UIPropertyC<string>(
                    UID(nameof(WizardImagePath))
                );

            WizardDescription =
                new UIPropertyC<string>(
                    UID(nameof(WizardDescription))
                );

            SymbolImagePath =
                new UIPropertyC<string>(
                    UID(nameof(SymbolImagePath))
                );

            #endregion

            #region Outputs

            // The output string is split on the match separation tokens with empty entries
            // dropped. Tokens that don't parse as eDentalObject become the enum's default value.
            // _outputsWithNull keeps every token's position in order, while _outputs is the same
            // set without eDentalObject.Null.
            _outputs.Clear();

            var ss = tool?.Output?.Split(Match<HandleEx>.SeparationTokens, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

            _outputsWithNull.Clear();
            _outputsWithNull.AddRange(ss.Select(o => o.AsEnum<eDentalObject>().GetValueOrDefault()).ToList());

            _outputs.UnionWith(_outputsWithNull);
            _outputs.Remove(eDentalObject.Null);

            OnOutputsChange();

            #endregion

            // Registration happens before ID is assigned, keyed by runtime type, not by ID.
            if (id != ETools.Null) Instances.AddOrReplace(GetType(), this);

            ID = id;

            HistoryManager.RegisterToolViewModel(ID, this);

            // The array length fixes the number of input slots for the tool's lifetime; without an
            // XML tool it is empty.
            _defaults = tool?.InputSlots.ToArray() ?? Array.Empty<InputSlot>();
            OnInputsChange();
            _canSetMediaElements = true;

            Conditions.Set(tool?.Conditions);

            #region Configurations

            // Each parameter is pointed at a jaw treatment: an "upperjaw" or "lowerjaw" prefix
            // (case-insensitive) selects that jaw, an unknown prefix is logged and leaves no
            // treatment, and no prefix takes the upper jaw treatment or, if there is none, the
            // lower one.
            XMLConfigurations = tool?.XMLConfigurations;

            if (tool != null)
            {
                foreach (var nc in tool.XMLConfigurations)
                {
                    JsonTreatment nt = null;

                    if (!string.IsNullOrEmpty(nc.TargetObject))
                    {
                        switch (nc.TargetObject.ToLowerInvariant())
                        {
                            case "upperjaw":
                                nt = SettingsManager.Instance.RelevantTreatmentUpperJaw;
                                break;

                            case "lowerjaw":
                                nt = SettingsManager.Instance.RelevantTreatmentLowerJaw;
                                break;

                            default:
                                RunningLog.Instance.WriteLine($"*** Not recognized parameter prefix '{nc.TargetObject}'!  ***");
                                break;
                        }
                    }
                    else
                    {
                        nt = SettingsManager.Instance.RelevantTreatmentUpperJaw ?? SettingsManager.Instance.RelevantTreatmentLowerJaw;
                    }
                    
                    // Only work parameters take their range and default from elsewhere; every
                    // parameter, work or not, is registered with the settings manager with this
                    // tool as owner.
                    if (nc.IsWorkParam)
                    {
                        var lookup = nc.ShortName;

                        // ----------------------------------------
                        // At the moment the C++ side has no idea how
                        // to apply this parameter, and so we have an ad-hoc
                        // mapping to one that it can use.
                        // ----------------------------------------
                        if (string.Equals(lookup, "FreeForming_TeethRemovalOffset", StringComparison.OrdinalIgnoreCase))
                        {
                            lookup = "ProstheticBaseToothPocketOffset";
                        }
                        // ----------------------------------------

                        if (nt != null)
                        {
                            // Matched case-insensitively by short name; for each range value, a
                            // null treatment value keeps the value from the XML configuration.
                            var nf = nt.NumericFields.FirstOrDefault(nf => string.Equals(nf.ShortName, lookup, StringComparison.OrdinalIgnoreCase));

                            if (nf != null)
                            {
                                nc.StepSize = (float?)nf.StepSize ?? nc.StepSize;
                                nc.MinValue = (float?)nf.MinValue ?? nc.MinValue;
                                nc.MaxValue = (float?)nf.MaxValue ?? nc.MaxValue;
                                nc.DefaultValue = (float?)nf.Value ?? nc.DefaultValue;
                            }
                        }
                        else
                        {
                            // The following code is needed mainly for correctly passing down parameters
                            // marked with IsWorkParam="true" and whose value in the treatment was possibly updated by a call to
                            // TreatmentViewModel.SetDefaultLogic
                            // This update happens in case of setting preparation angle to min to make sure that the correct tool milles preparations.
                            //

                            var md = WorktypeConfigDataService.GetDefaultCADWorktype(Resources.AppModeProperty.Value);

                            // Without a treatment, the work type comes from the default CAD work
                            // type for the current app mode, and its short name comes from a
                            // resource chosen by app mode: GNA and CUT have their own keys, and
                            // every other mode uses the BDS key.
                            var shortNameWindow = Resources.GetString("BDSWorktypeShortname");

                            switch (Resources.AppModeProperty.Value)
                            {
                                case EAppMode.GNA:
                                    shortNameWindow = Resources.GetString("GNAWorktypeShortname");
                                    break;

                                case EAppMode.CUT:
                                    shortNameWindow = Resources.GetString("CUTWorktypeShortname");
                                    break;
                            }

                            var w = md?.Configuration.Value?.GetWorkTypes().FirstOrDefault(x => string.Equals(x.ShortName, shortNameWindow, StringComparison.OrdinalIgnoreCase));

                            var f = w?.GetNumericFieldsAssociated(EOverrideFilter.All).FirstOrDefault(x => string.Equals(x.ShortName, lookup, StringComparison.OrdinalIgnoreCase));

                            if (f != null)
                            {
                                // Each value prefers the field's override, then the field's base
                                // value, then the XML value; for example an override of null with
                                // a base step of 0.5 gives a step size of 0.5.
                                nc.StepSize = (float?)f.StepSizeOverride ?? (float?)f.StepSize ?? nc.StepSize;
                                nc.MinValue = (float?)f.MinValueOverride ?? (float?)f.MinValue ?? nc.MinValue;
                                nc.MaxValue = (float?)f.MaxValueOverride ?? (float?)f.MaxValue ?? nc.MaxValue;
                                nc.DefaultValue = (float?)f.ValueOverride ?? (float?)f.Value ?? nc.DefaultValue;
                            }
                        }
                    }

                    SettingsManager.Instance.AddNumericParameter(nc, this);
                }
            }

            #endregion

            AutoExec = tool?.AutoExec ?? false;
            IsOptional = tool?.Optional ?? false;

            Issues = new UIPropertyC<string>(UID(nameof(Issues)));

            // Null when the tool has no opinion on hiding objects during orientation.
            HideObjectsOnOrientation = new UIPropertyN<bool>(UID(nameof(HideObjectsOnOrientation)), new UIPropertyCA<bool?>(null, tool?.HideObjectsOnOrientation));
        }

        /// <summary>
        /// Returns true without touching the slots in several cases: the generic-UI bypass, a tool
        /// with no InputSlotsManager entry or no matches, and the Save_States tool. Otherwise every
        /// match with exactly as many slots as this tool is tried against the state machine, and
        /// only objects with a visible renderer count. Each successful match copies its inputs into
        /// the slots, so the last success wins. If none succeeds, all slot inputs are reset.
        /// OnInputsChange runs only on this full path.
        /// </summary>
        public bool MatchWithDefaults(bool bypassIfGeneric = true)
        {
            if (bypassIfGeneric && RequiresGenericUI) return true;

            var status = false;

            int n = _defaults.Length;

            var tool = InputSlotsManager.Instance[ID];

            if (tool == null) return true;
            if (tool.Matches.Count == 0) return true;

            if (ID == ETools.Save_States) return true;

            foreach (var match in tool.Matches)
            {
                if (match.InputSlots.Length != n) continue;

                for (int i = 0; i < n; i++)
                {
                    // The match's slots take over this tool's Default flags before matching, so
                    // the match honours the tool's own slot defaults.
                    match.InputSlots[i].Default = _defaults[i].Default;
                }

                if (Match<HandleEx>.MakeMatch(match.InputSlots,
                        StateMachine.Instance,
                        h => App.Current.D3DMain.HasVisibleRenderer(h.Handle)))
                {
                    status = true;
                    for (int i = 0; i < n; i++)
                    {
                        _defaults[i].CopyInputsOf(match.InputSlots[i]);
                    }
                }
            }

            if (!status)
            {
                for (int i = 0; i < n; i++)
                {
                    _defaults[i].ResetInputs();
                }
            }

            OnInputsChange();

            return status;
        }

        /// <summary>
        /// The dictionary indexer throws when no instance of exactly T was constructed with a
        /// non-Null ID.
        /// </summary>
        protected static T GetInstanceOfType<T>() where T : ToolViewModelBase => Instances?[typeof(T)] as T;

        /// <summary>
        /// Setting Owner re-evaluates ShowIf; content images from repeated calls accumulate,
        /// duplicates included.
        /// </summary>
        public void InitializeInputs(XMLTool tool, Step owner)
        {
            Owner.Set(owner);
            AddReferenceStrings(tool.XMLContentImages);
        }

        /// <summary>
        /// Keys that don't parse as eToolObject are dropped, and a null key list adds nothing; the
        /// set only grows.
        /// </summary>
        public void RegisterObjects(XMLTool tool)
        {
            var objects =
                tool.XMLToolObjects
                    ?.Select(key => key.AsEnum<eToolObject>())
                    .Where(value => value != null)
                    .Select(value => value.Value);

            if (objects != null)
            {
                toolObjectsToRender.UnionWith(objects);
            }
        }

        /// <summary>
        /// Subclasses that bind themselves to a specific app mode set AffineAppMode before this
        /// runs; otherwise it takes the current app mode.
        /// </summary>
        public virtual void AfterInitialization()
        {
            if (AffineAppMode == EAppMode.NULL)
            {
                AffineAppMode = Resources.AppModeProperty.Value;
            }
        }

        public virtual bool CanUse() => true;

        /// <summary>
        /// Runs cleanup, then the parameter restore (an incomplete restore is only logged), then
        /// the active expands, then the tool-specific restore, and finally
        /// DoNotSavePersistentCoreObjectsAsync. Any exception is swallowed and reported as false,
        /// and InStateTransition is always cleared.
        /// </summary>
        public async Task<bool> CallRestoreToolStateAsync(RestoreToolStateMessage e)
        {
            var status = true;

            try
            {
                InStateTransition = true;
                await CleanupHistoryDataAsync();

                var complete = await RestoreAllParametersAsync(e);

                if (!complete)
                {
                    RunningLog.Instance.WriteLine("{0} *** Restoration of {1} was not complete...", nameof(CallRestoreToolStateAsync), e.Id);
                }

                foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
                {
                    await expand.RestoreStateAsync(e);
                }

                await RestoreToolStateAsync(e);
                await DoNotSavePersistentCoreObjectsAsync();
            }
            catch
            {
                status = false;
            }
            finally
            {
                InStateTransition = false;
            }

            return status;
        }

        public virtual bool ManagesPivotPoint() => false;

        protected virtual Task RestoreToolStateAsync(RestoreToolStateMessage e) => Task.CompletedTask;

        /// <summary>
        /// Registers ValidateAsync as a check on the current step, which UninitializeAsync removes
        /// again. It sets the wizard media and resets parameters before matching the slots; render
        /// objects are synced and tool object styles refreshed only for tools that are not
        /// AutoExec. Active expands and then the tool's own InitializeAsync run last. Exceptions
        /// propagate, but InStateTransition is still cleared.
        /// </summary>
        public async Task CodeInitializeAsync()
        {
            try
            {
                InStateTransition = true;

                await CleanupHistoryDataAsync();
                StepSequence.Instance.CurrentStep?.AddCheck(ValidateAsync);
                SetMediaElements();
                await ResetAllParametersAsync();
                await UpdateSlotMatchesAsync(true, !AutoExec);

                if (!AutoExec)
                {
                    await App.Current.D3DMain.RefreshStylesOfAsync(toolObjectsToRender);
                }

                foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
                {
                    await expand.InitializeAsync();
                }

                await InitializeAsync();
            }
            finally
            {
                InStateTransition = false;
            }
        }

        protected virtual Task InitializeAsync() => Task.CompletedTask;

        #endregion

        #endregion

        #region Matching Machinery

        protected readonly Dictionary<Type, int> InstructionsCount = new();
        private readonly InputSlot[] _defaults;

        /// <summary>
        /// Rebuilds the render set from scratch: the matched inputs of every slot (unmatched slots
        /// add nothing because of ETernary.No) plus all outputs.
        /// </summary>
        private void SyncDObjects()
        {
            dentalObjectsToRender.Clear();
            for (int i = 0, n = _defaults.Length; i < n; i++)
            {
                dentalObjectsToRender.UnionWith(ConvertInputSlot(i, ETernary.No));
            }
            dentalObjectsToRender.UnionWith(_outputs);
        }

        /// <summary>
        /// A failed match is logged and no slot contents are loaded, but the event is still raised
        /// and the render set synced. A successful match with the generic bypass, or on a nested
        /// tool, returns before the event and the sync.
        /// </summary>
        public async Task UpdateSlotMatchesAsync(bool bypassIfGeneric = true, bool sync = true)
        {
            if (!MatchWithDefaults(bypassIfGeneric))
            {
                RunningLog.Instance.WriteLine(GetType() + " *** Problem during matching defaults");
            }
            else
            {
                if (bypassIfGeneric && RequiresGenericUI) return;
                if (IsNested) return; // Nested tools are modelling-free anyway

                await EnsureSlotContentsAsync();
            }

            SlotMatchingChanged?.Invoke(this, EventArgs.Empty);

            if (sync) SyncDObjects();
        }

        /// <summary>
        /// Every dental object that currently has a renderer starts as a disposal candidate. Each
        /// slot input gets its renderer created or reloaded and styled for its slot index, and is
        /// taken off the list. What is left is disposed, except renderers that are absent or marked
        /// undisposable, and those derived from an originator that is being kept. For example, with
        /// renderers for U, L and P, slot inputs {U} and P mapped to U, only L is disposed.
        /// </summary>
        private async Task EnsureSlotContentsAsync()
        {
            if (AutoExec) return;

            if (this is ContentSliderToolViewModel) return;

            var target = App.Current.D3DMain;

            using var _ = new D3DApp.LimitInteractionRegion();

            var disposeRenderersOf = new HashSet<eDentalObject>(target.DList.GetKeys());
            var reference = GetReference().GetValueOrDefault();
            var slotNr = 0;

            foreach (var slot in _defaults)
            {
                foreach (var o in slot.Inputs)
                {
                    await RefreshStyleOfAsync(o, reference, slotNr);

                    disposeRenderersOf.Remove(o.Handle);
                }

                ++slotNr;
            }

            // Dispose left-over renderers
            foreach (var o in disposeRenderersOf)
            {
                var originator = RendererFactory.CheckMapping(o);
                if (!originator.IsNull() && !disposeRenderersOf.Contains(originator)) continue;

                var r = target.GetRenderer<RendererBase>(o);

                if (r is null)
                {
                    continue;
                }

                if (r.Undisposable)
                {
                    continue;
                }

                await r.DisposeAsync();
            }

            target.CallOnGeometryUpdate();
        }

        /// <summary>
        /// A new renderer is created through the factory relative to the reference jaw and styled
        /// only when a real slot index is given. An existing renderer reloads its object and is
        /// restyled, using the object-only style for slot -1 and the slot-specific style otherwise.
        /// </summary>
        private async Task RefreshStyleOfAsync(HandleEx h, eDentalObject reference, int slot)
        {
            var target = App.Current.D3DMain;

            var r = target.GetRenderer<RendererBase>(h.Handle);

            if (r is null)
            {
                await RendererFactory.GetDentalRendererForAsync(target, h.Handle, reference);

                if (slot != -1)
                {
                    r = target.GetRenderer<RendererBase>(h.Handle);

                    if (r != null)
                        await r.RefreshToStyle(GetStyle(slot, h.Handle), true);
                }
            }
            else
            {
                await r.LoadObjectAsync();
                await r.RefreshToStyle(slot == -1 ? GetStyle(h.Handle) : GetStyle(slot, h.Handle), true);
            }
        }

        #endregion

        #region Persistent Objects

        /// <summary>
        /// Persistence hooks; the base versions report success and do nothing.
        /// </summary>
        public virtual Task<bool> LoadPersistentCoreObjectsAsync() => Task.FromResult(true);

        public virtual Task DoNotSavePersistentCoreObjectsAsync() => Task.CompletedTask;

        public virtual Task<bool> CleanupPersistentCoreObjectsAsync() => Task.FromResult(true);

        #endregion

        #region Wizard Machinery

        /// <summary>
        /// Builds the image key WizardPicture_{Id} and the description key Description_Wizard_{Id},
        /// then narrows both by jaw, correction method and analysis mode. The image is finally
        /// looked up with the app-mode prefix first and then without it. For example, ModelCheck
        /// with simple analysis and no jaw-specific resource tries
        /// "&lt;mode&gt;_WizardPicture_ModelCheck_SimpleModelAnalysis" and then the same key
        /// without the prefix.
        /// </summary>
        protected void SetMediaElements()
        {
            var m = Resources.AppModeProperty.Value.ToString();
            var t = Id.ToString();

            var r = $"WizardPicture_{t}";
            var d = $"Description_Wizard_{t}";

            var reference = GetReference();

            #region Jaw Images

            // A jaw suffix is added only when a matching image resource exists; the mode-prefixed
            // image key is preferred, and the description gets the same jaw suffix in both cases.
            if (reference is { } v)
            {
                switch (v)
                {
                    case Upper_Jaw_UMesh:
                    case UpperJawModel:
                        {
                            var ss = $"{r}_UpperJaw";

                            if (Resources.HasResource(m + "_" + ss))
                            {
                                r = m + "_" + ss;
                                d = $"{d}_UpperJaw";
                            }
                            else if (Resources.HasResource(ss))
                            {
                                r = ss;
                                d = $"{d}_UpperJaw";
                            }
                            break;
                        }
                    case Lower_Jaw_UMesh:
                    case LowerJawModel:
                        {
                            var ss = $"{r}_LowerJaw";

                            if (Resources.HasResource(m + "_" + ss))
                            {
                                r = m + "_" + ss;
                                d = $"{d}_LowerJaw";
                            }
                            else if (Resources.HasResource(ss))
                            {
                                r = ss;
                                d = $"{d}_LowerJaw";
                            }

                            break;
                        }
                }

            }

            #endregion

            #region Enhancement and Auto-Correction

            // The Gerber method changes only the image key; the description stays shared.
            if (Id == ETools.CorrectionAreas)
            {
                var method = CorrectionAreasViewModel.ECorrectionPlanesMethod.Undefined;

                if (this is CorrectionAreasViewModel c)
                {
                    method = c.CorrectionPlanesMethod.Value;
                }

                if (CorrectionAreasViewModel.ECorrectionPlanesMethod.Gerber == method)
                {
                    r += "Gerber";
                }
            }

            #endregion

            #region Model Analysis

            if (Id == ETools.ModelCheck || Id == ETools.CorrectionAreas)
            {
                var isSimple = !SettingsStoreCAD.AdvancedModelAnalysisIsOn;

                if (isSimple)
                {
                    // workaround, since it seems that tool name is not used dynamically
                    var suffix = "_SimpleModelAnalysis";
                    d += suffix;
                    r += suffix;
                }

            }

            #endregion

            WizardImagePath.Set(Resources.GetResource(m + "_" + r) ?? Resources.GetResource(r));
            WizardDescription.Set(Resources.GetStringOrDefault(d));
        }

        #endregion

        #region Undo/Reset

        #region Uninitialize

        /// <summary>
        /// Parameters are held off before any renderer is disposed. Disposal covers only tool
        /// objects, and only when cleanupVisualization is true; dental object renderers are left
        /// alone. Removing ValidateAsync undoes the check added by CodeInitializeAsync.
        /// </summary>
        public virtual async Task UninitializeAsync(bool cleanupVisualization)
        {
            await HoldOffParametersAsync();

            if (cleanupVisualization)
            {
                var target = App.Current.D3DMain;

                foreach (var o in toolObjectsToRender)
                {
                    var r = target.GetRenderer<RendererBase>(o);

                    if (r is null)
                    {
                        continue;
                    }

                    await r.DisposeAsync();
                }
            }

            StepSequence.Instance.CurrentStep?.RemoveCheck(ValidateAsync);
        }

        public virtual void Reset()
        {
        }

        #endregion

        #endregion

        #region Functionality

        /// <summary>
        /// Executes the active expands, undoing the already executed ones on failure, and then the tool-specific ExecuteCoreAsync()
        /// </summary>
        public async Task<bool> ExecuteAsync()
        {
            // The busy message falls back step by step. An empty lookup gives the ID name. Text
            // containing "Missing: " is dropped and replaced by the executeMessage resource, if
            // one is set. If still empty, a placeholder naming the key is used. An empty lookup
            // therefore never reaches executeMessage, because the ID name fills it first.
            var link = $"Tool_Message_{Id}";
            var message = Resources.GetString(link);
            if (string.IsNullOrEmpty(message)) message = Id.ToString();
            if (message.Contains("Missing: ")) message = string.Empty;
            if (string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(executeMessage)) message = Resources.GetString(executeMessage);
            if (string.IsNullOrEmpty(message)) message = "Provide " + link + " string, please";

            if (AutoExec)
            {
                // Re-matched without syncing, so the render set stays as it was while the slots
                // reflect the current state.
                await UpdateSlotMatchesAsync(true, false);
            }

            using var _ = new Region(message);

            // Each successful expand is inserted at the front, so a failure undoes the earlier
            // ones newest-first; the failing expand itself is not undone. For example, if A and B
            // succeed and C fails, B is undone and then A. ExecuteCoreAsync runs only when all
            // expands succeed, and its own failure undoes nothing.
            var undos = new List<IExpandVM>();
            foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
            {
                if (!await expand.ExecuteAsync())
                {
                    foreach (var undo in undos)
                    {
                        await undo.UndoExecuteAsync();
                    }
                    return false;
                }

                undos.Insert(0, expand);
            }

            return await ExecuteCoreAsync(); // This is where the tool-specific code goes, ie. the 'meat' of it
        }

        protected virtual Task<bool> ExecuteCoreAsync() => Task.FromResult(true);

        /// <summary>
        /// Version required by the GUI
        /// </summary>
        public bool ShowUJ
        {
            // True unless the upper jaw is flagged as the antagonist by the data conditions;
            // ShowLJ does the same for the lower jaw.
            get => !DataManager.Instance.GetConditionValue("antagonistupperjaw");
        }

        public bool ShowLJ
        {
            get => !DataManager.Instance.GetConditionValue("antagonistlowerjaw");
        }

        #endregion

        #region Export Machinery

        /// <summary>
        /// Marks each jaw in the export context as non-antagonist according to ShowUJ and ShowLJ;
        /// subclasses extend the context.
        /// </summary>
        public virtual ExportContext GetContext()
        {
            var c = new ExportContext();

            c.U.IsNotAntagonist = ShowUJ;
            c.L.IsNotAntagonist = ShowLJ;

            return c;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Intended for the GUI
        /// </summary>
        public bool IsOptional { get; }

        private readonly List<XMLContentImage> _xmlContentImages = new();
        public IEnumerable<XMLContentImage> ContentImages => _xmlContentImages;

        private readonly ETools ID;
        public ETools Id => ID;

        /// <summary>
        /// Tool objects listed in the XML; they are hidden on hide, disposed on uninitialize and
        /// restyled on initialize.
        /// </summary>
        protected readonly HashSet<eToolObject> toolObjectsToRender = new();
        public IReadOnlyCollection<eToolObject> ToolObjectsToRender => toolObjectsToRender;

        /// <summary>
        /// Rebuilt by SyncDObjects and patched by PatchSlotAdd and PatchSlotRemove; it also decides
        /// whether GetStyle gives an object a reference style.
        /// </summary>
        protected readonly HashSet<eDentalObject> dentalObjectsToRender = new();
        public IReadOnlyCollection<eDentalObject> DentalObjectsToRender => dentalObjectsToRender;

        /// <summary>
        /// For patching purposes
        /// </summary>
        public void PatchSlotAdd(int slot, eDentalObject o)
        {
            if (o.IsNull()) return;

            dentalObjectsToRender.Add(o);

            if (slot == -1)
            {
                _outputs.Add(o);
                _outputsWithNull.Add(o);

                OnOutputsChange();
            }
            else
            {
                var h = StateMachine.Instance.GetHandleExOf(o) ?? throw new ArgumentNullException("h");

                for (int i = 0; i < _defaults.Length; i++)
                {
                    var slot_ = _defaults[i];

                    if (i != slot) continue;

                    slot_.PatchAdd(h);

                    OnInputsChange();
                }
            }
        }

        /// <summary>
        /// For patching purposes
        /// </summary>
        public void PatchSlotRemove(int slot, eDentalObject o)
        {
            if (o.IsNull()) return;

            dentalObjectsToRender.Remove(o);

            if (slot == -1)
            {
                _outputs.Remove(o);
                _outputsWithNull.Remove(o);

                OnOutputsChange();
            }
            else
            {
                var h = StateMachine.Instance.GetHandleExOf(o) ?? throw new ArgumentNullException("h");

                for (int i = 0; i < _defaults.Length; i++)
                {
                    var slot_ = _defaults[i];

                    if (i != slot) continue;

                    slot_.PatchRemove(h);

                    OnInputsChange();
                }
            }
        }

        public virtual Style GetStyle(RendererBase r) { return null; }
        /// <summary>
        /// Tries each source of style in order. First is the slot-specific style of an object found
        /// in a slot or output (-2 means not found), if one exists. Next are a plain style for the
        /// reference jaw itself and a reference style for known render objects. After that come the
        /// grab flags borrowed from the renderer showing this object's polyline, through its tool
        /// object, and then the polyline's own style. Anything else gets a non-grabbable style.
        /// </summary>
        public virtual Style GetStyle(eDentalObject o)
        {
            // Important: Keep this order, otherwise incorrect highlights may be pursued

            int slot = GetInputSlotOf(o);
            if (-2 != slot)
            {
                var style = GetStyle(slot, o); if (style != null) return style;
            }

            if (o == GetReference()) return new Style();
            if (DentalObjectsToRender.Contains(o)) return new Style() { Reference = GetReference() };

            var polyDO = o.GetPolylineOf();
            
            // Works on a snapshot of the renderer list; the first renderer whose current dental
            // object is the polyline wins.
            var r = App.Current.D3DMain.VList.ToArray().FirstOrDefault(l => l.CurrentDentalObject == polyDO);
            var tO = r?.CurrentToolObject ?? default;

            if (tO != 0)
            {
                var style = GetStyle(tO);

                if (style != null)
                {
                    // Only the grab-related flags are carried over, with Opacity null so the
                    // polyline's opacity is not imposed on this object.
                    return new Style
                    {
                        Opacity = null,
                        CanGrab = style.CanGrab,
                        CanGrabAsWhole = style.CanGrabAsWhole,
                        IdentifyAbutment = style.IdentifyAbutment
                    };
                }
            }

            if (!polyDO.IsNull())
            {
                var style = GetStyle(polyDO);

                if (style != null)
                {
                    return new Style
                    {
                        Opacity = null,
                        CanGrab = style.CanGrab,
                        CanGrabAsWhole = style.CanGrabAsWhole,
                        IdentifyAbutment = style.IdentifyAbutment
                    };
                }
            }

            return
                new Style(false)
                {
                    CanGrab = false,
                    CanGrabAsWhole = false,
                    IdentifyAbutment = false
                };
        }

        public virtual Style GetStyle(int slot, eDentalObject o) { return null; }
        public virtual Style GetStyle(eToolObject o) => toolObjectsToRender.Contains(o) ? new Style() { Reference = GetReference() } : null;

        /// <summary>
        /// The set answers membership questions; the list keeps the XML order and the Null
        /// placeholders for unparsed outputs.
        /// </summary>
        private readonly HashSet<eDentalObject> _outputs = new();
        private readonly List<eDentalObject> _outputsWithNull = new();

        public IReadOnlyCollection<eDentalObject> Outputs => _outputs;
        public IReadOnlyCollection<eDentalObject> OutputsWithNull => _outputsWithNull;

        /// <summary>
        /// Outputs are checked first, so an object that is both output and input returns -1.
        /// Otherwise it returns the index of the first matched slot holding the object, or also
        /// listing it among its default items when outputs is true, and -2 if no slot matches.
        /// </summary>
        public int GetInputSlotOf(eDentalObject o, bool outputs = false)
        {
            if (_outputs.Contains(o)) return -1;

            if (_defaults == null)
                return -2;

            for (int i = 0; i < _defaults.Length; ++i)
            {
                var slot = _defaults[i];

                if (!slot.Matched) continue;

                if (slot.Inputs.FirstOrDefault(h => h.Handle == o) != null)
                    return i;

                if (outputs && slot.DefaultItems.Contains(o))
                    return i;
            }

            return -2;
        }

        /// <summary>
        /// Appends every image; a null sequence is ignored.
        /// </summary>
        internal virtual void AddReferenceStrings(IEnumerable<XMLContentImage> keys)
        {
            if (keys == null) return;

            foreach (var contentImage in keys)
            {
                _xmlContentImages.Add(contentImage);
            }
        }

        public void setConfirmationDialog(UIMessage data)
        {
            // Only Message and Title are passed on, in a new message object.
            StepSequence.Instance?.CurrentStep?.ConfirmGoToNextStep(new UIMessage { Message = data.Message, Title = data.Title
            });
        }

        public void setDenialDialog(UIMessage data)
        {
            StepSequence.Instance?.CurrentStep?.DenyGoToNextStep(new UIMessage { Message = data.Message, Title = data.Title
            });
        }

        public bool ExtAutoExec => AutoExec;
        #endregion

        #region Functional

        protected void GetNameAndIcon(string key)
        {
            GetName();
            SymbolImagePath.Set(AsyncTasks.GetImagePath(key));
        }

        protected void GetName()
        {
            // The name comes from the resource "{ID}/Name".
            Name.Set(Resources.GetString(ID + "/Name"));
        }

        /// <summary>
        /// Optional VMs can override this method to provide additional parameters to save/restore
        /// </summary>
        protected virtual void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
            {
                expand.CollectOptionalParameters(parameters);
            }
        }

        /// <summary>
        /// Collects from the active optional tools plus this one. Other tools contribute only if
        /// they support optional history, while this tool always contributes. Keys get the
        /// lowercased tool ID as a prefix, for example "modelcheck:offset", and a later tool
        /// overwrites the same key. Null values are then dropped, and the rest is stamped with the
        /// history version and serialized. The caller's dictionary, if given, is modified in place.
        /// </summary>
        public string GetOptionalParametersString(Dictionary<string, object> addon = null)
        {
            addon = addon ?? new();

            foreach (var tool in StepSequence.Instance.GetActiveOptionalVMs().Union([this]))
            {
                if (tool != this && !tool.SupportsOptionalHistory) continue;

                tool.IsolateOptionalParameters(addon);
            }

            // The keys are copied first because a dictionary can't be changed while it is being
            // enumerated.
            List<string> nullifyKeys = new(addon.Where(pair => pair.Value == null).Select(pair => pair.Key));

            foreach (var nullifyKey in nullifyKeys)
            {
                addon.Remove(nullifyKey);
            }

            var serialization = AugmentOptionalParametersString(addon);

            return serialization;
        }

        public string AugmentOptionalParametersString(Dictionary<string, object> addon)
        {
            addon.AddOrReplaceNoCase(TagHistoryVersion, CurrentHistoryVersion); // we do a version check to know which version of the history the parameters are from

            // With no reference jaw, the enum's default value is passed instead.
            return RestoreToolStateMessage.SetOptionalParameters(addon, GetReference().GetValueOrDefault());
        }

        private void IsolateOptionalParameters(Dictionary<string, object> addon)
        {
            Dictionary<string, object> vmAddon = new();
            CollectOptionalParameters(vmAddon);

            var idString = ID.ToString().ToLowerInvariant() + ":";

            foreach (var pair in vmAddon)
            {
                addon.AddOrReplace(idString + pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// A matched slot yields its input handles, unioned with its default items when outputs is
        /// true. An unmatched slot with outputs set falls back to the default items: under No they
        /// are returned even if empty, under Yes a lone Null replaces an empty set, and under Maybe
        /// an empty set throws. For example, matched inputs {U} with defaults {U, L} and outputs
        /// give {U, L}.
        /// </summary>
        public IEnumerable<eDentalObject> ConvertInputSlot(int i, ETernary fail = ETernary.Maybe, bool outputs = false)
        {
            // fail selects the answer for a missing or unmatched slot: No gives empty, Yes
            // gives a lone Null, Maybe throws.
            if (_defaults == null)
                return fail switch
                {
                    ETernary.No => Array.Empty<eDentalObject>(),
                    ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                    _ => throw new ArgumentNullException(nameof(_defaults))
                };

            if (_defaults.Length <= i)
                return fail switch
                {
                    ETernary.No => Array.Empty<eDentalObject>(),
                    ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                    _ => throw new ArgumentOutOfRangeException(nameof(i))
                };

            var ds = _defaults[i].DefaultItems.ToArray();

            if (_defaults[i].Matched)
                return outputs
                    ? _defaults[i].Inputs.Select(h => h.Handle).Union(ds)
                    : _defaults[i].Inputs.Select(h => h.Handle);
            if (outputs)
            {
                return fail switch
                {
                    ETernary.No => _defaults[i].DefaultItems,
                    ETernary.Yes => (ds.Any() ? ds : new eDentalObject[] { eDentalObject.Null }),
                    _ =>
                        ds.Any() ? ds : throw new ArgumentException(nameof(i))
                };
            }

            return fail switch
            {
                ETernary.No => Array.Empty<eDentalObject>(),
                ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                _ => throw new ArgumentException(nameof(i))
            };
        }

        /// <summary>
        /// The renderers come from a snapshot of the render list in that list's order, not the
        /// slot's; entries without a renderer are excluded.
        /// </summary>
        public IEnumerable<RendererBase> ConvertInputSlotR(int i, ETernary fail = ETernary.Maybe, bool outputs = false)
        {
            var os = ConvertInputSlot(i, fail, outputs).ToArray();

            var target = App.Current.D3DMain;

            return target.DList.ToArray().Where(pair => os.Contains(pair.Key)).Select(pair => pair.Value).Except([null]);
        }

        /// <summary>
        /// Same as ConvertInputSlot, except that matched slots read InputsWithNull in place of
        /// Inputs.
        /// </summary>
        public IEnumerable<eDentalObject> ConvertInputSlotWithNull(int i, ETernary fail = ETernary.Maybe, bool outputs = false)
        {
            if (_defaults == null)
                return fail switch
                {
                    ETernary.No => Array.Empty<eDentalObject>(),
                    ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                    _ => throw new ArgumentNullException(nameof(_defaults))
                };

            if (_defaults.Length <= i)
                return fail switch
                {
                    ETernary.No => Array.Empty<eDentalObject>(),
                    ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                    _ => throw new ArgumentOutOfRangeException(nameof(i))
                };

            var ds = _defaults[i].DefaultItems.ToArray();

            if (_defaults[i].Matched)
                return outputs
                    ? _defaults[i].InputsWithNull.Select(h => h.Handle).Union(ds)
                    : _defaults[i].InputsWithNull.Select(h => h.Handle);
            if (outputs)
            {
                return fail switch
                {
                    ETernary.No => _defaults[i].DefaultItems,
                    ETernary.Yes => (ds.Any() ? ds : new eDentalObject[] { eDentalObject.Null }),
                    _ =>
                        ds.Any() ? ds : throw new ArgumentException(nameof(i))
                };
            }

            return fail switch
            {
                ETernary.No => Array.Empty<eDentalObject>(),
                ETernary.Yes => new eDentalObject[] { eDentalObject.Null },
                _ => throw new ArgumentException(nameof(i))
            };
        }

        protected IEnumerable<HandleEx> ConvertInputSlotH(int i, ETernary fail = ETernary.Maybe, bool outputs = false)
            => ConvertInputSlot(i, fail, outputs).Select(o => StateMachine.Instance.GetHandleExOf(o));

        /// <summary>
        /// Flattens the inputs of matched slots in slot order; unmatched slots add nothing and
        /// duplicates are kept.
        /// </summary>
        public eDentalObject[] GetAllInputSlotItems()
            => _defaults == null
                ? Array.Empty<eDentalObject>()
                : _defaults.Where(slot => slot.Matched).SelectMany(slot => slot.Inputs).Select(h => h.Handle).ToArray();

        /// <summary>
        /// Gives the first input of slot i, or Null when the slot doesn't exist or isn't matched.
        /// </summary>
        public eDentalObject GetInputSlotItem(int i)
            => _defaults is null || i >= _defaults.Length || !_defaults[i].Matched
                ? eDentalObject.Null
                : _defaults[i].Inputs.Select(h => h.Handle).FirstOrDefault();
        public eDentalObject? GetReference()
        {
            // Due to the introduction of the slot condition (ex: upper jaw only (default) rather than both (to be offered in some cases))
            // for some tools, we are calculating here which jaw(s) should be considered as the 'reference jaw' for each tool.
            // This method is widely used in the tool VMs and in the renderer to determine the main jaw of any selected object by checking
            // if it is upper then consider main jaw is the upper one, if the selected object is lower the main will be the lower jaw.
            // If the slot condition has been modified to include both upper and lower explicitly, then this method will return null, which
            // means that there is not a reference jaw to choose from and each tool should decide on it's own from which jaw the relevant
            // operations should be based on.

            if (UsesBothJaws) return null;

            // A reference exists only when the first slot is matched with exactly one input; for
            // example {UpperJawModel} gives that jaw, while {upper, lower} gives null.
            if (_defaults == null) return null;
            if (_defaults.Length == 0) return null;

            if (!_defaults[0].Matched)
                return null;

            if (_defaults[0].Inputs.Count != 1) return null;

            return _defaults[0].Inputs.ElementAt(0).Handle;
        }

        /// <summary>
        /// With a reference, the result is true when the reference lies on the requested side and
        /// not on the other; for example isUpper true with an upper reference gives true. Without a
        /// reference, any default item of the first slot on that side counts, and no slots gives
        /// false.
        /// </summary>
        public bool MatchSide(bool isUpper)
        {
            var ro = GetReference();
            if (ro is { } r)
                return isUpper == r.IsUpper() && !isUpper == r.IsLower();

            if (_defaults is null) return false;
            if (_defaults.Length == 0) return false;

            return _defaults[0].DefaultItems.Any(item => isUpper == item.IsUpper() && !isUpper == item.IsLower());
        }

        public virtual bool DelaySnapshotSaving => false;
        #endregion

        #region Behavioral Hints

        /// <summary>
        /// hack to make Optional Preview work for some tools with custom predecessors which assume certain things
        /// </summary>
        public virtual bool RequiresGenericUI => false;

        /// <summary>
        /// When false, GetOptionalParametersString skips this tool unless it is the tool doing the
        /// collecting.
        /// </summary>
        public virtual bool SupportsOptionalHistory => false;

        /// <summary>
        /// When true, GetReference always returns null, so the tool picks its jaw itself.
        /// </summary>
        public virtual bool UsesBothJaws => false;

        public virtual string HelpID { get; set; } = string.Empty;

        public virtual bool SuppressOptionalVMs => false;

        /// <summary>
        /// True from the end of a show until the start of a hide; UpdateInInteraction resyncs it
        /// with the internal visibility.
        /// </summary>
        protected bool InInteraction
        {
            get;
            private set;
        }

        /// <summary>
        /// True while visibility changes, state restores and initialization are running; every
        /// setter clears it in a finally block.
        /// </summary>
        protected bool InStateTransition
        {
            get;
            private set;
        }

        #endregion

        #region Behavioral Interface

        public void UpdateInInteraction()
        {
            InInteraction = IntIsVisible.Value;
        }

        protected virtual Task CleanupHistoryDataAsync() => Task.CompletedTask;

        protected virtual Task<bool> ValidateAsync() => Task.FromResult(true);

        public virtual Task SaveMostRecentStateAsync(string evt) => Task.CompletedTask;

        public virtual Task UpdateSkipStateAsync() => Task.CompletedTask;

        #endregion

        #region CAD

        private readonly List<IPropertyByType<bool>> _conditions = [];
        private readonly List<IPropertyByType<bool?>> _conditionsNullable = [];

        /// <summary>
        /// Adding the same property again doesn't duplicate it. The property is made a dependent
        /// source of CanGoNext, which is recomputed at once. The nullable overload below works the
        /// same way.
        /// </summary>
        protected void AddCondition(IPropertyByType<bool> b)
        {
            if (b is null) return;

            _conditions.RemoveAll(x => x == b);

            _conditions.Add(b);

            b.AddDependentProperty(CanGoNext);

            CanGoNext.UpdateSelfAndDependent();
        }

        protected void AddCondition(IPropertyByType<bool?> b)
        {
            if (b is null) return;

            _conditionsNullable.RemoveAll(x => x == b);

            _conditionsNullable.Add(b);

            b.AddDependentProperty(CanGoNext);

            CanGoNext.UpdateSelfAndDependent();
        }

        /// <summary>
        /// Unhooks every condition from CanGoNext before clearing the lists, so removed conditions
        /// no longer trigger it; with no conditions CanGoNext becomes true.
        /// </summary>
        protected void ClearConditions()
        {
            foreach (var b in _conditions)
            {
                b.RemoveDependentProperty(CanGoNext);
            }

            foreach (var b in _conditionsNullable)
            {
                b.RemoveDependentProperty(CanGoNext);
            }

            _conditions.Clear();
            _conditionsNullable.Clear();

            CanGoNext.UpdateSelfAndDependent();
        }

        /// <summary>
        /// Every plain condition must be true, and every nullable one must be true as well (null
        /// counts as false); empty lists give true.
        /// </summary>
        private bool CanGoNextEvaluator() => _conditions.All(b => b.ReadonlyValue) && _conditionsNullable.All(b => b.ReadonlyValue ?? false);

        protected virtual void OnOutputsChange()
        {
        }

        /// <summary>
        /// Overrides should call the base to keep the wizard image and text in step with the slots.
        /// </summary>
        protected virtual void OnInputsChange()
        {
            if (_canSetMediaElements) SetMediaElements();
        }

        #endregion

        #region Drag N'Drop

        /// <summary>
        /// Uses ETernary.No, so an unmatched or out-of-range slot restyles nothing.
        /// </summary>
        public async Task RefreshStyleOnSlotAsync(int slot)
        {
            var reference = GetReference().GetValueOrDefault();

            foreach (var h in ConvertInputSlotH(slot, ETernary.No))
            {
                await RefreshStyleOfAsync(h, reference, slot);
            }
        }

        public virtual Task DragNDropAsync(List<LTSFile> files) => Task.CompletedTask;

        #endregion

        #region Keyboard

        public virtual bool ProcessKey(Windows.System.VirtualKey k, bool ctrl) => false;

        #endregion

        #region Misc

        /// <summary>
        /// IsNested - is needed to indicate whether this vm is a nested vm.
        /// In this case due to possible conditional evaluation problems, some code should be bypassed.
        /// For example: the upperjawonly and lowerjawonly conditioned VMs which
        /// are being reused by ScanBodyModelingViewModel to visualize the scans, should not refresh their slot matches.
        /// </summary>
        public bool IsNested { get; set; }

        /// <summary>
        /// Override to influence pivot point calculation at the last stage of activation
        /// </summary>
        protected virtual Vector3? ToCenterOverride => null;

        /// <summary>
        /// Override to pragmatically probe data that requires class initialization to access
        /// </summary>
        public virtual bool EarlyInit() => false;

        #endregion

        #region Command Interface

        public IRelayCommand ToggleSelfCommand { get; }

        #endregion

        #region Reset Work Type Defaults

        /// <summary>
        /// Re-initializes only the active expands; the tool's own InitializeAsync is not called
        /// here.
        /// </summary>
        public virtual async Task OnReactivatingAfterSettingsAsync()
        {
            foreach (var expand in Expands.Where(expand => expand.Active?.ReadonlyValue ?? true))
            {
                await expand.InitializeAsync();
            }
        }

        #endregion

        #region Navigation Override

        protected static string DefaultPrefix(CtorArgs args) => args.IsDefault ? "Default" : string.Empty;

        public Type NavigateBackToHistory { get; protected set; }

        #endregion

        #region Licensing

        public EAppMode AffineAppMode
        {
            get;
            protected set;
        } = EAppMode.NULL;

        /// <summary>
        /// Returns app when it is the current app mode and def otherwise.
        /// </summary>
        public static EAppMode InAppModeOrDefault(EAppMode app, EAppMode def) => Resources.AppModeProperty.Value == app ? app : def;

        public static bool HasLicenseOf(EAppMode mode)
        {
            // Note the inversion: this returns true for trial and undefined licence
            // states, and in those cases AddLicenseValidation and CheckLicense treat the mode as
            // needing no check.
            return
                App.Current.GetLicenseOf(mode) is ELicense.Trial or ELicense.Undefined;
        }

        /// <summary>
        /// The validator set is static and shared by all tools. A mode that counts as licensed is
        /// never added. Otherwise LicenseProblem is forced on, and the "nolicense_&lt;mode&gt;"
        /// grant is registered with the state machine only when the mode is newly added, because
        /// the update callback sets old only for an existing key.
        /// </summary>
        public void AddLicenseValidation(EAppMode mode)
        {
            if (HasLicenseOf(mode)) return;

            var old = EAppMode.NULL;

            LicenseValidator.AddOrUpdate(mode, true, (k, v) =>
            {
                old = k;
                return true; // unused
            });

            LicenseProblem.Set(true, true);

            if (old != EAppMode.NULL) return;

            StateMachine.Instance.AddGrantOnModification(GetModifier(mode));
        }

        /// <summary>
        /// Does nothing for a mode not in the set; otherwise it unregisters the grant, and
        /// LicenseProblem stays on while any other mode remains flagged by any tool.
        /// </summary>
        public void RemoveLicenseValidation(EAppMode mode)
        {
            if (!LicenseValidator.TryRemove(mode, out _)) return;

            StateMachine.Instance.RemoveGrantOnModification(GetModifier(mode));

            LicenseProblem.Set(!LicenseValidator.IsEmpty, true);
        }

        /// <summary>
        /// Assembles prefix, self text, external texts and suffix. A module-specific prefix or
        /// suffix resource replaces the generic one, and when several exist the last in set
        /// enumeration order wins. The tool's own mode uses the "Self" text and every other flagged
        /// mode the "Ext" text. The set is fetched again for the suffix because the self mode was
        /// removed from the first copy.
        /// </summary>
        private void OnLicenseProblemChanged(bool enforce, bool fromCode, UIPropertyBase<bool> self)
        {
            var modules = GetUnlicensedModules();
            var description = new StringBuilder();

            var prefix = Resources.GetString("Message_BadLicense_Prefix");

            foreach (var module in modules)
            {
                var key = $"Message_Bad{module}License_Prefix";

                if (Resources.HasString(key))
                {
                    prefix = Resources.GetString(key);
                }
            }

            if (!string.IsNullOrWhiteSpace(prefix)) description.Append(prefix);

            if (modules.Contains(AffineAppMode))
            {
                description.Append(Resources.GetString($"Message_Bad{AffineAppMode}License_Self"));
            }

            modules.Remove(AffineAppMode);

            foreach (var module in modules)
            {
                description.Append(Resources.GetString($"Message_Bad{module}License_Ext"));
            }

            modules = GetUnlicensedModules();

            var suffix = Resources.GetString("Message_BadLicense_Suffix");

            foreach (var module in modules)
            {
                var key = $"Message_Bad{module}License_Suffix";

                if (Resources.HasString(key))
                {
                    suffix = Resources.GetString(key);
                }
            }

            if (!string.IsNullOrWhiteSpace(suffix)) description.Append(suffix);

            LicenseProblemDescription.Set(description.ToString());
        }

        /// <summary>
        /// Returns a new snapshot set of the flagged modes, so callers may change it freely.
        /// </summary>
        public static ISet<EAppMode> GetUnlicensedModules() => LicenseValidator.Keys.ToHashSet();

        private static string GetModifier(EAppMode mode) => "nolicense_" + mode;

        /// <summary>
        /// A mode that counts as licensed always passes; otherwise the handle fails when it carries
        /// that mode's "nolicense_" attribute. The overload below tests the state machine itself
        /// instead of one handle.
        /// </summary>
        public static bool CheckLicense(EAppMode mode, HandleEx h)
        {
            if (HasLicenseOf(mode)) return true;

            return !h.TestAttribute(GetModifier(mode));
        }

        public static bool CheckLicense(EAppMode mode)
        {
            if (HasLicenseOf(mode)) return true;

            return !StateMachine.Instance.TestAttribute(GetModifier(mode));
        }

        private static readonly ConcurrentDictionary<EAppMode, bool> LicenseValidator = new();

        private static bool HasLicenseProblem(EAppMode mode, IReadOnlyCollection<HandleEx> hs)
        {
            // Consider only lazy attributes which make use of grant provider restrainers

            return hs.Any(h => !CheckLicense(mode, h));
        }

        /// <summary>
        /// If no term in the state machine fails the check, the mode is cleared at once. Otherwise
        /// the license is fetched again and the same terms re-checked, because a new license can
        /// make HasLicenseOf pass; the mode is then flagged or cleared accordingly.
        /// </summary>
        public async Task ValidateObjectLicensesAsync(EAppMode mode)
        {
            var hs = StateMachine.Instance.EnumerateTerms();

            if (!HasLicenseProblem(mode, hs))
            {
                RemoveLicenseValidation(mode);
                return;
            }

            await App.Current.FetchLicenseOfAsync(mode);

            if (HasLicenseProblem(mode, hs))
            {
                AddLicenseValidation(mode);
            }
            else
            {
                RemoveLicenseValidation(mode);
            }
        }

        #endregion

        #region Static Activation Machinery

        public virtual Task BeforeActivationAsync() => Task.CompletedTask;

        public virtual Task OnReactivationAsync() => Task.CompletedTask; // reactivation is based on saved settings and not optimized for static sub-activations

        public virtual Task OnStaticActivationAsync() => Task.CompletedTask;

        public virtual bool UsesExtendedOptionalActivation() => false;

        protected virtual void OnLeavingStaticActivation()
        {
        }

        public bool IsStaticOrOptionalActivation { get; set; }

        #endregion

        #region Views Machinery

        /// <summary>
        /// The views and zoom found before this tool was shown, which OnHide puts back, and this
        /// tool's own views and zoom, saved on hide and re-applied on the next show.
        /// </summary>
        private Matrix4x4[] _originalViewMs;
        private float? _originalZoom;
        private Matrix4x4[] _VMMs;
        private float? _VMZoom;
        protected D3DApp.EViewProjection? PreferredView;
        protected float? PreferredZoom;

        /// <summary>
        /// Drops the tool's saved views and zoom, so the next show applies null views and the
        /// preferred zoom, if any.
        /// </summary>
        protected void ForgetSettings()
        {
            _VMMs = null;
            _VMZoom = null;
        }

        /// <summary>
        /// Saves the current views and zoom, then applies the tool's own. A preferred zoom is
        /// applied and mirrored on the slider as a percentage (1.5 gives 150), otherwise the slider
        /// goes to 100. A zoom saved from an earlier visit then takes precedence on the target.
        /// Content slider tools are skipped.
        /// </summary>
        private void OnShow()
        {
            if (this is ContentSliderToolViewModel) return;

            var target = App.Current.D3DMain;

            _originalViewMs = target.GetViews();
            _originalZoom = target.GetZoomFactor();

            target.SetViews(_VMMs);

            var vwvm = App.Current.MainViewModel.ViewsWidget.Value;

            if (PreferredZoom.HasValue)
            {
                target.SetZoomFactor(PreferredZoom.Value);
                vwvm.DefaultSliderZoom.Set(100 * PreferredZoom.Value);
            }
            else
            {
                vwvm.DefaultSliderZoom.Set(100);
            }

            if (_VMZoom.HasValue)
            {
                target.SetZoomFactor(_VMZoom.Value);
            }
        }

        /// <summary>
        /// The reverse of OnShow: saves this tool's views and zoom, then restores those found at
        /// show time, keeping the current zoom when none was saved.
        /// </summary>
        public void OnHide() // needs to be public because of GetNestedVMs
        {
            if (this is ContentSliderToolViewModel) return;

            var target = App.Current.D3DMain;

            _VMMs = target.GetViews();
            _VMZoom = target.GetZoomFactor();

            target.SetViews(_originalViewMs);

            if (_originalZoom.HasValue)
            {
                target.SetZoomFactor(_originalZoom.Value);
            }
        }

        /// <summary>
        /// Call derived VM instances when view matters and is to be reset to standard
        /// </summary>
        protected void DerivePreferredViewFromReference(bool alternative = false)
        {
            PreferredView = null;

            var r = GetReference();

            if (r is {} v && v.IsUpper())
            {
                PreferredView = D3DApp.EViewProjection.FrontView;
            }

            if (r is { } w && w.IsLower())
            {
                PreferredView = alternative ? D3DApp.EViewProjection.RightView : D3DApp.EViewProjection.FrontView;
            }
        }

        /// <summary>
        /// Used when tool is placed in static activation
        /// </summary>
        public virtual void ResetToStandardView()
        {
            _originalViewMs = null;
            _originalZoom = null;

            _VMMs = null;
            _VMZoom = null;

            PreferredView = null;
            PreferredZoom = null;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Keeps the type name after the last dot and removes every "VM", case-insensitively; for
        /// example "Dental.CAD.ViewModels.FooVM" gives "Foo".
        /// </summary>
        protected string GetVMPrefix()
        {
            var s = GetType().ToString();
            s = s[(s.LastIndexOf('.') + 1)..];
            s = s.Replace("VM", string.Empty, StringComparison.InvariantCultureIgnoreCase);
            return s;
        }

        #endregion
    }
}
