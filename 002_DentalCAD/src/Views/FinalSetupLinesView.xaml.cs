/*
 * Code-behind for the final setup lines view, pairing an abstract base bound to
 * FinalSetupLinesViewModel with a sealed XAML-backed class that loads its markup through
 * InitComponents.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;

namespace Dental.CAD.Views;

/// <summary>
/// Closes the generic TypedUserControl over the view model so the XAML partial class can name a
/// plain, non-generic base type.
/// </summary>
public abstract class FinalSetupLinesViewT : TypedUserControl<FinalSetupLinesViewModel>
{
    protected FinalSetupLinesViewT() : base(false, false) { }
}

public sealed partial class FinalSetupLinesView : FinalSetupLinesViewT
{
    protected override void InitComponents() => InitializeComponent();
}
