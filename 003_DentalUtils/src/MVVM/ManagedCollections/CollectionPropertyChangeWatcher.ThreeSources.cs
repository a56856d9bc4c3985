/*
 * Runs a callback with snapshots of three source collections whenever the content of any source
 * changes or a chosen property on one of their items changes. The constructor registers the three
 * sources and their extra dependencies, then binds the lazy event to each source's UI collection.
 * It then starts a first run without waiting. Each run copies the three results and gathers the
 * chosen item properties so the bindings can be rebuilt. It then calls the callback and leaves
 * this watcher's own result empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;

namespace Dental.Utils.MVVM.ManagedCollections;

public class CollectionPropertyChangeWatcher<TIn1, TOut1, TIn2, TOut2, TIn3, TOut3> : ObservableCollectionBase<string, string, IProperty>
    where TIn1 : class where TIn2 : class where TIn3 : class
{
    private readonly ObservableCollectionBase<TIn1, TOut1, IProperty> _src1;
    private readonly ObservableCollectionBase<TIn2, TOut2, IProperty> _src2;
    private readonly ObservableCollectionBase<TIn3, TOut3, IProperty> _src3;

    private readonly Action<List<TOut1>, List<TOut2>, List<TOut3>> _func;

    private readonly Func<TOut1, IProperty>[] _itemProperties1;
    private readonly Func<TOut2, IProperty>[] _itemProperties2;
    private readonly Func<TOut3, IProperty>[] _itemProperties3;

    public CollectionPropertyChangeWatcher(IPropertyChanged vm,
        ObservableCollectionBase<TIn1, TOut1, IProperty> src1,
        ObservableCollectionBase<TIn2, TOut2, IProperty> src2,
        ObservableCollectionBase<TIn3, TOut3, IProperty> src3,
        Func<TOut1, IProperty>[] itemProperties1, Func<TOut2, IProperty>[] itemProperties2,
        Func<TOut3, IProperty>[] itemProperties3,
        Action<List<TOut1>, List<TOut2>, List<TOut3>> func) : base(null, null, null, null,
        vm)
    {
        (vm as AsyncInitViewModel)?.DependenciesDD.Add(this);

        AddDataSource(src1);
        AddDataSource(src2);
        AddDataSource(src3);

        _src1 = src1;
        _src2 = src2;
        _src3 = src3;

        _func = func;

        _itemProperties1 = itemProperties1;
        _itemProperties2 = itemProperties2;
        _itemProperties3 = itemProperties3;

        // Each source's AdditionalDependencies are passed on through AddDSDependency, so the
        // dependencies a source relies on also reach this watcher.
        foreach (var dependency in src1.AdditionalDependencies)
            AddDSDependency(dependency);
        foreach (var dependency in src2.AdditionalDependencies)
            AddDSDependency(dependency);
        foreach (var dependency in src3.AdditionalDependencies)
            AddDSDependency(dependency);

        // The event is bound to each source's Result.UI, so adding or removing items in any of the
        // three schedules a new run.
        Event.BindToObservableCollection(_src1.Result.UI);
        Event.BindToObservableCollection(_src2.Result.UI);
        Event.BindToObservableCollection(_src3.Result.UI);

        // The callback runs once at construction, even before any source changes.
        Event.DirectExecuteNoWait();
    }

    protected override void ProcessItemsCore(CancellationToken ct)
    {
        // All three snapshots are taken before any work is done, so the property gathering and the
        // callback see the same item lists.
        var list1 = _src1.Result.ToList();
        var list2 = _src2.Result.ToList();
        var list3 = _src3.Result.ToList();

        ct.ThrowIfCancellationRequested();

        var propertyList = new List<IProperty>();

        // A null or empty selector array skips that source. Selectors that return null are
        // dropped. For example, two items with selectors [a, b], where b returns null for one
        // item, give three properties.
        if (_itemProperties1 is { Length: > 0 })
            propertyList.AddRange(
                list1.SelectMany(i => _itemProperties1.Select(p => p(i)).Where(pr => pr != null))!);
        if (_itemProperties2 is { Length: > 0 })
            propertyList.AddRange(
                list2.SelectMany(i => _itemProperties2.Select(p => p(i)).Where(pr => pr != null))!);
        if (_itemProperties3 is { Length: > 0 })
            propertyList.AddRange(
                list3.SelectMany(i => _itemProperties3.Select(p => p(i)).Where(pr => pr != null))!);

        ct.ThrowIfCancellationRequested();
        // The full property list from all three sources is handed over on every run, not only the
        // items that changed.
        SetupPropertyBindings(propertyList);

        ct.ThrowIfCancellationRequested();
        // The callback gets the snapshot lists, so changes it makes to them do not touch the
        // sources.
        _func(list1, list2, list3);

        ct.ThrowIfCancellationRequested();
        // The result is always synced to empty, because this watcher exists for the callback's
        // effects and not for its own items.
        Result.Sync([]);
    }
}

/// <summary>
/// Shorthand for the case where each source's input and output types are the same. Every argument
/// is forwarded unchanged.
/// </summary>
public sealed class CollectionPropertyChangeWatcher<T1, T2, T3> : CollectionPropertyChangeWatcher<T1, T1, T2, T2, T3, T3>
    where T1 : class where T2 : class where T3 : class
{
    public CollectionPropertyChangeWatcher(IPropertyChanged vm, ObservableCollectionBase<T1, T1, IProperty> src1,
        ObservableCollectionBase<T2, T2, IProperty> src2,
        ObservableCollectionBase<T3, T3, IProperty> src3,
        Func<T1, IProperty>[] itemProperties1, Func<T2, IProperty>[] itemProperties2, Func<T3, IProperty>[] itemProperties3,
        Action<List<T1>, List<T2>, List<T3>> func) : base(vm, src1, src2, src3, itemProperties1, itemProperties2,
        itemProperties3, func)
    {
    }
}
