/*
 * Watches a collection through a LazyFakeEvent and can optionally run a callback when it updates.
 * The three constructors accept different collection types and pass them to the base class with
 * the same event factory.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Dental.Utils.MVVM.LazyEvents;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class CollectionWatcher<T> : BaseCollectionWatcher<T, LazyFakeEvent>
{
    public CollectionWatcher(ObservableCollectionSafe<T> collection, Action onUpdate = null) : base(collection,
        onUpdate, ConstructEvent)
    {
    }

    public CollectionWatcher(ManagedObservableCollection<T> collection, Action onUpdate = null) : base(collection,
        onUpdate, ConstructEvent)
    {
    }

    public CollectionWatcher(ObservableCollection<T> collection, Action onUpdate = null) : base(collection,
        onUpdate, ConstructEvent)
    {
    }

    /// <summary>
    /// Wraps the base class's processing procedure in a new LazyFakeEvent for that watcher.
    /// </summary>
    private static LazyFakeEvent ConstructEvent(Action<CancellationToken> proc) => new(proc);
}
