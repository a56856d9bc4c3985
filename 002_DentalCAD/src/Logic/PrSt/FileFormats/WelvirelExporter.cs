/*
 * Exports a finished Welvirel print job to a local file, to a printer over HTTPS through a
 * DuetHttpSession, or to both. ExportAsync works only when the current slicer in PrintStudioCore
 * is a WelvirelSlicingService. It first has that slicer copy its output to the chosen file. When a
 * printer address is set, it then uploads the G-code from the slicer's temporary folder.
 * CheckPrinterConnection runs the same address checks and connection attempt without uploading
 * anything. GetOutputFileName names the uploaded file from the open project and the local time.
 */
using System.IO;
using System.Linq;
using DuetHttpClient;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class WelvirelExporter : IPrintStudioExporter
    {
        /// <summary>
        /// Local destination for the job; the file step is skipped when this is null or not
        /// available.
        /// </summary>
        private readonly LTSFile _outputFile;
        private readonly LTSFolder _folder;
        private readonly bool _withSupports;
        /// <summary>
        /// Printer address, taken from the export helper's FTP setting; an empty value means no
        /// upload is attempted.
        /// </summary>
        private readonly string _ip;
        /// <summary>
        /// An empty password makes the connection use no DuetHttpOptions at all.
        /// </summary>
        private readonly string _password;
        private readonly LTSFile _payload;

        /// <summary>
        /// Only copies values from the export helper; the address and password are checked later,
        /// at upload time.
        /// </summary>
        public WelvirelExporter(LTSFile outputFile, LTSFile payload, PrintStudioCore.ExportHelper print, bool withSupports)
        {
            _outputFile = outputFile;
            _folder = print.DestinationFolder;
            _payload = payload;
            _withSupports = withSupports;
            _ip = print.FTP;
            _password = print.Password;
        }

        public async Task<bool> ExportAsync(ExporterParameters parameters)
        {
            var core = PrintStudioCore.Instance;

            // Export only runs after the current slicer is a WelvirelSlicingService that writes to
            // files; any other slicer or destination returns false without touching the file or
            // the printer.
            if (core.Slicer is not WelvirelSlicingService slicer ||
                slicer.Destination is not ISlicingService.ExportDestination.File)
                return false;

            // The property pattern also matches null, so a missing output file counts as "no local
            // destination" instead of throwing.
            var hasFileDestination = _outputFile is { IsAvailable: true };
            if (hasFileDestination)
            {
                // If the local copy fails, the method returns false before the upload, so the
                // printer never receives a job whose local export failed.
                if (!await slicer.ExportAsync(_outputFile.Path))
                    return false;
            }

            // The upload reads from the slicer's temporary folder, not from _outputFile; the local
            // copy above leaves PrintJob.gcode there.
            var hasNetworkAddress = !string.IsNullOrEmpty(_ip);
            // Both destinations are optional; with neither set, the method returns true after the
            // slicer check alone.
            if (hasNetworkAddress)
            {
                if (!await UploadFileToPrinterAsync(_ip, _password, slicer.TemporalExportDirectory))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when ConnectAsync returns a non-null session; any exception it throws is
        /// logged and reported as false.
        /// </summary>
        public static async Task<bool> CheckPrinterConnection(string ipAddress, string password)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                RunningLog.Instance.WriteLine("The IP address or the folder path is invalid.");
                return false;
            }

            var printerUri = new Uri($"https://{ipAddress}");
            if (Uri.CheckHostName(printerUri.Host) != UriHostNameType.IPv4)
            {
                RunningLog.Instance.WriteLine("The IP address is invalid.");
                return false;
            }

            using CancellationTokenSource cancellationTokenSource = new();
            // The options object is created only when a password exists, otherwise null is passed.
            var options = !string.IsNullOrEmpty(password) ? new DuetHttpOptions { Password = password } : null;
            try
            {
                var connection = await DuetHttpSession.ConnectAsync(printerUri, options, cancellationTokenSource.Token);
                return connection != null;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: address not null and folder not blank, folder fully
        /// qualified, folder holds at least one file, host is IPv4, a .gcode file is present. Each
        /// failure logs one line and returns false before any connection is opened.
        /// </summary>
        private async Task<bool> UploadFileToPrinterAsync(string? ipAddress, string? password, string? folderPath)
        {
            if (ipAddress == null || string.IsNullOrWhiteSpace(folderPath))
            {
                RunningLog.Instance.WriteLine("The IP address or the folder path is invalid.");
                return false;
            }

            if (!Path.IsPathFullyQualified(folderPath))
            {
                RunningLog.Instance.WriteLine("The folder path is invalid.");
                return false;
            }

            if (!Directory.EnumerateFiles(folderPath).Any())
            {
                RunningLog.Instance.WriteLine("The folder is empty.");
                return false;
            }

            var printerUri = new Uri($"https://{ipAddress}");
            if (Uri.CheckHostName(printerUri.Host) != UriHostNameType.IPv4)
            {
                RunningLog.Instance.WriteLine("The IP address is invalid.");
                return false;
            }

            using CancellationTokenSource cancellationTokenSource = new();
            // Takes the first file whose extension is ".gcode"; in the slicer's folder this is the
            // PrintJob.gcode it wrote.
            var gcodeFile = Directory.GetFiles(folderPath).FirstOrDefault(f => Legacy.GetExtension(f) == ".gcode");
            if (string.IsNullOrEmpty(gcodeFile))
            {
                RunningLog.Instance.WriteLine("The G-code file to be uploaded was not found.");
                return false;
            }

            try
            {
                var options = !string.IsNullOrEmpty(password) ? new DuetHttpOptions { Password = password } : null;
                var connection = await DuetHttpSession.ConnectAsync(printerUri, options, cancellationTokenSource.Token);
                // The file is opened read-only and disposed after the upload; its last-write time
                // is sent along with the content.
                await using var stream = File.Open(gcodeFile, FileMode.Open, FileAccess.Read);
                var lastWriteTime = File.GetLastWriteTime(gcodeFile);
                // On the printer the file is not stored as PrintJob.gcode but under the
                // project-and-timestamp name.
                await connection.Upload(GetOutputFileName(), stream, lastWriteTime, cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation gets its own log message; every other failure is logged as an
                // exception and also returns false.
                RunningLog.Instance.WriteLine("The file upload to the printer was canceled.");
                return false;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a project named "Crown" the result is
        /// "Crown-&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.gcode"; with no project open it is only
        /// "&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.gcode", using local time.
        /// </summary>
        internal static string GetOutputFileName()
        {
            List<string> parts = [];
            if (App.Current.ProjectFile.Value != null)
            {
                parts.Add(App.Current.ProjectFile.Value.Name.Value);
            }

            parts.Add(DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            return string.Join('-', parts) + ".gcode";
        }
    }
}
