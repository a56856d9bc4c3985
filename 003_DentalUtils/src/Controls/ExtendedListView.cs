/*
 * A ListView with two additions. It can scroll the selected item into view once the control has
 * loaded. It can also enable or disable item containers as they are prepared, using either a
 * list-wide override or each item's own flag.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    public class ExtendedListView : ListView
    {
        public static readonly DependencyProperty FeatureSelectedItemProperty =
            DependencyProperty.Register(
                "FeatureSelectedItemProperty",
                typeof(bool),
                typeof(ExtendedListView),
                new PropertyMetadata(null, new PropertyChangedCallback(OnFeatureSelectedItemPropertyChanged)));

        public static readonly DependencyProperty ScrollToSelectedItemProperty =
            DependencyProperty.Register(
                "ScrollToSelectedItemProperty",
                typeof(bool),
                typeof(ExtendedListView),
                new PropertyMetadata(false, new PropertyChangedCallback(OnScrollToSelectedItemPropertyChanged)));

        public static readonly DependencyProperty CollectionItemsEnabledProperty =
            DependencyProperty.Register(
                "CollectionItemsEnabledProperty",
                typeof(bool?),
                typeof(ExtendedListView),
                new PropertyMetadata(null, new PropertyChangedCallback(OnCollectionItemsEnabled)));

        public ExtendedListView()
        {
        }

        /// <summary>
        /// ScrollToSelectedItem is checked only here, so it must be set before the template is
        /// applied. Setting it later does not attach the Loaded handler.
        /// </summary>
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (ScrollToSelectedItem)
            {
                Loaded += ScrollToItem;
            }
        }

        private void ScrollToItem(object sender, RoutedEventArgs e)
        {
            AsyncTasks.RunInUINoWait(() =>
            {
                // Forces a layout pass first, so item containers exist and are measured before
                // ScrollIntoView looks for the selected item.
                UpdateLayout();
                this.ScrollIntoView(this.SelectedItem);
            });
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var container = element as ListViewItem;

            if (container != null)
            {
                // Only items that implement IExtendedListViewItem are touched. Other items keep
                // the container state that the base ListView gave them.
                if (item is IExtendedListViewItem extendendItem)
                {
                    // CollectionItemsEnabled takes priority when it has a value, and null falls
                    // back to the item's own IsEnabled. For example, with CollectionItemsEnabled
                    // false and an item whose IsEnabled is true, the container is disabled and
                    // ignores hit testing. The same rule applies to both container properties, so
                    // a disabled row also stops receiving pointer input.
                    container.IsEnabled = CollectionItemsEnabled ?? extendendItem.IsEnabled;
                    container.IsHitTestVisible = CollectionItemsEnabled ?? extendendItem.IsEnabled;
                }
            }
        }

        private static void OnFeatureSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnScrollToSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCollectionItemsEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ToggleCollectionItems(bool enabled)
        {
        }

        public bool FeatureSelectedItem
        {
            get => (bool)GetValue(FeatureSelectedItemProperty);
            set => SetValue(FeatureSelectedItemProperty, value);
        }

        public bool ScrollToSelectedItem
        {
            get => (bool)GetValue(ScrollToSelectedItemProperty);
            set => SetValue(ScrollToSelectedItemProperty, value);
        }

        /// <summary>
        /// Nullable on purpose. Null means each item decides for itself, while true or false forces
        /// that value on every IExtendedListViewItem container prepared after the change.
        /// </summary>
        public bool? CollectionItemsEnabled
        {
            get => (bool?)GetValue(CollectionItemsEnabledProperty);
            set => SetValue(CollectionItemsEnabledProperty, value);
        }
    }
}
