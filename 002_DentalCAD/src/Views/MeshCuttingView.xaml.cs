/*
 * Code-behind that runs the view's XAML-generated InitializeComponent through the overridable
 * InitComponents hook.
 */
namespace Dental.CAD.Views
{
    /// <summary>
    /// MeshCuttingView
    /// </summary>
    public sealed partial class MeshCuttingView : MeshCuttingViewT
    {
        protected override void InitComponents() => InitializeComponent();
    }
}
