/*
 * Code-behind for a WinUI XAML view whose only logic plugs markup loading into its base class's
 * overridable initialization step.
 */
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.Expands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Dental.Utils.MVVM;

namespace Dental.CAD.Views.Expands
{
    public sealed partial class SolbenorSettingsExpandView : SolbenorSettingsExpandViewT
    {
        /// <summary>
        /// InitializeComponent is generated from this partial class's XAML and builds the view's
        /// element tree.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
