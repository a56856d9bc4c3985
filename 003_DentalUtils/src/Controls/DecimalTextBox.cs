/*
 * TextBox that keeps its text a parseable decimal within MinValue and MaxValue. Each text change
 * is checked, and on rejection the last accepted text is restored. The parsed, clamped number is
 * then pushed into Value. Setting Value writes its string form back into Text.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls;

/// <summary>
/// Decimal text box
/// </summary>
public class DecimalTextBox : TextBox
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), 
        typeof(DecimalTextBox), new PropertyMetadata(null, ValueCallback));

    string? _oldText;

    /// <summary> Constructor </summary>
    public DecimalTextBox()
    {
        IsSpellCheckEnabled = false;
        DefaultStyleKey = typeof(TextBox);
        TextChanged += DecimalTextBox_TextChanged;

        MinValue = int.MinValue;
        MaxValue = int.MaxValue;
        _oldText = string.Empty;
    }

    void DecimalTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        decimal? d = Conversions.AsUIDecimal(Text);
        string? txt = Text.Trim();

        if (string.IsNullOrEmpty(txt)) // if null or empty
            _oldText = txt;
        else if (txt == "-") // starting sequence of negative number
        {
            if (MinValue < 0) // negative presented
                _oldText = txt;
            else
                txt = _oldText;
        }
        else if (!d.HasValue) // non valid sequence
            txt = _oldText;
        else if ((MinValue < 0 && d < MinValue) || (MaxValue > 0 && d > MaxValue))
            // if the sequence out of range
            txt = _oldText;
        else // valid sequence
            _oldText = txt;

        Text = txt ?? string.Empty;

        d = Conversions.AsUIDecimal(Text);
        // Clamping still applies. For example, with MinValue 1 and MaxValue 10, the text "0.5"
        // passes the check but Value becomes 1.
        decimal? val = d == null ? (decimal?)null : Math.Min(Math.Max(d.Value, MinValue), MaxValue);

        if (Value != val)
            Value = val;
    }

    static void ValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        (d as DecimalTextBox)!.Text = $"{e.NewValue}";

    public decimal? Value
    {
        get { return (decimal?)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public decimal MinValue { get; set; }

    public decimal MaxValue { get; set; }
}
