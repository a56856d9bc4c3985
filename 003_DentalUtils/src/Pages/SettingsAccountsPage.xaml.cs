/*
 * Settings page whose setup override only loads its XAML-defined controls.
 */
namespace Dental.Utils.Pages
{
    /// <summary>
    /// SettingsAccountsPage
    /// </summary>
    public sealed partial class SettingsAccountsPage : global::Dental.Utils.Pages.BaseSettingsPage
    {
        protected override void InitComponents()
        {
            // Builds the controls declared in the page's markup.
            this.InitializeComponent();
        }
    }
}
