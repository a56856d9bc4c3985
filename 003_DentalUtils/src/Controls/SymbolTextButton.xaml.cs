/*
 * Declares a button that shows a Symbol icon, with GroupName and Symbol as dependency properties
 * so XAML can bind or style them, and sets its visual state once its XAML is loaded.
 */
#pragma warning disable CS8305

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace Dental.Utils.Controls;

public sealed partial class SymbolTextButton : IconButtonBase
{
    /// <summary>
    /// The default is an empty string, not null, so GroupName reads as empty until it is assigned.
    /// </summary>
    public static readonly DependencyProperty GroupNameProperty =
       DependencyProperty.Register("GroupName", typeof(string), typeof(SymbolTextButton),
       new PropertyMetadata(string.Empty));
    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => this.Set(GroupNameProperty, value);
    }

    /// <summary>
    /// The icon is GlobalNavigationButton until Symbol is set.
    /// </summary>
    public static readonly DependencyProperty SymbolProperty =
       DependencyProperty.Register("Symbol", typeof(Symbol), typeof(SymbolTextButton),
       new PropertyMetadata(Symbol.GlobalNavigationButton));
    public Symbol Symbol
    {
        get => (Symbol)GetValue(SymbolProperty);
        set => this.Set(SymbolProperty, value);
    }
    public SymbolTextButton()
    {
        InitializeComponent();
        // This runs after InitializeComponent so the elements declared in XAML exist before the
        // state is applied.
        SetVisualState();
    }
}
