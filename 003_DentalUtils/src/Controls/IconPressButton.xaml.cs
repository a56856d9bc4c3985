/*
 * Icon button with a bindable bool checked state; values set through the property system, such as
 * bindings, are routed back through the IsChecked setter and on to the base class Set.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Utils.Controls;

public sealed partial class IconPressButton : IconButtonBase
{
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(IconPressButton),
            new PropertyMetadata(default(bool), (o, args) =>
            {
                // The callback does nothing when the sender is not an IconPressButton.
                var s = o as IconPressButton;
                if (s is null)
                    return;
                s.IsChecked = (bool)args.NewValue;
            }));

    public IconPressButton()
    {
        // SetVisualState runs only after InitializeComponent has loaded the XAML.
        this.InitializeComponent();
        SetVisualState();
    }

    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { Set(IsCheckedProperty, value); }
    }
}
