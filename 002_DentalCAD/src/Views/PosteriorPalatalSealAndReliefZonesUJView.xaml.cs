/*
 * Wires the generated XAML loading into the base view's InitComponents step by overriding it to
 * call InitializeComponent from the partial class.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System.Runtime.CompilerServices;

namespace Dental.CAD.Views
{
    public sealed partial class PosteriorPalatalSealAndReliefZonesUJView : PosteriorPalatalSealAndReliefZonesUJViewT
    {
        /// <summary>
        /// The base class decides when this runs.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
