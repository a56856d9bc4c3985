/*
 * Code-behind for the teeth positioning view, which only supplies its XAML component setup.
 */
using Dental.CAD.ViewModels;
using Dental.CAD.ViewModels.LibEd;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml.Controls;
namespace Dental.CAD.Views.LibEd
{
    public sealed partial class TeethPositioningView : TeethPositioningViewT
    {
        /// <summary>
        /// Hands the base type's setup hook to the XAML-generated InitializeComponent, which builds
        /// this view's controls.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
