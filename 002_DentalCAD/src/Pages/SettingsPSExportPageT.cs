using Dental.Utils.Controls;
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.CAD.Pages;

/// <summary>
/// Typed page with viewmodel for "Settings" page for "PS export" module
/// </summary>
public abstract class SettingsPSExportPageT : AsyncInitTypedPage<SettingsPSExportViewModel> {

    /// <summary>
    /// Constructs data model on page construction
    /// </summary>
    protected override bool ConstructNewVM => true;

    /// <summary>
    /// Saving here keeps edits when the user leaves the page. The null check skips the save when no
    /// view model is attached.
    /// </summary>
    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e) {
        TypedDataContext?.SaveSettings();
        base.OnNavigatingFrom(e);
    }

    /// <summary>
    /// Also saves on focus loss, so settings persist even if the page is never navigated away from.
    /// </summary>
    protected override void OnLostFocus(RoutedEventArgs e) {
        TypedDataContext?.SaveSettings();
        base.OnLostFocus(e);
    }

    protected SettingsPSExportPageT() : base(false) {
    }
}
