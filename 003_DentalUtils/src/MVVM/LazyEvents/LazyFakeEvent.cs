/*
 * Implements the lazy-event contract with no delay, cancellation or locking: every notification
 * and direct execution calls the action synchronously on the caller's thread with a default token.
 * Binding and disposal keep the same bookkeeping as the real events. Collection changes therefore
 * still pass through EventStateDispatcher, and an open update block can still collapse repeated
 * triggers into one call.
 */
using System.Collections.Specialized;

namespace Dental.Utils.MVVM.LazyEvents
{
#pragma warning disable CA2213 // Disposable fields should be disposed
    public class LazyFakeEvent(Action<CancellationToken> action) : ILazyEvent
    {
        private readonly Action<CancellationToken> _action = action;

        private readonly List<INotifyCollectionChanged> _collections = new();
        private bool _disposeHint;

        public void NotifyStateChange()
        {
            // Runs at once on every call, so repeated notifications outside an update block each
            // run the action.
            _action(default);
        }

        public Task DirectExecuteAsync()
        {
            _action(default);
            return Task.CompletedTask;
        }

        public void DirectExecuteNoWait()
        {
            _action(default);
        }

        /// <summary>
        /// Nothing is ever pending, so there is nothing to cancel.
        /// </summary>
        public void Cancel()
        {
        }

        public void Dispose()
        {
            INotifyCollectionChanged[] cols = [];
            lock (_collections)
            {
                // With the dispose hint set, handlers stay attached and only the list is cleared.
                if (!_disposeHint)
                    cols = _collections.ToArray();

                _collections.Clear();
            }

            foreach (INotifyCollectionChanged col in cols)
                col.CollectionChanged -= CollectionOnCollectionChanged;
        }

        public void BindToObservableCollection(INotifyCollectionChanged collection)
        {
            lock (_collections)
            {
                // A repeated binding is ignored, so each change triggers once.
                if (_collections.Contains(collection))
                    return;

                _collections.Add(collection);
                collection.CollectionChanged += CollectionOnCollectionChanged;
            }
        }

        public void UnbindFromObservableCollection(INotifyCollectionChanged collection)
        {
            lock (_collections)
            {
                collection.CollectionChanged -= CollectionOnCollectionChanged;
                _collections.Remove(collection);
            }
        }

        private void CollectionOnCollectionChanged(object o, NotifyCollectionChangedEventArgs _)
        {
            // Passing the collection lets an open update block on it defer and merge these calls.
            EventStateDispatcher.Instance.Trigger(o, this);
        }

        public void DisposeHint()
        {
            _disposeHint = true;
        }


    }
#pragma warning restore CA2213 // Disposable fields should be disposed
}
