/*
 * Base for watchers that publish their output in an ObservableCollectionSafe and recompute it
 * through a LazyUICodeEvent, so processing runs on the UI thread with a 200 ms debounce. When a
 * caller waits for completion, data sources registered by subclasses are awaited first, then the
 * event runs directly so the result reflects the current input.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections
{
    [ExtendedBindings]
    public abstract class UICollectionWatcherBase<TIn, TOut, TBinding> : CollectionWatcherBase<TIn, TBinding, LazyUICodeEvent>, IObservableDataCollection<TOut>, IAsyncWaitable 
        where TIn : class
        where TBinding : class
    {
        /// <summary>
        /// Either created here or supplied by the caller, so several watchers can publish into one
        /// collection.
        /// </summary>
        private readonly ObservableCollectionSafe<TOut> _result;
        public ObservableCollectionSafe<TOut> Result => _result;

        private readonly List<IAsyncWaitable> _dataSources = new();

        protected UICollectionWatcherBase(
            Func<TIn, TBinding>[] itemProperties)
            : base(
                itemProperties, 
                ConstructEvent)
        {
            _result = new ObservableCollectionSafe<TOut>();
        }

        protected UICollectionWatcherBase(
            Func<TIn, TBinding>[] itemProperties,
            ObservableCollectionSafe<TOut> result)
            : base(
                itemProperties, 
                ConstructEvent)
        {
            _result = result;
        }

        protected static LazyUICodeEvent ConstructEvent(Action<CancellationToken> proc)
        {
            // Changes that arrive within 200 ms of each other produce one recompute.
            var result = new LazyUICodeEvent(proc)
            {
                Delay = 200
            };
            return result;
        }

        protected override void DisposeManaged()
        {
            // Subclasses that override DirectDataHook to true keep Result's contents on dispose;
            // all others empty it.
            if (!DirectDataHook)
                Result.Clear();

            base.DisposeManaged();
        }

        public async Task WaitOperationsCompletionAsync()
        {
            // Sources are awaited one by one in registration order before this watcher's own event
            // runs.
            foreach (var source in _dataSources)
                await source.WaitOperationsCompletionAsync();

            // Cancels any pending debounced run and recomputes now.
            await Event.DirectExecuteAsync();
        }

        [Obsolete("Do not use this method, while it requires UI thread, it can be used only in special case!!")]
        public void WaitOperationsCompletionNoWait()
        {
            foreach (var source in _dataSources)
                source.WaitOperationsCompletionNoWait();

            // Cancels the pending run and either runs the action synchronously on the UI thread or
            // queues it.
            Event.DirectExecuteNoWait();
        }

        protected void AddDataSource(IAsyncWaitable s) => _dataSources.Add(s);

        protected virtual bool DirectDataHook => false;
    }
}
