/*
 * Shows a warning whose visibility and text come from two dependency properties, so the control
 * can be hidden entirely through Show. Each property's change callback feeds the new value back
 * into its CLR setter. That keeps Visibility in step when Show is set through a binding or
 * SetValue. Set writes only on a real change, which ends that loop.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.UserControls;

public sealed partial class WarningLabel : UserControl
{
    public static readonly DependencyProperty ShowProperty =
        DependencyProperty.Register(
            nameof(Show),
            typeof(bool),
            typeof(WarningLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not WarningLabel view) return;
                // The setter's Set call finds NewValue already stored and skips SetValue, so this
                // only updates Visibility without firing the callback again.
                view.Show = (bool)args.NewValue;
            })
        );

    public WarningLabel()
    {
        InitializeComponent();
    }

    public bool Show
    {
        get => (bool)GetValue(ShowProperty);
        set
        {
            Set(ShowProperty, value);
            Visibility = value
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(WarningLabel),
            new PropertyMetadata(null, (o, args) =>
            {
                if (o is not WarningLabel view) return;
                view.Text = (string)args.NewValue;
            })
        );

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => Set(TextProperty, value);
    }

    /// <summary>
    /// Returns true only when it wrote, using the default equality for T; setting Text to an equal
    /// string returns false.
    /// </summary>
    public bool Set<T>(DependencyProperty property, T field)
    {
        var current = (T)GetValue(property);
        if (EqualityComparer<T>.Default.Equals(field, current))
        {
            return false;
        }

        SetValue(property, field);
        return true;
    }
}
