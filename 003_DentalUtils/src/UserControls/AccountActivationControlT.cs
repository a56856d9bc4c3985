/*
 * Fixes the view model type of the generic TypedUserControl to AccountActivationViewModel behind a
 * non-generic class that the markup class derives from.
 */
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using Windows.Foundation;
using Windows.UI.Popups;

namespace Dental.Utils.UserControls
{
    public abstract class AccountActivationControlT : TypedUserControl<AccountActivationViewModel>
    {
        protected override bool ConstructNewVM => true;

        /// <summary>
        /// Protected on an abstract class, so only subclasses run it; the false flag passes
        /// unchanged to the base constructor.
        /// </summary>
        protected AccountActivationControlT() : base(false)
        {

        }

    }
}
