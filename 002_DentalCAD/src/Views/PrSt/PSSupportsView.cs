/*
 * Sealed view deriving from PSSupportsViewT, supplying its component setup.
 */
namespace Dental.CAD.Views.PrSt;

public sealed partial class PSSupportsView: PSSupportsViewT
{
  /// <summary>
  /// Routes the base class's setup hook to InitializeComponent.
  /// </summary>
  protected override void InitComponents() => InitializeComponent();
}
