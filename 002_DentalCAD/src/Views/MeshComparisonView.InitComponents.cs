/*
 * Overrides the base class's InitComponents hook so that it runs InitializeComponent for this
 * view.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshComparisonView : MeshComparisonViewT
    {
        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
