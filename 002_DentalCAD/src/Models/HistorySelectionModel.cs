using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.History.Migration;
using Dental.Utils;
using Dental.Utils.History;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using System.Collections.Generic;
using Dental.Utils.DataServices;

namespace Dental.CAD.Models
{
    /// <summary>
    /// Static helpers that read, create, copy, rename, migrate and delete project folders and the
    /// numbered history (scene) folders under each project's history directory. Failures in
    /// deletion and in copying the default worktype file are logged, not rethrown.
    /// </summary>
    public class HistorySelectionModel
    {
        /// <summary>
        /// Gets sorted history models.
        /// </summary>
        /// <param name="projectFolder">The project folder containing the histories.</param>
        /// <returns>Sorted list of history overview data models.</returns>
        public static async Task<List<SceneInformation>> GetHistories(LTSFile projectFile, LTSFolder projectFolder)
        {
            var historyList = new List<SceneInformation>();
            var historyDir = Resources.HistoryDir;

            var historiesFolder = await DataStorage.CreateOrOpenExistingFolder(projectFolder, historyDir);
            var historySubFolders = await historiesFolder.GetFoldersAsync();

            // The per-folder reads run on a thread-pool thread so that deserializing many history
            // files does not block the caller's context. historyList is filled only inside this
            // delegate, and the delegate is awaited before historyList is read again.
            await Task.Run(async () =>
            {
                foreach (var historySubFolder in historySubFolders)
                {
                    var folder = await LTSFolder.GetFolderFromPathAsync(historySubFolder.Path);
                    var file = Resources.GetString("HistoryDataFileName");
                    var jsonFile = await historySubFolder.TryGetFileAsync(file);
                    // A subfolder without the history data file is skipped entirely, so it gets no
                    // entry, not even a corrupted one.
                    if (jsonFile == null)
                    {
                        continue;
                    }

                    // data can be null here. The null-conditional checks below route that case to
                    // the migration check or to the corrupted entry.
                    var data = await DataStorage.DeserializeJsonData<HistoryList>(jsonFile, true);

                    var thumbnailPath = $"{historySubFolder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";

                    if (data?.HistoryObjects != null)
                    {
                        // Only histories written at the current format version are shown as
                        // openable. Any other version gets a migratable entry with no change date,
                        // and no file date is read for it.
                        if (data.Version == HistoryMigrator.CURRENT_VERSION)
                        {
                            var result = data.HistoryObjects;
                            var hasEvents = result.Any();
                            var am = Resources.AppModeProperty.Value;
                            // An empty event list counts as a valid history only in Ortho mode. In
                            // the other modes, an empty current-version history is listed as
                            // corrupted.
                            if (hasEvents || am == EAppMode.Ortho)
                            {
                                // The change date shown comes from the history data file's own
                                // timestamp, converted from UTC to local time.
                                var f = await folder.GetFileAsync(Resources.GetString("HistoryDataFileName"));
                                var si = new SceneInformation
                                {
                                    SceneName = data.Name,
                                    Folder = folder.Name,
                                    LastStep = Resources.GetString(hasEvents ? "Step_" + result.Last().StepDisplayInformation : Resources.GetString("HistoryWithoutEvents")),
                                    ProjectFolder = projectFolder
                                };
                                si.ThumbnailPath.Set(thumbnailPath, false, true, true);
                                si.Name.Set(data.Name, false, true, true);
                                si.CanMigrate.Set(false, false, true, true);
                                si.ChangeDate.Set(f.UtcDateTime.LocalDateTime, false, true, true);
                                historyList.Add(si);
                            }
                            else
                            {
                                historyList.Add(CreateHistoryCorruptedEntry(folder.Name, data.Name, thumbnailPath, projectFolder));
                            }
                        }
                        else
                        {
                            var si = new SceneInformation
                            {
                                SceneName = data?.Name,
                                Folder = folder.Name,
                                LastStep = "-",
                                ProjectFolder = projectFolder
                            };
                            si.ThumbnailPath.Set(thumbnailPath, false, true, true);
                            si.Name.Set($"{data?.Name} ({Resources.GetString("HistoryUpdateTitle")})", false, true, true);
                            si.CanMigrate.Set(true, false, true, true);
                            si.ChangeDate.Set(null, false, true, true);
                            historyList.Add(si);
                        }

                    }
                    else if (await HistoryMigrator.CanMigrateHistory(projectFolder, file))
                    {
                        var si = new SceneInformation
                        {
                            SceneName = data?.Name,
                            Folder = folder.Name,
                            LastStep = "-",
                            ProjectFolder = projectFolder
                        };
                        si.ThumbnailPath.Set(thumbnailPath, false, true, true);
                        si.Name.Set($"{data?.Name} ({Resources.GetString("HistoryUpdateTitle")})", false, true, true);
                        si.CanMigrate.Set(true, false, true, true);
                        si.ChangeDate.Set(null, false, true, true);
                        historyList.Add(si);
                    }
                    else
                    {
                        historyList.Add(CreateHistoryCorruptedEntry(folder.Name, data?.Name, thumbnailPath, projectFolder));
                    }
                }
            });

            // If no history entry resulted, a new scene folder is created and returned, but only
            // when a file matching that extension constant is found in the project folder. If it
            // is absent, the list stays empty.
            if (!historyList.Any())
            {
                var f = await projectFolder.TryGetFileAsync(Constants.FUTURE_FILEEXTENSION);
                if (f != null)
                {
                    var si = await GetNewScene(projectFolder);
                    si.ChangeDate.Set(DateTime.Now, false, true, true);
                    historyList.Add(si);
                }
            }

            return historyList;
        }


