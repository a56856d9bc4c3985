namespace Dental.CAD.Views;

/// <summary>
/// Abstract base that fixes the view model type to MeshRelaxingViewModel for derived views.
/// </summary>
public abstract class MeshRelaxingViewT : Dental.Utils.Controls.TypedUserControl<ViewModels.MeshRelaxingViewModel>
{
   protected MeshRelaxingViewT() : base(false, false) {}
}
