/*
 * Ties this view to MillingDiameterViewModel through an abstract base, and the sealed partial
 * view's InitComponents override runs the generated InitializeComponent.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class MillingDiameterViewT : TypedUserControl<MillingDiameterViewModel>
{
    protected MillingDiameterViewT() : base(false, false) {}
}

public sealed partial class MillingDiameterView: MillingDiameterViewT
{
    protected override void InitComponents() => InitializeComponent();
}
