/*
 * Writes sliced layer images to a binary output file. ExportAsync slices the first platform
 * through the shared PrintStudioCore instance and hands the resulting planes to the subclass. It
 * then asks ExportInternalAsync for the bytes, writes them to the output file and shows a success
 * dialog. An empty byte array means failure: nothing is written and false is returned.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.CAD.ViewModels;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.Utils.Graphics;
using Dental.CAD.Logic;
using System.Collections.Generic;

namespace Dental.CAD.Logic.PrSt.FileFormats;

public abstract class BinaryFormatExporter : IPrintStudioExporter
{
    /// <summary>
    /// Set only by SetSourceData from ExportAsync, so subclasses can rely on it only inside
    /// ExportInternalAsync.
    /// </summary>
    protected List<SoftwareImagePNG> LayerImages;
     LTSFile _outputFile;

    /// <summary>
    /// Returning an empty array makes ExportAsync stop and report false.
    /// </summary>
    protected abstract Task<byte[]> ExportInternalAsync();

     void SetSourceData(List<SoftwareImagePNG> layerImages)
    {
        LayerImages = layerImages;
    }

    public BinaryFormatExporter(LTSFile outputFile)
    {
        _outputFile = outputFile;
    }

    public async Task<bool> ExportAsync(ExporterParameters parameters)
    {
        PrintStudioCore core = PrintStudioCore.Instance;
        // Slicing must finish before the planes are read on the next line; only the first platform
        // is used.
        await core.ComputeSlicedVolumeAsync(core.Platforms.ToArray()[0]);
        SetSourceData(core._volume.Planes);
        var data = await ExportInternalAsync();
        if (data.Length == 0)
            return false;
        await DataStorage.WriteFileRawAsync(_outputFile, data);

        await MainViewModel.InformationDialogByResources("PrintStudio_Title_SuccessfulExport_Thirdparty",
            "PrintStudio_Message_SuccessfulExport_Thirdparty", new Dental.Utils.MVVM.DialogID(1));
        return true;
    }
}
