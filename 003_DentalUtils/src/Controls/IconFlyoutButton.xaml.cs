/*
 * Keeps an optional flyout in a dependency property and, when its click handler fires, opens that
 * flyout anchored to the control itself.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

public sealed partial class IconFlyoutButton
{
    public IconFlyoutButton() {
        InitializeComponent();
        SetVisualState();
    }

    public static readonly DependencyProperty FlyoutProperty = DependencyProperty.Register(
        nameof(Flyout),
        typeof(FlyoutBase),
        typeof(IconFlyoutButton),
        new PropertyMetadata(null));

    public FlyoutBase? Flyout {
        get => (FlyoutBase?)GetValue(FlyoutProperty);
        set => this.Set(FlyoutProperty, value);
    }


    void ButtonBase_OnClick(object sender, RoutedEventArgs _) {
        // With no flyout set (the registered default is null), a click does nothing.
        Flyout?.ShowAt(this);
    }
}
