/*
 * Decides at startup whether the installer must run elevated, then either relaunches itself
 * through UAC or, once elevated, writes the sideloading policy. It probes three things: the HKLM
 * sideloading policy, a .NET runtime listed by `dotnet --list-runtimes`, and a Windows App Runtime
 * package queried through Windows PowerShell. GetRequiredAdminActionsAsync collects string action
 * keys from these checks, GetRequiredActionsDescriptions turns the same keys into dialog text, and
 * OnStartup matches on them, so the spellings must agree in all three places. The checks log
 * through Logger and report false instead of throwing; IsAdministrator is the exception and does
 * throw. Resource strings come from the running WPF Application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs once per process, so after RestartAsAdministrator the elevated instance runs this
        /// method again from the top and takes the admin branch. Being async void, any exception
        /// after the first await is raised on the dispatcher instead of reaching a caller.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Initialize the logger
            Installer.Logger.Initialize(GetResourceString("PackageName"));

            // Logger.Initialize must come first, because LogAsync silently returns while no log
            // path is set. Any message logged earlier would be lost.
            await Installer.Logger.LogAsync("Application startup initiated.");


            // Check if the application is running with administrator privileges
            bool hasAdminRights = IsAdministrator();


            // Retrieve required administrative actions
            string[] requiredActions = await GetRequiredAdminActionsAsync();

            // An empty array means the machine already meets every check, so neither elevation nor
            // a dialog is needed.
            if (requiredActions.Any())
            {
                // Built before the branch but only shown in the non-elevated dialog.
                string actionsDescription = GetRequiredActionsDescriptions(requiredActions);

                // When admin rights are already held (the elevated restart), the actions the
                // installer has code for are carried out here.
                if (hasAdminRights)
                {
                    // Only the sideloading key is acted on here. The other keys appear in the
                    // dialog text but have no handling in this method.
                    if (requiredActions.Contains("Enable SideLoading"))
                        await EnableSideloading();
                }
                else
                {
                    // Inform the user about the need for administrator rights
                    var dialogResult = await ShowDialogAsync(
                        GetResourceString("DlgMsgRequiredAdminActions") + "\n\n" + actionsDescription,
                        GetResourceString("DlgTitleInfo"),
                        EMessagesBoxExOptions.Cancel | EMessagesBoxExOptions.OK);

                    // ShowDialog yields a nullable bool; only an explicit false exits. Both true
                    // and null fall through to the restart branch.
                    if (dialogResult == false)
                    {
                        await Installer.Logger.LogAsync("Administrator privileges were not granted by user. Application will exit.");
                        Current.Shutdown();
                        return;
                    }
                    else
                    {
                        await Installer.Logger.LogAsync("Administrator rights required. Restarting application with elevated privileges.");
                        // RestartAsAdministrator shuts this instance down itself, so the return
                        // skips the completion log.
                        RestartAsAdministrator();
                        return;
                    }
                }
            }
            else
            {
                await Installer.Logger.LogAsync("No administrator actions required. Proceeding with application startup.");
            }


            // Start normally if the user has administrator rights or no admin actions are required
            await Installer.Logger.LogAsync("Application startup completed.");
        }

        /// <summary>
        /// Maps each action key to a bulleted, user-facing line for the admin dialog.
        /// </summary>
        internal string GetRequiredActionsDescriptions(string[] requiredActions)
        {
            List<string> actionDescriptions = new List<string>();

            foreach (var action in requiredActions)
            {
                // Cases must match the literal keys added in GetRequiredAdminActionsAsync exactly,
                // since string switch comparison is ordinal and case-sensitive.
                switch (action)
                {
                    case "Enable SideLoading":
                        actionDescriptions.Add("• Enabling side-loading: Allows the installation of trusted apps outside of the Microsoft Store.");
                        break;
                    case "Install .NET Runtime":
                        actionDescriptions.Add("• Installing .NET 8 Runtime: Our application utilizes the latest enhancements of the .NET platform.");
                        break;
                    case "Install Windows App SDK":
                        actionDescriptions.Add("• Installing or updating the Windows App SDK: Provides access to the most recent Windows APIs and features.");
                        break;
                    // An unrecognised key is still shown, as a bare bullet with its raw text.
                    default:
                        actionDescriptions.Add($"• {action}");
                        break;
                }
            }

            // Lines are joined with newline only, with no trailing separator. An empty input array
            // gives an empty string.
            return string.Join("\n", actionDescriptions);
        }

        /// <summary>
        /// Retrieves a list of required administrative actions based on the current system state.
        /// </summary>
        /// <returns>An array of strings describing the required administrative actions.</returns>
        public static async Task<string[]> GetRequiredAdminActionsAsync()
        {
            // Order of entries follows the order of the checks below: sideloading, then .NET, then
            // Windows App Runtime.
            var requiredActions = new List<string>();

            // Check if side-loading is enabled
            if (!IsSideloadingEnabled())
            {
                // This exact string is what OnStartup tests before calling EnableSideloading.
                requiredActions.Add("Enable SideLoading");
                await Installer.Logger.LogAsync("Side-loading is not enabled.");
            }


            // first, set actions depending on installed prerequisites

            // Retrieve the target framework from resources
            string targetFramework = GetResourceString("ProjectTargetFramework");

            // Check if the .NET runtime for the target framework is installed
            if (!await IsDotNetRuntimeInstalledAsync(targetFramework))
            {
                // Each failed check adds its key; a check that throws internally also reports
                // false, so it shows up here as a required action.
                requiredActions.Add("Install .NET Runtime");
                await Installer.Logger.LogAsync($".NET Runtime {targetFramework} is not installed.");
            }
            else
            {
                await Installer.Logger.LogAsync($".NET Runtime {targetFramework} is installed.");
            }


            // Retrieve the Windows App Runtime version from resources
            string projectWindowsAppSDKmajorVersion = GetResourceString("ProjectWindowsAppSDKmajorVersion");
            // The major-version resource becomes the package name suffix below, and the
            // minor-version resource is the string parsed with Version.TryParse. That string
            // therefore needs at least two dotted parts, such as "1.5", or the check returns
            // false.
            string projectWindowsAppSDKminorVersion = GetResourceString("ProjectWindowsAppSDKminorVersion");

            // Check if the Windows App Runtime is installed
            if (!await IsWindowsAppRuntimeInstalledAsync(projectWindowsAppSDKmajorVersion, projectWindowsAppSDKminorVersion))
            {
                requiredActions.Add("Install Windows App SDK");
                await Installer.Logger.LogAsync($"Windows App SDK {projectWindowsAppSDKmajorVersion}-{projectWindowsAppSDKminorVersion} is not installed.");
            }
            else
            {
                await Installer.Logger.LogAsync($"Windows App SDK {projectWindowsAppSDKmajorVersion}-{projectWindowsAppSDKminorVersion} is installed.");
            }

            // Spreads the list into a new array in insertion order.
            return [.. requiredActions];
        }

        /// <summary>
        /// Restarts the current application with administrator privileges.
        /// </summary>
        internal void RestartAsAdministrator()
        {
            // Relaunches the same executable file that is running now, located through the main
            // module path.
            var startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
            {
                UseShellExecute = true,
                Verb = "runas",
                Arguments = "--elevated"
            };

            // The runas verb only takes effect with UseShellExecute set to true. It makes Windows
            // show the UAC consent prompt.
            try
            {
                Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Native error 1223 is ERROR_CANCELLED, raised when the user declines the UAC
                // prompt. Any other Win32 failure is logged with its exception.
                if (ex.NativeErrorCode == 1223) // The operation was canceled by the user
                {
                    Installer.Logger.LogAsync("Administrator privileges were not granted. Application will exit.");
                }
                else
                {
                    Installer.Logger.LogErrorAsync(ex, "An error occurred while trying to restart the application with administrator privileges.");
                }
            }

            // Reached whether or not the elevated process started, so the non-elevated instance
            // always exits here.
            Current.Shutdown();
        }

        /// <summary>
        /// Checks if the specified .NET runtime is installed asynchronously.
        /// </summary>
        internal static async Task<bool> IsDotNetRuntimeInstalledAsync(string targetFramework)
        {
            try
            {
                // Extract version (e.g., "8.0")
                string version = new string([.. targetFramework.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c) || c == '.')]);
                // For "net8.0-windows10.0.19041.0", SkipWhile drops "net" and TakeWhile keeps
                // "8.0", stopping at '-'. The result is the "8.0" searched for below.
                await Logger.LogAsync($"Checking if .NET runtime version '{version}' is installed.");

                // Check if the 'dotnet' command is available
                if (!IsDotNetCommandAvailable())
                {
                    // The PATH scan runs first so that a missing dotnet host gives a plain false
                    // instead of a Process.Start exception.
                    await Logger.LogAsync("The 'dotnet' command is not available. .NET Runtime is not installed.");
                    return false;
                }

                // Output redirection requires UseShellExecute false; CreateNoWindow hides the
                // console window.
                using var process = new Process();
                process.StartInfo.FileName = "dotnet";
                process.StartInfo.Arguments = "--list-runtimes";
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe while this code waits for it to exit.
                string output = await process.StandardOutput.ReadToEndAsync();

                // WaitForExit blocks, so it runs on the thread pool and the awaiting caller is not
                // held.
                await Task.Run(process.WaitForExit);

                // This is a substring match, so "8.0" matches a line such as
                // "Microsoft.NETCore.App 8.0.11 [path]". Any one of the three shared frameworks
                // counts as installed.
                bool isInstalled = output.Contains($"Microsoft.NETCore.App {version}") ||
                                   output.Contains($"Microsoft.AspNetCore.App {version}") ||
                                   output.Contains($"Microsoft.WindowsDesktop.App {version}");

                await Logger.LogAsync(isInstalled
                    ? $".NET runtime version '{version}' is installed."
                    : $".NET runtime version '{version}' is not installed.");

                return isInstalled;
            }
            catch (Exception ex)
            {
                // Any failure reports the runtime as missing, which adds the install action.
                await Logger.LogErrorAsync(ex, "Unexpected error occurred while checking for .NET runtime installation.");
                return false;
            }
        }

        /// <summary>
        /// Checks if the 'dotnet' command is available in the system PATH.
        /// </summary>
        internal static bool IsDotNetCommandAvailable()
        {
            try
            {
                // Splits on the platform path separator, ';' on Windows. An unset PATH throws here
                // and ends in the catch, which returns false.
                string[] paths = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);
                // On Windows the host is searched for as dotnet.exe, dotnet.bat or dotnet.cmd;
                // elsewhere only the bare name "dotnet" is tried.
                string[] extensions = (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? new string[3] { ".exe", ".bat", ".cmd" } : new string[1] { string.Empty });
                foreach (string path in paths)
                {
                    foreach (string extension in extensions)
                    {
                        // Returns at the first PATH entry holding a matching file. File.Exists
                        // returns false for malformed entries instead of throwing.
                        if (File.Exists(Path.Combine(path, "dotnet" + extension)))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception exception)
            {
                // The method is synchronous, so it blocks until the error is written before
                // returning false.
                Installer.Logger.LogErrorAsync(exception, "Error occurred while checking for the 'dotnet' command.").Wait();
                return false;
            }
        }

        /// <summary>
        /// Checks if the specified Windows App Runtime package is installed with the required version or higher asynchronously.
        /// </summary>
        /// <param name="packageSuffix">Suffix of the Windows App Runtime package to check.</param>
        /// <param name="requiredVersionStr">Required version string (e.g., "1.0.0.0").</param>
        /// <returns>True if the package is installed and meets the required version; otherwise, false.</returns>
        internal static async Task<bool> IsWindowsAppRuntimeInstalledAsync(string packageSuffix, string requiredVersionStr)
        {
            try
            {
                await Logger.LogAsync($"Checking if Windows App Runtime package 'Microsoft.WindowsAppRuntime.{packageSuffix}' is installed with version >= {requiredVersionStr}.");

                // A suffix of "1.5", for example, gives the package name
                // "Microsoft.WindowsAppRuntime.1.5".
                string packageName = $"Microsoft.WindowsAppRuntime.{packageSuffix}";
                string scriptCheckPackage = $"Get-AppxPackage -Name {QuotePowerShellLiteral(packageName)}";
                // Windows PowerShell is launched by its fixed path under the system folder, not
                // looked up through PATH.
                string powershellPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.System),
                    "WindowsPowerShell","v1.0","powershell.exe"
                );

                using (var packageProcess = new Process())
                {
                    packageProcess.StartInfo.FileName = powershellPath;
                    // The script sits inside a double-quoted -Command argument. This is why
                    // QuotePowerShellLiteral strips double quotes and uses single-quoted literals.
                    packageProcess.StartInfo.Arguments = $"-Command \"{scriptCheckPackage}\"";
                    packageProcess.StartInfo.RedirectStandardOutput = true;
                    packageProcess.StartInfo.RedirectStandardError = true;
                    packageProcess.StartInfo.UseShellExecute = false;
                    packageProcess.StartInfo.CreateNoWindow = true;

                    packageProcess.Start();

                    string packageOutput = await packageProcess.StandardOutput.ReadToEndAsync();
                    // Error output is read only to drain the pipe; its content is discarded.
                    await packageProcess.StandardError.ReadToEndAsync();

                    await Task.Run(() => packageProcess.WaitForExit());

                    // Get-AppxPackage prints nothing when no package matches, so empty output is
                    // treated as not installed. The message text check covers output that reports
                    // the package as not found.
                    if (string.IsNullOrWhiteSpace(packageOutput) || packageOutput.Contains("Package was not found"))
                    {
                        await Logger.LogAsync($"Windows App Runtime package {packageName} is not installed.");
                        return false;
                    }
                }

                // A second process re-runs the query and prints only the Version property of the
                // result.
                string scriptGetVersion = $"(Get-AppxPackage -Name {QuotePowerShellLiteral(packageName)}).Version";
                string versionOutput;
                using (var versionProcess = new Process())
                {
                    versionProcess.StartInfo.FileName = powershellPath;
                    versionProcess.StartInfo.Arguments = $"-Command \"{scriptGetVersion}\"";
                    versionProcess.StartInfo.RedirectStandardOutput = true;
                    versionProcess.StartInfo.RedirectStandardError = true;
                    versionProcess.StartInfo.UseShellExecute = false;
                    versionProcess.StartInfo.CreateNoWindow = true;

                    versionProcess.Start();

                    versionOutput = await versionProcess.StandardOutput.ReadToEndAsync();
                    await versionProcess.StandardError.ReadToEndAsync();

                    await Task.Run(() => versionProcess.WaitForExit());
                }

                // Several matching packages, such as one per architecture, print one version per
                // line. Only the first non-empty line is used.
                var versionLines = versionOutput.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
                if (versionLines.Length == 0)
                {
                    await Logger.LogAsync("Version output is empty.");
                    return false;
                }

                if (!Version.TryParse(versionLines[0].Trim(), out Version installedVersion))
                {
                    await Logger.LogAsync("Could not parse the installed version from the output.");
                    return false;
                }

                if (!Version.TryParse(requiredVersionStr, out Version requiredVersion))
                {
                    await Logger.LogAsync("Invalid required version provided.");
                    return false;
                }

                bool meetsVersion = installedVersion.CompareTo(requiredVersion) >= 0;
                await Logger.LogAsync(meetsVersion
                    ? $"Windows App Runtime version '{installedVersion}' is installed and meets the requirement of >= {requiredVersionStr}."
                    : $"Windows App Runtime version '{installedVersion}' is installed but does not meet the required version '{requiredVersionStr}'.");

                return meetsVersion;
            }
            catch (Exception ex)
            {
                await Logger.LogErrorAsync(ex, "Error occurred while checking for Windows App Runtime installation.");
                return false;
            }
        }

        /// <summary>
        /// Wraps a value as a single-quoted PowerShell string literal.
        /// </summary>
        private static string QuotePowerShellLiteral(string value)
        {
            // A null input becomes ''. The input O'Neil becomes 'O''Neil', because PowerShell
            // reads a doubled single quote inside a single-quoted literal as one quote.
            return "'" + (value ?? string.Empty).Replace("\"", string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Checks if side-loading is enabled in the Windows Registry.
        /// </summary>
        /// <returns>True if side-loading is enabled; otherwise, false.</returns>
        internal static bool IsSideloadingEnabled()
        {
            try
            {
                // OpenSubKey returns null when the policy key is absent, which is treated as
                // sideloading being disabled.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\Windows\Appx"))
                {
                    if (key != null)
                    {
                        object? value = key.GetValue("AllowAllTrustedApps");
                        // The cast assumes a DWORD. A value of any other type throws and ends up
                        // in the catch, also giving false.
                        if (value != null && (int)value == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Installer.Logger.LogErrorAsync(ex, "Error checking sideloading status.");
            }
            // Reached for a missing key, a missing value, any value other than 1, or an error.
            return false;
        }

        /// <summary>
        /// Enables side-loading by setting the appropriate registry keys.
        /// </summary>
        public static async Task EnableSideloading()
        {
            try
            {
                await Task.Run(() =>
                {
                    // CreateSubKey opens the key or creates it. Writing under HKLM needs the
                    // elevated rights that OnStartup ensures before calling this method.
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Policies\Microsoft\Windows\Appx"))
                    {
                        // Writes the same name and DWORD value 1 that IsSideloadingEnabled tests
                        // for.
                        key?.SetValue("AllowAllTrustedApps", 1, RegistryValueKind.DWord);
                    }
                });
            }
            catch (Exception ex)
            {
                await Installer.Logger.LogErrorAsync(ex, "Error enabling sideloading.");
                // The error dialog is created through the Dispatcher, because the WPF window must
                // run on the UI thread.
                await Current.Dispatcher.InvokeAsync(() =>
                    new MessagesBoxEx(EMessagesBoxExOptions.OK, $"{GetResourceString("DlgMsgInstallError")} {ex.Message}", GetResourceString("DlgTitleError")).ShowDialog()
                );
            }
        }

        /// <summary>
        /// Checks whether the current user has administrator privileges.
        /// </summary>
        /// <returns>True if the user is an administrator; otherwise, false.</returns>
        internal static bool IsAdministrator()
        {
            try
            {
                var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                // Checks the token's membership in the built-in Administrators group.
                bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                Installer.Logger.LogAsync($"Administrator check: {isAdmin}");
                return isAdmin;
            }
            catch (Exception ex)
            {
                Installer.Logger.LogErrorAsync(ex, "Error occurred while checking administrator privileges.");
                // Unlike the other checks, a failure here is rethrown to the caller, wrapped with
                // the original exception as its inner exception.
                throw new InvalidOperationException("Failed to determine if the current user is an administrator.", ex);
            }
        }



        /// <summary>
        /// Retrieves the string associated with the specified resource key.
        /// </summary>
        public static string GetResourceString(string key)
        {
            // Application-level keys are checked first, then each merged dictionary in order; the
            // first match wins. A null resource value becomes an empty string.
            if (Current.Resources.Contains(key))
            {
                return Current.Resources[key]?.ToString() ?? string.Empty;
            }

            foreach (var dictionary in Current.Resources.MergedDictionaries)
            {
                if (dictionary.Contains(key))
                {
                    return dictionary[key]?.ToString() ?? string.Empty;
                }
            }

            // A missing key gives an empty string, never null, so callers concatenate and
            // interpolate the result without checks.
            return string.Empty; // Key not found
        }

        /// <summary>
        /// Shows a message dialog.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="options">Dialog options.</param>
        /// <returns>The result of the dialog.</returns>
        public static async Task<bool?> ShowDialogAsync(string message, string title, EMessagesBoxExOptions options)
        {
            bool? result=null;
            // CheckAccess is true on the UI thread, so the dialog is shown directly. Other threads
            // marshal the call through InvokeAsync.
            if (Current.Dispatcher.CheckAccess())
            {
                var dialog = new MessagesBoxEx(options, message, title);
                // ShowDialog is modal and returns the window's nullable DialogResult, which
                // OnStartup tests against false.
                result = dialog.ShowDialog();
            }
            else
            {
                result = await Current.Dispatcher.InvokeAsync(() =>
                {
                    var dialog = new MessagesBoxEx(options, message, title);
                    return dialog.ShowDialog();
                });
            }

            return result;
        }

    }
}
