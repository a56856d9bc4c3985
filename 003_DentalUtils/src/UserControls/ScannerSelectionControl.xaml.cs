using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.UserControls;

/// <summary>
///     A pop-up control to allow the user to pick a scanner, from those that are detected as present on the system.
/// </summary>
public sealed partial class ScannerSelectionControl : ScannerSelectionControlT, Popups.IContentBoxControl
{
    public ScannerSelectionControl()
    {
    }

    public Popups.ContentBoxViewModelBase? Model
    {
        // Exposes the bound entity to the pop-up host as its view model.
        get => Data.Entity;
    }

    /// <inheritdoc />
    protected override void InitComponents()
    {
        // Loads the XAML tree; the x:Bind paths on Data.Entity and Data.SourceType read from it,
        // so this must run before those bindings are used.
        this.InitializeComponent();
    }
}
