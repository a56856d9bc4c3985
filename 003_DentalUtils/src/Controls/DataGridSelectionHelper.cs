using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.WinUI.UI.Controls;
using Dental.Utils.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    /// <summary>
    /// 
    /// Helper class which adds support for binding selected items to
    /// data grid. The two-way interaction is supported through
    /// DataGridSelectionHelper.SelectedItems attached property. In
    /// addition, all modifications to the collection are synchronized
    /// to the data grid control directly, such that data grid selection
    /// is always synchronized with the property.
    /// 
    /// </summary>
    public static class DataGridSelectionHelper
    {
        /// <summary>
        /// Returns null when no collection is bound; callers that cast the result to IList assume
        /// the bound collection also implements IList.
        /// </summary>
        public static INotifyCollectionChanged GetSelectedItems(DependencyObject obj)
        {
            return (INotifyCollectionChanged)obj.GetValue(SelectedItemsProperty);
        }

        /// <summary>
        /// Exceptions from setting the value, including those raised by the change callback, are
        /// logged and swallowed, so a bad binding leaves the previous selection in place.
        /// </summary>
        public static void SetSelectedItems(DependencyObject obj, INotifyCollectionChanged value)
        {
            try
            {
                obj.SetValue(SelectedItemsProperty, value);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        // Weak reference table used to track the associations
        // between collections and DataGrids.
        //
        // Note, this has a potential memory leak: When
        // DataGrid's DataContext does not implement
        // INotifyCollectionChanged. In such case,
        // association between the collection and the
        // DataGrid would remain in the lookup table.
        static readonly List<Tuple<WeakReference, List<DataGrid>>> collectionToDataGrids = new();

        /// <summary>
        /// The bound collection must implement both INotifyCollectionChanged and IList, because the
        /// callback and the selection handler cast it to IList.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItems",
                typeof(INotifyCollectionChanged),
                typeof(DataGridSelectionHelper),
                new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// Handlers are detached from the old collection before being attached to the new one, so a
        /// grid never reacts to both collections. The initial refresh treats every item already in
        /// the new collection as newly added, selecting each one that appears in ItemsSource.
        /// </summary>
        static void OnSelectedItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var DataGrid = (DataGrid)target;
            if (args.OldValue is INotifyCollectionChanged oldValue)
            {
                DataGrid.SelectionChanged -= DataGrid_SelectionChanged;
                oldValue.CollectionChanged -= SelectedItems_CollectionChanged;
                RemoveAssociation(oldValue, DataGrid);
            }

            if (args.NewValue is INotifyCollectionChanged newValue)
            {
                DataGrid.SelectionChanged += DataGrid_SelectionChanged;
                newValue.CollectionChanged += SelectedItems_CollectionChanged;
                AddAssociation(newValue, DataGrid);
                RefreshSelectedItems(newValue, null, (IList)newValue);
            }
        }

        /// <summary>
        /// Replaces and removals supply OldItems and adds supply NewItems. A Reset event carries
        /// neither, so the grid selection is rebuilt from the current collection contents.
        /// </summary>
        static void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                isSyncingSelection = true;
                foreach (var dataGrid in GetOrCreateDataGrids((INotifyCollectionChanged)sender))
                {
                    SyncSelection(dataGrid, dataGrid.SelectedItems.Cast<object>().ToList(), (IList)sender);
                }
                isSyncingSelection = false;
                return;
            }
            RefreshSelectedItems(
                (INotifyCollectionChanged)sender,
                args.OldItems,
                args.NewItems);
        }

        static void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Selection changes caused by RefreshSelectedItems are ignored here; otherwise they
            // would be written back into the collection being synced, re-entering the sync loop.
            if (isSyncingSelection)
            {
                return;
            }
            var items = (IList)GetSelectedItems((DataGrid)sender);

            // The source only supports SelectionMode = Single or
            // SelectionMode = Extended. When the mode is single
            // item may be de-selected by ctrl-click.
            foreach (object? item in args.RemovedItems)
            {
                items.Remove(item);
            }
            foreach (object? item in args.AddedItems)
            {
                if (!items.Contains(item))
                {
                    items.Add(item);
                }
            }
            // Items the collection already holds are not added again; any remaining duplicates are
            // collapsed after each change.
            RemoveDuplicates(items);
        }

        static bool isSyncingSelection = false;

        /// <summary>
        /// Update data grids that are observing the given specified
        /// collection. This happens when items are added/removed
        /// from the given collection, or when the binding point to
        /// another collection.
        /// </summary>
        static void RefreshSelectedItems(
            INotifyCollectionChanged collection,
            IList? oldItems = null,
            IList? newItems = null)
        {
            // The flag is static and shared by all grids, so a refresh suppresses the selection
            // handler of every grid, not only those bound to this collection.
            isSyncingSelection = true;

            // Always try to sync with all associated DataGrids.
            foreach (var DataGrid in GetOrCreateDataGrids(collection))
            {
                // Every grid bound to the same collection is updated, keeping several grids that
                // share one selection list consistent with each other.
                SyncSelection(DataGrid, oldItems, newItems);
            }

            // The flag is not reset in a finally block; SyncSelection swallows its own exceptions
            // so that the flag is always cleared.
            isSyncingSelection = false;
        }

        static void SyncSelection(DataGrid dataGrid, IList? oldItems, IList? newItems)
        {
            try
            {
                if (oldItems is not null)
                {
                    SetItemsSelection(dataGrid, oldItems, false);
                }
                if (newItems is not null)
                {
                    SetItemsSelection(dataGrid, newItems, true);
                }

                RemoveDuplicates(dataGrid.SelectedItems);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// The first occurrence of each item is kept and later ones are dropped. Comparison uses
        /// reference equality, so equal but distinct objects are both kept. For example, [A, B, A,
        /// A] becomes [A, B].
        /// </summary>
        static void RemoveDuplicates(IList list)
        {
            IEnumerable<object> items = list.Cast<object>().ToList();
            foreach (object item in items)
            {
                // Find out position of the current item in the grid list.
                int occurencesFound = 0;
                for (int currPosition = 0; currPosition < list.Count; currPosition++)
                {
                    if (list[currPosition] == item)
                    {
                        occurencesFound++;
                        if (occurencesFound > 1)
                        {
                            list.RemoveAt(currPosition);
                            //
                            // When duplicated item was found, we have to decrease the
                            // position by one as all items after the removed one has
                            // it's position decreased by one.
                            //
                            currPosition--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only items present in the grid's ItemsSource are selected or deselected; other items
        /// stay in the collection but have no effect on the grid.
        /// </summary>
        static void SetItemsSelection(DataGrid DataGrid, IList items, bool shouldSelect)
        {
            var allItems = new List<object>();
            var sourceItems = DataGrid.ItemsSource;
            if (sourceItems != null)
            {
                allItems.AddRange(sourceItems.Cast<object>());
            }
            foreach (var item in items)
            {
                if (allItems.Contains(item))
                {
                    var isSelected = DataGrid.SelectedItems?.Contains(item) ?? false;
                    if (shouldSelect && !isSelected)
                    {
                        DataGrid.SelectedItems.Add(item);
                    }
                    else if (isSelected && !shouldSelect)
                    {
                        DataGrid.SelectedItems.Remove(item);
                    }
                }
            }
        }

        static void AddAssociation(INotifyCollectionChanged collection, DataGrid DataGrid)
        {
            // Adding the same grid twice creates two entries, and each removal drops only one of
            // them.
            GetOrCreateDataGrids(collection).Add(DataGrid);
        }

        static void RemoveAssociation(INotifyCollectionChanged collection, DataGrid DataGrid)
        {
            var DataGrids = GetOrCreateDataGrids(collection);
            DataGrids.Remove(DataGrid);
            if (DataGrids.Count == 0)
            {
                // Pruning runs only when a collection loses its last grid, and it also removes
                // entries whose collections have been collected.
                CleanUp();
            }
        }

        static List<DataGrid> GetOrCreateDataGrids(INotifyCollectionChanged collection)
        {
            for (int i = 0; i < collectionToDataGrids.Count; i++)
            {
                // Lookup is by reference identity, and the search is linear over all tracked
                // collections.
                if (collectionToDataGrids[i].Item1.Target == (object)collection)
                {
                    return collectionToDataGrids[i].Item2;
                }
            }

            collectionToDataGrids.Add(new Tuple<WeakReference, List<DataGrid>>(new WeakReference(collection), new List<DataGrid>()));
            return collectionToDataGrids[collectionToDataGrids.Count - 1].Item2;
        }

        static void CleanUp()
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = collectionToDataGrids.Count - 1; i >= 0; i--)
            {
                bool alive = collectionToDataGrids[i].Item1.IsAlive;
                if (alive == false)
                {
                    collectionToDataGrids.RemoveAt(i);
                    continue;
                }

                if (collectionToDataGrids[i].Item2.Count == 0)
                {
                    collectionToDataGrids.RemoveAt(i);
                    continue;
                }
            }
        }
    }
}
