using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Installer
{
    public static class Logger
    {
        private static string? logFilePath;
        /// <summary>
        /// A single permit serialises all writes so concurrent log calls do not interleave or
        /// collide on the file.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new(1, 1);

        /// <summary>
        /// Initializes the logger with the specified package name.
        /// </summary>
        /// <param name="packageName">The name of the package to associate with the log file.</param>
        public static void Initialize(string packageName)
        {
            var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The log lives in a "<package>.LOG" folder, separate from the "<package>" folder
            // removed below, so clearing that folder never deletes the log.
            logFilePath = Path.Combine(localAppDataPath, $"{packageName}.LOG", "installer.log");
            var dir = Path.Combine(localAppDataPath, packageName);

            // An empty name is skipped so the deletion can never target the LocalApplicationData
            // root itself.
            if (!string.IsNullOrEmpty(packageName) && Directory.Exists(dir))
            {
                try
                {
                    // Failure to delete is ignored; startup goes on with whatever remains.
                    Directory.Delete(dir, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Logs a message asynchronously to the log file.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static async Task LogAsync(string message)
        {
            // Until Initialize has run, messages are silently dropped.
            if (string.IsNullOrEmpty(logFilePath))
                return;

            string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}\n";

            // Ensure thread-safety for file access
            await _semaphore.WaitAsync();
            try
            {
                var dir = Path.GetDirectoryName(logFilePath);
                // The folder is recreated on every write, so logging still works if it is removed
                // while running.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Append mode with read sharing lets the log be viewed while it is being written.
                using var stream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read, 4096, true);
                using var writer = new StreamWriter(stream);
                await writer.WriteAsync(logMessage);
            }
            catch (Exception)
            {
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Logs an exception asynchronously to the log file.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        /// <param name="additionalInfo">Additional information to include in the log.</param>
        public static async Task LogErrorAsync(Exception ex, string additionalInfo = "")
        {
            // An empty additionalInfo leaves a double space after "ERROR:".
            string errorMessage = $"ERROR: {additionalInfo} {ex.Message}\n{ex.StackTrace}";

            await LogAsync(errorMessage);
        }
    }
}
