/*
 * Button control built on IconButtonBase that adds a string GroupName dependency property and
 * applies its visual state once its XAML content is loaded.
 */
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI.ViewManagement;

namespace Dental.Utils.Controls;

public sealed partial class IconTextButton : IconButtonBase
{
    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => Set(GroupNameProperty, value);
    }

    /// <summary>
    /// The default is an empty string, so the getter returns empty rather than null until some
    /// other value is set.
    /// </summary>
    public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
        nameof(GroupName), typeof(string), typeof(IconTextButton), new PropertyMetadata(string.Empty));

    public IconTextButton()
    {
        this.InitializeComponent();
        // Runs after InitializeComponent so the XAML-defined content already exists when the
        // visual state is applied.
        SetVisualState();
    }
}
