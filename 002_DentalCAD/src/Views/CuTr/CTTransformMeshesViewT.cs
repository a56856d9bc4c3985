using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.CuTr;

/// <summary>
/// A custom, typed <see cref="UserControl"/> for viewing items with type <see cref="CTTransformMeshesVM"/>.
/// </summary>
public abstract class CTTransformMeshesViewT : TypedUserControl<CTTransformMeshesVM>
{
    /// <summary>
    /// Passes the same two false flags as the stop areas view.
    /// </summary>
    protected CTTransformMeshesViewT()
        : base(false, false)
    {
    }
}
