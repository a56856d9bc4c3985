/*
 * Writes an encrypted CTB file in two steps: it exports the archive to a temporary path, then
 * hands that path and OutputFile to an external ExportUsingConfigFile routine. It returns true
 * once that call completes.
 */
using System.IO;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using FenneMex;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    internal class EncryptedChituboxExporter : ThirdPartyFormatExporter
    {
        public EncryptedChituboxExporter(LTSFile outputFile, LTSFile configFile) : base(outputFile, configFile)
        { }

        protected override async Task<bool> ExportInternalAsync()
        {
            var hsTempPath = await ExportArchive();
            EncryptedCtb.ExportUsingConfigFile(new FileInfo(hsTempPath), new FileInfo(OutputFile.Path));

            return true;
        }
    }
}
