/*
 * Code-behind that routes the base class's InitComponents override to the XAML-generated
 * InitializeComponent.
 */
namespace Dental.CAD.Views.Expands;

public sealed partial class DentureBorderEditingExpandView : DentureBorderEditingExpandViewT
{
    protected override void InitComponents() => InitializeComponent();
}
