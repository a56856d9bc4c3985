/*
 * Hands the XAML-generated component setup to the base MeshRegistrationViewT through its
 * initialization hook.
 */
namespace Dental.CAD.Views;

public sealed partial class MeshRegistrationView : MeshRegistrationViewT
{
    /// <summary>
    /// Delegates to the InitializeComponent that XAML generates for this partial class.
    /// </summary>
    protected override void InitComponents()
        => InitializeComponent();
}
