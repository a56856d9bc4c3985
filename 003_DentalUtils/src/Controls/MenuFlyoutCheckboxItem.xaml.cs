/*
 * A menu flyout item carrying a checked flag and a command, both as dependency properties that
 * bindings can set. A click closes every controlled flyout and then runs the command with the
 * item's CommandParameter.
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
    public sealed partial class MenuFlyoutCheckboxItem : MenuFlyoutItem
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MenuFlyoutCheckboxItem), new PropertyMetadata(false, (o, args) =>
            {
                // The callback writes the new value back through the CLR setter. Since Set finds
                // that value already stored, nothing is set again and the callback does not
                // recurse.
                if (o is not MenuFlyoutCheckboxItem checkbox)
                    return;

                checkbox.IsChecked = (bool)args.NewValue;
            }));
        public static readonly DependencyProperty CheckedCommandProperty =
            DependencyProperty.Register("CheckedCommand", typeof(IRelayCommand), typeof(MenuFlyoutCheckboxItem), new PropertyMetadata(null, (o, args) =>
            {
                if (o is not MenuFlyoutCheckboxItem checkbox)
                    return;

                checkbox.CheckedCommand = args.NewValue as IRelayCommand;
            }));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => Set(IsCheckedProperty, value);
        }
        public IRelayCommand? CheckedCommand
        {
            get => (IRelayCommand?)GetValue(CheckedCommandProperty);
            set => Set(CheckedCommandProperty, value);
        }

        public MenuFlyoutCheckboxItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false and leaves the property alone when the value equals the stored one under
        /// the type's default equality. Otherwise it stores the value and returns true.
        /// </summary>
        private bool Set<T>(DependencyProperty property, T? field)
        {
            if (EqualityComparer<T>.Default.Equals(field, (T?)GetValue(property)))
                return false;

            SetValue(property, field);
            return true;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs __)
        {
            
            // Flyouts close before the command runs, and a null command only closes them.
            ControlledMenuFlyout.CloseAll();
            CheckedCommand?.Execute(CommandParameter);
        }
    }
}
