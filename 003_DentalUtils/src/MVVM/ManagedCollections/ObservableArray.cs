/*
 * Holds a plain array and counts its changes in Version. Every indexer write and every Set raises
 * Version by one, while reads and queries leave it alone. The query methods return new arrays, not
 * views of the stored data.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.Immutable;
using System.Linq;

namespace Dental.Utils.MVVM.ManagedCollections {
    public class ObservableArray<T> {
        private T[] _data;
        public readonly Property<int> Version = new(null);

        public ObservableArray() => _data = [];
        public ObservableArray(int count) => _data = new T[count];
        public ObservableArray(ImmutableArray<T> data) => _data = data.ToArray();
        /// <summary>
        /// The input is copied into a new array, and null gives an empty array.
        /// </summary>
        public ObservableArray(IEnumerable<T>? data) => _data = data?.ToArray() ?? [];

        public T this[int i] {
            get => _data[i];
            set {
                _data[i] = value;
                // Version rises even if the written value equals the old one. For example, Version
                // 4 becomes 5 after any write to [0].
                Version.Set(Version.Value + 1);
            }
        }

        public int Length => _data.Length;

        public void Set(IEnumerable<T>? data) {
            // Replaces the whole array, which may change Length, and raises Version once.
            _data = data?.ToArray() ?? [];
            Version.Set(Version.Value + 1);
        }

        public T[] ToArray() => [.. _data];
        public bool Any(Func<T, bool> predicate) => _data.Any(predicate);
        public bool All(Func<T, bool> predicate) => _data.All(predicate);
        /// <summary>
        /// Returns a new array, so later writes to this instance do not change it.
        /// </summary>
        public T[] Where(Func<T, bool> predicate) => _data.Where(predicate).ToArray();
        public TResult[] Select<TResult>(Func<T, TResult> selector) => _data.Select(selector).ToArray();

        public int Sum(Func<T, int> selector) => _data.Sum(selector);

        public int IndexOf(T value) => Array.IndexOf(_data, value);
    }
}
