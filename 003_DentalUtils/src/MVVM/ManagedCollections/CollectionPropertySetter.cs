/*
 * Copies the current value of one property onto a property of every item in an observable
 * collection. The copy runs again whenever the collection changes or the source property changes.
 * Dispose removes the subscription on the source property and disposes the event.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

public class CollectionPropertySetter<T, TItem> : IDisposable
{
    private readonly IPropertyByType<T> _dataSource;
    private readonly Func<TItem, ISyncPropertyByType<T>> _accessor;
    private readonly ObservableCollection<TItem> _source;
    private readonly LazyUICodeEvent _event;

    public CollectionPropertySetter(ObservableCollection<TItem> source, IPropertyByType<T> dataSource, Func<TItem, ISyncPropertyByType<T>> accessor)
    {
        _source = source;
        _dataSource = dataSource;
        _accessor = accessor;

        _event = new(ProcessEvent);
        _event.BindToObservableCollection(_source);
        _dataSource.BindLazyEvent(this, _event);

        // The first copy starts at construction without waiting, so items already in the
        // collection receive the value.
        _event.DirectExecuteNoWait();
    }

    public void Dispose()
    {
        _dataSource.UnbindLazyEvent(this);
        _event.Dispose();
    }

    private void ProcessEvent(CancellationToken ct)
    {
        // The value is read once per run, so every item in that run gets the same value.
        var value = _dataSource.ReadonlyValue;
        foreach (var item in _source)
        {
            // A cancelled run stops partway through, which can leave only the earlier items
            // updated.
            ct.ThrowIfCancellationRequested();
            _accessor(item).Set(value, false, true, true);
        }
    }
}
