/*
 * XAML code-behind view deriving from MeshRelaxingViewT.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshRelaxingView : MeshRelaxingViewT
    {
        public MeshRelaxingView()
        {
        }

        /// <summary>
        /// Runs the XAML-generated loader for this view's markup.
        /// </summary>
        protected override void InitComponents() => InitializeComponent();
    }
}
