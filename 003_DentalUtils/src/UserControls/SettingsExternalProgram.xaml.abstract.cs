/*
 * Binds the typed control base to ExternalProgramModel in a non-generic class, which the XAML
 * settings control below inherits from.
 */
using Dental.Utils.Controls;
using Dental.Utils.Models;

namespace Dental.Utils.UserControls
{
    public abstract class SettingsExternalProgramT : TypedUserControl<ExternalProgramModel>
    {
        protected SettingsExternalProgramT() : base(false, false)
        {

        }
    }
}
