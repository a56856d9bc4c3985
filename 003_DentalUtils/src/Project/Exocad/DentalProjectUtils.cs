/*
 * Converts a project into a dental-project document and saves it in the project folder. It can
 * adjust that document for particular export targets. ExportDentalProject picks a file name, calls
 * ConvertToExoCAD to build the document, and then attaches the file. It applies
 * CustomizeForExportTarget before saving. The generic option and support predicate are passed
 * through unchanged to TreatmentUtils.ConvertToToothList, which decides which treatments appear as
 * teeth.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library;
using Dental.Utils.Library.ColorScheme;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Scanners;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.Project.Exocad
{
    public class DentalProjectUtils
    {
        /// <summary>
        /// A non-blank preferredFileName wins over the name suggested for the project folder. If
        /// the conversion fails, no file is created and the failed result is returned.
        /// </summary>
        public static async Task<PortalResult<DentalProject>> ExportDentalProject<T>(ProjectFile file, Configuration workTypeConfiguration, T selectedOpt, Func<string, T, bool> supportF, string preferredFileName = null)
        {
            var fileName = !string.IsNullOrWhiteSpace(preferredFileName) 
                ? preferredFileName 
                : await ProjectUtils.GetProjectNameSuggestionAsync(file.LazyFolder.Value);

            PortalResult<DentalProject> result = ConvertToExoCAD(file, workTypeConfiguration, selectedOpt, supportF);

            if (result.Success)
            {
                // ReplaceExisting overwrites any file of the same name. A blank name falls back to
                // the internal name derived from the creation time.
                LTSFile exocadFile = await file.LazyFolder.Value.CreateFileAsync((string.IsNullOrWhiteSpace(fileName) 
                        ? file.GetInternalFileName(file.Created.Value.Value) 
                        : fileName) + Constants.DENTAL_PROJECT_FILEEXTENSION, 
                    CreationCollisionOption.ReplaceExisting);
                
                result.Data.File = exocadFile;

                CustomizeForExportTarget(selectedOpt as Dental.Utils.Models.ExternalProgramModel, result.Data);
                // Errors from file creation or saving are not caught here and reach the caller.
                await result.Data.Save();
            }
            return result;
        }

        /// <summary>
        /// Fills the document header from the project, client and signed-in user, then lets the
        /// treatment conversion add the teeth. Exceptions become a ClientError result with null
        /// data.
        /// </summary>
        public static PortalResult<DentalProject> ConvertToExoCAD<T>(ProjectFile projectFile, Configuration workTypeConfiguration, T selectedOpt, Func<string, T, bool> supportF)
        {
            PortalResult<DentalProject> result = new PortalResult<DentalProject>();
            try
            {
                string colorShortName = null;
                // The tooth colour is looked up by scheme short name and then by colour short
                // name. A default scheme exports the colour's own short name, and any other scheme
                // exports its mapping. If either lookup fails, ToothColor stays null.
                ColorScheme cs = LibraryLoader.Current.ColorSchemeLibrary.ColorSchemes.FirstOrDefault(o => o.ShortName == projectFile.ColorScheme.Value);
                Color c = cs?.Colors.FirstOrDefault(c => c.ShortName == projectFile.ToothColor.Value);
                
                if (c != null)
                {
                    colorShortName = cs.IsDefault ? c.ShortName : c.Mapping;
                }

                var project = new DentalProject()
                {
                    ProjectGUID = projectFile.Id.Value,
                    Name = projectFile.Name.Value,
                    Description = projectFile.Description.Value,
                    ContainingFolder = projectFile.LazyFolder.Value,
                    Status = DentalProjectStatus.GetByEnum(EDentalProjectStatus.Created).Name,
                    DentalNotation = SettingsStoreBase.DentalNotation ?? "FDI",
                    Teeth = new List<XMLToothDentalProject>(),
                    ToothColor = colorShortName,
                    AntagonistType = projectFile.AntagonistType.Value,
                    JawMotion = projectFile.JawMotion.Value,
                    DateTime = projectFile.Created.Value ?? DateTime.UtcNow,
                    TrayNo = "1",

                    Practice = new XMLPracticeDentalProject()
                    {
                        PracticeId = "0",
                        PracticeName = UserAccount.Instance?.User.Value?.OrgDisplayName.Value ?? "Default",
                    },
                    Patient = new XMLPatientDentalProject()
                    {
                        PatientId = "0",
                        PatientName = projectFile.Client.Value?.LastName.Value ?? "",
                        PatientFirstName = projectFile.Client.Value?.FirstName.Value ?? "",
                    },
                };

                TreatmentUtils.ConvertToToothList(project, projectFile, workTypeConfiguration, selectedOpt, supportF);

                result.Data = project;
                result.ServerResult = EResult.Success;
            }
            catch(Exception ex)
            {
                result.ServerResult = EResult.ClientError;
                result.Data = null;
                result.Message = ex.Message;
                RunningLog.Instance.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// selectedOpt comes from an "as" cast, so an option of any other type is null here and
        /// none of the adjustments apply.
        /// </summary>
        static void CustomizeForExportTarget(Dental.Utils.Models.ExternalProgramModel selectedOpt, DentalProject dp)
        {
            // For the first recognised target id, header fields are cleared and tooth colour and
            // notes are forced into the output, with empty strings when they are unset. Fixed
            // product-name and build-date strings are set, and every tooth loses its
            // "ScanAbutmentScan" entries, matched by local name ignoring case.
            if (selectedOpt?.Id == new Guid("4cf6739c-db0b-4d5d-a216-55af32cf1c0d"))
            {
                dp.Status = null;
                dp.Description = null;
                dp.DentalNotation = null;
                dp.Name = null;
                dp.ForceRenderToothColor = true;
                dp.ToothColor ??= "";
                dp.ForceRenderNotes = true;
                dp.Notes ??= "";
                dp.DentalDBProductName = "exocad DentalDB 2.4 Plovdiv 7290 [Version 2.4 Engine build 7290]";
                dp.DentalDBBuildDate = "2019-12-17";
                
                var paramToSkip = "ScanAbutmentScan";
                
                foreach (var t in dp.Teeth)
                {
                    t.Others.RemoveAll(o => o.Name.LocalName.Equals(paramToSkip, StringComparison.OrdinalIgnoreCase));
                }
            }
            else if (selectedOpt?.Id == new Guid("177e05a6-688c-4665-92db-e03758147361"))
            {
                // The second recognised id only changes the product-name string.
                dp.DentalDBProductName = "[Version 2.0]";
            }

            // Independently of the id, a program type of "ModelCreator" rewrites teeth whose
            // reconstruction type equals either resource-provided work-type short name, ignoring
            // case, to "ProstheticTooth".
            if (string.Equals(selectedOpt?.ProgramType.Value.ToString(), "ModelCreator", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var t in dp.Teeth)
                {
                    if (string.Equals(t.ReconstructionType, Resources.GetString("BDSWorktypeShortname"), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(t.ReconstructionType, Resources.GetString("ZanWorktypeShortname"), StringComparison.OrdinalIgnoreCase))
                    {
                        t.ReconstructionType = "ProstheticTooth";
                    }
                }
            }
        }
    }
}
