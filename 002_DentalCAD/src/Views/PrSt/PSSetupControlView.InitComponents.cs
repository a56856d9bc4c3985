/*
 * Partial view whose InitComponents override sets up its components by calling
 * InitializeComponent.
 */
namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSSetupControlView : PSSetupControlViewT
    {
        public PSSetupControlView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
