using Dental.Manager.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.ErrorHandling;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
  /// <summary>
  /// The FeedbackViewModel provides the data and the behavior for sending user feedback for error reports and suggestions.<br />
  /// Entries or elements that are of special interest in the MVVM-Interface are: <br />
  /// . The property IsProblem states whether this is an error report (true) or a suggestion (false). <br />
  /// . The properties MaxShortFeedbackLength, MaxLongFeedbackLength tell how long description texts can be. <br />
  /// . The RelayCommand SendFeedbackCmd starts the submission of the feedback.<br />
  /// . The property AttachLogs tells whether the crash log files shall be sent.<br />
  /// </summary>
  public class FeedbackViewModel : ViewModelWithHelp
  {
    public readonly UIPropertyC<string> ReportSendingPreferredHandling;
    public readonly ObservableCollection<KeyValuePair<string, string>> ReportSendingOptions;

    // For this automatic start/report sending we need some helpers ...
    public static bool AutomaticReport { get; set; } // this is set as we want to show the ProblemReport screen, but have not yet shown it and attempted to send the automatic report
    public FeedbackViewModel() : base()
    {
      // Called after each change of the option and stores the new value whatever its source.
      void AfterReportSettingChanged(bool enforce, bool code, UIPropertyBase<string> self)
      {
        SettingsStoreBase.ReportSendingPreferredHandling = self.Value;
      }

      ReportSendingOptions = new ObservableCollection<KeyValuePair<string, string>>(new List<KeyValuePair<string, string>>()
      {
        new(EReportSendingOptions.ERSOpt_Ask.ToString(),      Resources.GetString(EReportSendingOptions.ERSOpt_Ask.ToString())),
        new(EReportSendingOptions.ERSOpt_Send.ToString(),     Resources.GetString(EReportSendingOptions.ERSOpt_Send.ToString())),
        new(EReportSendingOptions.ERSOpt_DoNotSend.ToString(),Resources.GetString(EReportSendingOptions.ERSOpt_DoNotSend.ToString())),
      });

      // A stored value that does not parse as EReportSendingOptions falls back to Ask; every later
      // change writes straight back to the settings store.
      ReportSendingPreferredHandling = new UIPropertyC<string>(UID(), new UIPropertyCA<string>(AfterReportSettingChanged, null,
                                                               (Conversions.AsEnum<EReportSendingOptions>(SettingsStoreBase.ReportSendingPreferredHandling) ?? EReportSendingOptions.ERSOpt_Ask).ToString()));

      IsProblem = new UIPropertyS<bool>(UID());
      IsSuggestion = new UIPropertyS<bool>(UID());

      MaxShortFeedbackLength = new UIPropertyS<int>(UID(), new UIPropertyCA<int>(null, 150));
      ShortFeedback = new UIPropertyC<string>(UID());
      ShortFeedbackLength = new UIPropertyC<string>(UID(),
                              UIAutoCompute.Get(ShortFeedback, MaxShortFeedbackLength, (feedback, maxFeedbackLength) => $"{feedback?.Length ?? 0}/{maxFeedbackLength}"));

      MaxLongFeedbackLength = new UIPropertyS<int>(UID(), new UIPropertyCA<int>(null, 1000));
      LongFeedback = new UIPropertyC<string>(UID());
      LongFeedbackLength = new UIPropertyC<string>(UID(),
                             UIAutoCompute.Get(LongFeedback, MaxLongFeedbackLength, (feedback, maxFeedbackLength) => $"{feedback?.Length ?? 0}/{maxFeedbackLength}"));

      CanSend = new UIPropertyS<bool>(UID(), UIAutoCompute.Get(ShortFeedback, LongFeedback, MaxShortFeedbackLength, MaxLongFeedbackLength, (shortFeedback, longFeedback, maxShortFeedbackLength, maxLongFeedbackLength) =>
      {
        // Both texts must be non-blank and within their limits, for example 151 characters in the
        // short text with the limit 150 blocks sending.
        return !string.IsNullOrWhiteSpace(shortFeedback) && !string.IsNullOrWhiteSpace(longFeedback) && shortFeedback.Length <= maxShortFeedbackLength && longFeedback.Length <= maxLongFeedbackLength;
      }));

      AttachLogs = new UIPropertyS<bool>(UID());

      // IsProblem and IsSuggestion are separate properties; nothing here keeps them opposite, so
      // callers must set them together.
      IsSuggestion.Set(true, false);
      AttachLogs.Set(true, false);

      SendFeedbackCmd = new AsyncRelayCommand(RCCA(), new AsyncRelayCommand.CA(true, CanSend), SendFeedbackCmdAsync);

      // Consumed once: the flag is cleared here so only the first view model created after it was
      // set opens as a problem report.
      if (AutomaticReport)
      {
        AutomaticReport = false;

        IsProblem.Set(true, false);
        ShortFeedback.Set(Resources.GetStringOrDefault("FeedbackProblemReport", "Problem report"), false);
      }
    }

    public IRelayCommand SendFeedbackCmd { get; }

    private async Task SendFeedbackCmdAsync()
    {
      if (UserAccount.Instance.IsGuest.Value)
      {
        string email = await CustomContentDialog.ShowTextFieldDialogAsync(Resources.GetStringOrDefault("Feedback", "Feedback"),
                                                                                                        Resources.GetStringOrDefault("FeedbackDefineEmail", "FeedbackDefineEmail"),
                                                                                                        Resources.GetStringOrDefault("Email", "Email"));
        // A blank or cancelled e-mail entry aborts sending, leaving the form and the temporary
        // files as they are.
        if (string.IsNullOrWhiteSpace(email))
          return;

        // Prepends the guest's address to the long text, so the sent text can exceed
        // MaxLongFeedbackLength; CanSend is not checked again here.
        LongFeedback.Set("Guests Email: " + email + "<br />" + LongFeedback.Value, false);
      }

      if (await CrashErrorLog.Current.SendFeedback(IsProblem.Value, ShortFeedback.Value, LongFeedback.Value, AttachLogs.Value))
      {
        IsSuggestion.Set(true, false);
        AttachLogs.Set(true, false);
        ShortFeedback.Set("", false);
        LongFeedback.Set("", false);
        // Set directly as well, so the counters show "0/150" and "0/1000" at once after the fields
        // are cleared.
        ShortFeedbackLength.Set($"0/{MaxShortFeedbackLength.Value}", false);
        LongFeedbackLength.Set($"0/{MaxLongFeedbackLength.Value}", false);

        await MessageBox.ShowOkAsync(Resources.GetStringOrDefault("Feedback", "Feedback"),
          Resources.GetStringOrDefault("FeedbackSent", "Thank you for submitting your feedback."));
      }
      else
      {
        await MessageBox.ShowOkAsync(Resources.GetStringOrDefault("Feedback", "Feedback"),
          Resources.GetStringOrDefault("FeedbackFailed", "Unfortunately your feedback was not sent. Please retry."));
        return;
      }
      // The error log and feedback files are deleted and the page is left only after sending
      // succeeded, so a retry after failure still has them.
      await CrashErrorLog.Current.DeleteErrorLogFile();
      await CrashErrorLog.Current.DeleteFeedbackFile();
      await SettingsViewModelBase.GoBackAsync();
    }

    public UIPropertyS<int> MaxShortFeedbackLength { get; }
    public UIPropertyS<int> MaxLongFeedbackLength { get; }

    public UIPropertyS<bool> IsProblem { get; }
    public UIPropertyS<bool> IsSuggestion { get; }

    public UIPropertyC<string> ShortFeedback { get; }
    public UIPropertyC<string> ShortFeedbackLength { get; }

    public UIPropertyC<string> LongFeedback { get; }
    public UIPropertyC<string> LongFeedbackLength { get; }

    public UIPropertyS<bool> AttachLogs { get; }

    public UIPropertyS<bool> CanSend { get; }
  }
}
