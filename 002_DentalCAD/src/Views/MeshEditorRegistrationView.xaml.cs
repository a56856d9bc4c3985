/*
 * Code-behind for a XAML view whose override builds the markup-defined controls.
 */
namespace Dental.CAD.Views
{
    public sealed partial class MeshEditorRegistrationView : MeshEditorRegistrationViewT
    {
        /// <summary>
        /// InitializeComponent is generated from the paired XAML file.
        /// </summary>
        protected override void InitComponents() { InitializeComponent(); }
    }
}
