/*
 * Builds the main window's view model. The constructor wires the wizard's current step, its main
 * and optional tool view models, tabs, undo/redo state, navigation buttons, drag-and-drop, popups
 * and progress into a graph of derived UI properties and commands. Control runs from CurrentStep
 * to MainVM and, through OptionalVM, to ActiveVM, which many later definitions read; an optional
 * tool takes precedence over the step's main tool. Undo/redo state is gathered from the providers
 * in _undoRedoProviders, and focus on expand tabs feeds both ShowOptionalVMs and the flip-control
 * Meta_ properties. Many definitions take earlier properties as inputs, so each property has to be
 * assigned before anything that reads it is built.
 */
namespace Dental.CAD.ViewModels;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI;
using Dental.CAD.History;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Sync;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.Multi;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.TestAutomation;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;

public partial class MainViewModel : PaneViewModelBase
{
    /// <summary>
    /// Progress poller created near the end of the constructor; keeping it in a field holds a
    /// reference to the 200 ms timer for as long as the view model lives.
    /// </summary>
    private readonly TaskTimerBase _timer;

    /// <summary>
    /// Undo/redo sources the constructor's watcher is built over; their CanUndo, CanRedo,
    /// NoHistoryEvents and caption values are reduced into this view model's own properties.
    /// </summary>
    private readonly ObservableCollection<IUndoRedoProvider> _undoRedoProviders = [];
    private readonly HashSet<IUndoRedoProvider> _providersToClean = [];
    public AsyncEventHandler AfterUndoRedoAsync { get; } = new();

