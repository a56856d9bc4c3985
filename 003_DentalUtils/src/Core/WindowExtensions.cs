/*
 * Window helpers for the WinUI app: a single-instance check keyed on "main", setting the packaged
 * icon, and activating a window through its dispatcher queue.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.Windows.AppLifecycle;
using Windows.UI.Popups;
using WinRT.Interop;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Core;

public static class WindowExtensions
{
    /// <summary>
    /// Returns false for a second instance, which shows a dialog, hands its activation to the main
    /// instance and then kills its own process.
    /// </summary>
    public static bool IsMainInstance(Window window, nint hWnd, AppActivationArguments args)
    {
        if (SettingsStoreBase.AllowMultipleInstances)
            return true;

        var mainInstance = AppInstance.FindOrRegisterForKey("main");
        if (!mainInstance.IsCurrent)
        {
            Task.Run(async () =>
            {
                Resources.Init(null);
                MessageDialog errorDialog = new(Resources.GetString("Dialog_AlreadyRunning"), Resources.GetString("Dialog_AlreadyRunning_Title"))
                {
                    Commands = { new UICommand(Resources.GetString("OK")) },
                };
                InitializeWithWindow.Initialize(errorDialog, hWnd);
                await errorDialog.ShowAsync();

                await mainInstance.RedirectActivationToAsync(args);
                Process.GetCurrentProcess().Kill();
            });
            return false;
        }
        // Later activations redirected here bring the main window forward on its UI thread.
        AppInstance.GetCurrent().Activated += (_, _) => window.DispatcherQueue.TryEnqueue(window.Activate);
        return true;
    }

    public static void SetIcon(AppWindow appWindow)
    {
        // Icon.ico is expected in the package's install folder.
        var exePath = Path.Combine(Windows.ApplicationModel.Package.Current.InstalledLocation.Path, "Icon.ico");
        appWindow.SetIcon(exePath);
    }

    public static void Activate(Window window) => window.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, window.Activate);

}
