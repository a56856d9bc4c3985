/*
 * Runs the console slicer shipped in a payload package to turn the current mesh into G-code.
 * SliceAsync locates the payload and creates a fresh temporary folder. It writes the mesh there as
 * STL, unpacks the payload's datadir.zip into p-configs, runs the slicer to produce
 * PrintJob.gcode, and then deletes the subfolders. SliceAsync must run first, because it sets
 * _payload, _outputFolder and _outputFile, which ExportAsync, TemporalExportDirectory and
 * OpenGcodeViewer read. Both the slicer and the G-code viewer are tried with normal rendering
 * first and retried with --sw-renderer. Dispose and the finalizer remove the temporary folder.
 */
using System.Diagnostics;
using System.IO.Compression;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Popups;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class WelvirelSlicingService : ISlicingService, IDisposable
    {
        /// <summary>
        /// Name of the slicer's G-code output; ExportAsync matches it case-insensitively and
        /// renames it to the caller's destination.
        /// </summary>
        private const string PrintJobName = "PrintJob.gcode";
        /// <summary>
        /// Archive expected next to the payload file; it is extracted into DataDir and passed to
        /// the slicer via --datadir.
        /// </summary>
        private const string DataDirArchive = "datadir.zip";
        private const string DataDir = "p-configs";

        /// <summary>
        /// Set by SliceAsync; until then it is null and OpenGcodeViewer returns false.
        /// </summary>
        private LTSFile? _outputFile;
        private LTSFolder? _outputFolder;
        private readonly bool _withSupports;
        /// <summary>
        /// First file of the payload folder; only its directory is used, to find the archive and
        /// the executables.
        /// </summary>
        private LTSFile? _payload;

        public WelvirelSlicingService(bool withSupports)
        {
            _withSupports = withSupports;
        }

        /// <summary>
        /// The finalizer calls Dispose, so the temporary folder is also targeted for deletion when
        /// the object is collected without an explicit Dispose.
        /// </summary>
        ~WelvirelSlicingService()
        {
            Dispose();
        }

        public ISlicingService.ExportDestination Destination => ISlicingService.ExportDestination.File;
        /// <summary>
        /// Used by WelvirelExporter as the folder to upload from; it is set only after SliceAsync
        /// created it.
        /// </summary>
        public string TemporalExportDirectory => _outputFolder.Path;

        /// <summary>
        /// Order matters: payload lookup, temporary folder, output path, mesh export plus config
        /// extraction, slicer run, subfolder cleanup. A missing payload or a failed slicer run
        /// shows a message box; a failed PrepareOutputDir returns without one.
        /// </summary>
        public async Task SliceAsync()
        {
            var core = PrintStudioCore.Instance;

            /* Check for the presence of the PrusaSlicer Payload */
            if (!await GetPayload())
            {
                await MessageBox.ShowOkAsync(Resources.GetString("PrintingPayloadFileNotFound_Title"),
                    Resources.GetString("PrintingPayloadFileNotFound"));
                return;
            }

            /* Prepare the output directory and export the mesh */
            _outputFolder = await CreateTemporaryOutputFolderAsync();
            _outputFile = await LTSFile.CreateFileFromPathAsync(Path.Combine(_outputFolder.Path, PrintJobName));
            var projectName = App.Current.ProjectFile.Value?.Name.Value;
            // Without a project name the mesh is named after Constants.MANAGER_PROJECT_FILE_NAME
            // plus ".stl".
            if (string.IsNullOrEmpty(projectName))
                projectName = Constants.MANAGER_PROJECT_FILE_NAME;
            var meshFilename = $"{projectName}.stl";
            var meshFile = await _outputFolder.CreateFileAsync(meshFilename, CreationCollisionOption.GenerateUniqueName);
            if (!await PrepareOutputDir(meshFile))
                return;

            /* Get all the necessary arguments */
            var print = core.Parameters.FirstOrDefault(p => p.ShortName == "print")?.TextValue;
            var printer = core.Parameters.FirstOrDefault(p => p.ShortName == "printer")?.TextValue;
            var filament = core.PrintingMaterialShortName.Value;

            /* Call PrusaSlicer */
            var success = CallPrusaSlicer(meshFile.Path, Path.Combine(_outputFolder.Path, DataDir),
                print, printer, filament);
            // Cleanup runs only after a successful slice, and a cleanup failure also counts as a
            // failed slice.
            if (success && !await CleanOutputFolder())
                success = false;
            if (!success)
                await MessageBox.ShowOkAsync(Resources.GetString("PrusaSlicerFailed_Title"),
                    Resources.GetString("PrusaSlicerFailed"));
        }

        /// <summary>
        /// Writes the mesh with MeshExporter, then unpacks the slicer configuration. It refuses to
        /// extract into an already existing p-configs folder and returns false. Extraction errors
        /// are logged and also return false.
        /// </summary>
        private async Task<bool> PrepareOutputDir(LTSFile outputFile)
        {
            /* Export the mesh to the output directory */
            var meshExporter =
                new MeshExporter(MeshExporter.FormatVariant.Stl, outputFile, _outputFolder, null, _withSupports);
            var parameters = new ExporterParameters();
            parameters.Set("FormatVariant", MeshExporter.FormatVariant.Stl);
            parameters.Set("OutputFolder", _outputFolder);
            parameters.Set("OutputFile", outputFile);
            parameters.Set("WithSupports", _withSupports);
            if (!await meshExporter.ExportAsync(parameters))
                return false;

            /* Extract the payload to the output directory */
            var dataArchive = Path.Combine(_payload!.DirectoryPath, DataDirArchive);
            var dataDir = Path.Combine(_outputFolder!.Path, DataDir);
            if (Directory.Exists(dataDir))
                return false;
            try
            {
                Directory.CreateDirectory(dataDir);
                ZipFile.ExtractToDirectory(dataArchive, dataDir);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes only subfolders, such as the extracted p-configs, so the STL and PrintJob.gcode
        /// stay behind for export and upload.
        /// </summary>
        private async Task<bool> CleanOutputFolder()
        {
            try
            {
                var folders = await _outputFolder.GetFoldersAsync();
                foreach (var folder in folders)
                    await folder.DeleteAsync();
                return true;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// PrintJob.gcode is copied to destinationPath, and stays in the output folder for the
        /// upload to the printer; every other file keeps its name and is copied into the same
        /// directory. Read-only targets are cleared and deleted first so that they can be replaced.
        /// </summary>
        public async Task<bool> ExportAsync(string destinationPath)
{
    // Throws unless SliceAsync has created the folder. Example: for "D:\jobs\case.gcode",
    // PrintJob.gcode becomes D:\jobs\case.gcode and crown.stl is copied as D:\jobs\crown.stl. Only
    // IOException is turned into false; other exceptions propagate.
    if (_outputFolder == null || string.IsNullOrEmpty(_outputFolder.Path))
    {
        throw new InvalidOperationException("Output folder is not initialized.");
    }
    
    string sourcePath = _outputFolder.Path;

    var destinationInfo = new FileInfo(destinationPath);

    if (destinationInfo.Directory == null)
    {
        throw new InvalidOperationException("Output path is invalid.");
    }
    
    string parentDirectory = destinationInfo.Directory.FullName;

    try
    {
        /* Copy and rename files from the source folder to the parent directory */
        foreach (var file in Directory.GetFiles(sourcePath))
        {
            var fileName = Path.GetFileName(file);
            if (fileName.Equals(PrintJobName, StringComparison.InvariantCultureIgnoreCase))
            {
                if (File.Exists(destinationPath))
                {
                    File.SetAttributes(destinationPath, FileAttributes.Normal);
                    File.Delete(destinationPath);
                }
                File.Copy(file, destinationPath);
            }
            else
            {
                var destFile = Path.Combine(parentDirectory, fileName);
                if (File.Exists(destFile))
                {
                    File.SetAttributes(destFile, FileAttributes.Normal);
                    File.Delete(destFile);
                }
                File.Copy(file, destFile);
            }
        }
    }
    catch (IOException ex)
    {
        RunningLog.Instance.LogException(ex);
        return false;
    }
    
    return true;
}

        /// <summary>
        /// Prefers the supplementary folder for the current material and printer. Otherwise it
        /// falls back to the packages subfolder named after the export format's WorkTypeName. The
        /// first file found becomes the payload. It returns false when no folder is found or the
        /// folder is empty.
        /// </summary>
        private async Task<bool> GetPayload()
        {
            var core = PrintStudioCore.Instance;
            var material = core.PrintingMaterialShortName.Value;
            var printer = core.PrinterShortName.Value;
            var lib = PrintingWTDLPL.Instance;
            var folder = await lib.GetSupplementaryFolderAsync(material, printer);
            if (folder == null)
            {
                var packagesFolder = await lib.GetPackagesFolderAsync();
                folder = await packagesFolder.TryGetFolderAsync(core.GetExportFormat().WorkTypeName);
            }

            if (folder == null)
            {
                return false;
            }

            var files = await folder.GetFilesAsync();
            if (files.Any())
            {
                _payload = files.First();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each call makes a new GUID-named directory under the system temp path, so separate
        /// slices never share a folder.
        /// </summary>
        public async Task<LTSFolder?> CreateTemporaryOutputFolderAsync()
        {
            /* Create a temporal export folder */
            var tempPath = Path.GetTempPath();
            var tempFolder = Path.Combine(tempPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempFolder);
            return await LTSFolder.GetFolderFromPathAsync(tempFolder);
        }

        /// <summary>
        /// The second run, with software rendering, happens only when the first exits with a
        /// non-zero code; an exception from the first run is rethrown, and no retry follows.
        /// </summary>
        private bool CallPrusaSlicer(string meshFile, string dataDir, string? print,
            string? printer, string? filament)
        {
            return CallPrusaSlicer(meshFile, dataDir, print, printer, filament, false) ||
                   CallPrusaSlicer(meshFile, dataDir, print, printer, filament, true);
        }

        /// <summary>
        /// Example arguments with no compute platform and a standard material: --export-gcode
        /// --support-material --datadir &lt;temp&gt;\p-configs --material-profile &lt;filament&gt;
        /// --print-profile &lt;print&gt; --printer-profile &lt;printer&gt; --output
        /// &lt;temp&gt;\PrintJob.gcode &lt;mesh&gt;.stl.
        /// </summary>
        private bool CallPrusaSlicer(string meshFile, string dataDir, string? print,
            string? printer, string? filament, bool useSoftwareRendering)
        {
            var prusa = Path.Combine(_payload.DirectoryPath, "PrusaSlicer", "prusa-slicer-console.exe");

            var computePlatformInUse = PrintStudioCore.Instance.Platforms.Any(platform =>
                platform.SupportsComputed.Value);
            var customMaterialInUse = PrintStudioCore.Instance.PrintingMaterialShortName.Value?.Equals("CustomMaterial",
                StringComparison.InvariantCultureIgnoreCase) ?? false;

            var arguments = new List<string> { "--export-gcode" };
            // Supports are requested from the slicer only when no platform reports
            // SupportsComputed.
            if (!computePlatformInUse)
                arguments.Add("--support-material");
            if (useSoftwareRendering)
                arguments.Add("--sw-renderer");
            arguments.Add("--datadir");
            arguments.Add(dataDir);
            // For "CustomMaterial" all three profile options are left out; a null profile name is
            // passed as an empty string.
            if (!customMaterialInUse)
            {
                arguments.Add("--material-profile");
                arguments.Add(filament ?? string.Empty);
                arguments.Add("--print-profile");
                arguments.Add(print ?? string.Empty);
                arguments.Add("--printer-profile");
                arguments.Add(printer ?? string.Empty);
            }
            arguments.Add("--output");
            arguments.Add(_outputFile.Path);
            arguments.Add(meshFile);

            var success = false;
            var startInfo = new ProcessStartInfo
            {
                FileName = prusa,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // ArgumentList passes each entry as a single argument, so paths containing spaces stay
            // intact.
            foreach (var argument in arguments)
                startInfo.ArgumentList.Add(argument);
            try
            {
                using var process = Process.Start(startInfo);
                // Blocks the calling thread until the slicer exits; success means exit code 0.
                process.WaitForExit();
                success = process.ExitCode == 0;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                // The exception is logged and rethrown, so SliceAsync's caller receives it.
                throw;
            }

            return success;
        }

        public void Dispose()
        {
            // Does nothing before SliceAsync has created the folder.
            if (_outputFolder is {IsAvailable: true}) _outputFolder.DeleteAsync();
        }

        public bool OpenGcodeViewer()
        {
            if (_outputFile == null)
                return false;
            // Opens the viewer on PrintJob.gcode, retrying with software rendering if the first
            // run exits with a non-zero code.
            return OpenGcodeViewer(false) || OpenGcodeViewer(true);
        }

        private bool OpenGcodeViewer(bool useSoftwareRendering)
        {
            if (_outputFile == null)
                return false;

            var success = false;
            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(_payload.DirectoryPath, "PrusaSlicer", "prusa-gcodeviewer.exe"),
                UseShellExecute = false
            };
            if (useSoftwareRendering)
                startInfo.ArgumentList.Add("--sw-renderer");
            startInfo.ArgumentList.Add(_outputFile.Path);
            try
            {
                using var process = Process.Start(startInfo);
                process.WaitForExit();
                success = process.ExitCode == 0;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                throw;
            }

            return success;
        }
    }
}
