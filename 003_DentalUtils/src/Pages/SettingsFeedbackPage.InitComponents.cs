/*
 * Runs InitializeComponent whenever the base page class calls its InitComponents override.
 */
namespace Dental.Utils.Pages
{
    public sealed partial class SettingsFeedbackPage : global::Dental.Utils.Pages.SettingsFeedbackPageT
    {
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
