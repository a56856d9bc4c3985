/*
 * Drives the export screen's export logic. It covers the choice of export target per jaw slot
 * (U1–U3, L1–L3) and the preparation of a CAM file in the destination folder. It also handles
 * pay-per-use credits and export logging through the portal, and loads library and project data on
 * activation. Any change to a selection, option, setup response or filtered CAM target calls
 * ResetLastExport, which clears the cached context, scene folder and start file of the previous
 * export. UpdateProjectName refreshes ProjectName, which CreateProjectCreditsV1 and LogCadExport
 * copy into their portal requests.
 */
using System.Text;
using ColorCode.Common;
using Dental.CAD.Logic.Baltic;
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.Expands;
using Dental.CAD.ViewModels.PrSt;
using Microsoft.UI.Xaml;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.External;
using Dental.Utils.License;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.SuiteAPI.Models;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;

using DataManager = Dental.CAD.Manager.DataManager;
using ExportContext = Dental.CAD.Tools.Tools.ExportContext;

namespace Dental.CAD.ViewModels;

public partial class BalticExportViewModel : ExportViewModelBase
{
	/// <summary>
	/// Fixed identifiers for export destinations; GetTarget falls back to ToSkip when no export
	/// target is an internal-printing one.
	/// </summary>
	public static readonly Guid ToOKET = new("826468e2-07dd-4025-894d-ec819d3aacb9");
	public static readonly Guid ToScans = new("826468e2-07dd-4025-894d-ec819d3aacba");
	public static readonly Guid ToBlanks = new("826468e2-07dd-4025-894d-ec819d3aacbb");
	public static readonly Guid ToInternalPrinting = new("826468e2-07dd-4025-894d-ec819d3eecbb");
	public static readonly Guid ToSkip = new("826468e2-07ff-4025-894d-ec819d3eecbb");
	public static readonly Guid ToSTL = new("826468e2-07dd-4025-894d-ec819d3aacbc");

	/// <summary>
	/// For demo mode, the resource key puts AffineAppMode between "Message_Demo" and "License";
	/// otherwise the result is an empty string.
	/// </summary>
	private string GetDemoLicenseMessage(bool isDemo, Dental.Utils.Core.EAppMode mode) => isDemo ? Resources.GetString("Message_Demo" + AffineAppMode + "License") : string.Empty;

	/// <summary>
	/// Each of these handlers only clears the cached last export, whatever the new value is.
	/// </summary>
	private void OnSelectionChanged(bool value, bool previous, UIPropertyBase<bool> property) => ResetLastExport();

	private void OnOptionChanged(bool value, bool previous, UIPropertyBase<bool> property) => ResetLastExport();

	private void OnCAMStateTargetsFiltered(ObservableCollectionBase<ExportTargetInVM, ExportTargetInVM, IProperty> _, List<ExportTargetInVM> __) => ResetLastExport();

	/// <summary>
	/// Returns true only when every enabled slot points to one shared target and that target is not
	/// the default. For example, U1 and L1 both enabled on target A with default B gives true, and
	/// U1 on A with L1 on B gives false. With no slot enabled, common stays null and the result is
	/// false.
	/// </summary>
	private bool DiffersFromDefaultTarget(ITypeSafeChain chain)
	{
		Guid targetU1 = SelectedExportTargetU1.ChainValue(chain);
		bool enabledU1 = EnabledU1.ChainValue(chain);
		Guid targetL1 = SelectedExportTargetL1.ChainValue(chain);
		bool enabledL1 = EnabledL1.ChainValue(chain);
		Guid targetU2 = SelectedExportTargetU2.ChainValue(chain);
		bool enabledU2 = EnabledU2.ChainValue(chain);
		Guid targetL2 = SelectedExportTargetL2.ChainValue(chain);
		bool enabledL2 = EnabledL2.ChainValue(chain);

		Guid targetU3 = SelectedExportTargetU3.ChainValue(chain);
		bool enabledU3 = EnabledU3.ChainValue(chain);
		Guid targetL3 = SelectedExportTargetL3.ChainValue(chain);
		bool enabledL3 = EnabledL3.ChainValue(chain);
		
		Guid defaultTarget = DefaultExportTarget.ChainValue(chain);
		// A disabled slot becomes null, so it neither sets nor breaks the shared target.
		Guid? u1 = enabledU1 ? targetU1 : null;
		Guid? l1 = enabledL1 ? targetL1 : null;
		Guid? u2 = enabledU2 ? targetU2 : null;
		Guid? l2 = enabledL2 ? targetL2 : null;
		
		Guid? u3 = enabledU3 ? targetU3 : null;
		Guid? l3 = enabledL3 ? targetL3 : null;
		
		// Starts from the first enabled slot in U1, L1, U2, L2, U3, L3 order; each check below
		// clears it on any mismatch.
		Guid? common = u1 ?? l1 ?? u2 ?? l2 ?? u3 ?? l3;

		if (u1.HasValue && u1 != common)
			common = null;
		if (l1.HasValue && l1 != common)
			common = null;
		if (u2.HasValue && u2 != common)
			common = null;
		if (l2.HasValue && l2 != common)
			common = null;
		if (u3.HasValue && u3 != common)
			common = null;
		if (l3.HasValue && l3 != common)
			common = null;

		// Evaluating this check also clears the cached last export.
		ResetLastExport();
		return common.HasValue && common != defaultTarget;
	}

