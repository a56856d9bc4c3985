/*
 * Turns one step description from XML into tool view models and drives their lifecycle while the
 * step is entered, run and left. The constructor gets a view model from a ToolsFactory for every
 * listed tool and adds a few default optional tools. It then splits the non-optional tools by
 * their ExtAutoExec flag into pre-step, wizard and post-step groups. A main view model picked from
 * the visible wizard tools feeds the skip and return flags, and these flags plus the expert-mode
 * setting decide IsHidden. Callers then use the async methods to load history objects, initialize
 * and show, execute the groups, evaluate go-next checks, and hide and deinitialize, one view model
 * at a time.
 */
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.Messages;
using Dental.VisLib.Core;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.CAD.History;
using Dental.Utils.MVVM.ManagedCollections;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Models
{
    /// <summary>
    /// Equality compares the display text, the breadcrumb and the tool id order of the pre, wizard
    /// and post groups; optional tools are not part of it.
    /// </summary>
    public class Step : ViewModelBase, IEquatable<Step>
    {
        /// <summary>
        /// Optional tools from the XML, plus any tools added by ProvideAdvancedTools; they are
        /// shown through ActiveOptionalVMs and are never executed by ExecuteVMs.
        /// </summary>
        private readonly List<ToolViewModelBase> _optional = new ();
        /// <summary>
        /// Non-optional tools that come before the wizard group and run in ExecutePreStepTools,
        /// kept in their XML order.
        /// </summary>
        private readonly List<ToolViewModelBase> _pre = new ();
        /// <summary>
        /// Trailing ExtAutoExec tools that follow the last non-ExtAutoExec tool; they run in
        /// ExecutePostStepTools.
        /// </summary>
        private readonly List<ToolViewModelBase> _post = new ();
        /// <summary>
        /// The run of tools ending with the last non-ExtAutoExec tool, which the user works with;
        /// it is the source of ActiveMainVMs and ActiveMainVMsUI.
        /// </summary>
        private readonly List<ToolViewModelBase> _wizardTools = new();
        /// <summary>
        /// A set, so adding the same delegate twice keeps one entry, and EvaluateChecks runs each
        /// distinct delegate once.
        /// </summary>
        private readonly HashSet<CheckCanGoNextDelegate> _checks = new ();
        /// <summary>
        /// Static, so a single lock guards the check sets of every Step instance.
        /// </summary>
        private static readonly ReaderWriterLockSlim ChecksLock = new ();
        
        #region Static Properties
        /// <summary>
        /// Tool kinds that AlwaysCreateVMs passes to the factory for every step, before the step's
        /// own tools are created.
        /// </summary>
        public static readonly List<ETools> AlwaysCreate = new ()
        {
            ETools.ToggleVisibilityTool,
            ETools.EmptyVisTool,
            ETools.ExpressModeActionChainTool,
            ETools.ModelCropTool,
            ETools.RestoreBackupTool,
            ETools.VisualizationTool,
            ETools.VisualizationTool2,
            ETools.VisualizationTool3
        };
        #endregion

        #region Properties

        public readonly Property<bool> SkipGuidedInteraction;
        public readonly Property<bool> SkipExpertInteraction;
        public readonly Property<bool> CanReturn;
        public readonly Property<bool> IsHidden;
        public readonly Property<bool> WasHidden;
        public readonly Property<XElement> Conditions;
        public readonly List<XMLTool> Tools;
        public readonly UIPropertyC<string> DisplayInformation;
        public readonly Breadcrumb Breadcrumb;
        public readonly UIPropertyC<string> ViewDisplayName;
        public readonly UIPropertyS<bool> HasBeenExecuted;
        public readonly UIPropertyS<bool> IsCurrentStep;

        /// <summary>
        /// Each read filters on ShowIf at that moment and returns a new list, so a caller's loop is
        /// not affected by later visibility changes.
        /// </summary>
        public IReadOnlyCollection<ToolViewModelBase> ActiveOptionalVMs =>
            _optional.Where(o => o.ShowIf.Value).ToList();

        public IReadOnlyCollection<ToolViewModelBase> ActiveMainVMs =>
            _wizardTools.Where(o => o.ShowIf.Value).ToList();

        /// <summary>
        /// Live view of the wizard tools that tracks each tool's ShowIf; its change callback
        /// recomputes the private main view model used by the skip flags.
        /// </summary>
        public FilteredObservableCollection<ToolViewModelBase> ActiveMainVMsUI { get; }
        
        public ContentSliderToolViewModel ContentSlider => ActiveMainVMs.OfType<ContentSliderToolViewModel>().FirstOrDefault();
        
        public IAutoLoad IAutoLoad => ActiveMainVMs.OfType<IAutoLoad>().FirstOrDefault();

        /// <summary>
        /// The single active main VM that is not a ContentSliderVM.
        /// </summary>
        public ToolViewModelBase MainVM => ActiveMainVMs.Where(o => o is not ContentSliderToolViewModel).ReturnIfSingle();

        #endregion


        /// <summary>
        /// The order matters: DisplayInformation must exist before ViewDisplayName derives from it,
        /// the tool groups must be filled before ActiveMainVMsUI copies _wizardTools, and the
        /// breadcrumb registration comes after all properties are built.
        /// </summary>
        public Step(XMLStep step, Breadcrumb bc)
        {
            DisplayInformation = new UIPropertyC<string>(UID(nameof(DisplayInformation)), null, false) { Key = true };
            ViewDisplayName = new UIPropertyC<string>(UID(nameof(ViewDisplayName)),
                UIAutoCompute.Get(DisplayInformation, di =>
                {
                    // The resource key is the display text with a "Step_" prefix, e.g. "Margin" is
                    // looked up as "Step_Margin"; if that gives a blank string, "Margin" itself is
                    // shown.
                    var key = "Step_"+di;
                    
                    var name = Resources.GetString(key);
                    if(string.IsNullOrWhiteSpace(name))
                        name = di;
                    
                    return name;
                }), false);
            Translate(ViewDisplayName);
            HasBeenExecuted = new UIPropertyS<bool>(UID(nameof(HasBeenExecuted)), null);
            IsCurrentStep = new UIPropertyS<bool>(UID(nameof(IsCurrentStep)), null);
            Conditions = new Property<XElement>(new PropertyCA<XElement>(null, step.Conditions));
            Breadcrumb = bc;
            DisplayInformation.Set(step.DisplayInformation);
            HelpID = step.HelpID;
            Tools = step.Tools;

            // The must tools come back as a stack, so popping yields them from the last XML entry
            // to the first.
            var (must, optional) = InstanceMustAndOptionalVMs(step.Tools);
            // Tuple positions map to fields as follows: optional to _optional, the leading must
            // tools to _pre, the wizard run to _wizardTools and the trailing auto tools to _post.
            var (main, subordinatedMains, supporting, noDropTools) = SplitIntoVMs(optional, must);

            _optional.AddRange(main);
            _pre.AddRange(subordinatedMains);
            _post.AddRange(noDropTools);
            _wizardTools.AddRange(supporting);

            var mainVM = new Property<ToolViewModelBase>();

            // Filters on ShowIf.Value and reevaluates when a tool's ShowIf property changes; after
            // each change the non-content-slider entries go through ReturnIfSingle into mainVM.
            ActiveMainVMsUI = new FilteredObservableCollection<ToolViewModelBase>(
                new FilteredObservableCollection<ToolViewModelBase>.CtorArgs(
                    t => t.ShowIf.Value,
                    null,
                    new Func<ToolViewModelBase, IProperty>[] { t => t.ShowIf },
                    null,
                    null,
                    filtered => mainVM.Set(filtered.Where(o => o is not ContentSliderToolViewModel).ReturnIfSingle()),
                    null,
                    false),
                this, 
                new ObservableCollection<ToolViewModelBase>(_wizardTools),
                null,
                null);
            
            // The flag is true only when a main view model exists and its own flag is true; with
            // no main VM the combiner gets null and yields false.
            SkipGuidedInteraction = new Property<bool>(MultiChain.Get(
                () => mainVM,
                () => mainVM.Value?.SkipGuidedInteraction,
                (a, b) => a is { } && b
            ));
            
            SkipExpertInteraction = new Property<bool>(MultiChain.Get(
                () => mainVM,
                () => mainVM.Value?.SkipExpertInteraction,
                (a, b) => a is { } && b
            ));
            
            CanReturn = new Property<bool>(MultiChain.Get(
                () => mainVM,
                () => mainVM.Value?.CanReturn,
                (a, b) => a is { } && b
            ));
            // Recomputed whenever either skip flag or the global expert-mode setting changes; see
            // ComputeIsHidden for the rule.
            IsHidden = new Property<bool>(AutoCompute.Get(
                SkipGuidedInteraction, SkipExpertInteraction, SettingsStoreCAD.ExpertModeProperty,
                ComputeIsHidden
            ));
            WasHidden = new Property<bool>();
            
            // Runs last, so the breadcrumb receives a step whose properties and tool groups are
            // already built.
            bc.RegisterStep(this);
            ConfirmMessage = null;
            TakeHistorySnapShot = step.TakeHistorySnapShot;
        }

        public string GetEnterStepMessage()
        {
            // The key is the display text with a "Step_Enter_" prefix; a missing resource yields
            // an empty string.
            var key = "Step_Enter_"+DisplayInformation.Value;
            
            return Resources.GetStringOrDefault(key, "");
        }

        /// <summary>
        /// Walks the must stack from the last XML tool backwards. Example with XML order P1 manual,
        /// P2 auto, W1 manual, W2 manual, T1 auto: T1 goes to the trailing list; W2 ends the first
        /// loop; W1 joins W2 and P2 ends the second loop; P1 is left for the third loop. This gives
        /// pre [P1, P2], wizard [W1, W2] and post [T1]. With no manual tool, every tool is
        /// trailing.
        /// </summary>
        private static (IEnumerable<ToolViewModelBase> main, IEnumerable<ToolViewModelBase> subordinatedMains, IEnumerable<ToolViewModelBase> supporting, IEnumerable<ToolViewModelBase> subordinatedSupporting) 
            SplitIntoVMs(List<ToolViewModelBase> optional, Stack<ToolViewModelBase> must)
        {
            // Null view models from the factory are dropped here and skipped in every loop below.
            var tools = new List<ToolViewModelBase>(optional.Where(vm => vm is not null));
            List<ToolViewModelBase> supporting = new();
            List<ToolViewModelBase> subordinatedSupporting = new();
            List<ToolViewModelBase> subordinatedMains = new();

            var mainWasFound = false;
            
            // First loop: collects trailing ExtAutoExec tools in XML order until the last manual
            // tool, which starts the wizard run.
            while (must.Count>0 && !mainWasFound)
            {
                var last = must.Pop();
                if (last is null)
                {
                    continue;
                }

                if (last.ExtAutoExec)
                {
                    subordinatedMains.Insert(0, last);
                }
                else
                {
                    mainWasFound = true;
                    subordinatedSupporting.Insert(0, last);
                }
            }

            // Second loop: extends the wizard run backwards over manual tools until an ExtAutoExec
            // tool is reached; that tool becomes the last entry of the leading group.
            var behindTheScenesWasFound = false;

            while (must.Count>0 && !behindTheScenesWasFound)
            {
                var last = must.Pop();
                if (last is null)
                {
                    continue;
                }
                
                if (last.ExtAutoExec)
                {
                    behindTheScenesWasFound = true;
                    supporting.Add(last);
                }
                else
                {
                    subordinatedSupporting.Insert(0, last);
                }
            }

            // Third loop: every remaining tool, auto or manual, is put in front so the leading
            // group keeps its XML order.
            while (must.Count > 0)
            {
                var last = must.Pop();
                if (last is null)
                {
                    continue;
                }
                supporting.Insert(0, last);
            }

            // The tuple elements are positional, so the local list names differ from the tuple's
            // element names; see the mapping at the call site in the constructor.
            return (tools, supporting, subordinatedSupporting, subordinatedMains);
        }

        /// <summary>
        /// Each tool gets a minimal description: optional, not auto-executed, no conditions or
        /// configuration, and one input slot defaulting to "visible".
        /// </summary>
        private void AlwaysCreateVMs(ToolsFactory tm)
        {
            foreach (var i in AlwaysCreate)
            {
                List<InputSlot> slots = [new() { Default = "visible" }];
                var xmlTool = new XMLTool
                {
                    Id = i.ToString(),
                    Optional = true,
                    AutoExec = false,
                    Conditions = null,
                    InputSlots = slots,
                    Output = string.Empty,
                    XMLConfigurations = new List<NumericParameter>(),
                    XMLContentImages = new List<XMLContentImage>(),
                    XMLToolObjects = new List<string>()
                };
                tm.getTool(xmlTool, this);
            }
        }
        
        /// <summary>
        /// Optional tools keep XML order in a list, while must tools go on a stack that
        /// SplitIntoVMs pops from the end.
        /// </summary>
        private (Stack<ToolViewModelBase> must, List<ToolViewModelBase> optional) SplitIntoMustAndOptional(IEnumerable<XMLTool> tools, ToolsFactory tm)
        {
            Stack<ToolViewModelBase> mustVMs = new();
            List<ToolViewModelBase> optTools = new();
            
            foreach (var it in tools)
            {
                var vm = tm.getTool(it, this);
                if (it.Optional)
                {
                    optTools.Add(vm);
                }
                else
                {
                    mustVMs.Push(vm);
                }
            }

            return (mustVMs, optTools);
        }

        /// <summary>
        /// Adds a tool of the given kind to the optional list unless one with that id is already
        /// among the must or optional view models; the new tool gets numSlots input slots that
        /// default to "visible".
        /// </summary>
        private void PatchOptionalTools(Stack<ToolViewModelBase> mustVMs, ETools eTools, List<ToolViewModelBase> optTools, ToolsFactory factory, int numSlots)
        {
            // Any enumerates the stack without popping it, so the later split still sees every
            // must tool.
            if (mustVMs.Any(vm => vm?.Id == eTools))
                return;
            if (optTools.Any(vm => vm?.Id == eTools))
                return;
            
            List<InputSlot> slots = [];
            for (var i = 0; i < numSlots; i++)
            {
                slots.Add(new() { Default = "visible" });
            }

            var xmlTool = new XMLTool
            {
                Id = eTools.ToString(),
                Optional = true,
                AutoExec = false,
                Conditions = null,
                InputSlots = slots,
                Output = string.Empty,
                XMLConfigurations = new List<NumericParameter>(),
                XMLContentImages = new List<XMLContentImage>(),
                XMLToolObjects = new List<string>()
            };
            optTools.Add(factory.getTool(xmlTool, this));
        }

        /// <summary>
        /// Supplies cut, crop and visibility tools when the step does not list them; CutTool is
        /// left out in LIMS and SLIMS app modes.
        /// </summary>
        private void ProvideAdvancedTools(Stack<ToolViewModelBase> must, List<ToolViewModelBase> optional, ToolsFactory tm)
        {
            // A single must tool with SuppressOptionalVMs set prevents all three additions.
            if (must.Any(vm => vm?.SuppressOptionalVMs == true))
                return;

            switch (Resources.AppModeProperty.Value)
            {
                case EAppMode.LIMS:
                case EAppMode.SLIMS:
                    break;
                default:
                    PatchOptionalTools(must, ETools.CutTool, optional, tm, 1);
                    break;
            }

            PatchOptionalTools(must, ETools.ModelCropTool, optional, tm, 1);
            PatchOptionalTools(must, ETools.ToggleVisibilityTool, optional, tm, 1);
        }

        /// <summary>
        /// A single factory serves the always-created tools, the XML tools and the patched tools of
        /// this step.
        /// </summary>
        private (Stack<ToolViewModelBase> must, List<ToolViewModelBase> optional) InstanceMustAndOptionalVMs(IEnumerable<XMLTool> tools)
        {
            var tm = new ToolsFactory();
            AlwaysCreateVMs(tm);

            var (must, optional) = SplitIntoMustAndOptional(tools, tm);

            ProvideAdvancedTools(must, optional, tm);
            return (must, optional);
        }

        /// <summary>
        /// In a stateless core restore nothing is loaded and the step reports success.
        /// </summary>
        public async Task<bool> LoadPersistentCoreObjectsAsync()
        {
            if (HistoryManager.Instance.IsStateLessCoreRestore) return true;

            var status = true;
            foreach (var vm in ActiveOptionalVMs)
            {
                if (!vm.SupportsOptionalHistory)
                {
                    continue;
                }

                // The &= operator evaluates its right side even when status is already false, so
                // the load below still runs after a failed MatchWithDefaults, and the loop breaks
                // afterwards.
                status &= vm.MatchWithDefaults(true); 
                status &= await vm.LoadPersistentCoreObjectsAsync();
                if (!status)
                {
                    break;
                }
            }

            // Main view models load after the optional ones; the first false result ends the loop.
            foreach (var vm in ActiveMainVMs)
            {
                status &= await vm.LoadPersistentCoreObjectsAsync();
                if (!status)
                {
                    break;
                }
            }

            return status;
        }

        public bool DelaySnapshotSaving()
        {
            // Uses & across all active main view models, so the result is true only if each one
            // delays, and true when none is visible.
            return ActiveMainVMs.Aggregate(true, (current, vm) => current & vm.DelaySnapshotSaving);
        }

        /// <summary>
        /// Optional tools with optional history are only told not to save; main view models are
        /// fully set up in order: reset the view, disable saving, initialize, show, then register
        /// back-navigation with StepSequence.
        /// </summary>
        public async Task<bool> InitAndShowAsync()
        {
            var success = true;

            // An exception here ends this loop only; the main view models below are still
            // initialized and the method returns false.
            foreach (var vm in ActiveOptionalVMs)
            {
                if (!vm.SupportsOptionalHistory)
                {
                    continue;
                }

                try
                {
                    await vm.DoNotSavePersistentCoreObjectsAsync();
                }
                catch (Exception e)
                {
                    RunningLog.Instance.WriteLine("{0} *** Exception during attempt to init-show {1}", nameof(InitAndShowAsync), e);
                    success = false;
                    break;
                }
            }

            // An exception leaves the remaining main view models untouched and returns false.
            foreach (var vm in ActiveMainVMs)
            {
                try
                {
                    vm.ResetToStandardView();
                    await vm.DoNotSavePersistentCoreObjectsAsync();
                    await vm.CodeInitializeAsync();
                    await vm.SetIsVisible(true);
                    StepSequence.Instance.RegisterReNavigation(vm.NavigateBackToHistory);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.WriteLine("{0} *** Exception during attempt to init-show {1}", nameof(InitAndShowAsync), e);
                    success = false;
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Hide both optional and main VMs, then de-initialize them
        /// </summary>
        /// <returns>Return <code>false</code> if there was a problem when going out of the Step</returns>
        public async Task<bool> HideAndDeinitAsync(bool cleanupVisualization = false)
        {
            var success = true;
            var target = App.Current.D3DMain;

            // With cleanup requested, every object in the main 3D view is hidden before the view
            // models are deinitialized.
            if (cleanupVisualization)
            {
                await target.ShowHideAllObjectsAsync(false);
            }

            // Union removes duplicates, so a view model in both groups is hidden and deinitialized
            // once; the first exception stops the loop.
            foreach (var vm in ActiveMainVMs.Union(ActiveOptionalVMs))
            {
                try
                {
                    // Expanded parts lose focus before the view model is hidden.
                    foreach (var expand in vm.VisibleExpands)
                        await expand.Focused.SetAsync(false);

                    await vm.SetIsVisible(false);
                    await vm.UninitializeAsync(cleanupVisualization);
                }
                catch (Exception e)
                {
                    RunningLog.Instance.WriteLine("{0} *** Exception during attempt to hide-deinit {1}", nameof(HideAndDeinitAsync), e);
                    success = false;
                    break;
                }
            }

            return success;
        }

        public async Task<bool> CleanupPersistentCoreObjectsAsync()
        {
            var success = true;

            // Same traversal as HideAndDeinitAsync; the first exception stops the cleanup and
            // returns false.
            foreach (var vm in ActiveMainVMs.Union(ActiveOptionalVMs))
            {
                try
                {
                    await vm.CleanupPersistentCoreObjectsAsync();
                            }
                catch (Exception e)
                {
                    RunningLog.Instance.WriteLine("{0} *** Exception during attempt to cleanup {1}", nameof(CleanupPersistentCoreObjectsAsync), e);
                    success = false;
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Pre and post tools are filtered on ShowIf at the time of the call, and the wizard tools
        /// come from ActiveMainVMs.
        /// </summary>
        internal Task<bool> ExecutePreStepTools() => ExecuteVMs(_pre.Where(o => o.ShowIf.Value));
        internal Task<bool> ExecuteWizardTools() => ExecuteVMs(ActiveMainVMs);
        internal Task<bool> ExecutePostStepTools() => ExecuteVMs(_post.Where(o => o.ShowIf.Value));

        /// <summary>
        /// Runs tools one after another; a false result is remembered but the later tools still
        /// run, while an exception stops the loop.
        /// </summary>
        private async Task<bool> ExecuteVMs(IEnumerable<ToolViewModelBase> vms)
        {
            var status = true;

            // Materializes the sequence once so the progress total matches the number of tools
            // actually run.
            var localVMs = vms as ToolViewModelBase[] ?? vms.ToArray();
            // ReSharper disable once ConvertToUsingDeclaration
            using (var progress = new ProgressRegion(localVMs.Length))
            {
                foreach (var tool in localVMs)
                {
                    try {
                        status &= await tool.ExecuteAsync();
                    }catch (Exception e)
                    {
                        RunningLog.Instance.WriteLine("{0} *** Exception during attempt to execute {1}", nameof(ExecuteVMs), e);
                        status = false;
                        break;
                    }
                    // Not reached after an exception, so progress reflects only the tools that
                    // finished.
                    progress.Increment();
                }
            }
            return status;
        }

        /// <summary>
        /// Example: skip-guided true in expert mode with skip-expert false gives false, so the step
        /// is shown to experts; skip-expert true hides it in any mode.
        /// </summary>
        internal static bool ComputeIsHidden(bool skipGuided, bool skipExpert, bool expertModeProperty) => (skipGuided && !expertModeProperty) || skipExpert;

        public string HelpID { get; set; }

        public eDentalObject RefrenceObject { get; private set; }


        public UIMessage ConfirmMessage { get; set;  }

        /// <summary>
        /// Pre and post tools are included whatever their ShowIf state, wizard tools only while
        /// visible; optional tools are left out and duplicates are removed by Union.
        /// </summary>
        public IEnumerable<ToolViewModelBase> GetAllTools()
        {
            return _pre.Union(_post)
                .Union(ActiveMainVMs)
                .Where(t => t is not null)
                .ToList();
        }

        public UIMessage DenyMessage { get; set; }

        public bool TakeHistorySnapShot { get; private set; }

        public bool Equals(Step other)
        {
            var equals = true;

            if (other is null)
                return false;

            // The result is kept for the end; any difference in the tool groups or the snapshot
            // flag returns false first.
            equals = DisplayInformation.Value == other.DisplayInformation.Value && Breadcrumb.IsSame(Breadcrumb, other.Breadcrumb);

            // Tools are compared by Id and position, so the same tools in a different order make
            // the steps unequal.
            if (_pre.Count != other._pre.Count) return false;
            for (var i = 0; i < _pre.Count; i++)
            {
                if (_pre.ElementAt(i).Id != other._pre.ElementAt(i).Id) return false;
            }

            if (_wizardTools.Count != other._wizardTools.Count) return false;
            for (var i = 0; i < _wizardTools.Count; i++)
            {
                if (_wizardTools.ElementAt(i).Id != other._wizardTools.ElementAt(i).Id) return false;
            }

            if (_post.Count != other._post.Count) return false;
            for (var i = 0; i < _post.Count; i++)
            {
                if (_post.ElementAt(i).Id != other._post.ElementAt(i).Id) return false;
            }

            if (TakeHistorySnapShot != other.TakeHistorySnapShot) return false;

            return equals;
        }

        internal void ConfirmGoToNextStep(UIMessage action)
        {
            ConfirmMessage = action;
        }

        /// <summary>
        /// A deny sets the confirm message as well, so both properties hold the same message
        /// afterwards.
        /// </summary>
        internal void DenyGoToNextStep(UIMessage action)
        {
            ConfirmGoToNextStep(action);
            DenyMessage = action;
        }


        /// <summary>
        /// Takes the static write lock, so adds and removes on all steps are serialized.
        /// </summary>
        public void AddCheck (CheckCanGoNextDelegate d)
        {
            try
            {
                ChecksLock.EnterWriteLock();
                _checks.Add(d);
            }
            finally
            {
                 ChecksLock.ExitWriteLock();

            }
        }
        /// <summary>
        /// Removing a delegate that is not in the set changes nothing.
        /// </summary>
        public void RemoveCheck (CheckCanGoNextDelegate d)
        {
            try
            {
                ChecksLock.EnterWriteLock();
           _checks.Remove(d);
            }
            finally
            {
                ChecksLock.ExitWriteLock();

            }
        }

        public async Task<bool> EvaluateChecks()
        {
            CheckCanGoNextDelegate[] checks;
            try
            {
                // The checks are copied under the lock and run after it is released: they await,
                // may resume on another thread, and may add or remove checks.
                ChecksLock.EnterReadLock();
                checks = _checks.ToArray();
            }
            finally
            {
                ChecksLock.ExitReadLock();
            }

            var result = true;

            // The checking-conditions message stays up until the method returns.
            using var message = new RegionByResource("Message_CheckingConditions");

            // Checks run in set order, which a HashSet does not guarantee; the first false result
            // stops the rest, and an empty set yields true.
            foreach (var check in checks)
            {
                result &= await check.Invoke();
                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Awaits each visible main view model in turn, so updates never overlap.
        /// </summary>
        public async Task UpdateSkipStateAsync()
        {
            foreach (var vm in ActiveMainVMs)
                await vm.UpdateSkipStateAsync();
        }
        
    }
}
