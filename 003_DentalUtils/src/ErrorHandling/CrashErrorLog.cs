/*
 * Keeps one shared error log in the app's local folder and, after a crash, decides whether its
 * contents are sent as a problem report or discarded. EnsureLogfile opens or creates the log once
 * and caches its lines in _content, and HasCrashedOnLastRun treats any cached line as a sign of a
 * crash. HandleCrashReportAsync reads the stored report-sending preference and asks the user when
 * that preference is to ask. It then either hands off to OnErrorLogFound, deletes the files, or
 * sends them through SendFeedback. SendFeedback copies the cached lines into a separate feedback
 * file, so it has to run before the delete methods clear _content.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.Utils.ErrorHandling
{
    public class CrashErrorLog
    {
        /// <summary>
        /// Lazily created by Current, so no instance exists before the first access.
        /// </summary>
        private static CrashErrorLog? _current;
        private static readonly string LOGFILE_NAME = "ErrorLog.txt";
        /// <summary>
        /// Lines read from the log file by EnsureLogfile. Either delete method empties this list,
        /// and HasCrashedOnLastRun then reports false.
        /// </summary>
        private List<string> _content = new List<string>();
        /// <summary>
        /// Semaphore with a single slot, shared by both delete methods and GetFeedbackFile so their
        /// file operations don't interleave. It is not re-entrant, so none of these methods may
        /// call another of them while holding it.
        /// </summary>
        static SemaphoreSlim __lock__ = new SemaphoreSlim(1, 1);

        private CrashErrorLog()
        {
        }

        public static CrashErrorLog Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new CrashErrorLog();
                }
                return _current;
            }
        }

        /// <summary>
        /// Callback run when the user agrees in the dialog to send a report; HandleCrashReportAsync
        /// returns true right after it.
        /// </summary>
        private Action? _onErrorLogFound = null;

        public Action? OnErrorLogFound
        {
            get { return _onErrorLogFound; }
            set { _onErrorLogFound = value; }
        }

        private LTSFile? LogFile { get; set; }

        private LTSFile? FeedbackFile { get; set; }

        /// <summary>
        /// Loads the log once, so later calls to HasCrashedOnLastRun answer from the cache.
        /// </summary>
        public async Task Initialize()
        {
            await EnsureLogfile();
        }

        public async Task<bool> HasCrashedOnLastRun()
        {
            // An empty cache triggers a load. EnsureLogfile does nothing once LogFile is set,
            // though, so after the first load an empty log stays empty for the rest of this run.
            if (!_content.Any())
            {
                await EnsureLogfile();
            }
            return _content.Any();
        }

        private async Task EnsureLogfile()
        {
            // Runs only on the first call; a set LogFile marks the log as loaded.
            if (LogFile == null)
            {
                _content.Clear();
                var folder = await DataStorage.LocalFolder.GetLTSAsync();
                var logFile = await folder.TryGetFileAsync(LOGFILE_NAME);
                if (logFile != null)
                {
                    var content = await DataStorage.ReadTextFileAsync(logFile, true, false, UnicodeEncoding.Utf8);
                    _content.AddRange(content!.SplitToLines());
                }
                else
                {
                    // No log exists yet, so an empty one is created for the delete methods to work
                    // on. _content stays empty, so no crash is reported.
                    logFile = await folder.CreateFileAsync(LOGFILE_NAME, CreationCollisionOption.ReplaceExisting);
                }
                LogFile = logFile;
            }
        }

        /// <summary>
        /// Returns true when the caller still has to act: OnErrorLogFound was invoked, or the case
        /// was not handled. Returns false when the files were discarded or an automatic send was
        /// attempted.
        /// </summary>
        public async Task<bool> HandleCrashReportAsync()
        {
            // A missing or unparsable preference falls back to asking the user.
            var reportSendingPreference = (SettingsStoreBase.ReportSendingPreferredHandling).AsEnum<EReportSendingOptions>() ?? EReportSendingOptions.ERSOpt_Ask;
            EDialogResult dr = EDialogResult.None;
            if (reportSendingPreference == EReportSendingOptions.ERSOpt_Ask)
            {
                dr = await CustomContentDialog.Show3OptionsDialogAsync(
                   Resources.GetStringOrDefault("Feedback", "Feedback"),
                   Resources.GetStringOrDefault("FeedbackLogFileFound", "Unfortunately your app has crashed on last execution. Would you like to sent a crash report?"),
                   Resources.GetString("Yes"),
                   Resources.GetString("Always"),
                   Resources.GetString("No"),
                   string.Format(Resources.GetString("Info_SettingRemembered"), Resources.GetString("LabelReportSending_Text"), Resources.GetString("Feedback")),
                   default, true, default, new MVVM.DialogID()
                   );
                // Primary is "Yes" for this report only. Secondary is "Always", which also stores
                // the send preference for later runs.
                if (dr == EDialogResult.Primary)
                {
                    OnErrorLogFound?.Invoke();
                    return true;
                }
                else if (dr == EDialogResult.Secondary)
                {
                    SettingsStoreBase.ReportSendingPreferredHandling = EReportSendingOptions.ERSOpt_Send.ToString();
                    OnErrorLogFound?.Invoke();
                    return true;
                }
            }
            // Reached from the stored preference, or after the dialog returned Tertiary ("No"). A
            // dialog result such as None matches none of these branches and falls through to the
            // unsupported-case log.
            if (reportSendingPreference == EReportSendingOptions.ERSOpt_DoNotSend
                || dr == EDialogResult.Tertiary)
            {
                await DeleteErrorLogFile();
                await DeleteFeedbackFile();
                return false;
            }
            else if (reportSendingPreference == EReportSendingOptions.ERSOpt_Send)
            {
                // SendFeedback writes _content into the feedback file, so it must run before the
                // delete calls clear that list.
                var success = await SendFeedback(isProblem: true,
                           shortFeedback: "Automatically sent problem report",
                           longFeedback: string.Empty);
                // If sending fails, the log and the cached lines are kept, so the next start
                // detects the crash again.
                if (success)
                {
                    await DeleteErrorLogFile();
                    await DeleteFeedbackFile();
                }
                return false;

            }

            RunningLog.Instance.WriteLine(string.Format("{0}: Unsupported case.", nameof(HandleCrashReportAsync)));
            return true;
        }

        /// <summary>
        /// Empties the log file instead of deleting it, so LogFile stays valid and EnsureLogfile
        /// does not recreate it.
        /// </summary>
        public async Task DeleteErrorLogFile()
        {
            await __lock__.WaitAsync();
            try
            {
                _content.Clear();
                var f = LogFile;
                if (f != null)
                {
                    await DataStorage.EmptyFileAsync(f);
                }
            }
            finally
            {
                __lock__.Release();
            }
        }

        /// <summary>
        /// Also clears _content. The feedback file is removed and its reference dropped, so
        /// GetFeedbackFile has to look it up again.
        /// </summary>
        public async Task DeleteFeedbackFile()
        {
            await __lock__.WaitAsync();
            try
            {
                _content.Clear();
                if (FeedbackFile != null)
                {
                    await FeedbackFile.DeleteAsync();
                    FeedbackFile = null;
                }
            }
            finally
            {
                __lock__.Release();
            }
        }

        /// <summary>
        /// Reuses a feedback file already on disk; otherwise it creates one only when there are
        /// cached log lines. Cached lines, if any, overwrite the file's text. An existing file with
        /// an empty cache keeps its old content and is still attached.
        /// </summary>
        private async Task GetFeedbackFile()
        {
            await __lock__.WaitAsync();
            try
            {
                var folder = await DataStorage.LocalFolder.GetLTSAsync();
                var fFile = await folder.TryGetFileAsync(Constants.ERROR_LOGFILE_FEEDBACKFILE);
                if (fFile != null)
                {
                    FeedbackFile = fFile;
                }
                else
                {
                    FeedbackFile = _content.Any() ? await folder.CreateFileAsync(Constants.ERROR_LOGFILE_FEEDBACKFILE, CreationCollisionOption.ReplaceExisting) : null;
                }
                if (_content.Any())
                {
                    await DataStorage.WriteFileAsync(FeedbackFile!, _content.JoinToText(), UnicodeEncoding.Utf8);
                }
            }
            finally
            {
                __lock__.Release();
            }
        }

        /// <summary>
        /// With attachLog false nothing is attached, but the feedback file is still prepared. The
        /// portal's success flag is returned unchanged.
        /// </summary>
        public async Task<bool> SendFeedback(bool isProblem, string shortFeedback, string longFeedback, bool attachLog = true)
        {
            await GetFeedbackFile();
            List<LTSFile> additionals = await AppLifetime.EnumAdditionalLogsAsync();
            if (FeedbackFile != null)
            {
                additionals.Add(FeedbackFile);
            }
            LTSFile[]? attachmentFiles = attachLog ? additionals.ToArray() : null;

            bool success = await PortalServices.Instance.SendFeedback(isProblem,
                shortFeedback,
                longFeedback,
                attachmentFiles);

            return success;
        }
    }
}