	/// <summary>
	/// Counts the enabled slots whose target passes InternalPrinting. Three such slots make this
	/// true, and two or fewer make it false.
	/// </summary>
	private bool TooManyInternalPrints(ITypeSafeChain chain)
	{
		var n = 0;

		if (EnabledU1.ChainValue(chain) && InternalPrinting(SelectedExportTargetU1.ChainValue(chain)))
		{
			n++;
		}
		if (EnabledU2.ChainValue(chain) && InternalPrinting(SelectedExportTargetU2.ChainValue(chain)))
		{
			n++;
		}
		if (EnabledU3.ChainValue(chain) && InternalPrinting(SelectedExportTargetU3.ChainValue(chain)))
		{
			n++;
		}
		
		if (EnabledL1.ChainValue(chain) && InternalPrinting(SelectedExportTargetL1.ChainValue(chain)))
		{
			n++;
		}
		if (EnabledL2.ChainValue(chain) && InternalPrinting(SelectedExportTargetL2.ChainValue(chain)))
		{
			n++;
		}
		if (EnabledL3.ChainValue(chain) && InternalPrinting(SelectedExportTargetL3.ChainValue(chain)))
		{
			n++;
		}

		// no more than two printings allowed
		return n > 2;
	}

	private void ResetLastExport()
	{
		_lastContext = null;
		_lastSceneFolder = null;
		_lastStartFile = null;
	}

	/// <summary>
	/// Item1 reports success, Item2 carries the project name and Item3 the folder. The export
	/// context's destination is preferred over the stored project folder, and if both are null the
	/// user is told and Item1 is false.
	/// </summary>
	private async Task<Tuple<bool, string?, LTSFolder?>> PrepareFolderForCAMAsync(ExportContext ctx)
	{
		string projName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);

