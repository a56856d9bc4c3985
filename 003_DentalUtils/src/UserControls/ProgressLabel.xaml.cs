/*
 * A user control whose Show and Text dependency properties can be set from code or bindings. Each
 * property-changed callback passes the new value back through the CLR setter, so a Show change
 * from either path also updates Visibility. The shared Set helper writes only when the value
 * differs, which ends that round trip after one pass.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.WinUI;

namespace Dental.Utils.UserControls
{
    public sealed partial class ProgressLabel : UserControl
    {
        public ProgressLabel()
        {
            InitializeComponent();
        }
        public static readonly DependencyProperty ShowProperty =
            DependencyProperty.Register(
                "Show",
                typeof(bool),
                typeof(ProgressLabel),
                new PropertyMetadata(false, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                {
                    if (o is not ProgressLabel obj)
                    {
                        return;
                    }

                    // The value is already stored when this runs, so Set returns false without
                    // writing again, but the setter still applies Visibility; for example, true
                    // gives Visible.
                    obj.Show = (bool)args.NewValue;
                }));
        public bool Show
        {
            get => (bool)GetValue(ShowProperty);
            set
            {
                Set(ShowProperty, value);
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(ProgressLabel),
                new PropertyMetadata(null, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                {
                    if (o is not ProgressLabel obj)
                    {
                        return;
                    }

                    obj.Text = (string)args.NewValue;
                }));
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => Set(TextProperty, value);
        }

        /// <summary>
        /// Returns true only when it writes. GetValue's result is cast to T, so T must match the
        /// property's registered type.
        /// </summary>
        public bool Set<T>(DependencyProperty property, T field)
        {
            if (EqualityComparer<T>.Default.Equals(field, (T)GetValue(property)))
            {
                return false;
            }

            SetValue(property, field);

            return true;
        }
    }
}
