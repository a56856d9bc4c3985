/*
 * Code-behind that ties the setup view's XAML to a user control typed for PSSetupVM, loading the
 * markup through InitializeComponent.
 */
using Dental.CAD.ViewModels.PrSt;
using Dental.Utils.Controls;

namespace Dental.CAD.Views.PrSt;

public abstract class PSSetupViewT : TypedUserControl<PSSetupVM>;

public sealed partial class PSSetupView : PSSetupViewT
{
    protected override void InitComponents() => InitializeComponent();
}
