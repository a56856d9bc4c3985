/*
 * Drives the ordered sequence of module steps, tracking the current position as an index into the
 * step list and keeping HistoryManager, the main view model and the breadcrumb flags in line with
 * it. Forward moves (GotoNextStepAsync, then GoNextAsync) run the leaving step's checks and tools,
 * advance the index to the next step whose conditions pass, and let MoveSequenceToAsync load, save
 * and show the new step, looping past hidden steps. Backward moves, re-navigation and startup with
 * existing history go through RestoreAsync, which reloads saved core and tool state under a static
 * restore flag. Most members need a non-empty list set through SetSteps first, because CurrentStep
 * throws on an empty list. At the end of the list the sequence either returns to project selection
 * or archives history and calls AppLifetime.EmergencyTermination.
 */
using Dental.CAD.History;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM;
using Dental.Utils.Messages;
using Dental.Utils.License;
using Dental.VisLib.Core;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Application3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Manager
{
    [Dental.Utils.Core.Singleton]
    public partial class StepSequence
    {
        /// <summary>
        /// True when there is more than one step, or when the license is not ELicense.One and the
        /// loaded module is restartable.
        /// </summary>
        public readonly Property<bool> NavigationFunctionality;

        #region ModuleSteps Support
        /// <summary>
        /// Static lock and flag shared by every restore: _isRestoring is checked and set under Lock
        /// so a RestoreAsync started while one is running returns at once, and MoveSequenceToAsync
        /// reads it to decide whether pre-step tools run.
        /// </summary>
        private static readonly object Lock = new object();
        private static bool _isRestoring;

        /// <summary>
        /// May point at a step whose conditions fail, because CurrentStep resolves it forward to
        /// the first visible step at or after it.
        /// </summary>
        private int _stepIndex;
        private bool _inStepping;
        private readonly List<Step> _moduleSteps = new List<Step>();
        /// <summary>
        /// Incremented by SetSteps on every call, so observers see a change even when the new list
        /// has the same count or contents.
        /// </summary>
        public readonly Property<int> ModuleStepsVersion = new Property<int>();

        private StepSequence()
        {
            // Registered below as a dependent of AppLicenseProperty so a license change updates
            // it; InitAsync refreshes it as well, since the step count is part of the expression.
            NavigationFunctionality = new Property<bool>(AutoCompute.Get(()
                => _moduleSteps.Count > 1 || (Resources.AppLicenseProperty.Value.ActualLicense.Value != ELicense.One && App.Current.XMLModule?.Restartable == true)));
            Resources.AppLicenseProperty.AddDependentProperty(NavigationFunctionality);
        }

        public IReadOnlyList<Step> ModuleSteps => _moduleSteps;

        public MainViewModel MainViewModel => App.Current.MainViewModel;

        public void SetSteps(IReadOnlyList<Step> steps)
        {
            // Clearing first means a null argument leaves an empty sequence rather than the old
            // steps.
            this._moduleSteps.Clear();
            if (null != steps)
            {
                this._moduleSteps.AddRange(steps);
            }

            this.ModuleStepsVersion.Set(this.ModuleStepsVersion.Value + 1);
        }

        #endregion

        private class Nested
        {
            /// <summary>
            /// Created by the static constructor of this nested class on first access to Instance,
            /// so the private constructor runs once.
            /// </summary>
            internal static readonly StepSequence SingletonInstance;

            static Nested()
            {
                SingletonInstance = new StepSequence();
            }
        }
    }

    public partial class StepSequence
    {
        public static StepSequence Instance => Nested.SingletonInstance;

        public async Task<bool> InitAsync()
        {
            // Starts from the first step; NavigationFunctionality is refreshed because the step
            // count it reads may have changed through SetSteps.
            _stepIndex = 0;
            NavigationFunctionality.UpdateSelfAndDependent();

            bool success = true;
            // Empty history means the first visible step is entered with history writing on and
            // hidden leading steps are then skipped; with history present GoLast restores the last
            // executed step. The &= operator does not short-circuit, so the second call runs even
            // when the first failed.
            if (HistoryManager.Instance.History.Count == 0)
            {
                StateMachine.Instance.Reset();
                success &= await MoveSequenceToAsync(true);
                success &= await MoveForwardIfNecessaryAsync();
            }
            else
            {
                success &= await GoLast();
            }

            return success;
        }

        public Task<bool> RestoreAsync(Step step)
        {
            if (null == step)
            {
                return Task.FromResult(false);
            }

            // A step with no stored history record cannot be restored and yields false after
            // logging.
            ToolHistoryItem item = HistoryManager.Instance.GetHistoryStoreInformationFrom(step);
            if (item != null)
            {
                return RestoreAsync(item.HistoryFileIndex, item.IsStart, step);
            }

            RunningLog.Instance.WriteLine($"{nameof(RestoreAsync)} *** Cannot find information for step {step}");
            return Task.FromResult(false);
        }

        public async Task<bool> RestoreAsync(int historyId, bool isStart, Step step)
        {
            HistoryManager hm = HistoryManager.Instance;

            // NEVER. In the first step, nothing to be restored.
            if (historyId == 0)
            {
                return true;
            }

            // Screenshots are denied before the re-entry check, so a rejected concurrent call
            // still denies them.
            App.Current.D3DMain.DenyScreenshots();

            // Check-and-set under the lock: a second restore while one is running reports success
            // without doing anything.
            lock (Lock)
            {
                if (_isRestoring)
                {
                    return true;
                }
                _isRestoring = true;
            }

            // While HistoryManager is marked restoring, MoveSequenceToAsync skips loading
            // persistent core objects; the optional tool is closed and the focused tab reset
            // before the step changes.
            hm.SetRestoring();
            await MainViewModel.ToggleOptionalToolAsync(null);
            await MainViewModel.ResetFocusedTabAsync();

            bool failure = false;
            try
            {
                using (new RegionByResource("MessageHistoryItem_Load"))
                {
                    // Order matters here: the old step is hidden while _stepIndex still points at
                    // it, core state is restored, MoveSequenceToAsync then switches to the target
                    // with history writing off, and tool state is restored last.
                    await hm.ShouldReloadCoreAsync(historyId);
                    // With a stateless core restore the old step stays shown, and
                    // MoveSequenceToAsync also skips InitAndShowAsync.
                    if (!hm.IsStateLessCoreRestore)
                    {
                        await CurrentStep.HideAndDeinitAsync(true);
                    }

                    failure |= !await hm.RestoreCoreStateAsync(step: step, historyId, isStart);
                    hm.AfterRestore();

                    // This must always be visible.
                    MainViewModel.WizardVisible.Set(true);
                    // The || short-circuits, so after a failed core restore the sequence is not
                    // moved and tool state is not restored.
                    failure = failure || !await MoveSequenceToAsync(step, history: false, isStart);

                    failure = failure || !await hm.RestoreToolStateAsync(step, historyId, isStart);
                    // Selects the first optional view model that is visible after the restore, or
                    // null when none is.
                    await MainViewModel.OptionalVM.SetAsync(MainViewModel.OptionalVMs.FirstOrDefault(f => f.ExtIsVisible.Value));
                    if (failure)
                    {
                        await CurrentStep.HideAndDeinitAsync(false);
                    }
                }
            }
            finally
            {
                // Both restoring flags are cleared even when a step above throws, so later
                // restores are not blocked.
                hm.ResetRestoring();

                lock (Lock)
                {
                    _isRestoring = false;
                }
            }

            if (failure)
            {
                MainViewModel.InformationDialogByResourcesNoWait("CoreRestorationFailure_Title", "CoreRestorationFailure_Text", new DialogID(1));
            }

            // Queued re-navigation runs only after success and after _isRestoring was cleared,
            // since ReNavigateAsync calls RestoreAsync again.
            if (!failure)
            {
                await ReNavigateAsync();
            }

            return !failure;
        }

        /// <summary>
        /// Flattens the module into one list: breadcrumbs in order, each breadcrumb's steps in
        /// order, with all steps of one breadcrumb sharing a single Breadcrumb instance.
        /// </summary>
        internal static List<Step> GetStepSequenceListFrom(XMLModule module)
        {
            List<Step> steps = new List<Step>();

            foreach (XMLBreadcrumb xmlBreadcrumb in module.Breadcrumbs)
            {
                Breadcrumb breadcrumb = new Breadcrumb(xmlBreadcrumb);
                foreach (XMLStep step in xmlBreadcrumb.Steps)
                {
                    Step stepVM = new Step(step, breadcrumb);
                    steps.Add(stepVM);
                }
            }

            return steps;
        }

        private Step LastExecutedStep()
        {
            // Takes a snapshot of the history and finds its latest step entry belonging to this
            // module; without one it falls back to the first step, which throws on an empty list.
            HistoryItem temp = HistoryManager.Instance.History
                                        .ToList()
                                        .LastOrDefault(o => o is StepHistoryItem so && _moduleSteps.Contains(so.Step));

            var step = temp != null ? (temp as StepHistoryItem).Step : _moduleSteps.First();
            return step;
        }

        private Step ElemantAt(int currentStepIndex, int direction)
            => ElemantAt(currentStepIndex, direction, out int _);

        /// <summary>
        /// Returns the step at or next to currentStepIndex whose own and breadcrumb conditions
        /// pass. A nonzero direction first moves one place by its sign; zero examines the given
        /// index itself. The resulting index is clamped to the last step.
        /// </summary>
        private Step ElemantAt(int currentStepIndex, int direction, out int nextStepIndex)
        {
            if (direction != 0)
            {
                // First: Update index
                currentStepIndex += direction > 0 ? 1 : -1;
            }

            // Second Check if there are available steps
            if (_moduleSteps.Count == 0 || currentStepIndex < 0)
            {
                // Only an empty list or a negative index throws; an index past the end is accepted
                // and clamped, e.g. three steps at index 2 with direction +1 reach index 3 and
                // return step 2.
                throw new ArgumentException("no element in steps");
            }

            // Third: Take next available step or compute the next valid index and step
            if (direction != 0)
            {
                // The forward scan stops at the end of the list; the backward scan stops at index
                // 0 without evaluating it, so step 0 is the fallback going back. Example: from
                // index 2 going back, index becomes 1; if step 1 fails its conditions, index
                // becomes 0 and step 0 is returned.
                while (direction > 0 && currentStepIndex < _moduleSteps.Count || direction < 0 && currentStepIndex > 0)
                {
                    Step step = _moduleSteps[currentStepIndex];
                    bool show = Caml.CamlConditions.Evaluate(step.Breadcrumb.Conditions.Value)
                             && Caml.CamlConditions.Evaluate(step.Conditions.Value);
                    if (show)
                    {
                        break;
                    }

                    currentStepIndex += Math.Sign(direction);
                }
            }
            else
            {
                // Direction 0 scans forward starting at the current index, which is how
                // CurrentStep passes over steps whose conditions fail.
                while (currentStepIndex < _moduleSteps.Count)
                {
                    Step step = _moduleSteps[currentStepIndex];
                    bool show = Caml.CamlConditions.Evaluate(step.Breadcrumb.Conditions.Value)
                             && Caml.CamlConditions.Evaluate(step.Conditions.Value);
                    if (show)
                    {
                        break;
                    }

                    currentStepIndex++;
                }
            }

            // He have to compute the index of the best step.
            nextStepIndex = Math.Min(_moduleSteps.Count - 1, currentStepIndex);

            // Fourth: return the computed step.
            return _moduleSteps[nextStepIndex];
        }

        /// <summary>
        /// Yields the visible steps with an index below stepIndex. Conditions are evaluated during
        /// enumeration, so callers needing a fixed set must materialize it, as MoveSequenceToAsync
        /// does with ToArray.
        /// </summary>
        public IEnumerable<Step> StepsBefore(int stepIndex)
        {
            for (int index = 0; index < _moduleSteps.Count; ++index)
            {
                Step step = _moduleSteps[index];
                if (index >= stepIndex)
                {
                    yield break;
                }

                bool show = Caml.CamlConditions.Evaluate(step.Breadcrumb.Conditions.Value)
                         && Caml.CamlConditions.Evaluate(step.Conditions.Value);
                if (show)
                {
                    yield return step;
                }
            }
        }

        internal async Task GoBackAsync()
        {
            // We have to find the previous step.
            Step step = null;
            // Walks back for the nearest visible earlier step that has active main view models and
            // is not hidden after its skip state is refreshed; each rejected candidate lowers
            // index by one and the search repeats from there.
            int index = _stepIndex;
            while (index >= 1)
            {
                step = ElemantAt(index, -1);
                if (step.ActiveMainVMs.Count == 0)
                {
                    index--;
                    continue;
                }

                await step.UpdateSkipStateAsync();
                if (!step.IsHidden.Value)
                {
                    break;
                }

                index--;
            }

            // Index 0 means no candidate was accepted, so nothing is restored; at index 1
            // ElemantAt can still return step 0, which is restored when it passes the checks.
            if (index < 1)
            {
                return;
            }

            using (new RegionByResource("MessageBusyWidget_LoadStep", step?.ViewDisplayName.Value))
            {
                // Going back restores saved history rather than running tools in reverse;
                // RestoreAsync returns false for a step without a stored record.
                await this.RestoreAsync(step);
            }
        }

        /// <summary>
        /// This function should be the right function at start if a module should be displayed. 
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GoLast()
        {
            // Restores the last executed step and skips forward if it is now hidden; without a
            // stored record nothing is restored and the result is still true.
            Step step = LastExecutedStep();

            ToolHistoryItem toolItem = HistoryManager.Instance.GetHistoryStoreInformationFrom(step);
            if (toolItem != null)
            {
                bool success = await RestoreAsync(toolItem.HistoryFileIndex, toolItem.IsStart, step);
                if (success)
                {
                    success &= await MoveForwardIfNecessaryAsync();
                }
                return success;
            }

            return true;
        }

        /// <summary>
        /// Enters the step at _stepIndex. writeHistoryState false is the restore path: earlier
        /// steps get their skip state refreshed and no core state is saved. DelaySnapshotSaving
        /// moves the save from before the pre-step tools to after InitAndShowAsync; pre-step tools
        /// need isStart true.
        /// </summary>
        private async Task<bool> MoveSequenceToAsync(bool writeHistoryState, bool isStart = true)
        {
            HistoryManager hm = HistoryManager.Instance;

            using (new D3DApp.LimitInteractionRegion())
            {
                // step and nextStep both resolve ElemantAt(_stepIndex, 0), so they are the same
                // step; the busy message combines its name with its enter message.
                Step step = CurrentStep;
                Step[] stepsBefore = StepsBefore(this._stepIndex).ToArray();

                string message = Resources.GetString("MessageBusyWidget_LoadStep", step.ViewDisplayName.Value);
                Step nextStep = this.ElemantAt(this._stepIndex, 0);
                string additionalMessage = nextStep.GetEnterStepMessage();
                nextStep.Breadcrumb.IsCurrentStep.Set(true);
                if (!string.IsNullOrWhiteSpace(additionalMessage))
                {
                    message = $"{message} - {additionalMessage}";
                }

                if (false == writeHistoryState)
                {
                    // Skip state may be changed due to other inits.
                    foreach (Step prevStep in stepsBefore)
                    {
                        await prevStep.UpdateSkipStateAsync();
                    }
                }

                // Rebuilds the executed, current and was-hidden flags before loading, so the
                // breadcrumb shows the new position during the busy region.
                this.UpdateBreadCrumb(step);

                bool status = true;
                using (new BusyMessage.Region(message))
                {
                    bool delaySnapshotSaving = step.DelaySnapshotSaving();

                    // During a restore, RestoreAsync has already restored core state before
                    // calling this, so persistent core objects are not loaded here.
                    if (!hm.IsRestoring) status &= await step.LoadPersistentCoreObjectsAsync();
                    if (status && !delaySnapshotSaving) await StepSequence.SaveCoreStateAsync(writeHistoryState, isStart, step);

                    if (status & isStart) // if not start we cannot execute pre tools.
                    {
                        bool runTools;
                        lock (Lock)
                        {
                            // This is needed to undo steps, i.e. if a tool should be reloaded it has to be done here
                            // not at the Save State above. Do this only if the future step will be the same step, i.e.
                            // if go back (undo) one step
                            runTools = !_isRestoring || !delaySnapshotSaving;
                        }
                        if (runTools) status &= await step.ExecutePreStepTools();
                    }
                    // The main view model's current step is set whether or not the earlier calls
                    // succeeded.
                    await MainViewModel.CurrentStep.SetAsync(step);

                    // With a stateless core restore the step is not initialized or shown here.
                    if (status && !hm.IsStateLessCoreRestore) status &= await step.InitAndShowAsync();
                    if (status & delaySnapshotSaving) await StepSequence.SaveCoreStateAsync(writeHistoryState, isStart, step);
                }

                return status;
            }
        }

        /// <summary>
        /// Does nothing when history writing is off; otherwise it waits for saving to complete
        /// before the caller continues.
        /// </summary>
        private static async Task SaveCoreStateAsync(bool writeHistoryState, bool isStart, Step step)
        {
            if (writeHistoryState)
            {
                await HistoryManager.Instance.SaveCoreStateAsync(step, step.TakeHistorySnapShot, isStart);
                await HistoryManager.WaitUntilSavingCompletedAsync();
            }
        }

        private Task<bool> MoveSequenceToAsync(Step step, bool history, bool isStart = true)
        {
            // A step not found in the list maps to index 0, see GetStepIndex.
            this._stepIndex = this.GetStepIndex(step);
            return this.MoveSequenceToAsync(history, isStart);
        }

        /// <summary>
        /// First index whose step Equals the argument, or 0 when none matches.
        /// </summary>
        private int GetStepIndex(Step step)
        {
            var index = 0;
            foreach ( var s in _moduleSteps )
            {
                if (s.Equals(step))
                {
                    return index;
                }
                index++;
            }
            return 0;
        }

        /// <summary>
        /// Derives breadcrumb flags from HistoryManager. WasHidden marks steps up to and including
        /// the last executed one that were not executed; every later step gets false. Example:
        /// steps A, B, C, D with A and C executed give false, true, false, false. With no executed
        /// step the toggle never fires and all get true.
        /// </summary>
        public void UpdateBreadCrumb(Step step)
        {
            // Clears every current flag, including the breadcrumb flag MoveSequenceToAsync set
            // just before; the last two lines set them again for the given step.
            this.ResetBreadcrumb();
            Step lastExecutedStep = null;

            foreach (Step s in _moduleSteps)
            {
                if (HistoryManager.Instance.HasBeenExecuted(s))
                {
                    s.Breadcrumb.HasBeenExecuted.Set(true);
                    s.HasBeenExecuted.Set(true);
                    s.Breadcrumb.IsCurrentStep.Set(false);
                    s.IsCurrentStep.Set(false);
                    lastExecutedStep = s;
                }
            }

            bool wasHidden = false;

            foreach (Step s in _moduleSteps)
            {
                if (!wasHidden)
                {
                    s.WasHidden.Set(!s.HasBeenExecuted.Value);
                }
                else
                {
                    s.WasHidden.Set(false);
                }

                if (lastExecutedStep == s)
                {
                    wasHidden = !wasHidden;
                }
            }

            // The given step is marked current even when it has also been executed.
            step.IsCurrentStep.Set(true);
            step.Breadcrumb.IsCurrentStep.Set(true);
        }

        private void ResetBreadcrumb()
        {
            foreach (Step s in _moduleSteps)
            {
                s.HasBeenExecuted.Set(false);
                s.IsCurrentStep.Set(false);
                s.WasHidden.Set(false);
                s.Breadcrumb.HasBeenExecuted.Set(false);
                s.Breadcrumb.IsCurrentStep.Set(false);
            }
        }

        /// <summary>
        /// Raw index check that ignores step conditions, unlike NextStep.
        /// </summary>
        internal bool HasNextStep => _stepIndex + 1 < _moduleSteps.Count;

        /// <summary>
        /// First visible step at or after _stepIndex, or the last step when none is; throws on an
        /// empty list.
        /// </summary>
        public Step CurrentStep => ElemantAt(_stepIndex, 0);

        /// <summary>
        /// Name of the next visible step; at the end of the list it is the last step's name.
        /// </summary>
        public string NextStep => ElemantAt(this._stepIndex, 1).ViewDisplayName.Value;

        public IEnumerable<ToolViewModelBase> GetAllToolsOfSequence() => ModuleSteps.SelectMany(s => s.GetAllTools());

        public IEnumerable<ToolViewModelBase> GetActiveOptionalVMs() => CurrentStep?.ActiveOptionalVMs ?? Array.Empty<ToolViewModelBase>();

        #region Re-Navigation
        /// <summary>
        /// Types of main view models to jump back to; ReNavigateAsync uses only the most recently
        /// queued entry.
        /// </summary>
        private readonly System.Collections.Generic.Queue<System.Type> _reNavigation = new System.Collections.Generic.Queue<System.Type>();

        public void RegisterReNavigation(System.Type t)
        {
            if (null == t)
            {
                return;
            }
            this._reNavigation.Enqueue(t);
        }

        private async Task ReNavigateAsync()
        {
            // With the feature off or no history folder the queue is left untouched, so its
            // entries wait for a later call.
            if (FeatureManager.BreadcrumbNavigationFeature.Value && HistoryManager.Instance.HasHistoryFolder)
            {
                System.Type t = null;
                // Drains the queue keeping the last entry. Example: a queue of A then B restores
                // steps whose MainVM is a B and discards A.
                while (this._reNavigation.TryDequeue(out System.Type lt))
                {
                    t = lt;
                }
                if (null == t)
                {
                    return;
                }

                // Every matching step is restored in list order, not only the first.
                foreach (Step s in _moduleSteps)
                {
                    if (t.IsInstanceOfType(s.MainVM))
                    {
                        await this.RestoreAsync(s);
                    }
                }
            }
        }
        #endregion
    }

    public partial class StepSequence
    {
        #region Logic
        /// <summary>
        /// Raised in GoNextAsync after a confirmation dialog, carrying the decision after any
        /// inversion by DenyMessage.
        /// </summary>
        public static readonly AsyncEventHandler<UIConfirmationMessage> UIConfirmationEvent = new AsyncEventHandler<UIConfirmationMessage>();

        /// <summary>
        /// Leaves the current step and enters the next visible one, looping past steps without
        /// active main view models or that are hidden. Returns false only when a tool, hide,
        /// cleanup or the move fails; a user cancel or failed check returns true with the step
        /// unchanged, so GotoNextStepAsync shows no failure dialog for it.
        /// </summary>
        private async Task<bool> GoNextAsync()
        {
            var status = true;
            HistoryManager hm = HistoryManager.Instance;

            await MainViewModel.ResetFocusedTabAsync();

            // Re-entry guard. A nested or concurrent call returns true while a step change is
            // already running, and leaves the flag alone. The running call clears it in finally on
            // every exit path.
            if (_inStepping)
            {
                return status;
            }

            _inStepping = true;

            try
            {
                while (true)
                {
                    Step step = CurrentStep;

                    // A step with a confirm message asks the user instead of running its checks;
                    // when it also has a deny message the answer is inverted, so confirming keeps
                    // the user on the step.
                    if (null != step.ConfirmMessage?.Message)
                    {
                        bool confirmGoToNextStep = await Dental.CAD.ViewModels.MainViewModel.ConfirmationDialog(step.ConfirmMessage.Title, step.ConfirmMessage.Message, new DialogID(1));
                        if (null != step.DenyMessage?.Message)
                        {
                            confirmGoToNextStep = !confirmGoToNextStep;
                        }

                        await UIConfirmationEvent.InvokeAsync(new UIConfirmationMessage { GotoNextStep = confirmGoToNextStep });

                        if (!confirmGoToNextStep)
                        {
                            return status;
                        }
                    }
                    else
                    {
                        if (!await step.EvaluateChecks())
                        {
                            return status;
                        }
                    }

                    // When history already holds steps after this one, the user must confirm
                    // deleting them; declining abandons the step change, accepting calls
                    // RewriteFuture.
                    if (hm.HasFutureSteps(step))
                    {
                        if (!await Dental.CAD.ViewModels.MainViewModel.ConfirmationDialog(Resources.GetString("HistoryDeleteTitle"), Resources.GetString("HistoryDeleteDescription"), new DialogID(2)))
                        {
                            return status;
                        }

                        hm.RewriteFuture();
                    }

                    string message = Resources.GetString("MessageBusyWidget_LoadStep", this.NextStep);
                    // This lookup only feeds the busy message; the index is computed again below
                    // after the tools ran, so conditions are evaluated on the state they leave.
                    Step nextStep = this.ElemantAt(this._stepIndex, 1, out int nextStepIndex);
                    string additionalMessage = nextStep.GetEnterStepMessage();
                    if (!string.IsNullOrWhiteSpace(additionalMessage))
                    {
                        message = $"{message} - {additionalMessage}";
                    }

                    using (new BusyMessage.Region(message))
                    {
                        // CleanActionsWhenGoingNextFor runs with false before and with true after
                        // the leaving step's tools.
                        await hm.CleanActionsWhenGoingNextFor(step, false);
                        // The && chain stops at the first failing call, e.g. a failed wizard tool
                        // skips post-step tools, hide and cleanup; the method then returns false
                        // before the index moves.
                        status &= await step.ExecuteWizardTools()
                               && await step.ExecutePostStepTools()
                               && await step.HideAndDeinitAsync(true)
                               && await step.CleanupPersistentCoreObjectsAsync();
                        if (!status)
                        {
                            return false;
                        }
                        await hm.CleanActionsWhenGoingNextFor(step, true);

                        this.ElemantAt(this._stepIndex, 1, out nextStepIndex);
                        this._stepIndex = nextStepIndex;
                        // Enters the new step with history writing on, so its core state is saved.
                        status &= await this.MoveSequenceToAsync(writeHistoryState: true);

                        App.Current.D3DMain.RequestUpdate();

                        // Screenshots are saved for licenses other than ELicense.One, and only
                        // when a project folder is set.
                        if (Resources.AppLicense != ELicense.One && DataStorage.ProjectFolder.Value != null)
                        {
                            await hm.SaveScreenshotAsync();
                        }
                    }

                    if (!status)
                    {
                        break;
                    }

                    // A step without active main view models is passed by running the loop again,
                    // which applies its confirm or check logic and tools like any other step.
                    if (CurrentStep.ActiveMainVMs.Count == 0)
                    {
                        continue;
                    }

                    await CurrentStep.UpdateSkipStateAsync();
                    if (!CurrentStep.IsHidden.Value)
                    {
                        break;
                    }
                }

                // Runs after a break on failure as well, so the breadcrumb reflects whichever step
                // is current then.
                this.UpdateBreadCrumb(CurrentStep);
            }
            finally
            {
                _inStepping = false;
            }

            return status;
        }

        /// <summary>
        /// This function cannot write History. Since History has been written in SetProjectFolder
        /// and History folder exists, project folder exists. Hence, no problem.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> MoveForwardIfNecessaryAsync()
        {
            // Skips forward only when the current step is hidden after its skip state is
            // refreshed; a visible step leaves the sequence where it is.
            var step = CurrentStep;
            if (null == step)
            {
                return true;
            }

            await step.UpdateSkipStateAsync();
            if (!step.IsHidden.Value)
            {
                return true;
            }

            return await GoNextAsync();
        }
        #endregion
    }

    public partial class StepSequence
    {
        #region Transitions
        /// <summary>
        /// With a further step in the list this delegates to GoNextAsync, shows a failure dialog on
        /// false and runs queued re-navigation on true. At the end of the list the product is
        /// finished instead, ending in EmergencyTermination; false is returned if that call comes
        /// back.
        /// </summary>
        public async Task<bool> GotoNextStepAsync()
        {
            if (HasNextStep)
            {
                bool result = await this.GoNextAsync();

                if (!result)
                {
                    await MainViewModel.InformationDialogByResources("VMExecFailure_Title", "VMExecFailure_Description", new DialogID(1));
                }

                if (result)
                {
                    await ReNavigateAsync();
                }

                return result;
            }

            // Product Finishing
            bool fromManager = App.Current.StartFile != null;
            // A module started from a start file is not restartable even when marked so.
            bool restartable = App.Current.XMLModule.Restartable == true && !fromManager;

            // Licenses other than ELicense.One return to project selection when restartable and
            // otherwise archive history; ELicense.One returns only when restartable with the
            // history feature on, and when restartable without it runs the current step's wizard
            // and post tools, ignoring their results.
            if (Resources.AppLicense != ELicense.One)
            {
                if (restartable)
                {
                    return await ToProjectSelectionAsync(completeStep: true);
                }

                await FinalizeHistory();
            }
            else
            {
                if (restartable)
                {
                    if (FeatureManager.HistoryFeature.Value)
                    {
                        return await ToProjectSelectionAsync(completeStep: true);
                    }
                    else
                    {
                        // We have to finalize the step.
                        Step step = CurrentStep;
                        await step.ExecuteWizardTools();
                        await step.ExecutePostStepTools();
                    }
                }
            }

            // Silent history: remove the overridden history folder if it lies in the temporary folder
            if (App.Current.XMLModule.SilentHistory == true)
            {
                LTSFolder tmp = await DataStorage.TemporaryFolder.GetLTSAsync();
                LTSFolder overriddenHistoryFolder = DataStorage.OverriddenHistoryFolder.Value;
                if (tmp != null && overriddenHistoryFolder != null)
                {
                    // Case-insensitive substring test: the folder is deleted when the temporary
                    // folder path appears anywhere in its path.
                    if (overriddenHistoryFolder.Path.IndexOf(tmp.Path, System.StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        await overriddenHistoryFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                }
            }

            // Fall Back Finally : Hard Kill Application
            AppLifetime.EmergencyTermination();

            return false;
        }

        /// <summary>
        /// Leaves the module and shows the history selection page. completeStep true runs the
        /// step's wizard and post tools and archives history; false first saves the active view
        /// model's most recent state when history is on. A failing tool, hide or cleanup returns
        /// false before any application state is reset.
        /// </summary>
        public async Task<bool> ToProjectSelectionAsync(bool completeStep = false)
        {
            // Fires always. Be save about null!
            Step step = CurrentStep;

            await MainViewModel.ResetFocusedTabAsync();
            if (!completeStep && FeatureManager.HistoryFeature.Value)
            {
                var vm = MainViewModel.ActiveVM.Value;
                if (vm != null)
                {
                    await vm.SaveMostRecentStateAsync("History_GoHomeEvent");
                    await HistoryManager.WaitUntilSavingCompletedAsync();
                }
            }

            await MainViewModel.ToggleOptionalToolAsync(null);

            // completeStep false skips the tools; hide and cleanup run in both cases, and && stops
            // at the first failure.
            bool status = (!completeStep
                           || (await step.ExecuteWizardTools()
                               && await step.ExecutePostStepTools()))
                          && await step.HideAndDeinitAsync(true)
                          && await step.CleanupPersistentCoreObjectsAsync();
            if (!status)
            {
                return false;
            }

            App.Current.D3DMain.DenyScreenshots();

            // Clears the start file, arguments, activation flag and project file, so the selection
            // page starts without the previous project.
            App.Current.StartFile = null;
            App.Arguments.Clear();
            App.Current.ActivatedByFiles.Set(false);
            App.Current.ProjectFile.Set(null);

            HistorySelectionViewModelBase.SelectGuid.Set(Guid.Empty); // Crash otherwise

            // Write last state.
            if (completeStep)
            {
                // History is finalized after the step was cleaned up and before the current step
                // and history item are cleared.
                await FinalizeHistory();
            }

            await MainViewModel.CurrentStep.SetAsync(null);
            HistoryManager.Instance.CurrentHistoryItem.Set(null);

            // Both lists are built before disposal, and the view models are then disposed on the
            // UI thread.
            var mainVms = this.ModuleSteps.SelectMany(s => s.ActiveMainVMs).ToList();
            var optVms = this.ModuleSteps.SelectMany(s => s.ActiveOptionalVMs).ToList();

            await AsyncTasks.RunInUIAsync(() =>
            {
                foreach (var each in mainVms) { each.Dispose(); }
                foreach (var each in optVms) { each.Dispose(); }
            });

            // Pending saves finish before settings and data are reset and the selection page is
            // forced.
            await HistoryManager.WaitUntilSavingCompletedAsync();
            SettingsManager.Instance.Clean();
            DataManager.Instance.ResetToDefaults();
            await App.CheckAndShowHistorySelectionPage(force: true);

            Resources.RootFolderSettingsLocked.Set(false);
            return true;
        }

        /// <summary>
        /// Applies the after-going-next cleanup to the current step and then marks the history as
        /// archived.
        /// </summary>
        private async Task FinalizeHistory()
        {
            var h = HistoryManager.Instance;
            await h.CleanActionsWhenGoingNextFor(CurrentStep, true);
            await h.MarkAsArchived();
        }
        #endregion
    }
}
