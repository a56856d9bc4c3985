using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.FileFilter;
using Newtonsoft.Json;

namespace Dental.Utils.History
{
    /// <summary>
    /// Lists the saved design scenes of a project by walking its history folders; each scene comes
    /// from one subfolder that holds a non-empty history data file.
    /// </summary>
    public static class SceneManagement
    {
        /// <summary>
        /// Load scenes.
        /// </summary>
        public static async Task<List<Models.SceneInformation>> GetScenes(List<Tooth> teeth, string projectFolderPath, bool select = false)
        {
            List<Models.SceneInformation> foundScenes = new();

            // get all work types for the teeth
            Dictionary<string, string> workTypes = new();
            // Builds a map from work type short name to its display name; a later treatment with
            // the same short name overwrites the earlier entry.
            foreach (var tooth in teeth)
            {
                if (tooth.HasTreatments)
                {
                    foreach (var treatment in tooth.Treatments)
                    {
                        workTypes[treatment.WorkType.ShortName] = treatment.WorkType.DisplayNameMUL;
                    }
                }
            }

			// we first search all folders for subfolders
			var parentFolder = await LTSFolder.GetFolderFromPathAsync(projectFolderPath);
			var folders = await parentFolder.GetFoldersAsync();
			// Only direct children of the project folder are checked here; scenes are read one
			// level further down, inside folders whose name contains "history".
			foreach (var folder in folders)
			{
				// deeper folders must contain "history"
				// this ensures that the mandible and maxilla folders
				// are never checked but nothing else deeper in the git lib
				if (folder.Name.Contains("history", StringComparison.OrdinalIgnoreCase))
				{
					// Calls the private overload that reads scenes from one history folder; the
					// results of all history folders are combined into one flat list.
					var subFolder = await GetScenes(folder, select);
					if (subFolder != null && subFolder.Count > 0)
						foundScenes.AddRange(subFolder);
				}
			}

            return foundScenes;
        }

        /// <summary>
        /// Returns the default Scene for 3rd party models
        /// This Scene does not contain History Information
        /// </summary>
        public static async Task<Models.SceneInformation> Get3rdPartyDefaultScene(SelectableBundle ThirdPartyScene, LTSFolder projectFolder)
        {
            var defaultName = Resources.GetString("DefaultScene");

            // The change date is taken from the bundle's files, because a third party scene has no
            // history data file to read a date from.
            var changeDate = await ThirdPartyScene.Bundle.Value.GetLatestChangedDateBasedOnFiles(projectFolder, true);

            // create scene
            var scene = new Models.SceneInformation
            {
                SceneName = defaultName,
                Folder = string.Empty,
                LastStep = string.Empty
            };

			// An empty thumbnail path and folder mark this scene as having no history folder of
			// its own.
			scene.ThumbnailPath.Set(string.Empty);
			scene.Name.Set(defaultName);
			scene.ChangeDate.Set(changeDate);

			return scene;
        }

        /// <summary>
        /// Load scenes from folder.
        /// </summary>
        private static async Task<List<Models.SceneInformation>> GetScenes(LTSFolder historyFolder, bool select = false)
        {
            List<Models.SceneInformation> foundScenes = new();

			// Every subfolder of a history folder is a candidate scene.
			var historySubFolders = await historyFolder.GetFoldersAsync();

			// scene progress file must exist
			// A Scene of the 3rd Party Library created with CustomCAD (3Shape) does not have scene progress. We do not add such 3rd party scenes here.
			await Task.Run(async () =>
			{
				// Subfolders without the history data file are skipped, so third party scenes
				// never show up in this list.
				foreach (var folder in historySubFolders)
				{
					// The subfolder is opened again from its path; its name becomes the scene
					// folder and the change date is read from its data file.
					var cachedParent = await LTSFolder.GetFolderFromPathAsync(folder.Path);
					var dataFile = await folder.TryGetFileAsync(Resources.GetString("HistoryDataFileName"));
					if (dataFile == null)
						continue;

					var historyList = await DataStorage.DeserializeJsonData<HistoryList>(dataFile, true);
					var thumbnailPath = $"{folder.Path}\\{Constants.DEFAULT_THUMBNAIL_FILE}";
					// A history file whose list is null or empty yields no scene, even when the
					// file exists.
					if (historyList?.HistoryObjects is List<HistoryObject> result && result.Any())
					{
						var progressFile = await cachedParent.GetFileAsync(Resources.GetString("HistoryDataFileName"));

						// create scene
						var scene = new Models.SceneInformation
						{
							SceneName = historyList?.Name,
							Folder = cachedParent.Name,
							LastStep = Resources.GetString($"Step_{result.Last().StepDisplayInformation}")
						};

						scene.ThumbnailPath.Set(thumbnailPath);
						scene.Name.Set(historyList?.Name);
						scene.Selected.Set(select);
						// The data file's UTC time is shown in local time, so the change date
						// follows the last write of the history data.
						scene.ChangeDate.Set(progressFile.UtcDateTime.LocalDateTime);

						foundScenes.Add(scene);
					}
				}
			});

			return foundScenes;
        }
    }
}
