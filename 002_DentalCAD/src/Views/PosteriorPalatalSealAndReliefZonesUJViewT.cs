/*
 * Closes the generic typed user control over one view-model type, giving derived views a
 * non-generic base class.
 */
using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views
{
    public abstract class PosteriorPalatalSealAndReliefZonesUJViewT : Dental.Utils.Controls.TypedUserControl<PosteriorPalatalSealAndReliefZoneUJViewModel>
    {
        /// <summary>
        /// Only derived views can construct this; both base constructor flags are fixed at false.
        /// </summary>
        protected PosteriorPalatalSealAndReliefZonesUJViewT() : base(false, false) { }
    }
}
