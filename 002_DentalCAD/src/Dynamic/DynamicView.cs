using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.CAD.Controls.Dynamic.Supports
{
    /// <summary>
    /// The view of one work-type field of a multi-line choice.
    /// </summary>
    public class DynamicView : Control
    {
        public object Field
        {
            get => GetValue(FieldProperty);
            set => SetValue(FieldProperty, value);
        }
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(nameof(Field), typeof(object), typeof(DynamicView), new PropertyMetadata(null));
    }
}
