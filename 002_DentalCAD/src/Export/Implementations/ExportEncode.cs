/*
 * Exports the current encode session: it makes sure a project file exists, records abutment
 * conversion entries in a cached JSON file, then writes each selected jaw's scan and abutments
 * into the export folder. ExportAsync is the entry point. It calls ManageProjectFile, then
 * WriteAbutmentInformation (only while AbutmentCollection.Instance.IsConversionInfoStored is
 * unset), builds one placement matrix per selected item, and then runs ExportStlAsync for every
 * item. ExportStlAsync chains ExportScanDataAsync, CopyOriginalScanDataAsync and the view model's
 * abutment export. The cached JSON file is tied to SettingsStoreCAD.EncodeConversionHash, so the
 * file and the stored hash must be updated together.
 */
using Dental.CAD.Logic.Encode;
using Dental.CAD.Manager;
using Dental.CAD.Models.Encode;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.Encode;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Regions;
using Dental.Utils.DataServices;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.Project.Exocad;
using static Dental.Utils.Resources;
using static Dental.Utils.BusyMessage;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.CAD.Export.Implementations
{
    /// <summary>
    /// Holds no state of its own beyond the view model; folders, export options and the final
    /// Exported flag all come from or go to EncodeSave.
    /// </summary>
    public class ExportEncode
    {
        #region Fields

        /// <summary>
        /// Supplies the export folder, the supported-option checks, the input slot and the abutment
        /// writer, and receives the overall success flag.
        /// </summary>
        public readonly EncodeSaveViewModel EncodeSave;

        #endregion

        #region Ctor

        public ExportEncode(EncodeSaveViewModel encodeSaveViewModel)
        {
            this.EncodeSave = encodeSaveViewModel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Points the project folder at the export folder and clears the scene folder. When no
        /// project file is loaded yet, it generates one. It writes a dental project beside the
        /// export only if the file was generated and that option is supported.
        /// </summary>
        async Task ManageProjectFile()
        {
            var defaultCADWorktype = WorktypeConfigDataService.GetDefaultCADWorktype(AppModeProperty.Value);

            var projectFolder = this.EncodeSave.ExportFolder.Value;

            await DataStorage.ProjectFolder.SetAsync(projectFolder, false);
            await DataStorage.SceneFolder.SetAsync(null, false);

            // A loaded project file is reused as it is, and IsGeneratedProjectFile stays as it
            // was.
            ProjectFile projectFile = App.Current.ProjectFile.Value; // Already loaded?

            if (projectFile is null) // Not yet loaded!
            {
                // Generate project name if no one is set
                if (string.IsNullOrWhiteSpace(DataManager.Instance.GetData(EDataManagerDataType.ProjectName)))
                {
                    // A missing project name is logged as an error but does not stop the export; a
                    // localized stand-alone name is stored instead so generation and later file
                    // naming have a name.
                    RunningLog.Instance.WriteLine("{0}() - Error: Project name is not set!", nameof(this.ManageProjectFile));

                    // Set to standalone project
                    DataManager.Instance.AddData(EDataManagerDataType.ProjectName, Resources.GetString("Encode_StandAloneProject"));
                }

                projectFile = await AbutmentCollection.Instance.GenerateProjectFileAsync(projectFolder);

                // Marks the file as generated so the dental project step below runs, and keeps it
                // marked for later exports.
                AbutmentCollection.Instance.IsGeneratedProjectFile.Set(true);
            }

            if (AbutmentCollection.Instance.IsGeneratedProjectFile.Value && this.EncodeSave.IsExportOptionSupported(Constants.ENCODE_EXPORT_DENTALPROJECT, false))
            {
                try
                {
                    // Both the outside project creation and the dental project export run before
                    // the result is checked; anything thrown by either call is only logged, so
                    // ExportAsync continues.
                    PortalResult result = await ProjectFile.CreateProjectOutsideAsync(projectFolder, projectFile, defaultCADWorktype?.Configuration.Value);
                    await DentalProjectUtils.ExportDentalProject(projectFile, defaultCADWorktype.Configuration.Value, true, (_, _) => { return true; }, projectFile.Name.Value);

                    if (!result.Success)
                    {
                        await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Error_ProjectSaving"), new DialogID());
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.WriteLine("{0}() - Error: {1}", nameof(this.ManageProjectFile), e);
                }
            }
        }

        /// <summary>
        /// With reset set, the exported meshes stay centred near the origin; otherwise they are
        /// moved back to their centroid after any rotation. With raw set, the target CAD and jaw
        /// coordinate systems are not applied.
        /// </summary>
        public async Task ExportAsync(bool reset, bool raw)
        {
            try
            {
                using RegionByResource busy = new("MessageHistoryExportAbutment", false);
                using CriticalRegion criticalRegion = new();

                // Runs inside the busy message and critical region, so project handling and file
                // writing happen under both.
                await ManageProjectFile();

                // Try to save the conversion info to the cache 
                var abutCollection = AbutmentCollection.Instance;
                if (!abutCollection.IsConversionInfoStored.Value)
                {
                    // A false result aborts the whole export before any mesh is written and leaves
                    // Exported unchanged.
                    if (!await this.WriteAbutmentInformation(write: true))
                        return;
                }
                // Once set, later exports skip the cache and upload step entirely.
                abutCollection.IsConversionInfoStored.Set(true);


                var selectedItems = EncodeSave.ConvertInputSlot(0).ToArray();
                System.Numerics.Matrix4x4[] globals = new System.Numerics.Matrix4x4[selectedItems.Length];

                // Get first meshes centroid => global translation vector
                Vector3?[] getCentroids = await selectedItems.Select(m => Tools.Tools.GetCentroid(m, true)).WhenAllNonNull();
                // With one item, its centroid is moved to the origin; for example, centroid
                // (5,0,2) gives translation (-5,0,-2).
                if (globals.Length == 1)
                {
                    var c = getCentroids[0] ?? Vector3.Zero;
                    globals[0] = Matrix4x4.CreateTranslation(-c);
                }
                else if (globals.Length == 2) // Split lower and upper
                {
                    Vector3 oralCenter1 = getCentroids[0] ?? Vector3.Zero;
                    Vector3 oralCenter2 = getCentroids[1] ?? Vector3.Zero;

                    Vector3 central = (oralCenter1 + oralCenter2) * 0.5f;

                    // Jaws registered together share the midpoint of both centroids, so their
                    // relative placement is kept.
                    if (StateMachine.Instance.TestAttribute("meshesregisteredtogether"))
                    {
                        globals[0] = Matrix4x4.CreateTranslation(-central);
                        globals[1] = Matrix4x4.CreateTranslation(-central);
                    }
                    else
                    {
                        // Otherwise each jaw is shifted so the two end up 20 units further apart.
                        // For example, centroids (0,0,0) and (0,0,40) give central (0,0,20) and
                        // dir (0,0,1), so the offsets are (0,0,30) and (0,0,10). The jaw centroids
                        // then land at z -30 and +30 instead of 40 apart.
                        Vector3 dir = (oralCenter2 - oralCenter1).PatchedNormalize();

                        oralCenter1 = central + 10 * dir;
                        oralCenter2 = central - 10 * dir;

                        globals[0] = Matrix4x4.CreateTranslation(-oralCenter1);
                        globals[1] = Matrix4x4.CreateTranslation(-oralCenter2);
                    }
                }

                // getCentroids is reused to hold the offset actually removed from each item, which
                // the restore step below adds back.
                for (int i = 0; i < globals.Length; ++i)
                    getCentroids[i] = -globals[i].Translation;

                ExportCAD targetCAD = abutCollection.SelectedTargetCAD.Value;

                // Lets start and try to merge current "Export CAD Coordinate System" into the meshes!
                if ((targetCAD is not null) && !raw)
                {
                    Vector3 x = targetCAD.XAxis;
                    Vector3 y = targetCAD.YAxis;
                    Vector3 z = targetCAD.ZAxis;

                    // Builds a rotation from the target CAD's three axes; the fourth components
                    // are zero, so the matrix carries no translation.
                    Matrix4x4 csMatrix = Matrix4x4.Identity;
                    csMatrix.SetRow1(new Vector4(x.X, x.Y, x.Z, 0));
                    csMatrix.SetRow2(new Vector4(y.X, y.Y, y.Z, 0));
                    csMatrix.SetRow3(new Vector4(z.X, z.Y, z.Z, 0));

                    for (int i = 0; i < globals.Length; ++i)
                    {
                        eDentalObject item = selectedItems[i];

                        // Items that are neither lower nor upper keep the identity; if both tests
                        // pass, the upper matrix wins.
                        Matrix4x4 jawCS = Matrix4x4.Identity;

                        if (item.IsLower())
                            jawCS = abutCollection.LowerM.Value;

                        if (item.IsUpper())
                            jawCS = abutCollection.UpperM.Value;

                        // Only the jaw's orientation is used; its translation is dropped so the
                        // centring above stays in effect.
                        jawCS.Translation = Vector3.Zero;

                        // System.Numerics multiplies row vectors from the left, so a point is
                        // first centred, then turned by the jaw frame, then by the CAD axes.
                        globals[i] = globals[i] * jawCS * csMatrix;
                    }
                }

                if (!reset)
                {
                    // restore position after writing the model
                    for (int i = 0; i < globals.Length; ++i)
                    {
                        // Translating back after the rotations returns each centroid to its offset
                        // position while keeping the new orientation.
                        globals[i] *= Matrix4x4.CreateTranslation(getCentroids[i] ?? Vector3.Zero);
                    }
                }

                // should be done after writing the model
                bool[] stlWrittenArray = await selectedItems.Select((m, index) => this.ExportStlAsync(m, globals[index])).WhenAllNonNull();

                // The non-short-circuit AND of all results, seeded with true, is true only if
                // every item succeeded; an empty selection counts as success.
                EncodeSave.Exported.Set(stlWrittenArray.Aggregate(true, (current, r) => current & r));
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Puts a copy of the jaw's original scan file in the destination under the export name and
        /// points the jaw's file property at the new file. Only Lower and Upper map to a file;
        /// other values do nothing.
        /// </summary>
        async Task CopyOriginalScanDataAsync(eDentalObject jaw, LTSFolder destination, string targetFileName)
        {
            try
            {
                Dental.Utils.MVVM.ManagedProperties.Property<LTSFile>? scanFileProp = null;
                if (jaw == eDentalObject.Lower)
                    scanFileProp = AbutmentCollection.Instance.LowerJawFile;
                if (jaw == eDentalObject.Upper)
                    scanFileProp = AbutmentCollection.Instance.UpperJawFile;

                LTSFile? scanFile = scanFileProp?.Value;
                if (scanFile is not null && destination is not null)
                {
                    // The name is the target name, then "-orig", then the scan's file type
                    // appended directly.
                    string fullFileName = $"{targetFileName}-orig{scanFile.FileType}";

                    var originalFileDestination = await DataStorage.TryGetParentAsync(scanFile);

                    // An existing file with that name is left alone, so repeated exports neither
                    // overwrite nor rename it again.
                    var tmpFile = await destination.TryGetFileAsync(fullFileName);
                    if (tmpFile is null)
                    {
                        try
                        {
                            // When the scan already lives in the destination folder it is renamed
                            // in place instead of copied, so no second copy is created.
                            var res = destination.Path.Equals(originalFileDestination?.Path);
                            if (!res)
                            {
                                scanFileProp.Set(await scanFile.CopyAsync(destination, fullFileName));
                            }
                            else
                            {
                                if (jaw == eDentalObject.Lower)
                                {
                                    AbutmentCollection.Instance.LowerJawFile.Set(await scanFile.RenameAsync(fullFileName));
                                }
                                if (jaw == eDentalObject.Upper)
                                {
                                    AbutmentCollection.Instance.UpperJawFile.Set(await scanFile.RenameAsync(fullFileName));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            RunningLog.Instance.LogException(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Returns false only when no target file name can be derived for the jaw. If the stenciled
        /// scan option is off, it returns true after the optional original-scan copy.
        /// </summary>
        async Task<bool> ExportScanDataAsync(eDentalObject jaw, string projectName, Matrix4x4 globalT)
        {
            string? targetFileName = jaw.GetFileNameWithoutExtension(projectName);
            if (!string.IsNullOrWhiteSpace(targetFileName))
            {
                if (this.EncodeSave.IsExportOptionSupported(Constants.ENCODE_EXPORT_ORIGINALSCAN, false))
                    await this.CopyOriginalScanDataAsync(jaw, this.EncodeSave.ExportFolder.Value, targetFileName);

                if (this.EncodeSave.IsExportOptionSupported(Constants.ENCODE_EXPORT_STENCILEDSCAN, false))
                    return await Tools.Tools.WriteStlToFileAsync(jaw, this.EncodeSave.ExportFolder.Value, $"{targetFileName}.stl", true, false, globalT);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fails early without a project name; the abutments are exported only after the scan step
        /// succeeds, with the same transform.
        /// </summary>
        async Task<bool> ExportStlAsync(eDentalObject jaw, Matrix4x4 globalT)
        {
            string? projectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            if (string.IsNullOrEmpty(projectName))
                return false;

            if (!await this.ExportScanDataAsync(jaw, projectName, globalT))
                return false;

            return await EncodeSave.ExportAbutmentsAsync(jaw, this.EncodeSave.ExportFolder.Value, globalT);
        }

        /// <summary>
        /// Keeps the cached conversion file consistent with the stored hash and uploads its entries
        /// when a user is logged in. It returns false when the file and the hash disagree or the
        /// upload fails.
        /// </summary>
        async Task<bool> WriteAbutmentInformation(bool write = true)
        {
            var folder = await DataStorage.LocalCacheFolder.GetLTSAsync();
            string savedHash = SettingsStoreCAD.EncodeConversionHash;

            List<EncodeConversion> jsonList = new();

            LTSFile? file;

            if (string.IsNullOrEmpty(savedHash))
            {
                // No stored hash while a cache file exists means the pair is out of step, so
                // nothing is written.
                file = await folder.TryGetFileAsync("enc_conversion.json");
                if (file is not null)
                {
                    // sanity case
                    return false;
                }

                // GenerateUniqueName avoids overwriting if a file with this name appeared
                // meanwhile.
                file = await DataStorage.SafeCreateFileAsync(folder, "enc_conversion.json", CreationCollisionOption.GenerateUniqueName);

                if (write)
                {
                    jsonList = await DataStorage.DeserializeJsonData<List<EncodeConversion>>(file);
                    jsonList = await this.WriteConversionInfo(file, jsonList);
                }
            }
            else
            {
                file = await folder.TryGetFileAsync("enc_conversion.json");
                if (file is null)
                {
                    // sanity case
                    return false;
                }

                // The file content is hashed and compared with the stored hash; any mismatch or
                // empty hash stops the export instead of appending to an unknown file.
                var content = await DataStorage.ReadBinaryFileAsync(file);
                var hash = HashFunction.Hash(content);

                if (!string.IsNullOrWhiteSpace(hash) && savedHash.Equals(hash))
                {
                    // everything is write  no need to update data again!
                    // only bundle if needed!
                    if (write)
                    {
                        jsonList = await DataStorage.DeserializeJsonData<List<EncodeConversion>>(file);
                        jsonList = await this.WriteConversionInfo(file, jsonList);
                    }
                }
                else
                {
                    // outdated hash version or something failed!
                    return false;
                }
            }

            // When write is false, the list uploaded here is still the empty one created above.
            if (UserAccount.Instance.IsLoggedIn.Value)
            {
                // send conversion info to portal
                var res = await ConversionsDataService.Instance.UploadConversionsAsync(file, jsonList);
                if (!res)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Appends one entry per abutment with a non-empty component to the list and writes the
        /// whole list back to the file. It then stores the hash of the written file so the next
        /// WriteAbutmentInformation check matches.
        /// </summary>
        async Task<List<EncodeConversion>> WriteConversionInfo(LTSFile file, List<EncodeConversion>? jsonList)
        {
            if (jsonList is null)
                jsonList = new();

            // Abutments without a component are skipped; Item3 is cast to byte for the tooth
            // number, and a missing user ID becomes Guid.Empty.
            var collection = AbutmentCollection.Instance.EnumerateAbutments().Where(o => !string.IsNullOrEmpty(o.Item1?.Component));

            foreach (var item in collection)
            {
                jsonList.Add(new EncodeConversion()
                {
                    AbutmentCode = item.Item1.Code,
                    Diameter = item.Item1.ImplantDiameter,
                    Height = item.Item1.Height,
                    Timestamp = DateTime.UtcNow,
                    Component = item.Item1.Component,
                    ID = Guid.NewGuid(),
                    UserID = UserAccount.Instance.UserID.Value ?? Guid.Empty,
                    ToothNumber = (byte)item.Item3,
                    ArticleNumber = item.Item1.ArticleNumber,
                    PlatformSwitched = item.Item1.PlatformSwitched
                });
            }

            await DataStorage.SerializeJsonDataAsync(file, jsonList);

            // Write hash to app storage
            var content = await DataStorage.ReadBinaryFileAsync(file);
            var hash = HashFunction.Hash(content);
            SettingsStoreCAD.EncodeConversionHash = hash;

            return jsonList;
        }

        #endregion
    }
}
