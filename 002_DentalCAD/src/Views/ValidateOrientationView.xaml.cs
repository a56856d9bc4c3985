using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Dental.CAD.Views;

/// <summary>
/// Shows the checkup components of the view model as a nice collection.
/// </summary>
public abstract class ValidateOrientationViewT : TypedUserControl<ValidateOrientationVM>
{
    /// <summary>
    /// Non-generic base so the XAML root element can name this view's model type; the two flags
    /// passed to TypedUserControl are left as the base defines them.
    /// </summary>
    protected ValidateOrientationViewT() : base(false, false) { }
}

/// <summary>
/// Shows the checkup components of the view model as a nice collection.
/// </summary>
public sealed partial class ValidateOrientationView : ValidateOrientationViewT
{
    /// <summary>
    /// Hands the generated XAML setup to the base, which decides when it runs.
    /// </summary>
    protected override void InitComponents() => this.InitializeComponent();
}
