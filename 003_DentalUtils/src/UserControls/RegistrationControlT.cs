/*
 * An abstract base that ties TypedUserControl to RegistrationViewModel, with ConstructNewVM set to
 * true.
 */
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls
{
    public abstract class RegistrationControlT : Dental.Utils.Controls.TypedUserControl<RegistrationViewModel>
    {
        protected override bool ConstructNewVM => true;

        protected RegistrationControlT() : base(false, false) { }
    }
}
