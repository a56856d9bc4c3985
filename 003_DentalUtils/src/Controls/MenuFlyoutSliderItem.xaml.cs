/*
 * A menu flyout item holding integer slider state (Value, Minimum, Maximum and Step) plus an
 * optional Header. Each is a dependency property backed by a CLR wrapper that writes only when the
 * value changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.MVVM.RelayCommands;

using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls
{
    public sealed partial class MenuFlyoutSliderItem : MenuFlyoutItem
    {
        /// <summary>
        /// Value, Minimum and Maximum default to 0 and Step to 1, so a fresh item has the range 0
        /// to 0 with step 1.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(MenuFlyoutSliderItem), new PropertyMetadata(0, (o, args) =>
            {
                // Each callback pushes the new value back through its wrapper. Set sees it already
                // stored and returns false, so the callback does not loop.
                if (o is not MenuFlyoutSliderItem slider)
                    return;
        
                // Nothing here compares Value with Minimum or Maximum, so a value outside that
                // range is stored as given.
                slider.Value = (int)args.NewValue;
            }));public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(MenuFlyoutSliderItem), new PropertyMetadata(0, (o, args) =>
            {
                if (o is not MenuFlyoutSliderItem slider)
                    return;
        
                slider.Minimum = (int)args.NewValue;
            }));public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(MenuFlyoutSliderItem), new PropertyMetadata(0, (o, args) =>
            {
                if (o is not MenuFlyoutSliderItem slider)
                    return;
            
                slider.Maximum = (int)args.NewValue;
            }));public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(int), typeof(MenuFlyoutSliderItem), new PropertyMetadata(1, (o, args) =>
            {
                if (o is not MenuFlyoutSliderItem slider)
                    return;
            
                slider.Step = (int)args.NewValue;
            }));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(MenuFlyoutSliderItem), new PropertyMetadata(null, (o, args) =>
            {
                if (o is not MenuFlyoutSliderItem slider)
                    return;
            
                // Header accepts null, which is also its default.
                slider.Header = (string?)args.NewValue;
            }));

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => Set(ValueProperty, value);
        }
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => Set(MinimumProperty, value);
        }
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => Set(MaximumProperty, value);
        }
        public int Step
        {
            get => (int)GetValue(StepProperty);
            set => Set(StepProperty, value);
        }
        public string? Header
        {
            get => (string?)GetValue(HeaderProperty);
            set => Set(HeaderProperty, value);
        }

        public MenuFlyoutSliderItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For Header, string equality compares content, so setting "A" over a different instance
        /// holding "A" leaves the property untouched. For the int properties, setting 5 over 5 does
        /// the same.
        /// </summary>
        private bool Set<T>(DependencyProperty property, T? field)
        {
            if (EqualityComparer<T>.Default.Equals(field, (T?)GetValue(property)))
                return false;
        
            // SetValue raises the registered callback, which re-enters the wrapper with the same
            // value and stops at the equality check.
            SetValue(property, field);
            return true;
        }
    }
}
