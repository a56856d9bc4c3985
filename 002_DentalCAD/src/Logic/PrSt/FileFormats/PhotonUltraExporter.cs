/*
 * Exports the archive to a temporary path, then converts it into OutputFile with an external
 * routine. That routine's boolean result becomes the export's success value.
 */
using System.IO;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using FenneMex;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class PhotonUltraExporter : ThirdPartyFormatExporter
    {
        public PhotonUltraExporter(LTSFile outputFile, LTSFile configFile) : base(outputFile, configFile)
        { }

        protected override async Task<bool> ExportInternalAsync()
        {
            var hsTempPath = await ExportArchive();
            return PhotonUltra.ExportUsingConfigFile(new FileInfo(hsTempPath), new FileInfo(OutputFile.Path));
        }
    }
}
