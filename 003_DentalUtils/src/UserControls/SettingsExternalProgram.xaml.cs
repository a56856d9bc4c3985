/*
 * Loads the control's XAML-generated layout through the InitComponents override declared by its
 * typed base.
 */
using Microsoft.UI.Xaml;

namespace Dental.Utils.UserControls
{
    public sealed partial class SettingsExternalProgram : SettingsExternalProgramT
    {
        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
