/*
 * Feeds a plain ObservableCollection into the base watcher's processing, so adding or removing
 * items triggers a new run. A first run starts at construction without waiting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class CollectionPropertyWatcher<TItem> : CollectionPropertyWatcherBase<TItem>
{
    private readonly ObservableCollection<TItem> _source;

    public CollectionPropertyWatcher(ObservableCollection<TItem> source, IBinder[] binders) : base(binders)
    {
        _source = source;

        Event.BindToObservableCollection(_source);
        Event.DirectExecuteNoWait();
    }

    protected override IReadOnlyCollection<TItem> GetSource() => _source;
}
