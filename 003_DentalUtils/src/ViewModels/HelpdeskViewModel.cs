using Dental.Manager.ViewModels;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels
{
  /// <summary>
  /// The HelpdeskViewModel is the main class which provides access to the fields of the helpdesk dialog and its behavior<br />
  /// Entries or elements that are of special interest in the MVVM-Interface are: <br />
  /// . The properties SupportEmail and SupportLink contain the support information, accessible from the MVVM-Interface. <br />
  /// </summary>
  public class HelpdeskViewModel : ViewModelWithHelp
  {
    public readonly UIPropertyC<string> SupportEmail;
    public readonly UIPropertyC<string> SupportLink;

    public HelpdeskViewModel() : base()
    {
      SupportEmailCmd = new AsyncRelayCommand(RCCA(), null,
                                                      SupportEmailImplAsync);
      SupportLinkCmd = new AsyncRelayCommand(RCCA(), null,
                                                     SupportLinkImplAsync);

      SupportEmail = new UIPropertyC<string>(UID(), new UIPropertyCA<string>(null, Resources.GetStringOrDefault("SupportEmailAddress")));
      SupportLink = new UIPropertyC<string>(UID(), new UIPropertyCA<string>(null, Resources.GetStringOrDefault("HelpDesk")));

      CopyFieldCmd = new RelayCommand<string>(RCCA(), null, (field) =>
        {
          // Unknown field names copy an empty string rather than failing.
          Extensions.CopyToClipboard(field switch
          {
            nameof(SupportEmail) => SupportEmail.Value,
            nameof(SupportLink) => SupportLink.Value,
            _ => string.Empty,
          });
        });
    }

    public IRelayCommand CopyFieldCmd { get; }
    public IRelayCommand SupportEmailCmd { get; }
    public IRelayCommand SupportLinkCmd { get; }
    private async Task SupportEmailImplAsync()
    {
      try
      {
        // No check for an empty address here, unlike the link command; launch errors are logged,
        // not shown.
        await Extensions.LaunchURIAsync("mailto:" + SupportEmail.Value);
      }
      catch (System.Exception ex)
      {
        RunningLog.Instance.LogException(ex);
      }
    }

    private async Task SupportLinkImplAsync()
    {
      // Nothing to open when the resource text is missing or blank.
      if (string.IsNullOrWhiteSpace(SupportLink.Value))
        return;

      try
      {
        await Extensions.LaunchURIAsync(SupportLink.Value);
      }
      catch (System.Exception ex)
      {
        RunningLog.Instance.LogException(ex);
      }
    }
  }
}
