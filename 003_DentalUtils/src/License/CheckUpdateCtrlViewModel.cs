/*
 * View model for the update notice: it turns the new version, an optional more-information link
 * and a mandatory flag into bindable texts and visibilities. All values are fixed in the
 * constructor; the texts come from localized resource strings formatted with the running app
 * version or the new version, and the link is shown only when its string parses as a URI.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;

namespace Dental.Utils.License;

public class CheckUpdateCtrlViewModel : MVVM.ViewModelBase
{
    public readonly UIPropertyC<string> CurrentVersion;
    public readonly UIPropertyC<string> NewVersion;
    public readonly UIPropertyS<Visibility> MandatoryTextVisibility;
    public readonly UIPropertyC<string> MandatoryText;
    public readonly UIPropertyS<Visibility> MoreInformationVisibility;
    public readonly UIPropertyC<Uri> MoreInformationUri;

    /// <summary>
    /// Initializes the view model with default values.
    /// </summary>
    public CheckUpdateCtrlViewModel()
        : this(new Version(), string.Empty, false)
    {
    }

    /// <summary>
    /// Initializes the view model with the given parameters.
    /// </summary>
    public CheckUpdateCtrlViewModel(Version newVersion, string moreInformationUri, bool isMandatory)
    {
        // Shows the running app's version in the CheckUpdate_CurrentVersion resource text;
        // NewVersion and MandatoryText format the new version the same way.
        CurrentVersion = new UIPropertyC<string>(UID(nameof(CurrentVersion)),
                                                 new UIPropertyCA<string>(null,
                                                                          Resources.GetString("CheckUpdate_CurrentVersion",
                                                                                              Dental.Utils.Resources.AppVersion),
                                                                          null, null),
                                                 false);
        NewVersion = new UIPropertyC<string>(UID(nameof(NewVersion)),
                                             new UIPropertyCA<string>(null,
                                                                      Resources.GetString("CheckUpdate_NewVersion", newVersion),
                                                                      null, null),
                                             false);
        // The mandatory note is visible only when isMandatory is true; the parameterless
        // constructor passes false, so it stays collapsed.
        MandatoryTextVisibility = new UIPropertyS<Visibility>(UID(nameof(MandatoryTextVisibility)),
                                                              new UIPropertyCA<Visibility>(null,
                                                                                           isMandatory ? Visibility.Visible : Visibility.Collapsed,
                                                                                           null, null));
        MandatoryText = new UIPropertyC<string>(UID(nameof(MandatoryText)),
                                                new UIPropertyCA<string>(null,
                                                                         Resources.GetString("CheckUpdate_MandatoryText", newVersion),
                                                                         null, null),
                                                false);
        // Both link properties start without a value; the branch below sets them from
        // moreInformationUri.
        MoreInformationVisibility = new UIPropertyS<Visibility>(UID(nameof(MoreInformationVisibility)),
                                                                null);
        MoreInformationUri = new UIPropertyC<Uri>(UID(nameof(MoreInformationUri)), null, false);

        // A null, empty or whitespace string hides the link, which is what the parameterless
        // constructor produces.
        if (string.IsNullOrWhiteSpace(moreInformationUri))
        {
            MoreInformationVisibility.Set(Visibility.Collapsed);
        }
        else
        {
            try
            {
                // The Uri is set before the visibility, so a string that new Uri rejects, such as
                // a relative path, throws before the link becomes visible; the exception is logged
                // and the link stays hidden.
                MoreInformationUri.Set(new Uri(moreInformationUri));
                MoreInformationVisibility.Set(Visibility.Visible);
            }
            catch (Exception exc)
            {
                MoreInformationVisibility.Set(Visibility.Collapsed);
                RunningLog.Instance.LogException(exc);
            }
        }
    }
}
