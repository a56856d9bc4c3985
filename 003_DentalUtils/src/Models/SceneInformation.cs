/*
 * Describes one saved scene of a project for a selection list and gathers the files to transfer
 * for the chosen scenes. Each instance holds observable properties for selection, name, change
 * date and thumbnail path, plus plain properties that locate the scene's folder inside
 * ProjectFolder. GetFilterBySceneSelectionAsync walks the scenes in order. It handles the default
 * scene through the third-party SelectableBundle and every other scene through the folder holding
 * its thumbnail, then concatenates the resulting files.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.FileFilter;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dental.Utils.Models
{
    public class SceneInformation : PropertyChangedBase
    {
        public SceneInformation()
        {
            Selected = new(UID(nameof(Selected)));
            CanMigrate = new(UID(nameof(CanMigrate)));

            ChangeDate = new(UID(nameof(ChangeDate)));
            Name = new(UID(nameof(Name)));

            ThumbnailPath = new(UID(nameof(ThumbnailPath)));

            // Renders as a two-digit year, month and day, then the hour without a leading zero and
            // two-digit minutes.
            ChangeDateString = new(UID(nameof(ChangeDateString)), UIAutoCompute.Get(ChangeDate, (changeDate) => $"{changeDate:yy-MM-dd H:mm}"));
            ThumbnailPath = new(UID(nameof(ThumbnailPath)));
        }

        public readonly UIPropertyS<bool> Selected;
        public readonly UIPropertyC<string> Name;
        public readonly UIPropertyN<DateTime> ChangeDate;
        public readonly UIPropertyC<string> ChangeDateString;
        public readonly UIPropertyS<bool> CanMigrate;
        public readonly UIPropertyC<string> ThumbnailPath;

        public string SceneName { get; set; }
        public string Folder { get; set; }
        public LTSFolder ProjectFolder { get; set; }

        /// <returns>null when project does not exist</returns>
        public Task<LTSFolder> GetSceneFolderAsync()
        {
            // Resolves Folder under Resources.HistoryDir relative to ProjectFolder, so
            // ProjectFolder must be set before calling.
            return ProjectFolder.TryGetFolderAsync(Legacy.CombinePaths(Resources.HistoryDir, Folder));
        }
        public string LastStep { get; set; }

        /// <summary>
        /// Walks the scene information tree and retrieves the files that should be sent from the library to the portal or the annotation
        /// </summary>
        /// <param name="scenes">SceneInformations</param>
        /// <param name="thirdPartyScene">SelectableBundle to handle scene + default scene</param>
        /// <returns>The ProjectFiles that should be transferred</returns>
        public static async Task<List<ProjectFile>> GetFilterBySceneSelectionAsync(IEnumerable<SceneInformation> scenes, SelectableBundle thirdPartyScene, IReadOnlyList<LTSFile> files, LTSFolder folder, bool force = false)
        {
            var filteredFiles = new List<ProjectFile>();

            foreach (var scene in scenes)
            {
                // When force is set, every scene is included regardless of Selected.
                if (force || scene.Selected.Value)
                {
                    // The default scene has no folder of its own. It is recognised by a blank
                    // Folder and a name equal, ignoring case, to the localized DefaultScene
                    // string.
                    if (string.IsNullOrWhiteSpace(scene.Folder) &&
                        scene.Name.Value.ToLower() == Resources.GetString("DefaultScene").ToLower())
                    {
                        var filteredDefaultFiles = await SelectableBundle.GetFilterBySelectionAsync(new ObservableCollection<SelectableBundle> { thirdPartyScene }, files, true);

                        // A null result contributes nothing. Otherwise each file is tagged with
                        // the scene filter prefix before being added.
                        if (filteredDefaultFiles is not null)
                        {
                            foreach (var file in filteredDefaultFiles)
                            {
                                file.Tags = new[] { Resources.GetString("SceneFilterPrefix") };
                            }

                            filteredFiles.AddRange(filteredDefaultFiles);
                        }

                        continue;
                    }

                    var path = scene.ThumbnailPath.Value.GetDirectoryName();

                    // Makes the path relative to the project folder: "C:\P\History\S1" with
                    // folder.Path "C:\P" becomes "History\S1".
                    path = path.Replace(folder.Path + "\\", string.Empty);

                    var projectFiles = await DataStorage.GetFilesInFolder(folder, path, Resources.GetString("SceneFilterPrefix"));

                    filteredFiles.AddRange(projectFiles);
                }
            }

            return filteredFiles;
        }
    }
}
