using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Controls.Dynamic.Supports
{
    /// <summary>
    /// Holds the views of one line of a multi-line choice; Field is the line's field.
    /// </summary>
    public class DynamicFieldHostControl : ContentControl
    {
        public object Field
        {
            get => GetValue(FieldProperty);
            set => SetValue(FieldProperty, value);
        }
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(nameof(Field), typeof(object), typeof(DynamicFieldHostControl), new PropertyMetadata(null));
    }
}
