/*
 * Exports the sliced print volume of the first platform as a zip archive at the output path,
 * replacing any entries the archive already held. With a payload archive, its unzipped top-level
 * contents are copied in. Without one, a building-settings ini is built from the printer's
 * parameter groups marked "RS". In both cases it then writes project info, one PNG per layer, a
 * layer navigation list, printer info and, if an image exists, a preview thumbnail. Slicing runs
 * first so that the layer planes read afterwards exist, and the archive is disposed only after
 * every entry is written.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.ViewModels;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Dental.Utils.WorkTypes.Json;

namespace Dental.CAD.Logic.PrSt.FileFormats;

public class RayshapeExporter : IPrintStudioExporter
{
    private readonly LTSFile _outputFile;
    private readonly LTSFile _payload;
    public RayshapeExporter(LTSFile outputFile, LTSFile payload)
    {
        _outputFile = outputFile;
        _payload = payload;
    }

    public async Task<bool> ExportAsync(ExporterParameters parameters)
    {
        // Only the first platform is sliced, and ToArray()[0] throws if there are no platforms.
        await PrintStudioCore.Instance.ComputeSlicedVolumeAsync(PrintStudioCore.Instance.Platforms.ToArray()[0]);

        // Update mode opens the file or creates it. Deleting entry 0 until none remain clears any
        // earlier export, so the archive holds only what this run writes.
        var zip = ZipFile.Open(_outputFile.Path, ZipArchiveMode.Update);
        while(zip.Entries.Count > 0)
            zip.Entries[0].Delete();


        // Payload computation
        if (_payload is not null)
        {
            var tempFolder = await DataStorage.TemporaryFolder.GetLTSAsync();
            var rsFolder = await tempFolder.CreateFolderAsync("RayshapePayload");
            // If the folder cannot be created, nothing from the payload is copied and no building
            // settings are written either.
            if (rsFolder is not null)
            {
                // Unzip payload and copy its contents into the archive
                await _payload.UnzipAsync(rsFolder.Path);
                var files = await rsFolder.GetFilesAsync();
                foreach (var f in files)
                {
                    // Entries are named by file name alone, so payload files sit flat at the
                    // archive root.
                    var payloadEntry = zip.CreateEntry(f.Name);
                    await using(var payloadStream = payloadEntry.Open())
                    {
                        await using(var rsFile = new FileStream(f.Path, FileMode.Open))
                            await rsFile.CopyToAsync(payloadStream);
                    }
                }
                // The temporary copy is removed once its files are in the archive.
                await rsFolder.DeleteAsync();
            }
        }
        else
        {
            // Building settings
            var buildingSettings = zip.CreateEntry("buildingParas.ini").Open();
            await using(var settingsWriter = new StreamWriter(buildingSettings))
            {
                var printerShortName = PrintStudioCore.Instance.PrinterShortName.Value;
                var printer = PrintingWTDLPL.Instance.GetPrinter(printerShortName);
                
                // Each group whose output formats contain "RS" becomes an ini section named by its
                // short name. The section lists every parameter of that group as
                // "shortName=textValue".
                foreach(var g in printer.Configuration.GroupAttributes.Where(w => w.OutputFormats.Contains("RS")).Select(s => s.ShortName))
                {
                    await settingsWriter.WriteAsync($"[{g}]\n");
                    foreach (var p in PrintStudioCore.Instance.Parameters.Where(p => p.GroupShortName == g))
                    {
                        await settingsWriter.WriteAsync($"{p.ShortName}={p.TextValue}\n");
                    }
                }
            }
        }



        // Compute the actual images
        var layerImages = PrintStudioCore.Instance._volume.Planes;
        // Converts micrometres to millimetres as a decimal, for example 50 gives 0.05.
        var layerThickness = PrintStudioCore.Instance.ZResolutionUM / 1000.0M;
        var projectName = App.Current.ProjectFile.Value?.Name.Value;

        // Project info
        var projectInfo   = zip.CreateEntry("partInfo.ini").Open();
        await using (var projectInfoWriter = new StreamWriter(projectInfo))
        {
            await projectInfoWriter.WriteAsync("[basic]\n");
            await projectInfoWriter.WriteAsync($"name={projectName}\n");
            await projectInfoWriter.WriteAsync($"material={PrintStudioCore.Instance.PrintingMaterialShortName.Value}\n");
        
            await projectInfoWriter.WriteAsync($"consumption=0\n");
        
            await projectInfoWriter.WriteAsync($"duration=0\n");

            await projectInfoWriter.WriteAsync($"layers={layerImages.Count}\n");
            // Invariant formatting keeps a "." decimal separator whatever the current culture is.
            await projectInfoWriter.WriteAsync(FormattableString.Invariant($"layerThickness={layerThickness}\n"));
        }


        // Actual images
        {
            // Layer images go under a "pics" folder using a backslash separator. Each image's raw
            // Data bytes are written unchanged.
            async Task WriteLayerImage(int i, string fname)
            {
                var layerEntry = zip.CreateEntry("pics\\" + fname + ".png");
                await using var pngEntryStream = new BinaryWriter(layerEntry.Open());
                pngEntryStream.Write(layerImages[i].Data);
            }

            for (var i = 0; i < layerImages.Count; i++)
            {
                // The first layer is additionally stored as base and primary layer.
                if (i == 0)
                {
                    await WriteLayerImage(i, "base");
                    await WriteLayerImage(i, "primary");
                }
                await WriteLayerImage(i, "S" + i.ToString("D7"));
            }
        }
        

        // Layer navigation
        {
            var navigation = zip.CreateEntry("picNavi.ini").Open();
            await using var navWriter = new StreamWriter(navigation);
            for (var i = 0; i < layerImages.Count; i++)
                await navWriter.WriteAsync(FormattableString.Invariant($"{i * layerThickness},,,S{i:D7},\n"));
        }

        
        // Also add printer info
        var printerInfo = zip.CreateEntry("printerInfo.ini").Open();
        await using (var printerInfoWriter = new StreamWriter(printerInfo))
        {
            await printerInfoWriter.WriteAsync("[basic]\n");
            await printerInfoWriter.WriteAsync("type=Edge E1\n");
            await printerInfoWriter.WriteAsync(FormattableString.Invariant($"pixelSize={PrintStudioCore.Instance.XResolutionUM}\n"));
        }


        // Thumbnail
        if (PrintStudioCore.Instance.Image.Value is not null)
        {
            // The thumbnail is resized to 610 by 482 and encoded as PNG for the preview entry.
            var image = PrintStudioCore.Instance.Image.Value.Resize(610, 482, false, false);
            
            var previewInfo   = zip.CreateEntry("preview.png");
            await using var previewStream = new BinaryWriter(previewInfo.Open());
            previewStream.Write(ImageFormats.Instance.PNG.EncodeBGRAImage(image, false).Data);
        }
        


        // Disposing writes the archive's central directory. Until then, the file on disk is not a
        // complete zip.
        zip.Dispose();
        
        await MainViewModel.InformationDialogByResources("PrintStudio_Title_SuccessfulExport_Thirdparty", "PrintStudio_Message_SuccessfulExport_Thirdparty", new DialogID());

        // The method returns true on every path that completes. Failures surface as exceptions
        // rather than as false.
        return true;
    }
}