    public MainViewModel()
    {
        // Publishes this instance through App.Current first, then points the static redo-cleanup
        // and drag-and-drop hooks at this object's methods.
        App.Current.MainViewModel = this;
        Dental.Utils.Core.UndoRedo.AllUndoRedoProviders.CleanRedo = CleanRedo;
        ChangesCapture.Instance.DragNDropAsync = DragNDropAsync;

        // Mirrors the step sequence's navigation flag. The history tab, breadcrumbs, navigation
        // row and back/next buttons below take it as an input, so it is created first.
        NavigationFunctionality = new UIPropertyS<bool>(UID(@"NavigationFunctionality"), UIAutoCompute.Get<bool>(StepSequence.Instance.NavigationFunctionality));

        // The navigation row is 10 units tall when navigation is on and collapses to 0 otherwise.
        NavigationHeightSpan = new UIPropertyS<GridLength>(UID(@"NavigationHeightSpan"),
                                                           UIAutoCompute.Get<GridLength, bool>(NavigationFunctionality, nf => new GridLength(nf
                                                                                                                                                 ? 10
                                                                                                                                                 : 0)));

        // Aggregate flags filled in by the provider watcher below; they also enable UndoCommand
        // and RedoCommand and feed UndoRedoVisible.
        CanUndo = new();
        CanRedo = new();

        // True when any provider reports NoHistoryEvents.
        NoHistoryEventsInURPs = new();

        HistoryManager.Instance.Initialize = true;

        HistoryTab = new(this);

        // Created before the watcher because its caption binders write into these two properties.
        UndoCaption = new UIPropertyC<string>(UID(@"UndoCaption"), null, false);
        RedoCaption = new UIPropertyC<string>(UID(@"RedoCaption"), null, false);

        // Each binder reads one property from every provider and reduces the whole list into a
        // single value here. The three boolean flags are combined with Any, so one provider able
        // to undo is enough to enable undo for the whole window.
        CollectionPropertyWatcher<IUndoRedoProvider> undoRedoWatcher = new(_undoRedoProviders,
            new CollectionPropertyWatcherBase<IUndoRedoProvider>.IBinder[]
            {
                new CollectionPropertyWatcherBase<IUndoRedoProvider>.Binder<bool>(p => p.CanUndo, list => CanUndo.Set(list.Any(l => l)), false),
                new CollectionPropertyWatcherBase<IUndoRedoProvider>.Binder<bool>(p => p.CanRedo, list => CanRedo.Set(list.Any(l => l)), false),
                new CollectionPropertyWatcherBase<IUndoRedoProvider>.Binder<bool>(p => p.NoHistoryEvents, list => NoHistoryEventsInURPs.Set(list.Any(l => l)), false),
                new CollectionPropertyWatcherBase<IUndoRedoProvider>.Binder<string>(p => p.UndoCaption, list =>
                {
                    // Undo captions are read as a key and a text joined by "#SEP#". The key comes
                    // from Conversions.AsHexLong, and a null result becomes 0 through
                    // GetValueOrDefault. A caption without exactly one separator becomes
                    // (long.MinValue, empty text), so it ranks last in the descending order used
                    // next.
                    IEnumerable<Tuple<long, string>> entries = list.Select(s =>
                    {
                        string[] parts = s.Split(@"#SEP#", StringSplitOptions.None);
                        return parts.Length == 2
                                   ? new Tuple<long, string>(Conversions.AsHexLong(parts[0]).GetValueOrDefault(), parts[1])
                                   : new Tuple<long, string>(long.MinValue, string.Empty);
                    });
                    // Picks the entry with the largest key. With two providers reporting keys 5
                    // and 9, the caption of 9 is shown. An empty provider list gives null and so
                    // an empty caption; if only malformed captions exist, the text is empty as
                    // well.
                    Tuple<long, string>? latest = entries.OrderByDescending(l => l.Item1).FirstOrDefault();
                    UndoCaption.Set(latest?.Item2 ?? string.Empty);
                }, false),
                new CollectionPropertyWatcherBase<IUndoRedoProvider>.Binder<string>(p => p.RedoCaption, list =>
                {
                    // Same parsing as for undo, but a malformed caption becomes (long.MaxValue,
                    // empty text), because the redo side sorts ascending and this again pushes it
                    // to the end.
                    IEnumerable<Tuple<long, string>> entries = list.Select(s =>
                    {
                        string[] parts = s.Split(@"#SEP#", StringSplitOptions.None);
                        return parts.Length == 2
                                   ? new Tuple<long, string>(Conversions.AsHexLong(parts[0]).GetValueOrDefault(), parts[1])
                                   : new Tuple<long, string>(long.MaxValue, string.Empty);
                    });
                    // Redo takes the lowest key, the mirror of undo: with keys 5 and 9, the
                    // caption of 5 is used.
                    Tuple<long, string>? earliest = entries.OrderBy(l => l.Item1).FirstOrDefault();
                    RedoCaption.Set(earliest?.Item2 ?? string.Empty);
                }, false),
            });

        Breadcrumbs = new UIPropertyC<BreadcrumbViewModel>(UID(@"Breadcrumbs"), null, false);

        // Each change of the current step is passed to the history manager first, and then
        // UpdateAsync runs; its task is the callback's result. If HistoryManager.Instance is null,
        // only UpdateAsync runs.
        CurrentStep = new AsyncUIPropertyC<Step>(UID(@"CurrentStep"), new AsyncUIPropertyCA<Step>((enforce, self) =>
        {
            HistoryManager.Instance?.CurrentStep.Set(self.Value);

            return UpdateAsync();
        }, null, null, null, false, null), false);

        // The wizard area shows the UI result of the current step's active main view models; a
        // null step gives null content.
        WizardContent = new(CurrentStep, s => s?.ActiveMainVMsUI.Result.UI);

        // The step's main tool view model follows CurrentStep, with OnMainVMChangedAsync passed as
        // the change callback.
        MainVM = new AsyncUIPropertyC<ToolViewModelBase>(UID(@"MainVM"),
                                                         AsyncUIAutoCompute.Get<ToolViewModelBase, Step>(CurrentStep,
                                                                                                         currentStep => currentStep?.MainVM,
                                                                                                         OnMainVMChangedAsync),
                                                         false);

        // Both default to true: with no main or optional VM, or a VM whose CanGoNext has no value,
        // moving forward is not blocked. CanGoNextMain also enables NextCommand.
        CanGoNextMain = new Property<bool>(TypeSafeChain.Get<bool>(c => MainVM.ChainValue(c)?.CanGoNext.ChainValueOrNull(c) ?? true));
        _canGoNextOptional = new Property<bool>(TypeSafeChain.Get<bool>(c => OptionalVM.ChainValue(c)?.CanGoNext.ChainValueOrNull(c) ?? true));

        // _inStaticActivation is an int-valued input; CombineOptionalCanGoNext merges it with the
        // optional VM's raw flag into CanGoNextOptional.
        _inStaticActivation = new();
        CanGoNextOptional = new Property<bool>(AutoCompute.Get<bool, bool, int>(_canGoNextOptional,
                                                                                _inStaticActivation,
                                                                                CombineOptionalCanGoNext));

        // Step breadcrumbs need both wizard navigation and the history feature; ShowHistoryTab
        // below uses the same rule.
        BreadcrumbStepVisible = new UIPropertyS<bool>(UID(@"BreadcrumbStepVisible"),
                                                      UIAutoCompute.Get<bool, bool, bool>(NavigationFunctionality, FeatureManager.HistoryFeature, (nf, hf) => nf && hf));

        // Substep breadcrumbs also require a breadcrumb model to be present and its StepsCW to
        // hold more than one step; all four conditions must be true.
        BreadcrumbSubstepVisible =
            new UIPropertyS<bool>(UID(@"BreadcrumbSubstepVisible"),
                                  UIMultiChain.Get<bool, BreadcrumbViewModel, bool, bool, bool>(
                                      () => Breadcrumbs,
                                      () => Breadcrumbs.Value?.StepsCW.ContainsMultipleItems,
                                      () => NavigationFunctionality,
                                      () => FeatureManager.HistoryFeature,
                                      (breadcrumbs, multipleSteps, nf, hf) => nf // wizard navigation
                                                                              && breadcrumbs != null
                                                                              && multipleSteps
                                                                              && hf)); // history feature

        // Wrapper over OptionalVMs whose ContainsItems feeds ShowOptionalVMs.
        OptionalVMsCW = new(OptionalVMs);

        // Default Next caption taken from the resource string; NextButtonLabel later weighs it
        // against the active VM's custom caption.
        _nextButtonCodeCaption = new Property<string>(new PropertyCA<string>(null, Resources.GetString(@"Next")));

        // Switching optional tools follows a fixed sequence with four cases. None to none only
        // resets the pivot. Main to B deactivates the step's main VM and activates B. A to none
        // tears down A and reactivates the main VM. A to B tears down A and activates B without
        // touching the main VM, because skipMainVMActivation is true.
        OptionalVM = new AsyncUIPropertyC<ToolViewModelBase>(UID(@"OptionalVM"), new AsyncUIPropertyCA<ToolViewModelBase>(async (enforce, self) =>
        {
            // GetAndResetPrevious supplies the outgoing VM, the one to tear down in this change.
            ToolViewModelBase? vm = self.Value;
            ToolViewModelBase? before = self.GetAndResetPrevious();
            // The 3D pivot is cleared unless the incoming VM manages it. It is also cleared when
            // returning to the main VM, since vm is then null.
            if (!(vm?.ManagesPivotPoint() ?? false))
            {
                await App.Current.D3DMain.SetPivotPointAsync(null);
            }

            // True only for a direct switch between two optional tools; the main VM then stays
            // hidden throughout.
            bool skipMainVMActivation = before != null && vm != null;

            if (before != null)
            {
                // The outgoing tool is hidden before it is uninitialized, and its
                // IsStaticOrOptionalActivation flag is cleared, undoing what activation sets
                // below.
                await before.SetIsVisible(false);
                await before.UninitializeAsync(true);
                before.IsStaticOrOptionalActivation = false;

                if (!skipMainVMActivation)
                {
                    // On return to the step, the main VM's slot matches are refreshed before it
                    // becomes visible again.
                    ToolViewModelBase? mainVM = CurrentStep.Value?.MainVM;
                    if (mainVM != null)
                    {
                        await mainVM.UpdateSlotMatchesAsync(true, true);
                        // EarlyInit decides whether scene objects are displayed before or after
                        // the VM is made visible; exactly one of the two DisplayObjectsOfCurrentVM
                        // calls runs. The incoming optional VM below follows the same pattern.
                        bool earlyInit = mainVM.EarlyInit();
                        if (earlyInit)
                        {
                            await DisplayObjectsOfCurrentVM(mainVM);
                        }
                        await mainVM.SetIsVisible(true);
                        if (!earlyInit)
                        {
                            await DisplayObjectsOfCurrentVM(mainVM);
                        }
                        // Runs last, after the main VM is visible and its objects are displayed.
                        await mainVM.OnReactivationAsync();
                    }
                }
            }

            if (vm != null)
            {
                if (!skipMainVMActivation)
                {
                    // Coming from the main VM, it gets BeforeActivationAsync and is hidden before
                    // the optional tool takes over.
                    ToolViewModelBase? mainVM = CurrentStep.Value?.MainVM;
                    if (mainVM != null)
                    {
                        await mainVM.BeforeActivationAsync();
                        await mainVM.SetIsVisible(false);
                    }
                }

                // Order for the incoming tool: mark it as static/optional, reset its view, call
                // DoNotSavePersistentCoreObjectsAsync, then CodeInitializeAsync. All of this
                // happens before its objects are displayed and it is made visible.
                vm.IsStaticOrOptionalActivation = true;
                vm.ResetToStandardView();
                await vm.DoNotSavePersistentCoreObjectsAsync();
                await vm.CodeInitializeAsync();
                bool earlyInit = vm.EarlyInit();
                if (earlyInit)
                {
                    await DisplayObjectsOfCurrentVM(vm);
                }
                await vm.SetIsVisible(true);
                if (!earlyInit)
                {
                    await DisplayObjectsOfCurrentVM(vm);
                }
            }
        }, null, null, null, false, null), false);

        // The optional tool, when set, takes precedence; otherwise the step's main VM is active.
        ActiveVM = new UIPropertyC<ToolViewModelBase>(UID(@"ActiveVM"),
                                                      UIAutoCompute.Get<ToolViewModelBase, ToolViewModelBase, ToolViewModelBase>(MainVM, OptionalVM,
                                                                                                                                 (mainVM, optionalVM) => optionalVM
                                                                                                                                                        ?? mainVM),
                                                      false);

        // The active VM's custom Next caption, or null when there is no active VM.
        _nextButtonCustomCaption = new Property<string>(TypeSafeChain.Get<string>(c => ActiveVM.ChainValue(c)?.CustomNextCaption.ChainValue(c)));

        // The active VM's issues text; ShowIssues is true for any non-empty text.
        Issues = new UIPropertyC<string>(UID(@"Issues"), UITypeSafeChain.Get<string>(c => ActiveVM.ChainValue(c)?.Issues.ChainValue(c)), false);
        ShowIssues = new UIPropertyS<bool>(UID(@"ShowIssues"),
                                           UIAutoCompute.Get<bool, string>(Issues, a => !string.IsNullOrEmpty(a)));

        // True only if there is an active VM and it asks to disable the view buttons.
        DisableViewButtons = new Property<bool>(MultiChain.Get<bool, ToolViewModelBase, bool>(() => ActiveVM,
                                                                                              () => ActiveVM.Value?.DisableViewButtons,
                                                                                              (a, b) => a != null && b));

        ViewsWidget = new UIPropertyC<ViewsWidgetViewModel>(UID(@"ViewsWidget"), null, false);

        // Expand tabs come from the active VM's VisibleExpands. Each IExpandVM is wrapped in an
        // ExpandTabVM, and the results are then filtered to those both visible and licensed, with
        // Visible and Licensed passed as the properties the filter depends on.
        PropertyCollectionWatcher<ToolViewModelBase, IExpandVM> expandsWatcher = new(ActiveVM, vm => vm?.VisibleExpands);
        FuncObservableCollection<IExpandVM, TabViewModelBase> expandTabs = new(expandsWatcher.Result.UI, ex => new ExpandTabVM(this, ex), this);

        Func<TabViewModelBase, bool> expandTabFilter = t => t.Visible.Value && t.Licensed.Value;
        FilteredObservableCollection<TabViewModelBase> visibleExpandTabs =
            new(new FilteredObservableCollection<TabViewModelBase>.CtorArgs(expandTabFilter,
                                                                            null,
                                                                            new Func<TabViewModelBase, IProperty>[] { t => t.Visible, t => t.Licensed },
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            false),
                this,
                expandTabs,
                null,
                null);

        // The same visible-and-licensed filter is applied to the fixed tabs in _tabs.
        Func<TabViewModelBase, bool> tabFilter = t => t.Visible.Value && t.Licensed.Value;
        FilteredObservableCollection<TabViewModelBase> visibleTabs =
            new(new FilteredObservableCollection<TabViewModelBase>.CtorArgs(tabFilter,
                                                                            null,
                                                                            new Func<TabViewModelBase, IProperty>[] { t => t.Visible, t => t.Licensed },
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            false),
                this,
                _tabs,
                null,
                null);

        // The merge inserts all expand tabs right after the first regular tab. With visible tabs
        // [Main, History, Visibility] and expands [E1, E2], the result is [Main, E1, E2, History,
        // Visibility]. When no regular tab is visible, the loop never runs and no expands are
        // listed.
        AvailableTabs = new(this, visibleTabs, visibleExpandTabs, (tabs, expands) =>
        {
            List<TabViewModelBase> merged = [];
            for (int index = 0; index < tabs.Count; index++)
            {
                merged.Add(tabs[index]);
                if (index == 0)
                {
                    merged.AddRange(expands);
                }
            }
            return merged;
        }, null, null, null);

        // An index into AvailableTabs, not into _tabs.
        SelectedTabIndex = new UIPropertyS<int>(UID(@"SelectedTabIndex"), null);

        // The last tab that actually took focus; it changes only when the selected tab is
        // Focusable.
        _focusedTab = new();

        // Selection callback over AvailableTabs, tied to SelectedTabIndex. It marks only the tab
        // at the selected index as Selected and, when the focused tab changes, moves expand focus
        // asynchronously.
        FilteredObservableCollection<TabViewModelBase> tabSelection =
            new(new FilteredObservableCollection<TabViewModelBase>.CtorArgs(t => true,
                                                                            new IProperty[] { SelectedTabIndex },
                                                                            null,
                                                                            null,
                                                                            null,
                                                                            l =>
                                                                            {
                                                                                int selection = SelectedTabIndex.Value;
                                                                                TabViewModelBase? lastFocus = _focusedTab.Value;
                                                                                // An out-of-range index, for example -1, or 5 with
                                                                                // four tabs, gives no candidate, so the previous
                                                                                // focus is kept. A non-focusable tab is marked
                                                                                // selected but does not take focus.
                                                                                TabViewModelBase? focus = selection >= 0 && selection < l.Count
                                                                                                              ? l[selection]
                                                                                                              : null;
                                                                                if (focus != null && focus.Focusable)
                                                                                {
                                                                                    _focusedTab.Set(focus);
                                                                                }
                                                                                focus = _focusedTab.Value;

                                                                                for (int index = 0; index < l.Count; index++)
                                                                                {
                                                                                    l[index].Selected.Set(index == selection);
                                                                                }

                                                                                // Stops here when focus did not move, for example
                                                                                // after selecting a non-focusable tab.
                                                                                if (focus == lastFocus)
                                                                                {
                                                                                    return;
                                                                                }

                                                                                // Focus changes run on a pool task. First every
                                                                                // expand tab except the new focus is unfocused, and
                                                                                // found records whether the previous focus was among
                                                                                // them.
                                                                                Task.Run(async () =>
                                                                                {
                                                                                    bool found = false;
                                                                                    for (int index = 0; index < l.Count; index++)
                                                                                    {
                                                                                        TabViewModelBase tab = l[index];
                                                                                        tab.Selected.Set(index == selection);
                                                                                        if (tab is ExpandTabVM expandTab && tab != focus)
                                                                                        {
                                                                                            await expandTab.Expand.Value.Focused.SetAsync(false);
                                                                                            if (tab == lastFocus)
                                                                                            {
                                                                                                found = true;
                                                                                            }
                                                                                        }
                                                                                    }

                                                                                    // If the previously focused expand tab is no longer
                                                                                    // in the list, for instance after the active VM
                                                                                    // changed, it is unfocused directly.
                                                                                    if (!found && lastFocus is ExpandTabVM lastExpandTab)
                                                                                    {
                                                                                        await lastExpandTab.Expand.Value.Focused.SetAsync(false);
                                                                                    }

                                                                                    // The new focus gets Focused set to true only in
                                                                                    // this second pass, after all other expands were
                                                                                    // unfocused.
                                                                                    for (int index = 0; index < l.Count; index++)
                                                                                    {
                                                                                        TabViewModelBase tab = l[index];
                                                                                        tab.Selected.Set(index == selection);
                                                                                        if (tab is ExpandTabVM expandTab && expandTab == focus)
                                                                                        {
                                                                                            await expandTab.Expand.Value.Focused.SetAsync(true);
                                                                                        }
                                                                                    }
                                                                                });
                                                                            },
                                                                            null,
                                                                            false),
                this,
                AvailableTabs,
                null,
                null);

        // License state of the active VM. No VM or no value means no problem and an empty
        // description.
        ActiveVMLicenseProblem = new UIPropertyS<bool>(UID(@"ActiveVMLicenseProblem"),
                                                       UITypeSafeChain.Get<bool>(c => ActiveVM.ChainValue(c)?.LicenseProblem.ChainValueOrNull(c) ?? false));

        ActiveVMLicenseProblemDescription = new UIPropertyC<string>(UID(@"ActiveVMLicenseProblemDescription"),
                                                                    UITypeSafeChain.Get<string, string>(c => ActiveVM.ChainValue(c)?.LicenseProblemDescription.ChainValue(c),
                                                                                                        lpd => lpd ?? string.Empty),
                                                                    false);

        // Icon fallback chain: the active VM's symbol image, then the step breadcrumb's icon, then
        // the generic WizardIcon image. A null result from RemoveMissingIcons lets the next
        // candidate apply.
        ActiveVMIconPath = new UIPropertyC<string>(UID(@"ActiveVMIconPath"),
                                                   UIAutoCompute.Get<string, ToolViewModelBase, Step>(ActiveVM, CurrentStep, (activeVM, currentStep) =>
                                                       RemoveMissingIcons(activeVM?.SymbolImagePath.Value)
                                                       ?? RemoveMissingIcons(currentStep?.Breadcrumb?.IconPath.Value)
                                                       ?? AsyncTasks.GetImagePath(@"WizardIcon")),
                                                   false);

        // Fixed tab order is Main, History, Visibility. After filtering, index 0 of AvailableTabs
        // is the first visible regular tab, the only index where SupportDragNDrop can be true.
        _tabs.Add(MainTab = new(this));

        _tabs.Add(HistoryTab);

        _tabs.Add(VisibilityTab = new(this));

        // True while the focused tab is an expand tab; this hides the optional tool list.
        Property<bool> expandTabFocused = new(AutoCompute.Get<bool, TabViewModelBase>(_focusedTab, ft => ft is ExpandTabVM));

        // Optional tools are listed only if there are any, no expand tab is focused, and either
        // expert mode is on or the app mode is outside CAD, ReadOnly, Export, Print, Report and
        // Review.
        ShowOptionalVMs = new UIPropertyS<bool>(UID(@"ShowOptionalVMs"),
                                                UIAutoCompute.Get<bool, bool, bool, EAppMode, bool>(OptionalVMsCW.ContainsItems,
                                                                                                    SettingsStoreCAD.ExpertModeProperty,
                                                                                                    Resources.AppModeProperty,
                                                                                                    expandTabFocused,
                                                                                                    (hasItems, expertMode, appMode, expandFocused) => hasItems
                                                                                                        && (expertMode
                                                                                                            || appMode is not (EAppMode.CAD
                                                                                                                               or EAppMode.ReadOnly
                                                                                                                               or EAppMode.Export
                                                                                                                               or EAppMode.Print
                                                                                                                               or EAppMode.Report
                                                                                                                               or EAppMode.Review))
                                                                                                        && !expandFocused));

        // Flip-control target: the focused expand, if it implements IFlipControlledVM, wins over
        // the active VM. With neither, the Meta_ properties fall back to null or false.
        Property<IFlipControlledVM> focusedFlipEntity = new(TypeSafeChain.Get<IExpandVM, IFlipControlledVM>(c => (_focusedTab.ChainValue(c) as ExpandTabVM)?.Expand.ChainValue(c),
                                                                                                            e => e as IFlipControlledVM));
        Property<IFlipControlledVM> activeFlipEntity = new(AutoCompute.Get<IFlipControlledVM, ToolViewModelBase>(ActiveVM, vm => vm as IFlipControlledVM));
        _actualFlipEntity = new(AutoCompute.Get<IFlipControlledVM, IFlipControlledVM, IFlipControlledVM>(focusedFlipEntity, activeFlipEntity, (a, b) => a ?? b));

        // These Meta_ properties expose the target's adapter property objects themselves, not
        // their current values.
        Meta_MaxIndex = new UIPropertyC<ISyncPropertyByType<int>>(UID(@"Meta_MaxIndex"),
                                                                 UITypeSafeChain.Get<ISyncPropertyByType<int>>(c => _actualFlipEntity.ChainValue(c)?.AdapterMaxIndex),
                                                                 false);

        Meta_TextLabel = new UIPropertyC<ISyncPropertyByType<string>>(UID(@"Meta_TextLabel"),
                                                                     UITypeSafeChain.Get<ISyncPropertyByType<string>>(c => _actualFlipEntity.ChainValue(c)?.AdapterTextLabel),
                                                                     false);

        Meta_SelectedIndex = new UIPropertyC<IAsyncPropertyByType<int>>(UID(@"Meta_SelectedIndex"),
                                                                       UITypeSafeChain.Get<IAsyncPropertyByType<int>>(c => _actualFlipEntity.ChainValue(c)?.AdapterSelectedIndex),
                                                                       false);

        // Boolean Meta_ values default to false when no flip target exists.
        Meta_CanSwitch = new UIPropertyS<bool>(UID(@"Meta_CanSwitch"),
                                               UITypeSafeChain.Get<bool>(c => _actualFlipEntity.ChainValue(c)?.CanSwitch.ChainValueOrNull(c) ?? false));

        Meta_AllowReiteration = new UIPropertyS<bool>(UID(@"Meta_AllowReiteration"),
                                                      UITypeSafeChain.Get<bool>(c => _actualFlipEntity.ChainValue(c)?.AllowReiteration ?? false));

        Meta_AllowNoSelection = new UIPropertyS<bool>(UID(@"Meta_AllowNoSelection"),
                                                      UITypeSafeChain.Get<bool>(c => _actualFlipEntity.ChainValue(c)?.AllowNoSelection ?? false));

        Meta_HasChoices = new UIPropertyS<bool>(UID(@"Meta_HasChoices"),
                                                UITypeSafeChain.Get<bool>(c => _actualFlipEntity.ChainValue(c)?.ContainsMultipleItems.ChainValueOrNull(c) ?? false));

        Meta_Translator = new UIPropertyC<FlipControlTranslator>(UID(@"Meta_Translator"),
                                                                UITypeSafeChain.Get<FlipControlTranslator>(c => _actualFlipEntity.ChainValue(c)?.Translator),
                                                                false);

        // Filled only through GlobalVMTypeCast, which casts ActiveVM to IGlobalActionVM, so it is
        // null whenever the active VM does not implement that interface.
        GlobalVM = new UIPropertyC<IGlobalActionVM>(UID(@"GlobalVM"), null, false);
        GlobalVMTypeCast = new PropertyOneWaySetter<ToolViewModelBase, IGlobalActionVM>(ActiveVM, GlobalVM, vm => vm as IGlobalActionVM);

        // A null GlobalVM or a null DisplayGlobalAction yields false; the text properties below
        // fall back to empty strings.
        DisplayGlobalAction = new UIPropertyS<bool>(UID(@"DisplayGlobalAction"),
                                                    UITypeSafeChain.Get<bool?, bool>(c => GlobalVM.ChainValue(c)?.DisplayGlobalAction.ChainValue(c),
                                                                                     dd => dd.GetValueOrDefault()));

        GlobalActionLabel = new UIPropertyC<string>(UID(@"GlobalActionLabel"),
                                                    UITypeSafeChain.Get<string, string>(c => GlobalVM.ChainValue(c)?.GlobalActionLabel.ChainValue(c),
                                                                                        dd => dd ?? string.Empty),
                                                    false);

        GlobalActionButtonCaption = new UIPropertyC<string>(UID(@"GlobalActionButtonCaption"),
                                                            UITypeSafeChain.Get<string, string>(c => GlobalVM.ChainValue(c)?.GlobalActionButtonCaption.ChainValue(c),
                                                                                                dd => dd ?? string.Empty),
                                                            false);

        GlobalActionButtonHelp = new UIPropertyC<string>(UID(@"GlobalActionButtonHelp"),
                                                         UITypeSafeChain.Get<string, string>(c => GlobalVM.ChainValue(c)?.GlobalActionButtonHelp.ChainValue(c),
                                                                                             dd => dd ?? string.Empty),
                                                         false);

        // Returns a completed task, doing nothing, when there is no global-action VM.
        GlobalActionCmd = new AsyncRelayCommand(RCCA(@"GlobalActionCmd", false, false, false, false),
                                                null,
                                                () => GlobalVM.Value?.GlobalActionAsync() ?? Task.CompletedTask);

        // Drag-and-drop needs an active VM that supports it and the first available tab selected;
        // with any other tab selected it is off.
        Property<bool> activeSupportsDragNDrop = new(TypeSafeChain.Get<bool>(c => ActiveVM.ChainValue(c)?.SupportDragNDrop.ChainValueOrNull(c) ?? false));

        SupportDragNDrop = new UIPropertyS<bool>(UID(@"SupportDragNDrop"),
                                                 UIAutoCompute.Get<bool, bool, int>(activeSupportsDragNDrop, SelectedTabIndex, (a, b) => a && b == 0));

        DragNDropText = new UIPropertyC<string>(UID(@"DragNDropText"),
                                                UITypeSafeChain.Get<string, string>(c => ActiveVM.ChainValue(c)?.DragNDropText.ChainValue(c),
                                                                                    dd => dd ?? string.Empty),
                                                false);

        DragNDropImageURI = new UIPropertyC<string>(UID(@"DragNDropImageURI"),
                                                    UITypeSafeChain.Get<string, string>(c => ActiveVM.ChainValue(c)?.DragNDropImageURI.ChainValue(c),
                                                                                        dd => dd ?? string.Empty),
                                                    false);

        // Set by DragOverCmd and DragEnterCmd and cleared by DragLeaveCmd; the receptacle shows
        // only while it is set and drag-and-drop is supported.
        DragNDropActive = new UIPropertyS<bool>(UID(@"DragNDropActive"), null);

        DragNDropShowReceptacle = new UIPropertyS<bool>(UID(@"DragNDropShowReceptacle"),
                                                        UIAutoCompute.Get<bool, bool, bool>(DragNDropActive, SupportDragNDrop, (a, b) => a && b));

        // Pushes the active VM's flag into the 3D main view on each update; a null value is sent
        // as false.
        HideObjectsOnOrientation = new UIPropertyN<bool>(UID(@"HideObjectsOnOrientation"),
                                                         UITypeSafeChain.Get<bool?>(c => ActiveVM.ChainValue(c)?.HideObjectsOnOrientation.ChainValue(c),
                                                                                    (enforce, code, self) =>
                                                                                        App.Current.D3DMain.HideObjectsOnOrientation.Set(HideObjectsOnOrientation.Value.GetValueOrDefault())));

        // HasBackButton decides from the step, breadcrumbs, optional VM, navigation flag and
        // back-navigation feature.
        BackButtonShown = new UIPropertyS<bool>(UID(@"BackButtonShown"),
                                                UIAutoCompute.Get<bool, Step, BreadcrumbViewModel, ToolViewModelBase, bool, bool>(CurrentStep,
                                                                                                                                  Breadcrumbs,
                                                                                                                                  OptionalVM,
                                                                                                                                  NavigationFunctionality,
                                                                                                                                  FeatureManager.BackNavigationFeature,
                                                                                                                                  HasBackButton));

        // Two button columns: with a back button, Next sits in column 1 and spans one column;
        // without one, Next starts at column 0 and spans both.
        NextButtonColumn = new UIPropertyS<int>(UID(@"NextButtonColumn"), UIAutoCompute.Get<int, bool>(BackButtonShown, a => a
                                                                                                                           ? 1
                                                                                                                           : 0));

        NavigationButtonColumnSpan = new UIPropertyS<int>(UID(@"NavigationButtonColumnSpan"), UIAutoCompute.Get<int, bool>(BackButtonShown, a => a
                                                                                                                                             ? 1
                                                                                                                                             : 2));

        // Next and the optional-tool button depend on OptionalVM through HasNextButton and
        // HasCancelButton.
        NextButtonShown = new UIPropertyS<bool>(UID(@"NextButtonShown"),
                                                UIAutoCompute.Get<bool, ToolViewModelBase, bool>(OptionalVM, NavigationFunctionality, HasNextButton));

        OptionalVMButtonShown = new UIPropertyS<bool>(UID(@"OptionalVMButtonShown"),
                                                      UIAutoCompute.Get<bool, ToolViewModelBase>(OptionalVM, HasCancelButton));

        // The busy popup mirrors BusyMessage.Message and is open when HasValue accepts the text;
        // IsUIEnabled is its negation, so the UI is disabled exactly while it is open.
        BusyPopupText = new UIPropertyC<string>(UID(@"BusyPopupText"), UIAutoCompute.Get<string>(BusyMessage.Message), false);
        IsBusyPopupOpen = new UIPropertyS<bool>(UID(@"IsBusyPopupOpen"), UIAutoCompute.Get<bool, string>(BusyPopupText, HasValue));

        IsUIEnabled = new UIPropertyS<bool>(UID(@"IsUIEnabled"), UIAutoCompute.Get<bool, bool>(IsBusyPopupOpen, a => !a));

        // Info popup text comes from D3DApp.PopupTextChanged; the handler stays attached for the
        // view model's lifetime.
        InfoPopupText = new UIPropertyC<string>(UID(@"InfoPopupText"), null, false);
        D3DApp.PopupTextChanged += (s, e) => InfoPopupText.Set(e);
        IsInfoPopupOpen = new UIPropertyS<bool>(UID(@"IsInfoPopupOpen"), UIAutoCompute.Get<bool, string>(InfoPopupText, HasValue));

        // Next is enabled by CanGoNextMain, Previous by the back-navigation feature, and Undo and
        // Redo by the aggregated CanUndo and CanRedo flags.
        NextCommand = new AsyncRelayCommand(RCCA(@"NextCommand", false, false, false, false),
                                            new AsyncRelayCommand.CA(true, CanGoNextMain),
                                            StepSequence.Instance.GotoNextStepAsync);
        PreviousCommand = new AsyncRelayCommand(RCCA(@"PreviousCommand", false, false, false, false),
                                                new AsyncRelayCommand.CA(true, FeatureManager.BackNavigationFeature),
                                                GotoPreviousStepAsync);

        OpenWizardHelpCmd = new AsyncRelayCommand(RCCA(@"OpenWizardHelpCmd", true, true, false, false), null, OpenWizardHelpImplAsync);

        LoadModulesCommand = new RelayCommand(RCCA(@"LoadModulesCommand", false, false, false, false), null, LoadModulePage);

        UndoCommand = new AsyncRelayCommand(RCCA(@"UndoCommand", false, false, false, false),
                                            new AsyncRelayCommand.CA(true, CanUndo),
                                            UndoChangeImplAsync);
        RedoCommand = new AsyncRelayCommand(RCCA(@"RedoCommand", false, false, false, false),
                                            new AsyncRelayCommand.CA(true, CanRedo),
                                            RedoChangeImplAsync);
        // Leaving an optional tool is ToggleOptionalToolAsync called with null.
        ReturnFromOptionalToolCmd = new AsyncRelayCommand(RCCA(@"ReturnFromOptionalToolCmd", false, false, false, false),
                                                          null,
                                                          () => ToggleOptionalToolAsync(null));

        ViewsWidget.Set(new ViewsWidgetViewModel(this));

        ProgressValue = new UIPropertyS<double>(UID(@"ProgressValue"), null);
        ProgressVisible = new UIPropertyS<bool>(UID(@"ProgressVisible"), null);
        ProgressIsIndeterminate = new UIPropertyS<bool>(UID(@"ProgressIsIndeterminate"), null);

        // Polls every 200 ms. While heavy GPU computations run, no progress is read and the bar is
        // hidden. NaN switches to indeterminate without touching ProgressValue; other values are
        // scaled by 100, so 0.42 becomes 42.
        TaskTimer<MainViewModel> progressTimer = new(this, o =>
        {
            float? progress = App.Current.D3DMain.RequiresHeavyGPUComputations
                                  ? null
                                  : ParallelAsyncTaskDispatcher.Instance.ReportProgress();
            if (progress.HasValue)
            {
                if (float.IsNaN(progress.Value))
                {
                    ProgressIsIndeterminate.Set(true);
                }
                else
                {
                    ProgressIsIndeterminate.Set(false);
                    ProgressValue.Set(progress.Value * 100f);
                }
                ProgressVisible.Set(true);
            }
            else
            {
                ProgressVisible.Set(false);
            }
        }, new TimeSpan(0, 0, 0, 0, 200));
        progressTimer.Enabled = true;
        _timer = progressTimer;

        // Same rule as BreadcrumbStepVisible. The one-way setter copies it into
        // HistoryTab.Visible, which in turn feeds the visible-tab filter.
        ShowHistoryTab = new(AutoCompute.Get<bool, bool, bool>(NavigationFunctionality, FeatureManager.HistoryFeature, (nf, hf) => nf && hf));
        PropertyOneWaySetter<bool> historyTabVisibility = new(ShowHistoryTab, HistoryTab.Visible);

        // Host slots for external UI elements, empty until set.
        OverlayControl = new UIPropertyC<UIElement>(UID(@"OverlayControl"), null, false);
        TopControl = new UIPropertyC<UIElement>(UID(@"TopControl"), null, false);
        SideControl = new UIPropertyC<UIElement>(UID(@"SideControl"), null, false);

        // HasHeader decides from the overlay control and the global-action flag.
        Display3DArea = new UIPropertyS<bool>(UID(@"Display3DArea"),
                                              UIAutoCompute.Get<bool, UIElement, bool>(OverlayControl, DisplayGlobalAction, HasHeader));

        // The undo/redo area shows when either action is possible, or when a back button is shown
        // and the current step is not at the last breadcrumb position. CurrentStep.Value is read
        // directly inside the lambda.
        UndoRedoVisible = new UIPropertyS<bool>(UID(@"UndoRedoVisible"),
                                                UIAutoCompute.Get<bool, bool, bool, bool, BreadcrumbViewModel>(CanUndo, CanRedo, BackButtonShown, Breadcrumbs,
                                                                                                               (canUndo, canRedo, backButtonShown, breadcrumbs) =>
                                                                                                                   canUndo
                                                                                                                   || canRedo
                                                                                                                   || (backButtonShown
                                                                                                                       && breadcrumbs != null
                                                                                                                       && breadcrumbs.CurrentStepPosition(CurrentStep.Value) != breadcrumbs.TotalSteps)));

        // NextButtonLabel chooses between the custom caption and the default one.
        NextButtonCaption = new UIPropertyC<string>(UID(@"NextButtonCaption"),
                                                    UIAutoCompute.Get<string, string, string>(_nextButtonCustomCaption, _nextButtonCodeCaption, NextButtonLabel),
                                                    false);

        // Starts as true.
        WizardVisible = new UIPropertyS<bool>(UID(@"WizardVisible"), new UIPropertyCA<bool>(null, true, null, null));

        // While the wizard is visible, a resource named "Override_Step_" plus the step's
        // DisplayInformation replaces the breadcrumb's ViewDisplayName. While it is hidden, the
        // optional tool's name is used. A null step or VM gives an empty string.
        ToolStepName = new UIPropertyC<string>(UID(@"ToolStepName"),
                                               UIAutoCompute.Get<string, bool, Step, ToolViewModelBase>(WizardVisible, CurrentStep, OptionalVM, (wizardVisible, step, optionalVM) =>
                                               {
                                                   if (wizardVisible)
                                                   {
                                                       string key = string.Concat(@"Override_Step_", step?.DisplayInformation.Value);
                                                       if (Resources.HasString(key))
                                                       {
                                                           return Resources.GetString(key);
                                                       }
                                                       return step?.Breadcrumb.ViewDisplayName.Value ?? string.Empty;
                                                   }
                                                   return optionalVM?.Name.Value ?? string.Empty;
                                               }),
                                               false);

        // The help ID comes from the active VM while the wizard is visible and from the optional
        // VM otherwise; a blank ID falls back to the current step's. Valid means a non-blank ID
        // was found.
        HelpIDValid = new UIPropertyS<bool>(UID(@"HelpIDValid"),
                                            UIAutoCompute.Get<bool, Step, ToolViewModelBase, ToolViewModelBase, bool>(CurrentStep, ActiveVM, OptionalVM, WizardVisible,
                                                                                                                       (currentStep, activeVM, optionalVM, wizardVisible) =>
                                                                                                                       {
                                                                                                                           string? helpID = wizardVisible
                                                                                                                                                ? activeVM?.HelpID
                                                                                                                                                : optionalVM?.HelpID;
                                                                                                                           if (string.IsNullOrWhiteSpace(helpID))
                                                                                                                           {
                                                                                                                               helpID = currentStep?.HelpID;
                                                                                                                           }
                                                                                                                           return !string.IsNullOrWhiteSpace(helpID);
                                                                                                                       }));

        // The lambda ignores helpIDValid, so the background is the same fully transparent brush in
        // both cases.
        SolidColorBrush transparent = new(Color.FromArgb(0, 0, 0, 0));
        HelpButtonBackground = new UIPropertyC<SolidColorBrush>(UID(@"HelpButtonBackground"),
                                                                UIAutoCompute.Get<SolidColorBrush, bool>(HelpIDValid, helpIDValid => transparent),
                                                                false);

        // Unlike ToolStepName, the override resource applies even when the wizard is hidden.
        // Without one, the step's own ViewDisplayName is used only while the wizard is visible.
        StepName = new UIPropertyC<string>(UID(@"StepName"),
                                           UIAutoCompute.Get<string, bool, Step>(WizardVisible, CurrentStep, (wizardVisible, step) =>
                                           {
                                               string key = string.Concat(@"Override_Step_", step?.DisplayInformation.Value);
                                               if (Resources.HasString(key))
                                               {
                                                   return Resources.GetString(key);
                                               }
                                               return wizardVisible
                                                          ? step?.ViewDisplayName.Value
                                                          : string.Empty;
                                           }),
                                           false);

        // The step name is shown only if it is non-empty and differs from ToolStepName by ordinal
        // comparison, so the same text is not shown twice.
        ShowStepName = new UIPropertyS<bool>(UID(@"ShowStepName"),
                                             UIAutoCompute.Get<bool, string, string>(ToolStepName, StepName, (tsn, sn) => !string.IsNullOrEmpty(sn) && !string.Equals(tsn, sn)));

        // The overlay is shown when one is set and no global action is displayed.
        OverlayControlVisible = new UIPropertyS<bool>(UID(@"OverlayControlVisible"),
                                                      UIAutoCompute.Get<bool, UIElement, bool>(OverlayControl, DisplayGlobalAction, (a, b) => a != null && !b));

        // Without drag-and-drop support the handler returns before the try, leaving e.Handled
        // untouched. Otherwise the finally block marks the event handled on every path, including
        // the early returns and exceptions.
        DragOverCmd = new RelayCommand<DragEventArgs>(RCCA(@"DragOverCmd", false, false, false, true), null, e =>
        {
            if (!SupportDragNDrop.Value)
            {
                return;
            }

            try
            {
                // The drop is offered as a copy, and the active state is turned on before the
                // optional visual customisation.
                e.AcceptedOperation = DataPackageOperation.Copy;
                DragNDropActive.Set(true);
                if (e.DragUIOverride == null)
                {
                    return;
                }

                e.DragUIOverride.Caption = DragNDropText.Value;
                e.DragUIOverride.IsCaptionVisible = true;
                e.DragUIOverride.IsGlyphVisible = true;

                // The image is optional; a blank URI leaves only the caption and glyph. A URI
                // string that cannot be parsed throws and is logged by the catch.
                string imageUri = DragNDropImageURI.Value;
                if (string.IsNullOrWhiteSpace(imageUri))
                {
                    return;
                }

                e.DragUIOverride.SetContentFromBitmapImage(new BitmapImage(new Uri(imageUri, UriKind.RelativeOrAbsolute)));
                e.DragUIOverride.IsContentVisible = true;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }
            finally
            {
                e.Handled = true;
            }
        });

        DragEnterCmd = new RelayCommand(RCCA(@"DragEnterCmd", false, false, false, true), null, () => DragNDropActive.Set(true));
        DragLeaveCmd = new RelayCommand(RCCA(@"DragLeaveCmd", false, false, false, true), null, () => DragNDropActive.Set(false));

        // The Dark theme gives opaque black; any other theme value gives opaque white.
        BackgroundBrush = new UIPropertyC<Brush>(UID(@"BackgroundBrush"),
                                                 UIAutoCompute.Get<Brush, ElementTheme>(RequestedTheme, th => new SolidColorBrush(th == ElementTheme.Dark
                                                                                                                                      ? Color.FromArgb(255, 0, 0, 0)
                                                                                                                                      : Color.FromArgb(255, 255, 255, 255))),
                                                 false);

        // Widget column width in pixels, taken from WidgetsWidth.
        WidgetGridLength = new UIPropertyS<GridLength>(UID(@"WidgetGridLength"),
                                                       UIAutoCompute.Get<GridLength, double>(WidgetsWidth, ww => new GridLength(ww, GridUnitType.Pixel)));
    }

