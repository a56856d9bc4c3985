/*
 * Shows an error message and hides it by collapsing itself. The Show and Text dependency
 * properties accept values from bindings or code. Their change callbacks pass each new value back
 * through the CLR setters. Those setters write through Set, which skips values that are already
 * stored.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.UserControls
{
    public sealed partial class ErrorLabel : UserControl
    {
        /// <summary>
        /// Defaults to false; the callback exists so values set through SetValue or a binding still
        /// reach the Show setter and update Visibility.
        /// </summary>
        public static readonly DependencyProperty ShowProperty = DependencyProperty.Register(
           "Show", // Dependency property's name
           typeof(bool), // Property type
           typeof(ErrorLabel), // Property's owner type
           new PropertyMetadata(false, (o, args) =>
           {
               // Get the sender as the owning/declaring object:
               if (null == o as ErrorLabel)
               {
                   return;
               }

               (o as ErrorLabel).Show = (bool)args.NewValue;
           }
        ));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
           "Text", // Dependency property's name
           typeof(string), // Property type
           typeof(ErrorLabel), // Property's owner type
           new PropertyMetadata(null, (o, args) =>
           {
               // Get the sender as the owning/declaring object:
               if (null == o as ErrorLabel)
               {
                   return;
               }

               (o as ErrorLabel).Text = (string)args.NewValue;
           }
        ));

        public ErrorLabel()
        {
            this.InitializeComponent();
        }

        public bool Show
        {
            get => (bool)this.GetValue(ShowProperty);
            set
            {
                Set(ShowProperty, value);
                // Runs even when Set returned false, which is the callback path: a binding sets
                // true, the callback calls Show = true, Set skips, and this line makes the label
                // Visible.
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set
            {
                Set(TextProperty, value);
            }
        }

        /// <summary>
        /// Returns true only when the stored value changed; for example, storing "x" over "x"
        /// returns false.
        /// </summary>
        public bool Set<T>(DependencyProperty property, T field)
        {
            T currentValue = (T)GetValue(property);
            if (EqualityComparer<T>.Default.Equals(field, currentValue))
                return false;

            SetValue(property, field);
            return true;
        }
    }
}
