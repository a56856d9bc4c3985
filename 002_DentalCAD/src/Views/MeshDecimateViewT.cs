/*
 * Gives mesh decimation views an abstract, non-generic base bound to MeshDecimateViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class MeshDecimateViewT : TypedUserControl<MeshDecimateViewModel>
{
  protected MeshDecimateViewT()
    : base(false, false) { }
}
