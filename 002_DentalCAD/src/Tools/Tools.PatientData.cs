/*
 * Builds a patient-data text from the current project, user account, settings and jaw
 * configuration, and runs abutment detection on a dental object. GetInformationOfPatientData loads
 * the project file, reads practice and user details, clears each jaw's vendor ID, color and
 * material when that jaw does not qualify, and looks up material reference numbers in an XML file
 * from an optional library package. The collected values fill a resource template by position.
 * DetectAbutment runs a native detection call on a dispatched task and turns its status into
 * either a result or a popup message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.CAD.Logic;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;

namespace Dental.CAD.Tools {
    public static partial class Tools {

        /// <summary>
        /// Every failure along the way is logged or absorbed, so the template is still produced,
        /// with empty or null fields where data could not be read.
        /// </summary>
        public static async Task<string> GetInformationOfPatientData (ExportContext ctx) {
            string version = Utils.Resources.AppVersion.ToString(),
                date_and_time = DateTime.Now.ToString("ddd MMM dd yyyy"),
                project_name = Manager.DataManager.Instance.GetData(Manager.EDataManagerDataType.ProjectName),
                jobnumber = null,
                practice_name = null,
                practice_user = null;

            Utils.Core.IO.LTSFolder projectFolder = Utils.Core.IO.DataStorage.ProjectFolder.Value;
            Utils.Core.ProjectFile project = null;
            if (projectFolder != null) {
                var files = await projectFolder.GetFilesAsync();
                Utils.Core.IO.LTSFile projectFileHandle = null;
                try {
                    // The project file is first looked up by its fixed name plus extension; if
                    // that throws, the first file whose type contains the extension, compared
                    // case-insensitively, is used instead.
                    projectFileHandle = await projectFolder.GetFileAsync($"{Utils.Core.Constants.MANAGER_PROJECT_FILE_NAME}{Utils.Core.Constants.MANAGER_PROJECT_FILE_EXTENSION}");
                } catch {
                    projectFileHandle = files
                        .Where(o => o.FileType.ToLower().Contains(Utils.Core.Constants.MANAGER_PROJECT_FILE_EXTENSION.ToLower()))
                        .FirstOrDefault();
                }
                if (projectFileHandle == null)
                    Utils.Core.RunningLog.Instance.WriteLine("Problem at {0} : {1} is null", $"GetInformationOfPatientData", $"projectFileHandle");

                var result = await Utils.Core.ProjectFile.Load(projectFileHandle);
                if (result != null && result.Success)
                    project = result.Data;
                else
                    Utils.Core.RunningLog.Instance.WriteLine("Problem at {0} : failed to load the project", $"GetInformationOfPatientData");
            }

            // Null-conditional access leaves jobnumber null when the project did not load or has
            // no local or private data.
            jobnumber = project?.LocalData.Value?.PrivateData.Value?.InternalJobNumber;

            Utils.Portal.User user = Utils.Core.UserAccount.Instance.User.Value;
            // Title and e-mail are optional parts: title "Dr", first name "X", last name "Y" and
            // no e-mail give "Dr X Y", while a missing user gives an empty string.
            practice_user = user == null ? string.Empty : $"{(string.IsNullOrEmpty(user.Title.Value) ? string.Empty : $"{user.Title.Value} ")}{user.Firstname.Value} {user.Lastname.Value}{(string.IsNullOrEmpty(user.EMail.Value) ? string.Empty : $" ({user.EMail.Value})")}";

            practice_name = ctx.DP?.Element("Practice")?.Element("PracticeName")?.Value;
            // A practice name of "default", in any casing, counts as unset, so the user's
            // organisation display name is used instead.
            if (string.Equals(practice_name, "default", StringComparison.OrdinalIgnoreCase))
                practice_name = string.Empty;
            if (string.IsNullOrEmpty(practice_name))
                practice_name = user?.OrgDisplayName.Value;

            var keysize = Manager.SettingsManager.Instance.KeySize;
            // IsNullOrWhiteSpace also covers the empty case, so any blank key size is written as
            // "None".
            if (string.IsNullOrEmpty(keysize) || string.IsNullOrWhiteSpace(keysize))
                keysize = "None";

            var upperJawVendorId = Exts.GetUpperJawVendorID(ctx.U.TM);
            var lowerJawVendorId = Exts.GetLowerJawVendorID(ctx.L.TM);

            bool include_antagonist = true;
            // When the upper jaw is flagged as an antagonist, its vendor ID is cleared and
            // include_antagonist becomes false, which later makes template fields 9 and 10 take
            // the lower jaw's color and material.
            if (!ctx.U.IsNotAntagonist) {
                upperJawVendorId = string.Empty;
                include_antagonist = false;
            }
            if (!ctx.L.IsNotAntagonist)
                lowerJawVendorId = string.Empty;

            var dataMgr = Logic.Baltic.BalticCore.Instance;
            // Only the two milled base configurations keep a jaw's vendor ID; any other upper
            // configuration also turns include_antagonist off.
            if (dataMgr.UpperBaseConfiguration.Value != Logic.Baltic.EBaseConfiguration.MilledLoad
                && dataMgr.UpperBaseConfiguration.Value != Logic.Baltic.EBaseConfiguration.MilledConfigurableLoad) {
                upperJawVendorId = string.Empty;
                include_antagonist = false;
            }

            if (dataMgr.LowerBaseConfiguration.Value != Logic.Baltic.EBaseConfiguration.MilledLoad
                && dataMgr.LowerBaseConfiguration.Value != Logic.Baltic.EBaseConfiguration.MilledConfigurableLoad)
                lowerJawVendorId = string.Empty;

            var upper_tooth_color = GetToothColorFromDentalProject(ctx, upper: true);
            var lower_tooth_color = GetToothColorFromDentalProject(ctx, upper: false);
            var upper_tooth_material = GetToothMaterialFromDentalProject(ctx, upper: true);
            var lower_tooth_material = GetToothMaterialFromDentalProject(ctx, upper: false);

            // A jaw with no vendor ID exports no color or material, so these fields stay
            // consistent with the vendor ID checks above.
            if (string.IsNullOrEmpty(upperJawVendorId)) {
                upper_tooth_color = string.Empty;
                upper_tooth_material = string.Empty;
            }
            if (string.IsNullOrEmpty(lowerJawVendorId)) {
                lower_tooth_color = string.Empty;
                lower_tooth_material = string.Empty;
            }

            // BRIVAZA stays null if the package, folder or file is missing or the XML cannot be
            // parsed; the exception is logged and the reference lookups below still run.
            XDocument BRIVAZA = null;
            try {
                string folder_name = "library", package_id = "Solbenor", file_name = "REF.xml";
                var pkgFolder = await Utils.LibraryReaders.OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.Solbenor");
                var libFolder = await pkgFolder.GetFolderAsync(folder_name);
                var packageFolder = await libFolder.GetFolderAsync(package_id);
                if (packageFolder != null) {
                    var packageFileRef = await packageFolder.GetFileAsync(file_name);
                    if (packageFileRef != null) {
                        var xml = await Utils.Core.IO.DataStorage.ReadTextFileAsync(packageFileRef, encoding: Utils.UnicodeEncoding.Utf8);
                        BRIVAZA = XDocument.Parse(xml);
                    }
                }
            } catch (Exception ex) {
                Utils.Core.RunningLog.Instance.LogException(ex);
            }

            // A null or whitespace-only reference number becomes an empty string, so the template
            // never receives null here.
            string upper_material_ref = GetRefNrFromLoad(GetLoad(BRIVAZA, upperJawVendorId), upper_tooth_color, upper_tooth_material);
            if (string.IsNullOrWhiteSpace(upper_material_ref))
                upper_material_ref = string.Empty;

            string lower_material_ref = GetRefNrFromLoad(GetLoad(BRIVAZA, lowerJawVendorId), lower_tooth_color, lower_tooth_material);
            if (string.IsNullOrWhiteSpace(lower_material_ref))
                lower_material_ref = string.Empty;

            var min_base_thickness_upper = Manager.DataManager.Instance.GetData(Manager.EDataManagerDataType.MinBaseThickness_UpperJaw);
            var min_base_thickness_lower = Manager.DataManager.Instance.GetData(Manager.EDataManagerDataType.MinBaseThickness_LowerJaw);

            // The arguments fill placeholders 0 to 14 of the resource template by position, so
            // their order must match the template.
            return Utils.Resources.GetString (
                "PatienDataFileBrivaza",
                /*0*/version, /*1*/date_and_time, /*2*/project_name, /*3*/jobnumber, /*4*/practice_name, /*5*/practice_user, /*6*/keysize,
                /*7*/upperJawVendorId, /*8*/lowerJawVendorId, /*9*/include_antagonist ? upper_tooth_color : lower_tooth_color,
                /*10*/include_antagonist ? upper_tooth_material : lower_tooth_material, /*11*/upper_material_ref, /*12*/lower_material_ref,
                /*13*/min_base_thickness_upper, /*14*/min_base_thickness_lower);
        }

        /// <summary>
        /// Result of an abutment detection: two parallel arrays from the native call, which are
        /// empty rather than null when the call returned none.
        /// </summary>
        public sealed class AbutmentDetection
        {
            public uint[] FalseColors {
                get; set;
            }
            public uint[] IDs {
                get; set;
            }
        }

        /// <summary>
        /// Removes any popup left by an earlier detection before starting, so only the newest
        /// outcome is shown.
        /// </summary>
        public static async Task<AbutmentDetection> DetectAbutment (VisLibPP.Core.eDentalObject handle, System.Numerics.Vector3 pt, System.Numerics.Vector3 r)
        {
            D3DApp.RemovePopup (ref _abutmentMessageID);

            return await new VisLib.Core.DispatchedParallelTaskC<AbutmentDetection> (t =>
            {
                uint[] false_colors, ids;

                // The handle is cast through long to ulong for the native call; when FailTaskIf
                // reports a failed call, the lambda returns without setting a result.
                if (t.FailTaskIf (Core3D_WinRT.API.detectAbutment ((ulong)(long)handle, pt.ToArray (), r.ToArray (), out false_colors, out ids), @"detectAbutment", handle))
                    return;

                // Each of the three known failure statuses shows its own popup, stores that
                // popup's ID for removal on the next call, and yields a null result.
                switch (t.LastStatus) {
                    case Core3D_WinRT.eStatus.Abutment_CodeDetection_Failure:
                        _abutmentMessageID = D3DApp.AddPopup (@"@Message_Abutment_CodeDetection_Failure", 5000);
                        t.SetTaskResult (null);
                        break;

                    case Core3D_WinRT.eStatus.Abutment_Localization_Failure:
                        _abutmentMessageID = D3DApp.AddPopup (@"@Message_Abutment_Localization_Failure", 5000);
                        t.SetTaskResult (null);
                        break;

                    case Core3D_WinRT.eStatus.Abutment_Registration_Failure:
                        _abutmentMessageID = D3DApp.AddPopup (@"@Message_Abutment_Registration_Failure", 5000);
                        t.SetTaskResult (null);
                        break;

                    // Any other status counts as success, and null output arrays are replaced by
                    // empty ones.
                    default:
                        t.SetTaskResult (new Tools.AbutmentDetection ()
                        {
                            IDs = ids ?? new uint[0],
                            FalseColors = false_colors ?? new uint[0]
                        });
                        break;
                }
            }, new[]
            {
                handle
            }, default(IEnumerable<VisLibPP.Core.eDentalObject>), default(IEnumerable<VisLibPP.Core.eDentalObject>), true, null, false, null).WaitUntilFinishedAndGetResult ();
        }
    }
}
