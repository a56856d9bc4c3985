/*
 * Ties the activation page to its view model type through a non-generic abstract base, which the
 * XAML-backed partial page can derive from. The base constructor also fixes the page's view-model
 * navigation flags.
 */
using Dental.CAD.ViewModels;
using Dental.CAD.Logic;
using Dental.Utils.Controls;
using Windows.ApplicationModel.Core;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Dispatching;
using Windows.Security.Credentials.UI;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.Pages
{
    public abstract class ActivationPageT : AsyncInitTypedPage<ActivationPageViewModel>
    {
        protected ActivationPageT():base(false)
        {
            // Both flags are set before any navigation, so each ActivationPage instance starts
            // with them enabled.
            NavigateToParameterVM = true;
            NavigateToNewVM = true;
        }
    }

    public sealed partial class ActivationPage : ActivationPageT
    {
        #region Methods

        protected override void InitComponents() => InitializeComponent();
        #endregion
    }
}
