/*
 * Abstract, non-generic base that ties a view's user control to MeshRemeshViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;
public abstract class MeshRemeshViewT : TypedUserControl<MeshRemeshViewModel>
{
    protected MeshRemeshViewT() : base(false, false)
    {
    }
}
