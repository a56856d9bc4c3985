/*
 * View code-behind that loads its XAML components in the InitComponents override, not in the empty
 * constructor.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshDecimateView : MeshDecimateViewT
    {
        public MeshDecimateView()
        {
        }

        protected override void InitComponents()
        {
            InitializeComponent();
        }
    }
}
