/*
 * Copies a project folder's files into the in-house folder configured for a CAM application and
 * returns the folder the files went to, or null after showing a warning. The CAM's FileFilters
 * decide the path: without filters the whole source folder is copied, with filters each source
 * file is checked against them and copied or unzipped per match. A missing folder setting and any
 * exception share the null-returning warning path, but with different dialogs.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Library.FileFilter;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Contains methods and classes related to the CAM software.
    /// </summary>
    public class CAMUtils
    {
        /// <summary>
        /// Copies the current project folder to an external CAM software.
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="folderName"></param>
        /// <param name="sourceFolder"></param>
        /// <param name="reportFinalState">Determines whether the final state should be reported to the user at the end.</param>
        /// <returns></returns>
        public static async Task<LTSFolder?> CopyDataForInhouseCAM(CAM cam, string folderName, LTSFolder sourceFolder, bool reportFinalState = true)
        {
            // The busy message stays up until the method returns, because the region is disposed
            // when it leaves scope.
            using var busyRegion = new BusyMessage.RegionByResource("Message_CopyToCAMFolder");

            // A blank setting means no in-house folder was configured for this CAM, so the user is
            // warned and nothing is copied.
            string folderPath = SettingsDataService.GetCAMFolderSetting(cam);
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                await MessageBox.ShowOkAsync(
                    title: Resources.GetString("Warning"),
                    message: string.Format(Resources.GetString("Warning_NoInhouseCAMFolderSetting"), cam.DisplayName),
                    new DialogID(1)
                );
                return null;
            }

            try
            {
                var camFolder = await LTSFolder.GetFolderFromPathAsync(folderPath);

                // Throwing here sends an unresolvable folder path to the catch block's
                // folder-problem warning.
                if (camFolder == null) throw new Exception();

                LTSFolder destinationFolder = camFolder;

                // some CAM software does not work with the GUID-based project folder names, so we need some other foldername that can be mapped
                if (cam.FileFilters?.Any() != true || cam.FileFilters?.Any(o => !o.UnpackDirectly) == true)
                {
                    // A project subfolder is created, replacing any existing one, only when
                    // folderName is not blank, the CAM has no filters or at least one filter that
                    // does not unpack directly, and the CAM id is not the one compared here.
                    if (!string.IsNullOrWhiteSpace(folderName))
                    {
                        if (!string.Equals(cam.Id.ToString(), "EF00A955-2EB2-4DC5-9C6A-E97A9AC3A70F", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            destinationFolder = await destinationFolder.CreateFolderAsync(folderName, CreationCollisionOption.ReplaceExisting);
                        }
                    }
                }

                int copiedFiles = 0;

                if (cam.FileFilters?.Any() == true)
                {
                    var allFiles = await sourceFolder.GetFilesAsync();
                    // Filters whose ReplacementRegexCondition matches any source file are dropped.
                    // Because the query is lazy, it is re-evaluated each time the inner loop
                    // enumerates it.
                    var filters = cam.FileFilters.Where(f => string.IsNullOrWhiteSpace(f.ReplacementRegexCondition) || !allFiles.Any(file => f.MatchesReplacement(file)));

                    if (filters is not null)
                    {
                        foreach (LTSFile file in allFiles)
                        {
                            // if there is no user-friendly folder, we need custom handling for the desktop.ini
                            if (!(cam.UserFriendlyProjectFolderName == true) && string.Equals(file.Name, "desktop.ini", System.StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    // Without user-friendly folder names, desktop.ini is copied
                                    // and the destination gets the "s" attribute, and the file
                                    // skips the filters; if copying fails, it is skipped silently.
                                    await DataStorage.CopyFileAsync(file.Path, Path.Combine(destinationFolder.Path, file.Name), NameCollisionOption.ReplaceExisting);
                                    await IOFuncMapImplementation.Instance.SetDirectoryAttributesAsync(destinationFolder.Path, "s");
                                    continue;
                                }
                                catch
                                {
                                    continue;
                                }
                            }

                            foreach (Filter filter in filters)
                            {
                                if (filter.Matches(file))
                                {
                                    if (filter.UnpackDirectly)
                                    {
                                        // Unpacked archives go to the CAM root folder, not the
                                        // project subfolder.
                                        await file.UnzipAsync(camFolder.Path);
                                    }
                                    else
                                    {
                                        await file.CopyAsync(destinationFolder, file.Name, NameCollisionOption.ReplaceExisting);
                                    }

                                    // Counts matches, not files: a file matched by two filters
                                    // adds 2.
                                    copiedFiles++;
                                }
                            }
                        }
                    }


                }
                else
                {
                    // Without filters everything is copied. The count is set to the maximum so the
                    // toast reports success.
                    await DataStorage.TryCopyAsync(sourceFolder, destinationFolder, NameCollisionOption.ReplaceExisting);

                    // avoiding to show "no files were copied"
                    copiedFiles = int.MaxValue;
                }

                if (reportFinalState)
                {
                    ToastNotifications.Show(Resources.AppModeDisplayName, 
                        Resources.GetString(copiedFiles > 0 ? "ProjectCopySuccess" : "ProjectCopyNoFiles")
                        );
                }

                // This may be the CAM root itself when no subfolder was created.
                return destinationFolder;
            }
            catch
            {
                // Any failure while copying ends here with the configured path in the message.
                await MessageBox.ShowOkAsync(
                    title: Resources.GetString("Warning"),
                    message: string.Format(Resources.GetString("Warning_CAMFolderProblem"), folderPath),
                    new DialogID(3)
                );
                return null;
            }
        }
    }
}
