/*
 * Calls the XAML-generated InitializeComponent from the base class's InitComponents override.
 */
namespace Dental.CAD.Views;

public sealed partial class SMFaceView : SMFaceViewT
{
    protected override void InitComponents() => InitializeComponent();
}