    /// <summary>
    /// Optional tools offered besides the step's main tool, observed through OptionalVMsCW.
    /// </summary>
    public ObservableCollection<ToolViewModelBase> OptionalVMs { get; } = [];





    /// <summary>
    /// Widget width in pixels, 380.5 by default, turned into WidgetGridLength.
    /// </summary>
    public Property<double> WidgetsWidth { get; } = new(new PropertyCA<double>(null, 380.5d));

























    /// <summary>
    /// Regular tabs, added in the order Main, History, Visibility; expand tabs are merged in
    /// through AvailableTabs instead of being stored here.
    /// </summary>
    private readonly ObservableCollection<TabViewModelBase> _tabs = [];



    public AsyncRelayCommand GlobalActionCmd { get; }











    /// <summary>
    /// Next calls StepSequence's GotoNextStepAsync when CanGoNextMain allows it; Previous calls
    /// GotoPreviousStepAsync.
    /// </summary>
    public AsyncRelayCommand NextCommand { get; }
    public AsyncRelayCommand PreviousCommand { get; }

    public AsyncRelayCommand OpenWizardHelpCmd { get; }

    public RelayCommand LoadModulesCommand { get; }

    public AsyncRelayCommand UndoCommand { get; }
    public AsyncRelayCommand RedoCommand { get; }
    public AsyncRelayCommand ReturnFromOptionalToolCmd { get; }












    /// <summary>
    /// Drag events from the view: DragOver decides acceptance and visuals, while Enter and Leave
    /// toggle DragNDropActive.
    /// </summary>
    public RelayCommand<DragEventArgs> DragOverCmd { get; }
    public AsyncRelayCommand<DragEventArgs> DropCmd { get; }

    public RelayCommand DragEnterCmd { get; }
    public RelayCommand DragLeaveCmd { get; }


}
