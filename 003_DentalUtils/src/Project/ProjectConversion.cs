/*
 * Converts a legacy DSP project or an XMLConstructionInfo into a new ProjectFile and saves it.
 * ToManager360Project is the entry point. It builds the ProjectFile header, from a DSP through
 * DentalProject_CreateManager360Project or from construction info through ConstructionInfoUtils,
 * and then hands the header to Conversion. Conversion sets the multi-die flag, checks the scanner
 * id, converts and applies the teeth for the given worktype Config, and saves the project locally
 * or in data storage. Every step reports through one shared PortalResult, and each step overwrites
 * its ServerResult and Message. When a conversion ends with IncorrectVersion, ToManager360Project
 * retries with other worktype definitions, first from the bundle and then from .wtd files in the
 * source folder.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Models;
using Dental.Utils.Portal;
using Dental.Utils.Project.ZALNOTORManager;
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.XMLUtils.ConstructionInfo;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Config = Dental.Utils.WorkTypes.Json.Configuration;
using DSP = Dental.Utils.Core.DentalProject;
using LCS = Dental.Utils.Library.ColorScheme.ColorScheme;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.Project;

public class ProjectConversion
{
    /// <summary>
    /// Copies the header fields of the DSP onto a fresh ProjectFile, validating parameter values
    /// against wtd. Teeth are not handled here; Conversion applies them later.
    /// </summary>
    private static ProjectFile DentalProject_CreateManager360Project(DSP dp, Config wtd, bool isArchived, Projects dbProject = null,
        PrivateContact contact = null, bool setModifiedDateToNow = false, bool preserveId = false, EProjectSource source = EProjectSource.Undefined)
    {
        var manager360 = new ProjectFile();
        // The DSP's GUID is kept only when preserveId is set and the GUID is not empty; otherwise
        // a new GUID is generated.
        if (preserveId && dp.ProjectGUID != Guid.Empty)
        {
            manager360.Id.Set(dp.ProjectGUID);
        }
        else
        {
            manager360.Id.Set(Guid.NewGuid());
        }
        
        manager360.ProjectSource.Set(source);
        
        // The DSP's antagonist value is kept only if it names one of the values of this Config's
        // "antagonisttype" parameter; otherwise that parameter's default is used. This match is
        // case-sensitive, while the jaw-motion match below ignores case. Without the parameter,
        // AntagonistType is left untouched.
        var artTp = wtd.GetTreatmentParameters().FirstOrDefault(o => o.ShortName.Equals("antagonisttype", StringComparison.OrdinalIgnoreCase));
        if (artTp != null)
        {
            manager360.AntagonistType.ShortName = artTp.ShortName;
            manager360.AntagonistType.Id = artTp.Id;
            if (dp.AntagonistType != null && artTp.Values.FirstOrDefault(o => o.ShortName == dp.AntagonistType) != null)
            {
                manager360.AntagonistType.Value = dp.AntagonistType;
            }
            else
            {
                manager360.AntagonistType.Value = artTp.DefaultValueObject.ShortName;
            }

            // Jaw motion is only taken over for the ArticulatorPforzheim antagonist, and only when
            // the Config has a MovementMarkerScan parameter. An unknown or null dp.JawMotion falls
            // back to that parameter's default.
            if (manager360.AntagonistType.Value.Equals("ArticulatorPforzheim", StringComparison.OrdinalIgnoreCase))
            {
                var jmTp = wtd.GetTreatmentParameters().FirstOrDefault(o => o.ShortName.Equals("MovementMarkerScan", StringComparison.OrdinalIgnoreCase));
                if (jmTp != null)
                {
                    if (dp.JawMotion != null && jmTp.Values.FirstOrDefault(o => o.ShortName.Equals(dp.JawMotion, StringComparison.OrdinalIgnoreCase)) != null)
                    {
                        manager360.JawMotion.Value = dp.JawMotion;
                    }
                    else
                    {
                        manager360.JawMotion.Value = jmTp.DefaultValueObject.ShortName;
                    }
                }
            }
        }

        // Color scheme and tooth color are set only together. That happens only when the library's
        // default scheme has a color whose ShortName equals dp.ToothColor exactly; no match leaves
        // both unset.
        LCS cs = Library.LibraryLoader.Current.ColorSchemeLibrary.ColorSchemes.FirstOrDefault(o => o.IsDefault);
        
        if (cs != null)
        {
            var toothColor = cs.Colors.FirstOrDefault(c => c.ShortName == dp.ToothColor)?.ShortName;

            if (!string.IsNullOrWhiteSpace(toothColor))
            {
                manager360.ColorScheme.Set(cs.ShortName);
                manager360.ToothColor.Set(toothColor);
            }
        }
        
        manager360.Name.Set(dp?.File.DisplayName);

        // The internal job number prefers the database title and falls back to the DSP file's
        // display name.
        manager360.LocalData.Value.PrivateData.Value.InternalJobNumber = !string.IsNullOrWhiteSpace(dbProject?.title) ? dbProject.title : dp.File.DisplayName;

        // When both sources have notes, the description joins them, each under its own localized
        // heading; when only one has notes, that one is used alone.
        if (!string.IsNullOrWhiteSpace(dbProject?.notes) && !string.IsNullOrWhiteSpace(dp?.Notes))
            manager360.Description.Set($"{Resources.GetString("MigratedNotesDB")}{Environment.NewLine}{dbProject.notes}{Environment.NewLine}" +
                                        $"{Resources.GetString("MigratedNotesDP")}{Environment.NewLine}{dp.Notes}");
        else if (!string.IsNullOrWhiteSpace(dbProject?.notes))
            manager360.Description.Set(dbProject?.notes);
        else if (!string.IsNullOrWhiteSpace(dp?.Notes))
            manager360.Description.Set(dp?.Notes);

        if (contact != null)
        {
            manager360.LocalData.Value.PrivateData.Value.ClientID = contact.Id.Value;
        }
        
        // setModifiedDateToNow overrides isArchived: the project is archived only when isArchived
        // is true and setModifiedDateToNow is false.
        manager360.Archived.Set(isArchived && !setModifiedDateToNow);
        
        // The creation date is chosen in order: dp.DateTime, unless it equals the epoch-start
        // value tested here; then the database CreationDate, unless it is DateTime.MinValue (its
        // value for missing or unparseable bytes); then dp.CreatedOn.
        if (dp.DateTime != new DateTime(1970, 1, 1))
            manager360.Created.Set(dp.DateTime);
        else if (dbProject != null && dbProject.CreationDate != DateTime.MinValue)
            manager360.Created.Set(dbProject.CreationDate);
        else
            manager360.Created.Set(dp.CreatedOn);

        // The fallback name is derived from the creation date set just above, so Created must be
        // assigned before this line.
        manager360.InternalProjectName.Set(dp?.File?.DisplayName ?? manager360.GetInternalFileName(manager360.Created.Value.Value));
        manager360.Modified.Set(!setModifiedDateToNow ? dp.UtcDateTime() : DateTime.Now.ToUniversalTime());
        
        // A database deletion date marks the project deleted. Modified is then overwritten with
        // the same local-time moment, replacing the UTC value set above.
        if (dbProject?.DeletionDate != null && dbProject?.DeletionDate != DateTime.MinValue)
        {
            manager360.Deleted.Set(DateTime.Now);
            manager360.Modified.Set(DateTime.Now);
        }
        
        manager360.WorkTypeDefinition.Set(wtd.Id);
        
        return manager360;
    }

    /// <summary>
    /// Completes a header-only ProjectFile and saves it. On failure it returns early with result's
    /// status set and skips the later steps. result.Data is assigned before saving, so a failed
    /// save still leaves the project in result.Data.
    /// </summary>
    private static async Task Conversion(PortalResult<ProjectFile> result, MigrationProjects projects, ProjectFile project, Config wtd, Guid? defaultScannerId,
        bool convertLocally, Projects dbProject = null, PrivateContact contact = null, DSP dp = null, XMLConstructionInfo ci = null, EProjectSource source = EProjectSource.Undefined)
    {
        // determine if its a multidie project and is ConstructionInfo/DentalProject
        if (dp != null)
        {
            var firstTooth = dp.Teeth.FirstOrDefault();
            if (firstTooth != null)
            {
                // A first tooth numbered 100 or more marks a multi-die project; for example, 101
                // gives true and 11 gives false. With no teeth, the flag is not set here.
                project.IsMultiDie.Set(firstTooth.ToothNumber >= 100);
            }
        }
        else
        {
            // When dp is null, ci must be non-null; ToManager360Project only calls this with one
            // of them set.
            var firstTooth = ci.Teeth.FirstOrDefault();
            if (firstTooth != null)
            {
                project.IsMultiDie.Set(firstTooth.ToothNumber >= 100);
            }
        }
        
        // A missing or empty scanner id is fatal only for multi-die projects. Other projects
        // continue and store the id as given, even if it is null.
        if (defaultScannerId == null || defaultScannerId == Guid.Empty)
        {
            if (project.IsMultiDie.Value)
            {
                result.ServerResult = EResult.ClientError;
                result.Message = Resources.GetString("Error_ExoCadImport_NoScannerForMultiDie");
                return;
            }
        }
        
        project.ScannerId.Set(defaultScannerId);

        if (ci != null)
        {
            // The construction info is prepared in place before its teeth are converted.
            Exocad.ConstructionInfoUtils.ConstructionInfo_PrepareForConversion(ci);
        }

        // ConvertToothSchema reports failure through result itself. An IncorrectVersion failure
        // there is what lets ToManager360Project retry with another Config.
        var teeth = await Exocad.TreatmentUtils.ConvertToothSchema(result, project.IsMultiDie.Value, wtd, dp, ci, source);
        if (!result.Success)
        {
            return;
        }

        foreach (var tooth in teeth)
        {
            await project.ApplyToothAsync(tooth);
        }

        project.WorkTypeDefinition.Set(wtd.Id);
        
        result.Data = project;

        PortalResult createResult;
        // A local conversion writes next to the source files in projects.Folder. Otherwise an
        // archived project goes to the archived-projects folder under the storage root (opened if
        // it already exists), and any other project goes to the projects folder.
        if (convertLocally)
        {
            createResult = await ProjectFile.CreateProjectOutsideAsync(projects.Folder, result.Data);
        }
        else
        {
            LTSFolder folder = null;
            if (project.Archived.Value == true)
            {
                var f = await DataStorage.GetRootFolderAsync();
                folder = await f.CreateFolderAsync(Constants.PATH_TO_ARCHIVED_PROJECTS, CreationCollisionOption.OpenIfExists);
            }
            else
            {
                folder = await DataStorage.GetProjectsFolder();
            }
            
            createResult = await ProjectFile.PerformIOAsync(async (sf) => await sf(result.Data, folder, null, true));
        }

        // The save outcome replaces result's status, so success from here on means the save
        // succeeded.
        result.ServerResult = createResult.ServerResult;
        result.Message = createResult.Message;

        if (!result.Success)
            return;
        
        // After a storage save, the worktype definition is written into the new project folder,
        // and the source folder is copied into it with a filter on the *.manager360 pattern. The
        // source tested below skips the copy. A copy exception is logged and turned into
        // ClientError, but the saved project remains.
        if (!convertLocally)
        {
            var newProjectFolder = result.Data.LazyFolder.Value;
            await ProjectFile.WriteWorktypeDefinitionAsync(newProjectFolder, wtd);
            var folder = projects.Folder;
            try
            {
                if (project.ProjectSource.Value != EProjectSource.ThreeShape_3ox)
                {
                    await folder.FilteredCopyAsync(newProjectFolder, null, "*.manager360");
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}() - Error: {1}", nameof(Conversion), ex);
                result.ServerResult = EResult.ClientError;
                result.Message = Resources.GetString("Error_ExoCadImport_CopyFailed");
            }
        }
    }

    /// <summary>
    /// Returns the same result instance it was given. A DSP takes priority over construction info
    /// when both are passed, and passing neither fails with ClientError. Unexpected exceptions are
    /// logged and returned as ClientError carrying the exception message.
    /// </summary>
    public static async Task<PortalResult<ProjectFile>> ToManager360Project(
       bool alreadyLocked, PortalResult<ProjectFile> result, Config wtd, DSP dp, bool isArchived,
                XMLConstructionInfo ci,  MigrationProjects projects, Guid? scannerID, bool convertLocally,
                Projects dbProject = null, PrivateContact contact = null, bool setModifiedDateToNow = false, bool preserveId = false, Guid? projectID = null, 
                EProjectSource source = EProjectSource.Undefined)
    {
        try
        {
            ProjectFile manager360;
            if (dp != null)
            {
                manager360 = DentalProject_CreateManager360Project(dp, wtd, isArchived, dbProject, contact, setModifiedDateToNow, preserveId, source);
            }
            else if (ci != null)
            {
                manager360 = Exocad.ConstructionInfoUtils.ConstructionInfo_CreateManager360Project(ci, projects.ConstructionInfo, wtd, isArchived, dbProject, contact, setModifiedDateToNow, preserveId, projectID, source);
            }
            else
            {
                result.ServerResult = EResult.ClientError;
                result.Message = "No convertable format found.";
                return result;
            }
            
            if (manager360 == null)
                RunningLog.Instance.WriteLine("Creation of .manager360 projectfile during migration failed.");
            
            await Conversion(result, projects, manager360, wtd, scannerID, convertLocally, dbProject, contact, dp, ci, source);
            // The first attempt's message is kept so that, if every retry fails, the caller sees
            // it rather than the message from the last retry.
            var originalResultMessage = result.Message;
            
            //convert to Manager360 with other worktype data if conversion with provided one was not successfull
            if (!result.Success && result.ServerResult == EResult.IncorrectVersion)
            {
                //try again with all worktypedefinitions from bundle
                var worktypeDefinitions = WorktypeConfigDataService.GetWorktypeDefinitions()
                        .Where(w => w.Id.Value != wtd?.Id);
                    
                // Each retry reuses the same manager360 and result and stops at the first success.
                // The bundle list leaves out the definition already tried, matched by Id.
                foreach (var a in worktypeDefinitions)
                {
                    await Conversion(result, projects, manager360, a.Configuration.Value, scannerID, convertLocally, dbProject, contact, dp, ci, source);
                    if (result.Success)
                        break;
                }
                    
                //try again with all worktypedefinitions from project folder
                if (!result.Success && result.ServerResult == EResult.IncorrectVersion)
                {
                    // Runs only if the bundle retries still end with IncorrectVersion. .wtd files
                    // are searched only at the top level of the source folder, and files that fail
                    // to load are skipped.
                    var wtdFiles = await projects.Folder.GetFilesAsync(FolderDepth.Shallow, new[] { ".wtd" });
                    if (wtdFiles != null)
                    {
                        foreach (var f in wtdFiles)
                        {
                            var new_wtd = await Config.LoadFromFileAsync(f);
                            if (new_wtd.Success)
                            {
                                await Conversion(result, projects, manager360, new_wtd.Data, scannerID, convertLocally, dbProject, contact, dp, ci, source);
                                if (result.Success)
                                    break;
                            }
                        }
                    }    
                }  
            }
            
            if (!result.Success)
                result.Message = originalResultMessage;

            return result;
        }
        catch (Exception ex)
        {
            result.ServerResult = EResult.ClientError;
            RunningLog.Instance.LogException(ex);
            result.Message = ex.Message;
            return result;
        }
    }
}
