/*
 * A WinUI templated control that pairs a Slider with plus, minus and reset buttons and with text
 * labels for the minimum, maximum and current value. Its state lives in dependency properties:
 * each CLR setter writes through the base class's Set, then refreshes the derived CanPlus/CanMinus
 * flags and the matching label. Each property with a changed callback routes bindings and style
 * updates back through those same setters. Template parts are looked up in OnApplyTemplate, and
 * until it runs the label and slider fields stay null, so the Update and Sync helpers do nothing.
 * Value flows both ways: slider drags set Value, and the Value change callback moves the slider
 * thumb through SyncSlider.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

public sealed class AdvancedNamedSlider : AdvancedControlBase
{
    /// <summary>
    /// Template parts, filled in by OnApplyTemplate; each stays null if the template lacks an
    /// element of that name and type, so every use is guarded or tolerates null.
    /// </summary>
    private Button? _btnMinus;

    private Button? _btnPlus;

    private Slider? _slider;

    private Button? _btnReset;

    private TextBlock? _minLabel;

    private TextBlock? _maxLabel;

    private TextBlock? _valueLabel;

    public AdvancedNamedSlider()
    {
        // Links the control to its default style, which supplies the template whose named parts
        // OnApplyTemplate looks up.
        DefaultStyleKey = typeof(AdvancedNamedSlider);
        // Replaces the gray and black registered defaults with theme accent brushes; the `as` cast
        // leaves the property null if the resource is not a SolidColorBrush.
        SliderColor = Application.Current.Resources["SystemControlHighlightAccentBrush"] as SolidColorBrush;
        SliderBackgroundColor = Application.Current.Resources["SystemControlHighlightListAccentLowBrush"] as SolidColorBrush;
    }

    public double MinValue
    {
        get
        {
            return (double)GetValue(MinValueProperty);
        }
        set
        {
            // Storing the new minimum first matters, because the CanMinus check below reads
            // MinValue back. For example, with Value 3 and a new MinValue of 3, 3.CompareTo(3) is
            // 0, so CanMinus becomes false.
            Set(MinValueProperty, value);
            Set(CanMinusProperty, Value.CompareTo(MinValue) > 0);
            UpdateMinLabel();
        }
    }

    public double MaxValue
    {
        get
        {
            return (double)GetValue(MaxValueProperty);
        }
        set
        {
            // Mirrors the MinValue setter. With Value 5 and MaxValue 10, 5.CompareTo(10) is -1, so
            // CanPlus is true; at MaxValue 5 it becomes false.
            Set(MaxValueProperty, value);
            Set(CanPlusProperty, Value.CompareTo(MaxValue) < 0);
            UpdateMaxLabel();
        }
    }

    public double StepSize
    {
        get
        {
            return (double)GetValue(StepSizeProperty);
        }
        set
        {
            Set(StepSizeProperty, value);
        }
    }

    public double Value
    {
        get
        {
            return (double)GetValue(ValueProperty);
        }
        set
        {
            // Both flags are recomputed on every write, so they track the new Value whether it
            // came from a button, the slider, reset or a binding.
            Set(ValueProperty, value);
            Set(CanPlusProperty, Value.CompareTo(MaxValue) < 0);
            Set(CanMinusProperty, Value.CompareTo(MinValue) > 0);
            UpdateValueLabel();
        }
    }

    public double OriginalValue
    {
        get
        {
            return (double)GetValue(OriginalValueProperty);
        }
        set
        {
            Set(OriginalValueProperty, value);
        }
    }

    public bool IsPreset
    {
        get
        {
            return (bool)GetValue(IsPresetProperty);
        }
        set
        {
            Set(IsPresetProperty, value);
        }
    }

    public string? Unit
    {
        get
        {
            return GetValue(UnitProperty) as string;
        }
        set
        {
            Set(UnitProperty, value);
        }
    }

    public string? Prefix
    {
        get
        {
            return GetValue(PrefixProperty) as string;
        }
        set
        {
            Set(PrefixProperty, value);
        }
    }

    public bool CanPlus
    {
        get
        {
            return (bool)GetValue(CanPlusProperty);
        }
        set
        {
            Set(CanPlusProperty, value);
        }
    }

    public bool CanMinus
    {
        get
        {
            return (bool)GetValue(CanMinusProperty);
        }
        set
        {
            Set(CanMinusProperty, value);
        }
    }

    public bool HalfWidth
    {
        get
        {
            return (bool)GetValue(HalfWidthProperty);
        }
        set
        {
            // The columns are only rearranged when Set returns true; a false result leaves the
            // current layout untouched.
            if (Set(HalfWidthProperty, value))
            {
                if (HalfWidth)
                {
                    // Half width places the slider in the second column alone. Full width, below,
                    // spans both columns from column 0, which matches the registered defaults of 0
                    // and 2.
                    SliderColumn = 1;
                    SliderColumnSpan = 1;
                    return;
                }
                SliderColumn = 0;
                SliderColumnSpan = 2;
            }
        }
    }

    public int SliderColumn
    {
        get
        {
            return (int)GetValue(SliderColumnProperty);
        }
        set
        {
            Set(SliderColumnProperty, value);
        }
    }

    public int SliderColumnSpan
    {
        get
        {
            return (int)GetValue(SliderColumnSpanProperty);
        }
        set
        {
            Set(SliderColumnSpanProperty, value);
        }
    }

    public Brush? SliderColor
    {
        get
        {
            return GetValue(SliderColorProperty) as Brush;
        }
        set
        {
            Set(SliderColorProperty, value);
        }
    }

    public Brush? SliderBackgroundColor
    {
        get
        {
            return GetValue(SliderBackgroundColorProperty) as Brush;
        }
        set
        {
            Set(SliderBackgroundColorProperty, value);
        }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _btnPlus = GetTemplateChild("BtnPlus") as Button;
        if (_btnPlus != null)
        {
            _btnPlus.Click += OnPlusPressed;
            // The plus button, the minus button and the slider all route focus loss to the base
            // class's ProcessLossOfFocus. The reset button does not.
            _btnPlus.LostFocus += delegate
            {
                ProcessLossOfFocus();
            };
        }
        _btnMinus = GetTemplateChild("BtnMinus") as Button;
        if (_btnMinus != null)
        {
            _btnMinus.Click += OnMinusPressed;
            _btnMinus.LostFocus += delegate
            {
                ProcessLossOfFocus();
            };
        }
        _btnReset = GetTemplateChild("BtnReset") as Button;
        if (_btnReset != null)
        {
            _btnReset.Click += OnResetPressed;
        }
        _slider = GetTemplateChild("TheSlider") as Slider;
        if (_slider != null)
        {
            _slider.LostFocus += delegate
            {
                ProcessLossOfFocus();
            };
            // A drag or keyboard change on the slider calls HoldOn and then pushes the slider's
            // value into Value. That updates the flags and the value label, and through the Value
            // change callback it calls SyncSlider again.
            _slider.ValueChanged += delegate
            {
                HoldOn();
                Value = _slider.Value;
            };
        }
        // Each label is refreshed right after lookup, because values set before the template was
        // applied could not reach a null label.
        _minLabel = GetTemplateChild("CMinLabel") as TextBlock;
        UpdateMinLabel();
        _maxLabel = GetTemplateChild("CMaxLabel") as TextBlock;
        UpdateMaxLabel();
        _valueLabel = GetTemplateChild("CValueLabel") as TextBlock;
        UpdateValueLabel();
    }

    /// <summary>
    /// Pushes Value onto the slider thumb; it does nothing before the template supplies TheSlider.
    /// </summary>
    private void SyncSlider()
    {
        if (null == _slider)
        {
            return;
        }
        _slider.Value = Value;
    }

    private void OnPlusPressed(object sender, RoutedEventArgs e)
    {
        HoldOn();
        // The step comes from the slider's StepFrequency, not from StepSize, so it follows
        // whatever the template or style sets on TheSlider.
        Value += _slider.StepFrequency;
    }

    private void OnMinusPressed(object sender, RoutedEventArgs e)
    {
        HoldOn();
        Value -= _slider.StepFrequency;
    }

    private void OnResetPressed(object sender, RoutedEventArgs e)
    {
        // Restores the value held in OriginalValue, and like any Value write this recomputes the
        // flags and the label.
        Value = OriginalValue;
    }

    private void UpdateMinLabel()
    {
        if (null == _minLabel)
        {
            return;
        }
        _minLabel.Text = MinValue.ToString();
    }

    private void UpdateMaxLabel()
    {
        if (null == _maxLabel)
        {
            return;
        }
        _maxLabel.Text = MaxValue.ToString();
    }

    private void UpdateValueLabel()
    {
        if (null == _valueLabel)
        {
            return;
        }
        // The "0.#####" format keeps at most five decimals and drops trailing zeros, so 2.0 shows
        // as "2" and 3.14159265 as "3.14159".
        _valueLabel.Text = Value.ToString("0.#####");
    }

    /// <summary>
    /// Every registered property except SliderColumn and SliderColumnSpan has a callback that
    /// writes NewValue back through its CLR setter. Changes from bindings or styles therefore get
    /// the same side effects as code assignments.
    /// </summary>
    public static readonly DependencyProperty HalfWidthProperty = DependencyProperty.Register("HalfWidth", typeof(bool), typeof(AdvancedNamedSlider), new PropertyMetadata(false, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.HalfWidth = (bool)args.NewValue;
        }
    }));

    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(AdvancedNamedSlider), new PropertyMetadata(0.0, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.MinValue = (double)args.NewValue;
        }
    }));

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(AdvancedNamedSlider), new PropertyMetadata(0.0, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.MaxValue = (double)args.NewValue;
        }
    }));

    public static readonly DependencyProperty StepSizeProperty = DependencyProperty.Register("StepSize", typeof(double), typeof(AdvancedNamedSlider), new PropertyMetadata(0.0, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.StepSize = (double)args.NewValue;
        }
    }));

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AdvancedNamedSlider), new PropertyMetadata(0.0, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            // Value is the only property whose callback does more: after the setter runs,
            // SyncSlider moves the thumb to match.
            advancedNamedSlider.Value = (double)args.NewValue;
            advancedNamedSlider.SyncSlider();
        }
    }));

    public static readonly DependencyProperty OriginalValueProperty = DependencyProperty.Register("OriginalValue", typeof(double), typeof(AdvancedNamedSlider), new PropertyMetadata(0.0, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.OriginalValue = (double)args.NewValue;
        }
    }));

    public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(AdvancedNamedSlider), new PropertyMetadata(null, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.Unit = (string)args.NewValue;
        }
    }));

    public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(AdvancedNamedSlider), new PropertyMetadata(null, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.Prefix = (string)args.NewValue;
        }
    }));

    public static readonly DependencyProperty CanPlusProperty = DependencyProperty.Register("CanPlus", typeof(bool), typeof(AdvancedNamedSlider), new PropertyMetadata(false, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.CanPlus = (bool)args.NewValue;
        }
    }));

    public static readonly DependencyProperty CanMinusProperty = DependencyProperty.Register("CanMinus", typeof(bool), typeof(AdvancedNamedSlider), new PropertyMetadata(false, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.CanMinus = (bool)args.NewValue;
        }
    }));

    /// <summary>
    /// The layout properties have no callbacks; only the HalfWidth setter writes them. A template
    /// can bind Grid.Column and Grid.ColumnSpan to them.
    /// </summary>
    public static readonly DependencyProperty SliderColumnProperty = DependencyProperty.Register("SliderColumn", typeof(int), typeof(AdvancedNamedSlider), new PropertyMetadata(0));

    public static readonly DependencyProperty SliderColumnSpanProperty = DependencyProperty.Register("SliderColumnSpan", typeof(int), typeof(AdvancedNamedSlider), new PropertyMetadata(2));

    /// <summary>
    /// The gray brush here and the black one below are created once at registration, so they are
    /// shared as defaults by all instances. The constructor replaces them with theme brushes.
    /// </summary>
    public static readonly DependencyProperty SliderColorProperty = DependencyProperty.Register("SliderColor", typeof(Brush), typeof(AdvancedNamedSlider), new PropertyMetadata(new SolidColorBrush(Colors.Gray), delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.SliderColor = (Brush)args.NewValue;
        }
    }));

    public static readonly DependencyProperty SliderBackgroundColorProperty = DependencyProperty.Register("SliderBackgroundColor", typeof(Brush), typeof(AdvancedNamedSlider), new PropertyMetadata(new SolidColorBrush(Colors.Black), delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.SliderBackgroundColor = (Brush)args.NewValue;
        }
    }));

    public static readonly DependencyProperty IsPresetProperty = DependencyProperty.Register("IsPreset", typeof(bool), typeof(AdvancedNamedSlider), new PropertyMetadata(false, delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
        if (o is AdvancedNamedSlider advancedNamedSlider)
        {
            advancedNamedSlider.IsPreset = (bool)args.NewValue;
        }
    }));
}
