using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils
{
    /// <summary>
    /// Selection by index in a collection: the construction arguments of an index property whose
    /// validator keeps it inside the collection, and helpers that keep the index, the collection
    /// and the selected item in step.
    /// </summary>
    public static partial class Extensions
    {
        #region Index properties

        /// <summary>
        /// An empty collection gives -1. Otherwise an index past the end becomes the last one, and a
        /// negative one becomes 0, or -1 (no selection) when allowNoSelection is set.
        /// </summary>
        private static PropertyBase<int>.Validator GetIndexValidator<T>(IList<T> items, bool allowNoSelection)
            => (value, _) => items.Count == 0 ? -1 : value < 0 ? (allowNoSelection ? -1 : 0) : Math.Min(value, items.Count - 1);

        public static PropertyBase<int>.Validator GetIndexValidatorWithNoSelection<T>(IList<T> items)
            => GetIndexValidator(items, true);

        /// <summary>
        /// The index starts at -1; binding it to the collection (BindIndexAndCollection) moves it
        /// onto the collection.
        /// </summary>
        public static UIPropertyCA<int> GetCA<T>(this IList<T> items, bool allowNoSelection = false)
            => new(GetIndexValidator(items, allowNoSelection), -1);

        public static UIPropertyCA<int> GetCA<T>(this IList<T> items, UIPropertyBase<int>.OnChangedEx callback, bool allowNoSelection = false)
            => new(callback, GetIndexValidator(items, allowNoSelection), -1);

        public static AsyncUIPropertyCA<int> GetCA<T>(this IList<T> items, AsyncUIPropertyBase<int>.OnChangedAsync OnChangedAsync, bool allowNoSelection = false)
            => new(OnChangedAsync, GetIndexValidator(items, allowNoSelection), -1);

        public static AsyncUIPropertyCA<int> GetCA<T>(this IList<T> items, AsyncUIPropertyBase<int>.OnChangedAsyncEx callback, bool allowNoSelection = false)
            => new(callback, GetIndexValidator(items, allowNoSelection), -1);

        #endregion

        #region Index and collection

        public static IndexCollectionHelperBase<T> BindIndexAndCollection<T>(this ObservableCollection<T> items, IPropertyByType<int> index)
            => new(items, index);

        /// <summary>
        /// selected, when given, is set to the selected item whenever it changes.
        /// </summary>
        public static IndexCollectionHelperC<T> BindIndexAndCollectionC<T>(this ObservableCollection<T> items, IPropertyByType<int> index, ISyncPropertyByType<T>? selected = null) where T : class
            => new(items, index, selected);

        public static IndexCollectionHelperS<T> BindIndexAndCollectionS<T>(this ObservableCollection<T> items, IPropertyByType<int> index, ISyncPropertyByType<T>? selected = null) where T : struct
            => new(items, index, selected);

        /// <summary>
        /// Keeps an index property on its collection: after every change of the collection the
        /// index is set again, so its validator moves an index that fell off the end, and its
        /// callback runs when another item came to stand under the same index. Selected follows the
        /// item under the index.
        /// </summary>
        public class IndexCollectionHelperBase<T>
        {
            protected readonly ObservableCollection<T> Items;
            protected readonly IPropertyByType<int> Index;
            private readonly ISyncPropertyByType<T>? _selectedTarget;
            private readonly AutoCompute<T> _selection;
            private readonly Property<T> _selected;

            public readonly Lazy<Property<T>> Selected;

            public IndexCollectionHelperBase(ObservableCollection<T> items, IPropertyByType<int> index, ISyncPropertyByType<T>? selected = null)
            {
                Items = items;
                Index = index;
                _selectedTarget = selected;
                // The callback can run while _selected is still being made; the target then gets the
                // item with the first revalidation.
                _selection = AutoCompute.Get<T, int>(index, _ => GetValue(), () =>
                {
                    if (_selected != null)
                        _selectedTarget?.Set(_selected.Value);
                });
                _selected = new Property<T>(_selection);
                Selected = new Lazy<Property<T>>(() => _selected);
                Items.CollectionChanged += (_, _) => Revalidate();
                Revalidate();
            }

            /// <summary>The item under the index; default when the index is off the collection.</summary>
            public T GetValue()
            {
                var i = Index.ReadonlyValue;
                return i >= 0 && i < Items.Count ? Items[i] : default!;
            }

            /// <summary>The index of the first item the predicate accepts, or -1.</summary>
            public int GetIndexOf(Func<T, bool> predicate)
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    if (predicate(Items[i]))
                        return i;
                }
                return -1;
            }

            /// <summary>
            /// Sets the index to the first item the predicate accepts (-1 when there is none, which
            /// the validator may move). skipInteractionEvent leaves the index callback out; a
            /// cancelled callback is swallowed unless throwCanceledException is set.
            /// </summary>
            public async Task SelectAsync(Func<T, bool> predicate, bool skipInteractionEvent = false, bool throwCanceledException = false, bool enforce = false)
            {
                try
                {
                    await SetIndexAsync(GetIndexOf(predicate), enforce, !skipInteractionEvent);
                }
                catch (OperationCanceledException) when (!throwCanceledException)
                {
                }
            }

            private Task SetIndexAsync(int index, bool enforce, bool callCallback)
            {
                switch (Index)
                {
                    case IAsyncPropertyByType<int> a:
                        return a.SetAsync(index, enforce, callCallback);
                    case ISyncPropertyByType<int> s:
                        s.Set(index, enforce, callCallback);
                        break;
                }
                return Task.CompletedTask;
            }

            private void Revalidate()
            {
                var enforce = !EqualityComparer<T>.Default.Equals(_selected.Value, GetValue());
                _ = SetIndexAsync(Index.ReadonlyValue, enforce, true);
                _selection.Update();
            }
        }

        public class IndexCollectionHelperC<T> : IndexCollectionHelperBase<T> where T : class
        {
            public IndexCollectionHelperC(ObservableCollection<T> items, IPropertyByType<int> index, ISyncPropertyByType<T>? selected = null)
                : base(items, index, selected)
            {
            }
        }

        public class IndexCollectionHelperS<T> : IndexCollectionHelperBase<T> where T : struct
        {
            public IndexCollectionHelperS(ObservableCollection<T> items, IPropertyByType<int> index, ISyncPropertyByType<T>? selected = null)
                : base(items, index, selected)
            {
            }

            /// <summary>The item under the index; null when the index is off the collection.</summary>
            public T? GetNullableValue()
            {
                var i = Index.ReadonlyValue;
                return i >= 0 && i < Items.Count ? Items[i] : null;
            }

            /// <summary>The index of the value in the collection, or -1.</summary>
            public int GetIndex(T value) => Items.IndexOf(value);
        }

        #endregion
    }
}
