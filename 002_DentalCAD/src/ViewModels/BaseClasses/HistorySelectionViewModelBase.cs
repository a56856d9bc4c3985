/*
 * Base view model for a page that lists project files and the scene histories inside them, lets
 * the user pick one, and opens it as the working scene. Choosing a project through SelectedProject
 * sets the DataStorage project folder and calls GetHistoriesAsync, which fills Histories newest
 * first and selects the first entry; OpenSceneAsync then publishes the scene's folders and names
 * and builds the main page. Static state is shared across instances: SelectGuid, the one-shot
 * forced file and scene taken from App switches, and NavigatesToMainPage. A 200 ms timer mirrors
 * background task progress, and project-folder change events set a flag that OnReturnAsync uses to
 * refresh the list. Derived classes supply refresh, load, delete, duplicate, rename and the
 * reaction to a history selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Logic;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Sync;
using Dental.Utils.DataServices;
using Dental.Utils.License;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.VisLib.Core;
using Dental.VisLibPP.FileFormats;
using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.CAD.ViewModels.BaseClasses;

public abstract class HistorySelectionViewModelBase : PaneViewModelBase, IReturnedTo
{
	/// <summary>
	/// One-shot value filled from the App file switch in the constructor and handed out once by
	/// ExtForceLoading.
	/// </summary>
	private static LTSFile _forceLoading;

	private static LTSFolder _forceScene;

	/// <summary>
	/// Polls ParallelAsyncTaskDispatcher progress every 200 ms; it is disabled in DisposeManaged.
	/// </summary>
	private readonly TaskTimer<HistorySelectionViewModelBase> _timer;

	/// <summary>
	/// Set by OnProjectsFolderChangeAsync and read by OnReturnAsync; only ResetNeedsRefresh clears
	/// it.
	/// </summary>
	private bool _needsRefresh;

	/// <summary>
	/// Guid.Empty means no project is preselected; the constructor overwrites it when App has an ID
	/// switch.
	/// </summary>
	public static readonly Property<Guid> SelectGuid = new Property<Guid>(new PropertyCA<Guid>(null, Guid.Empty));

	public readonly UIPropertyS<double> ProgressValue;

	public readonly UIPropertyS<bool> ProgressVisible;

	public readonly UIPropertyS<bool> ProgressIsIndeterminate;

	public readonly Contexter<SceneInformation, HistorySelectionViewModelBase, ContextedSceneInformation> ContextedHistories;

	/// <summary>
	/// Selection among ContextedHistories, paired with an IndexedOn keyed by each entry's
	/// Data.Folder; changes run the derived AfterSelectedHistoryChangedAsync.
	/// </summary>
	public readonly AsyncUIPropertyC<ContextedSceneInformation> SelectedHistory;

	public readonly CollectionWatcher<SceneInformation> HistoriesCW;

	public readonly Contexter<ProjectFile, HistorySelectionViewModelBase, ContextedProjectFile> ContextedProjects;

	public readonly CollectionWatcher<ProjectFile> ProjectsCW;

	/// <summary>
	/// True only while the selected history reports CanMigrate and no busy popup is open; it gates
	/// MigrateHistoryCommand.
	/// </summary>
	public readonly UIPropertyS<bool> CanMigrate;

	public readonly UIProperty<bool> IsProjectPreSelected;

	public readonly UIProperty<bool> CanClickButtons;

	public readonly UIPropertyS<bool> IsBusyPopupOpen;

	public readonly UIPropertyC<string> BusyPopupText;

	public readonly UIPropertyC<string> AdditionalMessage;

	/// <summary>
	/// True only while the busy popup is closed and AdditionalMessage is non-empty.
	/// </summary>
	public readonly UIPropertyS<bool> AdditionalMessageShown;

	protected readonly ObservableCollection<SceneInformation> Histories = new ObservableCollection<SceneInformation>();

	public readonly ObservableCollection<ProjectFile> Projects = new ObservableCollection<ProjectFile>();

	public AsyncUIPropertyC<ContextedProjectFile> SelectedProject { get; }

	/// <summary>
	/// Read-once getter: it returns the stored file and clears it, so a second read returns null
	/// until a constructor stores a new switch value.
	/// </summary>
	public static LTSFile ExtForceLoading
	{
		get
		{
			LTSFile result = _forceLoading;
			_forceLoading = null;
			return result;
		}
	}

	public static LTSFolder ExtForceScene
	{
		get
		{
			LTSFolder result = _forceScene;
			_forceScene = null;
			return result;
		}
	}

	public LTSFolder ProjectsFolder { get; set; }

	/// <summary>
	/// Reset to false by each constructor and set to true in OpenSceneAsync just before the main
	/// page is set up.
	/// </summary>
	public static bool NavigatesToMainPage { get; protected set; }

	public override bool NeedsThemeUpdates => true;

	protected HistorySelectionViewModelBase()
	{
		// Recomputed from SelectGuid, e.g. Guid.Empty gives false and any other Guid gives true.
		IsProjectPreSelected = new UIProperty<bool>(UID(), UIAutoCompute.Get<bool, Guid>(SelectGuid, (Guid a) => a != Guid.Empty));
		NavigatesToMainPage = false;
		Guid? iDSwitch = App.Current.GetIDSwitch();
		if (iDSwitch.HasValue)
		{
			SelectGuid.Set(iDSwitch.Value);
		}
		// Every construction replaces both one-shot values with the current App switches,
		// including null.
		_forceLoading = App.Current.GetFileSwitch();
		_forceScene = App.Current.GetSceneSwitch();
		// Unregistered in DisposeManaged, so this instance stops receiving folder-change events
		// once disposed.
		DataStorage.ProjectFolderChangedAsync.Add(OnProjectsFolderChangeAsync);
		ContextedProjects = new Contexter<ProjectFile, HistorySelectionViewModelBase, ContextedProjectFile>(Projects, this, (ProjectFile a, HistorySelectionViewModelBase b) => new ContextedProjectFile(a, b));
		ContextedHistories = new Contexter<SceneInformation, HistorySelectionViewModelBase, ContextedSceneInformation>(Histories, this, (SceneInformation a, HistorySelectionViewModelBase b) => new ContextedSceneInformation(a, b));
		SelectedHistory = new AsyncUIPropertyC<ContextedSceneInformation>(UID(), new AsyncUIPropertyCA<ContextedSceneInformation>(AfterSelectedHistoryChangedAsync, null, default, null, false, new IndexedOn<ContextedSceneInformation, string>(() => ContextedHistories, (ContextedSceneInformation h) => h.Data.Folder)));
		BusyPopupText = new UIPropertyC<string>(UID(), UIAutoCompute.Get<string>(BusyMessage.Message));
		IsBusyPopupOpen = new UIPropertyS<bool>(UID(), UIAutoCompute.Get<bool, string>(BusyPopupText, IsNotBlank));
		ProjectsCW = new CollectionWatcher<ProjectFile>(Projects);
		HistoriesCW = new CollectionWatcher<SceneInformation>(Histories);
		AdditionalMessage = new UIPropertyC<string>(UID());
		AdditionalMessageShown = new UIPropertyS<bool>(UID(), UIAutoCompute.Get<bool, bool, string>(IsBusyPopupOpen, AdditionalMessage, (bool a, string b) => !a && !string.IsNullOrEmpty(b)));
		// With no project, the project and scene folders are cleared, an empty range goes to
		// Histories and the history selection is reset; with a project, its folder becomes
		// current, the scene folder is cleared and its histories are loaded.
		SelectedProject = new AsyncUIPropertyC<ContextedProjectFile>(UID(), new AsyncUIPropertyCA<ContextedProjectFile>(async delegate(bool enforce, AsyncUIPropertyBase<ContextedProjectFile> self)
		{
			ProjectFile p = self.Value?.Data;
			App.Current.ProjectFile.Set(p);
			if (p == null)
			{
				await DataStorage.ProjectFolder.SetAsync(null);
				await DataStorage.SceneFolder.SetAsync(null);
				await Histories.UIAddRangeAsync(Array.Empty<SceneInformation>());
				await ResetHistorySelectionAsync();
			}
			else
			{
				await DataStorage.ProjectFolder.SetAsync(p.LazyFolder.Value);
				await DataStorage.SceneFolder.SetAsync(null);
				await GetHistoriesAsync(p.LazyFile.Value);
			}
		}, null, default, null, false, new IndexedOn<ContextedProjectFile, string>(() => ContextedProjects, (ContextedProjectFile p) => p.Data.LazyFilePath)));
		AddLazyDSDependency(RemoteCacheDataService.Instance);
		ProgressValue = new UIPropertyS<double>(UID());
		ProgressVisible = new UIPropertyS<bool>(UID());
		ProgressIsIndeterminate = new UIPropertyS<bool>(UID());
		// A null report hides the bar; NaN means progress is unknown, so the bar turns
		// indeterminate; otherwise the fraction becomes a percentage, e.g. 0.42 gives 42.
		_timer = new TaskTimer<HistorySelectionViewModelBase>(this, delegate
		{
			float? num = ParallelAsyncTaskDispatcher.Instance.ReportProgress();
			if (num.HasValue)
			{
				if (float.IsNaN(num.Value))
				{
					ProgressIsIndeterminate.Set(true, enforce: false);
				}
				else
				{
					ProgressIsIndeterminate.Set(false, enforce: false);
					ProgressValue.Set((double)(num.Value * 100f));
				}
				ProgressVisible.Set(true, enforce: false);
			}
			else
			{
				ProgressVisible.Set(false, enforce: false);
			}
		}, new TimeSpan(0, 0, 0, 0, 200))
		{
			Enabled = true
		};
		// Comparing with true makes a missing history, missing data or null CanMigrate all count
		// as false.
		Property<bool> b = new Property<bool>(TypeSafeChain.Get((ITypeSafeChain c) => SelectedHistory.ChainValue(c)?.Data?.CanMigrate.ChainValueOrNull(c) == true));
		CanMigrate = new UIPropertyS<bool>(UID(), UIAutoCompute.Get<bool, bool, bool>(b, IsBusyPopupOpen, (bool a, bool b) => a && !b));
		MigrateHistoryCommand = new AsyncRelayCommand(RCCA(), new AsyncRelayCommand.CA(true, CanMigrate), MigrateHistoryExecuteAsync);
		ToModuleSelectionCmd = new AsyncRelayCommand(RCCA(), null, App.Current.ToModuleSelectionAsync);
		RefreshListCmd = new AsyncRelayCommand(RCCA(), null, RefreshListImplAsync);
		CanClickButtons = new UIProperty<bool>(UID(), UIAutoCompute.Get<bool, bool>(IsBusyPopupOpen, (bool a) => !a));
	}

	protected Task CreateNewSceneAndStartAsync(string requestedName)
	{
		return CreateNewSceneAndStartAsync(null, requestedName);
	}

	/// <summary>
	/// Returns without opening anything when creation yields null; the busy text names loading when
	/// the new scene already has a LastStep, otherwise creating.
	/// </summary>
	public static async Task CreateNewSceneAndStartAsync(LTSFolder projectFolder = null, string requestedName = null)
	{
		SceneInformation newScene = await CreateNewSceneAsync(projectFolder, requestedName);
		if (newScene == null)
		{
			return;
		}
		using (new BusyMessage.Region((newScene.LastStep != null) ? $"{Resources.GetString("MessageBusyWidget_LoadHistory")} ({newScene.Name.Value})" : $"{Resources.GetString("MessageBusyWidget_CreateNewProject")} ({newScene.Name.Value})"))
		{
			await OpenSceneAsync(newScene);
		}
	}

	/// <summary>
	/// Under a Demo license the new scene is filled with an empty demo project before it is opened.
	/// </summary>
	public static async Task StartNewSceneAndStartAsync()
	{
		SceneInformation newScene = await CreateNewSceneAsync();
		if (Resources.AppLicenseProperty.Value.ActualLicense.Value == ELicense.Demo)
		{
			await DemoSelectionViewModel.SetupDemoSceneAsync(newScene, newScene.Name.Value, new DemoSelectionViewModel.EmptyDemoProject());
		}
		if (newScene == null)
		{
			return;
		}
		using (new BusyMessage.Region(Resources.GetString("Message_StartNewProject")))
		{
			await OpenSceneAsync(newScene);
		}
	}

	/// <summary>
	/// A null projectFolder falls back to the current DataStorage project folder.
	/// </summary>
	protected static async Task<SceneInformation> CreateNewSceneAsync(LTSFolder projectFolder, string requestedName)
	{
		LTSFolder folder = projectFolder ?? DataStorage.ProjectFolder.Value;
		SceneInformation newScene;
		using (new BusyMessage.Region(Resources.GetString("Message_StartNewProject")))
		{
			newScene = await HistorySelectionModel.GetNewScene(folder, requestedName);
		}
		return newScene;
	}

	protected static async Task<SceneInformation> CreateNewSceneAsync()
	{
		SceneInformation newScene;
		using (new BusyMessage.Region(Resources.GetString("Message_StartNewProject")))
		{
			newScene = await HistorySelectionModel.GetNewScene(DataStorage.ProjectFolder.Value);
		}
		return newScene;
	}

	/// <summary>
	/// Outside PRS mode, a disabled history feature stops here with a dialog. Otherwise the scene
	/// name, folders, HistoryVersion and display name are published and treatments are read before
	/// the main page is built, so that page starts from the opened scene.
	/// </summary>
	protected static async Task OpenSceneAsync(SceneInformation scene)
	{
		if (!FeatureManager.HistoryFeature.Value && Resources.AppModeProperty.Value != EAppMode.PRS)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("DemoMode_ProjectOpening_Title"), Resources.GetString("DemoMode_ProjectOpening"), new DialogID(0));
			return;
		}
		await App.ExtractAndPublishProjectName();
		LTSFolder sceneFolder = await scene.GetSceneFolderAsync();
		App.Current.SceneName.Set(scene.SceneName);
		// In silent history mode only the override folder is set and DataStorage.ProjectFolder
		// keeps its value.
		if (App.Current.XMLModule.SilentHistory == true)
		{
			DataStorage.OverriddenHistoryFolder.Set(scene.ProjectFolder);
		}
		else
		{
			await DataStorage.ProjectFolder.SetAsync(scene.ProjectFolder);
		}
		await DataStorage.SceneFolder.SetAsync(sceneFolder);
		App.Current.HistoryVersion = scene.Folder;
		Resources.CurrentHistoryDisplayName.Set(scene.Name.Value);
		await App.Current.ReadTreatmentsAsync();
		// When the stored flag differs from the current setting, the module configuration and
		// module are reloaded after the stored value is applied; in either branch the setting ends
		// equal to the stored value.
		if (DataManager.Instance.ContainsKey(EDataManagerDataType.AdvancedModelAnalysis))
		{
			bool storedAdvancedModelAnalysis = DataManager.Instance.GetData(EDataManagerDataType.AdvancedModelAnalysis) == "1";
			if (storedAdvancedModelAnalysis != SettingsStoreCAD.AdvancedModelAnalysisIsOn)
			{
				SettingsStoreCAD.AdvancedModelAnalysisIsOn = storedAdvancedModelAnalysis;
				await App.Current.LoadModuleConfigurationFile();
				await App.Current.LoadModuleAsync();
				SettingsStoreCAD.AdvancedModelAnalysisIsOn = !storedAdvancedModelAnalysis;
			}
			SettingsStoreCAD.AdvancedModelAnalysisIsOn = storedAdvancedModelAnalysis;
		}
		App.Current.ResetSwitches();
		NavigatesToMainPage = true;
		await App.SetUpMainPage();
	}

	/// <summary>
	/// Runs only in PRS, CAD and Implantology modes; the message appears when the storage folder
	/// holds any file with a supported geometry extension, and any exception is logged and not
	/// rethrown.
	/// </summary>
	protected async Task PostInitActionAsync()
	{
		EAppMode eAppMode = Resources.AppModeProperty.Value;
		if (eAppMode != EAppMode.PRS && eAppMode != EAppMode.CAD && eAppMode != EAppMode.Implantology)
		{
			return;
		}
		try
		{
			LTSFolder storageFolderAsync = await PrintStudioStatics.GetStorageFolderAsync();
			if (storageFolderAsync != null)
			{
				string[] exts = GeometryManager.EnumSupportedExtensions().ToArray();
				List<LTSFile> files = await storageFolderAsync.GetFilesAsync(FolderDepth.Shallow, exts);
				AdditionalMessage.Set(files.Any() ? Resources.GetString("PRS_Module_PendingFilesFound") : string.Empty);
			}
		}
		catch (Exception e)
		{
			RunningLog.Instance.LogException(e);
		}
	}

	protected async Task ResetHistorySelectionAsync()
	{
		// An empty list sets the selection to null.
		List<ContextedSceneInformation> snapshot = await ContextedHistories.GetSnapshotAsync();
		await SelectedHistory.SetAsync(snapshot.FirstOrDefault());
	}

	public async Task GetHistoriesAsync(LTSFile projectFile)
	{
		using (new BusyMessage.RegionByResource("Message_LoadingHistoryList"))
		{
			// Reached from SelectedProject's handler only after a non-null project was chosen, so
			// Value is set here.
			LTSFolder lazy = SelectedProject.Value.Data.LazyFolder.Value;
			List<SceneInformation> list = await HistorySelectionModel.GetHistories(projectFile, lazy);
			// Newest first; an entry without ChangeDate takes the current time, so it sorts ahead
			// of entries with earlier dates.
			list = list.OrderByDescending((SceneInformation o) => o.ChangeDate.Value ?? DateTime.UtcNow).ToList();
			await Histories.UIAddRangeAsync(list);
			await ResetHistorySelectionAsync();
		}
	}

	/// <summary>
	/// Asks for confirmation; on Yes the migrated scene is inserted at index 0 on the UI thread,
	/// matching the newest-first order, and the selection is reset to the first entry.
	/// </summary>
	private async Task MigrateHistoryExecuteAsync()
	{
		if (SelectedHistory == null)
		{
			return;
		}
		using (new BusyMessage.Region(Resources.GetString("MessageUpgrade")))
		{
			SceneInformation si = SelectedHistory.Value?.Data;
			if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("MessageUpdateContent", si.Name.Value), ContentDialogButton.Primary, new DialogID(0)) == EDialogResult.Yes)
			{
				SceneInformation scene = await HistorySelectionModel.MigrateHistory(si.Folder, si.SceneName, si.Name.Value);
				if (scene != null)
				{
					await AsyncTasks.RunInUIAsync(() => Histories.Insert(0, scene));
					await ResetHistorySelectionAsync();
				}
			}
		}
	}

	/// <summary>
	/// Blank means null, empty or whitespace only, so "  " counts as blank.
	/// </summary>
	internal static bool IsNotBlank(string t)
	{
		return !string.IsNullOrWhiteSpace(t);
	}

	public abstract Task DeleteProjectImplAsync(ContextedSceneInformation csi);

	public abstract Task AfterSelectedHistoryChangedAsync(bool enforce, AsyncUIPropertyBase<ContextedSceneInformation> self);

	public abstract Task DuplicateProjectImplAsync(ContextedSceneInformation csi);

	public abstract Task RenameProjectImplAsync(ContextedSceneInformation csi);

	protected abstract Task RefreshListImplAsync();

	public abstract IRelayCommand LoadHistoryCommand { get; }

	public IRelayCommand MigrateHistoryCommand { get; }

	public IRelayCommand ToModuleSelectionCmd { get; }

	public IRelayCommand RefreshListCmd { get; }

	/// <summary>
	/// Lets derived classes clear the refresh flag after they reload the list themselves.
	/// </summary>
	protected void ResetNeedsRefresh()
	{
		_needsRefresh = false;
	}

	/// <summary>
	/// Only records that a refresh is due; the reload waits for OnReturnAsync.
	/// </summary>
	private Task OnProjectsFolderChangeAsync(Tuple<LTSFolder, LTSFolder> args)
	{
		_needsRefresh = true;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Reloads the projects folder and list only when the flag is set; the flag itself is not
	/// cleared here.
	/// </summary>
	public async Task OnReturnAsync()
	{
		if (_needsRefresh)
		{
			ProjectsFolder = await DataStorage.GetProjectsFolder();
			await RefreshListImplAsync();
		}
	}

	protected override void DisposeManaged()
	{
		// The timer stops and the event handler is removed before base disposal runs.
		_timer.Enabled = false;
		DataStorage.ProjectFolderChangedAsync.Remove(OnProjectsFolderChangeAsync);
		base.DisposeManaged();
	}

	/// <summary>
	/// Extra per-folder filter for GetProjectsAsync; the default accepts every folder.
	/// </summary>
	protected virtual Task<bool> AdditionalCheckAsync(LTSFolder folder)
	{
		return Task.FromResult(result: true);
	}

	/// <summary>
	/// A null folder list gives an empty list. Each folder must contain a file whose extension
	/// equals the current app mode; among project-extension files the one named exactly wantedName,
	/// compared case-insensitively, is preferred, else the first. Folders without one, or rejected
	/// by AdditionalCheckAsync, are skipped, and a failed load is logged and skipped.
	/// </summary>
	protected async Task<List<ProjectFile>> GetProjectsAsync(IEnumerable<LTSFolder> folders)
	{
		List<ProjectFile> projects = new List<ProjectFile>();
		if (folders == null)
		{
			return projects;
		}
		string wantedName = Constants.MANAGER_PROJECT_FILE_NAME + Constants.MANAGER_PROJECT_FILE_EXTENSION;
		foreach (LTSFolder folder in folders)
		{
			if (!(await folder.GetFilesAsync($"*.{Resources.AppModeProperty.Value}")).Any())
			{
				continue;
			}
			List<LTSFile> list = await folder.GetFilesAsync("*" + Constants.MANAGER_PROJECT_FILE_EXTENSION);
			LTSFile lTSFile = list.FirstOrDefault((LTSFile f) => string.Equals(f.Name, wantedName, StringComparison.OrdinalIgnoreCase)) ?? list.FirstOrDefault();
			if (lTSFile == null || !(await AdditionalCheckAsync(folder)))
			{
				continue;
			}
			PortalResult<ProjectFile> portalResult = await ProjectFile.Load(lTSFile);
			if (portalResult.Success)
			{
				projects.Add(portalResult.Data);
				continue;
			}
			RunningLog.Instance.WriteLine(portalResult.Message);
		}
		return projects;
	}
}
