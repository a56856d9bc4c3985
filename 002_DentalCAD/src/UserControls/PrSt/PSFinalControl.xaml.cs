/*
 * Sealed XAML control whose InitComponents override runs the generated InitializeComponent.
 */
namespace Dental.CAD.UserControls.PrSt
{
    public sealed partial class PSFinalControl : PSFinalControlT
    {
        public PSFinalControl()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
