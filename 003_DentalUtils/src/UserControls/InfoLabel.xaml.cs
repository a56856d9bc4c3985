/*
 * Wraps a user control with two dependency properties: Show, which switches the control between
 * visible and collapsed, and Text. Changes made through binding or SetValue reach the property
 * callbacks, which route them through the CLR setters so that Visibility stays in step with Show.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;

namespace Dental.Utils.UserControls;

public sealed partial class InfoLabel : UserControl
{
    public static readonly DependencyProperty ShowProperty =
        DependencyProperty.Register(
            nameof(Show),
            typeof(bool),
            typeof(InfoLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                if (o is not InfoLabel infoLabel) return;
                // Re-entering the setter is harmless here: Set sees the value already stored and
                // returns false, so only the Visibility update runs.
                infoLabel.Show = (bool)args.NewValue;
            })
        );

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(InfoLabel),
            new PropertyMetadata(null, (o, args) =>
            {
                if (o is not InfoLabel infoLabel) return;
                infoLabel.Text = (string)args.NewValue;
            })
        );

    public InfoLabel()
    {
        InitializeComponent();
    }

    public bool Show
    {
        get => (bool)GetValue(ShowProperty);
        set
        {
            Set(ShowProperty, value);
            Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => Set(TextProperty, value);
    }

    public bool Set<T>(DependencyProperty property, T field)
    {
        var value = (T)GetValue(property);
        // Skips SetValue when the stored value already equals the new one, which keeps the change
        // callbacks from re-entering endlessly.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        SetValue(property, field);
        return true;
    }
}
