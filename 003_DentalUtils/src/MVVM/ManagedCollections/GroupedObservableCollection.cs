/*
 * Splits a flat source collection into keyed group collections held in Result.UI, and exposes them
 * as a grouped ICollectionView for XAML binding. Each run of ProcessItemsCore groups the source
 * and reuses existing group objects by key. It inserts new groups in sorted, reversed or source
 * order, syncs their items, and removes groups whose key has vanished. Groups are edited in place
 * rather than rebuilt, so bound views keep their group instances. Optional collapsing empties a
 * collapsed group and binds its IsCollapsed property to Event, and callbacks receive snapshots of
 * the group list before and after each run.
 */
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Dental.Utils.MVVM.ManagedCollections;

public class GroupedObservableCollection<
    T,
    TGroup
    >
    : ObservableCollectionBase<
        T,
        GroupedObservableCollection<T, TGroup>.ObservableGroupCollection,
        IProperty>,
    IGroupedDataCollection<T>
    where T : class
    where TGroup : IComparable<TGroup>
{
    /// <summary>
    /// One group: an ObservableCollection of the group's items plus its Key. When collapsing is
    /// enabled it also has an IsCollapsed property, and otherwise IsCollapsed is null.
    /// </summary>
    public class ObservableGroupCollection
        : ObservableCollection<T>,
        System.Linq.IGrouping<TGroup, T>,
        IGroup<TGroup>,
        ICollapsableGroup
    {
        public ObservableGroupCollection(
            bool collapsingFeature,
            bool collapsedByDefault)
        {
            IsCollapsed = collapsingFeature
                ? new(new PropertyCA<bool>(null, collapsedByDefault))
                : null;
        }

        public Property<bool> IsCollapsed { get; }

        public TGroup Key { get; set; }

        public new IEnumerator<T> GetEnumerator()
            => base.GetEnumerator();
    }

    private readonly ObservableCollectionBase<
        T,
        ObservableGroupCollection,
        IProperty>.Callback _beforeRefresh;
    private readonly Func<T, TGroup> _group;
    private readonly ObservableCollectionBase<
        T,
        ObservableGroupCollection,
        IProperty>.Callback _onRefresh;
    private readonly System.Collections.ObjectModel.ObservableCollection<T> _source;
    private readonly Action<List<T>, ObservableGroupCollection> _sync;
    /// <summary>
    /// Key of the group kept last when sorting. Comparisons are overridden so other groups are
    /// inserted before it, and its own group goes after all others, in either direction.
    /// </summary>
    private readonly TGroup _lastKey;

    public readonly bool Reversed;
    public readonly bool NoSorting;
    public readonly bool CollapsingFeature;
    public readonly bool CollapsedByDefault;
    /// <summary>
    /// Group that was expanded automatically because it was the only one; it is collapsed again
    /// once that no longer holds.
    /// </summary>
    private ObservableGroupCollection _uncollapsed;
    private CollectionViewSource _groupedSource;

    public GroupedObservableCollection(
        IPropertyChanged vm,
        IObservableDataCollection<T> source,
        Func<T, TGroup> group,
        Func<T, IProperty>[] itemProperties,
        Action<List<T>, ObservableGroupCollection> sync = null,
        Callback onRefresh = null,
        Callback beforeRefresh = null,
        TGroup lastKey = default,
        bool reversed = false,
        bool noSorting = false,
        bool collapsingFeature = false,
        bool collapsedByDefault = false)
        : this(
            vm,
            source.Result.UI,
            group,
            itemProperties,
            sync,
            onRefresh,
            beforeRefresh,
            null,
            null,
            lastKey,
            reversed,
            noSorting,
            collapsingFeature,
            collapsedByDefault)
    {
    }

    public GroupedObservableCollection(
        IPropertyChanged vm,
        IDataServiceType<T> dataService,
        Func<T, TGroup> group,
        Func<T, IProperty>[] itemProperties,
        Action<List<T>, ObservableGroupCollection> sync = null,
        Callback onRefresh = null,
        CallbackAsync onRefreshAsync = null,
        Callback beforeRefresh = null,
        TGroup lastKey = default,
        bool reversed = false,
        bool noSorting = false,
        bool collapsingFeature = false,
        bool collapsedByDefault = false)
        : this(
            vm,
            dataService.DataHook,
            group,
            itemProperties,
            sync,
            onRefresh,
            beforeRefresh,
            dataService,
            onRefreshAsync,
            lastKey,
            reversed,
            noSorting,
            collapsingFeature,
            collapsedByDefault)
    {
    }

    /// <summary>
    /// The other two constructors funnel here. One passes the UI collection of an observable data
    /// collection, and the other uses the data service's DataHook as the source and hands the
    /// service and the async callback to the base.
    /// </summary>
    public GroupedObservableCollection(
        IPropertyChanged vm,
        System.Collections.ObjectModel.ObservableCollection<T> source,
        Func<T, TGroup> group,
        Func<T, IProperty>[] itemProperties,
        Action<List<T>, ObservableGroupCollection> sync = null,
        Callback onRefresh = null,
        Callback beforeRefresh = null,
        IDataServiceType<T> dataService = null,
        CallbackAsync onRefreshAsync = null,
        TGroup lastKey = default,
        bool reversed = false,
        bool noSorting = false,
        bool collapsingFeature = false,
        bool collapsedByDefault = false)
        : base(dataService, onRefreshAsync, null, itemProperties, vm)
    {
        Reversed = reversed;
        NoSorting = noSorting;
        CollapsingFeature = collapsingFeature;
        CollapsedByDefault = collapsedByDefault;
        Setup();

        (vm as AsyncInitViewModel)?.DependenciesDD.Add(this);
        _beforeRefresh = beforeRefresh;
        _onRefresh = onRefresh;
        _source = source;
        _group = group;
        _sync = sync ?? ((src, dst) => dst.SyncCollection(src));
        _lastKey = lastKey;
        // Binding and the first run come after the fields are set, because ProcessItemsCore reads
        // _source, _group, _sync and _lastKey.
        Event.BindToObservableCollection(_source);
        Event.DirectExecuteNoWait();
    }

    private void Setup()
    {
        // Result.UI is a list of group collections, so IsSourceGrouped makes the view treat each
        // element as a group of items.
        _groupedSource = new CollectionViewSource() { IsSourceGrouped = true, Source = Result.UI };
        GroupedView = _groupedSource.View;
    }

    protected override void ProcessItemsCore(CancellationToken ct)
    {
        // Starts with every existing key. Keys met in this run are removed, and whatever remains
        // is deleted at the end.
        var unprocGroups = new HashSet<TGroup>();

        // The live group list is edited in place, while beforeRefresh receives a copy taken before
        // any change.
        var previousSrc = Result.UI;
        _beforeRefresh?.Invoke(this, previousSrc.ToList());
        ct.ThrowIfCancellationRequested();
        unprocGroups.UnionWith(previousSrc.Select(g => g.Key));
        ct.ThrowIfCancellationRequested();
        SetupItemBindings(_source);
        ct.ThrowIfCancellationRequested();
        // GroupBy keeps the order in which keys first appear in the source; Reversed flips that
        // order, which also steers noSort placement.
        var currentSrc = _source.GroupBy(_group).ToList();

        var order = !Reversed;
        var noSort = NoSorting;
        if (!order)
        {
            currentSrc.Reverse();
        }

        var offset = 0;
        foreach (var group in currentSrc)
        {
            ObservableGroupCollection currentDst = default;
            for (var i = 0; i < previousSrc.Count; i++)
            {
                var prev = previousSrc[i];
                // Looks for the group's slot: a match reuses the existing group, and otherwise,
                // when sorting, a new group is inserted before the first one that should follow
                // it. Example, ascending, existing keys 1 and 3, new key 2: key 1 gives c = -1 and
                // is skipped, key 3 gives c = 1, and the new group is inserted at index 1.
                var c = prev.Key.CompareTo(group.Key);
                if (c != 0)
                {
                    // Makes the _lastKey group compare as larger in ascending order and smaller in
                    // descending, keeping it at the end; the next check does the same when the
                    // incoming key is _lastKey.
                    if (prev.Key.CompareTo(_lastKey) == 0)
                    {
                        c = order ? 1 : -1;
                    }

                    if (group.Key.CompareTo(_lastKey) == 0)
                    {
                        c = order ? -1 : 1;
                    }
                }

                if (c == 0)
                {
                    currentDst = prev;
                    // offset marks the position after the last matched group, so unsorted new
                    // groups follow it.
                    offset = i + 1;
                    break;
                }

                // Ascending order inserts only where the existing key is greater, and descending
                // only where it is smaller.
                if (noSort || (0 < c) != order)
                {
                    continue;
                }

                currentDst = new(CollapsingFeature, CollapsedByDefault)
                {
                    Key = group.Key
                };
                if (CollapsingFeature)
                {
                    currentDst.IsCollapsed.BindLazyEvent(currentDst, Event);
                }

                previousSrc.Insert(i, currentDst);
                break;
            }

            // No slot was found. With noSort, the group goes right after the last matched or
            // inserted one, keeping source order: existing A, C with incoming A, B, C puts B at
            // index 1. Otherwise it is appended.
            if (currentDst == null)
            {
                currentDst = new(CollapsingFeature, CollapsedByDefault)
                {
                    Key = group.Key
                };
                if (CollapsingFeature)
                {
                    currentDst.IsCollapsed.BindLazyEvent(currentDst, Event);
                }

                if (noSort)
                {
                    previousSrc.Insert(offset, currentDst);
                    ++offset;
                }
                else
                {
                    previousSrc.Add(currentDst);
                }
            }

            ct.ThrowIfCancellationRequested();
            // A collapsed group is synced to an empty list, so it shows no items until it is
            // expanded.
            _sync(CollapsingFeature && currentDst.IsCollapsed.Value ? [] : [.. group], currentDst);
            unprocGroups.Remove(currentDst.Key);
            ct.ThrowIfCancellationRequested();
        }

        // An empty source removes every group, clearing its items and unbinding IsCollapsed first.
        if (currentSrc.Count == 0)
        {
            foreach (var c in previousSrc)
            {
                c.Clear();
                if (CollapsingFeature)
                {
                    c.IsCollapsed.UnbindLazyEvent(c);
                }
            }
            previousSrc.Clear();
        }
        else
        {
            // Deletes the groups whose keys did not appear in this run.
            foreach (var k in unprocGroups)
            {
                for (var i = 0; i < previousSrc.Count; i++)
                {
                    var prev = previousSrc[i];
                    if (prev.Key.CompareTo(k) != 0)
                    {
                        continue;
                    }

                    prev.Clear();
                    if (CollapsingFeature)
                    {
                        prev.IsCollapsed.UnbindLazyEvent(prev);
                    }

                    previousSrc.RemoveAt(i);

                    break;
                }
            }
        }


        // With collapse-by-default, a lone group is expanded automatically; when there are zero or
        // several groups, the previously expanded one is collapsed again and forgotten.
        if (CollapsingFeature && CollapsedByDefault)
        {
            if (previousSrc.Count == 1)
            {
                _uncollapsed = previousSrc[0];
                _ = _uncollapsed.IsCollapsed.Set(false);
            }
            else
            {
                (_uncollapsed, var by) = (null, _uncollapsed);
                _ = by?.IsCollapsed?.Set(CollapsedByDefault);
            }
        }

        // onRefresh receives an array copy of the final group list.
        _onRefresh?.Invoke(this, [.. previousSrc]);
    }

    public System.Collections.ObjectModel.ObservableCollection<T> Source => _source;

    public ICollectionView GroupedView { get; private set; }
}
