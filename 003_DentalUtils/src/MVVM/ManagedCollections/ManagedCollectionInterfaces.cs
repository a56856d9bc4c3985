/*
 * Collection contracts for the managed MVVM layer: waitable operations, collapsible groups, hook
 * providers, JSON-serializable lists and observable collections, and envelopes through which a
 * collection is read or changed only via fixed methods. Each of the four serializable interfaces
 * names a Newtonsoft.Json converter in its JsonConverter attribute. Each one exposes its items as
 * a List<object> together with the item Type, plus a count setter and an index setter, so a
 * converter can size and fill the collection without knowing the item type at compile time. The
 * UI-suffixed setters and the async envelope methods are the variants meant for the UI side.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.ManagedCollections
{
    public interface IAsyncWaitable
    {
        Task WaitOperationsCompletionAsync();
        void WaitOperationsCompletionNoWait();
    }

    public interface ICollapsableGroup
    {
        Property<bool> IsCollapsed { get; }
    }

    [JsonConverter(typeof(ICompatibleCollectionJSON))]
    public interface ICompatibleCollection
    {
        List<object> Elements { get; }
        Type TypeOfItems { get; }

        /// <summary>
        /// SetCount and SetAt work by index on an untyped object, so each value passed must suit
        /// TypeOfItems.
        /// </summary>
        void SetCount(int value);
        void SetAt(int index, object value);
    }

    [JsonConverter(typeof(ICompatibleObservableCollectionJSON))]
    public interface ICompatibleObservableCollection
    {
        List<object> Elements { get; }
        Type TypeOfItems { get; }

        void SetCountUI(int value);
        void SetAtUI(int index, object value);
    }

    public interface IGroup<TGroup>
    {
        TGroup Key { get; set; }
    }

    public interface IGroupedDataCollection<T>
    {
        ObservableCollection<T> Source { get; }
    }

    public interface IHookProvider<T>
    {
        /// <summary>
        /// Hooks are of the nested type AttachableHook&lt;T&gt;.Hook; detaching passes the same
        /// hook that was attached.
        /// </summary>
        void AttachHook(AttachableHook<T>.Hook a);
        void DetachHook(AttachableHook<T>.Hook a);
        Task WaitOperationsCompletionAsync();
    }

    [JsonConverter(typeof(IManagedListJSON))]
    public interface IManagedList
    {
        List<object> Items { get; }
        Type TypeOfItems { get; }

        void SetCount(int value);
        void SetAt(int index, object value);
        /// <summary>
        /// Only the list variant has CleanAt.
        /// </summary>
        void CleanAt(int index);
    }

    [JsonConverter(typeof(IManagedObservableCollectionJSON))]
    public interface IManagedObservableCollection
    {
        List<object> Items { get; }
        Type TypeOfItems { get; }

        void SetCountUI(int value);
        void SetAtUI(int index, object value);
        /// <summary>
        /// GenerateInstance returns object rather than a typed item, so callers must cast the
        /// result.
        /// </summary>
        object GenerateInstance();
    }

    public interface IObservableDataCollection<T> : IAsyncWaitable
    {
        ObservableCollectionSafe<T> Result { get; }
    }

    public interface ISafeCodeEnvelope<TSource> : ISafeEnvelope<TSource>
    {
        void Add(TSource item);
        void AddRange(IEnumerable<TSource> collection);
        void Clear();
    }

    /// <summary>
    /// Because these LINQ-named members are instance methods, calls on an envelope-typed variable
    /// bind to them instead of to the Enumerable extension methods of the same name.
    /// </summary>
    public interface ISafeEnvelope<TSource> : IEnumerable<TSource>
    {
        TSource[] ToArray();
        List<TSource> ToList();
        IEnumerable<TOut> Select<TOut>(Func<TSource, TOut> select);
        TSource FirstOrDefault();
        TSource FirstOrDefault(Func<TSource, bool> pred);
        IEnumerable<TResult> SelectMany<TResult>(Func<TSource, IEnumerable<TResult>> selector);
        bool Any();
        bool Any(Func<TSource, bool> predicate);
        int IndexOf(TSource item);
        int IndexOf(Func<TSource, bool> p);
        TSource ElementAtOrDefault(int index);
        IEnumerable<TSource> Where(Func<TSource, bool> predicate);
        IEnumerable<TResult> OfType<TResult>();

        int Count { get; }
    }

    public interface ISafeUIEnvelope<TSource> : ISafeEnvelope<TSource>
    {
        /// <summary>
        /// The check argument is an optional comparer over two items and defaults to null, and the
        /// add reports its outcome as a bool.
        /// </summary>
        Task<bool> UIAddAsync(TSource item, Func<TSource, TSource, bool> check = null);
        /// <summary>
        /// The criterion gets each item plus two ints; both removals leave items undisposed unless
        /// disposeIfDeleted is true, and RemoveAll returns the removed items as a list.
        /// </summary>
        Task<List<TSource>> UIRemoveAllAsync(Func<TSource, int, int, bool> criterion, bool disposeIfDeleted = false);
        Task<TSource> UIRemoveLastAsync(bool disposeIfDeleted = false);
    }

    /// <summary>
    /// Sort state is saved and restored as a string.
    /// </summary>
    /// <summary>
    /// Lets a view read and restore the sort string, such as "Name:A,Date:D", without knowing the
    /// item type.
    /// </summary>
    public interface ISortedObservableCollection
    {
        string GetState();
        void SetState(string value);
    }

    public interface ITypedObservableCollection<T>
    {
        /// <summary>
        /// Result is a live collection, while GetSnapshotAsync returns a separate List&lt;T&gt;.
        /// </summary>
        ObservableCollectionSafe<T> Result { get; }

        Task<List<T>> GetSnapshotAsync();
    }
}
