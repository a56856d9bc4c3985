/*
 * Assembles the construction-info object for a project export and writes it out as an XML file.
 * GenerateConstructionInfoFile starts from a fresh instance and fills it in a fixed order:
 * per-tooth parameters and geometry, general project data, scan files, constructed CAD files, part
 * data, add-on orders, creator, additional files, and finally a SHA-1/SHA-256 hash of the whole
 * object. Tooth and jaw entries are created on demand by get-or-add helpers, so each tooth number
 * or jaw side has one entry however often it is requested. ExportedFiles is set by callers before
 * generation and is shrunk during it: entries that became construction files are removed before
 * the remaining ones are listed as additional files. WriteConstructionInfoFileAsync serializes the
 * current object afterwards, under a name built from ProjectName and a resource extension.
 */
using Dental.CAD.Export;
using Dental.CAD.Logic.Baltic;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using Dental.Utils.XMLUtils;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.VisLib;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System.Linq;
using System.Numerics;
using System.Text;
using static Dental.CAD.Tools.Tools;
using Dental.Utils.License;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Nito.AsyncEx;
using Dental.CAD.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Windows.Storage;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.Utils.Core.IO;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Export;
using Dental.Utils.XMLUtils;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP;
using Dental.CAD.Models;
using Windows.ApplicationModel;
using XMLMatrix = Dental.Utils.XMLUtils.XMLMatrix;
using XMLMargin = Dental.Utils.XMLUtils.ConstructionInfo.XMLMargin;

namespace Dental.CAD.Manager
{
    /// <summary>
    /// Holds one construction-info object at a time. Every Add and Get method below reads or
    /// mutates that shared object instead of returning a separate result.
    /// </summary>
    public class ConstructionInfoManager
    {
        #region Private fields

        /// <summary>
        /// Backing value for ProjectName. FileName is recomputed only when the setter runs.
        /// </summary>
        private string _projectName;
        /// <summary>
        /// The object every builder method mutates. It is replaced by the constructor, by
        /// GenerateConstructionInfoFile and by the ConstructionInfoData setter, so tooth or jaw
        /// references taken earlier point into the old object after a regeneration.
        /// </summary>
        private XMLConstructionInfo _constructionInfoXml;
        #endregion
        #region Public properties
        /// <summary>
        /// FileName of ConstructionInfo file
        /// </summary>
        public string FileName { get; private set; } = String.Empty;
        #endregion
        #region CTor

