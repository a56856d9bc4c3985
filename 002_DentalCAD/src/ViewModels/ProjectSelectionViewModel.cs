/*
 * Drives the screen where the user creates, opens, deletes, duplicates or renames projects and
 * their saved scene histories. Initialization reads the projects folder and gathers projects (all
 * of them, a preselected one or a forced one). It then collects their scene histories into
 * Histories, newest first, and may open a scene or start project creation by itself. Changing the
 * selected history pushes the matching project and scene folders into App.Current.ProjectFile and
 * DataStorage, which later loading relies on. Each edit asks for confirmation or a name, rejects a
 * name already used by a history, and uses IsNestedAsync to choose between scene-level and
 * project-level file operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Models;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Pages;
using Dental.Utils.Popups;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

public class ProjectSelectionViewModel : HistorySelectionViewModelBase
{
    /// <summary>
    /// Recomputed from RemoteCacheDataService.Instance.AvailableUpdates: null when that value is
    /// null or empty, otherwise the localized updates message formatted with it.
    /// </summary>
    public readonly UIPropertyC<string> UpdatesAvailable;

    public ProjectSelectionViewModel()
    {
        CreateProjectCommand = new AsyncRelayCommand(RCCA("CreateProjectCommand"), new AsyncRelayCommand.CA(false, IsBusyPopupOpen), CreateProjectExecuteAsync);
        LoadHistoryCommand = new AsyncRelayCommand(RCCA("LoadHistoryCommand"), null, LoadHistoryExecuteAsync);
        // The change callback of SelectedProject does nothing and completes at once.
        SelectedProject = new AsyncUIPropertyC<ProjectFile>(UID("SelectedProject"), new AsyncUIPropertyCA<ProjectFile>((bool enforce, AsyncUIPropertyBase<ProjectFile> self) => Task.CompletedTask));
        UpdatesAvailable = new UIPropertyC<string>(UID("UpdatesAvailable"), UIAutoCompute.Get(RemoteCacheDataService.Instance.AvailableUpdates, (string s) => string.IsNullOrEmpty(s) ? null : Resources.GetString("LocalCache_UpdatesFound", s)));
        NavigateToLocalCacheCmd = new RelayCommand(RCCA("NavigateToLocalCacheCmd"), null, NavigateToLocalCacheImpl);
    }

    /// <summary>
    /// Histories being null makes both count tests false, so nothing happens. An empty list creates
    /// and starts a new scene. Otherwise the selected history is opened only if it has a change
    /// date.
    /// </summary>
    private async Task LoadHistoryExecuteAsync()
    {
        if (Histories?.Count == 0)
        {
            await CreateNewSceneAndStartAsync();
            return;
        }

        SceneInformation? si = SelectedHistory.Value?.Data;

        if (Histories?.Count > 0 && si?.ChangeDate.Value != null)
        {
            await LoadSceneAsync(si);
        }
    }

    /// <summary>
    /// The busy label reads as loading a history when the scene has a LastStep and as creating a
    /// project when it has none, with the scene name in parentheses. The label stays up until
    /// OpenSceneAsync finishes and the region is disposed.
    /// </summary>
    private async static Task LoadSceneAsync(SceneInformation si)
    {
        using (new Region((si.LastStep != null) ? string.Format("{0} ({1})", Resources.GetString("MessageBusyWidget_LoadHistory"), si.Name.Value) : string.Format("{0} ({1})", Resources.GetString("MessageBusyWidget_CreateNewProject"), si.Name.Value)))
        {
            await OpenSceneAsync(si);
        }
    }

    /// <summary>
    /// Runs these steps in order: read the projects folder, ask for a name, shorten it, reject
    /// duplicates, create the project, update the shared project and scene state, create the first
    /// scene, run the setup hook and open the scene.
    /// </summary>
    protected async Task CreateProjectExecuteAsync()
    {
        using (new RegionByResource("Message_CreatingNewHistory"))
        {
            ProjectsFolder = await DataStorage.GetProjectsFolder();
            if (ProjectsFolder == null)
            {
                await HistorySelectionModel.ShowUndefinedProjectFolderWarningAsync();
                return;
            }

            string? txt = await Extensions.AcceleratedTextInputAsync(new DialogID(0, "E:\\Build\\_work\\s\\Dental.CAD\\ViewModels\\ProjectSelectionViewModel.cs", "CreateProjectExecuteAsync"), Resources.GetString("CreateProjectTitle"), Resources.GetString("CreateProject"), Resources.GetString("Cancel"), Resources.GetString("ProjectName"), 60, Extensions.GenerateDefaultName(), false);
            if (string.IsNullOrWhiteSpace(txt))
            {
                return;
            }

            // A 45-character entry keeps only its first 30 characters. Shortening happens before
            // the duplicate check, so the check compares the name that will be stored.
            if (txt.Length > 30)
            {
                txt = txt.Substring(0, 30);
            }

            // Exact, case-sensitive comparison against every history name.
            if (Histories.Any((SceneInformation o) => o.Name.Value == txt))
            {
                await HistorySelectionModel.WarnOfRepetitionAsync();
                return;
            }

            ProjectFile? project = await HistorySelectionModel.CreateProjectAsync(txt, ProjectsFolder);
            // Shared state is set before the scene exists, and the scene folder is cleared so no
            // earlier scene stays current. A null project clears ProjectFile and ProjectFolder as
            // well.
            App.Current.ProjectFile.Set(project);
            LTSFolder? ltsFolder = project?.LazyFolder.Value;
            await DataStorage.ProjectFolder.SetAsync(ltsFolder);
            await DataStorage.SceneFolder.SetAsync(null);
            // Setup and opening happen only when a scene is returned. A null result leaves the new
            // project registered but nothing opened.
            SceneInformation? scene = await CreateNewSceneAsync(ltsFolder, txt);
            if (scene != null)
            {
                // Subclass hook that runs before the scene opens.
                await NewSceneSetupAsync(project, scene, txt);
                using (new Region((scene.LastStep != null) ? string.Format("{0} ({1})", Resources.GetString("MessageBusyWidget_LoadHistory"), scene.Name.Value) : string.Format("{0} ({1})", Resources.GetString("MessageBusyWidget_CreateNewProject"), scene.Name.Value)))
                {
                    await OpenSceneAsync(scene);
                }
            }
        }
    }

    public AsyncUIPropertyC<ProjectFile> SelectedProject { get; }

    public virtual IRelayCommand CreateProjectCommand { get; }

    public override IRelayCommand LoadHistoryCommand { get; }

    public IRelayCommand CreateHistoryCommand { get; }

    public IRelayCommand NavigateToLocalCacheCmd { get; }

    /// <summary>
    /// Navigates to the settings page first and then to its local cache sub-page.
    /// </summary>
    private void NavigateToLocalCacheImpl()
    {
        AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
        SettingsPage.NavigateTo<SettingsLocalCachePage>();
    }

    /// <summary>
    /// Loads the project list under a busy message. If no project was found and automatic creation
    /// is enabled, it then starts creating a project.
    /// </summary>
    protected async override Task InitializeAsync()
    {
        using (new RegionByResource("Message_LoadingProjectsList"))
        {
            ProjectsFolder = await DataStorage.GetProjectsFolder();
            await RefreshListImplAsync();
        }

        if (!Projects.Any() && CreateNewProjectAutomatically)
        {
            // The creation is started on a background task that switches back to the UI thread and
            // is not awaited, so initialization returns without waiting for the name dialog.
            Task.Run(async delegate
            {
                await AsyncTasks.RunInUIAsync(delegate
                {
                    return this.CreateProjectExecuteAsync();
                });
            });
        }
    }

    /// <summary>
    /// Maps the selected history to its project and scene folders and publishes them to
    /// App.Current.ProjectFile and DataStorage.
    /// </summary>
    public async override Task AfterSelectedHistoryChangedAsync(bool enforce, AsyncUIPropertyBase<ContextedSceneInformation> self)
    {
        string? folderPath = SelectedHistory.Value?.Data?.ProjectFolder?.Path;
        ProjectFile? project = null;
        if (!string.IsNullOrEmpty(folderPath))
        {
            // The first project whose folder path equals the session's folder path, ignoring case,
            // is taken.
            foreach (ProjectFile candidate in Projects)
            {
                string candidatePath = candidate.LazyFolder.Value?.Path ?? string.Empty;
                if (string.Equals(candidatePath, folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    project = candidate;
                    break;
                }
            }
        }

        // With no folder path or no matching project, project stays null, and ProjectFile and
        // ProjectFolder are cleared.
        App.Current.ProjectFile.Set(project);
        await DataStorage.ProjectFolder.SetAsync(project?.LazyFolder.Value);
        // The scene path joins the project folder, Resources.HistoryDir and the history's own
        // Folder. The scene folder becomes whatever TryGetFolderFromPathAsync returns for that
        // path.
        string scenePathToBeLoad = Legacy.CombinePaths(folderPath, Legacy.CombinePaths(Resources.HistoryDir, SelectedHistory.Value?.Data?.Folder));
        await DataStorage.SceneFolder.SetAsync(await LTSFolder.TryGetFolderFromPathAsync(scenePathToBeLoad));
    }

    /// <summary>
    /// Walks the EAppMode values in the order GetValues returns them and stops at the current mode.
    /// It returns true if the project folder holds a custom history folder for any earlier mode.
    /// With values A, B, C and C current, A and B are checked. If the current mode comes first, no
    /// folder is checked and the result is false.
    /// </summary>
    private async static Task<bool> IsNestedAsync(SceneInformation si)
    {
        bool isNested = false;
        EAppMode am = Resources.AppModeProperty.Value;
        var values = Extensions.GetValues<EAppMode>();
        foreach (EAppMode mode in values)
        {
            if (mode == am)
            {
                break;
            }

            LTSFolder tryFolder = await si.ProjectFolder.TryGetFolderAsync(Resources.CustomHistoryDir(mode));
            if (tryFolder != null)
            {
                // The loop keeps going after a hit, which does not change the result.
                isNested = true;
            }
        }

        return isNested;
    }

    /// <summary>
    /// Deletes a history after confirmation, then removes it from the list, resets the selection
    /// and refreshes the load command's enabled state.
    /// </summary>
    public async override Task DeleteProjectImplAsync(ContextedSceneInformation csi)
    {
        SceneInformation? si = csi?.Data;
        if (si == null)
        {
            return;
        }

        using (new Region(Resources.GetString("MessageDelete")))
        {
            // The dialog shows the name, change date and last step, with Close as the default
            // button. Only a Yes answer deletes anything.
            if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("DeleteHistory", si.Name.Value, si.ChangeDate.Value, si.LastStep), ContentDialogButton.Close, new(0, "E:\\Build\\_work\\s\\Dental.CAD\\ViewModels\\ProjectSelectionViewModel.cs", "DeleteProjectImplAsync")) == EDialogResult.Yes)
            {
                // A nested project loses only this scene's folder. Otherwise the whole project
                // folder is deleted.
                if (await IsNestedAsync(si))
                {
                    // A failed scene deletion is logged and swallowed, so the entry is still
                    // removed from the list below.
                    try
                    {
                        LTSFolder? sceneFolder = await si.ProjectFolder.TryGetFolderAsync(Legacy.CombinePaths(Resources.HistoryDir, si.Folder));
                        await HistorySelectionModel.DeleteSceneAsync(sceneFolder);
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e, null, "E:\\Build\\_work\\s\\Dental.CAD\\ViewModels\\ProjectSelectionViewModel.cs", "DeleteProjectImplAsync", 244);
                    }
                }
                else
                {
                    await HistorySelectionModel.DeleteProjectAsync(si.ProjectFolder);
                }

                await Histories.UIRemoveAsync(si);
                await ResetHistorySelectionAsync();
                LoadHistoryCommand?.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Copies a history under a new name and puts the copy at the top of the lists. Unlike project
    /// creation, the name is not shortened here.
    /// </summary>
    public async override Task DuplicateProjectImplAsync(ContextedSceneInformation csi)
    {
        SceneInformation? si = csi?.Data;
        if (si == null)
        {
            return;
        }

        using (new Region(Resources.GetString("Message_DuplicateHistory")))
        {
            string? txt = await Extensions.AcceleratedTextInputAsync(new DialogID(0, "E:\\Build\\_work\\s\\Dental.CAD\\ViewModels\\ProjectSelectionViewModel.cs", "DuplicateProjectImplAsync"), Resources.GetString("HistorySelection_Duplicate"), Resources.GetString("HistorySelection_Duplicate"), Resources.GetString("Cancel"), Resources.GetString("HistorySelection_InputName"), 60, Extensions.GenerateDefaultName(), false);
            if (string.IsNullOrWhiteSpace(txt))
            {
                return;
            }

            if (Histories.Any((SceneInformation sceneInformation) => sceneInformation.Name.Value == txt))
            {
                await HistorySelectionModel.WarnOfRepetitionAsync();
                return;
            }

            // A nested project gets the copy as a new scene in the same project. Otherwise a new
            // project is created in ProjectsFolder, and both the project and its scene are
            // inserted at index 0.
            if (await IsNestedAsync(si))
            {
                SceneInformation? scene = await HistorySelectionModel.DuplicateSceneAsync(si.ProjectFolder, txt, si.LastStep, si.Folder);
                if (scene == null)
                {
                    return;
                }

                await Histories.UIInsertAsync(0, scene);
            }
            else
            {
                (ProjectFile? project, SceneInformation? scene) = await HistorySelectionModel.DuplicateProjectAsync(ProjectsFolder, si.ProjectFolder, txt, si.LastStep, si.Folder);
                // If either part of the result is null, the method returns and neither list
                // changes.
                ProjectFile? project2 = project;
                if (project2 == null)
                {
                    return;
                }

                SceneInformation? scene2 = scene;
                if (scene2 == null)
                {
                    return;
                }

                await Projects.UIInsertAsync(0, project2);
                await Histories.UIInsertAsync(0, scene2);
            }

            await ResetHistorySelectionAsync();
            // The new name becomes the current history display name.
            Resources.CurrentHistoryDisplayName.Set(txt);
        }
    }

    /// <summary>
    /// Renames a history on disk, then updates the in-memory name, the change date and any project
    /// bearing the old name.
    /// </summary>
    public async override Task RenameProjectImplAsync(ContextedSceneInformation csi)
    {
        SceneInformation? si = csi?.Data;
        if (si == null)
        {
            return;
        }

        using (new Region(Resources.GetString("Message_DuplicateHistory")))
        {
            // The old name is captured before the dialog because it is both the default text and
            // the key for finding the project later.
            string? oldName = csi.Data.Name.Value;
            string? txt = await Extensions.AcceleratedTextInputAsync(new DialogID(0, "E:\\Build\\_work\\s\\Dental.CAD\\ViewModels\\ProjectSelectionViewModel.cs", "RenameProjectImplAsync"), Resources.GetString("HistorySelection_Rename"), Resources.GetString("HistorySelection_Rename"), Resources.GetString("Cancel"), Resources.GetString("HistorySelection_InputRename"), 60, oldName, false);
            if (string.IsNullOrWhiteSpace(txt))
            {
                return;
            }

            // If the history is in Histories, leaving the name unchanged matches its own entry and
            // is rejected as a repetition.
            if (Histories.Any((SceneInformation oc) => oc.Name.Value == txt))
            {
                await HistorySelectionModel.WarnOfRepetitionAsync();
                return;
            }

            if (await IsNestedAsync(si))
            {
                // Scene rename for nested projects and project rename otherwise, both given the
                // history's Folder.
                await HistorySelectionModel.RenameSceneAsync(si.ProjectFolder, txt, si.Folder);
            }
            else
            {
                await HistorySelectionModel.RenameProjectAsync(si.ProjectFolder, txt, si.Folder);
            }

            csi.Data.Name.Set(txt);
            // The change date is set to the current local time, so a later refresh orders the
            // renamed history near the top.
            csi.Data.ChangeDate.Set(DateTime.Now);
            // Ordinal, case-sensitive match on the old name. Only the first match is renamed, and
            // no match leaves Projects unchanged.
            ProjectFile? projectFile = Projects.FirstOrDefault((ProjectFile px) => string.Equals(px.Name.Value, oldName));
            if (projectFile != null)
            {
                projectFile.Name.Set(txt);
            }

            await ResetHistorySelectionAsync();
            Resources.CurrentHistoryDisplayName.Set(txt);
        }
    }

    /// <summary>
    /// Rebuilds Projects and Histories and, when a forced file was given, picks a scene and opens
    /// it.
    /// </summary>
    protected async override Task RefreshListImplAsync()
    {
        // The refresh flag is cleared before loading begins.
        ResetNeedsRefresh();
        using (new RegionByResource("Label_AcquiringProjects"))
        {
            LTSFile? forceLoading = ExtForceLoading;
            LTSFolder? forceScene = ExtForceScene;
            IReadOnlyList<LTSFolder?>? projectFolders = null;
            // Projects come from the preselected project folder alone, unless a forced file is
            // set. Otherwise they come from every subfolder of ProjectsFolder. If neither applies,
            // null is passed on.
            if (IsProjectPreSelected.Value && forceLoading == null)
            {
                projectFolders = new List<LTSFolder?> { DataStorage.ProjectFolder.Value };
            }
            else if (ProjectsFolder != null)
            {
                projectFolders = await ProjectsFolder.GetFoldersAsync();
            }

            List<ProjectFile> projects = await GetProjectsAsync(projectFolders);
            // A forced file narrows the list to the project whose file path matches it, ignoring
            // case. With no match, the full list is kept.
            if (forceLoading != null)
            {
                ProjectFile? pf = projects.FirstOrDefault((ProjectFile p) => string.Equals(p.LazyFilePath, forceLoading.Path, StringComparison.OrdinalIgnoreCase));
                if (pf != null)
                {
                    projects.Clear();
                    projects.Add(pf);
                }
            }

            await Projects.UIAddRangeAsync(projects, false, true);
            List<string> convertedArgs = new List<string>();
            // Each argument path is cut at its last backslash to get its directory, so
            // "C:\cases\a\p.proj" becomes "C:\cases\a".
            foreach (LTSFile arg in App.Arguments)
            {
                string folder = arg.Path;
                folder = folder.Substring(0, folder.LastIndexOf('\\'));
                convertedArgs.Add(folder);
            }

            List<SceneInformation> sceneList = new List<SceneInformation>();
            foreach (ProjectFile project in projects)
            {
                LTSFile file = project.LazyFile.Value;
                bool matchArguments = false;
                // A project is included when its file path contains any argument directory,
                // ignoring case. With no arguments, every project is included.
                foreach (string text in convertedArgs)
                {
                    if (file.Path.Contains(text, StringComparison.OrdinalIgnoreCase))
                    {
                        matchArguments = true;
                    }
                }

                if (!convertedArgs.Any())
                {
                    matchArguments = true;
                }

                if (matchArguments)
                {
                    List<SceneInformation> scenes = await HistorySelectionModel.GetHistories(file, project.LazyFolder.Value);
                    sceneList.AddRange(scenes);
                }
            }

            // Histories from all included projects are merged and sorted by change date, newest
            // first.
            List<SceneInformation> list = sceneList.OrderByDescending((SceneInformation o) => o.ChangeDate.Value).ToList();
            await Histories.UIAddRangeAsync(list, true, true);
            await PostInitActionAsync();
            if (forceLoading != null)
            {
                SceneInformation? si;
                // Without a forced scene, a history is picked only when exactly one history's
                // project folder is a prefix of the forced file path. Two or more matches pick
                // none.
                if (forceScene == null)
                {
                    List<SceneInformation> options = list.Where((SceneInformation o) => forceLoading.Path.StartsWith(o.ProjectFolder.Path, StringComparison.OrdinalIgnoreCase)).ToList();
                    si = (options.Count == 1) ? options[0] : null;
                }
                else
                {
                    // With a forced scene, the first history whose full scene folder path is a
                    // prefix of the forced scene path is picked.
                    si = list.FirstOrDefault((SceneInformation o) => forceScene.Path.StartsWith(Legacy.CombinePaths(o.ProjectFolder.Path, Legacy.CombinePaths(Resources.HistoryDir, o.Folder)), StringComparison.OrdinalIgnoreCase));
                }

                if (si != null)
                {
                    // Loading is queued on the UI thread without waiting, so the refresh and its
                    // busy region finish before the scene loads.
                    AsyncTasks.RunInUINoWait(delegate
                    {
                        LoadSceneAsync(si);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Subclasses can return false to stop InitializeAsync from starting project creation when no
    /// project exists.
    /// </summary>
    protected virtual bool CreateNewProjectAutomatically => true;

    /// <summary>
    /// Default hook does nothing. Overrides receive the new project, its first scene and the
    /// entered name before the scene opens.
    /// </summary>
    protected virtual Task NewSceneSetupAsync(ProjectFile project, SceneInformation scene, string sceneName)
    {
        return Task.CompletedTask;
    }
}
