/*
 * Defines attached properties that XAML can set on elements: one binds an element's Width to a
 * path on its data context, two keep width and height in a fixed ratio on each resize, and two
 * scroll an items control's inner ScrollViewer whenever its item collection changes. Each
 * property's changed callback does the work when the value is set, by creating a binding or
 * subscribing an event handler, while the getters and setters only read and write the stored
 * value.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Dental.Logic
{
    public class BindingHelper
    {

        //Can be used for setting width to bind a column of a grid to the width of another column

        public static readonly DependencyProperty ControlWidthBindingPathProperty =
            DependencyProperty.RegisterAttached(
                "ControlWidthBindingPath",
                typeof(string),
                typeof(BindingHelper),
                new PropertyMetadata(null, ControlWidthBindingPathPropertyChanged)
                );

        public static string GetControlWidthBindingPath(DependencyObject obj)
        {
            return (string)obj.GetValue(ControlWidthBindingPathProperty);
        }

        public static void SetControlWidthBindingPath(DependencyObject obj, string value)
        {
            obj.SetValue(ControlWidthBindingPathProperty, value);
        }

        /// <summary>
        /// A null or non-string new value returns before any binding is made.
        /// </summary>
        private static void ControlWidthBindingPathPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            //Set in code-behind to bind the width of the control to the width of the bound path.
            if (e.NewValue is not string bindingPath)
                return;

            if (e.Property == ControlWidthBindingPathProperty)
            {
                var WidthProperty = FrameworkElement.WidthProperty;

                if (WidthProperty is not null)
                {
                    // With no Source set, the binding resolves the path against the element's
                    // DataContext, so a path of ColumnWidth makes Width follow
                    // DataContext.ColumnWidth.
                    var binding = new Binding
                    {
                        Path = new PropertyPath(bindingPath)
                    };
                    // Setting the binding replaces any local value already on Width.
                    BindingOperations.SetBinding(obj, WidthProperty, binding);
                }
            }
        }

        //Used for dynamically scale controls' width to the height of a particular control
        public static readonly DependencyProperty ScaleWidthFromHeightProperty =
            DependencyProperty.RegisterAttached(
                "ScaleWidthFromHeight",
                typeof(double),
                typeof(BindingHelper),
                new PropertyMetadata(1.0, ScaleWidthFromHeightPropertyChanged)
                );

        public static double GetScaleWidthFromHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(ScaleWidthFromHeightProperty);
        }

        public static void SetScaleWidthFromHeight(DependencyObject obj, double value)
        {
            obj.SetValue(ScaleWidthFromHeightProperty, value);
        }

        /// <summary>
        /// The handler captures the ratio in effect when the property is set, and each later resize
        /// sets Width to ratio times the element's own new height, so a ratio of 1.5 and a height
        /// of 40 give a width of 60.
        /// </summary>
        private static void ScaleWidthFromHeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not double ratio)
                return;

            // Only a FrameworkElement raises SizeChanged and has a Width, so other targets are
            // ignored.
            if (obj is not FrameworkElement control)
                return;

            control.SizeChanged += (sender, args) =>
            {
                control.Width = ratio * args.NewSize.Height;
            };
        }

        //Used for dynamically scale controls' height to the width of a particular control
        public static readonly DependencyProperty ScaleHeightFromWidthProperty =
            DependencyProperty.RegisterAttached(
                "ScaleHeightFromWidth",
                typeof(double),
                typeof(BindingHelper),
                new PropertyMetadata(1.0, ScaleHeightFromWidthPropertyChanged)
                );

        public static double GetScaleHeightFromWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(ScaleHeightFromWidthProperty);
        }

        public static void SetScaleHeightFromWidth(DependencyObject obj, double value)
        {
            obj.SetValue(ScaleHeightFromWidthProperty, value);
        }

        /// <summary>
        /// Mirrors the width rule: Height becomes ratio times the new width, so a ratio of 0.5 and
        /// a width of 200 give a height of 100.
        /// </summary>
        private static void ScaleHeightFromWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not double ratio)
                return;

            if (obj is not FrameworkElement control)
                return;

            control.SizeChanged += (sender, args) =>
            {
                control.Height = ratio * args.NewSize.Width;
            };
        }

        //Allows you to automatically scroll to the bottom when a new item is added to a list box

        public static readonly DependencyProperty ScrollToBottomProperty =
            DependencyProperty.RegisterAttached(
            "ScrollToBottom",
            typeof(bool),
            typeof(BindingHelper),
            new PropertyMetadata(false, OnScrollToBottomPropertyChanged));

        public static bool GetScrollToBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToBottomProperty);
        }

        public static void SetScrollToBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToBottomProperty, value);
        }

        /// <summary>
        /// Only a true value subscribes, so false or a non-bool returns at once, and targets that
        /// are not a ListBox are ignored.
        /// </summary>
        private static void OnScrollToBottomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not bool enabled || !enabled)
                return;

            if (obj is not ListBox listBox)
                return;

            var items = listBox.Items;
            if (items is not null)
            {
                // VectorChanged fires for any change to the items, including removals and resets,
                // not only additions.
                items.VectorChanged += (sender, args) =>
                {
                    // The ScrollViewer is part of the ListBox template, so it is looked up in the
                    // visual tree at each change; the lookup gives null before the template is
                    // applied, and the null-conditional call then skips scrolling.
                    var scrollViewer = listBox.FindDescendant<ScrollViewer>();
                    // The null arguments keep the horizontal offset and zoom, ScrollableHeight is
                    // the largest vertical offset, and true turns off the scroll animation.
                    scrollViewer?.ChangeView(null, scrollViewer.ScrollableHeight, null, true);
                };
            }
        }

        //Allows you to automatically scroll to the top when a new item is added to a selector

        public static readonly DependencyProperty ScrollToTopProperty =
            DependencyProperty.RegisterAttached(
            "ScrollToTop",
            typeof(bool),
            typeof(BindingHelper),
            new PropertyMetadata(false, OnScrollToTopPropertyChanged));

        public static bool GetScrollToTop(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToTopProperty);
        }

        public static void SetScrollToTop(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToTopProperty, value);
        }

        private static void OnScrollToTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not bool enabled || !enabled)
                return;

            // Selector covers ListBox and other selection controls such as ListView and ComboBox.
            if (obj is not Selector selector)
                return;

            var items = selector.Items;
            if (items is not null)
            {
                items.VectorChanged += (sender, args) =>
                {
                    var scrollViewer = selector.FindDescendant<ScrollViewer>();
                    // A vertical offset of 0 is the top, and the other arguments act as in the
                    // bottom-scrolling handler.
                    scrollViewer?.ChangeView(null, 0, null, true);
                };
            }
        }


    }
}
