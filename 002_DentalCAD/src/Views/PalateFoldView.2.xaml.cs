using Dental.CAD.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views
{
    public sealed partial class PalateFoldView : PalateFoldViewT
    {
        /// <summary>
        /// Hands the base class the generated XAML loader to run.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }

    /// <summary>
    /// XAML cannot name a generic base type, so this non-generic subclass fixes the view model type
    /// for the panel.
    /// </summary>
    public abstract class PosteriorPalatalSealAndReliefZonesUJViewT : Dental.Utils.Controls.TypedUserControl<PosteriorPalatalSealAndReliefZoneUJViewModel>
    {
        protected PosteriorPalatalSealAndReliefZonesUJViewT() : base(false, false) { }
    }
}
