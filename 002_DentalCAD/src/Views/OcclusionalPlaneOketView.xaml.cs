/*
 * Abstract partial base that binds a TypedUserControl to OcclusionalPlaneOketViewModel.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract partial class OcclusionalPlaneOketViewT : TypedUserControl<OcclusionalPlaneOketViewModel>
{
    protected OcclusionalPlaneOketViewT() : base(false, false) {}
}
