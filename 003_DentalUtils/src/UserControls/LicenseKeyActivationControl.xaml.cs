/*
 * User control that attaches a barcode scanner while it is loaded, stops scanning on unload, and
 * picks a flyout or full-page visual state.
 */
using Microsoft.UI.Xaml;

namespace Dental.Utils.UserControls;

public sealed partial class LicenseKeyActivationControl : LicenseKeyActivationControlT
{
    public bool IsFlyOut
    {
        get => (bool)GetValue(IsFlyOutProperty);
        set => SetValue(IsFlyOutProperty, value);
    }
    /// <summary>
    /// Defaults to false, so the control uses the full-page state unless this is set.
    /// </summary>
    public static readonly DependencyProperty IsFlyOutProperty = DependencyProperty.Register(nameof(IsFlyOut), typeof(bool), typeof(LicenseKeyActivationControl), new PropertyMetadata(false));

    public LicenseKeyActivationControl()
    {
        Loaded += (sender, args) =>
        {
            // If Data.Entity is null, nothing is attached.
            Data.Entity?.Scanner.Set(BarcodeScanner, false, true, true);
        };
        Unloaded += (sender, args) =>
        {
            Data.Entity?.StopScan();
        };
    }

    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // This state is read only on load, so changing IsFlyOut later does not switch layouts.
        VisualStateManager.GoToState(this, IsFlyOut ? nameof(FlyOut) : nameof(FullPage), true);
    }

    protected override void InitComponents() => InitializeComponent();
}
