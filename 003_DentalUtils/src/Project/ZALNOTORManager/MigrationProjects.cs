/*
 * Sorts the files of a legacy project folder by extension into one MigrationProjects record for
 * the conversion code. The async overload lists the folder's top-level files with the extensions
 * in MigrationFileExtensions, optionally narrows them by display name, and delegates to the
 * synchronous overload, which does the sorting.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.Project.ZALNOTORManager
{
    /// <summary>
    /// Filled by GetMigrationProjectDetails. Each file property holds the last matching file seen,
    /// or null when none was found.
    /// </summary>
    public class MigrationProjects
    {
        public LTSFolder Folder { get; set; }

        public LTSFile ManagerProject { get; set; }

        public LTSFile DentalProject { get; set; }

        public LTSFile ConstructionInfo { get; set; }

        public bool IsMigrated { get; set; }

        public bool IsArchived { get; set; }
    }

    public class MigrationUtils
    {
        /// <summary>
        /// A public, mutable list; its entries decide which files the async
        /// GetMigrationProjectDetails lists.
        /// </summary>
        public static List<string> MigrationFileExtensions = new List<string> { Constants.DENTAL_PROJECT_FILEEXTENSION, Constants.CONSTRUCTION_INFO_FILEEXTENSION, Constants.MANAGER_PROJECT_FILE_EXTENSION, ".db3", ".migrated" };

        public static async Task<MigrationProjects> GetMigrationProjectDetails(LTSFolder projectFolder, string namingFilter = "")
        {
            var files = await projectFolder.GetFilesAsync(FolderDepth.Shallow, MigrationFileExtensions.ToArray());

            if (!string.IsNullOrWhiteSpace(namingFilter))
            {
                // The display-name match ignores case, and an empty filter keeps every listed
                // file.
                files = files.Where(a => a.DisplayName.Equals(namingFilter, System.StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return GetMigrationProjectDetails(projectFolder, files);
        }

        public static MigrationProjects GetMigrationProjectDetails(LTSFolder projectFolder, IEnumerable<LTSFile> filteredFiles)
        {
            var mp = new MigrationProjects();
            mp.Folder = projectFolder;
            foreach (var file in filteredFiles)
            {
                switch (file.FileType)
                {
                    // .db3 files are listed but not recorded, so they also cannot set IsArchived.
                    case ".db3":
                        continue;

                    default:
                    {
                        // Extensions are compared in lower case. When several files share an
                        // extension, the later one overwrites the earlier.
                        if (file.FileType.ToLower() == Constants.MANAGER_PROJECT_FILE_EXTENSION.ToLower())
                        {
                            mp.ManagerProject = file;
                        }
                        else if (file.FileType.ToLower() == Constants.DENTAL_PROJECT_FILEEXTENSION.ToLower())
                        {
                            mp.DentalProject = file;
                        }
                        else if (file.FileType.ToLower() == Constants.CONSTRUCTION_INFO_FILEEXTENSION.ToLower())
                        {
                            mp.ConstructionInfo = file;
                        }
                        else if (file.FileType.ToLower() == ".migrated")
                        {
                            mp.IsMigrated = true;
                        }

                        // Any recorded file whose path contains "_archive" (case-sensitive) marks
                        // the whole set as archived.
                        if (file.Path.Contains("_archive"))
                        {
                            mp.IsArchived = true;
                        }

                        break;
                    }
                }
            }

            return mp;
        }
    }
}
