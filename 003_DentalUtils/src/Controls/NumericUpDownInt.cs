/*
 * Integer twin of the double spinner, a templated control whose up and down buttons add StepSize
 * to Value or subtract it. The template parts are fetched by name when the template is applied,
 * and both clicks only update the Value dependency property. No bounds are enforced.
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
    public sealed class NumericUpDownInt : Control
    {
        public int StepSize
        {
            get => (int)GetValue(StepSizeProperty);
            set => SetValue(StepSizeProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDownInt), new PropertyMetadata(0));
        /// <summary>
        /// StepSize starts at 1, and Value starts at 0.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register(nameof(StepSize), typeof(int), typeof(NumericUpDownInt), new PropertyMetadata(1));


        private Button _btnUp,_btnDown;

        private TextBox _txValue;

        public NumericUpDownInt()
        {
            DefaultStyleKey = typeof(NumericUpDownInt);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Requires template parts named BtnUp and BtnDown of type Button; otherwise the Click
            // subscriptions below fail on a null reference.
            _btnUp = GetTemplateChild("BtnUp") as Button;
            _btnDown = GetTemplateChild("BtnDown") as Button;
            _txValue = GetTemplateChild("TxValue") as TextBox;

            _btnUp.Click += _btnUp_Click;
            _btnDown.Click += _btnDown_Click;
        }

        private void _btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Example: Value 3 with StepSize 5 becomes -2, since nothing clamps at zero.
            Value -= StepSize;
        }

        private void _btnUp_Click(object sender, RoutedEventArgs e)
        {
            Value += StepSize;
        }
    }
}
