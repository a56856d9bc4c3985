/*
 * Settings page code-behind that loads its XAML content from an InitComponents override.
 */
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;

namespace Dental.Utils.Pages
{
    public sealed partial class SettingsPersonalizationPage : BaseSettingsPage
    {
        /// <summary>
        /// Empty; the XAML loads in InitComponents instead.
        /// </summary>
        public SettingsPersonalizationPage()
        {
        }

        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
