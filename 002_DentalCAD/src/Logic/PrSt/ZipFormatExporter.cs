/*
 * Exports a print-studio job in a ZIP-based printer format. ConvertParameters reads the mesh,
 * support, press and print settings. ExportAsync(parameters) then slices the first platform into a
 * ZIP holding a thumbnail, one PNG per slice and a run.gcode program, may also write the merged
 * model geometry, and then runs the upload, press-program and cleanup steps in that order. The
 * fields filled by ConvertParameters are shared state read by every later step, and ExportAsync
 * may replace _print with a helper that points at a temporary file. The virtual steps let a
 * subclass change the output while the sequence stays the same.
 */
using CommunityToolkit.WinUI;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.Parameters;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Threading.Tasks;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.Logic.PrSt
{
    /// <summary>
    /// Holds its settings in mutable fields, so one instance carries the state of one export at a
    /// time; each call to ExportAsync(parameters) overwrites those fields before it uses them.
    /// </summary>
    public class ZipFormatExporter : IPrintStudioExporter
    {
        // mandatory parameters
        protected bool _withMesh; // parameter input check
        protected bool _withSupports; // parameter input check
        /// <summary>
        /// Press helper; ShowInformationDialog dereferences it without a null check to pick the
        /// success message, and ExportPressProgram writes the job card to its second destination
        /// file.
        /// </summary>
        protected PrintStudioCore.ExportHelper? _press; // parameter input check

        // optional parameters
        protected PrintStudioCore.ExportHelper? _print;
        /// <summary>
        /// Stored by ConvertParameters as the optional "PrintFileName" value, or null when that key
        /// is absent.
        /// </summary>
        protected string? _printFileName;

        /// <summary>
        /// The values given here are replaced whenever ConvertParameters succeeds, so they only
        /// matter to code that runs the steps without going through ExportAsync(parameters).
        /// </summary>
        public ZipFormatExporter(bool withMesh, bool withSupports, PrintStudioCore.ExportHelper? press, PrintStudioCore.ExportHelper? print)
        {
            _press = press;
            _print = print;
            _withMesh = withMesh;
            _withSupports = withSupports;
            // Starts as empty rather than null; ConvertParameters later sets it to null when the
            // key is missing.
            _printFileName = string.Empty;
        }

        /// <summary>
        /// Returns false before touching the ZIP if slicing fails, so no archive is opened for a
        /// platform that produced no volume. Slice images and the G-code all come from
        /// core._volume, which ComputeSlicedVolumeAsync fills.
        /// </summary>
        protected async Task<bool> ExportPlatformSliceDataAsync(PrintStudioPlatform platform, LTSFile zipFile, LTSFile? imageFile, JobCardXML jobCard)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            if (!await core.ComputeSlicedVolumeAsync(platform))
                return false;

            using var zipWriter = new DataStorage.SyncedZipWriteFile(zipFile);

            var zip = await zipWriter.GetPayloadAsync(); // zip is disposed by SyncedZipWriteFile
            // The thumbnail is optional; a null image file (CreateImageFile failed) simply leaves
            // thumbnail.png out of the archive.
            if (imageFile is not null)
            {
                ZipArchive zipa = zip.Item1;

                byte[] imageData = await DataStorage.ReadBinaryFileAsync(imageFile, true, false);
                WriteImageToZip(zipa, "thumbnail.png", imageData);
            }

            List<SoftwareImagePNG> planes = core._volume.Planes;
            // Slice files are numbered from 1, so the first plane becomes "1.png"; WritingAsync
            // uses SliceFileName(sliceNumber + 1) to refer to the same names.
            int sliceNumber = 1;

            foreach (var plane in planes)
            {
                WriteImageToZip(zip.Item1, SliceFileName(sliceNumber), plane.Data);
                ++sliceNumber;
            }
            // The G-code goes in last so that it can list every slice already written. On failure
            // the method returns without FlushAsync, so the payload is only disposed, not flushed.
            if (!await WritingAsync(platform, zipFile, zip, core._volume))
                return false;

            // By this point WritingAsync has returned and its StreamWriter has been disposed, so
            // the run.gcode text is already in its entry when the archive is flushed.
            await zipWriter.FlushAsync();

            return true;
        }

        /// <summary>
        /// Appends a renderer's vertices, moved into world space, to a shared vertex/index list
        /// pair, and rebases its indices so that they point at the newly added vertices. A null
        /// renderer is ignored.
        /// </summary>
        private static void AppendRendererMesh(RendererBase? sub, ref (List<Vertex> vs, List<int> es) mesh)
        {
            if (sub is null) return;

            var mV = sub.VisibleWorld;
            // Normals need their own matrix derived from the world matrix, passed alongside it to
            // Vertex.Transform.
            var mN = Vertex.GetNormalTransformation(mV);

            // Index offset: if the list already holds 100 vertices, the renderer's index 0 is
            // stored as 100, index 5 as 105, and so on.
            int n = mesh.vs.Count;

            mesh.vs.AddRange(sub.ExtVertices.Select(v => v.Transform(ref mV, ref mN)));
            mesh.es.AddRange(sub.ExtIndices.Select(i => i + n));
        }

        private void WriteImageToZip(ZipArchive zip, string name, byte[] image)
        {
            var entry = zip.CreateEntry(name);
            // Disposing the entry stream finishes that entry before the next CreateEntry call on
            // the same archive.
            using (Stream zo = entry.Open())
            {
                zo.Write(image, 0, image.Length);
            }
        }

        /// <summary>
        /// Writes the platform geometry to dstFolder through core.ExportCoreAsync. Any exception is
        /// logged and swallowed, so the caller cannot tell whether the geometry file was written.
        /// </summary>
        private async Task ExportAsync(LTSFolder dstFolder, bool withSupports)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            // Falls back to the manager project file name when no project is open or its name is
            // empty, so the resource-formatted output name always has a value.
            string? prjName = App.Current.ProjectFile.Value?.Name.Value;
            if (string.IsNullOrEmpty(prjName))
                prjName = Constants.MANAGER_PROJECT_FILE_NAME;

            try
            {
                string fname = Resources.GetString("PrintStudio_OutputGeometryFileName", prjName);

                // Starts from the core's united mesh; the late-merge branch then adds per-platform
                // parts to the same Geometry.
                Geometry geo = new(core.UnitedMesh, false);

                // When late merge is on, supports, carvings, labels and plunger rings are
                // collected from every platform into one vertex/index list and appended to the
                // geometry in a single AppendMesh call.
                if (core.LatePlatformMerge.Value)
                {
                    (List<Vertex> vs, List<int> es) model = (new List<Vertex>(), new List<int>());
                    var platforms = await core.Platforms.Source.FromUIAsync();
                    foreach (var pla in platforms)
                    {
                        var vm = pla.UnitedMesh.Value;
                        var mVm = vm.VisibleWorld;
                        // Support structures and carvings are only included when withSupports is
                        // set. Text labels and plunger rings below are added in both cases.
                        if (withSupports)
                        {
                            // Support parts are placed with the platform mesh's VisibleWorld
                            // matrix, whereas AppendRendererMesh uses each renderer's own
                            // VisibleWorld.
                            pla.SupportStructuresCones.Value?.ToLists(model.vs, model.es, mVm);
                            pla.SupportStructuresCylinders.Value?.ToLists(model.vs, model.es, mVm);
                            pla.SupportStructuresSpheres.Value?.ToLists(model.vs, model.es, mVm);
                            foreach (var rsp in pla.SupportPlatforms.Value)
                            {
                                rsp.ToLists(model.vs, model.es, mVm);
                            }
                            foreach (var rsp in pla.SupportPlatforms2.Value)
                            {
                                rsp.ToLists(model.vs, model.es, mVm);
                            }

                            foreach (IInstancedRenderer c in pla.Carvings.Value)
                            {
                                // Carvings marked as negative volumes are skipped, so only the
                                // positive carvings end up in the exported mesh.
                                if (c is INegativeVolume) continue;
                                c.ToLists(model.vs, model.es, mVm);
                            }
                            foreach (IGeometryShaderRenderer c in pla.Carvings2.Value)
                            {
                                if (c is INegativeVolume) continue;
                                c.ToLists(model.vs, model.es, mVm);
                            }
                        }

                        AppendRendererMesh(pla.TextLabels.Value, ref model);
                        foreach (CorelessMeshRenderer r in pla.PlungerRings.Value)
                            AppendRendererMesh(r, ref model);
                    }
                    geo.AppendMesh(model.vs, model.es);
                }

                // With System.Numerics row-vector order, the scale is applied first and the -90°
                // rotation about Z second.
                geo.Transform(Matrix4x4.CreateScale(core.GetInteractiveScaleVector())
                    * Matrix4x4.CreateRotationZ(-MathF.PI / 2.0f));
                // Runs after the transform so that snapping acts on the final scaled and rotated
                // coordinates.
                geo.SnapToZero();

                var fn = fname;

                await core.ExportCoreAsync(dstFolder, geo, fn);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Removes the intermediate files of non-USB targets once the upload and press steps have
        /// finished: the print file and both press files. A USB output is left on the chosen
        /// medium. Always reports success.
        /// </summary>
        protected virtual async Task<bool> PerformPostPrintOperations(LTSFile imageFile, JobCardXML jobCard)
        {
            // A null _print yields a null target, which compares unequal to USB, but the
            // DestinationFile1 check then fails, so nothing is deleted.
            if (_print?.Target != PrintStudioCore.EExportTarget.USB && _print?.DestinationFile1 is not null)
            {
                await DataStorage.TryDeleteAsync(_print.DestinationFile1, StorageDeleteOption.Default);
            }
            if (_press?.Target != PrintStudioCore.EExportTarget.USB && _press?.DestinationFile1 is not null)
            {
                await DataStorage.TryDeleteAsync(_press.DestinationFile1, StorageDeleteOption.Default);
            }
            if (_press?.Target != PrintStudioCore.EExportTarget.USB && _press?.DestinationFile2 is not null)
            {
                await DataStorage.TryDeleteAsync(_press.DestinationFile2, StorageDeleteOption.Default);
            }
            return true;
        }

        /// <summary>
        /// Writes the job card as XML to the press helper's second destination file when one is
        /// set; with no such file it does nothing and still returns true.
        /// </summary>
        protected virtual async Task<bool> ExportPressProgram(JobCardXML jobCard)
        {
            // Write card to file
            if (_press?.DestinationFile2 is not null)
            {
                LTSFile cardFile = _press.DestinationFile2;
                using var jDst = new DataStorage.SyncedWriteFile(cardFile);
                await jDst.WriteXMLAsync(jobCard);
            }
            return true;
        }

        /// <summary>
        /// Parameter description
        /// IncludeMesh = true,                                     // in  : Bool
        /// IncludeSupports = true,                                 // in  : Bool
        /// Press = new PrintStudioCore.ExportHelper()              // in  : ExportHelper
        /// Print = new PrintStudioCore.ExportHelper()              // in  : ExportHelper
        /// PrintFileName = string.                                 // in  : string
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async Task<bool> ExportAsync(FileFormats.ExporterParameters parameters)
        {
            // Convert parameters
            if (!ConvertParameters(parameters))
                return false;

            // Local usable Variables
            PrintStudioCore core = PrintStudioCore.Instance;
            // Stays true in the mode without slicing, so that mode proceeds straight to the
            // upload, press and cleanup chain below.
            bool success = true;

            try
            {
                using var region = new RegionByResource("Message_PS_ProcessExporting", false); // do not create job region, so part of export message dialog
                using ProgressRegion progress = new(-1);

                // Create job card, perform export and post image/id to press
                JobCardXML jobCard = new();
                // May be null; later steps tolerate a missing thumbnail, and it is deleted at the
                // end only if it exists.
                LTSFile? imageFile = await CreateImageFile(core);

                // In this mode no slicing happens here. Only the later upload, press and cleanup
                // steps run. A USB (file) target is sliced into the chosen file itself.
                if (!PrintStudioCore.Trix4AllMode())
                {
                    // For non-USB print targets the sliced output is first written to a temporary
                    // file with a unique name, built from the sanitized project name plus
                    // core.PrintOutputExtension. A USB target keeps its user-chosen destination.
                    if (_print is not null && _print.Target != PrintStudioCore.EExportTarget.USB)
                    {
                        string? prjName = DataStorage.Sanitize(App.Current.ProjectFile.Value.Name.Value);
                        LTSFolder tempStorageFolder = await DataStorage.TemporaryFolder.GetLTSAsync();
                        LTSFile destinationFile = await tempStorageFolder.CreateFileAsync(prjName + core.PrintOutputExtension, CreationCollisionOption.GenerateUniqueName);
                        // Replaces the helper rather than mutating it: target, second file and FTP
                        // stay the same, while the first file and the folder now point at the
                        // temporary location. The upload and cleanup steps then act on that temp
                        // file.
                        _print = new(_print!.Target, destinationFile, _print!.DestinationFile2, tempStorageFolder, _print!.FTP);
                    }

                    var platforms = core.Platforms.ToArray();

                    if (_print?.DestinationFile1 is not null)
                    {
                        // Only the first platform is sliced into the print file.
                        if (!await ExportPlatformSliceDataAsync(platforms[0], _print!.DestinationFile1, imageFile, jobCard))
                        {
                            // No failure dialog is shown while the stop screen is active.
                            if (!VisLibPP.Application3D.D3DApp.StopScreenActivated)
                            {
                                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedExport", "PrintStudio_Message_FailedExport", new DialogID(1));
                            }
                            // A slicing failure does not stop the mesh export below, but it does
                            // skip every step after this block.
                            success = false;
                        }

                        // Mesh export depends on a print destination file existing, because it is
                        // nested inside that check.
                        if (_withMesh)
                        {
                            // A USB export writes the geometry next to the print file. Otherwise
                            // it goes into an "STL" subfolder of the project folder, created or
                            // reused, and is skipped when no project folder is available.
                            if (_print!.Target == PrintStudioCore.EExportTarget.USB)
                            {
                                if (_print!.DestinationFolder is not null)
                                    await ExportAsync(_print!.DestinationFolder, _withSupports);

                            }
                            else
                            {
                                LTSFolder? modelFolder = App.Current.ProjectFile.Value?.LazyFolder.Value;
                                if (modelFolder is not null)
                                {
                                    modelFolder = await modelFolder.CreateFolderAsync("STL", CreationCollisionOption.OpenIfExists);
                                }

                                if (modelFolder is not null)
                                    await ExportAsync(modelFolder, _withSupports);
                            }
                        }
                    }
                }

                // This will upload to FTP and so on..
                if (success)
                {
                    // Steps run in a fixed order and each runs only if every earlier one
                    // succeeded: upload print result, write press program, clean up, then show the
                    // success dialog.
                    success = await ExportPrintResult(jobCard);
                }

                if (success)
                {
                    success = await ExportPressProgram(jobCard);
                }

                if (success)
                {
                    // Runs only after the press program has been written, because the base cleanup
                    // deletes the press destination files.
                    success = await PerformPostPrintOperations(imageFile!, jobCard);
                }

                if (success)
                    await ShowInformationDialog();

                // The thumbnail is removed whether or not the export succeeded, but not when an
                // exception skips to the catch block.
                if (imageFile is not null)
                    await DataStorage.TryDeleteAsync(imageFile, StorageDeleteOption.Default);
            }
            catch (Exception ex)
            {
                // Any unexpected failure is logged and reported as false instead of propagating to
                // the caller.
                RunningLog.Instance.LogException(ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Renders core.Image into the local folder as a PNG and returns the resulting file. Each
        /// failure (folder lookup, writing, reopening) is logged and yields null instead of an
        /// exception.
        /// </summary>
        private static async Task<LTSFile?> CreateImageFile(PrintStudioCore core)
        {
            try
            {
                LTSFolder imgFolder = await DataStorage.LocalFolder.GetLTSAsync();
                // A fixed name, so each export writes to the same local file path.
                string imgFile = "thumbnail-all.png";
                try
                {
                    await ImageFormats.Instance.WriteBGRAImageAsync(core.Image!.Value, imgFolder, imgFile, ignoreInvisibleAlpha: false);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    return null;
                }
                try
                {
                    var imageFile = await imgFolder.GetFileAsync(imgFile);
                    return imageFile;
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    return null;
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Parameter description
        /// IncludeMesh = true,                                     // in  : Bool
        /// IncludeSupports = true,                                 // in  : Bool
        /// Press = new PrintStudioCore.ExportHelper()              // in  : ExportHelper
        /// Print = new PrintStudioCore.ExportHelper()              // in  : ExportHelper
        /// PrintFileName = string.                                 // in  : string
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private bool ConvertParameters(FileFormats.ExporterParameters parameters)
        {
            // The three mandatory keys are checked with short-circuit evaluation. If any is
            // missing the method returns false before assigning anything, so the fields keep their
            // previous values.
            if (!parameters.TryGet("IncludeMesh", out bool MTemp) || !parameters.TryGet("IncludeSupports", out bool STemp) || !parameters.TryGet("Press", out PrintStudioCore.ExportHelper? PressTemp)) // mandatory
            {
                return false;
            }
            _withMesh = MTemp;
            _withSupports = STemp;
            _press = PressTemp;
            // Optional keys: a missing "Print" or "PrintFileName" sets the field to null, clearing
            // any value kept from an earlier call.
            _print = parameters.TryGet("Print", out PrintStudioCore.ExportHelper? Temp) ? Temp : null;
            _printFileName = parameters.TryGet("PrintFileName", out string? Temp2) ? Temp2 : null;

            return true;
        }

        /// <summary>
        /// Uploads the print file over FTP, but only for a Network target that has a destination
        /// file. Every other case returns true without doing anything.
        /// </summary>
        protected async Task<bool> UploadToFTPAsync(PrintStudioCore.ExportHelper print)
        {
            if (print?.DestinationFile1 is null) return true;
            if (print.Target != PrintStudioCore.EExportTarget.Network) return true;

            FtpWebRequest request;
            try
            {
                request = (FtpWebRequest)WebRequest.Create("ftp://" + print.FTP + "/" + print.DestinationFile1.Name);
                request.Method = WebRequestMethods.Ftp.UploadFile;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                request = null!;
            }
            // A failed request creation is turned into a null request so that the user sees the
            // FTP-open dialog (ID 1) instead of an exception.
            if (request is null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFTPOpen", "PrintStudio_Message_FailedFTPOpen", new DialogID(1));
                return false;
            }

            byte[]? fileContents;
            try
            {
                // The whole file is read into memory before any bytes are sent, so ContentLength
                // can be set from its length.
                fileContents = await DataStorage.ReadBinaryFileAsync(print.DestinationFile1, true, false);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                fileContents = null!;
            }
            if (fileContents is null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFileOpen", "PrintStudio_Message_FailedFileOpen", new DialogID(2));
                return false;
            }

            bool success = false;
            try
            {
                request.ContentLength = fileContents.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(fileContents, 0, fileContents.Length);
                }

                using FtpWebResponse response = (FtpWebResponse)await request.GetResponseAsync();
                // Only FTP status 226 (ClosingData, transfer complete) counts as success; any
                // other status code is treated like an exception.
                success = response.StatusCode == FtpStatusCode.ClosingData;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                success = false;
            }

            // Upload failures show the FTP dialog with ID 3, which sets them apart from
            // request-creation failures (ID 1) and file-read failures (ID 2).
            if (!success)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFTPOpen", "PrintStudio_Message_FailedFTPOpen", new DialogID(3));
                return false;
            }

            return success;
        }

        /// <summary>
        /// Export box content
        /// </summary>
        /// <param name="jobCard"></param>
        /// <returns></returns>
        protected virtual async Task<bool> ExportPrintResult(JobCardXML jobCard)
        {
            // With no print helper there is nothing to upload, and the chain continues.
            if (_print == null) return true;

            bool success = await UploadToFTPAsync(_print);

            return success;
        }

        private async Task ShowInformationDialog()
        {
            PrintStudioCore core = PrintStudioCore.Instance;

            // Rectangular mode uses one fixed third-party message. Otherwise the resource keys are
            // built from the press and print targets.
            if (core.Rectangular.Value)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_SuccessfulExport_Thirdparty", "PrintStudio_Message_SuccessfulExport_Thirdparty", new DialogID(1));
            }
            else
            {
                string p0 = "PrintStudio_Message_SuccessfulExport";
                string p1 = "PrintStudio_Title_SuccessfulExport";
                // The press suffix is _USB, _Circle or _No; Network falls to _No here, unlike for
                // print.
                switch (_press!.Target)
                {
                    case PrintStudioCore.EExportTarget.USB:
                        p0 += "_USB";
                        p1 += "_USB";
                        break;
                    case PrintStudioCore.EExportTarget.Circle:
                        p0 += "_Circle";
                        p1 += "_Circle";
                        break;
                    default:
                        p0 += "_No";
                        p1 += "_No";
                        break;
                }

                // A null print helper falls into the default branch. For example, press Circle
                // with print Network gives "PrintStudio_Message_SuccessfulExport_Circle_Network".
                switch (_print?.Target)
                {
                    case PrintStudioCore.EExportTarget.USB:
                        p0 += "_USB";
                        p1 += "_USB";
                        break;
                    case PrintStudioCore.EExportTarget.Network:
                        p0 += "_Network";
                        p1 += "_Network";
                        break;
                    case PrintStudioCore.EExportTarget.Circle:
                        p0 += "_Circle";
                        p1 += "_Circle";
                        break;
                    default: //EExportTarget.No
                        p0 += "_No";
                        p1 += "_No";
                        break;
                }

                // The title key p1 goes first and the message key p0 second.
                await MainViewModel.InformationDialogByResources(p1, p0, new DialogID(1));
            }
        }

        /// <summary>
        /// Writes run.gcode into the open archive: a header of printer settings, a start block, one
        /// block per slice and an end block. Layer settings are looked up per slice from the
        /// request's named layer ranges. Always returns true.
        /// </summary>
        protected virtual async Task<bool> WritingAsync(PrintStudioPlatform pla, LTSFile zipFile, Tuple<ZipArchive, LTSFile?, MemoryStream> zip, Dental.VisLibPP.Application3D.SlicingRequest request)
        {
            PrintStudioCore core = PrintStudioCore.Instance;

            var zo = zip.Item1.CreateEntry("run.gcode");
            using Stream s = zo.Open();
            using StreamWriter sw = new(s);

            // Parameters are scaled by 0.001 for the header, so a ZResolutionUM of 50 becomes a
            // layerHeight of 0.05.
            double layerHeight = core.ZResolutionUM * 0.001;
            // Resolution comes from the first slice image, so the volume must hold at least one
            // plane.
            int resolutionX = core._volume.Planes.FirstOrDefault()!.Width;
            int resolutionY = core._volume.Planes.FirstOrDefault()!.Height;

            // The "0" argument is the default text used when a parameter is missing.
            double normalExposureTime = core.GetFloatParameter("ModelExposureTime", "0") * 0.001;
            double bottomLayerExposureTime = core.GetFloatParameter("FirstExposureTime", "0") * 0.001;

            float normalDropSpeed = core.GetFloatParameter("ModelLiftSpeedDown", "0");
            double normalLayerLiftHeight = core.GetFloatParameter("ModelLiftDistancePreTearUp", "0") * 0.001;
            float normalLayerLiftSpeed = core.GetFloatParameter("ModelLiftSpeedPreTearUp", "0");
            int bottomLayerCount = core.GetIntParameter("FirstLayerRangeMax", "0");
            double bottomLayerLiftHeight = core.GetFloatParameter("FirstLiftDistancePreTearUp", "0") * 0.001;
            double bottomLightOffDelay = core.GetFloatParameter("FirstExposureTimeBefore", "0") * 0.001;
            double lightOffDelay = core.GetFloatParameter("ModelExposureTimeBefore", "0") * 0.001;

            float bottomLayerLiftSpeed = core.GetFloatParameter("FirstLiftSpeedPreTearUp", "0");

            string? jname = App.Current.ProjectFile.Value?.Name.Value;
            var fname = Resources.GetString("PrintStudio_OutputGeometryFileName", jname!);

            await sw.WriteAsync($";fileName:{fname} #0\n");
            await sw.WriteAsync(";machineType:default\n");
            await sw.WriteAsync(FormattableString.Invariant($";layerHeight:{layerHeight}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";resolutionX:{resolutionX}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";resolutionY:{resolutionY}\n"));
            // machineX is filled from the platform depth and machineY from its width.
            await sw.WriteAsync(FormattableString.Invariant($";machineX:{pla.Depth}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";machineY:{pla.Width}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";machineZ:{pla.Height}\n"));
            // projectType and mirror both follow MirrorAlongShortestAxis: true gives DLP_normal
            // with mirror 0, false gives LCD_mirror with mirror 1.
            await sw.WriteAsync(FormattableString.Invariant($";projectType:{(core.MirrorAlongShortestAxis() ? "DLP_normal" : "LCD_mirror")}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";normalExposureTime:{normalExposureTime}\n"));
            // The same value is written under two keys, bottomLay… and bottomLayer…; the bottom
            // layer count below does the same.
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayExposureTime:{bottomLayerExposureTime}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayerExposureTime:{bottomLayerExposureTime}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";normalDropSpeed:{normalDropSpeed}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";normalLayerLiftHeight:{normalLayerLiftHeight}\n"));
            await sw.WriteAsync(";zSlowUpDistance:0\n");
            await sw.WriteAsync(FormattableString.Invariant($";normalLayerLiftSpeed:{normalLayerLiftSpeed}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayCount:{bottomLayerCount}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayerCount:{bottomLayerCount}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";mirror:{(core.MirrorAlongShortestAxis() ? "0" : "1")}\n"));
            // totalLayer equals the number of planes, which is also the number of loop iterations
            // and of slice images in the archive.
            await sw.WriteAsync(FormattableString.Invariant($";totalLayer:{core._volume.Planes.Count}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayerLiftHeight:{bottomLayerLiftHeight}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLayerLiftSpeed:{bottomLayerLiftSpeed}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";bottomLightOffTime:{bottomLightOffDelay}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";lightOffTime:{lightOffDelay}\n"));
            await sw.WriteAsync(FormattableString.Invariant($";START_GCODE_BEGIN\n"));
            await sw.WriteAsync(FormattableString.Invariant($"G21;\n"));
            await sw.WriteAsync(FormattableString.Invariant($"G90;\n"));
            await sw.WriteAsync(FormattableString.Invariant($"M106 S0;\n"));
            await sw.WriteAsync(FormattableString.Invariant($"G28 Z0;\n\n"));
            await sw.WriteAsync(FormattableString.Invariant($";START_GCODE_END\n\n"));

            // Copied once into a list so that each slice's layer search does not re-enumerate
            // request.Layers.
            List<Dental.VisLibPP.Application3D.SlicingRequest.SlicingLayer> layers = request.Layers.ToList();
            decimal currPos = 0;

            // sliceNumber is 0-based and matches the layer ranges' StartSlice/EndSlice; the image
            // file name uses sliceNumber + 1.
            for (int sliceNumber = 0; sliceNumber < core._volume.Planes.Count; ++sliceNumber)
            {
                //Determine layer properties
                string? lName = layers.FirstOrDefault(layer => layer.StartSlice <= sliceNumber && sliceNumber <= layer.EndSlice)?.Name;
                // A slice outside every named range, or in a layer without a name, uses the
                // "Model" parameter set.
                if (string.IsNullOrEmpty(lName))
                    lName = "Model";

                // Keys are the layer name plus a suffix, e.g. "Model" + "Thickness". A thickness
                // of 50 gives 0.050, so currPos runs 0.05, 0.1, 0.15 …
                decimal thickness = core.GetIntParameter(lName + "Thickness", "0") * 0.001m;
                decimal liftDistance = core.GetDecimalParameter(lName + "LiftDistancePreTearUp", "0") * 0.001m;
                decimal liftSpeed = core.GetDecimalParameter(lName + "LiftSpeedPreTearUp", "0");
                decimal dropSpeed = core.GetDecimalParameter(lName + "LiftSpeedDown", "0");
                int exposure = core.GetIntParameter(lName + "ExposureTime", "0");
                int lightOff = core.GetIntParameter(lName + "ExposureTimeBefore", "0");
                int lightOn = core.GetIntParameter(lName + "ExposureTimeAfter", "0");

                // Advanced before writing, so the first layer is already at one layer thickness
                // above zero rather than at zero.
                currPos += thickness;

                await sw.WriteAsync(FormattableString.Invariant($";LAYER_START:{sliceNumber}\n"));
                // G29 prints the decimal without trailing zeros, so 0.050 appears as 0.05.
                await sw.WriteAsync(FormattableString.Invariant($";currPos:{currPos:G29}\n"));
                await sw.WriteAsync(FormattableString.Invariant($"M6054 \"{SliceFileName(sliceNumber + 1)}\";show Image\n")); // 0 is not display-able

                // Each layer lifts by liftDistance and then drops back to currPos. With currPos
                // 0.1 and a lift parameter of 5000 (5 after scaling) this writes Z5.1 and then
                // Z0.1.
                await sw.WriteAsync(FormattableString.Invariant($"G0 Z{currPos + liftDistance:G29} F{liftSpeed:G29};\n"));
                await sw.WriteAsync(FormattableString.Invariant($"G0 Z{currPos:G29} F{dropSpeed:G29};\n"));
                await sw.WriteAsync(FormattableString.Invariant($"G4 P{lightOff};\n")); // delay BEFORE light on

                await sw.WriteAsync("M106 S255;light on\n");
                await sw.WriteAsync(FormattableString.Invariant($"G4 P{exposure};\n")); // delay exposure time
                await sw.WriteAsync("M106 S0; light off\n");
                await sw.WriteAsync(FormattableString.Invariant($"G4 P{lightOn};\n\n"));  // delay AFTER light off
                await sw.WriteAsync(";LAYER_END\n\n");
            }

            // The end block turns the light off, raises Z to 150 and sends M18.
            await sw.WriteAsync(";END_GCODE_BEGIN\n");
            await sw.WriteAsync("M106 S0;\n");
            await sw.WriteAsync("G1 Z150 F25;\n");
            await sw.WriteAsync("M18;\n\n");
            await sw.WriteAsync(";END_GCODE_END\n");

            return true;
        }

        /// <summary>
        /// Must stay in step with both the names written into the ZIP and the M6054 lines in the
        /// G-code, since both call it.
        /// </summary>
        protected virtual string SliceFileName(int i) => $"{i}.png";

        /// <summary>
        /// Forwards slicing straight to the shared PrintStudioCore, with no extra state kept here.
        /// </summary>
        public async Task SliceVolumeAsync(PrintStudioPlatform pla, SingleRangeParameter slicePosition, decimal desiredStepZ, bool isAdvancedPreview = false)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            await core.SliceVolumeAsync(pla, slicePosition, desiredStepZ, isAdvancedPreview);
        }
    }
}
