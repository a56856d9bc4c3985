/*
 * A ComboBox that applies the resource style named HeaderRowComboBoxStyle when constructed. It
 * adds a HeaderRowContent dependency property, defaulting to the text CUSTOM HEADER, which that
 * style can bind to show a header row.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    // Usage:
    // 1. In XAML,
    // <HeaderRowComboBox HeaderRowContent=""></HeaderRowComboBox>
    public class HeaderRowComboBox : ComboBox
    {
        public HeaderRowComboBox()
        {
            // Set in the constructor, so each instance gets this style directly rather than
            // through a default style key.
            Style = Utils.Resources.GetStaticResource<Style>("HeaderRowComboBoxStyle");
        }

        // HeaderRowContentProperty Depenency Property =============================================
        public object HeaderRowContent
        {
            get { return GetValue(HeaderRowContentProperty); }
            set { SetValue(HeaderRowContentProperty, value); }
        }

        public static readonly DependencyProperty HeaderRowContentProperty = 
            DependencyProperty.Register(nameof(HeaderRowContent),
                                        typeof(object),
                                        typeof(HeaderRowComboBox),
                                        new PropertyMetadata("CUSTOM HEADER", 
                                            (DependencyObject o, DependencyPropertyChangedEventArgs args) => 
                                            {
                                                // The changed callback writes the new value back
                                                // through the CLR property.
                                                if (o is not HeaderRowComboBox self)
                                                    return;
                                                self.HeaderRowContent = args.NewValue;
                                            }));
    }
}
