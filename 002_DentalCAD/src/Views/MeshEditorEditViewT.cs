/*
 * Gives mesh editor edit views an abstract, non-generic base whose control is typed to
 * MeshEditorEditViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;


namespace Dental.CAD.Views
{
    public abstract class MeshEditorEditViewT:Dental.Utils.Controls.TypedUserControl<MeshEditorEditViewModel>
    {
        protected MeshEditorEditViewT() : base(false, false)
        {
        }
    }
}