        /// <summary>
        /// Create a new project workspace containing a manager360 project configuration and it's first scene.
        /// </summary>
        /// <param name="projectName">User defined project name.</param>
        /// <param name="projectFolder"><see cref="LTSFolder"/> to create project on.</param>
        /// <returns>A <see cref="ProjectFile"/>.</returns>
        public static async Task<ProjectFile> CreateProjectAsync(string projectName, LTSFolder projectFolder)
        {
            // Uses the application-wide current mode. The overload below takes the mode
            // explicitly.
            return await CreateProjectAsync(projectName, projectFolder, Resources.AppModeProperty.Value);
        }

        /// <summary>
        /// Create a new project workspace containing a manager360 project configuration and it's first scene.
        /// </summary>
        /// <param name="projectName">User defined project name.</param>
        /// <param name="projectFolder"><see cref="LTSFolder"/> to create project on.</param>
        /// <returns>A <see cref="ProjectFile"/>.</returns>
        public static async Task<ProjectFile> CreateProjectAsync(string projectName, LTSFolder projectFolder, EAppMode mode)
        {
            var ret = await ProjectFile.PerformIOAsync(async (sf) =>
            {
                var projectFile = new ProjectFile();
                projectFile.Created.Set(DateTime.Now);
                projectFile.Modified.Set(DateTime.Now);
                projectFile.Name.Set(projectName);
                // Guid.Empty is stored when the mode has no default CAD worktype or the worktype
                // has no id.
                projectFile.WorkTypeDefinition.Set(WorktypeConfigDataService.GetDefaultCADWorktype(mode)?.Id?.Value ?? Guid.Empty);
                await sf(projectFile, projectFolder, null, true);

                // An empty marker file, named after the project folder and the lowercase mode, for
                // example "Case1.standard". The trailing comment states it is needed to access the
                // project folder from the dialog.
                await DataStorage.WriteFileAsync(projectFile.LazyFolder.Value, $"{projectFolder.Name}.{mode.ToString().ToLower()}", string.Empty, UnicodeEncoding.Utf8); // required to access project folder from dialog.

                return projectFile;
            });

            // Only these three modes receive the default worktype file copied next to the project.
            // Any failure while locating or copying it is logged, and the project is still
            // returned.
            if (mode == EAppMode.Standard || mode == EAppMode.BDS || mode == EAppMode.Print)
            {
                try
                {
                    // Get the default WTD file from the library folder and copy it to the project folder
                    var libraryFolder = await DataStorage.InstalledLocation.GetLTSAsync();
                    if (libraryFolder != null)
                    {
                        libraryFolder = await libraryFolder.GetFolderAsync("library");
                        if (libraryFolder != null)
                        {
                            libraryFolder = await libraryFolder.GetFolderAsync("Worktypes");
                            if (libraryFolder != null)
                            {
                                var defaultWTDFile = await libraryFolder.GetFileAsync(Resources.GetString("DefaultBDSWorktypeFile"));
                                if (defaultWTDFile != null)
                                {
                                    await defaultWTDFile.CopyAsync(projectFolder);
                                }

                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            }

            return ret;
        }


        #region delete
        /// <summary>
        /// Deletes one given history folder.
        /// </summary>
        /// <param name="historyFolder">The name of the history folder.</param>
        /// <returns><see langword="true" /> on success; otherwise <see langword="false" />.</returns>
        public static async Task<bool> DeleteHistory(string historyFolder)
        {
            try
            {
                // This works on the application's current project folder, not a parameter. The
                // folder is opened or created before the named history subfolder is deleted.
                var histories =
                    await DataStorage.CreateOrOpenExistingFolder(DataStorage.ProjectFolder.Value, Resources.HistoryDir);
                await histories.DeleteFolderAsync(historyFolder);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                // Any exception, including a missing folder, is logged and reported as false
                // instead of propagating.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes a project folder, all of it's scenes.
        /// </summary>
        /// <param name="folder"><see cref="LTSFolder"/> containing the project.</param>
        public static async Task DeleteProjectAsync(LTSFolder folder)
        {
            try
            {
                // The project is deleted permanently, not sent to the recycle bin. Errors are
                // logged and swallowed, so the caller cannot tell whether deletion succeeded.
                await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Deletes a scene folder.
        /// </summary>
        /// <param name="folder"><see cref="LTSFolder"/> containing the scene to delete.</param>
        /// <remarks>If the scene was the only scene in it's project, the project will also be removed.</remarks>
        public static async Task DeleteSceneAsync(LTSFolder folder)
        {
            if (folder == null)
                return;
            try
            {
                // The parent is fetched before the delete, because it must still be reachable
                // afterwards to check for remaining sibling folders.
                var parent = await folder.GetParentAsync();
                await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);

                var scenes = await parent.GetFoldersAsync();
                // Removing the last scene folder also permanently removes its parent folder.
                if (!scenes.Any())
                {
                    await parent.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }
        #endregion

        #region copy
        /// <summary>
        /// Creates a copy of a history (managed as scene).
        /// </summary>
        /// <param name="projectFolder"><see cref="LTSFolder"/> pointing to the project containing the source history.</param>
        /// <param name="historyFolder">The name of the source history/scene folder.</param>
        /// <param name="historyName">New name to assign to the copy.</param>
        /// <param name="lastStep">String to assocciate with the operation in the copy.</param>
        /// <returns>Data Model for the scene based on the duplicated history.</returns>
        public static async Task<SceneInformation> DuplicateHistory(LTSFolder projectFolder, string historyFolder, string historyName, string lastStep)
        {
            var srcHistoriesFolder = await DataStorage.CreateOrOpenExistingFolder(projectFolder, Resources.HistoryDir);
            var srcHistoryFolder = await DataStorage.CreateOrOpenExistingFolder(srcHistoriesFolder, historyFolder);

            // The destination number is the highest numeric folder name plus one, so the copy
            // never overwrites an existing history.
            var destinationFolder = await CreateNewSceneFolder(projectFolder);

            if (srcHistoryFolder != null && destinationFolder != null)
            {
                await srcHistoryFolder.FilteredCopyAsync(destinationFolder);
                var thumbnailPath = $"{destinationFolder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";
                var scene = new SceneInformation
                {
                    SceneName = historyName,
                    Folder = destinationFolder.Name,
                    LastStep = lastStep,
                    ProjectFolder = projectFolder
                };
                scene.ThumbnailPath.Set(thumbnailPath, false, true, true);
                scene.Name.Set(historyName, false, true, true);
                scene.ChangeDate.Set(DateTime.Now, false, true, true);

                // This also updates the application-wide display name of the current history, not
                // just the returned model.
                Resources.CurrentHistoryDisplayName.Set(historyName, false, true, true);
                var file = Resources.GetString("HistoryDataFileName");
                // The copied history file is renamed in place. If it is missing or unreadable, the
                // copy keeps the source's name in its data.
                var data = await DataStorage.DeserializeJsonData<HistoryList>(destinationFolder, file);
                if (data != null)
                {
                    data.Name = historyName;
                    await DataStorage.SerializeJsonDataAsync(destinationFolder, file, data, true);
                }
                return scene;
            }
            // This is reached only when the destination folder could not be created. Opening the
            // source folder creates it if it is absent, so srcHistoryFolder is not expected to be
            // null here.
            await ShowUndefinedProjectFolderWarningAsync();
            return null;
        }

        /// <summary>
        /// Duplicates an entire project including it's active scene.
        /// </summary>
        /// <param name="projectsFolder">Parent <see cref="LTSFolder"/> for the project folders.</param>
        /// <param name="srcProjectFolder"><see cref="LTSFolder"/> to duplicate scene and content of.</param>
        /// <param name="name">New project name.</param>
        /// <param name="lastStep">String to assocciate with the operation in the copy.</param>
        /// <param name="historyName">New history name for the duplicated scene.</param>
        /// <returns>A <see cref="Tuple{T1, T2}"/>containing the project and scene.</returns>
        public static async Task<Tuple<ProjectFile, SceneInformation>> DuplicateProjectAsync(LTSFolder projectsFolder, LTSFolder srcProjectFolder, string name, string lastStep, string historyName)
        {
            // Creating the project writes the project file and the marker file first. The copy
            // below then excludes "project.manager360" so the fresh project file is not
            // overwritten by the source's.
            var projectFile = await CreateProjectAsync(name, projectsFolder);
            var projectFolder = projectFile.LazyFolder.Value;
            // This sets the new project as the application's current project before its content is
            // copied.
            App.Current.ProjectFile.Set(projectFile);

            var dstHistoriesFolder = await DataStorage.CreateOrOpenExistingFolder(projectFolder, Resources.HistoryDir);

            var dstProjectFolder = projectFolder;

            if (srcProjectFolder != null && dstProjectFolder != null)
            {
                await srcProjectFolder.FilteredCopyAsync(projectFolder, null, "project.manager360");
                var scene = new SceneInformation
                {
                    SceneName = name,
                    Folder = historyName,
                    LastStep = lastStep,
                    ProjectFolder = projectFolder
                };
                // The thumbnail path points at the project folder root, not at the history
                // subfolder.
                var thumbnailPath = $"{dstProjectFolder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";
                scene.ThumbnailPath.Set(thumbnailPath, false, true, true);
                scene.Name.Set(name, false, true, true);
                scene.ChangeDate.Set(DateTime.Now, false, true, true);

                Resources.CurrentHistoryDisplayName.Set(name, false, true, true);

                // historyName must match a history folder name copied from the source project.
                // Otherwise, an empty folder is created and the rename below is skipped because no
                // data is found.
                var dstHistoryFolder = await DataStorage.CreateOrOpenExistingFolder(dstHistoriesFolder, historyName);
                var file = Resources.GetString("HistoryDataFileName");
                var data = await DataStorage.DeserializeJsonData<HistoryList>(dstHistoryFolder, file);
                if (data != null)
                {
                    data.Name = name;
                    await DataStorage.SerializeJsonDataAsync(dstHistoryFolder, file, data, false);
                }

                return new Tuple<ProjectFile, SceneInformation>(projectFile, scene);
            }
            //Show error popup where an History folder cannot be duplicated because the present history folder path cannot be located.
            await ShowUndefinedProjectFolderWarningAsync();
            return new Tuple<ProjectFile, SceneInformation>(null, null);
        }

        /// <summary>
        /// Duplicate a scene within it's own parent project.
        /// </summary>
        /// <param name="name">New scene name.</param>
        /// <param name="lastStep">String to assocciate with the operation in the copy.</param>
        /// <param name="historyName">New history name for the duplicated scene.</param>
        /// <returns>A data model for the scene based on the duplicated history.</returns>
        public static async Task<SceneInformation> DuplicateSceneAsync(LTSFolder srcProjectFolder, string name,
            string lastStep, string historyName)
        {
            var scenesFolder = await DataStorage.CreateOrOpenExistingFolder(srcProjectFolder, Resources.HistoryDir);
            var srcHistoryFolder = await DataStorage.CreateOrOpenExistingFolder(scenesFolder, historyName);
            // Picks the smallest positive integer that is not already used as a folder name,
            // filling gaps. For example, folders 1, 2 and 4 give 3. Folder names that are not
            // integers are ignored.
            var taken = new HashSet<int>();
            foreach (var f in await scenesFolder.GetFoldersAsync())
            {
                var n = f.Name.AsInt();
                if (n != null)
                {
                    taken.Add((int)n);
                }
            }

            int nextAvailable = 1;
            while (taken.Contains(nextAvailable))
            {
                nextAvailable++;
            }

            var scene = new SceneInformation
            {
                SceneName = name,
                Folder = $"{nextAvailable}",
                LastStep = lastStep,
                ProjectFolder = srcProjectFolder
            };
            var thumbnailPath = $"{srcProjectFolder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";
            scene.ThumbnailPath.Set(thumbnailPath, false, true, true);
            scene.Name.Set(name, false, true, true);
            scene.ChangeDate.Set(DateTime.Now, false, true, true);

            Resources.CurrentHistoryDisplayName.Set(name, false, true, true);

            // The folder must be created before FilteredCopyAsync, which copies into an existing
            // destination.
            var dstHistoryFolder = await DataStorage.CreateOrOpenExistingFolder(scenesFolder, $"{nextAvailable}");
            await srcHistoryFolder.FilteredCopyAsync(dstHistoryFolder);
            var file = Resources.GetString("HistoryDataFileName");
            var data = await DataStorage.DeserializeJsonData<HistoryList>(dstHistoryFolder, file);
            if (data != null)
            {
                data.Name = name;
                await DataStorage.SerializeJsonDataAsync(dstHistoryFolder, file, data, false);
            }

            return scene;
        }
        #endregion


        #region rename
        /// <summary>
        /// Rename an existing project.
        /// </summary>
        /// <param name="srcProjectFolder"><see cref="LTSFolder"/> pointing to an existing project.</param>
        /// <param name="name">Name to set for the project.</param>
        /// <param name="historyName">Default History Name to be set.</param>
        /// <returns></returns>
        public static async Task RenameProjectAsync(LTSFolder srcProjectFolder, string name, string historyName)
        {
            // Every step runs inside PerformIOAsync. A missing or unloadable project file ends the
            // operation silently, with nothing renamed.
            await ProjectFile.PerformIOAsync((async (sf) =>
            {
                var pFile = await srcProjectFolder.TryGetFileAsync(Constants.MANAGER_PROJECT_FILE_NAME + Constants.MANAGER_PROJECT_FILE_EXTENSION);
                if (pFile == null)
                    return;

                var result = await ProjectFile.Load(pFile);
                if (!result.Success)
                    return;

                var projectFile = result.Data;
                projectFile.Modified.Set(DateTime.Now);
                projectFile.Name.Set(name);
                await sf(projectFile, srcProjectFolder, null, true);
                App.Current.ProjectFile.Set(projectFile);
                // The name is also written into the history data under historyName, so the project
                // and that history show the same name.
                await RenameSceneAsync(srcProjectFolder, name, historyName);
                // This runs after saving and renaming. It passes the new name and a generated
                // default name combined with it, for example "<default> - NewName", together with
                // the project folder.
                await DataStorage.HideFolderAsync(name, $"{Extensions.GenerateDefaultName()} - {name}", srcProjectFolder);
            }));
        }

        /// <summary>
        /// Rename a history/scene.
        /// </summary>
        /// <param name="srcProjectFolder"><see cref="LTSFolder"/> pointing to an existing project.</param>
        /// <param name="name">The new name to set for the scene.</param>
        /// <param name="historyName">Default History Name to be set.</param>
        /// <returns></returns>
        public static async Task RenameSceneAsync(LTSFolder srcProjectFolder, string name, string historyName)
        {
            var dstHistoriesFolder = await DataStorage.CreateOrOpenExistingFolder(srcProjectFolder, Resources.HistoryDir);
            // If historyName does not exist, an empty folder is created and nothing is renamed.
            var dstHistoryFolder = await DataStorage.CreateOrOpenExistingFolder(dstHistoriesFolder, historyName);
            var file = Resources.GetString("HistoryDataFileName");
            var data = await DataStorage.DeserializeJsonData<HistoryList>(dstHistoryFolder, file);
            if (data != null)
            {
                data.Name = name;
                await DataStorage.SerializeJsonDataAsync(dstHistoryFolder, file, data, false);
            }
        }
        #endregion
        #region migrate
        /// <summary>
        /// Migrates a history to a scene.
        /// </summary>
        /// <param name="historyFolder">An existing history folder within a project.</param>
        /// <param name="sceneName">Name to display for the migrated scene.</param>
        /// <param name="historyName">New History Name for the scene to be migrated.</param>
        /// <returns></returns>
        public static async Task<SceneInformation> MigrateHistory(string historyFolder, string sceneName, string historyName)
        {
            var projectFolder = DataStorage.ProjectFolder.Value;
            var historiesFolder = await DataStorage.CreateOrOpenExistingFolder(projectFolder, Resources.HistoryDir);
            var sourceFolder = await DataStorage.CreateOrOpenExistingFolder(historiesFolder, historyFolder);
            var historySubFolders = await historiesFolder.GetFoldersAsync();


            var nextNr = 1;
            if (historySubFolders.Any())
                nextNr = historySubFolders.Max(o => o.DisplayName.AsInt() ?? 0) + 1;
            var foldername = nextNr.ToString();
            var destFolder = await DataStorage.CreateOrOpenExistingFolder(historiesFolder, foldername);

            // Migration writes into a newly created numbered folder, and the source folder is not
            // deleted here.
            var successfulMigrate = await HistoryMigrator.Migrate(sourceFolder, destFolder, App.Current.XMLModule, Resources.AppModeProperty.Value);

            if (successfulMigrate)
            {
                var description = "-";

                // The thumbnail is taken from the source folder, because the migrated folder is
                // newly created.
                var thumbnailPath = $"{sourceFolder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";
                var scene = new SceneInformation
                {
                    SceneName = sceneName,
                    Folder = foldername,
                    LastStep = description,
                    ProjectFolder = projectFolder
                };
                scene.ThumbnailPath.Set(thumbnailPath, false, true, true);
                scene.Name.Set(sceneName, false, true, true);
                scene.ChangeDate.Set(DateTime.Now, false, true, true);
                return scene;
            }
            // On failure, the partially written destination folder is removed before the user is
            // told.
            await historiesFolder.DeleteFolderAsync(foldername);
            await MessageBox.ShowOkWithTitleAsync(Resources.GetString("MessageUpdateNotSuccessfulContent", historyName));
            return null;
        }
        #endregion

        /// <summary>
        /// Get a new <see cref="SceneInformation"/> model with initialized fields.
        /// </summary>
        /// <param name="projectFolder"><see cref="LTSFolder"/> intended as the owner project.</param>
        /// <param name="requestedName">Optional specify a scene name.</param>
        /// <returns><see cref="SceneInformation"/> with it's identity, date and name fields initialized.</returns>
        public static async Task<SceneInformation> GetNewScene(LTSFolder projectFolder, string requestedName = null)
        {
            var folder = await CreateNewSceneFolder(projectFolder);
            // A null result means a warning has already been shown by CreateNewSceneFolder.
            if (folder == null)
                return null;

            // Null, empty or whitespace-only requested names fall back to a generated default
            // name.
            var name = !string.IsNullOrWhiteSpace(requestedName) ? requestedName : Extensions.GenerateDefaultName();
            var scene = new SceneInformation
            {
                SceneName = name,
                Folder = folder.Name,
                ProjectFolder = projectFolder
            };
            scene.Name.Set(name, false, true, true);
            // DateTime.Today carries no time of day, unlike the DateTime.Now used for duplicated
            // scenes.
            scene.ChangeDate.Set(DateTime.Today, false, true, true);
            return scene;
        }

        /// <summary>
        /// Helper to create a corrupted history model with some constant values and defined values.
        /// </summary>
        /// <param name="folder">Folder name for the new history model.</param>
        /// <param name="name">Name name for the new history model.</param>
        /// <param name="thumbnailPath">Thumbnail path for the new history model.</param>
        /// <returns></returns>
        private static SceneInformation CreateHistoryCorruptedEntry(string folder, string name, string thumbnailPath, LTSFolder projectFolder)
        {
            var si = new SceneInformation
            {
                SceneName = name,
                Folder = folder,
                LastStep = "-",
                ProjectFolder = projectFolder
            };
            si.ThumbnailPath.Set(thumbnailPath, false, true, true);
            // The corrupted marker is appended to the visible name, for example "Scene
            // (corrupted)". SceneName keeps the plain name, which may be null.
            si.Name.Set($"{name} ({Resources.GetString("HistoryCorruptedTitle")})", false, true, true);
            si.CanMigrate.Set(false, false, true, true);
            si.ChangeDate.Set(null, false, true, true);
            return si;
        }

        /// <summary>
        /// Create a new scene folder with a name based on it's parent folder.
        /// </summary>
        /// <param name="projectFolder">Project <see cref="LTSFolder"/>.</param>
        /// <returns><see cref="LTSFolder"/> pointing to an existing newly created scene folder.</returns>
        public static async Task<LTSFolder> CreateNewSceneFolder(LTSFolder projectFolder)
        {
            var historiesFolder = await DataStorage.CreateOrOpenExistingFolder(projectFolder, Resources.HistoryDir);
            // A null histories folder is treated as an undefined project location. The user is
            // warned and null is returned.
            if (historiesFolder == null)
            {
                await ShowUndefinedProjectFolderWarningAsync();
                return null;
            }


            return await GenerateNewSceneFolderAsync(historiesFolder);
        }

        /// <summary>
        /// Create a scene folder with a generated name.
        /// </summary>
        /// <param name="p">Generic parent <see cref="LTSFolder"/>.</param>
        /// <returns>The generated folder.</returns>
        public static async Task<LTSFolder> GenerateNewSceneFolderAsync(LTSFolder p)
        {
            var historySubFolders = await p.GetFoldersAsync();
            var nextNr = 1;
            if (historySubFolders.Any())
                nextNr = historySubFolders.Max(o => o.DisplayName.AsInt() ?? 0) + 1;
            return await DataStorage.CreateOrOpenExistingFolder(p, nextNr.ToString());
        }
        /// <summary>
        /// Pop an ill defined project folder warning.
        /// </summary>
        /// <returns></returns>
        public static async Task ShowUndefinedProjectFolderWarningAsync()
        {
            await MessageBox.ShowOkAsync(Resources.GetString("Message_NoRootFolderTitle"), Resources.GetString("Message_NoRootFolderText"));
        }

        /// <summary>
        /// Pop a warning about trying to overwrite an existing entity
        /// </summary>
        /// <returns></returns>
        public static async Task WarnOfRepetitionAsync()
        {
            await MessageBox.ShowOkAsync(Resources.GetString("Message_DuplicateProjectTitle"), Resources.GetString("Message_DuplicateProjectText"));
        }
    }
}
