/*
 * A TextBox that accepts only text convertible to a number in its range and mirrors that number
 * into the bindable Value. Each edit is checked against the last accepted text, which is put back
 * on rejection. The number is then clamped and written to Value under a flag, while an outside
 * change to Value replaces the text.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    public class DoubleTextBox : TextBox
    {
        /// <summary>
        /// Typed as object with a null default, so the getter's cast yields null until a number is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DoubleTextBox), new PropertyMetadata(default, new PropertyChangedCallback(ValueCallback)));

        private string _oldText;

        /// <summary>
        /// Set only while the text handler writes Value, so ValueCallback does not overwrite the
        /// typed text.
        /// </summary>
        private bool _settingValue;

        public DoubleTextBox()
        {
            IsSpellCheckEnabled = false;
            DefaultStyleKey = typeof(TextBox);
            TextChanged += DoubleTextBox_TextChanged;
            MinValue = int.MinValue;
            MaxValue = int.MaxValue;
            _oldText = string.Empty;
        }

        void DoubleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var dd = Conversions.AsUIDouble(this.Text);
            var txt = this.Text.Trim();
            if (string.IsNullOrEmpty(txt))
            {
                _oldText = txt;
            }
            else if (txt == "-")
            {
                // A lone minus sign is kept as an unfinished entry only when negatives are
                // allowed.
                if (MinValue < 0)
                {
                    _oldText = txt;
                }
                else
                {
                    txt = _oldText;
                }
            }
            else
            {
                if (dd == null)
                {
                    txt = _oldText;
                }
                else
                {
                    // Each bound is enforced here only on its own side of zero: with MinValue 5,
                    // typing 3 is kept as text, and the clamp below makes Value 5.
                    if ((MinValue < 0 && dd < MinValue) ||
                        (MaxValue > 0 && dd > MaxValue))
                    {
                        txt = _oldText;
                    }
                    else
                    {
                        _oldText = txt;
                    }
                }
            }
            this.Text = txt ?? string.Empty;
            dd = Conversions.AsUIDouble(this.Text);
            _settingValue = true;
            try
            {
                this.Value = (dd == null) ? null : Math.Min(Math.Max(dd.Value, MinValue), MaxValue);
            }
            finally
            {
                _settingValue = false;
            }
        }

        static void ValueCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as DoubleTextBox)._settingValue)
            {
                return;
            }
            (d as DoubleTextBox).Text = $"{e.NewValue}";
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        public double? Value
        {
            get
            {
                return (double?)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
