/*
 * Finds or creates the ProjectFile for a folder and suggests project names from scan file names.
 * LoadOrConvertProject first tries LoadProject. Only when the folder holds no project file does it
 * collect the legacy files through MigrationUtils, deserialize them and convert them through
 * ProjectConversion.ToManager360Project. GetProjectNameSuggestionAsync lists .stl and .ply files
 * and passes them to GetProjectNameSuggestion, which derives a shared name prefix from the text in
 * front of the localized jaw names.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Models;
using Dental.Utils.Portal;
using Dental.Utils.Project.ZALNOTORManager;
using Dental.Utils.XMLUtils.ConstructionInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Config = Dental.Utils.WorkTypes.Json.Configuration;
using DSP = Dental.Utils.Core.DentalProject;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.Project;

public class ProjectUtils
{
    /// <summary>
    /// If project is converted return new project otherwise
    /// return first manager360 projectfile in the project else null.
    /// </summary>
    public static async Task<ProjectFile> LoadOrConvertProject(bool alreadyLocked, Core.IO.LTSFolder folder, LoadedWorktypeConfiguration wtd, string dentalProjectName = "")
    {
        if (folder == null)
            return null;
        
        var project = await LoadProject(folder);
        if (project == null)
        {
            // An empty dentalProjectName means no name filter, so every legacy file in the folder
            // is considered.
            var migrationProjectDetails = await MigrationUtils.GetMigrationProjectDetails(folder, dentalProjectName);
            XMLConstructionInfo ci = null;
            DSP dentalProject = null;
            
            if (migrationProjectDetails.ConstructionInfo != null)
            {
                // Each deserialized object gets its source file attached, because the conversion
                // reads it later; for example, the DSP's File.DisplayName becomes the project
                // name.
                ci = await DataStorage.DeserializeXMLData<XMLConstructionInfo>(migrationProjectDetails.ConstructionInfo);
                if (ci != null)
                {
                    ci.File = migrationProjectDetails.ConstructionInfo;
                }
            }
            
            if (migrationProjectDetails.DentalProject != null)
            {
                dentalProject = await DataStorage.DeserializeXMLData<DSP>(migrationProjectDetails.DentalProject);
                if (dentalProject != null)
                {
                    dentalProject.File = migrationProjectDetails.DentalProject;
                    dentalProject.ContainingFolder = migrationProjectDetails.Folder;
                }
            }

            if (dentalProject != null || ci != null)
            {
                var result = new PortalResult<ProjectFile>();
                // The conversion runs as not archived, with no scanner id and locally, so the new
                // project is written into this folder. A multi-die project therefore stops at the
                // scanner check, and null is returned.
                await ProjectConversion.ToManager360Project(alreadyLocked, result, wtd.Configuration.Value, dentalProject, false, ci, migrationProjectDetails, null, true);
                if (result.Success)
                {
                    project = result.Data;
                }
            }
        }

        return project;
    }

    public static async Task<ProjectFile> LoadProject(Core.IO.LTSFolder folder)
    {
        // Only the folder's top level is searched. When there are several project files, the first
        // one returned is loaded and the choice is logged.
        var projectFiles = await folder.GetFilesAsync(FolderDepth.Shallow, new[] { Constants.MANAGER_PROJECT_FILE_EXTENSION });
        var projectFile = projectFiles.FirstOrDefault();
        if (projectFile == null)
            return null;
        
        if(projectFiles.Count > 1)
            RunningLog.Instance.WriteLine("More than one project file detected in the folder, taking the first {0}", projectFile.Name);

        var db_result = await ProjectFile.Load(projectFile);
        return db_result.Data;
    }

    public static async Task<string> GetProjectNameSuggestionAsync(LTSFolder folder, string defaultName = "")
    {
        // A null folder, or any exception while listing files, yields defaultName.
        if (folder is null)
            return defaultName;

        try
        {
            return GetProjectNameSuggestion(await folder.GetFilesAsync(FolderDepth.Shallow, new[] { ".stl", ".ply" }), defaultName);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }

        return defaultName;
    }

    public static string GetProjectNameSuggestion(List<LTSFile> files, string defaultName)
    {
        var suggestion = string.Empty;

        try
        {
            // Formatting the jaw resources with an empty argument gives the bare jaw names. A
            // missing name means no suggestion is possible.
            var upperJawName = string.Format(Resources.GetString("ExportUpperjaw"), "");
            var lowerJawName = string.Format(Resources.GetString("ExportLowerJaw"), "");

            if (string.IsNullOrWhiteSpace(upperJawName) || string.IsNullOrWhiteSpace(lowerJawName))
            {
                return defaultName;
            }

            var upperJawFilter = upperJawName + ".";
            var lowerJawFilter = lowerJawName + ".";

            foreach (var file in files)
            {
                var found = file.Name.IndexOf(upperJawFilter);
                var found2 = file.Name.IndexOf(lowerJawFilter);

                // The upper-jaw match wins over the lower-jaw match. For example, if the upper-jaw
                // name were "UpperJaw", the file "Case7_UpperJaw.stl" matches at index 6 and gives
                // the prefix "Case7_". A match at index 0 leaves no prefix, so that file is
                // ignored.
                var foundIndex = found != -1 ? found : found2;

                if (foundIndex > 0)
                {
                    var str = file.Name.Substring(0, foundIndex);
                    if (suggestion == string.Empty)
                    {
                        suggestion = str;
                    }
                    else
                    {
                        // All matching files must share one prefix. With "Case7_UpperJaw.stl" and
                        // "Case8_LowerJaw.stl", the second prefix differs, so defaultName is
                        // returned.
                        if (!suggestion.Equals(str))
                        {
                            return defaultName;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }

        if (!string.IsNullOrWhiteSpace(suggestion))
            return suggestion;

        return defaultName;
    }
}
