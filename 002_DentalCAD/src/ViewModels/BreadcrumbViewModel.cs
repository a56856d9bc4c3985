/*
 * Keeps the breadcrumb trail and the step list of the current breadcrumb for the UI, each passed
 * through a visibility filter and wrapped per item by a Contexter. The constructor builds the
 * distinct breadcrumbs from the module's steps and may prepend two synthetic navigation crumbs.
 * UpdateAsync is called on each step change to set CurrentBreadcrumb and refill _steps, which
 * feeds ContextedFilteredSteps. The navigation commands hand off to StepSequence.
 */
using Dental.CAD.Caml;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dental.CAD.ViewModels;

public class BreadcrumbViewModel : ViewModelBase
{
    /// <summary>
    /// Every step of the current module, in order; StepsFor and CurrentStepPosition both search it.
    /// </summary>
    private readonly List<Step> _currentModuleSteps;

    public readonly Contexter<Breadcrumb, BreadcrumbViewModel, ContextedBreadcrumb> ContextedFilteredBreadcrumbs;

    /// <summary>
    /// Steps of the current breadcrumb only; left empty when that breadcrumb has one step or none.
    /// </summary>
    private readonly ObservableCollection<Step> _steps = new ObservableCollection<Step>();

    public readonly CollectionWatcher<Step> StepsCW;
    public readonly Contexter<Step, BreadcrumbViewModel, ContextedStep> ContextedFilteredSteps;

    /// <summary>
    /// Synthetic crumbs not taken from any step, marked executed and not current;
    /// GotoBreadcrumbCmdAsync matches them by reference.
    /// </summary>
    public readonly Breadcrumb ToModuleSelection;
    public readonly Breadcrumb ToProjectSelection;

    public UIPropertyC<Breadcrumb> CurrentBreadcrumb;

    public BreadcrumbViewModel() : this(new List<Step>())
    {
    }

    public BreadcrumbViewModel(IReadOnlyCollection<Step> steps)
    {
        StepsCW = new(_steps);
        CurrentBreadcrumb = new(UID(nameof(CurrentBreadcrumb)));

        ToModuleSelection = new();
        ToModuleSelection.HasBeenExecuted.Set(true);
        ToModuleSelection.IsCurrentStep.Set(false);
        ToModuleSelection.DisplayInformation.Set("StepToModuleSelection");

        ToProjectSelection = new();
        ToProjectSelection.HasBeenExecuted.Set(true);
        ToProjectSelection.IsCurrentStep.Set(false);

        // Distinct keeps first-seen order, so steps with crumbs X, X, Y give the trail [X, Y].
        List<Breadcrumb> ctrApprovedBreadcrumbs =
            steps   .Select(s => s.Breadcrumb)
                    .Distinct()
                    .ToList();

        ObservableCollection<Breadcrumb> ctrBreadcrumbs = new(ctrApprovedBreadcrumbs);
        // A crumb is shown unless it is or was hidden, and CanReturn overrides that: a hidden
        // crumb with CanReturn true stays visible.
        Func<Breadcrumb, bool> CreateBreadcrumbFilter() =>
            b => !(b.IsHidden.Value || b.WasHidden.Value) || b.CanReturn.Value;

        var crumbFilteredCollection = new FilteredObservableCollection<Breadcrumb>(
            new FilteredObservableCollection<Breadcrumb>.CtorArgs(
                CreateBreadcrumbFilter(),
                [
                    Resources.AppLicenseProperty,
                    FeatureManager.HistoryFeature
                ],
                [b => b.IsHidden, b => b.WasHidden, b => b.CanReturn],
                null,
                null,
                crumbs =>
                {
                    // No synthetic crumbs without a license, with the regular cloud license
                    // lacking the history feature, or when the module is not restartable.
                    if (Resources.AppLicenseProperty.Value is null
                    || (Resources.AppLicenseProperty.Value.ActualLicense.Value == Utils.License.ELicense.CTCloudRegular && !FeatureManager.HistoryFeature.Value)
                    || (App.Current.XMLModule.Restartable is not true))
                        return;

                    crumbs.Insert(0, ToProjectSelection);

                    // Inserting at index 0 again puts ToModuleSelection before ToProjectSelection;
                    // it appears only when more than one module configuration is selectable.
                    if (App.Current.ModuleConfiguration.ModuleConfigurations.Count(mc => mc.Selectable == XMLUtils.XMLModuleConfiguration.ESelectable.True) > 1)
                        crumbs.Insert(0, ToModuleSelection);
                }),
            this, ctrBreadcrumbs);

        ContextedFilteredBreadcrumbs = new(crumbFilteredCollection.Result.UI, this, (a, b) => new(a, b));

        Func<Step, bool> fCreateStepFilter() =>
                    s => !(s.IsHidden.Value || s.WasHidden.Value) || s.CanReturn.Value;

        var stepFilteredCollection = new FilteredObservableCollection<Step>(
            new FilteredObservableCollection<Step>.CtorArgs(
                fCreateStepFilter(),
                null,
                [s => s.IsHidden, s => s.WasHidden, s => s.CanReturn]),
            this, _steps);

        ContextedFilteredSteps = new(stepFilteredCollection.Result.UI, this, (a, b) => new(a, b));
        _currentModuleSteps = new(steps);
        TotalSteps = steps.Count;
    }

