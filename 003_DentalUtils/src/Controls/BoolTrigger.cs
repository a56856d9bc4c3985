/*
 * Drives a visual state trigger from a boolean. Whenever Value changes, the callback activates the
 * trigger with Value, or with its negation when Invert is true.
 */
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

public class BoolTrigger : StateTriggerBase
{

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value),
        typeof(bool), typeof(BoolTrigger), new PropertyMetadata(null, PropertyChangedCallback));

    public static readonly DependencyProperty ComparisonProperty = DependencyProperty.Register(nameof(Invert),
        typeof(bool), typeof(DataTrigger), new PropertyMetadata(false));

    public bool Value
    {
        get
        {
            return (bool)GetValue(ValueProperty);
        }
        set
        {
            SetValue(ValueProperty, value);
        }
    }

    public bool Invert
    {
        get { return (bool)GetValue(ComparisonProperty); }
        set { SetValue(ComparisonProperty, value); }
    }

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not BoolTrigger boolTrigger)
            return;

        // Invert flips the result. For example, Value true with Invert true calls
        // SetActive(false).
        boolTrigger?.SetActive(boolTrigger.Invert ? !boolTrigger.Value : boolTrigger.Value);
    }
}
