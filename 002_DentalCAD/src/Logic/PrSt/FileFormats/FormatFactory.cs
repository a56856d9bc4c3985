/*
 * Holds the table of supported print formats and builds the exporter for the format that
 * PrintStudioCore reports. GetExporterAsync first looks up an optional configuration file for the
 * current material, printer and layer height. It then substitutes a temporary G-code target when
 * no print target is given, and lets GetExporter map the format to a concrete exporter. The nested
 * class creates the single instance the first time Instance is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    [Singleton]
    public class FormatFactory
    {
        public static FormatFactory Instance => Nested.SingletonInstance;
        /// <summary>
        /// Extensions are not unique: ctb and ctbEncrypted share "ctb", and w2p uses "zip". Only
        /// the work type name or the format tells such entries apart.
        /// </summary>
        public readonly List<PrintFileFormat> Formats = new() {
            // <summary>
            // The following values are supported as work types in the provided manager.
            // New values can be added here to support other file formats.
            // </summary>
            // The value undefined is only needed for valid xaml. (Also, the undefined needs to be the first entry. That way it will be returned on a failed search.)
            new PrintFileFormat(string.Empty, "undefined", EPrintExportFormat.Undefined, ESlicingOption.None),
            new PrintFileFormat("dpf", "dpf", EPrintExportFormat.Dpf, ESlicingOption.Internal),
            new PrintFileFormat("zip", "zip", EPrintExportFormat.Zip, ESlicingOption.Internal),
            new PrintFileFormat("pws", "pws", EPrintExportFormat.Pws, ESlicingOption.Internal),
            new PrintFileFormat("pw0", "pw0", EPrintExportFormat.Pw0, ESlicingOption.Internal),
            new PrintFileFormat("photon", "photon", EPrintExportFormat.Photon, ESlicingOption.Internal),
            new PrintFileFormat("photons", "photons", EPrintExportFormat.PhotonS, ESlicingOption.Internal),
            new PrintFileFormat("ctb", "ctb", EPrintExportFormat.Ctb, ESlicingOption.Internal),
            new PrintFileFormat("ctbEncrypted", "ctb", EPrintExportFormat.CtbEncrypted, ESlicingOption.Internal),
            new PrintFileFormat("cbddlp", "cbddlp", EPrintExportFormat.Cbddlp, ESlicingOption.Internal),
            new PrintFileFormat("w2p", "zip", EPrintExportFormat.W2p, ESlicingOption.Internal),
            new PrintFileFormat("dlp", "dlp", EPrintExportFormat.PhotonUltra, ESlicingOption.Internal),
            new PrintFileFormat("rs", "pre_rs", EPrintExportFormat.Rayshape, ESlicingOption.Internal),
            new PrintFileFormat("stl", "stl", EPrintExportFormat.Stl, ESlicingOption.None),
            new PrintFileFormat("obj", "obj", EPrintExportFormat.Obj, ESlicingOption.None),
            new PrintFileFormat("welvirel", "gcode", EPrintExportFormat.Welvirel, ESlicingOption.External),
        };

        /// <summary>
        /// The exception is created up front but thrown only for Undefined or an unmapped value.
        /// Photon and Cbddlp both produce the Cbddlp Chitubox variant. Only the Dpf, Zip and W2p
        /// exporters receive press. configFile goes to the encrypted Ctb, Photon Ultra, Rayshape
        /// and Welvirel exporters.
        /// </summary>
        private IPrintStudioExporter GetExporter(PrintFileFormat target, bool withMesh, bool withSupports, PrintStudioCore.ExportHelper press, PrintStudioCore.ExportHelper print, LTSFile configFile)
        {
            var ex = new ArgumentOutOfRangeException("target");

            return target.Format switch
            {
                EPrintExportFormat.Dpf => new DpfFormatExporter(withMesh, withSupports, press, print),
                EPrintExportFormat.Zip => new ZipFormatExporter(withMesh, withSupports, press, print),
                EPrintExportFormat.W2p => new W2PFormatExporter(withMesh, withSupports, press, print),
                EPrintExportFormat.Photon => new ChituboxFormatExporter(ChituboxFormatExporter.FormatVariant.Cbddlp, print.DestinationFile1),
                EPrintExportFormat.Cbddlp => new ChituboxFormatExporter(ChituboxFormatExporter.FormatVariant.Cbddlp, print.DestinationFile1),
                EPrintExportFormat.Ctb => new ChituboxFormatExporter(ChituboxFormatExporter.FormatVariant.Ctb, print.DestinationFile1),
                EPrintExportFormat.CtbEncrypted => new EncryptedChituboxExporter(print.DestinationFile1, configFile),
                EPrintExportFormat.Pws => new PhotonFormatExporter(PhotonFormatExporter.FormatVariant.Pws, print.DestinationFile1),
                EPrintExportFormat.Pw0 => new PhotonFormatExporter(PhotonFormatExporter.FormatVariant.Pw0, print.DestinationFile1),
                EPrintExportFormat.PhotonS => new PhotonSFormatExporter(print.DestinationFile1),
                EPrintExportFormat.PhotonUltra => new PhotonUltraExporter(print.DestinationFile1, configFile),
                EPrintExportFormat.Rayshape => new RayshapeExporter(print.DestinationFile1, configFile),
                EPrintExportFormat.Welvirel => new WelvirelExporter(print.DestinationFile1, configFile, print, withSupports),
                EPrintExportFormat.Stl => new MeshExporter(MeshExporter.FormatVariant.Stl, print.DestinationFile1, print.DestinationFolder, print.FTP, withSupports),
                EPrintExportFormat.Obj => new MeshExporter(MeshExporter.FormatVariant.Obj, print.DestinationFile1, print.DestinationFolder, print.FTP, withSupports),
                EPrintExportFormat.Undefined => throw ex,
                _ => throw ex,
            };
        }

        /// <summary>
        /// The target format comes from PrintStudioCore, not from the arguments. Note that print
        /// and press arrive here in the opposite order to GetExporter's parameters. The payload may
        /// be null.
        /// </summary>
        public async Task<IPrintStudioExporter> GetExporterAsync(PrintStudioCore.ExportHelper print,  PrintStudioCore.ExportHelper press, bool withMesh, bool withSupports)
        {
            var payload = await GetPayloadAsync();
            print ??= await CreateMissingFilesAsync();
            return GetExporter(PrintStudioCore.Instance.GetExportFormat(), withMesh, withSupports, press, print, payload);
        }

        /// <summary>
        /// Creates "&lt;project&gt;.gcode" in the temporary folder and replaces any earlier file
        /// with that name. If there is no project name, the default manager project file name is
        /// used.
        /// </summary>
        private async Task<PrintStudioCore.ExportHelper> CreateMissingFilesAsync()
        {
            var temp = await DataStorage.TemporaryFolder.GetLTSAsync();
            var projectName = App.Current.ProjectFile.Value?.Name.Value;
            if (string.IsNullOrEmpty(projectName)) projectName = Constants.MANAGER_PROJECT_FILE_NAME;
            var gCodeName = projectName + ".gcode";

            var gCode = await temp.CreateFileAsync(gCodeName, CreationCollisionOption.ReplaceExisting);
            return new PrintStudioCore.ExportHelper(PrintStudioCore.EExportTarget.Undefined, gCode, null, temp, string.Empty, null);
        }

        /// <summary>
        /// Returns null if there is no supplementary folder for this material and printer, or if no
        /// file matches. For externally sliced formats the first file found is taken. Otherwise the
        /// match is the file whose name without extension equals the layer height in invariant
        /// culture, ignoring case; for example, a height of 0.05 selects a file named "0.05".
        /// </summary>
        private async Task<LTSFile?> GetPayloadAsync()
        {
            var core = PrintStudioCore.Instance;
            var material = core.PrintingMaterialShortName.Value;
            var printer = core.PrinterShortName.Value;
            var profile = core.PrintStepZ.Value.ToString(CultureInfo.InvariantCulture);
            var lib = PrintingWTDLPL.Instance;
            var folder = await lib.GetSupplementaryFolderAsync(material, printer);
            if (folder == null) return null;
            var files = await folder.GetFilesAsync();
            return files.FirstOrDefault(file => core.GetExportFormat().SlicingOption == ESlicingOption.External || string.Equals(file.Name.GetFileNameWithoutExtension(), profile, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The explicit static constructor stops the runtime from initialising SingletonInstance
        /// before Nested is first touched. As a result, the instance is built lazily and only once.
        /// </summary>
        private class Nested
        {
            static Nested() { }

            internal static readonly FormatFactory SingletonInstance = new();
        }
    }
}