    public async Task UpdateAsync(Step currentStep)
    {
        if (currentStep is null)
            return;

        Breadcrumb before = CurrentBreadcrumb.Value;
        Breadcrumb after = currentStep.Breadcrumb;

        // On the first call before is null and the update runs; later, steps inside the same crumb
        // skip the refill.
        if (before is not null && Breadcrumb.IsSame(before, after))
            return;

        CurrentBreadcrumb.Set(after);

        // includeMissedSteps ignores the CAML conditions, so every step of the crumb is listed.
        List<Step> steps = StepsFor(after, includeMissedSteps: true);
        // A crumb with a single step shows no sub-step list.
        if (steps.Count() > 1)
            await _steps.SyncCollectionNicelyAsync(steps);
        else
            await _steps.UIClearAsync();
    }

    /// <summary>
    /// Without includeMissedSteps only steps whose conditions evaluate true are kept.
    /// </summary>
    private List<Step> StepsFor(Breadcrumb b, bool includeMissedSteps = false) =>
        _currentModuleSteps.Where(step => Breadcrumb.IsSame(step.Breadcrumb, b)
        && (includeMissedSteps || CamlConditions.Evaluate(step.Conditions.Value)))
        .ToList();

    public async Task GotoStepCmdAsync(Step s)
    {
        // Without the navigation feature or a history folder the click does nothing.
        if (FeatureManager.BreadcrumbNavigationFeature.Value && History.HistoryManager.Instance.HasHistoryFolder)
        {
            await StepSequence.Instance.RestoreAsync(s);
        }
    }

    public async Task GotoBreadcrumbCmdAsync(Breadcrumb s)
    {
        if (s == ToModuleSelection)
        {
            await StepSequence.Instance.ToProjectSelectionAsync();
            await App.Current.ToModuleSelectionAsync();
            return;
        }

        if (s == ToProjectSelection)
        {
            await StepSequence.Instance.ToProjectSelectionAsync();
            return;
        }

        if (FeatureManager.BreadcrumbNavigationFeature.Value && History.HistoryManager.Instance.HasHistoryFolder)
        {
            // Takes the first step of the crumb whose conditions hold and that is visible or
            // returnable; if none is found, nothing happens.
            Step? step = StepsFor(s)
                .FirstOrDefault(st => !st.IsHidden.Value || st.CanReturn.Value);

            if (step is not null)
            {
                await StepSequence.Instance.RestoreAsync(step);
            }
        }
    }

    public int TotalSteps { get; set; }

    /// <summary>
    /// Returns the 1-based index of the first step with equal DisplayInformation: the third step
    /// gives 3, no match gives the total count, null gives 0.
    /// </summary>
    public int CurrentStepPosition(Step currentStep)
    {
        int position = 0;

        if (currentStep is null)
            return position;

        foreach (Step s in _currentModuleSteps)
        {
            position++;
            if (string.Equals(s.DisplayInformation.Value, currentStep.DisplayInformation.Value))
            {
                break;
            }
        }
        return position;
    }
}
