/*
 * Code-behind for a XAML page deriving from ResetPasswordPageT, adding only the hook that builds
 * the page's markup.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Dental.Utils.Controls;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Dental.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;
using Dental.Utils.ViewModels;

namespace Dental.CAD.Pages
{
    public sealed partial class ResetPasswordPage : ResetPasswordPageT
    {
        /// <summary>
        /// Routes the base class's InitComponents hook to the XAML-generated InitializeComponent,
        /// which creates the markup's controls whenever the base invokes it.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