        public ConstructionInfoManager()
        {
            // Starts with a licensed, empty instance so ConstructionInfoData is non-null before
            // the first generation.
            _constructionInfoXml = new XMLConstructionInfo(Resources.AppLicense, Resources.GracePeriodRemainingDays);
        }
        #endregion
        #region Construction Info
        /// <summary>
        /// Read from resources on every access. SetFileName inserts the dot itself, so the resource
        /// value is joined after a '.'.
        /// </summary>
        public string FileExtension
        {
            get => Resources.GetString("ConstructionInfoFileExtension");
        }

        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                _projectName = value;
                // FileName follows ProjectName only through this setter. For example, ProjectName
                // "Case1" with an extension value "ext" yields "Case1.ext"; a later change of the
                // resource value does not update FileName.
                SetFileName();
            }
        }

        /// <summary>
        /// Gives direct access to the shared object. The setter swaps the instance, and all later
        /// Add calls write into the new one.
        /// </summary>
        public XMLConstructionInfo ConstructionInfoData
        {
            get
            {
                return _constructionInfoXml;
            }
            set
            {
                _constructionInfoXml = value;
            }
        }

        /// <summary>
        /// Builds the name used by WriteConstructionInfoFileAsync when no explicit file name is
        /// passed.
        /// </summary>
        private void SetFileName()
        {
            FileName = $"{ProjectName}.{FileExtension}";
        }

        /// <summary>
        /// Creates the Teeth list on first use and adds an entry only when no tooth with this
        /// number exists. It then returns the stored entry, new or old. Unlike GetOrAddTooth, it
        /// sets no ReconstructionType on a new entry.
        /// </summary>
        public XMLTooth AddTooth(int number)
        {
            if (_constructionInfoXml.Teeth == null)
            {
                _constructionInfoXml.Teeth = new List<XMLTooth>();
            }
            if (!_constructionInfoXml.Teeth.Exists(p => p.ToothNumber == number))
            {
                _constructionInfoXml?.Teeth?.Add(new XMLTooth() { ToothNumber = number });
            }
            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Repeated numbers in the input collapse into one entry, because each single call checks
        /// for an existing tooth first.
        /// </summary>
        public void AddTooth(IEnumerable<int> numbers)
        {
            foreach (var num in numbers)
            {
                AddTooth(num);
            }
        }

        /// <summary>
        /// Teeth must already exist, created by AddTooth or GetOrAddTooth, because Find is called
        /// on it directly. An unknown number returns null.
        /// </summary>
        public XMLTooth GetTooth(int number)
        {
            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Returns the entry for this tooth number, creating it when absent with a reconstruction
        /// type chosen from the app mode. A tooth that already exists keeps whatever
        /// ReconstructionType it had.
        /// </summary>
        public XMLTooth GetOrAddTooth(int number)
        {
            string reconstructionType = string.Empty;
            switch (Resources.AppModeProperty.Value)
            {
                case Utils.Core.EAppMode.Lite:
                    reconstructionType = Resources.GetString("GNAWorktypeShortname");
                    break;
                case Utils.Core.EAppMode.Custom:
                    reconstructionType = Resources.GetString("CUTWorktypeShortname");
                    break;
                case Utils.Core.EAppMode.BDS:
                    reconstructionType = Resources.GetString("BDSWorktypeShortname");
                    break;
                default:
                    // An app mode not listed above is logged and then handled with the BDS short
                    // name.
                    RunningLog.Instance.WriteLine($"Unknown app mode detected: {Resources.AppModeProperty.Value.ToString()}");
                    reconstructionType = Resources.GetString("BDSWorktypeShortname");
                    break;
            }
            if (_constructionInfoXml.Teeth == null)
            {
                _constructionInfoXml.Teeth = new List<XMLTooth>();
            }
            // Same lazy creation as AddTooth, so mixing both methods still yields one entry per
            // number.
            if (!_constructionInfoXml.Teeth.Exists(p => p.ToothNumber == number))
            {
                _constructionInfoXml?.Teeth?.Add(new XMLTooth() { ToothNumber = number, ReconstructionType = reconstructionType });
            }
            return _constructionInfoXml.Teeth.Find(t => t.ToothNumber == number);
        }

        /// <summary>
        /// Returns the jaw entry whose Type is "upper" or "lower", adding it when missing. The
        /// comparison ignores case, so an existing "Upper" entry is reused and no duplicate is
        /// added.
        /// </summary>
        public XMLJaw GetOrAddJaw(bool upper)
        {
            if (_constructionInfoXml.Jaws == null)
                _constructionInfoXml.Jaws = new List<XMLJaw>();
            var key = upper ? "upper" : "lower";
            // All is true on an empty list, so the first call for a side always adds that side.
            if (_constructionInfoXml.Jaws.All(j => !string.Equals(j.Type, key, StringComparison.InvariantCultureIgnoreCase)))
            {
                _constructionInfoXml.Jaws.Add(new XMLJaw() { Type = key });
            }

            return _constructionInfoXml.Jaws.FirstOrDefault(j => string.Equals(j.Type, key, StringComparison.InvariantCultureIgnoreCase));
        }

        #region Reference storages

        /// <summary>
        /// Parameters listed here take min/max from the tool in the step sequence and the value
        /// from stored project data. Because MilledBridgeThickness, MinServiceCuspThickness and
        /// CustomTrayOffset are listed here, their settings-based cases in GetParameter are never
        /// reached.
        /// </summary>
        public static readonly Dictionary<EParameterType, ParameterLookup> LookupTable = new()
        {
            { EParameterType.MillingDepth, new ParameterLookup(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.MillingDiameter, new ParameterLookup(ETools.MillingDiameter, ENumericParameterEnum.MillingDiameter, EDataManagerDataType.MillingDiameter_UpperJaw, EDataManagerDataType.MillingDiameter_LowerJaw) },
            { EParameterType.InsertionDirectionUCAngle, new ParameterLookup(ETools.Undercuts, ENumericParameterEnum.Undercuts_Angle, EDataManagerDataType.Undercuts_Angle_UpperJaw, EDataManagerDataType.Undercuts_Angle_LowerJaw) },
            { EParameterType.InsertionDirectionUCOffset, new ParameterLookup(ETools.Undercuts, ENumericParameterEnum.Undercuts_Offset, EDataManagerDataType.Undercuts_Offset_UpperJaw, EDataManagerDataType.Undercuts_Offset_LowerJaw) },
            { EParameterType.InsertionDirectionUCBlockout, new ParameterLookup(ETools.Undercuts, ENumericParameterEnum.Undercuts_Undercut, EDataManagerDataType.Undercuts_Undercut_UpperJaw, EDataManagerDataType.Undercuts_Undercut_LowerJaw) },
            { EParameterType.MilledBridgeThickness, new ParameterLookup(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.MinServiceCuspThickness, new ParameterLookup(ETools.BaseThickness, ENumericParameterEnum.DentureBorder_BaseThickness, EDataManagerDataType.MinBaseThickness_UpperJaw, EDataManagerDataType.MinBaseThickness_LowerJaw) },
            { EParameterType.CustomTrayOffset, new ParameterLookup(ETools.CustomTray, ENumericParameterEnum.CustomTrayOffset, EDataManagerDataType.CustomTrayOffset_UpperJaw, EDataManagerDataType.CustomTrayOffset_LowerJaw) }
        };

        /// <summary>
        /// Bundles, for one parameter type, the tool whose view model supplies min and max, the
        /// numeric parameter read from that tool, and the data-manager keys holding the stored
        /// upper-jaw and lower-jaw values.
        /// </summary>
        public struct ParameterLookup
        {
            /// <summary>
            /// Matched against ToolViewModelBase.Id in GetVM, together with the jaw side.
            /// </summary>
            public ETools VM;
            public ENumericParameterEnum Param;
            public EDataManagerDataType LParam;
            /// <summary>
            /// The constructor takes the upper key before the lower key, which is the order the
            /// LookupTable entries pass them in, even though the fields are declared lower first.
            /// </summary>
            public EDataManagerDataType UParam;

            public ParameterLookup(ETools vm, ENumericParameterEnum param, EDataManagerDataType uParam, EDataManagerDataType lParam)
            {
                VM = vm;
                Param = param;
                UParam = uParam;
                LParam = lParam;
            }
        };

        #endregion
        #endregion

        #region ExportFile
        /// <summary>
        /// Set by callers before generation. Null means no construction files are produced and
        /// additional files come only from the secured list. Generation removes the entries that
        /// became construction files.
        /// </summary>
        public List<ExportFileData> ExportedFiles { get; set; } = null;
        #endregion
        #region Methods
        /// <summary>
        /// Returns the filled object, or null when any step throws. The exception is logged, not
        /// rethrown, and _constructionInfoXml then keeps the partly filled new instance.
        /// </summary>
        public async Task<XMLConstructionInfo?> GenerateConstructionInfoFile(ExportContext ctx, OrientationInfo o, List<ExportFileData> additionalSecuredFiles)
        {
            // Discards teeth, files and margins from any previous run before anything is added.
            _constructionInfoXml = new XMLConstructionInfo(Resources.AppLicense, Resources.GracePeriodRemainingDays);
            try
            {
                // must be first to have correct values in constructionInformation
                await AddTeethInformationAsync(ctx, o);

                // add informations
                AddInformationToConstructionInfo(ctx);

                // add scan file informations
                await AddScanFilesInformationToConstructionInfo();

                // add new information
                await AddConstructionFilesInformationToConstructionInfo(ctx, o);

                // Runs after the construction files so both come from the same context. Only
                // non-antagonist jaws with a jaw file name get part data.
                AddPartDataInfo(ctx);

                // Order add-ons depend only on the core configuration and the jaw contexts, not on
                // earlier steps.
                AddAddonOrderData(ctx);

                // Set before hashing so the creator is part of the hashed content.
                _constructionInfoXml.Creator = new XMLCreator();

                // add files which are given from elsewhere
                AddAdditionalExportedAndSecuredFileInformation(additionalSecuredFiles);

                // The hash is computed over the object as filled so far. ConstructionInfoFileHash
                // is assigned only afterwards, so the stored hashes describe the object as it was
                // before that field was set.
                var sha1_sha256 = ExportFileDataBase.HashXMLOfObjectSha1Sha256(ConstructionInfoData);

                var sha1 = sha1_sha256.sha1;
                var sha256 = sha1_sha256.sha256;

                ConstructionInfoData.ConstructionInfoFileHash = new ConstructionInfoFileHash()
                {
                    Sha1 = sha1,
                    Sha256 = sha256
                };

                return _constructionInfoXml;
            }
            catch (Exception e)
            {
                RunningLog.Instance.WriteLine("{0}: Error: {1}", nameof(GenerateConstructionInfoFile), e);
            }

            // Reached only after a logged exception; for this nullable reference type it is null.
            return default;
        }
        /// <summary>
        /// For each jaw whose teeth are premanufactured and whose base is not MilledLoad, orders
        /// two groups of prefabricated teeth: eight front teeth and the back teeth. The back group
        /// is omitted for MilledConfigurableLoad. Upper teeth are in the 1x and 2x series and lower
        /// teeth in the 3x and 4x series.
        /// </summary>
        private void AddAddonOrderData(ExportContext ctx)
        {
            var core = BalticCore.Instance;
            if (core.UpperTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth
                && core.UpperBaseConfiguration.Value != EBaseConfiguration.MilledLoad)
            {
                // Created only when some jaw qualifies, so with no qualifying jaw the list keeps
                // its earlier value.
                if (_constructionInfoXml.OrderAddonList == null)
                    _constructionInfoXml.OrderAddonList = new List<XMLOrderAddon>();

                // The family name and the tooth shape of the upper jaw's tooth model feed the
                // geometry paths below.
                var baseFamiliyName = ctx.U.TM.FamilyName;
                var baseToothShape = ctx.U.TM.TeethShape;
                // Splits on '/' without empty parts, so "a//b/c" still gives three. Any other
                // count leaves all three parts empty, and the geometry becomes "/Family_" with
                // nothing after the underscore.
                var baseItems = baseToothShape.Split('/', StringSplitOptions.RemoveEmptyEntries);
                var bs0 = string.Empty;
                var bs1 = string.Empty;
                var bs2 = string.Empty;
                if (baseItems.Length == 3)
                {
                    bs0 = baseItems[0];
                    bs1 = baseItems[1];
                    bs2 = baseItems[2];
                }
                // The last argument is false only when the upper base is MilledConfigurableLoad.
                // The result is trimmed to a color code below.
                var upperColor = ctx.GetToothData("Color", true, false, core.UpperBaseConfiguration.Value != EBaseConfiguration.MilledConfigurableLoad);
                // Keeps the text after "Color_", which is 6 characters long, then cuts at the next
                // underscore. For example "M_Color_X1_Y" becomes "X1_Y" and then "X1". Without
                // "Color_", only the cut at the first underscore applies.
                int n = upperColor.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                if (-1 != n)
                {
                    upperColor = upperColor.Substring(n + 6);
                }
                n = upperColor.IndexOf("_", StringComparison.OrdinalIgnoreCase);

                if (-1 != n)
                {
                    upperColor = upperColor.Substring(0, n);
                }

                var top1 = new XMLOrderAddon
                {
                    PartType = "ZanProstheticTooth",
                    Material = "PREFAB",
                    ToothNumbers = new List<int>(),
                };
                // Front group runs from 24 down to 21 and then from 11 up to 14: the four front
                // positions on each side of the midline.
                top1.ToothNumbers.Add(24);
                top1.ToothNumbers.Add(23);
                top1.ToothNumbers.Add(22);
                top1.ToothNumbers.Add(21);
                top1.ToothNumbers.Add(11);
                top1.ToothNumbers.Add(12);
                top1.ToothNumbers.Add(13);
                top1.ToothNumbers.Add(14);
                // The front upper geometry uses the first shape part.
                top1.GeometryInfo = $"/{baseFamiliyName}_{bs0}";
                top1.MaterialColor = upperColor;

                var top2 = new XMLOrderAddon
                {
                    PartType = "ZanProstheticTooth",
                    Material = "PREFAB",
                    ToothNumbers = new List<int>(),
                };
                // The second molars 27 and 17 are included only when the upper jaw information
                // reports 7 teeth per side; otherwise the group is 26, 25, 15 and 16.
                if (ctx.U.TM.InformationUpperJaw.Teeth == 7)
                    top2.ToothNumbers.Add(27);
                top2.ToothNumbers.Add(26);
                top2.ToothNumbers.Add(25);
                top2.ToothNumbers.Add(15);
                top2.ToothNumbers.Add(16);
                if (ctx.U.TM.InformationUpperJaw.Teeth == 7)
                    top2.ToothNumbers.Add(17);
                // The back group uses the third shape part plus an "-U" suffix. The lower branch
                // uses the same part with "-L".
                top2.GeometryInfo = $"/{baseFamiliyName}_{bs2}-U";
                top2.MaterialColor = upperColor;

                _constructionInfoXml.OrderAddonList.Add(top1);
                // With MilledConfigurableLoad only the front group is ordered, which matches the
                // different GetToothData flag used for the color above.
                if (core.UpperBaseConfiguration.Value != EBaseConfiguration.MilledConfigurableLoad)
                {
                    _constructionInfoXml.OrderAddonList.Add(top2);
                }
            }

            // Mirrors the upper branch with the lower configuration, the lower tooth model and the
            // 3x and 4x tooth numbers.
            if (core.LowerTeethConfiguration.Value == ETeethConfiguration.PremanufacturedTeeth
                && core.LowerBaseConfiguration.Value != EBaseConfiguration.MilledLoad)
            {
                if (_constructionInfoXml.OrderAddonList == null)
                    _constructionInfoXml.OrderAddonList = new List<XMLOrderAddon>();

                var baseFamiliyName = ctx.L.TM.FamilyName;
                // The lower order reads the tooth shape and the family name from the lower jaw's
                // context.
                var baseToothShape = ctx.L.TM.TeethShape;
                var baseItems = baseToothShape.Split('/', StringSplitOptions.RemoveEmptyEntries);
                var bs0 = string.Empty;
                var bs1 = string.Empty;
                var bs2 = string.Empty;
                if (baseItems.Length == 3)
                {
                    bs0 = baseItems[0];
                    bs1 = baseItems[1];
                    bs2 = baseItems[2];
                }
                // The jaw flags are reversed compared with the upper call: upper false, lower
                // true.
                var lowerColor = ctx.GetToothData("Color", false, true, core.LowerBaseConfiguration.Value != EBaseConfiguration.MilledConfigurableLoad);
                int n = lowerColor.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                if (-1 != n)
                {
                    lowerColor = lowerColor.Substring(n + 6);
                }
                n = lowerColor.IndexOf("_", StringComparison.OrdinalIgnoreCase);

                if (-1 != n)
                {
                    lowerColor = lowerColor.Substring(0, n);
                }

                var down1 = new XMLOrderAddon
                {
                    PartType = "ZanProstheticTooth",
                    Material = "PREFAB",
                    ToothNumbers = new List<int>(),
                };
                // Lower front group from 34 down to 31 and then from 41 up to 44.
                down1.ToothNumbers.Add(34);
                down1.ToothNumbers.Add(33);
                down1.ToothNumbers.Add(32);
                down1.ToothNumbers.Add(31);
                down1.ToothNumbers.Add(41);
                down1.ToothNumbers.Add(42);
                down1.ToothNumbers.Add(43);
                down1.ToothNumbers.Add(44);
                // The lower front geometry takes the second shape part, where the upper one took
                // the first.
                down1.GeometryInfo = $"/{baseFamiliyName}_{bs1}";
                down1.MaterialColor = lowerColor;

                var down2 = new XMLOrderAddon
                {
                    PartType = "ZanProstheticTooth",
                    Material = "PREFAB",
                    ToothNumbers = new List<int>(),
                };
                // 47 and 37 are added only when the lower jaw information reports 7 teeth per
                // side.
                if (ctx.L.TM.InformationLowerJaw.Teeth == 7)
                    down2.ToothNumbers.Add(47);
                down2.ToothNumbers.Add(46);
                down2.ToothNumbers.Add(45);
                down2.ToothNumbers.Add(35);
                down2.ToothNumbers.Add(36);
                if (ctx.L.TM.InformationLowerJaw.Teeth == 7)
                    down2.ToothNumbers.Add(37);
                down2.GeometryInfo = $"/{baseFamiliyName}_{bs2}-L";
                down2.MaterialColor = lowerColor;

                _constructionInfoXml.OrderAddonList.Add(down1);
                if (core.LowerBaseConfiguration.Value != EBaseConfiguration.MilledConfigurableLoad)
                {
                    _constructionInfoXml.OrderAddonList.Add(down2);
                }
            }
        }
        /// <summary>
        /// Writes ConstructionInfo XML to a file
        /// </summary>
        /// <returns>Async Task</returns>
        public async Task WriteConstructionInfoFileAsync(LTSFolder folder = null, string fileName = null)
        {
            var name = fileName is null ? FileName : fileName;

            var outputFolder = folder ?? DataStorage.ProjectFolder.Value;

            var file = await outputFolder?.CreateFileAsync(name, Utils.Core.IO.CreationCollisionOption.ReplaceExisting);
            // Serializes whatever ConstructionInfoData currently holds, which is the object left
            // by the last generation or assignment.
            if (file is not null)
                await DataStorage.SerializeXMLData(file, ConstructionInfoData);
        }

        /// <summary>
        /// Lists every remaining exported file followed by every secured file, each with its name
        /// and both hashes. Duplicate names across the two lists are kept as separate entries. When
        /// both lists are null, AdditionalFiles is not touched.
        /// </summary>
        private void AddAdditionalExportedAndSecuredFileInformation(List<ExportFileData> additionalSecuredFiles)
        {
            if (ExportedFiles != null || additionalSecuredFiles != null)
            {
                if (_constructionInfoXml.AdditionalFiles == null)
                {
                    _constructionInfoXml.AdditionalFiles = new List<XMLAdditionalFile>();
                }

                var list = new List<ExportFileData>();

                if (ExportedFiles != null)
                    list.AddRange(ExportedFiles);

                if (additionalSecuredFiles != null)
                    list.AddRange(additionalSecuredFiles);

                foreach (var f in list)
                {
                    _constructionInfoXml.AdditionalFiles.Add(new XMLAdditionalFile()
                    {
                        FileName = f.FileName,
                        FileHashSHA1 = f.HashSha1,
                        FileHashSHA256 = f.HashSha256
                    });
                }
            }
        }

        /// <summary>
        /// Adds one part-data entry per non-antagonist jaw that has a jaw file name. The vendor ID
        /// comes from the tooth model and falls back to the file name without its extension. A null
        /// result from getPartDataInfo is skipped.
        /// </summary>
        private void AddPartDataInfo(ExportContext ctx)
        {
            if (_constructionInfoXml.PartDataList == null)
            {
                _constructionInfoXml.PartDataList = new List<Utils.Core.XMLPartData>();
            }
            // A missing tooth model gives a null file name, and the upper jaw is then skipped.
            string upperJawFilename = ctx.U.TM?.UpperJawFilename;

            if (ctx.U.IsNotAntagonist && !string.IsNullOrEmpty(upperJawFilename))
            {
                var upperJawVendorId = ctx.U.TM?.GetUpperJawVendorID();
                if (string.IsNullOrEmpty(upperJawVendorId))
                {
                    upperJawVendorId = Legacy.GetFileNameWithoutExtension(upperJawFilename);
                }
                var uPartData = getPartDataInfo(upperJawVendorId, ctx, true);
                if (uPartData != null)
                {
                    // hornet specific
                    uPartData.Type = "upperdenture_single";
                    _constructionInfoXml.PartDataList.Add(uPartData);
                }
            }

            string lowerJawFilename = ctx.L.TM?.LowerJawFilename;
            if (ctx.L.IsNotAntagonist && !string.IsNullOrEmpty(lowerJawFilename))
            {
                var lowerJawVendorId = ctx.L.TM?.GetLowerJawVendorID();
                if (string.IsNullOrEmpty(lowerJawVendorId))
                {
                    lowerJawVendorId = Legacy.GetFileNameWithoutExtension(lowerJawFilename);
                }
                var lPartData = getPartDataInfo(lowerJawVendorId, ctx, false);
                if (lPartData != null)
                {
                    // hornet specific
                    lPartData.Type = "lowerdenture_single";
                    _constructionInfoXml.PartDataList.Add(lPartData);
                }
            }
        }

        /// <summary>
        /// Turns each exported file whose name ends in "_cad.stl" into a construction-file entry
        /// and counts it. When ExportedFiles is null, nothing is added and the ConstructionFile
        /// list is not created here.
        /// </summary>
        private async Task AddConstructionFilesInformationToConstructionInfo(ExportContext ctx, OrientationInfo o)
        {
            if (ExportedFiles == null)
                return;
            if (_constructionInfoXml.ConstructionFile == null)
            {
                _constructionInfoXml.ConstructionFile = new List<XMLConstructionFile>();
            }

            // Case-sensitive suffix match. The query is deferred and evaluated by the loop below,
            // before anything is removed from ExportedFiles, so the removal cannot disturb the
            // enumeration.
            var cadExportDataFiles = ExportedFiles.Where(f => f.FileName.EndsWith("_cad.stl"));

            foreach (var exportFileData in cadExportDataFiles)
            {
                var cf = await AddConstructionFileInformationToConstructionInfo(ctx, exportFileData, o);
                if (cf != null)
                {
                    _constructionInfoXml.ConstructionFile.Add(cf);
                    // The count goes up only for entries actually added, so files for which no
                    // entry was built are not counted.
                    _constructionInfoXml.ConstructionFileCount++;
                }
            }

            // remove duplicated cad / file tags
            foreach (var xf in _constructionInfoXml.ConstructionFile)
            {
                if (ExportedFiles.Exists(f => f.FileName.Equals(xf.Filename)))
                    ExportedFiles.RemoveAll(f => f.FileName.Equals(xf.Filename));
            }
        }

        /// <summary>
        /// Returns the root element of an XML file in the given folder. It returns null when the
        /// file is missing or when reading or parsing throws.
        /// </summary>
        public static async Task<XElement?> GetXMLDataAsync(LTSFolder folder, string file)
        {
            try
            {
                var pf = await folder.TryGetFileAsync(file);
                if (pf == null)
                    return null;
                var content = await DataStorage.ReadTextFileAsync(pf);
                var xDoc = XDocument.Parse(content);
                return xDoc.Root;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one construction-file entry from an exported file. It copies the name, hash and
        /// part data, resolves material from the case data or from app-mode defaults, lets the
        /// jaw-specific stored material override that, and then adds tooth numbers, save time, the
        /// orientation matrix and base-configuration flags. Returns null only when constructedFile
        /// is null.
        /// </summary>
        private async Task<XMLConstructionFile?> AddConstructionFileInformationToConstructionInfo(ExportContext ctx,
            ExportFileData constructedFile, OrientationInfo o)
        {
            var constructionFile = new XMLConstructionFile();
            if (constructedFile != null)
            {
                constructionFile.Filename = constructedFile.FileName;
                constructionFile.FileHashSHA1 = constructedFile.HashSha1;

                constructionFile.PartType = constructedFile.PartType;
                constructionFile.PartName = constructedFile.PartName;
            }
            else
            {
                return null;
            }
            // Both sides are evaluated on their own. If a handle reported both, the lower-jaw
            // steps run second and their values win.
            var upperJaw = constructedFile.Handle.IsUpper();
            var lowerJaw = constructedFile.Handle.IsLower();

            XElement caseInfo;
            // Case data from ctx.DP decides the source: tooth data from the context when present,
            // app-mode defaults otherwise.
            if (constructedFile != null && (caseInfo = ctx.DP) != null)
            {
                var ordinal = StringComparison.OrdinalIgnoreCase;

                constructionFile.MaterialName = ctx.GetToothData("MaterialName", upperJaw, lowerJaw);
                // The postfix selects a more specific key; for example, a postfix of "Gingiva"
                // reads "MaterialGingiva".
                constructionFile.Material = ctx.GetToothData("Material" + constructedFile.MaterialPostfix, upperJaw, lowerJaw);
                if (constructionFile.Material != null)
                {
                    // The color is taken after "Color_"; without it no color is set here.
                    var colorIndex = constructionFile.Material.IndexOf("Color_", ordinal);
                    if (-1 != colorIndex)
                        constructionFile.MaterialColor = constructionFile.Material.Substring(colorIndex + 6);
                }
                // Fallback material: the generic "Material" tooth data, otherwise the Material
                // element of the first Tooth under Teeth in the case data.
                var materialData = ctx.GetToothData("Material", upperJaw, lowerJaw);
                if (string.IsNullOrEmpty(materialData))
                {
                    materialData = (string)caseInfo.Element("Teeth")?.Elements("Tooth")?.FirstOrDefault()?.Element("Material");
                }
                if (string.IsNullOrEmpty(constructionFile.Material))
                    constructionFile.Material = materialData;

                if (string.IsNullOrEmpty(constructionFile.MaterialName))
                    constructionFile.MaterialName = materialData;
            }
            else
            {
                // Only the Lite and Custom modes have a default short name. In other modes
                // material fields stay unset on this path.
                var shortnameElement = string.Empty;
                switch (Resources.AppModeProperty.Value)
                {
                    case Utils.Core.EAppMode.Lite:
                        shortnameElement = "GnathometerDefaultMaterialShortname";
                        break;

                    case Utils.Core.EAppMode.Custom:
                        shortnameElement = "CustomTrayDefaultMaterialShortname";
                        break;
                }
                if (!string.IsNullOrWhiteSpace(shortnameElement))
                {
                    constructionFile.Material = constructionFile.MaterialName = Resources.GetString(shortnameElement);
                }
            }

            // The stored upper-jaw material is read only for three postfixes. Any other postfix
            // leaves material empty, and the values from above stand.
            if (upperJaw)
            {
                string material = string.Empty;
                if (string.Equals(constructedFile.MaterialPostfix, "MergedBridgeSLM", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticTooth_UpperJaw);
                }
                else if (string.Equals(constructedFile.MaterialPostfix, "ProstheticGingiva", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(ctx.U.UsesLoads ? EDataManagerDataType.MaterialProstheticGingiva_UpperJaw : EDataManagerDataType.MaterialProstheticGingiva_UpperJaw);
                }
                else if (string.Equals(constructedFile.MaterialPostfix, "ProstheticMonoblock", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticMonoblock_UpperJaw);
                }

                if (!string.IsNullOrEmpty(material))
                {
                    // A value containing "Color_" is split at the first underscore after it. For
                    // example "Color_X1_M2" gives color "X1" and material name "M2", which is
                    // resolved to its short name through the work-type data. If no underscore
                    // follows the color, nothing here changes.
                    var colorStart = material.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                    if (-1 != colorStart)
                    {
                        var colorString = material.Substring(colorStart + 6);
                        var colorEnd = colorString.IndexOf("_", StringComparison.OrdinalIgnoreCase);

                        if (-1 != colorEnd)
                        {
                            var color = colorString.Substring(0, colorEnd);
                            var materialName = colorString.Substring(colorEnd + 1);
                            var cfg = ctx.WTD;
                            var mat = cfg?.GetMaterial(materialName);
                            // When the work-type data or the named material is missing, Material
                            // becomes null instead of keeping the earlier value.
                            constructionFile.Material = mat?.ShortName;
                            constructionFile.MaterialColor = color;
                            constructionFile.MaterialName = material;
                        }
                    }
                    else
                    {
                        var eqStart = material.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                        // A value with neither "Color_" nor any underscore is taken as a bare
                        // color.
                        if (-1 == eqStart) // only color given
                        {
                            constructionFile.MaterialColor = material;
                        }
                    }
                }

                // This marker, compared without case, clears Material, MaterialColor and
                // MaterialName, so the file carries no material.
                if (string.Equals("ProductionNotRequired", material, StringComparison.OrdinalIgnoreCase))
                {
                    constructionFile.Material = constructionFile.MaterialColor = constructionFile.MaterialName = null;
                }
            }

            // Same override as for the upper jaw, using the lower-jaw data-manager keys.
            if (lowerJaw)
            {
                string material = string.Empty;
                if (string.Equals(constructedFile.MaterialPostfix, "MergedBridgeSLM", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticTooth_LowerJaw);
                }
                else if (string.Equals(constructedFile.MaterialPostfix, "ProstheticGingiva", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(ctx.L.UsesLoads ? EDataManagerDataType.MaterialProstheticGingiva_LowerJaw : EDataManagerDataType.MaterialProstheticGingiva_LowerJaw);
                }
                else if (string.Equals(constructedFile.MaterialPostfix, "ProstheticMonoblock", StringComparison.OrdinalIgnoreCase))
                {
                    material = DataManager.Instance.GetData(EDataManagerDataType.MaterialProstheticMonoblock_LowerJaw);
                }

                if (!string.IsNullOrEmpty(material))
                {
                    var colorStart = material.IndexOf("Color_", StringComparison.OrdinalIgnoreCase);
                    if (-1 != colorStart)
                    {
                        var colorString = material.Substring(colorStart + 6);
                        var colorEnd = colorString.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                        if (-1 != colorEnd)
                        {
                            var color = colorString.Substring(0, colorEnd);
                            var materialName = colorString.Substring(colorEnd + 1);
                            var cfg = ctx.WTD;
                            var mat = cfg?.GetMaterial(materialName);
                            constructionFile.Material = mat?.ShortName;
                            constructionFile.MaterialColor = color;
                            constructionFile.MaterialName = material;
                        }
                    }
                    else
                    {
                        var eqStart = material.IndexOf("_", StringComparison.OrdinalIgnoreCase);
                        if (-1 == eqStart) // only color given
                        {
                            constructionFile.MaterialColor = material;
                        }
                    }
                }

                if (string.Equals("ProductionNotRequired", material, StringComparison.OrdinalIgnoreCase))
                {
                    constructionFile.Material = constructionFile.MaterialColor = constructionFile.MaterialName = null;
                }
            }

            // In BDS mode the numbers depend on the per-side tooth count of the jaw. Other modes
            // use the fixed full list for the jaw. For a handle on both sides, the lower list
            // replaces the upper one.
            if (upperJaw)
            {
                constructionFile.ToothNumbers = new List<int>((Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS)
                    ? Teeth.ToothNumbersPerJaw(true, ctx.U.TM.InformationUpperJaw.Teeth)
                    : Teeth.TOOTH_NUMBERS_UPPER);
            }
            if (lowerJaw)
            {
                constructionFile.ToothNumbers = new List<int>((Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS)
                    ? Teeth.ToothNumbersPerJaw(false, ctx.L.TM.InformationLowerJaw.Teeth)
                    : Teeth.TOOTH_NUMBERS_LOWER);
            }

            // Local time to the minute, as twelve digits from year to minute.
            constructionFile.SaveTime = $"{DateTime.Now:yyyyMMddHHmm}";


            // Stays identity for a handle on neither side. Item1 of the orientation pair is used
            // for the upper jaw and Item2 for the lower jaw.
            var matrix = Matrix4x4.Identity;
            var mPair = await o.GetMatricesAsync();
            if (upperJaw)
                matrix = mPair.Item1;
            if (lowerJaw)
                matrix = mPair.Item2;

            constructionFile.ZRotationMatrix = new XMLMatrix(matrix.ToArray());

            constructionFile.ExportInformation = "";
            constructionFile.Height = constructedFile.Height;
            constructionFile.MaterialPostfix = constructedFile.MaterialPostfix;
            constructionFile.ProstheticBaseIsUnderBridge = constructedFile.ProstheticBaseIsUnderBridge;
            constructionFile.IsOnAdaptedProstheticBase = constructedFile.IsOnAdaptedProstheticBase;
            // The four flags compare one configuration value with four different constants, so at
            // most one of them is true.
            constructionFile.IsBDLoad = constructedFile.BaseConfiguration == EBaseConfiguration.MilledLoad;
            constructionFile.IsBDLoadXP = constructedFile.BaseConfiguration == EBaseConfiguration.MilledConfigurableLoad;
            constructionFile.IsGenericBlank = constructedFile.BaseConfiguration == EBaseConfiguration.MilledGeneric;
            constructionFile.IsNotMilled = constructedFile.BaseConfiguration == EBaseConfiguration.Printed;
            return constructionFile;
        }


        /// <summary>
        /// Checks four fixed meshes in this order: upper jaw, lower jaw, vestibular, all-in-one.
        /// Each adds at most one scan-file entry.
        /// </summary>
        private async Task AddScanFilesInformationToConstructionInfo()
        {
            if (_constructionInfoXml.ScanFiles == null)
            {
                _constructionInfoXml.ScanFiles = new List<XMLScanFileData>();
            }

            await GetScanFileInformation(eDentalObject.SmUnsegmentedJawFilteredU);
            await GetScanFileInformation(eDentalObject.SmUnsegmentedJawFilteredL);
            await GetScanFileInformation(eDentalObject.Vestibular_UMesh);
            await GetScanFileInformation(eDentalObject.AllInOne_UMesh);
        }

        /// <summary>
        /// Adds a scan-file entry for a mesh when ExistsInSm holds and the data manager has a file
        /// name for it. If the file is not found in the project folder, the entry is still added,
        /// without a hash.
        /// </summary>
        private async Task GetScanFileInformation(eDentalObject mesh)
        {
            if (!mesh.ExistsInSm())
                return;

            var scanFileData = new XMLScanFileData();

            if (mesh == eDentalObject.SmUnsegmentedJawFilteredU)
            {
                scanFileData.FileName = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_UpperJaw);
            }
            else if (mesh == eDentalObject.SmUnsegmentedJawFilteredL)
            {
                scanFileData.FileName = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_LowerJaw);
            }
            else if (mesh == eDentalObject.AllInOne_UMesh)
            {
                scanFileData.FileName = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_AllInOne);
            }
            else if (mesh == eDentalObject.Vestibular_UMesh)
            {
                scanFileData.FileName = DataManager.Instance.GetData(EDataManagerDataType.ScanFile_Vestibular);
            }

            // A mesh with no recorded file name adds nothing, even when the mesh exists.
            if (string.IsNullOrEmpty(scanFileData.FileName))
                return;

            var scanFile = await DataStorage.ProjectFolder.Value.TryGetFileAsync(scanFileData.FileName);

            if (scanFile != null)
            {
                scanFileData.FileHash = await DataStorage.HashFileSha1Async(scanFile);
            }

            // The full type name of LoadJawsViewModel is recorded as the loader for every scan
            // entry.
            scanFileData.LoadedBy = typeof(LoadJawsViewModel).ToString();
            scanFileData.TransformationMatrix = new XMLMatrix(System.Numerics.Matrix4x4.Identity);
            scanFileData.PartType = "UnsegmentedJaw";
            // Tooth numbers are set for the upper, lower and all-in-one meshes. The vestibular
            // mesh gets none.
            if (mesh == eDentalObject.SmUnsegmentedJawFilteredU)
            {
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_UPPER);
            }
            else if (mesh == eDentalObject.SmUnsegmentedJawFilteredL)
            {
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_LOWER);
            }
            else if (mesh == eDentalObject.AllInOne_UMesh)
            {
                scanFileData.ToothNumbers = new List<int>(Teeth.TOOTH_NUMBERS_ALL);
            }
            _constructionInfoXml.ScanFiles.Add(scanFileData);
        }

        /// <summary>
        /// Fills project-wide fields: an identity matrix to the scan data, save time to the minute,
        /// product name from the stored project name, and the project folder path. ProjectGUID is
        /// set only when case data exists. Patient and practice IDs are zero.
        /// </summary>
        private void AddInformationToConstructionInfo(ExportContext ctx)
        {
            _constructionInfoXml.MatrixToScanDataFiles = new XMLMatrix(Matrix4x4.Identity);
            _constructionInfoXml.SaveTime = $"{DateTime.Now:yyyyMMddHHmm}";
            _constructionInfoXml.ProductName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            _constructionInfoXml.ProjectDir = DataStorage.ProjectFolder.Value.Path;
            const string NAME_PROJECTGUID = "ProjectGUID";
            var xElement = ctx.DP;
            if (xElement != null)
            {
                _constructionInfoXml.ProjectGUID = xElement.Element(NAME_PROJECTGUID)?.Value;
            }

            _constructionInfoXml.PatientId = 0;
            _constructionInfoXml.PracticeId = 0;
        }

        /// <summary>
        /// Ensures the tooth exists and appends param unless a parameter of the same ParamType is
        /// already listed. In that case the existing entry stays as it is and param is not added.
        /// </summary>
        public void AddParameterToTooth(int toothNumber, Utils.Core.Parameter param, ExportContext ctx, ExportJawContext jawCtx)
        {
            var tooth = GetOrAddTooth(toothNumber);

            if (tooth == null)
                return;

            if (tooth.Parameters == null)
            {
                tooth.Parameters = new List<Utils.Core.Parameter>();
            }
            // The same Parameter instance is added to every tooth of a jaw by the callers, so
            // changing it later changes it on all those teeth.
            if (tooth.Parameters.Exists(p => p.ParamType == param.ParamType))
            {
                var val = tooth.Parameters.Find(p => p.ParamType == param.ParamType);
                val = param;
            }
            else
            {
                tooth.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Must run first in generation because it creates the tooth entries and their parameters.
        /// The upper jaw is handled before the lower jaw, and each non-antagonist jaw gets
        /// parameters, scan and preparation data, milling-mode parameters and then geometry.
        /// </summary>
        private async Task AddTeethInformationAsync(ExportContext ctx, OrientationInfo o)
        {
            List<Utils.Core.Parameter> dict = null;

            if (ctx.U.IsNotAntagonist)
            {
                dict = CreateParameters(true, ctx, ctx.U);
                // In BDS mode the jaw's tooth numbers depend on its per-side tooth count. Other
                // modes use the fixed upper list.
                IList<int> teethList = Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS ?
                    Teeth.ToothNumbersPerJaw(true, ctx.U.TM.InformationUpperJaw.Teeth) : Teeth.TOOTH_NUMBERS_UPPER.ToArray();
                foreach (var param in dict)
                {
                    foreach (var tn in teethList)
                    {
                        AddParameterToTooth(tn, param, ctx, ctx.U);
                    }
                }

                // Only Item1 of the settings tuple is used as content.
                var situData = SettingsManager.Instance.GetParameterDataFromSettings(EParameterType.SituScan, true).Item1;
                var ptData = SettingsManager.Instance.GetParameterDataFromSettings(EParameterType.AbutmentType, true).Item1;

                // Bridge mode means gums and teeth are exported separately and not as one combined
                // teeth-and-gums part.
                var bridge = !ctx.U.ExportTeethGums && ctx.U.ExportGums && ctx.U.ExportTeeth;

                foreach (var tn in teethList)
                {
                    var tooth = GetOrAddTooth(tn);
                    if (tooth == null)
                        continue;

                    tooth.SituScan = new TypedContent(situData, "text");
                    tooth.PreparationType = new TypedContent(ptData, "text");
                    tooth.IsConnectToMesialNeighbor = bridge;

                    // 1 when base milling is used, 0 otherwise. Min and max equal the value, so
                    // the parameter is fixed.
                    var baseValue = ctx.U.UsesBaseMilling ? 1 : 0;
                    // These are appended directly, without the ParamType check of
                    // AddParameterToTooth, so a second run over the same teeth would add them
                    // twice.
                    tooth.Parameters.Add(new Utils.Core.Parameter()
                    {
                        ShortName = "ProstheticBaseMillingMode",
                        Value = baseValue,
                        MinValue = baseValue,
                        MaxValue = baseValue,
                        StepSize = null
                    });
                    tooth.Parameters.Add(new Utils.Core.Parameter()
                    {
                        ShortName = "MillingMode",
                        Value = baseValue,
                        MinValue = baseValue,
                        MaxValue = baseValue,
                        StepSize = null
                    });
                    if (bridge)
                    {
                        // Only in bridge mode does the tooth-milling flag add a third fixed
                        // parameter.
                        var teethValue = ctx.U.UsesTeethMilling ? 1 : 0;
                        tooth.Parameters.Add(new Utils.Core.Parameter()
                        {
                            ShortName = "ProstheticBaseToothPocketAdaptBridgeMillingDiameterMode",
                            Value = teethValue,
                            MinValue = teethValue,
                            MaxValue = teethValue,
                            StepSize = null
                        });
                    }
                }

                // Each call recomputes margins for every non-antagonist jaw but applies tooth data
                // only to this jaw's list. The occlusal-correction margins of a jaw are reassigned
                // on every call.
                await AddInformationToTeethAsync(teethList, ctx, o);
            }
            if (ctx.L.IsNotAntagonist)
            {
                // The lower jaw repeats the upper steps with the lower context and lower tooth
                // numbers.
                dict = CreateParameters(false, ctx, ctx.L);
                IList<int> teethList = Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS ?
                    Teeth.ToothNumbersPerJaw(false, ctx.L.TM.InformationLowerJaw.Teeth) : Teeth.TOOTH_NUMBERS_LOWER.ToArray();
                foreach (var param in dict)
                {
                    foreach (var tn in teethList)
                    {
                        AddParameterToTooth(tn, param, ctx, ctx.L);
                    }
                }

                var situData = SettingsManager.Instance.GetParameterDataFromSettings(EParameterType.SituScan, false).Item1;
                var ptData = SettingsManager.Instance.GetParameterDataFromSettings(EParameterType.AbutmentType, false).Item1;
                var bridge = !ctx.L.ExportTeethGums && ctx.L.ExportGums && ctx.L.ExportTeeth;

                foreach (var tn in teethList)
                {
                    var tooth = GetOrAddTooth(tn);
                    if (tooth == null)
                        continue;

                    tooth.SituScan = new TypedContent(situData, "text");
                    tooth.PreparationType = new TypedContent(ptData, "text");
                    tooth.IsConnectToMesialNeighbor = bridge;

                    var baseValue = ctx.L.UsesBaseMilling ? 1 : 0;
                    tooth.Parameters.Add(new Utils.Core.Parameter()
                    {
                        ShortName = "ProstheticBaseMillingMode",
                        Value = baseValue,
                        MinValue = baseValue,
                        MaxValue = baseValue,
                        StepSize = null
                    });
                    tooth.Parameters.Add(new Utils.Core.Parameter()
                    {
                        ShortName = "MillingMode",
                        Value = baseValue,
                        MinValue = baseValue,
                        MaxValue = baseValue,
                        StepSize = null
                    });
                    if (bridge)
                    {
                        var teethValue = ctx.L.UsesTeethMilling ? 1 : 0;
                        tooth.Parameters.Add(new Utils.Core.Parameter()
                        {
                            ShortName = "ProstheticBaseToothPocketAdaptBridgeMillingDiameterMode",
                            Value = teethValue,
                            MinValue = teethValue,
                            MaxValue = teethValue,
                            StepSize = null
                        });
                    }
                }
                await AddInformationToTeethAsync(teethList, ctx, o);
            }
        }

        /// <summary>
        /// Copies each point component by component into an Axis, without normalizing or negating.
        /// </summary>
        private static List<Axis> Cvt(IEnumerable<Vector3> pts) => pts.Select(pt => new Axis(pt.X, pt.Y, pt.Z)).ToList();

        /// <summary>
        /// Normalizes with PatchedNormalize and negates. A null input gives a null Axis.
        /// </summary>
        private static Axis Cvt(Vector3? pt)
        {
            if (pt != null)
            {
                var p = pt.Value.PatchedNormalize();
                return new Axis(-p.X, -p.Y, -p.Z);
            }

            return null;
        }

        /// <summary>
        /// Collects insertion directions, denture-border, alveolar, cover and pocket margins for
        /// each non-antagonist jaw, all in that jaw's result transform. It then stores
        /// occlusal-correction areas on the jaw entries and writes axes, cutback flags, first-tooth
        /// margins, blank geometry and per-tooth pockets for each listed tooth.
        /// </summary>
        private async Task AddInformationToTeethAsync(IList<int> teeth, ExportContext ctx, OrientationInfo o)
        {
            var data = BalticCore.Instance.GetPocketsInfo();

            // An antagonist jaw keeps this default Axis and empty margin lists.
            var prBaseInsDirU = new Axis();
            var dfU = string.Empty;

            var bmU = new List<System.Numerics.Vector3>(); // base margins of ProstheticBase
            var amU = new List<System.Numerics.Vector3>(); // alveolar margins of ProstheticBase
            var cmU = new List<System.Numerics.Vector3>(); // cover margins
            var pmU = new List<System.Numerics.Vector3>(); // pocket margins

            var prBaseInsDirL = new Axis();
            var dfL = string.Empty;

            var bmL = new List<System.Numerics.Vector3>();
            var amL = new List<System.Numerics.Vector3>();
            var cmL = new List<System.Numerics.Vector3>();
            var pmL = new List<System.Numerics.Vector3>();
            if (ctx.L.IsNotAntagonist)
            {
                // Because Cvt negates, the stored lower axis points along the transformed +Z, and
                // the upper axis along the transformed -Z.
                var basePt = -System.Numerics.Vector3.UnitZ;
                prBaseInsDirL = Cvt(System.Numerics.Vector3.TransformNormal(basePt, o.ResultL));
                await GetDentureBordersAsync(false, o.ResultL, bmL);
                await GetAlveolarRidgeAsync(false, o.ResultL, amL);

                // Only the first pocket entry with ToothNumber -3 feeds the lower pocket margin.
                // The upper side uses -2.
                var pockets = data.Pockets.Where(o => o.ToothNumber == -3).ToList();
                if (pockets.Any())
                {
                    await GetPolylineDataAsync(pockets.First().PocketLineHandle, eDentalObject.StlCuttingLine, o.ResultL, pmL);
                }

                await ComputeMarginAsync(eDentalObject.StlUnionJawCoverCut, o.ResultL, cmL);

                // The denture system is read only in BDS mode. An empty value later suppresses
                // blank geometry.
                if (Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS)
                    dfL = GetDentureSystem(ctx, false);
            }

            if (ctx.U.IsNotAntagonist)
            {
                var basePt = System.Numerics.Vector3.UnitZ;
                prBaseInsDirU = Cvt(System.Numerics.Vector3.TransformNormal(basePt, o.ResultU));

                await GetDentureBordersAsync(true, o.ResultU, bmU);
                await GetAlveolarRidgeAsync(true, o.ResultU, amU);

                var pockets = data.Pockets.Where(o => o.ToothNumber == -2).ToList();
                if (pockets.Any())
                {
                    await GetPolylineDataAsync(pockets.First().PocketLineHandle, eDentalObject.StlCuttingLineAntagonist, o.ResultU, pmU);
                }

                await ComputeMarginAsync(eDentalObject.StlUnionAntagonistCoverCut, o.ResultU, cmU);

                if (Resources.AppModeProperty.Value == Utils.Core.EAppMode.BDS)
                    dfU = GetDentureSystem(ctx, true);
            }
            // DebugPointLineAsync returns a completed task, so these calls write nothing.
            await DebugPointLineAsync(bmU, "upperDenturBorderCI", true);
            await DebugPointLineAsync(bmL, "lowerDenturBorderCI", true);
            //
            await DebugPointLineAsync(amU, "upperAlveolarCI", false);
            await DebugPointLineAsync(amL, "lowerAlveolarCI", false);
            //
            await DebugPointLineAsync(cmU, "upperTeethCoverCI", true);
            await DebugPointLineAsync(cmL, "lowerTeethCoverCI", true);
            //
            await DebugPointLineAsync(pmU, "upperTeethPocketCI", true);
            await DebugPointLineAsync(pmL, "lowerTeethPocketCI", true);

            var balticCore = BalticCore.Instance;

            // occSquaresU comes from the jaw cover cut under ResultL and is written to the lower
            // jaw entry. occSquaresL comes from the antagonist cover cut under ResultU and is
            // written to the upper entry.
            var occSquaresU = balticCore.GetOcclusalCorrectionAreas(eDentalObject.StlUnionJawCoverCut, o.ResultL);
            var occSquaresL = balticCore.GetOcclusalCorrectionAreas(eDentalObject.StlUnionAntagonistCoverCut, o.ResultU);

            if (occSquaresU.Any())
            {
                var jaw = GetOrAddJaw(false);
                // Each tuple becomes one margin: Item2 is the first argument and Item1 the point
                // array. Assigning the list replaces any margins the jaw had before.
                jaw.Margin = occSquaresU.Select(tuple => new XMLMargin(tuple.Item2.ToArray(), tuple.Item1.Select(p => p.ToArray()))
                {
                    Type = "occlusalcorrection"
                }).ToList();

                var cnt = 0;
                foreach (var occSquare in occSquaresU)
                {
                    await DebugPointLineAsync(occSquare.Item1, "lowerOcclusalCorrectionCI" + cnt++, true);
                }
            }
            if (occSquaresL.Any())
            {
                var jaw = GetOrAddJaw(true);
                jaw.Margin = occSquaresL.Select(tuple => new XMLMargin(tuple.Item2.ToArray(), tuple.Item1.Select(p => p.ToArray()))
                {
                    Type = "occlusalcorrection"
                }).ToList();

                var cnt = 0;
                foreach (var occSquare in occSquaresL)
                {
                    await DebugPointLineAsync(occSquare.Item1, "upperOcclusalCorrectionCI" + cnt++, true);
                }
            }

            // Set to false at the first match, so jaw-wide margins go to one tooth per jaw in each
            // call.
            var aw = true; // first only!
            var al = true; // first only!
            // With 6 teeth per side the margins go to tooth 16, otherwise to 17. A missing tooth
            // model compares as not 6 and so gives 17. The lower side uses 36 or 37.
            var upperFirstTeethMarginIndex = ctx.U.TM?.InformationUpperJaw?.Teeth == 6 ? 16 : 17;
            var lowerFirstTeethMarginIndex = ctx.L.TM?.InformationLowerJaw?.Teeth == 6 ? 36 : 37;
            var u = IsCoverCut(eDentalObject.StlUnionAntagonistCoverCut);
            var d = IsCoverCut(eDentalObject.StlUnionJawCoverCut);
            // The offset is 3 for MilledConfigurableLoad, 0 for MilledLoad and 8 otherwise.
            // Cutback is flagged when the tooth's position digit exceeds it: with 3, tooth 15
            // gives 5 > 3, true, and tooth 13 gives false; with 8, no position from 1 to 8
            // qualifies.
            var teethOffsetUpper = balticCore.UpperBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ? 3 : (balticCore.UpperBaseConfiguration.Value == EBaseConfiguration.MilledLoad ? 0 : 8);
            var teethOffsetLower = balticCore.LowerBaseConfiguration.Value == EBaseConfiguration.MilledConfigurableLoad ? 3 : (balticCore.LowerBaseConfiguration.Value == EBaseConfiguration.MilledLoad ? 0 : 8);
            foreach (var item in teeth)
            {
                // Sets color and scan file name, and creates the tooth entry if needed before it
                // is fetched below.
                AddInformationToTooth(ctx, item);

                var tooth = GetOrAddTooth(item);
                if (Utils.Core.Tooth.GetIsOnUpperJaw(item))
                {
                    // Both axes reference the same Axis instance, which is shared by every upper
                    // tooth.
                    tooth.AxisProstheticBase = prBaseInsDirU;
                    tooth.ToothAxis = prBaseInsDirU;
                    tooth.CutbackPerformed = u && item % 10 > teethOffsetUpper;

                    if (aw && item == upperFirstTeethMarginIndex)
                    {
                        aw = false;
                        // The whole-jaw margins are stored on one tooth only. Pocket and
                        // tooth-bottom margins are built by two Cvt calls from the same points, so
                        // they are separate lists.
                        tooth.ProstheticBaseMargin = Cvt(bmU);
                        if (pmU.Any())
                        {
                            tooth.ProstheticBasePocketMargin = Cvt(pmU);
                            tooth.ProstheticToothBottomMargin = Cvt(pmU);
                        }
                        tooth.ProstheticAlveolarMargin = Cvt(amU);
                        tooth.ProstheticCoverMargin = Cvt(cmU);
                    }

                    // The blank geometry path has the form "/<blank type>.stl". It is set only
                    // when a denture system was read in BDS mode and blanks are exported.
                    if (!string.IsNullOrEmpty(dfU) && ctx.U.ExportBlanks)
                    {
                        tooth.FilenameImplantGeometry = $"/{GetBlankType(dfU)}.stl";
                    }
                    // Teeth are marked for machining exactly when blanks are not exported.
                    tooth.ProstheticToothRequireMachining = !ctx.U.ExportBlanks;
                }
                else
                {
                    tooth.AxisProstheticBase = prBaseInsDirL;
                    tooth.ToothAxis = prBaseInsDirL;
                    tooth.CutbackPerformed = d && item % 10 > teethOffsetLower;

                    if (al && item == lowerFirstTeethMarginIndex)
                    {
                        al = false;
                        tooth.ProstheticBaseMargin = Cvt(bmL);
                        if (pmL.Any())
                        {
                            tooth.ProstheticBasePocketMargin = Cvt(pmL);
                            tooth.ProstheticToothBottomMargin = Cvt(pmL);
                        }
                        tooth.ProstheticAlveolarMargin = Cvt(amL);
                        tooth.ProstheticCoverMargin = Cvt(cmL);
                    }

                    if (!string.IsNullOrEmpty(dfL) && ctx.L.ExportBlanks)
                    {
                        tooth.FilenameImplantGeometry = $"/{GetBlankType(dfL)}.stl";
                    }
                    tooth.ProstheticToothRequireMachining = !ctx.L.ExportBlanks;
                }

                // A tooth's own pocket overwrites the pocket margin set from the jaw-wide pocket
                // above. Teeth numbered above 30 use the lower transform.
                var pockets = data.Pockets.Where(o => o.ToothNumber == item).ToList();
                if (pockets.Any())
                {
                    var pocketTransform = item > 30 ? o.ResultL : o.ResultU;
                    var pocketData = await GetToothPocketMarginForConstructionInfoAsync(pockets, pocketTransform);
                    tooth.ProstheticBasePocketMargin = Cvt(pocketData);
                    // The axis is the negated, normalized insertion direction of the first pocket,
                    // transformed like the margin.
                    var n = Vector3.TransformNormal(pockets[0].InsertionDirection, pocketTransform).PatchedNormalize();
                    tooth.AxisProstheticBasePocket = new Axis(-n.X, -n.Y, -n.Z);
                    await DebugPointLineAsync(pocketData, $"margin{item}CI", true);
                }
            }
        }

        /// <summary>
        /// Stores the tooth color, with null turned into an empty string, and the scan file name of
        /// the jaw the tooth belongs to.
        /// </summary>
        private void AddInformationToTooth(ExportContext ctx, int toothNumber)
        {
            var upperJaw = Utils.Core.Tooth.GetIsOnUpperJaw(toothNumber);
            var color = ctx.GetToothData("Color", upperJaw, !upperJaw);

            var tooth = GetOrAddTooth(toothNumber);
            tooth.ToothColor = color ?? "";
            tooth.ToothScanFileName = DataManager.Instance.GetData(upperJaw ? EDataManagerDataType.ScanFile_UpperJaw : EDataManagerDataType.ScanFile_LowerJaw);
        }

        /// <summary>
        /// Returns the first pocket's line transformed by m. No pockets, a null first entry or a
        /// null polyline yields an empty list instead of null.
        /// </summary>
        private static async Task<List<Vector3>> GetToothPocketMarginForConstructionInfoAsync(
            List<PocketData> pl, Matrix4x4 m)
        {
            var pocketLine = new List<Vector3>();
            if (pl.Count < 1)
                return pocketLine;

            var p = pl.ElementAtOrDefault(0);
            if (p == null)
                return pocketLine;

            var data = await GetPolylineAsync(p.PocketLineHandle, m);

            if (data != null)
                pocketLine.AddRange(data);


            return pocketLine;
        }

        /// <summary>
        /// Looks up the work-type material whose short name matches the jaw material, ignoring
        /// case, and wraps its numeric fields as fallbacks. It then asks GetParameter for every
        /// EParameterType value and keeps the non-null results. Without a matching material, cfgs
        /// is null and no fallback applies.
        /// </summary>
        private List<Utils.Core.Parameter> CreateParameters(bool isUpperJaw, ExportContext ctx, ExportJawContext jawCtx)
        {
            var cfg = ctx.WTD;

            var mat = cfg?.Materials
                    ?.FirstOrDefault(m => string.Equals(m.ShortName, jawCtx.Material, StringComparison.OrdinalIgnoreCase));

            var cfgs = mat?.WorkType.GetNumericFieldsAssociated(EOverrideFilter.All, mat)?.Select(x => new DentalNumericField(x))?.ToList();

            List<Utils.Core.Parameter> ps = new List<Utils.Core.Parameter>();

            foreach (var param in Enum.GetValues(typeof(Utils.Core.EParameterType)))
            {
                var p = (Utils.Core.EParameterType)param;
                var par = GetParameter(p, isUpperJaw, cfgs, ctx);
                if (par != null)
                {
                    ps.Add(par);
                }
            }
            return ps;
        }

        /// <summary>
        /// Builds one parameter. Types in LookupTable take min and max from the tool and the value
        /// from stored data. Types in the switch come from settings, from the project, or from the
        /// fixed AssemblyType range. Any other type gives null. Missing min, max or step size is
        /// then filled from the work-type field of the same name.
        /// </summary>
        private Utils.Core.Parameter GetParameter(Utils.Core.EParameterType paramType, bool isUpperJaw, List<DentalNumericField> cfgs, ExportContext ctx)
        {

            var param = new Utils.Core.Parameter(paramType);

            // The tool list is fetched for every parameter type, including types that do not use
            // it.
            var toolsOfSequence = StepSequence.Instance.GetAllToolsOfSequence();

            if (LookupTable.ContainsKey(paramType))
            {
                var entry = LookupTable[paramType];
                GetMinMaxValues(isUpperJaw, toolsOfSequence, entry.VM, entry.Param, param);
                GetActualValue(isUpperJaw ? entry.UParam : entry.LParam, param);
            }
            else
            {
                switch (paramType)
                {
                    case Utils.Core.EParameterType.MilledBridgeThickness: // XML export - Input parameters
                    case Utils.Core.EParameterType.MinServiceCuspThickness:
                    case Utils.Core.EParameterType.ModellationHelp:
                    case Utils.Core.EParameterType.MinExtrusionLength:
                    case Utils.Core.EParameterType.MaxOffsetOnTiltedImplants:
                    case Utils.Core.EParameterType.ToothNumberingOffset:
                    case Utils.Core.EParameterType.Color:
                    case Utils.Core.EParameterType.BaseThickness:
                    case Utils.Core.EParameterType.CustomTrayOffset:
                    // Any exception from settings becomes null, so that parameter is left out of
                    // the tooth parameters.
                    try
                    {
                        param = SettingsManager.Instance.GetParameterFromSettings(paramType, isUpperJaw, ctx);
                    }
                    catch
                    {
                        param = null;
                    }
                    break;
                    case Utils.Core.EParameterType.TeethLineFit_FitDegree: // XML export - Input parameters
                    try
                    {
                        param = SettingsManager.Instance.GetNumericParameterDirectlyFromProject(paramType, isUpperJaw);
                    }
                    catch
                    {
                        param = null;
                    }
                    break;
                    case Utils.Core.EParameterType.AssemblyType:
                        // AssemblyType is fixed to the range 3 to 5 with value 5.
                        param.MinValue = 3;
                        param.MaxValue = 5;
                        param.Value = 5;
                        break;
                    default:
                        param = null;
                        break;
                }
            }

            if (param != null)
            {
                // If any one of the three is unspecified, all three are overwritten. For example,
                // min and max from a tool with no step size are all replaced by the field's
                // values.
                if (!param.MinValueSpecified || !param.MaxValueSpecified || !param.StepSizeSpecified)
                {
                    // The field is matched by the enum name, ignoring case.
                    var cfg = cfgs?.FirstOrDefault(p => string.Equals(p.ShortName, paramType.ToString(), StringComparison.OrdinalIgnoreCase));
                    if (cfg != null)
                    {
                        param.MinValue = cfg.MinValue;
                        param.MaxValue = cfg.MaxValue;
                        param.StepSize = cfg.StepSize;
                    }
                }
            }
            return param;
        }

        /// <summary>
        /// Parses the stored value with AsFileDouble. A null result keeps the current Value.
        /// </summary>
        private static void GetActualValue(EDataManagerDataType srcP, Utils.Core.Parameter param)
        {
            if (param == null) return;
            param.Value = DataManager.Instance.GetData(srcP).AsFileDouble() ?? param.Value;
        }

        /// <summary>
        /// Copies min and max from the tool's numeric parameter on the matching jaw side. A missing
        /// tool or parameter leaves param unchanged. The step size is not set here, so the
        /// work-type fallback in GetParameter still runs.
        /// </summary>
        private static void GetMinMaxValues(bool isUpperJaw, IEnumerable<ToolViewModelBase> vms, ETools src, ENumericParameterEnum srcP, Utils.Core.Parameter param)
        {
            if (param == null) return;
            var vm = GetVM(isUpperJaw, vms, src);
            if (vm == null)
                return;
            var paramSrc = SettingsManager.Instance.GetNumericParameter(srcP, vm);
            if (paramSrc == null) return;
            param.MinValue = paramSrc.MinValue;
            param.MaxValue = paramSrc.MaxValue;
        }

        /// <summary>
        /// Returns the first tool with this Id that matches the jaw side. A null list gives null.
        /// </summary>
        private static ToolViewModelBase GetVM(bool isUpperJaw, IEnumerable<ToolViewModelBase> vms, ETools tid) => vms?.FirstOrDefault(t => t.Id == tid && t.MatchSide(isUpperJaw));

        /// <summary>
        /// Returns a completed task without writing anything, whatever points are passed.
        /// </summary>
        private static Task DebugPointLineAsync(List<Vector3> pts, string fileName, bool closed) => Task.CompletedTask;

        /// <summary>
        /// Writes the text as UTF-8 bytes to "Points_&lt;fileName&gt;.obj" in the project folder.
        /// </summary>
        private static async Task WriteOBJAsync(string data, string fileName)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(data);
            var objFile = "Points_" + fileName + ".obj";
            await DataStorage.SaveBinary(DataStorage.ProjectFolder.Value, objFile, buffer);
        }
        #endregion Methods
    }
}
