/*
 * Activates a visual state trigger by comparing Value1 with the text in Value2 using the chosen
 * Comparison. Changes to Value1, Value2 or Active re-run the evaluation in
 * PropertyChangedCallback. The comparison is numeric when Value1 is a double and Value2 parses as
 * one, and a string comparison otherwise. The result is ANDed with Active, so Active false always
 * keeps the trigger off.
 */
using Microsoft.UI.Xaml;

namespace Dental.Utils.Controls;

public class DataTrigger : StateTriggerBase
{
    public enum CompareEnum
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
    };

    public static readonly DependencyProperty Value1Property = DependencyProperty.Register(nameof(Value1),
        typeof(object), typeof(DataTrigger), new PropertyMetadata(null, PropertyChangedCallback));

    public static readonly DependencyProperty Value2Property = DependencyProperty.Register(nameof(Value2),
        typeof(string), typeof(DataTrigger), new PropertyMetadata(null, PropertyChangedCallback));

    public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register(nameof(Active),
        typeof(bool), typeof(DataTrigger), new PropertyMetadata(true, PropertyChangedCallback));

    public static readonly DependencyProperty ComparisonProperty = DependencyProperty.Register(nameof(Comparison),
        typeof(CompareEnum), typeof(DataTrigger), new PropertyMetadata(CompareEnum.Equal));

    public object Value1
    {
        get
        {
            return GetValue(Value1Property);
        }
        set
        {
            SetValue(Value1Property, value);
        }
    }

    public string Value2
    {
        get { return (string)GetValue(Value2Property); }
        set { SetValue(Value2Property, value); }
    }

    public bool Active
    {
        get { return (bool)GetValue(ActiveProperty); }
        set { SetValue(ActiveProperty, value); }
    }

    public CompareEnum Comparison
    {
        get { return (CompareEnum)GetValue(ComparisonProperty); }
        set { SetValue(ComparisonProperty, value); }
    }

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataTrigger dataTrigger)
            return;

        // With a null side, the comparison falls to strings. Equal holds only when both sides are
        // null. A null Value1 makes every ordering test false, because the lifted comparison of a
        // null result is false.
        if (dataTrigger.Value1 == null || dataTrigger.Value2 == null)
        {
            dataTrigger.SetActive(Compare(dataTrigger.Comparison, dataTrigger.Value1?.ToString(), dataTrigger.Value2)
                && dataTrigger.Active);
            return;
        }

        // The numeric path needs a boxed double in Value1, and Value2 is parsed with the current
        // culture. Example: Value1 5.0, Value2 "10" and LessThan gives true. An int Value1 is not
        // a double, so it is compared as text instead.
        if (dataTrigger.Value1 is double doubleValue && double.TryParse(dataTrigger.Value2, out var doubleValue2))
        {
            dataTrigger.SetActive(Compare(dataTrigger.Comparison, doubleValue, doubleValue2) && dataTrigger.Active);
            return;
        }

        // Any other Value1 is compared by its ToString text.
        dataTrigger.SetActive(Compare(dataTrigger.Comparison, dataTrigger.Value1?.ToString(), dataTrigger.Value2)
           && dataTrigger.Active);
    }

    private static bool Compare(CompareEnum comparison, double value1, double value2)
    {
        return comparison switch
        {
            CompareEnum.Equal => value1 == value2,
            CompareEnum.GreaterThan => value1 > value2,
            CompareEnum.GreaterThanOrEqual => value1 >= value2,
            CompareEnum.LessThan => value1 < value2,
            CompareEnum.LessThanOrEqual => value1 <= value2,
            CompareEnum.NotEqual => value1 != value2,
            _ => throw new System.NotImplementedException(),
        };
    }

    /// <summary>
    /// Equal and NotEqual use string equality. The ordering cases use string.CompareTo, which is
    /// culture-sensitive.
    /// </summary>
    private static bool Compare(CompareEnum comparison, string? value1, string? value2)
    {
        return comparison switch
        {
            CompareEnum.Equal => value1 == value2,
            CompareEnum.GreaterThan => value1?.CompareTo(value2) > 0,
            CompareEnum.GreaterThanOrEqual => value1?.CompareTo(value2) >= 0,
            CompareEnum.LessThan => value1?.CompareTo(value2) < 0,
            CompareEnum.LessThanOrEqual => value1?.CompareTo(value2) <= 0,
            CompareEnum.NotEqual => value1 != value2,
            _ => throw new System.NotImplementedException(),
        };
    }
}
