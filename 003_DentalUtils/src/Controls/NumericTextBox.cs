/*
 * Limits a TextBox to whole numbers between MinValue and MaxValue and mirrors the text into a
 * nullable int Value. Each edit is compared with the last accepted text and rolled back when it is
 * not a number or is out of range. Value is then set from whatever text remains. Setting Value
 * from outside writes it back as text, and a flag raised during the text handler keeps that
 * write-back from replacing an empty box or a lone minus sign.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
        {
            IsSpellCheckEnabled = false;
            DefaultStyleKey = typeof(TextBox);
            // Callback when text changed,filter the non-numeric character
            this.TextChanged += new TextChangedEventHandler(NumericTextBox_TextChanged);
            MinValue = int.MinValue;
            MaxValue = int.MaxValue;
            _oldText = string.Empty;
        }

        /// <summary>
        /// Last accepted text, restored whenever an edit is rejected.
        /// </summary>
        private string _oldText;
        private bool _settingValue;
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public bool AllowNull { get; set; }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
           "Value", typeof(object), typeof(NumericTextBox), new PropertyMetadata(null, ValueCallback));


        public int? Value
        {
            get
            {
                return (int?)GetValue(ValueProperty);
            }

            set
            {
                // With AllowNull off, null is stored as 0.
                SetValue(ValueProperty, AllowNull ? value : value ?? 0);
            }
        }

        private void NumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var t = Text.AsInt();
            var textTrimmed = Text.Trim();
            if (string.IsNullOrEmpty(textTrimmed))
            {
                _oldText = textTrimmed;
            }
            else if (textTrimmed == "-")
            {
                // A lone minus sign is kept as the start of a negative number only when MinValue
                // allows negatives; with MinValue 0 it is replaced by the previous text.
                if (MinValue < 0) _oldText = textTrimmed;
                else textTrimmed = _oldText;
            }
            else if (t != null)
            {
                // Example: with MaxValue 100 and accepted text "100", typing "1005" puts the text
                // back to "100".
                if (t.Value < MinValue || t.Value > MaxValue)
                {
                    textTrimmed = _oldText;
                }
                else _oldText = textTrimmed;
            }
            else textTrimmed = _oldText;

            Text = textTrimmed;
            t = Text.AsInt();
            _settingValue = true;
            try
            {
                // Empty or "-" text gives null here; a number is clamped into MinValue..MaxValue
                // before it is stored.
                Value = !t.HasValue ? null : Math.Min(Math.Max(t.Value, MinValue), MaxValue);
            }
            finally
            {
                _settingValue = false;
            }
        }

        private static void ValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as NumericTextBox;
            var current = box.Text.Trim();
            // Keep an empty box or a lone minus sign that the user's own edit left there.
            if (box._settingValue && (current.Length == 0 || current == "-")) return;
            // Otherwise the box shows the new value, and a null value shows as an empty string.
            box.Text = $@"{e.NewValue}";
        }
    }
}
