/*
 * Defines two icon button controls. IconButton is a templated Button that adds an Icon string and
 * an IconWidth. IconButtonBase is an abstract UserControl whose effective enabled state combines
 * IsEnabledEx with the bound command's CanExecute. SetVisualState computes that state and writes
 * IconColor (EnabledColor or DisabledColor) and IsEnabledInt. It runs whenever IsEnabledEx,
 * EnabledColor, DisabledColor or Command changes, and whenever the command raises
 * CanExecuteChanged. The constructor binds the built-in IsEnabled two-way to IsEnabledEx, so
 * disabling the control through either property goes through the same recomputation.
 */
using System;
using System.Collections.Generic;

using Dental.Utils.MVVM.RelayCommands;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

[TemplatePart(Name = "RootGrid", Type = typeof(Button))]
public partial class IconButton : Button
{
    public IconButton()
    {
        // Makes the framework look up the default style keyed on IconButton rather than on Button.
        DefaultStyleKey = typeof(IconButton);
    }

    public String Icon
    {
        get => (String)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(IconProperty), typeof(String), typeof(IconButton), null);

    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }
    /// <summary>
    /// Defaults to NaN, so no width is set until a value is assigned.
    /// </summary>
    public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(IconButton), new PropertyMetadata(double.NaN));
}

public abstract class IconButtonBase : UserControl
{
    protected IconButtonBase()
    {
        // Each instance takes the next value of the static counter: the first one built gets 0,
        // the next gets 1, and so on.
        ID = _counter++;

        // Because the binding is two-way with this control as its source, setting IsEnabled
        // updates IsEnabledEx, whose change callback then runs SetVisualState. Setting IsEnabledEx
        // likewise pushes the value back into IsEnabled.
        Binding binding = new()
        {
            Mode = BindingMode.TwoWay,
            Source = this,
            Path = new PropertyPath(nameof(IsEnabledEx))
        };
        SetBinding(IsEnabledProperty, binding);
    }

