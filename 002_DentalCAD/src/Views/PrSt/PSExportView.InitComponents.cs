/*
 * Overrides InitComponents so that this view's setup runs through InitializeComponent.
 */
namespace Dental.CAD.Views.PrSt
{
    public sealed partial class PSExportView : PSExportViewT
    {
        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
