/*
 * Wraps a List that owns its items. The generator creates new items when the list grows. Items
 * that are removed or overwritten go through CleanAt, which calls the cleaner if one was given and
 * otherwise disposes them. TypeOfItems, Items, SetCount and SetAt expose an untyped view of the
 * list, and the query methods forward to Source.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections;

namespace Dental.Utils.MVVM.ManagedCollections {
    public class ManagedList<TSource>(Func<TSource> generator, Action<TSource>? cleaner = null) : IManagedList, ISafeCodeEnvelope<TSource> {
        /// <summary>
        /// Source is public, so changes made to it directly skip CleanAt.
        /// </summary>
        public readonly List<TSource> Source = [];
        private readonly Func<TSource> _generator = generator;
        private readonly Action<TSource>? _cleaner = cleaner;

        private readonly Type _typeOfItems = typeof(TSource);
        public Type TypeOfItems => _typeOfItems;

        /// <summary>
        /// Builds a new boxed copy on every access; changes to the returned list do not reach
        /// Source.
        /// </summary>
        public List<object?> Items => Source.Cast<object?>().ToList();

        /// <summary>
        /// Shrinking removes from the front. With Count 5 and value 3, diff is 2, so items 0 and 1
        /// are cleaned and removed. Growing appends generator results: Count 2 and value 4 add two
        /// items.
        /// </summary>
        public void SetCount(int value) {
            int diff = Source.Count - value;
            if (diff == 0) return;
            while (diff > 0) {
                CleanAt(0);
                Source.RemoveAt(0);
                diff--;
            }
            for (; diff < 0; diff++) Source.Add(_generator());
        }

        public void SetAt(int index, object? value) {
            // The old item is cleaned before it is overwritten. The value must be castable to
            // TSource.
            CleanAt(index);
            Source[index] = (TSource)value!;
        }

        public void CleanAt(int index) {
            var val = Source[index];
            _cleaner?.Invoke(val);
            // A given cleaner replaces the automatic disposal. Without one, only IDisposable items
            // that are not IPropertyChanged are disposed.
            if (_cleaner == null) { /* automatic dispose for IDisposable not IPropertyChanged */
                if ((val is IDisposable disp) && (val is not IPropertyChanged)) disp.Dispose();
            }
        }

        public void SyncCollection(ManagedList<TSource> src) {
            // Syncing with itself returns early, because clearing first would empty the list being
            // copied.
            if (src == this) return;
            SyncCollection(src.Source);
        }
        public void SyncCollection(IEnumerable<TSource> src) {
            // Every current item is cleaned before the new contents are added.
            for (int i = 0; i < Source.Count; i++) CleanAt(i);
            Source.Clear();
            Source.AddRange(src);
        }

        public void Clear() {
            for (int i = 0; i < Source.Count; i++) CleanAt(i);
            Source.Clear();
        }

        public TSource[] ToArray() => [.. Source];
        public List<TSource> ToList() => Source.ToList();
        public IEnumerable<TOut> Select<TOut>(Func<TSource, TOut> select) => Source.Select(select);

        public TSource? FirstOrDefault() => Source.FirstOrDefault();

        public TSource? FirstOrDefault(Func<TSource, bool> pred) => Source.FirstOrDefault(pred);
        public IEnumerable<TResult> SelectMany<TResult>(Func<TSource, IEnumerable<TResult>> selector) => Source.SelectMany(selector);

        public bool Any() => Source.Any();

        public bool Any(Func<TSource, bool> predicate) => Source.Any(predicate);
        public int IndexOf(Func<TSource, bool> p) => Source.IndexOf(p);
        public int IndexOf(TSource item) => Source.IndexOf(item);
        public TSource? ElementAtOrDefault(int index) => Source.ElementAtOrDefault(index);

        public IEnumerable<TSource> Where(Func<TSource, bool> predicate) => Source.Where(predicate);

        public IEnumerable<TResult> OfType<TResult>() => Source.OfType<TResult>();

        public int Count => Source.Count;

        public void Add(TSource item) => Source.Add(item);

        public void AddRange(IEnumerable<TSource> collection) => Source.AddRange(collection);

        public IEnumerator<TSource> GetEnumerator() => Source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int RemoveAll(Predicate<TSource> p) {
            int removed = 0;
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = Source.Count - 1; i >= 0; i--) {
                if (!p(Source[i])) continue;
                CleanAt(i);
                Source.RemoveAt(i);
                removed++;
            }
            return removed;
        }

        /// <summary>
        /// Unlike RemoveAll, this does not pass the removed item to CleanAt.
        /// </summary>
        public void RemoveAt(int idx) {
            Source.RemoveAt(idx);
        }

        public void Map(Func<TSource, TSource> m) {
            // Replaces each item with the mapped result, without cleaning the old item.
            for (int i = 0; i < Source.Count; i++) Source[i] = m(Source[i]);
        }
    }
}
