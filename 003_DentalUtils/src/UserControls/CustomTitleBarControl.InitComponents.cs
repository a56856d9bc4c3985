/*
 * Routes the base class's InitComponents hook to the XAML-generated InitializeComponent, so this
 * title bar's markup loads when that hook is called.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.UserControls;

public sealed partial class CustomTitleBarControl : CustomTitleBarControlT
{
    protected override void InitComponents()
    {
        InitializeComponent();
    }
}
