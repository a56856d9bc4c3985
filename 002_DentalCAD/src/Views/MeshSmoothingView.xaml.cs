/*
 * Code-behind for a XAML view; the InitComponents override loads its markup through the generated
 * InitializeComponent.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshSmoothingView : MeshSmoothingViewT
    {
        public MeshSmoothingView()
        {
        }

        protected override void InitComponents() => InitializeComponent();
    }
}
