/*
 * A TextBox that carries an extra units label as a dependency property, for its own default style
 * to display. Writes to that label go through a compare-first helper, so assigning the same text
 * again does not call SetValue.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Graphics;
using WinRT;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Content;
using Microsoft.UI.Xaml.Automation;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Dental.Utils.Controls
{
    public class NumericBoxWithUnits : TextBox
    {
        public NumericBoxWithUnits()
        {
            // Makes the control use the default style keyed by this type instead of the inherited
            // TextBox style.
            DefaultStyleKey = typeof(NumericBoxWithUnits);
        }
        public string UnitsText
        {
            get => (string)GetValue(UnitsTextProperty);
            set => Set(UnitsTextProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so the label starts blank.
        /// </summary>
        public static readonly DependencyProperty UnitsTextProperty = DependencyProperty.Register(nameof(UnitsText), typeof(string), typeof(NumericBoxWithUnits), new PropertyMetadata(string.Empty));


        /// <summary>
        /// Reads the stored value and casts it to T, then returns false without writing when the
        /// default comparer finds it equal to the new one. Otherwise it writes the new value and
        /// returns true.
        /// </summary>
        protected bool Set<T>(DependencyProperty property, T field)
        {
            var fieldVal = (T)GetValue(property);
            if (EqualityComparer<T>.Default.Equals(field, fieldVal)) return false;
            SetValue(property, field);
            return true;
        }
    }
}
