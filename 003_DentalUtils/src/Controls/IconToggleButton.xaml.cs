/*
 * Toggle variant of the icon button that exposes a group name and a checked flag as dependency
 * properties, writing both through the base class's Set.
 */
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

public sealed partial class IconToggleButton : IconButtonBase
{
    /// <summary>
    /// The default is an empty string, not null.
    /// </summary>
    public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
        nameof(GroupName), typeof(string), typeof(IconToggleButton), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(IconToggleButton), new PropertyMetadata(false, (o, args) =>
    {
        // Passes each new value back through the IsChecked setter, so changes made directly to the
        // dependency property also go through Set.
        if(o is IconToggleButton uc) uc.IsChecked = (bool) args.NewValue;
    }));


    public IconToggleButton()
    {
        InitializeComponent();
        SetVisualState();
    }


    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => Set(GroupNameProperty, value);    
    }

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => Set(IsCheckedProperty, value);
    }
}
