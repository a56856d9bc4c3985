/*
 * Describes one mesh offered for export. It derives a save name from the object kind and the
 * project name. At construction it runs several license checks that decide whether the mesh may be
 * exported. Its Export flag cannot turn on without that permission, and a change to Export
 * restyles the mesh's renderer. SaveFileNameUI picks entries from DefaultNames by index, so the
 * table's order and those indexes must stay in step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using static Dental.Utils.Resources;

namespace Dental.CAD.Models
{
    public class ExportFileListElement : FileListElement
    {
        /// <summary>
        /// Cached save name; when it is null or empty, SaveFileNameUI rebuilds the default on its
        /// next read.
        /// </summary>
        private string _saveFileName;
        public readonly UIPropertyS<float> DecimationValue;
        public string DecimationValueName;
        public string MeshInfo;
        public readonly AsyncUIPropertyS<bool> Export;
        public readonly UIPropertyS<bool> CanExport;
        public readonly UIPropertyC<string> ReasonOfFailure;

        public static string[] DefaultNames
        {
            get
            {
                // The base name falls back in turn to the internal project name, the start file's
                // display name, the project file's name and finally the current local time as a
                // year-to-second stamp.
                string n = App.Current.ProjectFile.Value?.InternalProjectName.Value ??
                           App.Current.StartFile?.DisplayName ??
                           App.Current.ProjectFile.Value?.Name.Value ?? DateTime.Now.ToString("yyyyMMddHHmmss");
                // The table is rebuilt on every read. The first nine entries embed the base name
                // and the last four are plain resource strings.
                return new[]
                       {
                           string.Format(GetString("ExportUpperjaw"), n),
                           string.Format(GetString("ExportUpperjawPreparation"), n),
                           string.Format(GetString("ExportUpperjawAbutement"), n),
                           string.Format(GetString("ExportLowerJaw"), n),
                           string.Format(GetString("ExportLowerJawPreperation"), n),
                           string.Format(GetString("ExportLowerJawAbutement"), n),
                           string.Format(GetString("ExportRegister"), n),
                           string.Format(GetString("ExportRegisterLeft"), n),
                           string.Format(GetString("ExportRegisterRight"), n),
                           GetString("ExportAestheticplate"),
                           GetString("LowerJawFileNaming"),
                           GetString("UpperJawFileNaming"),
                           GetString("AllInOneFileNaming")
                       };
            }
        }

        public string SaveFileNameUI
        {
            get
            {
                // A non-empty name, whether set by the user or computed earlier, is returned
                // unchanged, so the unregistered wrapper below is applied only once. An empty
                // result is not cached and is recomputed on the next read.
                if (!string.IsNullOrEmpty(_saveFileName)) return _saveFileName;
                _saveFileName = DisplayName.Value;

                // Exact-value tests for the two-piece preparations come before the HasFlag jaw
                // tests, so such a handle gets its specific name even if it also carries the jaw
                // flag. A handle that matches nothing keeps DisplayName.
                if (ObjectHandle == eDentalObject.vhdo_two_pieces_preparation_abs)
                {
                    _saveFileName = DefaultNames[2];
                }
                else if (ObjectHandle == eDentalObject.vhdo_two_pieces_preparation)
                {
                    _saveFileName = DefaultNames[1];
                }
                else if (ObjectHandle.HasFlag(eDentalObject.vhdo_dental_object_target_upperjaw))
                {
                    _saveFileName = DefaultNames[0];
                }
                else if (ObjectHandle == eDentalObject.vhdo_two_pieces_preparation_lowerjaw_abs)
                {
                    _saveFileName = DefaultNames[5];
                }
                else if (ObjectHandle == eDentalObject.vhdo_two_pieces_preparation_lowerjaw)
                {
                    _saveFileName = DefaultNames[4];
                }
                else if (ObjectHandle.HasFlag(eDentalObject.vhdo_dental_object_target_lowerjaw))
                {
                    _saveFileName = DefaultNames[3];
                }
                else if (ObjectHandle == eDentalObject.vhdo_dental_object_aesthetic_handle)
                {
                    _saveFileName = DefaultNames[9];
                }
                else if (ObjectHandle == eDentalObject.vhdo_dental_object_left_ptr_plate)
                {
                    _saveFileName = DefaultNames[7];
                }
                else if (ObjectHandle == eDentalObject.vhdo_dental_object_right_ptr_plate)
                {
                    _saveFileName = DefaultNames[6];
                }
                // For unregistered meshes, the chosen name is wrapped in the ExportUnregistered
                // format string.
                if (IsUnregistered)
                {
                        _saveFileName = string.Format(GetString("ExportUnregistered"), _saveFileName);
                }

                return _saveFileName;
            }
            set
            {
                // Change notification fires only on a different value; assigning null or empty
                // makes the getter compute the default again.
                if (_saveFileName == value) return;
                _saveFileName = value;
                OnPropertyChanged(nameof(SaveFileNameUI));
            }
        }

        /// <summary>
        /// Keeps FilePath's extension, or uses .stl when FilePath has none.
        /// </summary>
        public string SaveFileNameLogic => $"{SaveFileNameUI}{(string.IsNullOrWhiteSpace(FilePath.GetExtension()) ? ".stl" : FilePath.GetExtension())}";

        /// <summary>
        /// DisplayName comes first, followed by every default name (wrapped for unregistered
        /// meshes); Union drops duplicates, so a display name equal to a default appears only once.
        /// </summary>
        public string[] AllNames => IsUnregistered ? (new[] { DisplayName.Value }.Union(DefaultNames.Select(n => string.Format(GetString("ExportUnregistered"), n))).ToArray()) : new[] { DisplayName.Value }.Union(DefaultNames).ToArray();

        public LTSFile FileDestination { get; set; }

        public bool IsUnregistered { get; set; }

        public ExportFileListElement(string n, string f, eDentalObject o, bool isUnregistered = false) : base(n, f, o)
        {
            DecimationValue = new UIPropertyS<float>(UID(nameof(DecimationValue)), new UIPropertyCA<float>(null, 100f));
            HandleEx handle = StateMachine.Instance.GetHandleExOfNoBlock(o);
            IsUnregistered = isUnregistered;
            string error = string.Empty;

            // License Evaluation
            bool isGood = true;
            // Each failing check sets isGood to false and overwrites error, so when several checks
            // fail the last failing one in this order supplies the key; when all checks pass, the
            // key stays empty.
            if (!ToolViewModelBase.CheckLicense(EAppMode.Dental_Research, handle))
            {
                error = "Message_Mesh_BadDSPLicense";
                isGood = false;
            }
            if (!ToolViewModelBase.CheckLicense(EAppMode.VhaiDate, handle))
            {
                error = "Message_Mesh_BadEDTLicense";
                isGood = false;
            }
            if (!ToolViewModelBase.CheckLicense(EAppMode.Dental_Base, handle))
            {
                error = "Message_Mesh_BadBDSLicense";
                isGood = false;
            }
            if (!ToolViewModelBase.CheckLicense(EAppMode.VF3D_DENTALS_GEN_ALIGN, handle))
            {
                error = "Message_Mesh_BadGNALicense";
                isGood = false;
            }
            if (!ToolViewModelBase.CheckLicense(EAppMode.VfStudio, handle))
            {
                error = "Message_Mesh_BadCUTLicense";
                isGood = false;
            }

            ReasonOfFailure = new UIPropertyC<string>(UID(nameof(ReasonOfFailure)), new UIPropertyCA<string>(null, error));
            CanExport = new UIPropertyS<bool>(UID(nameof(CanExport)), new UIPropertyCA<bool>(null, isGood));
            // Export starts equal to CanExport, and the second delegate ANDs any new value with
            // CanExport, so Export stays false for a mesh that failed a check. The first delegate
            // restyles the renderer found for o from the current value, and it completes at once
            // when no renderer exists.
            Export = new AsyncUIPropertyS<bool>(UID(nameof(Export)), new AsyncUIPropertyCA<bool>((enforce, self) =>
            {
                var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
                return r is not null ? r.RefreshToStyle(new Style(self.Value)) : Task.CompletedTask;
            }, (newValue, self) =>  CanExport.Value & newValue, CanExport.Value));
        }
    }
}
