/*
 * Builds a range-picking control from three template parts: a FixedRangeSelector and two text
 * boxes. It exposes the bounds, the selected range, the step, the unit, the prefix, the text field
 * strings and an error flag as dependency properties. Change callbacks copy new bounds and range
 * values into the selector once the template is applied. The selector's ValueChanged event copies
 * the user's range back, so both sides stay in step. Selector edits and non-Enter key presses call
 * HoldOn, Enter calls HoldOff, and focus loss goes through ProcessLossOfFocus. HasError switches
 * both text box borders between opaque red and the theme's text border brush.
 */
using CommunityToolkit.WinUI.Controls;
using Dental.Utils.Core.Async;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Dental.Utils.Controls
{
    public partial class AdvancedRangeSlider : AdvancedControlBase
    {
        /// <summary>
        /// Defaults to false. The callback assigns through the HasError setter, so the borders are
        /// refreshed when the value changes through the dependency property system, such as from a
        /// binding, and not only through the CLR setter.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register
            (
                nameof(HasError),
                typeof(bool),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    false, 
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        // Assigning the same value again re-runs the border update in the setter.
                        s.HasError = (bool)args.NewValue;
                    }
                )
            );

        /// <summary>
        /// Default 0.0, like MaxValue, RangeMinValue and RangeMaxValue. These four callbacks share
        /// one pattern: store the new value, then forward it to the matching selector property when
        /// the selector exists.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register
            (
                nameof(MinValue),
                typeof(double),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    0.0,
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        s.MinValue = (double)args.NewValue;
                        // Before OnApplyTemplate has found the selector, _slider is null, and the
                        // value lives only in the dependency property.
                        if(null == s._slider)
                        {
                            return;
                        }
                        s._slider.Minimum = s.MinValue;
                    }
                )
            );

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register
            (
                nameof(MaxValue),
                typeof(double),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    0.0,
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        s.MaxValue = (double)args.NewValue;
                        if(null == s._slider)
                        {
                            return;
                        }
                        s._slider.Maximum = s.MaxValue;
                    }
                )
            );

        /// <summary>
        /// Receives values both from callers and from the selector's ValueChanged handler. In the
        /// second case the forward below writes the selector's own RangeMin straight back to it.
        /// </summary>
        public static readonly DependencyProperty RangeMinValueProperty =
            DependencyProperty.Register
            (
                nameof(RangeMinValue),
                typeof(double),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    0.0,
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        s.RangeMinValue = (double)args.NewValue;
                        if(null == s._slider)
                        {
                            return;
                        }
                        s._slider.RangeMin = s.RangeMinValue;
                    }
                )
            );

        public static readonly DependencyProperty RangeMaxValueProperty =
            DependencyProperty.Register
            (
                nameof(RangeMaxValue),
                typeof(double),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    0.0,
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        s.RangeMaxValue = (double)args.NewValue;
                        if(null == s._slider)
                        {
                            return;
                        }
                        s._slider.RangeMax = s.RangeMaxValue;
                    }
                )
            );

        /// <summary>
        /// The step size is only stored. No callback here forwards it to the selector.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register
            (
                nameof(StepSize),
                typeof(double),
                typeof(AdvancedRangeSlider),
                new PropertyMetadata
                (
                    0.0,
                    (o, args) =>
                    {
                        var s = o as AdvancedRangeSlider;
                        if(null == s)
                        {
                            return;
                        }
                        s.StepSize = (double)args.NewValue;
                    }
                )
            );

        /// <summary>
        /// Unit, Prefix, RangeMinTextField and RangeMaxTextField are registered without metadata.
        /// They default to null and have no change callback.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register
            (
                nameof(Unit),
                typeof(string),
                typeof(AdvancedRangeSlider),
                null
            );

        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register
            (
                nameof(Prefix),
                typeof(string),
                typeof(AdvancedRangeSlider),
                null
            );

        public static readonly DependencyProperty RangeMinTextFieldProperty =
            DependencyProperty.Register
            (
                nameof(RangeMinTextField),
                typeof(string),
                typeof(AdvancedRangeSlider),
                null
            );

        public static readonly DependencyProperty RangeMaxTextFieldProperty =
            DependencyProperty.Register
            (
                nameof(RangeMaxTextField),
                typeof(string),
                typeof(AdvancedRangeSlider),
                null
            );

        /// <summary>
        /// The "TheSlider" template part. It stays null until OnApplyTemplate runs, or if the
        /// template has no matching part.
        /// </summary>
        private FixedRangeSelector _slider;
        private TextBox _minRangeTextField;
        
        private TextBox _maxRangeTextField;

        /// <summary>
        /// Both brushes are created in OnApplyTemplate. _validBrush is null if the resource is
        /// missing or is not a SolidColorBrush.
        /// </summary>
        private Brush _errorBrush;
        private Brush _validBrush;

        public AdvancedRangeSlider()
        {
            this.DefaultStyleKey = typeof(AdvancedRangeSlider);
        }

        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => Set(MinValueProperty, value);
        }

        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => Set(MaxValueProperty, value);
        }

        public double RangeMinValue
        {
            get => (double)GetValue(RangeMinValueProperty);
            set => Set(RangeMinValueProperty, value);
        }

        public double RangeMaxValue
        {
            get => (double)GetValue(RangeMaxValueProperty);
            set => Set(RangeMaxValueProperty, value);
        }

        public double StepSize
        {
            get => (double)GetValue(StepSizeProperty);
            set => Set(StepSizeProperty, value);
        }

        public string Unit
        {
            get => GetValue(UnitProperty) as string;
            set => Set(UnitProperty, value);
        }

        public string Prefix
        {
            get => GetValue(PrefixProperty) as string;
            set => Set(PrefixProperty, value);
        }

        public string RangeMinTextField
        {
            get => GetValue(RangeMinTextFieldProperty) as string;
            set => Set(RangeMinTextFieldProperty, value);
        }

        public string RangeMaxTextField
        {
            get => GetValue(RangeMaxTextFieldProperty) as string;
            set => Set(RangeMaxTextFieldProperty, value);
        }

        /// <summary>
        /// Setting true paints both text box borders with _errorBrush; setting false restores
        /// _validBrush. For example, HasError = true after the template is applied turns both
        /// borders red.
        /// </summary>
        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set
            {
                Set(HasErrorProperty, value);
                // Before the template parts exist, the flag is only stored. OnApplyTemplate later
                // reads HasError to give each text box its initial border.
                if(null == _minRangeTextField || null == _maxRangeTextField)
                {
                    return;
                }
                _minRangeTextField.BorderBrush = value ? _errorBrush : _validBrush;
                _maxRangeTextField.BorderBrush = value ? _errorBrush : _validBrush;
            }
        }

        protected override void OnApplyTemplate()
        {
            // The brushes are built before the template parts are fetched, so the initial
            // BorderBrush assignments below can use them.
            _errorBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            var resources = AsyncTasks.GetResources();
            // The "as" cast yields null when the entry is not a SolidColorBrush, and then a valid
            // state shows a null border brush.
            _validBrush = resources["TextControlBorderBrush"] as SolidColorBrush;

            base.OnApplyTemplate();
            // Each template part is optional. A missing part leaves its field null and skips its
            // event wiring.
            _slider = GetTemplateChild("TheSlider") as FixedRangeSelector;
            if(null != _slider)
            {
                _slider.LostFocus += (s, e) => { ProcessLossOfFocus(); };
                // Every selector move first calls HoldOn, then copies the new range into the
                // dependency properties. Their callbacks write the same numbers back into the
                // selector.
                _slider.ValueChanged += (s, e) =>
                {
                    HoldOn();
                    RangeMinValue = _slider.RangeMin;
                    RangeMaxValue = _slider.RangeMax;
                };
            }
            
            _minRangeTextField = GetTemplateChild("RangeMinTxtFld") as TextBox;
            if (null != _minRangeTextField)
            {
                // Passing true as handledEventsToo makes this handler run even when the TextBox
                // has already marked the key event handled, which it does for keys it consumes
                // itself.
                _minRangeTextField.AddHandler(UIElement.KeyDownEvent, new Microsoft.UI.Xaml.Input.KeyEventHandler((s, e) =>
                {
                    // Enter calls HoldOff; any other key, including arrows and Tab, calls HoldOn.
                    if(e.Key == Windows.System.VirtualKey.Enter)
                    {
                        HoldOff();
                    }
                    else
                    {
                        HoldOn();
                    }
                }), true);
                _minRangeTextField.LostFocus += (s, e) => { ProcessLossOfFocus(); };
                // This sets the starting border from the current HasError, since the setter
                // skipped the borders while the fields were null.
                _minRangeTextField.BorderBrush = HasError ? _errorBrush : _validBrush;
            }
            
            _maxRangeTextField = GetTemplateChild("RangeMaxTxtFld") as TextBox;
            if (null != _maxRangeTextField)
            {
                // Same key handling as the minimum field: Enter calls HoldOff and other keys call
                // HoldOn.
                _maxRangeTextField.AddHandler(UIElement.KeyDownEvent, new Microsoft.UI.Xaml.Input.KeyEventHandler((s, e) =>
                {
                    if (e.Key == Windows.System.VirtualKey.Enter)
                    {
                        HoldOff();
                    }
                    else
                    {
                        HoldOn();
                    }
                }), true);
                _maxRangeTextField.LostFocus += (s, e) => { ProcessLossOfFocus(); };
                _maxRangeTextField.BorderBrush = HasError ? _errorBrush : _validBrush;
            }
        }
    }
}
