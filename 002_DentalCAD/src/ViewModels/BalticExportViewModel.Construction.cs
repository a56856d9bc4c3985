/*
 * Builds the reactive state of the Baltic export view model in its constructor: each derived value
 * is an AutoCompute, UIAutoCompute or type-safe chain that recomputes from license, app mode, jaw
 * conditions, implant existence and the BalticCore teeth and base configurations. Six export slots
 * (U1 to L3) each get a selected target, an enabled flag, a label and a column width, and the
 * enabled flags build on each other, with slot 3 also tied to the monoblock expand in Regular
 * mode. Export is gated by combining demo-license state with a designs-locked state read from
 * SetupControl, so SetupControl must exist before the properties that query it. Selected targets
 * pass through filtered collections whose change callbacks refresh the CAM flags used by
 * CanCAMBeStarted and StartCAMCommand.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.Expands;
using Dental.CAD.ViewModels.PrSt;
using Dental.CAD.Views;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Microsoft.UI.Xaml;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EAppMode = Dental.Utils.Core.EAppMode;

namespace Dental.CAD.ViewModels;
public partial class BalticExportViewModel : ExportViewModelBase
{
	/// <summary>
	/// Backing list for ExportTargets; each Guid is wrapped in an ExportTargetInVM by the
	/// projection passed to ExportTargets.
	/// </summary>
	private readonly ObservableCollection<Guid> _exportTargets = new ObservableCollection<Guid>();
	/// <summary>
	/// Feeds both IsDemoLicense and UIEnabled: while true, UIEnabled is false, but it is also one
	/// of the three conditions IsDemoLicense needs to be false.
	/// </summary>
	public readonly Property<bool> ConsistencyCheck = new Property<bool>();
	private readonly List<ChangeResponse<bool>> _responses = new List<ChangeResponse<bool>>();
	/// <summary>
	/// Backing list for MaterialConfigurations; each string is wrapped in a
	/// MaterialConfigurationInVM.
	/// </summary>
	private readonly ObservableCollection<string> _materialConfigurations = new ObservableCollection<string>();

	public BalticExportViewModel(ToolViewModelBase.CtorArgs args) : base(args)
	{
		// Base
		IsViewSplit = new Property<bool>();
		HidArrows = new UIPropertyS<bool>(UID(nameof(HidArrows)));
		EnhancedMode = new UIPropertyS<bool>(UID(nameof(EnhancedMode)), UIAutoCompute.Get(Dental.Utils.Resources.AppModeProperty, v => v == EAppMode.Enhanced));
		// True for any actual license other than Undefined.
		var regularMode = new Property<bool>(AutoCompute.Get(Dental.Utils.Resources.AppLicenseProperty.Value.ActualLicense, v => v != ELicense.Undefined));

		Exported = new Property<bool>();
		// True unless all three hold at once; for example, with a history folder and the export
		// feature but ConsistencyCheck false, it is true.
		IsDemoLicense = new(UID(nameof(IsDemoLicense)), UIAutoCompute.Get(Dental.CAD.History.HistoryManager.HasHistoryFolderProperty, FeatureManager.ExportFeature, ConsistencyCheck, (hhf, ef, cc) => !(hhf && ef && cc)));
		// Needs a defined license, no export done yet and no demo state, so setting Exported to
		// true drops this condition.
		var canExport = new Property<bool>(AutoCompute.Get(regularMode, Exported, IsDemoLicense, (RM, E, ID) => RM && !E && !ID));
		AddCondition(canExport);

		AffineAppMode = Dental.Utils.Resources.AppModeProperty.ReadonlyValue;

		// The demo text takes priority over the mode; Enhanced mode without demo shows the
		// learning text, and every other case gives an empty string.
		DemoLicenseText = new(UID(nameof(DemoLicenseText)), UIAutoCompute.Get(IsDemoLicense, Dental.Utils.Resources.AppModeProperty, (IsDemoLicense, appMode) => IsDemoLicense ? "DEMO EXPORT\r\nREQUIRED CAD LICENSE" : (appMode == EAppMode.Enhanced ? "LEARNING EXPORT" : string.Empty)));
		ShowDemoLicense = new(UID(nameof(ShowDemoLicense)), UIAutoCompute.Get(LicenseProblem, IsDemoLicense, (licenseProblem, isDemoLicense) => licenseProblem && isDemoLicense));
		ExportOriginalMeshes = new(UID(nameof(ExportOriginalMeshes)), new UIPropertyCA<bool>(OnOptionChanged));
		ExportVestibular = new(UID(nameof(ExportVestibular)), new UIPropertyCA<bool>(OnOptionChanged));
		// Vestibular export is offered only when an implant exists and the view is not split.
		CanExportVestibular = new(UID(nameof(CanExportVestibular)), UIAutoCompute.Get(StateMachine.Instance.GetExistenceProperty(eDentalObject.Implant), IsViewSplit, (implExists, viewSplit) => implExists && !viewSplit));

		// SetupControl
		ExportTargets = new(_exportTargets, this, (id, _) => new ExportTargetInVM(id, this), false);
		// All six slot selections share UpdateSelectionAsync as their change callback.
		SelectedExportTargetU1 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));
		SelectedExportTargetL1 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));
		SelectedExportTargetU2 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));
		SelectedExportTargetL2 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));
		SelectedExportTargetU3 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));
		SelectedExportTargetL3 = new AsyncProperty<Guid>(new AsyncPropertyCA<Guid>(UpdateSelectionAsync));

		var balticCore = BalticCore.Instance;
		var propAntagonistUpperJaw = DataManager.Instance.GetConditionalProperty("antagonistupperjaw");
		var propAntagonistLowerJaw = DataManager.Instance.GetConditionalProperty("antagonistlowerjaw");

		// Slot 1 of each jaw mirrors that jaw's antagonist condition from DataManager.
		EnabledU1 = new(UID(nameof(EnabledU1)), UIAutoCompute.Get(propAntagonistUpperJaw, enable => enable));
		EnabledL1 = new(UID(nameof(EnabledL1)), UIAutoCompute.Get(propAntagonistLowerJaw, enable => enable));
		// Slot 2 also needs a teeth configuration; with the upper antagonist condition true but
		// UpperTeethConfiguration at NoSelection, EnabledU1 is true and EnabledU2 false.
		EnabledU2 = new(UID(nameof(EnabledU2)), UIAutoCompute.Get(balticCore.UpperTeethConfiguration, EnabledU1, (upper, enabled) => upper != ETeethConfiguration.NoSelection && enabled));
		EnabledL2 = new(UID(nameof(EnabledL2)), UIAutoCompute.Get(balticCore.LowerTeethConfiguration, EnabledL1, (lower, enabled) => lower != ETeethConfiguration.NoSelection && enabled));

		// These two flags get no computation here, unlike their neighbours.
		CanSetupPrinting = new(UID(nameof(CanSetupPrinting)));
		CouldSetupPrinting = new(UID(nameof(CouldSetupPrinting)));

		// The mode is read once, so whether the monoblock expand exists and how slot 3 and
		// ShowPrintButtons compute stay fixed for this instance even if the mode changes later.
		if (Dental.Utils.Resources.AppModeProperty.Value == EAppMode.Regular)
		{
			_monoblock = new(this);
			Expands.Add(_monoblock);
			VisibleExpands.UIAdd(_monoblock);

			// Hidden only when the monoblock exports, printing could be set up, at least one jaw
			// has a teeth configuration and at least one jaw has a standard base; clearing any one
			// of these shows the buttons.
			ShowPrintButtons = new(UID(nameof(ShowPrintButtons)), UIAutoCompute.Get(balticCore.UpperBaseConfiguration, balticCore.UpperTeethConfiguration, balticCore.LowerBaseConfiguration, balticCore.LowerTeethConfiguration, _monoblock.Export, CouldSetupPrinting, (ul, u6, ll, l6, monoExp, cSP) =>
				!(monoExp && cSP && (u6 != ETeethConfiguration.NoSelection || l6 != ETeethConfiguration.NoSelection) && (ul == EBaseConfiguration.StandardBase || ll == EBaseConfiguration.StandardBase))));
			// Slot 3 needs the monoblock export flag as well as slot 1 of the same jaw.
			EnabledU3 = new(UID(nameof(EnabledU3)), UIAutoCompute.Get(_monoblock.Export, EnabledU1, (export, enabled) => export && enabled));
			EnabledL3 = new(UID(nameof(EnabledL3)), UIAutoCompute.Get(_monoblock.Export, EnabledL1, (export, enabled) => export && enabled));
		}
		else
		{
			// Same rule without the monoblock and CouldSetupPrinting terms; the lambda receives
			// upper base, upper teeth, lower base and lower teeth in that order, whatever its
			// parameter names say.
			ShowPrintButtons = new(UID(nameof(ShowPrintButtons)), UIAutoCompute.Get(balticCore.UpperBaseConfiguration, balticCore.UpperTeethConfiguration, balticCore.LowerBaseConfiguration, balticCore.LowerTeethConfiguration, (upper, l6, lower, l7) => !((upper == EBaseConfiguration.StandardBase || lower == EBaseConfiguration.StandardBase) && (l6 != ETeethConfiguration.NoSelection || l7 != ETeethConfiguration.NoSelection))));
			// Outside Regular mode slot 3 has no computation, and CanMakeDefault and the slot 3
			// widths depend on it.
			EnabledU3 = new(UID(nameof(EnabledU3)));
			EnabledL3 = new(UID(nameof(EnabledL3)));
		}

		DefaultExportTarget = new Property<Guid>();
		// Making a default needs all six slots enabled at once.
		CanMakeDefault = new(UID(nameof(CanMakeDefault)), UITypeSafeChain.Get<bool>(tsc =>
		{
			return EnabledU1.ChainValue(tsc) &&
			EnabledU2.ChainValue(tsc) &&
			EnabledU3.ChainValue(tsc) &&
			EnabledL1.ChainValue(tsc) &&
			EnabledL2.ChainValue(tsc) &&
			EnabledL3.ChainValue(tsc);
		}));
		MakeDefault = new(UID(nameof(MakeDefault)));

		ExportButtonHelper = new();
		// SetupControl takes the printer, material and profile response callbacks, and the next
		// four properties read its query properties, so it has to be built first.
		SetupControl = new(this, true, PrinterResponseAsync, MaterialResponseAsync, ProfileResponseAsync);
		TooManyObjects = new(UID(nameof(TooManyObjects)), UITypeSafeChain.Get<bool>(tsc => SetupControl.DesignsLimitQP.ChainValue(tsc).Visibility == Visibility.Visible));
		// True only when at least one designs-limit problem exists and every one is ignorable:
		// counts 2 and 2 give true, and 0 and 0 give false.
		OnlySkip = new(UID(nameof(OnlySkip)), UITypeSafeChain.Get<bool>(tsc => SetupControl.DesignsLimitQP.ChainValue(tsc) is var p && SetupControl.IgnorableProblemsQP.ChainValue(tsc) is var i && p.Count > 0 && i.Count == p.Count));
		// Needs the comparison of ELCB.SendCAM with EDesignsLimit.NotLicensed to hold and SendCAM
		// to appear among the license problems.
		TooManyCAMs = new(UID(nameof(TooManyCAMs)), UITypeSafeChain.Get<bool>(tsc => SetupControl.LicenseProblemsQP.ChainValue(tsc) is var qp && ELCB.SendCAM == EDesignsLimit.NotLicensed && qp.Problems.Contains(ELCB.SendCAM)));
		// Since && binds tighter than ||, TooManyCAMs locks on its own; otherwise the designs lock
		// when problems are not only skippable, printing can be set up and both a material and a
		// profile are selected.
		var designsLocked = new Property<bool>(AutoCompute.Get(SetupControl.SelectedMaterial, SetupControl.SelectedProfile, CanSetupPrinting, OnlySkip, TooManyCAMs, (m, p, cSP, oS, tMC) => tMC || !oS && cSP && m is not null && p is not null));
		// Export is possible only with no demo state and no lock.
		CanExport = new(UID(nameof(CanExport)), UIAutoCompute.Get(IsDemoLicense, designsLocked, (idl, dl) => !idl && !dl));
		ExportCmd = new AsyncRelayCommand(RCCA(nameof(ExportCmd)), null, ExportAsync);

		// SelectExportTargetAnalisysService
		var isCAMSelected = new Property<bool>();
		var isStartableCAMSelected = new Property<bool>();

		void UpdateIsCAMSelected()
		{
			// Reads the UI snapshot of the filtered selection, so it reflects the state when the
			// filter last produced a result.
			isCAMSelected.Set(SelectExportTargetAnalisysService.ContainsExportTargetFromWorkflowType(SelectedExportTargets.Result.UI, EBalticExportTargetWorkflowType.CAM));
		}
		void UpdateIsStartableCAMSelected()
		{
			// The startable-CAM property value is sampled only when this runs, which happens only
			// from the filter callback.
			isStartableCAMSelected.Set(SelectExportTargetAnalisysService.ContainsExportTargetFromWorkflowType(VisLib.Core.StateMachine.Instance.IsStartableCAMProperty.Value, SelectedExportTargets.Result.UI, EBalticExportTargetWorkflowType.CAM));
		}

		// The six slot selections and six enabled flags are handed to the filter together with
		// IsActiveCamTarget.
		var exportTargetsFilterArgs = new FilteredObservableCollection<ExportTargetInVM>.CtorArgs(IsActiveCamTarget,
			[SelectedExportTargetU1, SelectedExportTargetL1, SelectedExportTargetU2, SelectedExportTargetL2, SelectedExportTargetU3, SelectedExportTargetL3, EnabledU1, EnabledL1, EnabledU2, EnabledL2, EnabledU3, EnabledL3]);

		SelectedExportTargets = new FilteredObservableCollection<ExportTargetInVM>(exportTargetsFilterArgs, this, ExportTargets.Output,
			(_, _) =>
			{
				// Both CAM flags are set only here, each time the filtered selection changes.
				UpdateIsCAMSelected();
				UpdateIsStartableCAMSelected();
			});

		// Collects the targets whose CAM button is checked, for StartCAMCommand to reset.
		var coArgs = new FilteredObservableCollection<ExportTargetInVM>.CtorArgs(exp => exp.IsCAMSetterBtnChecked);
		var coToChangeCAMState = new FilteredObservableCollection<ExportTargetInVM>(coArgs, this, ExportTargets.Output, OnCAMStateTargetsFiltered);

		// Starting the CAM needs a startable CAM target selected, no CAM target already selected,
		// no demo state and no design lock.
		CanCAMBeStarted = new(UID(nameof(CanCAMBeStarted)), UIAutoCompute.Get(isStartableCAMSelected, isCAMSelected, IsDemoLicense, designsLocked, (isStartableCAMSelected, isCAMSelected, isDemoLicense, designsLocked) => isStartableCAMSelected && !isCAMSelected && !isDemoLicense && !designsLocked));

		StartCAMCommand = new AsyncRelayCommand(RCCA(nameof(StartCAMCommand)), null, async () =>
		{
			// The per-target CAM buttons are cleared before the export that starts the CAM, so no
			// target still shows as checked or open for serial entry once it runs.
			foreach (ExportTargetInVM exportTarget in coToChangeCAMState.Result.UI)
			{
				exportTarget.IsCAMSetterBtnChecked = false;
				exportTarget.CanEnterUnitSerialCAM = false;
				exportTarget.HaveSerialCAM = false;
			}
			// Runs the export only after every checked target has been reset.
			await ExportWithOptionAsync();
		});

		_lastExportDestination = new Property<LTSFolder>();
		// Hidden while an export is in progress, even if a last destination is known.
		HaveLastExportDestination = new(UID(nameof(HaveLastExportDestination)), UIAutoCompute.Get(_lastExportDestination, ExportButtonHelper.InProgress, (v, p) => v != null && !p));
		OpenLastFolderCmd = new AsyncRelayCommand(RCCA(nameof(OpenLastFolderCmd)), null, OpenLastFolderImplAsync);

		// Changes go to the local function at the end of the constructor.
		OverwriteOriginalFiles = new(UID(nameof(OverwriteOriginalFiles)), new UIPropertyCA<bool>((_, self) => OnOverwriteOriginalFilesChanged(self.Value)));
		// Offered when slot 1 of either jaw is enabled.
		CanOverwriteOriginalFiles = new(UID(nameof(CanOverwriteOriginalFiles)), UITypeSafeChain.Get<bool>(tsc => EnabledU1.ChainValue(tsc) || EnabledL1.ChainValue(tsc)));
		ExportComponents = new(UID(nameof(ExportComponents)), UIAutoCompute.Get(Dental.Utils.Resources.AppModeProperty, appMode => appMode == EAppMode.Regular));

		// All three slots of a jaw compute from the same two inputs, so their labels are always
		// equal.
		TextU1 = new(UID(nameof(TextU1)), UIAutoCompute.Get(balticCore.UpperTeethConfiguration, balticCore.UpperBaseConfiguration, (u, ub) => BalticExportTeethTypeTextConverter.Convert(u, ub)));
		TextL1 = new(UID(nameof(TextL1)), UIAutoCompute.Get(balticCore.LowerTeethConfiguration, balticCore.LowerBaseConfiguration, (l, lb) => BalticExportTeethTypeTextConverter.Convert(l, lb)));
		TextU2 = new(UID(nameof(TextU2)), UIAutoCompute.Get(balticCore.UpperTeethConfiguration, balticCore.UpperBaseConfiguration, (u, ub) => BalticExportTeethTypeTextConverter.Convert(u, ub)));
		TextL2 = new(UID(nameof(TextL2)), UIAutoCompute.Get(balticCore.LowerTeethConfiguration, balticCore.LowerBaseConfiguration, (l, lb) => BalticExportTeethTypeTextConverter.Convert(l, lb)));
		TextU3 = new(UID(nameof(TextU3)), UIAutoCompute.Get(balticCore.UpperTeethConfiguration, balticCore.UpperBaseConfiguration, (u, ub) => BalticExportTeethTypeTextConverter.Convert(u, ub)));
		TextL3 = new(UID(nameof(TextL3)), UIAutoCompute.Get(balticCore.LowerTeethConfiguration, balticCore.LowerBaseConfiguration, (l, lb) => BalticExportTeethTypeTextConverter.Convert(l, lb)));

		// A disabled slot collapses to zero width, and enabled slots share the row equally as star
		// columns.
		WidthU1 = new(UID(nameof(WidthU1)), UIAutoCompute.Get(EnabledU1, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));
		WidthL1 = new(UID(nameof(WidthL1)), UIAutoCompute.Get(EnabledL1, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));
		WidthU2 = new(UID(nameof(WidthU2)), UIAutoCompute.Get(EnabledU2, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));
		WidthL2 = new(UID(nameof(WidthL2)), UIAutoCompute.Get(EnabledL2, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));
		WidthU3 = new(UID(nameof(WidthU3)), UIAutoCompute.Get(EnabledU3, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));
		WidthL3 = new(UID(nameof(WidthL3)), UIAutoCompute.Get(EnabledL3, v => v ? new GridLength(1, GridUnitType.Star) : new GridLength(0)));

		var upperHasImplant = StateMachine.Instance.GetExistenceProperty(eDentalObject.UpperImplant);
		var upperHasImplantAntagonist = StateMachine.Instance.GetExistenceProperty(eDentalObject.UpperImplantAntagonist);
		// The upper jaw qualifies when it has an implant or implant antagonist, uses a standard
		// base and its antagonist condition holds.
		var doUpperStd = new Property<bool>(AutoCompute.Get(upperHasImplant, upperHasImplantAntagonist, balticCore.UpperBaseConfiguration, propAntagonistUpperJaw, (uh, lh, bc, l) => (uh || lh) && bc == EBaseConfiguration.StandardBase && l));
		var lowerHasImplant = StateMachine.Instance.GetExistenceProperty(eDentalObject.LowerImplant);
		var lowerHasImplantAntagonist = StateMachine.Instance.GetExistenceProperty(eDentalObject.LowerImplantAntagonist);
		// Same rule for the lower jaw with the lower-jaw inputs.
		var doLowerStd = new Property<bool>(AutoCompute.Get(lowerHasImplant, lowerHasImplantAntagonist, balticCore.LowerBaseConfiguration, propAntagonistLowerJaw, (iA, h, lb, lj) => (iA || h) && lb == EBaseConfiguration.StandardBase && lj));
		// Only Regular mode qualifies, and then either jaw is enough; CannotGoWithArtegral is its
		// inverse.
		_canGoWithArtegral = new Property<bool>(AutoCompute.Get(Dental.Utils.Resources.AppModeProperty, doUpperStd, doLowerStd, (appMode, doU, doL) => appMode == EAppMode.Regular && (doU || doL)));
		CannotGoWithArtegral = new(UID(nameof(CannotGoWithArtegral)), UIAutoCompute.Get(_canGoWithArtegral, cgwa => !cgwa));

		// Both custom expands work on the same SetupControl and go into Expands, but unlike the
		// monoblock they are not added to VisibleExpands here.
		CustomPrinterExpand = new CustomPrinterExpand(SetupControl);
		Expands.Add(CustomPrinterExpand);
		CustomMaterialExpand = new CustomMaterialExpand(SetupControl);
		Expands.Add(CustomMaterialExpand);
		ProjectName = new(UID(nameof(ProjectName)), new UIPropertyCA<string>(OnTextChanged));
		MaterialConfigurations = new(_materialConfigurations, this, (m, _) => new MaterialConfigurationInVM(m, this), false);

		StartCAMIconKey = new(UID(nameof(StartCAMIconKey)), UITypeSafeChain.Get<string>(GetCamAppKey));

		UIEnabled = new(UID(nameof(UIEnabled)), UIAutoCompute.Get(LicenseProblem, ConsistencyCheck, (a, b) => !a && !b));
		
		GetCreditsResult = new(UID(nameof(GetCreditsResult)));
		// Pay-per-use shows when the actual license has any of four flags set.
		ShowPayPerUse = new(UID(nameof(ShowPayPerUse)), UIAutoCompute.Get(Dental.Utils.Resources.AppLicenseProperty.Value.ActualLicense,
			l => l.HasFlag(ELicense.Goods) || l.HasFlag(ELicense.Blue) || l.HasFlag(ELicense.ImplantFlag) || l.HasFlag(ELicense.GoodsImplant)));

		// Shows a placeholder until a credits result exists; a cost of 5 then reads as "5
		// <currency> +VAT".
		CreditCostText = new(UID(nameof(CreditCostText)), UIAutoCompute.Get(GetCreditsResult, p => p is null ? "Execute call to know" : $"{p.CreditUsageCost.CreditsToPay} {p.CreditUsageCost.Currency} +VAT"));

		// Shows remaining and external credits joined by " + ", or the same placeholder when there
		// is no result.
		CreditAvailableText = new(UID(nameof(CreditAvailableText)), UIAutoCompute.Get(GetCreditsResult, properties => properties is null ? "Execute call to know" : $"{properties.CreditsLeft} + {properties.ExternalCredits}"));

		// Local functions
		void OnOverwriteOriginalFilesChanged(bool value)
		{
			// Overwriting mirrors into ExportOriginalMeshes; turning it on also forces
			// ExportVestibular on, while turning it off leaves ExportVestibular unchanged.
			ExportOriginalMeshes.Value = value;
			if (value)
				ExportVestibular.Value = true;
		}
	}
}
