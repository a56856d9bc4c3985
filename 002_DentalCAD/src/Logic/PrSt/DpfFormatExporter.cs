/*
 * Packages each print platform as a zip and can also send the job to the Circle service.
 * WritingAsync adds a printsettings.json entry that holds machine parameters for each layer.
 * ExportPressProgram adds one PlatformXML per platform to the job card, and when the press target
 * is Circle it redirects the press output to a temporary "trix" file. When the brand enables the
 * cloud service, PerformPostPrintOperations builds .dcf/.dwf files from the material's CW program
 * templates, then uploads the print files, the DDS program list and the job card. These methods
 * share the base's _print, _press and _printFileName and the PrintStudioCore.Instance singleton,
 * and each one ends by calling its ZipFormatExporter base.
 */
using Dental.CAD.LibraryReaders.Items;
using Dental.CAD.Managing;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.VisLib;
using Dental.VisLib.Managing;
using Dental.VisLibPP.Application3D;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Core;

namespace Dental.CAD.Logic.PrSt
{
    public class DpfFormatExporter : ZipFormatExporter
    {
        /// <summary>
        /// Passes the mesh and support flags and both export helpers to the base, which keeps them
        /// as _press and _print for the overrides below.
        /// </summary>
        public DpfFormatExporter(bool withMesh, bool withSupports, PrintStudioCore.ExportHelper press, PrintStudioCore.ExportHelper print)
            : base(withMesh, withSupports, press, print)
        {
        }
        
