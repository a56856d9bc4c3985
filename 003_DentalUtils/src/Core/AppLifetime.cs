using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Core
{
    /// <summary>
    /// The life of the running program: handlers run when it is suspended or resumed, checks that
    /// may refuse closing (e.g. unsaved work), objects disposed on a graceful end, and the two
    /// ways to end it.
    /// </summary>
    public static class AppLifetime
    {
        public static readonly AsyncEventHandler Suspending = new();
        public static readonly AsyncEventHandler Resuming = new();

        private static readonly List<Func<Task<bool>>> Checks = new();
        private static readonly List<IDisposable> ToDispose = new();
        private static bool _closingHookInstalled;
        private static bool _terminating;

        /// <summary>Adds a check that is asked before the program closes; false keeps it open.</summary>
        public static void AddCheck(Func<Task<bool>> check)
        {
            lock (Checks) Checks.Add(check);
        }

        public static void RemoveCheck(Func<Task<bool>> check)
        {
            lock (Checks) Checks.Remove(check);
        }

        public static void RegisterToDispose(IDisposable d)
        {
            lock (ToDispose) ToDispose.Add(d);
        }

        public static void UnregisterToDispose(IDisposable d)
        {
            lock (ToDispose) ToDispose.Remove(d);
        }

        /// <summary>True when every check agrees to close; the checks are asked one after another.</summary>
        public static async Task<bool> CanCloseAsync()
        {
            Func<Task<bool>>[] checks;
            lock (Checks) checks = Checks.ToArray();
            foreach (var check in checks)
            {
                if (!await check()) return false;
            }
            return true;
        }

        /// <summary>
        /// Closing the main window first asks the checks; when they agree, the program ends
        /// gracefully.
        /// </summary>
        public static void InstallClosingHook()
        {
            if (_closingHookInstalled || (Application.Current as IWindowedApplication)?.MainWindow is not Window window) return;
            _closingHookInstalled = true;
            window.AppWindow.Closing += async (_, args) =>
            {
                if (_terminating) return;
                args.Cancel = true;
                if (await CanCloseAsync()) await GracefulTerminationAsync();
            };
        }

        /// <summary>
        /// Runs the suspending handlers, disposes the registered objects and exits the program.
        /// </summary>
        public static async Task GracefulTerminationAsync()
        {
            if (_terminating) return;
            _terminating = true;
            try
            {
                await Suspending.InvokeAsync();
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            IDisposable[] toDispose;
            lock (ToDispose) toDispose = ToDispose.ToArray();
            foreach (var d in toDispose)
            {
                try
                {
                    d.Dispose();
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                }
            }

            Application.Current?.Exit();
        }

        /// <summary>Ends the program at once, without handlers or checks.</summary>
        public static void EmergencyTermination()
        {
            _terminating = true;
            Environment.Exit(1);
        }

        /// <summary>
        /// Log files to send along with feedback besides the feedback file itself. The running log
        /// is kept in memory and sent as text, so there are none.
        /// </summary>
        public static Task<List<LTSFile>> EnumAdditionalLogsAsync() => Task.FromResult(new List<LTSFile>());
    }
}
