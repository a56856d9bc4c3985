/*
 * Exports the print studio's combined mesh as an STL or OBJ file and can then upload that file
 * over FTP. ExportAsync first takes its settings from ConvertParameters and makes sure the core
 * has a united mesh. It can then append each platform's supports, carvings, text labels and
 * plunger rings, scales and rotates the result, can union it through the VisLib core, and writes
 * it via ExportCoreAsync. The constructor sets the fields, and ConvertParameters may overwrite
 * them on each call, so an exporter keeps the settings of its last call.
 */
using System.Numerics;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.VisLib;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Parameters;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt
{
    public class MeshExporter : IPrintStudioExporter
    {
        

        /// <summary>
        /// Constructor values are replaced by ConvertParameters when ExportAsync is given the mesh
        /// keys; the print studio's keys leave them in place.
        /// </summary>
        public MeshExporter(MeshExporter.FormatVariant variant, LTSFile outputFile, LTSFolder folder, string ftp, bool withSupports)
        {
            _outputFile = outputFile;
            _folder = folder;
            _variant = variant;
            _withSupports = withSupports;
            _ftp = ftp;
        } // MeshExporter()

        /// <summary>
        /// Returns false when required parameters are missing or when any step throws, and true
        /// otherwise. The upload's own result is not checked: its failures only show dialogs, and
        /// the export still returns true.
        /// </summary>
        public async Task<bool> ExportAsync(FileFormats.ExporterParameters parameters)
        {
            // Missing required parameters abort before any mesh work and return false.
            if (!ConvertParameters(parameters)) return false;

            var core = PrintStudioCore.Instance;

            try
            {
                // An existing united mesh on the core is reused; it is built and compensated only
                // when none is present.
                if (!core.HasUnitedMesh)
                {
                    await core.GetAndCompensateOutputMeshAsync();
                }

                var geometry = new Geometry(core.UnitedMesh);

                // When LatePlatformMerge is set, each platform's extra parts are gathered into one
                // shared vertex list vs and index list es. They are appended to the geometry in a
                // single AppendMesh call after the loop.
                if (core.LatePlatformMerge.Value)
                {
                    var vs = new List<Vertex>();
                    var es = new List<int>();

                    //Function to extract mesh
                    void ExtractMesh(RendererBase sub, bool unifyDuplicateVertices = false)
                    {
                        if (sub is null) return;
                        var mV = sub.VisibleWorld;
                        // Normals use a matrix derived from the same world matrix as the
                        // positions.
                        var mN = Vertex.GetNormalTransformation(mV);
                        // k is the vertex count before this part is added, and each of the part's
                        // indices is shifted by it so it points into the combined list. For
                        // example, with 300 vertices already gathered, the part's index 0 becomes
                        // 300.
                        int k = vs.Count;
                        var vsS = sub.ExtVertices;
                        var esS = sub.ExtIndices;

                        // When asked, duplicate vertices are merged by repacking through a
                        // throwaway Geometry before transforming, so the appended part arrives
                        // with re-indexed triangles.
                        if (unifyDuplicateVertices)
                        {
                            var g = new Geometry("_", true);
                            g.RepackIndices(vsS, [.. esS]);
                            vsS = [.. g.Vertices];
                            esS = [.. g.Indices];
                        }

                        vs.AddRange(vsS.Select(v => v.Transform(ref mV, ref mN)));
                        es.AddRange(esS.Select(i => i + k));
                    }

                    //Extract all objects and add to mesh
                    var plas = await core.Platforms.Source.FromUIAsync();
                    foreach (var pla in plas)
                    {
                        // Supports, support platforms and carvings are placed with the visible
                        // world matrix of the platform's united mesh, while ExtractMesh uses each
                        // part's own VisibleWorld. A null united mesh throws at the VisibleWorld
                        // read.
                        var org = pla.UnitedMesh.Value!;
                        var mV = org.VisibleWorld;
                        if (_withSupports)
                        {
                            pla.SupportStructuresCones.Value?.ToLists(vs, es, mV);
                            pla.SupportStructuresCylinders.Value?.ToLists(vs, es, mV);
                            pla.SupportStructuresSpheres.Value?.ToLists(vs, es, mV);
                            foreach (var sub in pla.SupportPlatforms.Value) sub.ToLists(vs, es, mV);
                            foreach (var sub in pla.SupportPlatforms2.Value) sub.ToLists(vs, es, mV);
                            // Carvings that are negative volumes are left out, and only the others
                            // are added.
                            foreach (var sub in pla.Carvings.Value) if (sub is not INegativeVolume) sub.ToLists(vs, es, mV);
                            foreach (var sub in pla.Carvings2.Value) if (sub is not INegativeVolume) sub.ToLists(vs, es, mV);
                        }

                        // Text labels and plunger rings are added whether or not supports are
                        // requested.
                        ExtractMesh(pla.TextLabels.Value);
                        foreach (var sub in pla.PlungerRings.Value)
                        {
                            // Plunger rings have their duplicate vertices merged only when
                            // PrintStudioCore.Trix4AllMode() returns true.
                            bool unifyDuplicateVertices = PrintStudioCore.Trix4AllMode();
                            ExtractMesh(sub, unifyDuplicateVertices);
                        }

                    }
                    geometry.AppendMesh(vs, es);
                }

                // System.Numerics applies the left matrix first, so vertices are scaled by the
                // interactive scale vector and then rotated by −π/2 about Z before SnapToZero.
                geometry.Transform(Matrix4x4.CreateScale(core.GetInteractiveScaleVector()) * Matrix4x4.CreateRotationZ(-MathF.PI / 2));
                geometry.SnapToZero();

                // Merging creates two temporary core mesh objects, loads the geometry into one and
                // unions it into the other. The result replaces the geometry only when the union
                // reports Yes and mesh data comes back; otherwise the unmerged geometry is
                // exported.
                if (_mergeMeshes)
                {
                    var originalMeshH = await VisLib.Core.Tools.CreateObjectAsync(Dental.VisLibPP.Core.eDentalObject.Mesh, true);
                    var unifiedMeshH = await VisLib.Core.Tools.CreateObjectAsync(Dental.VisLibPP.Core.eDentalObject.Mesh, true);
                    await VisLib.Core.Tools.SetMesh(originalMeshH, geometry.ExportVerticesToCore(), geometry.ExportIndicesToCore(), true).WaitUntilFinished();
                    var res = await VisLib.Core.Tools.MeshUnion([originalMeshH], unifiedMeshH).WaitUntilFinishedAndGetResultEx();
                    if (res == Dental.Utils.Core.ETernary.Yes)
                    {
                        var unifiedMeshData = await VisLib.Core.Tools.GetMesh(unifiedMeshH).WaitUntilFinishedAndGetResultEx();
                        if (unifiedMeshData != null)
                        {
                            geometry = unifiedMeshData.AsGeometry();
                        }
                    }
                    // Both core objects are destroyed whether or not the union succeeded.
                    VisLib.Core.Tools.Destroy(unifiedMeshH, originalMeshH);
                }

                var fileName = Legacy.GetFileNameWithoutExtension(_outputFile.Name);
                // The enum member's name becomes the extension. For example, output file
                // "case1.stl" with variant Stl gives "case1.Stl".
                fileName = $"{fileName}.{_variant}";
                await core.ExportCoreAsync(_folder, geometry, fileName);

                // Uploading happens only when a host was given, through FtpAddress or the
                // constructor.
                if (_ftp != null) {
                    await UploadToFTPAsync();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and reported to the caller as a failed export.
                RunningLog.Instance.LogException(e);
                return false;
            }

            return true;
        } // ExportAsync(...)

        bool ConvertParameters(FileFormats.ExporterParameters parameters)
        {
            // All four keys must be present for the constructor values to be replaced; a partial
            // set replaces none of them.
            if (!parameters.TryGet("FormatVariant", out FormatVariant variant) ||
                !parameters.TryGet("OutputFolder", out LTSFolder folder) ||
                !parameters.TryGet("OutputFile", out LTSFile outputFile) ||
                !parameters.TryGet("WithSupports", out bool withSupps))
            {
                // The print studio hands every exporter IncludeMesh, IncludeSupports, Press, Print
                // and PrintFileName; FormatFactory built this exporter from that Print helper.
                return parameters.TryGet("Print", out PrintStudioCore.ExportHelper _);
            }

            _outputFile = outputFile;
            _folder = folder;
            _variant = variant;
            _withSupports = withSupps;

            // FtpAddress and MergeMeshes are optional, and when absent the previous values stay.
            // For a fresh exporter those are the constructor's host and false.
            if (parameters.TryGet("FtpAddress", out string ftp)) _ftp = ftp;
            if (parameters.TryGet("MergeMeshes", out bool mergeMeshes)) _mergeMeshes = mergeMeshes;

            return true;
        } // ConvertParameters(...)


        /// <summary>
        /// Sends the bytes of _outputFile to the host in _ftp under the same file name. Creating
        /// the request, reading the file and transferring each log any exception, show their own
        /// dialog (IDs 1, 2 and 3) and return false. A null output file returns false with no
        /// dialog.
        /// </summary>
        async Task<bool> UploadToFTPAsync()
        {
            if (_outputFile is null) return false;

            System.Net.FtpWebRequest request;
            try
            {
                request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create("ftp://" + _ftp + "/" + _outputFile.Name);
                request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                request = null;
            }

            if (request == null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFTPOpen", "PrintStudio_Message_FailedFTPOpen", new Dental.Utils.MVVM.DialogID(1));
                return false;
            }

            byte[] fileContents;
            try
            {
                fileContents = await DataStorage.ReadBinaryFileAsync(_outputFile, true);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);

                fileContents = null;
            }

            if (fileContents == null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFileOpen", "PrintStudio_Message_FailedFileOpen", new Dental.Utils.MVVM.DialogID(2));
                return false;
            }

            bool success = false;
            try
            {
                request.ContentLength = fileContents.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(fileContents, 0, fileContents.Length);
                }

                using var response = (System.Net.FtpWebResponse)await request.GetResponseAsync();
                // Only the ClosingData status (FTP reply 226) counts as success; any other status
                // is a failure.
                success = (response.StatusCode == System.Net.FtpStatusCode.ClosingData);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);

                success = false;
            }

            if (!success)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFTPOpen", "PrintStudio_Message_FailedFTPOpen", new Dental.Utils.MVVM.DialogID(3));
            }

            return success;
        } // UploadToFTPAsync()

        public async Task SliceVolumeAsync(PrintStudioPlatform pla, SingleRangeParameter slicePosition, decimal desiredStepZ, bool isAdvancedPreview = false)
        {

        }

        private LTSFile _outputFile;
        private LTSFolder _folder;
        /// <summary>
        /// A null host means no upload, and _mergeMeshes stays false unless MergeMeshes sets it.
        /// </summary>
        private string _ftp = null;
        private bool _withSupports;
        private bool _mergeMeshes = false;
        private FormatVariant _variant;

        /// <summary>
        /// Member names are used verbatim as the file extension in ExportAsync.
        /// </summary>
        public enum FormatVariant
        {
            Stl,
            Obj,
        }
    }
}
