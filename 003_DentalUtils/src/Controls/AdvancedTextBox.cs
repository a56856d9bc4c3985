/*
 * Wraps a template TextBox named TheBox and keeps its text and the Value dependency property in
 * step in both directions. It also exposes a Prefix string property with no change handling. Text
 * changes made while the box has focus call HoldOn. Losing focus calls HoldOff once the box
 * reports it is unfocused.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    public class AdvancedTextBox : AdvancedControlBase
    {
        /// <summary>
        /// The callback stores the new string and, once the template has been applied, pushes it
        /// into the inner TextBox's Text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register
            (
                nameof(Value),
                typeof(string),
                typeof(AdvancedTextBox),
                new PropertyMetadata
                (
                    null,
                    (o, args) =>
                    {
                        var s = o as AdvancedTextBox;
                        if (null == s)
                        {
                            return;
                        }
                        s.Value = (string)args.NewValue;
                        if (null == s._slider)
                        {
                            return;
                        }
                        s._slider.Text = s.Value;
                    }
                )
            );

        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register
            (
                nameof(Prefix),
                typeof(string),
                typeof(AdvancedTextBox),
                null
            );

        /// <summary>
        /// Holds the TheBox template part. It stays null until OnApplyTemplate finds it.
        /// </summary>
        private TextBox _slider;

        public AdvancedTextBox()
        {
            this.DefaultStyleKey = typeof(AdvancedTextBox);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => Set(ValueProperty, value);
        }

        public string Prefix
        {
            get => GetValue(PrefixProperty) as string;
            set => Set(PrefixProperty, value);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _slider = GetTemplateChild("TheBox") as TextBox;
            if (_slider != null)
            {
                _slider.LostFocus += (s, e) => { ProcessLossOfFocus(); };
                _slider.TextChanged += (s, e) =>
                {
                    // Only edits made while the box has focus call HoldOn. A Text assignment from
                    // the Value callback while the box is unfocused skips it but still updates
                    // Value.
                    if (_slider.FocusState != FocusState.Unfocused)
                    {
                        HoldOn();
                    }
                    Value = _slider.Text;
                };
            }
        }

        private void ProcessLossOfFocus()
        {
            // LostFocus can arrive while FocusState is not yet Unfocused. In that case HoldOff is
            // not called.
            if(_slider.FocusState == FocusState.Unfocused)
            {
                HoldOff();
            }
        }
    }
}
