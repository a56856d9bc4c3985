/*
 * Abstract sidebar base typed to ActivationViewModel, passing false for both base constructor
 * flags.
 */
using Dental.Utils.Controls;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls
{
    public abstract class LicenseKeyActivationControlT : TypedInSidebarControl<ActivationViewModel>
    {
        protected LicenseKeyActivationControlT() : base(false, false)
        {
        }
    }
}
