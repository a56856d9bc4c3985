#pragma warning disable CS1591
namespace Dental.Utils.UserControls;

/// <summary>
/// Interaction logic for LoginControlCad.xaml
/// </summary>
public sealed partial class LoginControlCad : LoginControlCadT
{
    /// <summary>
    /// Called by the LoginControlCadT base to load the XAML-generated LoginControlCad content.
    /// </summary>
    protected override void InitComponents()
    {
        this.InitializeComponent();
    }
}
