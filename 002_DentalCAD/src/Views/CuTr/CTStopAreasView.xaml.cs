using Dental.CAD.ViewModels.CuTr;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.CuTr;

/// <summary>
/// A custom, typed <see cref="UserControl"/> for viewing items with type <see cref="CTStopAreasVM"/>.
/// </summary>
public abstract class CTStopAreasViewT : TypedUserControl<CTStopAreasVM>
{
    /// <summary>
    /// Both flags go to the TypedUserControl base unchanged; what they switch is defined there.
    /// </summary>
    protected CTStopAreasViewT()
        : base(false, false)
    {
    }
}

/// <summary>
/// Lists the stop area polylines and lets each one be switched on or off.
/// </summary>
public sealed partial class CTStopAreasView : CTStopAreasViewT
{
    /// <summary>
    /// The base calls this so the generated XAML loader populates the view's Data bindings.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}
