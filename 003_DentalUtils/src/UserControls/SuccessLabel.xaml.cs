/*
 * A WinUI control that shows a text and is visible only while its Show value is true. Changes to
 * the Show and Text dependency properties are passed back through the CLR setters, so the Show
 * setter's Visibility update runs for bindings too.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.UserControls
{
    public sealed partial class SuccessLabel : UserControl
    {
        public static readonly DependencyProperty ShowProperty = DependencyProperty.Register("Show",
            typeof(bool), typeof(SuccessLabel),
            new PropertyMetadata(false, (o, args) =>
            {
                // This runs after the store already holds the new value, so Set finds no
                // difference and skips SetValue, which prevents a callback loop.
                if (null == o as SuccessLabel) return;
                (o as SuccessLabel).Show = (bool)args.NewValue;
                ;
            }));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(SuccessLabel),
            new PropertyMetadata(null, (o, args) =>
            {
                if (null == o as SuccessLabel) return;
                (o as SuccessLabel).Text = (string)args.NewValue;
                ;
            }));
        public SuccessLabel()
        {
            this.InitializeComponent();
        }

        public bool Show
        {
            get => (bool)GetValue(ShowProperty);
            set
            {
                Set(ShowProperty, value);
                // Collapsed hides the control and also removes its layout space.
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public string Text { get => (string)GetValue(TextProperty); set => Set(TextProperty, value); }

        public bool Set<T>(DependencyProperty property, T field)
        {
            // Returns false and writes nothing when the value is unchanged.
            if (EqualityComparer<T>.Default.Equals(field, (T)GetValue(property))) return false;
            SetValue(property, field);
            return true;
        }
    }
}
