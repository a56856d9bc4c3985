/*
 * Code-behind for the mesh viewer main view, loading its XAML markup through the InitComponents
 * override.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshViewerMainView : MeshViewerMainViewT
    {
        public MeshViewerMainView()
        {
        }

        protected override void InitComponents()
        {
            // InitializeComponent is generated from the paired XAML file and builds the declared
            // elements.
            this.InitializeComponent();
        }
    }
}
