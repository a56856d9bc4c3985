/*
 * Base for exporters to third-party formats. ExportAsync slices the volume for the first platform,
 * runs the subclass export, shows a success or failure dialog from resource keys and returns the
 * result. ExportArchive is a helper for subclasses: it packs slice images, two previews, the
 * configuration text and the work-type parameters into export.zip in the temporary folder and
 * returns its path.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.ViewModels;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;

namespace Dental.CAD.Logic.PrSt.FileFormats;

public abstract class ThirdPartyFormatExporter : IPrintStudioExporter
{
    protected LTSFile OutputFile;

    private readonly LTSFile ConfigFile;

    protected abstract Task<bool> ExportInternalAsync();

    protected ThirdPartyFormatExporter(LTSFile outputFile, LTSFile configFile)
    {
        this.OutputFile = outputFile;
        this.ConfigFile = configFile;
    }

    public async Task<bool> ExportAsync(ExporterParameters parameters)
    {
        PrintStudioCore core = PrintStudioCore.Instance;
        // Slicing runs before the subclass export, which can read the sliced layer images through
        // ExportArchive. Indexing [0] throws when there are no platforms.
        await core.ComputeSlicedVolumeAsync(core.Platforms.ToArray()[0]);
        bool success = await ExportInternalAsync();
        string title = success ? "PrintStudio_Title_SuccessfulExport_Thirdparty" : "PrintStudio_Title_FailedExport_Thirdparty";
        string message = success ? "PrintStudio_Message_SuccessfulExport_Thirdparty" : "PrintStudio_Message_FailedExport_Thirdparty";
        await MainViewModel.InformationDialogByResources(title, message, new Dental.Utils.MVVM.DialogID(1));
        return success;
    }

    protected async Task<string> ExportArchive()
    {
        LTSFolder folder = await DataStorage.TemporaryFolder.GetLTSAsync();
        LTSFile file = await folder.CreateFileAsync("export.zip");
        // Disposing the archive at the end of the block writes it out completely before the path
        // is returned.
        using (ZipArchive zip = ZipFile.Open(file.Path, ZipArchiveMode.Update))
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            List<SoftwareImagePNG> layerImages = core._volume.Planes;
            ExtractImages(zip, layerImages);
            ExportPreviews(zip);
            await ExportConfigurationfileAsync(zip);
            ExportWorkTypeParameters(zip);
        }

        return file.Path;
    }

    private static void ExtractImages(ZipArchive zip, List<SoftwareImagePNG> layerImages)
    {
        // Entry names follow layer order starting at 0, with a literal backslash separating the
        // folder name.
        for (int i = 0; i < layerImages.Count; i++)
        {
            ZipArchiveEntry entry = zip.CreateEntry($"slices\\{i}.png");
            using BinaryWriter writer = new BinaryWriter(entry.Open());
            writer.Write(layerImages[i].Data);
        }
    }

    private static void ExportPreviews(ZipArchive zip)
    {
        SoftwareImage4? previewImage = PrintStudioCore.Instance.Image?.Value;
        if (previewImage == null)
        {
            // A missing preview aborts the whole archive with this exception.
            throw new ArgumentNullException("image", "PrintStudioCore contains a null image to be exported");
        }

        // Two previews are written, 400x300 and 200x125, both encoded as PNG from the same source
        // image.
        SoftwareImage4 largePreview = previewImage.Resize(400, 300, false);
        ZipArchiveEntry entry = zip.CreateEntry("largePreview.png");
        using (BinaryWriter writer = new BinaryWriter(entry.Open()))
        {
            writer.Write(ImageFormats.Instance.PNG.EncodeBGRAImage(largePreview).Data);
        }

        SoftwareImage4 smallPreview = previewImage.Resize(200, 125, false);
        entry = zip.CreateEntry("smallPreview.png");
        using BinaryWriter writer2 = new BinaryWriter(entry.Open());
        writer2.Write(ImageFormats.Instance.PNG.EncodeBGRAImage(smallPreview).Data);
    }

    private async Task ExportConfigurationfileAsync(ZipArchive zip)
    {
        ZipArchiveEntry entry = zip.CreateEntry("config.txt");
        // Written as plain text: the converter reads config.txt line by line as "key:value".
        await using StreamWriter writer = new StreamWriter(entry.Open());
        // The configuration file's text is copied into the archive unchanged.
        await writer.WriteAsync(await DataStorage.ReadTextFileAsync(ConfigFile));
    }

    private static void ExportWorkTypeParameters(ZipArchive zip)
    {
        ZipArchiveEntry entry = zip.CreateEntry("worktype.txt");
        using StreamWriter writer = new StreamWriter(entry.Open());
        // Each parameter becomes "ShortName:TextValue". Lines are sorted as whole strings and
        // joined with "\n" with no trailing newline, so parameters B=2 and A=1 give "A:1\nB:2".
        string res = string.Join("\n", from p in PrintStudioCore.Instance.Parameters
            select p.ShortName + ":" + p.TextValue into e
            orderby e
            select e);
        writer.Write(res);
    }
}
