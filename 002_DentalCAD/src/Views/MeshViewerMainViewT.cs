/*
 * Fixes TypedUserControl to MeshViewerMainViewModel as an abstract, non-generic base class.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class MeshViewerMainViewT : TypedUserControl<MeshViewerMainViewModel>
{
	protected MeshViewerMainViewT() : base(false, false) { }
}
