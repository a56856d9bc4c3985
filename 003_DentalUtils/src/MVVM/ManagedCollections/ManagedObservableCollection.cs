/*
 * Wraps an ObservableCollection that owns its items. The generator fills new slots when the
 * collection grows, and IDisposable items are disposed when they are removed or overwritten. An
 * optional change callback runs on every CollectionChanged event. The methods ending in UI change
 * Source; the JSON converter calls them inside AsyncTasks.RunInUI. The async add, remove and clear
 * operations delegate to extension methods on Source.
 */
using Dental.Utils.Core;
using System.Collections;
using System.Collections.ObjectModel;

namespace Dental.Utils.MVVM.ManagedCollections {
    public partial class ManagedObservableCollection<TSource> : IManagedObservableCollection, ISafeUIEnvelope<TSource> {
        public readonly ObservableCollection<TSource> Source = [];
        private readonly Func<TSource> _generator;

        private readonly Type _typeOfItems = typeof(TSource);
        public Type TypeOfItems => _typeOfItems;
        public ManagedObservableCollection(Func<TSource> generator, Action? change = null) {
            _generator = generator;
            // The callback fires once per collection event, so growing by three items through
            // SetCountUI calls it three times.
            if (change != null) Source.CollectionChanged += (object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) => {
                change();
            };
        }
        
        /// <summary>
        /// Shrinking removes and disposes from the front. With Count 4 and value 1, the items at
        /// indices 0, 1 and 2 go and the last one stays. Growing appends generated items.
        /// </summary>
        public void SetCountUI(int value) {
            int diff = Source.Count - value;
            if (diff == 0) return;
            while (diff > 0) {
                DisposeAt(0);
                Source.RemoveAt(0);
                diff--;
            }
            for (; diff < 0; diff++) Source.Add(_generator());
        }

        public void SetAtUI(int index, object? value) {
            // The old item is disposed before the indexer replaces it.
            DisposeAt(index);
            Source[index] = (TSource)value!;
        }
        /// <summary>
        /// Lets the JSON converter create seed instances without touching Source.
        /// </summary>
        public object? GenerateInstance() => _generator();

        /// <summary>
        /// Returns a snapshot copy; adding to it does not change Source.
        /// </summary>
        public List<object?> Items => [.. Source.Cast<object?>()];

        private void DisposeAt(int index) {
            // Unlike ManagedList, any IDisposable item is disposed, including IPropertyChanged
            // items.
            if (Source[index] is IDisposable disp) disp.Dispose();
        }

        public async Task UIClearAsync() {
            // All items are disposed before the clear is awaited.
            for (int i = 0; i < Source.Count; i++)  DisposeAt(i);
            await Source.UIClearAsync();
        }

        public TSource[] ToArray() => [.. Source];
        public List<TSource> ToList() => [.. Source];
        public IEnumerable<TOut> Select<TOut>(Func<TSource, TOut> select) => Source.Select(select);

        public TSource? FirstOrDefault() => Source.FirstOrDefault();

        public TSource? FirstOrDefault(Func<TSource, bool> pred) => Source.FirstOrDefault(pred);
        public IEnumerable<TResult> SelectMany<TResult>(Func<TSource, IEnumerable<TResult>> selector) => Source.SelectMany(selector);

        public bool Any() => Source.Any();

        public bool Any(Func<TSource, bool> predicate) => Source.Any(predicate);
        
        public int IndexOf(TSource item) => Source.IndexOf(item);
        public int IndexOf(Func<TSource, bool> p) => Source.IndexOf(p);
        public TSource? ElementAtOrDefault(int index) => Source.ElementAtOrDefault(index);

        public IEnumerable<TSource> Where(Func<TSource, bool> predicate) => Source.Where(predicate);

        public IEnumerable<TResult> OfType<TResult>() => Source.OfType<TResult>();

        public int Count => Source.Count;

        public Task<bool> UIAddAsync(TSource item, Func<TSource, TSource, bool>? check = null) => Source.UIAddAsync(item, check);

        public Task<List<TSource>> UIRemoveAllAsync(Func<TSource, int, int, bool> criterion, bool disposeIfDeleted = false) => Source.UIRemoveAllAsync(criterion, disposeIfDeleted);
        public Task<TSource> UIRemoveLastAsync(bool disposeIfDeleted = false) => Source.UIRemoveLastAsync(disposeIfDeleted);

        public IEnumerator<TSource> GetEnumerator() => Source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    }
}