		LTSFolder? projectFolder = ctx.DstFolder ?? DataStorage.ProjectFolder.Value;
		if (projectFolder is null)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("Message_NoProjectFolderTitle"), Resources.GetString("Message_NoProjectFolderText"), new DialogID());
			return new Tuple<bool, string?, LTSFolder?>(false, null, null);
		}

		return new Tuple<bool, string?, LTSFolder?>(true, projName, projectFolder);
	}

	/// <summary>
	/// Every failure path returns a fresh LaunchResult: no folder, no CAM app, a failed write
	/// (after showing its message), or an exception (logged and swallowed).
	/// </summary>
	private async Task<LaunchResult> PrepareFileForCAMAsync(ExportContext ctx)
	{
		LaunchResult result = new LaunchResult();

		try
		{
			// prepare our target folder	
			Tuple<bool, string?, LTSFolder?> camSetup = await PrepareFolderForCAMAsync(ctx);
			if (!camSetup.Item1)
				return result;

			// The upper-jaw CAM app is preferred and the lower one is the fallback.
			CAM? camApp = GetCAM(ctx.U) ?? GetCAM(ctx.L);
			if (camApp is null)
				return result;

			// write a CAM file
			await ExternalAppLauncher.WriteBalticCAMFileAsync(camApp, camSetup.Item3!, camSetup.Item2, result);
			if (!result.Success)
			{
				await MessageBox.ShowOkAsync(Resources.GetString("PrepareCAM_Title"), result.Message, new DialogID());
				result = new LaunchResult();
			}
		}
		catch(Exception e)
		{
			RunningLog.Instance.LogException(e);
			result = new LaunchResult();
		}

		return result;
	}

	public IRelayCommand ExportCmd { get; }

	/// <summary>
	/// Passing null rebuilds ProjectName without a material suffix before it is sent. ProjectType
	/// is fixed to Splinting here, whereas credits use DetermineProjectType.
	/// </summary>
	private async Task LogCadExport()
	{
		this.UpdateProjectName(null);

		CadExport ci = new CadExport();
		ci.ProjectName = ProjectName.Value;
		ci.Module = Resources.AppModeProperty.ToString();
		ci.CadVersion = Resources.AppVersion.ToString();
		ci.InputHash = BalticCore.Instance.PayPerUseHash.Value?.AsString;
		// Requires a loaded project file; the null-forgiving access throws otherwise.
		ci.ProjectID = App.Current.ProjectFile.Value!.Id.Value;
		ci.ProjectType = EProjectType.Splinting;
		APIResult<bool> ret = await PortalServices.Instance.LogCadExport(ci);
		return;
	}

	/// <summary>
	/// The checks run in order: a missing pay-per-use hash fails, then a pay-per-use license
	/// without internet fails. A positive cost asks for Yes/No confirmation, and a cost of zero
	/// skips the dialog. The result is the portal call's success flag.
	/// </summary>
	private async Task<bool> UseCredits()
	{
		if (BalticCore.Instance.PayPerUseHash.Value is null)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("BalticExport_PayPerUse_NoHash_Title"), Resources.GetString("BalticExport_PayPerUse_NoHash_Message"));
			return false;
		}

		if (Resources.AppLicenseProperty.Value!.ActualLicense.Value == ELicense.PayPerUse && !InternetAvailability.Instance.IsAvailable.Value)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("BalticExport_PayPerUse_NoServerConnection_Title"), Resources.GetString("BalticExport_PayPerUse_NoServerConnection_Message"));
			return false;
		}

		EDialogResult answer = EDialogResult.Ok;
		// GetCreditsResult is filled during InitializeAsync; the null-forgiving access relies on
		// that.
		if (GetCreditsResult.Value!.Costs > 0)
			answer = await MessageBox.ShowYesNoAsync(Resources.GetString("BalticExport_SpentCredits_Title"),
				Resources.GetString("BalticExport_SpentCredits_Message", GetCreditsResult.Value!.Costs),
				ContentDialogButton.Primary);
				
		if (answer != EDialogResult.Ok)
			return false;

		this.UpdateProjectName(null);

		ProjectCreditsV1 cr = CreateProjectCreditsV1();
		APIResult<bool> ret = await PortalServices.Instance.OrgUseCredits(cr);
		return ret.IsSuccess;
	}

	/// <summary>
	/// Either antagonist condition turns a single-jaw project into its antagonist variant. For
	/// example, LowerJaw with "antagonistupperjaw" set gives LowerAndAntagonist. Modes other than
	/// the three listed give None.
	/// </summary>
	private EProjectType DetermineProjectType()
	{
		bool al = DataManager.Instance.GetConditionValue("antagonistlowerjaw");
		bool au = DataManager.Instance.GetConditionValue("antagonistupperjaw");
		bool a2 = al || au;

		return Resources.AppModeProperty.Value switch
		{
			EAppMode.UpperJaw => a2 ? EProjectType.Full : EProjectType.UpperJaw,
			EAppMode.SplintingJaw => EProjectType.Splinting,
			EAppMode.LowerJaw => a2 ? EProjectType.LowerAndAntagonist : EProjectType.LowerJaw,
			_ => EProjectType.None
		};
	}

	private ProjectCreditsV1 CreateProjectCreditsV1()
	{
		ProjectCreditsV1 projectCreditsV1 = new ProjectCreditsV1();
		projectCreditsV1.ProjectName = ProjectName.Value;
		projectCreditsV1.Module = Resources.AppModeProperty.ToString();
		projectCreditsV1.CadVersion = Resources.AppVersion.ToString();
		projectCreditsV1.InputHash = BalticCore.Instance.PayPerUseHash.Value?.AsString;
		projectCreditsV1.ProjectID = App.Current.ProjectFile.Value!.Id.Value;
		projectCreditsV1.ProjectType = DetermineProjectType();
		return projectCreditsV1;
	}

	public IRelayCommand StartCAMCommand { get; }

	public IRelayCommand OpenLastFolderCmd { get; }
	/// <summary>
	/// Does nothing when no export destination is recorded. An open failure is logged and the
	/// folder path is shown in a dialog.
	/// </summary>
	private async Task OpenLastFolderImplAsync()
	{
		LTSFolder? folder = _lastExportDestination.Value;
		if (folder is not null)
		{
			try
			{
				await folder.OpenInExplorerAsync();
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				await MainViewModel.InformationDialog(Resources.GetString("Export_NoFolder_Title")!, Resources.GetString("Export_NoFolder_Text", folder.Path)!);
			}
		}
	}

	/// <summary>
	/// Base and setup-control initialization come first. The library is then loaded and its runtime
	/// version stored for comparison on reactivation, and project entries are filled. Credits are
	/// fetched last and stored in GetCreditsResult for UseCredits.
	/// </summary>
	protected override async Task InitializeAsync()
	{
		await base.InitializeAsync();

		// initialize the setup control
		await this.SetupControl.InitAsync();

		CadWTDLPL lib = CadWTDLPL.Instance;
		await lib.LoadOnceAsync();
		this._libRuntimeVersion = lib.GetRuntimeVersion();
		await this.FillEntriesAsync(lib);

		APIResult<GetCreditsV1> getCredits = await PortalServices.Instance.OrgGetCredits(this.CreateProjectCreditsV1());
		this.GetCreditsResult.Set(getCredits.Data, false, true, true);
	}

	/// <summary>
	/// Entries are refilled only when the library's runtime version differs from the one stored at
	/// the last fill.
	/// </summary>
	public override async Task OnReactivatingAfterSettingsAsync()
	{
		await base.OnReactivatingAfterSettingsAsync();

		await this.SetupControl.OnReactivatingAfterSettingsAsync();

		CadWTDLPL lib = CadWTDLPL.Instance;
		await lib.LoadOnceAsync();
		if (this._libRuntimeVersion != lib.GetRuntimeVersion())
		{
			this._libRuntimeVersion = lib.GetRuntimeVersion();
			await this.FillEntriesAsync(lib);
		}
	}

	/// <summary>
	/// The project XML is read from the stored project folder, under a file name formatted from the
	/// project name.
	/// </summary>
	private async Task FillEntriesAsync(CadWTDLPL lib)
	{
		this._wtd = lib.Item;
		string sn = Resources.GetString("DentalProjectFileName", DataManager.Instance.GetData(EDataManagerDataType.ProjectName));
		this._dp = await ConstructionInfoManager.GetXMLDataAsync(DataStorage.ProjectFolder.Value, sn);
	}

	/// <summary>
	/// Every setup response clears the cached last export before anything else runs.
	/// </summary>
	private Task PrinterResponseAsync(PSSetupControl src)
	{
		this.ResetLastExport();
		return this.CustomPrinterExpand.ResponseAsync(src, this);
	}

	private async Task MaterialResponseAsync(PSSetupControl src)
	{
		this.ResetLastExport();
		await this.CustomMaterialExpand.ResponseAsync(src, this);

		// After the material expand has handled the response, the selected material is appended to
		// ProjectName.
		Material? m = src.GetSelectedMaterial();
		this.UpdateProjectName(m);
	}

	private Task ProfileResponseAsync(PSSetupControl src)
	{
		this.ResetLastExport();
		return Task.CompletedTask;
	}

	/// <summary>
	/// The project file name wins over the start file name when it is non-empty. With a material,
	/// the name becomes "name - material": project "Case7" with material "Zirc" gives "Case7 -
	/// Zirc".
	/// </summary>
	private void UpdateProjectName(Material? m)
	{
		string fsfn = App.Current.StartFile?.Name ?? string.Empty;
		string pfn = App.Current.ProjectFile.Value?.Name.Value ?? string.Empty;
		string n = string.IsNullOrEmpty(pfn) ? fsfn : pfn;
		this.ProjectName.Set(m is null ? (n ?? "") : (n + " - " + m.DisplayName), false, true, true);
	}

	/// <summary>
	/// Disposes every change response, then empties the list so the same responses are not disposed
	/// again.
	/// </summary>
	private void DestroyResponses()
	{
		foreach (ChangeResponse<bool> r in this._responses)
		{
			r.Dispose();
		}

		// clear the container object
		this._responses.Clear();
	}

	/// <summary>
	/// FirstOrDefault yields Guid.Empty when no export target passes InternalPrinting, and that
	/// case maps to ToSkip.
	/// </summary>
	public Guid GetTarget()
	{
		Guid v = this._exportTargets.FirstOrDefault(InternalPrinting);
		return v == Guid.Empty ? ToSkip : v;
	}
}
