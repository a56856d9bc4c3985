/*
 * Closes TypedUserControl over the CTCustomRegistrationVM view model in an abstract, non-generic
 * class, so derived views inherit the typed control without naming the generic argument
 * themselves.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Dental.CAD.ViewModels.CuTr;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;

namespace Dental.CAD.Views.CuTr
{
    public abstract class CTCustomRegistrationViewT : TypedUserControl<CTCustomRegistrationVM>
    {
        /// <summary>
        /// Only subclasses can call this. It passes two false flags to the TypedUserControl
        /// constructor and does nothing else.
        /// </summary>
        protected CTCustomRegistrationViewT() : base(false, false)
        {
        }
    }
}
