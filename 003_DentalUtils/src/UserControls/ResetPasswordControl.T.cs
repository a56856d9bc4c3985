/*
 * Gives the reset-password control its ResetPasswordViewModel type, answers true to ConstructNewVM
 * and passes false, false to the base constructor.
 */
using Dental.Utils.Controls;
using Dental;
using Dental.Utils.ViewModels;

namespace Dental.Utils.UserControls
{
    public abstract class ResetPasswordControlT : TypedUserControl<ResetPasswordViewModel>
    {
        protected override bool ConstructNewVM => true;
        protected ResetPasswordControlT() : base(false, false)
        {
        }
    }
}
