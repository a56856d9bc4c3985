/*
 * Code-behind that attaches this page's XAML markup to its base page type.
 */
namespace Dental.CAD.Pages
{
    public sealed partial class SettingsProjectSetupPage : SettingsProjectSetupPageT
    {
        /// <summary>
        /// Overrides the base hook to build the controls declared in XAML.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