        /// <summary>
        /// Picks the CW program whose library folder is named after the current material ID and
        /// fills its dcf.xml and dwf.xml templates with the project name and a Base64 thumbnail. It
        /// adds the written files to print.AdditionalFiles, so they must exist before
        /// UploadToCircleAsync runs.
        /// </summary>
        private async Task GenerateCWAsync(PrintStudioCore.ExportHelper print, LTSFile imageFile)
        {
            if (_print == null) return;
    
            var cwslpl = CWProgramsLPL.Instance;
            // Items is read only after the library has loaded, and LoadOnceAsync keeps repeated
            // exports from reloading it.
            await cwslpl.LoadOnceAsync();
    
            var materialID = PrintStudioCore.Instance.GetMaterialID();
            CWProgram selection = null;
            foreach (var c in await cwslpl.Items.FromUIAsync())
            {
                var f = c.LibraryFolder;
                if (f == null) continue;
                // The match ignores case, so material ID 12 selects a folder named "12". The loop
                // does not break, so if several folders match, the last one wins.
                if (!string.Equals(f.Name, materialID.ToString(), StringComparison.OrdinalIgnoreCase)) continue;
                selection = c;
            }
            
            // If no CW program matches the material, no files are added and no message is shown.
            if (selection != null)
            {
                var fld = await DataStorage.TemporaryFolder.GetLTSAsync();
                var image64 = string.Empty;
                var imageContent = await DataStorage.ReadAsBinaryRawAsync(imageFile);
                // A missing or empty image leaves image64 empty, and then the $$Thumbnail$$
                // placeholder stays in the output text.
                if (imageContent is { Length: > 0 })
                {
                    image64 = Convert.ToBase64String(imageContent);
                }
                // The sanitized project name is used both as the file name and as the $$Project$$
                // replacement.
                var projectName = DataStorage.Sanitize(App.Current.ProjectFile.Value.Name.Value);
                
                // Each template has its own try block, so a failure with dcf.xml is only logged
                // and does not stop dwf.xml from being produced.
                try
                {
                    var file = await selection.LibraryFolder.TryGetFileAsync("dcf.xml");
                    if (file != null)
                    {
                        var str = await DataStorage.ReadAsTextRawAsync(file, UnicodeEncoding.Utf8);
                        if (!string.IsNullOrEmpty(projectName)) str = str.Replace("$$Project$$", projectName, StringComparison.Ordinal);
                        if (!string.IsNullOrEmpty(image64)) str = str.Replace("$$Thumbnail$$", image64, StringComparison.Ordinal);
                        await DataStorage.WriteFileAsync(fld, $"{projectName}.dcf", str, UnicodeEncoding.Utf8);
                        // The written file is fetched again by name because print.AdditionalFiles
                        // holds LTSFile handles, not paths.
                        var f = await fld.TryGetFileAsync($"{projectName}.dcf");
                        if (f != null) print.AdditionalFiles.Add(f);
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
                
                try
                {
                    // Same steps as above, for the dwf.xml template and a .dwf output file.
                    var file = await selection.LibraryFolder.TryGetFileAsync("dwf.xml");
                    if (file != null)
                    {
                        var str = await DataStorage.ReadAsTextRawAsync(file, UnicodeEncoding.Utf8);
                        if (!string.IsNullOrEmpty(projectName)) str = str.Replace("$$Project$$", projectName, StringComparison.Ordinal);
                        if (!string.IsNullOrEmpty(image64)) str = str.Replace("$$Thumbnail$$", image64, StringComparison.Ordinal);
                        await DataStorage.WriteFileAsync(fld, $"{projectName}.dwf", str, UnicodeEncoding.Utf8);
                        var f = await fld.TryGetFileAsync($"{projectName}.dwf");
                        if (f != null) print.AdditionalFiles.Add(f);
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            }
        }

        /// <summary>
        /// Steps, in order: upload the print file and its extra files, get the DDS program list,
        /// add one program per platform, get the job card, add the platforms, then save both to USB
        /// or upload both to Circle. The method stops at the first failure, shows a dialog for it
        /// and returns false.
        /// </summary>
        private async Task<bool> UploadToCircleAsync(PrintStudioCore.ExportHelper press, PrintStudioCore.ExportHelper print, JobCardXML jobCard)
        {
            var core = PrintStudioCore.Instance;
            var isOnline = true;

            var success = true;

            if (print != null && print.Target == PrintStudioCore.EExportTarget.Circle && isOnline)
            {
                // DestinationFile1 is uploaded before the extra files. UploadFileToCircleAsync
                // shows its own dialog, so this method just returns false here.
                if (!await UploadFileToCircleAsync(print.DestinationFile1, CircleAccess.TrixDPFPath)) return false;

                foreach (var f in print.AdditionalFiles)
                {
                    if (!await UploadFileToCircleAsync(f, CircleAccess.TrixDPFPath)) return false;
                }
            }

            DDSModel xdds = null;

            try
            {
                // The DDS list is downloaded only when the print or the press target is Circle.
                if (((print != null && print.Target == PrintStudioCore.EExportTarget.Circle) || (press != null && press.Target == PrintStudioCore.EExportTarget.Circle)) && isOnline)
                {
                    xdds = await CircleData<List<DDSProgramModel>>.DownloadFile<DDSModel>(new DDSModel(), CircleAccess.TrixDDSPath, true);
                    isOnline = true;
                }
            }
            catch (Exception e)
            {
                // A failed download clears isOnline. Later steps then use local data and do not
                // upload anything back.
                RunningLog.Instance.LogException(e);
                isOnline = false;
            }

            // The fallback is trix.dds from the "library" folder of an installed optional package.
            // isOnline is set false so this local copy is only ever saved, never uploaded.
            if (xdds == null)
            {
                var package = await OptionalPackages.GetInstalledLocationAsync("RALTAREN.Libraries.Platforms");
                if (package != null) package = await package.GetFolderAsync("library");
                if (package != null)
                {
                    xdds = await CircleData<List<DDSProgramModel>>.LoadAsync<DDSModel>(package, "trix.dds");
                    isOnline = false;
                }
            }

            // Neither the server nor the package supplied a DDS list, so there is nothing to add
            // programs to.
            if (xdds == null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedDownload", "PrintStudio_Message_FailedDownload", new Dental.Utils.MVVM.DialogID(1));
                return false;
            }

            // Each platform adds one program, named with FormatPressFileName. A platform without a
            // press program contributes an empty string instead of null.
            foreach (var platform in core.Platforms)
            {
                var pressProgram = platform.ActualPressProgram.Value ?? string.Empty;
                var pressName = PrintStudioCore.FormatPressFileName(_print, _printFileName, platform);

                xdds.AddProgram(new DDSProgramModel(pressName, pressProgram));
            }

            var xjc = new CircleJobCard();

            try
            {
                if (((print != null && print.Target == PrintStudioCore.EExportTarget.Circle) || (press != null && press.Target == PrintStudioCore.EExportTarget.Circle)) && isOnline)
                {
                    // The job card is downloaded under the same condition as the DDS list. A
                    // failure resets xjc to null and clears isOnline.
                    xjc = await CircleData<JobCardXML>.DownloadFile<CircleJobCard>(xjc, CircleAccess.TrixJCPath, true);
                    isOnline = true;
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                xjc = null;
                isOnline = false;
            }

            // Whatever the download gave, the job card is never null from here on, because a
            // failed download is replaced with a fresh, empty CircleJobCard.
            if (xjc == null) xjc = new CircleJobCard();

            if (xjc == null)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedCreate", "PrintStudio_Message_FailedCreate", new Dental.Utils.MVVM.DialogID(2));
                return false;
            }

            // jobCard.Platforms was filled earlier by ExportPressProgram, one PlatformXML per
            // platform.
            xjc.Data.Platforms.AddRange(jobCard.Platforms);

            // For USB, the DDS list is written under DestinationFile1's name and the job card
            // under DestinationFile2's name, both in DestinationFolder. ExportPressProgram set
            // those names.
            if (press.Target == PrintStudioCore.EExportTarget.USB)
            {
                try
                {
                    await xdds.SaveAsync(press.DestinationFolder, press.DestinationFile1.Name);
                    await xjc.SaveAsync(press.DestinationFolder, press.DestinationFile2.Name);
                    success = true;
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    success = false;
                }

                if (!success)
                {
                    await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFileOpen", "PrintStudio_Message_FailedFileOpen", new Dental.Utils.MVVM.DialogID(3));
                    return false;
                }
            }

            // Uploads only when both documents came from the server in this run. The DDS list goes
            // first, and each failure uses its own dialog ID (4 or 5).
            if (isOnline && press.Target == PrintStudioCore.EExportTarget.Circle)
            {
                try
                {
                    success = await xdds.UploadTextAsync();
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    success = false;
                }

                if (!success)
                {
                    await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedUpload", "PrintStudio_Message_FailedUpload", new Dental.Utils.MVVM.DialogID(4));
                    return false;
                }

                try
                {
                    success = await xjc.UploadTextAsync();
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    success = false;
                }

                if (!success)
                {
                    await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedUpload", "PrintStudio_Message_FailedUpload", new Dental.Utils.MVVM.DialogID(5));
                    return false;
                }
            }

            return success;
        }

        /// <summary>
        /// Creates the remote entry, reads the local file, then uploads its bytes. Each step that
        /// fails logs its error, shows a dialog with its own ID (6, 7 or 8) and returns false.
        /// </summary>
        public static async Task<bool> UploadFileToCircleAsync(LTSFile f, string filePath)
        {
            var xdpf = new CircleDPF();

            var success = false;
            
            try
            {
                // filePath and f.Name are joined with no separator, so the caller's path must end
                // with whatever separator the server expects.
                success = await xdpf.CreateOnServer(filePath + f.Name, false);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                success = false;
            }

            if (!success)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedCreate", "PrintStudio_Message_FailedCreate", new Dental.Utils.MVVM.DialogID(6));
                return success;
            }

            byte[] content = null;

            try
            {
                content = await DataStorage.ReadBinaryFileAsync(f, true, false);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                content = null;
            }

            // An empty file counts as a failure, the same as a file that could not be read.
            success = content != null && content.Length > 0;

            if (!success)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedFileOpen", "PrintStudio_Message_FailedFileOpen", new Dental.Utils.MVVM.DialogID(7));
                return success;
            }

            xdpf.Data = content;

            try
            {
                success = await xdpf.UploadAsync();
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                success = false;
            }

            if (!success)
            {
                await MainViewModel.InformationDialogByResources("PrintStudio_Title_FailedUpload", "PrintStudio_Message_FailedUpload", new Dental.Utils.MVVM.DialogID(8));
                return success;
            }
            return success;
        }

        /// <summary>
        /// Builds one layer description by reading parameters named prefix plus a fixed suffix. For
        /// example, prefix "Model" reads "ModelTemperature" and "ModelExposureTime". orPrefix
        /// changes only the layer name. range replaces the RangeMin/RangeMax lookups, and the or*
        /// arguments replace the exposure, thickness and light lookups. Values that stay null are
        /// left out of the JSON by WritingAsync.
        /// </summary>
        private PrintStudioCore.LayerObject LayerSettingsObject(string prefix, Tuple<int, int> range, string orPrefix = null, int? orExposureTime = null, int? orThickness = null, int? orLight = null)
        {
            var core = PrintStudioCore.Instance;
            var jl = new PrintStudioCore.LayerObject()
            {
                name = (orPrefix ?? prefix) + "Layer",
                min_range = range?.Item1 ?? core.GetNullableIntParameter(prefix + "LayerRangeMin"),
                max_range = range?.Item2 ?? core.GetNullableIntParameter(prefix + "LayerRangeMax"),
                temperature = core.GetNullableFloatParameter(prefix + "Temperature"),
                min_liquid = core.GetNullableFloatParameter(prefix + "MinLiquid"),
                max_liquid = core.GetNullableFloatParameter(prefix + "MaxLiquid"),
                table_acc_right = core.GetNullableIntParameter(prefix + "TableAccRight"),
                table_dec_right = core.GetNullableIntParameter(prefix + "TableDecRight"),
                table_speed_right = core.GetNullableIntParameter(prefix + "TableSpeedRight"),
                table_acc_left = core.GetNullableIntParameter(prefix + "TableAccLeft"),
                table_dec_left = core.GetNullableIntParameter(prefix + "TableDecLeft"),
                table_speed_left = core.GetNullableIntParameter(prefix + "TableSpeedLeft"),
                table_distance = core.GetNullableFloatParameter(prefix + "TableDistance"),
                lift_acc_pre_tearup = core.GetNullableIntParameter(prefix + "LiftAccPreTearUp"),
                lift_dec_pre_tearup = core.GetNullableIntParameter(prefix + "LiftDecPreTearUp"),
                lift_speed_pre_tearup = core.GetNullableIntParameter(prefix + "LiftSpeedPreTearUp"),
                lift_distance_pre_tearup = core.GetNullableFloatParameter(prefix + "LiftDistancePreTearUp"),
                lift_acc_tearup = core.GetNullableIntParameter(prefix + "LiftAccTearUp"),
                lift_dec_tearup = core.GetNullableIntParameter(prefix + "LiftDecTearUp"),
                lift_speed_tearup = core.GetNullableIntParameter(prefix + "LiftSpeedTearUp"),
                lift_distance_tearup = core.GetNullableFloatParameter(prefix + "LiftDistanceTearUp"),
                lift_acc_post_tearup = core.GetNullableIntParameter(prefix + "LiftAccPostTearUp"),
                lift_dec_post_tearup = core.GetNullableIntParameter(prefix + "LiftDecPostTearUp"),
                lift_speed_post_tearup = core.GetNullableIntParameter(prefix + "LiftSpeedPostTearUp"),
                lift_distance_post_tearup = core.GetNullableFloatParameter(prefix + "LiftDistancePostTearUp"),
                lift_acc_down = core.GetNullableIntParameter(prefix + "LiftAccDown"),
                lift_dec_down = core.GetNullableIntParameter(prefix + "LiftDecDown"),
                lift_speed_down = core.GetNullableIntParameter(prefix + "LiftSpeedDown"),
                exposure_time = orExposureTime ?? core.GetNullableIntParameter(prefix + "ExposureTime"),
                wait_time_before = core.GetNullableIntParameter(prefix + "ExposureTimeBefore"),
                wait_time_after = core.GetNullableIntParameter(prefix + "ExposureTimeAfter"),
                thickness = orThickness ?? core.GetNullableIntParameter(prefix + "Thickness"),
                light = orLight ?? core.GetNullableIntParameter(prefix + "LightIntensity"),
                exec_time = core.GetNullableIntParameter(prefix + "ExecTime"),
                scale = core.GetNullableIntParameter(prefix + "Scale"),
            };
            
            return jl;
        }

        /// <summary>
        /// Writes printsettings.json into this platform's zip. Layers come in this order: one per
        /// request.LayerPrefixes entry, then an optional "FastLayer". The file returns true, and
        /// does not catch errors from writing.
        /// </summary>
        protected override async Task<bool> WritingAsync(PrintStudioPlatform pla, LTSFile zipFile, Tuple<ZipArchive, LTSFile, MemoryStream> zip, SlicingRequest request)
        {
            var core = PrintStudioCore.Instance;
        
            var entry = zip.Item1.CreateEntry("printsettings.json");
            using (var entryStream = entry.Open())
            {
                var materialID = core.GetMaterialID();
                
                // count is the number of slicing planes, and material is the numeric ID that
                // GenerateCWAsync also uses to pick a folder.
                var obj = new
                {
                    file_name = Legacy.GetFileNameWithoutExtension(zipFile.Name),
                    count = core._volume.Planes.Count,
                    material = materialID,
                    material_name = core.PrintingMaterialShortName.Value,
                    resin_name = core.GetPrintingMaterial()?.DisplayName ?? string.Empty,
                    layers = new List<PrintStudioCore.LayerObject>()
                };
                
                // Each prefix becomes a layer named prefix + "Layer", with its range read from
                // parameters because no range is passed.
                var layerPrefixes = request.LayerPrefixes.ToList();
                foreach (var lp in layerPrefixes)
                {
                    obj.layers.Add(LayerSettingsObject(lp, null));
                }

                // Scans the probe for rising edges, where a zero is followed by a positive value.
                // At the second edge, EmptyLayer's range becomes index to index + 2. For example,
                // probe [0,3,0,0,5] has edges at 1 and 4, so the range is 4..6. Later edges change
                // nothing. The step has an effect only if "Empty" was one of the layer prefixes.
                if (core._volume.ProbePos.HasValue)
                {
                    var probe = core._volume.GetProbe();
                    if (probe.Any())
                    {
                        var interval = 0;
                        var prev = probe[0];
                        for (var index = 1; index < probe.Length; index++)
                        {
                            var value = probe[index];
                            if (prev == 0 && value > 0)
                            {
                                if (++interval == 2)
                                {
                                    var l = obj.layers.FirstOrDefault(b => string.Equals(b.name, "EmptyLayer", StringComparison.OrdinalIgnoreCase));
                                    if (l != null)
                                    {
                                        l.min_range = index;
                                        l.max_range = index + 2;
                                    }
                                }
                            }
                            prev = value;
                        }
                    }
                }

                // The fast layer is added only when both the start and end numbers of the fast
                // section are set.
                var shrunkS = request.FastLayer?.NumberS;
                var shrunkE = request.FastLayer?.NumberE;

                if (shrunkS != null && shrunkE != null)
                {
                    // A nonzero NinthLayerRangeMin selects the "Ninth" parameters, changing only
                    // the thickness to 200. Otherwise the "Model" parameters are used with
                    // exposure 5000, thickness 200 and light 100. Both cases produce a layer named
                    // "FastLayer" that spans shrunkS..shrunkE.
                    var min_range_sfl = core.HasParameter(@"NinthLayerRangeMin") ? core.GetIntParameter(@"NinthLayerRangeMin", @"0") : 0;
                    var useSubsti = min_range_sfl != 0;

                    if (!useSubsti)
                        obj.layers.Add(LayerSettingsObject("Model", new Tuple<int, int>(shrunkS.Value, shrunkE.Value), "Fast", 5000, 200, 100));
                    else
                        obj.layers.Add(LayerSettingsObject("Ninth", new Tuple<int, int>(shrunkS.Value, shrunkE.Value), "Fast", null, 200, null));
                }
                    
                // Disposing the writer flushes the JSON and closes the entry stream before the
                // base works on the archive further.
                using (var w = new StreamWriter(entryStream))
                {
                    // Ignoring nulls means a parameter that is not set is left out entirely,
                    // instead of being written as null.
                    await w.WriteAsync(JsonConvert.SerializeObject(obj, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
                }
            }

            return true;
        }

        /// <summary>
        /// The cloud steps run only when the brand config enables PrintCloudService. The CW files
        /// are generated first so they are in AdditionalFiles when the upload starts. If the print
        /// target is Skip or Trix4All mode is on, null is passed for print, so only the DDS list
        /// and job card are handled. The base is called whatever the upload returns.
        /// </summary>
        protected override async Task<bool> PerformPostPrintOperations(LTSFile imageFile, JobCardXML jobCard)
        {
            if (BrandConfig.GetBrandConfigBooleanValue(@"PrintCloudService"))
            {
                if (_print.Target != PrintStudioCore.EExportTarget.Skip && PrintStudioCore.Trix4AllMode() == false) await GenerateCWAsync(_print, imageFile);
                var success = await UploadToCircleAsync(_press, _print.Target != PrintStudioCore.EExportTarget.Skip && PrintStudioCore.Trix4AllMode() == false ? _print : null, jobCard);
            }

            return await base.PerformPostPrintOperations(imageFile, jobCard);
        }

        protected override async Task<bool> ExportPressProgram(JobCardXML jobCard)
        {
            var core = PrintStudioCore.Instance;

            // For Circle, the press output goes to a temporary file named "trix" plus
            // PressOutputExtension, which replaces DestinationFile1.
            if (_press.Target == PrintStudioCore.EExportTarget.Circle)
            {
                var fileName = @"trix";
                var folder = await DataStorage.TemporaryFolder.GetLTSAsync();
                var file = await folder.CreateFileAsync($@"{fileName}{core.PressOutputExtension}");
                _press = new PrintStudioCore.ExportHelper(_press.Target, file, _press.DestinationFile2, folder, _press.FTP);
            }

            // The job card file takes DestinationFile1's name, with the press extension swapped
            // for the job card extension (case ignored), and any existing file is replaced. It
            // becomes DestinationFile2, which UploadToCircleAsync uses for the USB save.
            if (_press.DestinationFile1 != null)
            {
                var fileName = _press.DestinationFile1.Name;
                fileName = fileName.Replace(core.PressOutputExtension, core.JobCardOutputExtension, StringComparison.InvariantCultureIgnoreCase);
                var folder = await _press.DestinationFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                _press = new PrintStudioCore.ExportHelper(_press.Target, _press.DestinationFile1, folder, _press.DestinationFolder, _press.FTP);
            }

            // The molding library is loaded once, before any platform is processed.
            await MoldingWTDLPL.Instance.LoadOnceAsync();

            foreach (var platform in core.Platforms)
            {
                // The manufacturer comes from the first plunger. If it is empty, or there are no
                // plungers, the platform's multi-teeth manufacturer is used.
                var manufacturer = platform.Plungers.Source.Select(plu => plu.ManufacturerUI.Value).FirstOrDefault();
                if (string.IsNullOrEmpty(manufacturer)) manufacturer = platform.MultiTeethItemsManufacturerUI.Value;
                
                // root is the common start of all plunger material names. The Substring call below
                // depends on root being no longer than any of those names.
                var root = platform.Plungers.Source.Select(plu => plu.MaterialUI.Value).ToArray().GetCommonRoot();

                var pressName = PrintStudioCore.FormatPressFileName(_print, _printFileName, platform);

                // Size maps "200g Trixpress" to "200gtrixpress" and "200g" to "200g". Any other
                // configuration, including null, maps to "100g".
                var platformXml = new PlatformXML()
                {
                    Name = DDSProgramModel.AsName(pressName),
                    Manufacturer = manufacturer,
                    Material = root,
                    Size = String.Equals(platform.ActualConfiguration.Value, "200g Trixpress") ? "200gtrixpress" : (String.Equals(platform.ActualConfiguration.Value, "200g") ? "200g" : "100g")
                };
                
                // The PlatformXML is added to the job card before its plungers are filled in. It
                // is the same object, so the plungers still end up in the job card.
                jobCard.Platforms.Add(platformXml);

                // Plunger IDs are numbered 1, 2, 3 and so on, starting again for each platform.
                var id = 0;
                foreach (var plu in platform.Plungers.Source)
                {
                    // The suffix is what follows the common root. With root "XY", material "XYA1"
                    // and color "B", Color becomes "A1-B". If the material equals the root, Color
                    // is just the color.
                    var suffix = plu.MaterialUI.Value.Substring(root.Length);
                    if (!string.IsNullOrEmpty(suffix)) suffix += @"-";
                    
                    platformXml.Plungers.Add(new PlungerXML()
                    {
                        ID = (++id).ToString(),
                        Color = suffix + plu.MaterialColor.Value
                    });
                }
                
                // Every item on the platform is marked as printed once the platform's job card
                // entry is built.
                foreach (var pi in platform.EnumItems(false))
                {
                    await pi.SetAsPrintedAsync();
                }
            }

            return await base.ExportPressProgram(jobCard);
        }

        /// <summary>
        /// Each slice image in the zip is named after its index, so slice 3 is "slice_3.png".
        /// </summary>
        protected override string SliceFileName(int i) => $"slice_{i}.png";

        /// <summary>
        /// Passes through to PrintStudioCore, which does the slicing with the same arguments.
        /// </summary>
        public async Task SliceVolumeAsync(PrintStudioPlatform pla, Dental.Utils.Parameters.SingleRangeParameter slicePosition, decimal desiredStepZ, bool isAdvancedPreview = false)
        {
            var core = PrintStudioCore.Instance;

            await core.SliceVolumeAsync(pla, slicePosition, desiredStepZ, isAdvancedPreview);
        }
    }
}
