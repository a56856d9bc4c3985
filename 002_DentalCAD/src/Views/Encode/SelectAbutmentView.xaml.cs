/*
 * The view's only code of its own routes the InitComponents hook to the generated
 * InitializeComponent.
 */
namespace Dental.CAD.Views.Encode
{
    public sealed partial class SelectAbutmentView : SelectAbutmentViewT
    {
        protected override void InitComponents() => InitializeComponent();

        public SelectAbutmentView()
        {
        }
    }
}
