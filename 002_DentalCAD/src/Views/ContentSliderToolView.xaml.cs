/*
 * Runs the XAML-generated InitializeComponent when the base class invokes InitComponents.
 */
namespace Dental.CAD.Views
{
    public sealed partial class ContentSliderToolView : ContentSliderToolViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
