/*
 * Abstract base control bound to the mesh editor export view model; derived views supply its
 * content.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views
{
    public abstract class MeshEditorExportViewT : TypedUserControl<MeshEditorExportViewModel>
    {
        protected MeshEditorExportViewT() : base(false, false)
        {
        }
    }
}
