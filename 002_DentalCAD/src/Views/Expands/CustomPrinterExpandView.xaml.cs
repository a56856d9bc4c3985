/*
 * Code-behind joining this view's XAML markup to its generic base class.
 */
namespace Dental.CAD.Views.Expands
{
    public sealed partial class CustomPrinterExpandView : CustomPrinterExpandViewT
    {
        /// <summary>
        /// Builds the controls declared in the XAML when the base invokes this hook.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
