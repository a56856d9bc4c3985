/*
 * Wires a view's XAML loading into its InitComponents override, and declares an abstract
 * user-control base typed to the relief zone tool view model.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Views;

public sealed partial class RapheMedianPlaneView : RapheMedianPlaneViewT
{
    /// <summary>
    /// Runs the generated InitializeComponent, which loads this view's XAML markup.
    /// </summary>
    protected override void InitComponents() => InitializeComponent();
}

public abstract class ReliefZoneViewT : TypedUserControl<ReliefZoneToolViewModel>
{
    protected ReliefZoneViewT() : base(false, false) {}
}
