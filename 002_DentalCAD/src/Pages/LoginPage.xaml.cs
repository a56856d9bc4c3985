/*
 * Code-behind for the login page's XAML markup. The partial class extends LoginPageT and supplies
 * its component setup step, which loads the page's markup.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT;

namespace Dental.CAD.Pages;

public sealed partial class LoginPage : LoginPageT
{
    /// <summary>
    /// Overrides the base hook so that the XAML-generated InitializeComponent builds this page's
    /// controls from its markup.
    /// </summary>
    protected override void InitComponents()
    {
        InitializeComponent();
    }
}
