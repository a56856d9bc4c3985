/*
 * Debounces and serializes an action supplied by subclasses through CoreEventAsync. Each
 * NotifyStateChange cancels the pending run and schedules a new one on the thread pool, which
 * waits Delay milliseconds and then takes an async lock, so only the last of a burst runs and runs
 * never overlap. Direct execution cancels any pending run and then runs with no cancellable token.
 * Bound collections send their change events through EventStateDispatcher, which can defer them
 * until an update block closes.
 */
using System.Collections.Specialized;
using System.Runtime;
using Dental.Utils.Core.Async;
using Nito.AsyncEx;

#pragma warning disable 1591
#pragma warning disable 1573

namespace Dental.Utils.MVVM.LazyEvents
{
    public abstract class LazyEventBase : ILazyEvent, IDisposable
    {
        /// <summary>
        /// Serializes CoreEventAsync between scheduled and direct runs.
        /// </summary>
        private readonly AsyncLock _lock = new();
        /// <summary>
        /// Token source of the currently pending scheduled run; swapped atomically and null when
        /// nothing is pending.
        /// </summary>
        private CancellationTokenSource _delayedCanceller;
        /// <summary>
        /// Debounce time in milliseconds; zero or less runs without waiting.
        /// </summary>
        public int Delay { get; set; }

        public void Cancel()
        {
            // The atomic swap hands each source to only one caller, so concurrent calls cannot
            // cancel and dispose the same source twice.
            var tokenSource = Interlocked.Exchange(ref _delayedCanceller, null);
            tokenSource?.Cancel();
            tokenSource?.Dispose();
        }

        public void NotifyStateChange()
        {
            var newCanceller = new CancellationTokenSource();
            var token = newCanceller.Token;
            // Example: three notifications within Delay cancel the first two runs during
            // Task.Delay, so only the third reaches CoreEventAsync.
            var tokenSource = Interlocked.Exchange(ref _delayedCanceller, newCanceller);
            tokenSource?.Cancel();
            tokenSource?.Dispose();

            // The token also goes to Task.Run, so a run superseded before it starts is never
            // begun.
            _ = Task.Run(() => ExecuteWithCancellationAsync(token), token);
        }

        private async Task ExecuteWithCancellationAsync(CancellationToken token)
        {
            if (Delay > 0)
                await Task.Delay(Delay, token);

            // Waiting for the lock is cancellable too, so a superseded run queued behind a running
            // one gives up.
            using var _ = await _lock.LockAsync(token);
            await CoreEventAsync(token);
        }

        private async Task ExecuteWithoutCancellationAsync()
        {
            using var _ = await _lock.LockAsync();
            // A default token can never be cancelled.
            await CoreEventAsync(default);
        }

        protected abstract Task CoreEventAsync(CancellationToken ct);

        public Task DirectExecuteAsync()
        {
            Cancel();
            return ExecuteWithoutCancellationAsync();
        }

        public void DirectExecuteNoWait()
        {
            Cancel();

            // UI-affine subclasses called on the UI thread run their action synchronously instead
            // of queueing it.
            if (UIAffine && AsyncTasks.InUIThread())
                ShortcutUIAction();
            else
                _ = Task.Run(ExecuteWithoutCancellationAsync);
        }



        private readonly List<INotifyCollectionChanged> _collections = new(); 
        /// <summary>
        /// Set by DisposeHint; makes Dispose leave collection handlers attached.
        /// </summary>
        private bool _disposeHint;

        protected virtual void Dispose(bool disposing)
        { }

        public void Dispose()
        {
            INotifyCollectionChanged[] cols = Array.Empty<INotifyCollectionChanged>();
            lock (_collections)
            {
                // With the hint set, the list is still cleared but nothing is unsubscribed.
                if (!_disposeHint)
                    cols = _collections.ToArray();

                _collections.Clear();
            }

            foreach (var col in cols)
                col.CollectionChanged -= CollectionOnCollectionChanged;

            // Drops any scheduled run that has not yet finished waiting.
            Cancel();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual bool UIAffine => false;

        protected virtual void ShortcutUIAction()
        { }

        public void BindToObservableCollection(INotifyCollectionChanged collection)
        {
            lock (_collections)
            {
                // A repeated binding is ignored, so one collection change raises one trigger.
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
            // The collection is the dispatcher key, so while that collection is inside an update
            // block the notification waits for FinishUpdate.
            EventStateDispatcher.Instance.Trigger(o, this);
        }

        public void DisposeHint()
        {
            _disposeHint = true;
        }

    }
}
