/*
 * Builds a construction-info XML record for a dental project and writes it to disk.
 * WriteConstructionInfoFile starts from a new XMLConstructionInfo and fills in package and project
 * metadata. It then appends one scan-file entry per export element, hashes the whole object with
 * SHA-1 and SHA-256 over UTF-16LE XML, stores those hashes in it, and serializes it. The output
 * name is ProjectName plus a resource extension, rebuilt each time ProjectName is set. Teeth added
 * through AddTooth or GetOrAddTooth before a write are not carried into it, because the write
 * replaces the held object.
 */
using Dental.CAD.Export;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Export;
using Dental.Utils.Portal;
using Dental.Utils.XMLUtils;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using ExportFileData = Dental.CAD.Export.ExportFileData;
using UnicodeEncoding = Dental.Utils.UnicodeEncoding;
using XMLMatrix = Dental.Utils.XMLUtils.XMLMatrix;

namespace Dental.CAD.Tools
{
    public class ConstructionInfoScanner
    {
        /// <summary>
        /// Maps each parameter kind to a tool, a numeric setting and an upper-jaw and lower-jaw
        /// data key, in that constructor order. MinBaseThickness and both CEREC post-processing
        /// thickness kinds resolve to the same base-thickness tool, setting and keys.
        /// </summary>
        public static readonly Dictionary<EParameterType, ParameterLookup> LookupTable = new()
        {
            { EParameterType.MinBaseThickness,  new(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.MillingDiameter,  new(ETools.MillingDiameter, ENumericParameterEnum.MillingDiameter, EDataManagerDataType.MillingDiameter_UpperJaw, EDataManagerDataType.MillingDiameter_LowerJaw) },
            { EParameterType.UndercutsAngle,  new(ETools.Undercuts, ENumericParameterEnum.Undercuts_Angle, EDataManagerDataType.Undercuts_Angle_UpperJaw, EDataManagerDataType.Undercuts_Angle_LowerJaw) },
            { EParameterType.UndercutsOffset,  new(ETools.Undercuts, ENumericParameterEnum.Undercuts_Offset, EDataManagerDataType.Undercuts_Offset_UpperJaw, EDataManagerDataType.Undercuts_Offset_LowerJaw) },
            { EParameterType.UndercutsUndercut,  new(ETools.Undercuts, ENumericParameterEnum.Undercuts_Undercut, EDataManagerDataType.Undercuts_Undercut_UpperJaw, EDataManagerDataType.Undercuts_Undercut_LowerJaw) },
            { EParameterType.PostProcessingOverhangThicknessCEREC, new(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.PostProcessingBorderThicknessCEREC, new(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.CustomTrayOffset, new(ETools.CustomTray, ENumericParameterEnum.CustomTrayOffset, EDataManagerDataType.CustomTrayOffset_UpperJaw, EDataManagerDataType.CustomTrayOffset_LowerJaw) }
        };
        /// <summary>
        /// Stays empty until ProjectName is first assigned.
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        private string _projectName;
        /// <summary>
        /// Holds the record that the tooth methods edit and that WriteConstructionInfoFile replaces
        /// and serializes.
        /// </summary>
        private XMLConstructionInfo _constructionInfoXml;

        public VisLib.LibraryReaders.Items.Teethmaster UpperTeethmaster { get; set; } = null;
        public VisLib.LibraryReaders.Items.Teethmaster LowerTeethmaster { get; set; } = null;

        /// <summary>
        /// Gets or sets the transformation used during scan alignment
        /// </summary>
        /// <value>The transformation.</value>
        public Matrix4x4 TransformationUpper { get; internal set; } = Matrix4x4.Identity;
        /// <summary>
        /// Lower-jaw counterpart of TransformationUpper; starts as identity and can only be set
        /// from inside the assembly.
        /// </summary>
        public Matrix4x4 TransformationLower { get; internal set; } = Matrix4x4.Identity;
        /// <summary>
        /// A matrix that stores the transformation of the Teethlibrary after an alignment
        /// </summary>
        /// <value>The matrix.</value>
        public Matrix4x4 TransformationLibUpper { get; internal set; } = Matrix4x4.Identity;
        /// <summary>
        /// Lower-jaw counterpart of TransformationLibUpper, also identity until set internally.
        /// </summary>
        public Matrix4x4 TransformationLibLower { get; internal set; } = Matrix4x4.Identity;

        public ConstructionInfoScanner()
        {
            // The record is created with the application license and the remaining grace-period
            // days from resources.
            _constructionInfoXml = new XMLConstructionInfo(Resources.AppLicense, Resources.GracePeriodRemainingDays);
        }
        /// <summary>
        /// Read from resources on every access, so FileName reflects the extension at the time
        /// ProjectName was last set.
        /// </summary>
        public string FileExtension => Resources.GetString("ConstructionInfoFileExtension");
        public string ProjectName
        {
            get => _projectName;
            // Setting the name also rebuilds FileName; for example, "Case1" with an extension
            // resource of "ci" yields "Case1.ci".
            set
            {
                _projectName = value;
                SetFileName();
            }
        }
        /// <summary>
        /// The setter swaps the whole record, but a later WriteConstructionInfoFile discards it for
        /// a new one.
        /// </summary>
        public XMLConstructionInfo ConstructionInfoData
        {
            get => _constructionInfoXml;
            set => _constructionInfoXml = value;
        }
        public List<ExportFileData> ExportedFiles { get; set; }
        public List<ExportFileData> AdditionalSecuredFiles { get; set; }

        private void SetFileName()
        {
            FileName = $"{ProjectName}.{FileExtension}";
        }

        /// <summary>
        /// Creates the tooth list if needed and adds an entry only when the number is absent, so
        /// repeated calls return the same XMLTooth. New entries here get no ReconstructionType,
        /// unlike GetOrAddTooth.
        /// </summary>
        public XMLTooth AddTooth(int number)
        {
            if (_constructionInfoXml.Teeth == null)
                _constructionInfoXml.Teeth = new List<XMLTooth>();

            if (!_constructionInfoXml.Teeth.Exists(p => p.ToothNumber == number))
            {
                _constructionInfoXml?.Teeth?.Add(new XMLTooth { ToothNumber = number });
            }

            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Duplicate numbers in the input collapse to one entry through the single-number overload.
        /// </summary>
        public void AddTooth(IEnumerable<int> numbers)
        {
            foreach (int number in numbers)
                AddTooth(number);
        }

        /// <summary>
        /// Returns null when the number is absent; the tooth list must already exist, since Find is
        /// called on it directly.
        /// </summary>
        public XMLTooth GetTooth(int number)
        {
            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Same lookup-or-insert as AddTooth, but a newly created entry gets its ReconstructionType
        /// from the resource short name. An existing entry is returned unchanged, even if its type
        /// differs.
        /// </summary>
        public XMLTooth GetOrAddTooth(int number)
        {
            if (_constructionInfoXml.Teeth == null)
                _constructionInfoXml.Teeth = new List<XMLTooth>();

            if (!_constructionInfoXml.Teeth.Exists(p => p.ToothNumber == number))
            {
                _constructionInfoXml?.Teeth?.Add(new XMLTooth
                {
                    ToothNumber = number,
                    ReconstructionType = Resources.GetString("BDSWorktypeShortname")
                });
            }

            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Returns the written file name, or null after logging any exception thrown while
        /// building, hashing or saving.
        /// </summary>
        public async Task<string> WriteConstructionInfoFile(LTSFolder destinationFolder, List<ExportFileListElement> files)
        {
            // Starts from a new record so that scan files and metadata from an earlier write do
            // not accumulate.
            _constructionInfoXml = new XMLConstructionInfo(Resources.AppLicense, Resources.GracePeriodRemainingDays);
            try
            {
                AddInformationToConstructionInfo();

                await AddScanFilesInformationToConstructionInfo(files);

                // The hash is taken before this write assigns ConstructionInfoFileHash, so it
                // covers the record's contents without the hash values it stores.
                var (sha1, sha256) = ExportFileDataBase.HashXMLOfObjectSha1Sha256(ConstructionInfoData, UnicodeEncoding.Utf16LE);
                ConstructionInfoData.ConstructionInfoFileHash = new ConstructionInfoFileHash { Sha1 = sha1, Sha256 = sha256 };

                // With no destination folder, the file goes to the project folder under the same
                // name.
                if (destinationFolder is not null)
                {
                    // ReplaceExisting overwrites a file of the same name left by a previous
                    // export.
                    var destFile = await destinationFolder.CreateFileAsync(FileName, CreationCollisionOption.ReplaceExisting);
                    await DataStorage.SerializeXMLData(destFile, ConstructionInfoData, UnicodeEncoding.Utf16LE);
                }
                else
                    await DataStorage.SerializeXMLData<XMLConstructionInfo>(DataStorage.ProjectFolder.Value, FileName, ConstructionInfoData, UnicodeEncoding.Utf16LE);

                return FileName;
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine(nameof(WriteConstructionInfoFile) + ": Error: {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Awaits each element in turn, so ScanFiles keeps the order of the input list.
        /// </summary>
        private async Task AddScanFilesInformationToConstructionInfo(List<ExportFileListElement> files)
        {
            if (_constructionInfoXml.ScanFiles == null)
                _constructionInfoXml.ScanFiles = new List<XMLScanFileData>();

            foreach (var item in files)
                await GetScanFileInformation(item);
        }

        /// <summary>
        /// Builds one scan-file entry from an export element and appends it to the current record.
        /// </summary>
        private async Task GetScanFileInformation(ExportFileListElement item)
        {
            XMLScanFileData scanFileData = new XMLScanFileData();

            scanFileData.FileName = item.SaveFileNameLogic;
            // The file is looked up in the project folder by its save name, whatever the
            // destination folder is. If it is not found, FileHash is left unset and the entry is
            // still added.
            var scanFile = await DataStorage.ProjectFolder.Value.TryGetFileAsync(scanFileData.FileName);
            if (scanFile is not null)
                scanFileData.FileHash = await DataStorage.HashFileSha1Async(scanFile);
            scanFileData.LoadedBy = Windows.ApplicationModel.Package.Current.PublisherDisplayName + " " + Windows.ApplicationModel.Package.Current.DisplayName;
            scanFileData.TransformationMatrix = new XMLMatrix(Matrix4x4.Identity);
            scanFileData.PartType = "UnsegmentedJaw";
            // The upper-jaw flag is tested first, so a handle carrying both jaw flags gets the
            // upper tooth numbers. A handle with neither flag gets all tooth numbers.
            if (item.ObjectHandle.HasFlag(eDentalObject.Upper_Jaw_UMesh))
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_UPPER);
            else if (item.ObjectHandle.HasFlag(eDentalObject.Lower_Jaw_UMesh))
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_LOWER);
            else
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_ALL);

            _constructionInfoXml.ScanFiles.Add(scanFileData);
        }

        private void AddInformationToConstructionInfo()
        {
            // Scan data is recorded as already in the construction frame, matching the identity
            // matrix given to each scan-file entry.
            _constructionInfoXml.MatrixToScanDataFiles = new XMLMatrix(Matrix4x4.Identity);

            _constructionInfoXml.StaticInfo = Windows.ApplicationModel.Package.Current.PublisherDisplayName + ", " + Windows.ApplicationModel.Package.Current.DisplayName +
                ", " + Windows.ApplicationModel.Package.Current.InstalledDate.ToString();
            // Local time to the minute; for example, 14:05 makes the string end in "1405".
            _constructionInfoXml.SaveTime = $"{DateTime.Now:yyyyMMddHHmm}";
            _constructionInfoXml.ProjectDir = DataStorage.ProjectFolder.Value.Path;
            // Falls back to an empty string when no project file is loaded.
            _constructionInfoXml.ProjectGUID = App.Current.ProjectFile.Value?.Id.Value.ToString() ?? string.Empty;
            _constructionInfoXml.PatientId = 0;
            _constructionInfoXml.PracticeId = 0;
        }

        /// <summary>
        /// Overwrites the parameter with the stored value as a double, keeping its current value
        /// when the stored data yields null.
        /// </summary>
        private static void GetActualValue(EDataManagerDataType srcP, Parameter param)
        {
            if (param is null)
                return;

            param.Value = DataManager.Instance.GetData(srcP).AsFileDouble() ?? param.Value;
        }

        /// <summary>
        /// Copies the bounds of the matching tool's numeric setting into the parameter. If the
        /// parameter, the view model or the setting is null, it returns without changing anything.
        /// </summary>
        private static void GetMinMaxValues(bool isUpperJaw, IEnumerable<ToolViewModelBase> vms, ETools src, ENumericParameterEnum srcP, Parameter param)
        {
            if (param is null)
                return;

            var vm = GetVM(isUpperJaw, vms, src);
            if (vm is null)
                return;

            var nps = SettingsManager.Instance.GetNumericParameter(srcP, vm);
            if (nps is null)
                return;

            param.MinValue = nps.MinValue;
            param.MaxValue = nps.MaxValue;
        }

        /// <summary>
        /// Picks the first view model whose tool id matches and whose side matches the jaw; a null
        /// collection yields null.
        /// </summary>
        private static ToolViewModelBase GetVM(bool isUpperJaw, IEnumerable<ToolViewModelBase> vms, ETools tid) => vms?.FirstOrDefault(t => t.Id == tid && t.MatchSide(isUpperJaw));

        /// <summary>
        /// Saves the text as UTF-8 bytes to "Points_&lt;name&gt;.obj" in the project folder; for
        /// fileName "U1" this is "Points_U1.obj".
        /// </summary>
        private static async Task WritePoints(string data, string fileName)
        {
            var bdata = Encoding.UTF8.GetBytes(data);
            var objFile = $"Points_{fileName}.obj";
            await DataStorage.SaveBinary(DataStorage.ProjectFolder.Value, objFile, bdata);
        }

        /// <summary>
        /// The constructor takes the upper key before the lower key, while the fields declare
        /// LParam before UParam, so arguments must be passed upper first.
        /// </summary>
        public struct ParameterLookup
        {
            public ETools VM;
            public ENumericParameterEnum Param;
            public EDataManagerDataType LParam;
            public EDataManagerDataType UParam;
            public ParameterLookup(ETools vm, ENumericParameterEnum param, EDataManagerDataType uParam, EDataManagerDataType lParam)
            {
                VM = vm;
                Param = param;
                UParam = uParam;
                LParam = lParam;
            }
        }
    }
}