    private static int _counter;
    public readonly int ID;

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => Set(IconProperty, value);
    }
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(string), typeof(IconButtonBase),
        new PropertyMetadata(string.Empty));


    public Brush IconColor
    {
        get => (Brush)GetValue(IconColorProperty);
        set => Set(IconColorProperty, value);
    }
    /// <summary>
    /// The default brush comes from the application resource "SystemBaseHighColor" when the static
    /// fields are initialized, so Application.Current and that resource must exist before the type
    /// is first used. The callback writes the same value back through the setter, where Set finds
    /// it equal and does nothing.
    /// </summary>
    public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(nameof(IconColor), typeof(Brush),
        typeof(IconButtonBase), new PropertyMetadata(new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["SystemBaseHighColor"]),
            (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
        {
            if( o is not IconButtonBase iconButton )
                return;
            iconButton.IconColor = (Brush)args.NewValue;
        }));


    public Brush EnabledColor
    {
        get => (Brush)GetValue(EnabledColorProperty);
        set
        {
            Set(EnabledColorProperty, value);
            SetVisualState();
        }
    }
    /// <summary>
    /// When a value arrives through SetValue, such as from XAML or a binding, the callback calls
    /// the CLR setter. Set then returns false because the value is unchanged, but SetVisualState
    /// still runs, so IconColor is refreshed either way.
    /// </summary>
    public static readonly DependencyProperty EnabledColorProperty = DependencyProperty.Register(nameof(EnabledColor), typeof(Brush),
        typeof(IconButtonBase), new PropertyMetadata(new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["SystemBaseHighColor"]),
            (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;
                iconButton.EnabledColor = (Brush)args.NewValue;
            }));


    public Brush DisabledColor
    {
        get => (Brush)GetValue(DisabledColorProperty);
        set
        {
            Set(DisabledColorProperty, value);
            SetVisualState();
        }
    }
    /// <summary>
    /// Works like EnabledColor: every change, from code or XAML, reaches SetVisualState through the
    /// callback.
    /// </summary>
    public static readonly DependencyProperty DisabledColorProperty = DependencyProperty.Register(nameof(DisabledColor), typeof(Brush),
        typeof(IconButtonBase), new PropertyMetadata(new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["SystemBaseHighColor"]),
            (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
        {
            if( o is not IconButtonBase iconButton )
                return;
            iconButton.DisabledColor = (Brush)args.NewValue;
        }));


    public string? ToolTip
    {
        get => (string)GetValue(ToolTipProperty);
        // An empty or whitespace-only tooltip is stored as null.
        set => Set(ToolTipProperty, string.IsNullOrWhiteSpace(value) ? null : value);

    }
    public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register(nameof(ToolTip), typeof(string), typeof(IconButtonBase),
        new PropertyMetadata(null));


    public string? Text
    {
        get => (string)GetValue(TextProperty);
        set => Set(TextProperty, value);

    }
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(IconButtonBase),
        new PropertyMetadata(string.Empty));

    /// <summary>
    /// The setter writes with SetValue and then recomputes. The callback calls this setter again
    /// with the value already stored, so a change arriving through a binding or through IsEnabled
    /// also recomputes the visual state.
    /// </summary>
    public bool IsEnabledEx
    {
        get => (bool)GetValue(IsEnabledExProperty);
        set
        {
            SetValue(IsEnabledExProperty, value);
            SetVisualState();
        }
    }
    public static readonly DependencyProperty IsEnabledExProperty = DependencyProperty.Register(nameof(IsEnabledEx), typeof(bool), typeof(IconButtonBase),
        new PropertyMetadata(true, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
        {
            if( o is not IconButtonBase iconButton )
                return;
            iconButton.IsEnabledEx = (bool)args.NewValue;
        }));

    /// <summary>
    /// This is output from SetVisualState; the callback's write-back stores an equal value and has
    /// no further effect.
    /// </summary>
    public bool IsEnabledInt
    {
        get => (bool)GetValue(IsEnabledIntProperty);
        set => SetValue(IsEnabledIntProperty, value);
    }
    public static readonly DependencyProperty IsEnabledIntProperty = DependencyProperty.Register(nameof(IsEnabledInt), typeof(bool), typeof(IconButtonBase),
            new PropertyMetadata(true, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;
                iconButton.IsEnabledInt = (bool)args.NewValue;
            }));


    public IRelayCommand Command
    {
        get => (IRelayCommand)GetValue(CommandProperty);
        set
        {
            // The old command is read before the new one is stored, so its CanExecuteChanged
            // handler can be detached afterwards.
            var oldCommand = Command;
            if( oldCommand == value )
                return;

            Set(CommandProperty, value);

            // The handler is moved from the old command to the new one, so only the current
            // command's CanExecute changes trigger recomputation. This swap happens only in this
            // setter, because CommandProperty registers no change callback.
            if( oldCommand != null )
                oldCommand.CanExecuteChanged -= OnCanExecuteChanged;

            if( value != null )
                value.CanExecuteChanged += OnCanExecuteChanged;

            SetVisualState();
        }
    }
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(IRelayCommand), typeof(IconButtonBase), new PropertyMetadata(null));

    private void OnCanExecuteChanged(object? sender, EventArgs e)
    {
        SetVisualState();
    }

    /// <summary>
    /// Writes only when the value differs by EqualityComparer&lt;T&gt;.Default and reports whether
    /// it wrote. For example, calling Set on ButtonMinWidth with 50 while the stored value is
    /// already 50 returns false and calls no SetValue.
    /// </summary>
    protected bool Set<T>(DependencyProperty property, T field)
    {
        var oldValue = (T)GetValue(property);
        if( EqualityComparer<T>.Default.Equals(field, oldValue) )
            return false;

        SetValue(property, field);
        return true;
    }

    protected void SetVisualState()
    {
        // A null Command counts as executable, and the control itself is passed as the CanExecute
        // parameter. With IsEnabledEx true and no command, the icon uses EnabledColor. With
        // IsEnabledEx true and CanExecute false, it uses DisabledColor and IsEnabledInt becomes
        // false.
        bool isEnabled = (IsEnabledEx && (Command?.CanExecute(this) ?? true));

        IconColor = isEnabled ? EnabledColor : DisabledColor;
        IsEnabledInt = isEnabled;
    }


    public double ButtonMinWidth
    {
        get => (double)GetValue(ButtonMinWidthProperty);
        set => Set(ButtonMinWidthProperty, value);
    }
    /// <summary>
    /// The layout properties that follow share one pattern. Each default is set here, and each
    /// change callback writes the new value back through Set, which finds it equal and returns
    /// without a second SetValue.
    /// </summary>
    public static readonly DependencyProperty ButtonMinWidthProperty = DependencyProperty.Register(
        name: nameof(ButtonMinWidth),
        propertyType: typeof(double),
        ownerType: typeof(IconButtonBase),
        typeMetadata: new PropertyMetadata(
            50d,
            (o, args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;

                iconButton.ButtonMinWidth = (double)args.NewValue;
            }));


    public GridLength ButtonHeight1
    {
        get => (GridLength)GetValue(ButtonHeight1Property);
        set => Set(ButtonHeight1Property, value);
    }
    /// <summary>
    /// GridLength(48) is a fixed pixel height; ButtonHeight2 defaults to 32 pixels the same way.
    /// </summary>
    public static readonly DependencyProperty ButtonHeight1Property = DependencyProperty.Register(
        name: nameof(ButtonHeight1),
        propertyType: typeof(GridLength),
        ownerType: typeof(IconButtonBase),
        typeMetadata: new PropertyMetadata(
            new GridLength(48d),
            (o, args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;

                iconButton.ButtonHeight1 = (GridLength)args.NewValue;
            }));


    public GridLength ButtonHeight2
    {
        get => (GridLength)GetValue(ButtonHeight2Property);
        set => Set(ButtonHeight2Property, value);
    }
    public static readonly DependencyProperty ButtonHeight2Property = DependencyProperty.Register(
        name: nameof(ButtonHeight2),
        propertyType: typeof(GridLength),
        ownerType: typeof(IconButtonBase),
        typeMetadata: new PropertyMetadata(
            new GridLength(32d),
            (o, args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;

                iconButton.ButtonHeight2 = (GridLength)args.NewValue;
            }));


    public double ButtonHeight3
    {
        get => (double)GetValue(ButtonHeight3Property);
        set => Set(ButtonHeight3Property, value);
    }
    /// <summary>
    /// Unlike ButtonHeight1 and ButtonHeight2, this height is a plain double (default 16), not a
    /// GridLength.
    /// </summary>
    public static readonly DependencyProperty ButtonHeight3Property = DependencyProperty.Register(
        name: nameof(ButtonHeight3),
        propertyType: typeof(double),
        ownerType: typeof(IconButtonBase),
        typeMetadata: new PropertyMetadata(
            16d,
            (o, args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;

                iconButton.ButtonHeight3 = (double)args.NewValue;
            }));


    public Thickness ButtonPadding
    {
        get => (Thickness)GetValue(ButtonPaddingProperty);
        set => Set(ButtonPaddingProperty, value);
    }
    /// <summary>
    /// Thickness(8) puts 8 on all four sides.
    /// </summary>
    public static readonly DependencyProperty ButtonPaddingProperty = DependencyProperty.Register(
        name: nameof(ButtonPadding),
        propertyType: typeof(Thickness),
        ownerType: typeof(IconButtonBase),
        typeMetadata: new PropertyMetadata(
            new Thickness(8d),
            (o, args) =>
            {
                if( o is not IconButtonBase iconButton )
                    return;

                iconButton.ButtonPadding = (Thickness)args.NewValue;
            }));


    public string? Base64Icon
    {
        get => (string)GetValue(Base64IconProperty);
        set => Set(Base64IconProperty, value);
    }
    /// <summary>
    /// Defaults to an empty string; this property has no change callback.
    /// </summary>
    public static readonly DependencyProperty Base64IconProperty = DependencyProperty.Register(nameof(Base64Icon), typeof(string), typeof(IconButtonBase),
        new PropertyMetadata(string.Empty));
}
