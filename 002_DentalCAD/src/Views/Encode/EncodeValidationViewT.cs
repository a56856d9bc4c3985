/*
 * Gives encode validation views a non-generic abstract base that fixes the typed user control's
 * view model type to EncodeValidationVM.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Dental.Utils.Controls;
using Dental.CAD.ViewModels.Encode;

namespace Dental.CAD.Views.Encode
{
    public abstract class EncodeValidationViewT : TypedUserControl<EncodeValidationVM>
    {
        /// <summary>
        /// Protected, so only derived views can construct it; it always passes false for both the
        /// init and initOnSwitch base arguments.
        /// </summary>
        protected EncodeValidationViewT()
            :base(init: false, initOnSwitch: false)
        {
        }
    }
}
