/*
 * Supplies this view's component setup by overriding the base class's InitComponents hook, which
 * simply calls InitializeComponent.
 */
namespace Dental.CAD.Views;

public sealed partial class CutAllInOneView : CutAllInOneViewT
{
    protected override void InitComponents() => InitializeComponent();
}
