/*
 * A templated spinner that holds a double Value, which its up and down buttons raise or lower by
 * StepSize. Buttons from the control template are found by name in OnApplyTemplate, and their
 * Click handlers change Value through the dependency property. No lower or upper bound is applied,
 * so repeated clicks keep moving the value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace Dental.Utils.Controls
{
    public sealed class NumericUpDownDouble : Control
    {
        public double StepSize
        {
            get => (double)GetValue(StepSizeProperty);
            set => SetValue(StepSizeProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumericUpDownDouble), new PropertyMetadata(default(double)));
        /// <summary>
        /// StepSize defaults to 1, so each click moves Value by one unless a step is set.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register(nameof(StepSize), typeof(double), typeof(NumericUpDownDouble), new PropertyMetadata(1d));


        private Button _btnUp,_btnDown;

        private TextBox _txValue;

        public NumericUpDownDouble()
        {
            DefaultStyleKey = typeof(NumericUpDownDouble);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain Button parts named BtnUp and BtnDown; if either is
            // missing, the as-cast yields null and the subscriptions below throw.
            _btnUp = GetTemplateChild("BtnUp") as Button;
            _btnDown = GetTemplateChild("BtnDown") as Button;
            _txValue = GetTemplateChild("TxValue") as TextBox;

            _btnUp.Click += _btnUp_Click;
            _btnDown.Click += _btnDown_Click;
        }

        private void _btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Example: Value 2.5 with StepSize 0.5 becomes 2.0, written through SetValue so
            // bindings on Value see it.
            Value -= StepSize;
        }

        private void _btnUp_Click(object sender, RoutedEventArgs e)
        {
            Value += StepSize;
        }


    }
}
