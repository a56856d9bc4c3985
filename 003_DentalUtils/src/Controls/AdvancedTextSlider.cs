/*
 * Provides a templated WinUI control that edits one double Value through a slider, plus and minus
 * buttons and a text box, with labels for the range ends. Each public setting is a dependency
 * property whose change callback routes back through the CLR setter, so a change from binding,
 * style or XAML runs the same side effects as an assignment in code: Value, MinValue and MaxValue
 * recompute CanPlus and CanMinus, the label properties refresh the labels, HasError swaps the text
 * box border, and HalfWidth moves the slider in its grid. OnApplyTemplate fetches the named
 * template parts, subscribes to them and applies state stored before they existed; until then the
 * setters only store values. Slider moves and button clicks write Value, and each change seen by
 * the Value callback is pushed back into the slider.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Dental.Utils;
using Dental.Utils.Core.Async;
using System;
using Windows.System;
using Windows.UI;

namespace Dental.Utils.Controls {

    public class AdvancedTextSlider: AdvancedControlBase {

        /// <summary>
        /// Template parts fetched by name in OnApplyTemplate; any of them stays null if the
        /// template lacks it, and the setters and label helpers check for that before touching one.
        /// </summary>
        private Button _btnMinus;
        private Button _btnPlus;

        private Slider _slider;

        private TextBox _textField;

        private TextBlock _minLabel;
        private TextBlock _maxLabel;

        /// <summary>
        /// Both brushes are assigned in OnApplyTemplate and are null before it; _validBrush is also
        /// null when the theme resource is not a SolidColorBrush.
        /// </summary>
        private Brush _errorBrush;
        private Brush _validBrush;

        /// <summary>
        /// Stays true until the first HalfWidth assignment, so that assignment always lays out the
        /// slider even when Set returns false for it.
        /// </summary>
        private bool _initHalfWidth = true;

        public AdvancedTextSlider() {
            // The control's look comes from the default style keyed by this type, whose template
            // must name the parts fetched in OnApplyTemplate.
            DefaultStyleKey = typeof(AdvancedTextSlider);
        }

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register(
                name: nameof(HasError),
                propertyType: typeof(bool),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: false,
                    propertyChangedCallback: (o, args) => {
                        // The callback hands the new value to the CLR setter so property-system
                        // changes also update the text box border; the setter stores the same
                        // value once more before doing so.
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.HasError = (bool)args.NewValue;
                    }
                )
            );

        public bool HasError {
            get => (bool)GetValue(HasErrorProperty);
            // Before the template is applied there is no text box, so the flag is only stored and
            // OnApplyTemplate applies the matching brush later.
            set { 
                this.Set(HasErrorProperty, value);
                if(null == _textField) {
                    return;
                }
                if(value) {
                    _textField.BorderBrush = _errorBrush;
                }
                else {
                    _textField.BorderBrush = _validBrush;
                }
            }
        }

        public static readonly DependencyProperty HalfWidthProperty =
            DependencyProperty.Register(
                name: nameof(HalfWidth),
                propertyType: typeof(bool),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: false,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.HalfWidth = (bool)args.NewValue;
                    }
                )
            );

        public bool HalfWidth {
            get => (bool)GetValue(HalfWidthProperty);
            set { 
                // The result of Set is kept to decide whether the grid placement needs redoing.
                var res = this.Set(HalfWidthProperty, value);
                // The non-short-circuit & still needs both sides: the method returns early only
                // when Set returns false and the first layout is already done, so a repeated false
                // or true after startup changes nothing.
                if(!res & !_initHalfWidth)
                    return;
                _initHalfWidth = false;
                // Half width places the slider in column 1 with span 1, leaving columns 0 and 2
                // free; otherwise it starts at column 0 and spans three columns.
                if(HalfWidth) {
                    this.SliderColumn = 1;
                    this.SliderColumnSpan = 1;
                    return;
                }
                this.SliderColumn = 0;
                this.SliderColumnSpan = 3;
            }
        }




        public static readonly DependencyProperty MinValueProperty = 
            DependencyProperty.Register(
                name: nameof(MinValue), 
                propertyType: typeof(double), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0.0,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.MinValue = (double)args.NewValue;
                    }
                )
            );

        public double MinValue {
            get => (double)GetValue(MinValueProperty);
            set { 
                this.Set(MinValueProperty, value); 
                // Min changes alter whether a decrement is possible: with Value 3, setting
                // MinValue to 3 gives CompareTo 0, so CanMinus becomes false.
                this.Set(CanMinusProperty, Value.CompareTo(MinValue) > 0); 
                // Refreshes the label, which keeps showing CustomMinLabel instead when that is
                // non-empty.
                this.UpdateMinLabel();
            }
        }

        public static readonly DependencyProperty MaxValueProperty = 
            DependencyProperty.Register(
                name: nameof(MaxValue), 
                propertyType: typeof(double), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0.0,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.MaxValue = (double)args.NewValue;
                    }
                )
            );

        public double MaxValue {
            get => (double)GetValue(MaxValueProperty);
            set { 
                this.Set(MaxValueProperty, value); 
                // With Value 9, setting MaxValue to 10 gives CompareTo -1, so CanPlus becomes
                // true.
                this.Set(CanPlusProperty, Value.CompareTo(MaxValue) < 0); 
                this.UpdateMaxLabel();
            }
        }

        public static readonly DependencyProperty StepSizeProperty = 
            DependencyProperty.Register(
                name: nameof(StepSize), 
                propertyType: typeof(double), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0.0,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.StepSize = (double)args.NewValue;
                    }
                )
            );

        public double StepSize {
            get => (double)GetValue(StepSizeProperty);
            set => this.Set(StepSizeProperty, value);
        }

        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register(
                name: nameof(Value), 
                propertyType: typeof(double), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0.0,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        // Besides the flag updates in the setter, the callback mirrors the new
                        // value into the slider so both stay on the same number.
                        control.Value = (double)args.NewValue;
                        control.SyncSlider();
                    }
                )
            );

        public double Value {
            get => (double)GetValue(ValueProperty);
            set { 
                // Value is not clamped to MinValue or MaxValue here; the two flags only report
                // where it sits, so Value 12 with MaxValue 10 leaves CanPlus false and CanMinus
                // true if MinValue is below 12.
                this.Set(ValueProperty, value);
                this.Set(CanPlusProperty, Value.CompareTo(MaxValue) < 0); 
                this.Set(CanMinusProperty, Value.CompareTo(MinValue) > 0); 
            }
        }

        /// <summary>
        /// Registered without metadata, so there is no default and no callback; the getter's
        /// as-cast returns null until a string is set.
        /// </summary>
        public static readonly DependencyProperty UnitProperty = 
            DependencyProperty.Register(
                name: nameof(Unit), 
                propertyType: typeof(string), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: null
            );

        public string Unit {
            get => GetValue(UnitProperty) as string;
            set => this.Set(UnitProperty, value);
        }

        public static readonly DependencyProperty PrefixProperty = 
            DependencyProperty.Register(
                name: nameof(Prefix), 
                propertyType: typeof(string), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: null
            );

        public string Prefix {
            get => GetValue(PrefixProperty) as string;
            set => this.Set(PrefixProperty, value);
        }

        /// <summary>
        /// No callback; CanPlus is written by the Value and MaxValue setters, and an outside
        /// assignment holds only until the next recompute. Defaults to false, as does CanMinus.
        /// </summary>
        public static readonly DependencyProperty CanPlusProperty = 
            DependencyProperty.Register(
                name: nameof(CanPlus), 
                propertyType: typeof(bool), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(false)
            );

        public bool CanPlus {
            get => (bool)GetValue(CanPlusProperty);
            set => this.Set(CanPlusProperty, value);
        }

        public static readonly DependencyProperty CanMinusProperty = 
            DependencyProperty.Register(
                name: nameof(CanMinus), 
                propertyType: typeof(bool), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(false)
            );

        public bool CanMinus {
            get => (bool)GetValue(CanMinusProperty);
            set => this.Set(CanMinusProperty, value);
        }


        /// <summary>
        /// A plain string property with no default; the control logic here never reads it or links
        /// it to the TxtFld text box.
        /// </summary>
        public static readonly DependencyProperty TextFieldProperty = 
            DependencyProperty.Register(
                name: nameof(TextField), 
                propertyType: typeof(string), 
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: null
            );

        public string TextField {
            get => GetValue(TextFieldProperty) as string;
            set => this.Set(TextFieldProperty, value);
        }


        /// <summary>
        /// The defaults, column 0 here and span 3 below, match the layout HalfWidth false applies,
        /// so the slider starts full width.
        /// </summary>
        public static readonly DependencyProperty SliderColumnProperty =
            DependencyProperty.Register(
                name: nameof(SliderColumn),
                propertyType: typeof(int),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 0,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.SliderColumn = (int)args.NewValue;
                    }
                )
            );

        public int SliderColumn {
            get => (int)GetValue(SliderColumnProperty);
            set => this.Set(SliderColumnProperty, value);
        }

        public static readonly DependencyProperty SliderColumnSpanProperty =
            DependencyProperty.Register(
                name: nameof(SliderColumnSpan),
                propertyType: typeof(int),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: 3,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.SliderColumnSpan = (int)args.NewValue;
                    }
                )
            );

        public int SliderColumnSpan {
            get => (int)GetValue(SliderColumnSpanProperty);
            set => this.Set(SliderColumnSpanProperty, value);
        }

        public static readonly DependencyProperty CustomMinLabelProperty =
            DependencyProperty.Register(
                name: nameof(CustomMinLabel),
                propertyType: typeof(string),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        // Refreshes the label directly, on top of the refresh the setter already
                        // performs.
                        control.CustomMinLabel = (string)args.NewValue;
                        control.UpdateMinLabel();
                    }
                )
            );

        public string CustomMinLabel {
            get => (string)GetValue(CustomMinLabelProperty);
            set { 
                this.Set(CustomMinLabelProperty, value);
                this.UpdateMinLabel();
            }
        }

         /// <summary>
         /// Chooses the min label text: a non-empty CustomMinLabel wins, otherwise MinValue is
         /// shown; returns quietly before the template has supplied the label.
         /// </summary>
         private void UpdateMinLabel() {
            if(null == _minLabel) {
                return;
            }
            string? custom = this.CustomMinLabel;
            if(string.IsNullOrEmpty(custom)) {
                // F4 formats with four decimals in the current culture, so MinValue 2.5 becomes
                // "2.5000" before TrimNumber processes it.
                _minLabel.Text = MinValue.ToString("F4").TrimNumber();
                return;
            }
            _minLabel.Text = custom;
        }

        public static readonly DependencyProperty CustomMaxLabelProperty =
            DependencyProperty.Register(
                name: nameof(CustomMaxLabel),
                propertyType: typeof(string),
                ownerType: typeof(AdvancedTextSlider),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback: (o, args) => {
                        var control = o as AdvancedTextSlider;
                        if(null == control)
                            return;
                        control.CustomMaxLabel = (string)args.NewValue;
                        control.UpdateMaxLabel();
                    }
                )
            );

        public string CustomMaxLabel {
            get => (string)GetValue(CustomMaxLabelProperty);
            set { 
                this.Set(CustomMaxLabelProperty, value);
                this.UpdateMaxLabel();
            }
        }

         /// <summary>
         /// Mirrors UpdateMinLabel for the max end: a non-empty CustomMaxLabel wins, otherwise
         /// MaxValue goes through the same F4 and TrimNumber path.
         /// </summary>
         private void UpdateMaxLabel() {
            if(null == _maxLabel) {
                return;
            }
            string? custom = this.CustomMaxLabel;
            if(string.IsNullOrEmpty(custom)) {
                _maxLabel.Text = MaxValue.ToString("F4").TrimNumber();
                return;
            }
            _maxLabel.Text = custom;
        }

        protected override void OnApplyTemplate() {
            // The brushes are created before any part is fetched so the text box border assignment
            // further down already has them; the error brush is opaque red.
            _errorBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            var resources = AsyncTasks.GetResources();
            // Looks up the theme's text box border brush so a cleared error restores the normal
            // look.
            _validBrush = resources["TextControlBorderBrush"] as SolidColorBrush;
            base.OnApplyTemplate();

            // Every part is optional; a missing one is skipped and the features tied to it simply
            // do nothing.
            _btnPlus = GetTemplateChild("BtnPlus") as Button;
            if(null != _btnPlus) {
                _btnPlus.Click += OnPlusPressed;
                // Each focusable part reports leaving focus to ProcessLossOfFocus.
                _btnPlus.LostFocus += (s, e) => this.ProcessLossOfFocus();
            }

            _btnMinus = GetTemplateChild("BtnMinus") as Button;
            if(null != _btnMinus) {
                _btnMinus.Click += OnMinusPressed;
                _btnMinus.LostFocus += (s, e) => this.ProcessLossOfFocus();
            }

            _slider = GetTemplateChild("TheSlider") as Slider;
            if(null != _slider) {
                _slider.LostFocus += (s, e) => this.ProcessLossOfFocus();
                // HoldOn runs before Value is written; the Value callback then calls SyncSlider,
                // which writes the same number back into the slider.
                _slider.ValueChanged += (s, e) => { 
                    HoldOn();
                    Value = _slider.Value;
                };
            }

            _textField = GetTemplateChild("TxtFld") as TextBox;
            if(null != _textField) {
                // Registered with handledEventsToo set to true so the handler still sees keys the
                // TextBox itself marks handled; Enter calls HoldOff, every other key calls HoldOn.
                _textField.AddHandler(
                    KeyDownEvent, 
                    new KeyEventHandler((s, e) => {
                        if (e.Key == VirtualKey.Enter) {
                            HoldOff();
                            return;
                        }
                        HoldOn();
                    }), 
                    true
                );
                _textField.LostFocus += (s, e) => this.ProcessLossOfFocus();
                // Applies the HasError state that may have been set before the text box existed.
                if(HasError) {
                    _textField.BorderBrush = _errorBrush;
                }
                else {
                    _textField.BorderBrush = _validBrush;
                }
            }
            // The labels are refreshed right after lookup because earlier MinValue, MaxValue and
            // custom label changes returned early while the labels were null.
            _minLabel = GetTemplateChild("CMinLabel") as TextBlock;
            this.UpdateMinLabel();
            _maxLabel = GetTemplateChild("CMaxLabel") as TextBlock;
            this.UpdateMaxLabel();
        }

        /// <summary>
        /// Pushes Value into the slider; does nothing before the template has supplied it.
        /// </summary>
        private void SyncSlider() {
            if(null == _slider) {
                return;
            }
            _slider.Value = Value;
        }

        /// <summary>
        /// The step comes from the slider's StepFrequency: Value 4.5 with StepFrequency 0.5 becomes
        /// 5.0, and with MaxValue 5 the setter then clears CanPlus.
        /// </summary>
        private void OnPlusPressed(object sender, RoutedEventArgs e) {
            HoldOn();
            Value +=  _slider.StepFrequency;
        }

        /// <summary>
        /// Decrements by the same StepFrequency; Value 0.5 with step 0.5 and MinValue 0 becomes 0.0
        /// and clears CanMinus.
        /// </summary>
        private void OnMinusPressed(object sender, RoutedEventArgs e) {
            HoldOn();
            Value -= _slider.StepFrequency;
        }

    }

}
