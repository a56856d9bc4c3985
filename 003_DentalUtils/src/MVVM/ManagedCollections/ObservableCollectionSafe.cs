/*
 * Wraps an ObservableCollection and sends its changes through UI-thread helpers. Most changes come
 * in two forms. A plain method queues the work without waiting, and an Async method returns a Task
 * that completes when the work has run. Count, Contains, At, ToList, ToArray and Select read the
 * collection directly on the calling thread. The IndexOf and FirstOrDefault async reads and
 * ToListAsync run on the UI thread. The static SyncWithData overloads match items by an ID
 * selector and pass options straight to the collection extensions.
 */
using System.Collections.ObjectModel;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

public class ObservableCollectionSafe<T> {
	private readonly ObservableCollection<T> _source;
	public ObservableCollectionSafe() {
		_source = [];
	}
	public ObservableCollectionSafe(ObservableCollection<T> source) {
		_source = source;
	}
	public ObservableCollection<T> UI => _source;
	public int Count => _source.Count;
	/// <summary>
	/// An out-of-range index returns default instead of throwing. For example, At(-1) or At(Count)
	/// on three items gives default.
	/// </summary>
	public T? At(int index) => index < 0 || index >= _source.Count ? default : _source[index];
	/// <summary>
	/// Unlike At, this indexer throws for an out-of-range index.
	/// </summary>
	internal T this[int i] => _source[i];

	public void Add(T item) => _source.UIAdd(item);
	public Task AddAsync(T item) => _source.UIAddAsync(item);
	public void Clear() => _source.UIClear();
	public Task ClearAsync() => _source.UIClearAsync();
	public bool Contains(T item) => _source.Contains(item);
	public void Remove(T item) => _source.UIRemove(item);
	public Task<bool> RemoveAsync(T item) => _source.UIRemoveAsync(item);
	public void Sync(IEnumerable<T> data) => _source.SyncCollection(data);
	public Task SyncAsync(IEnumerable<T> data) => _source.SyncCollectionAsync(data);
	/// <summary>
	/// The TData: T constraint lets coll be any ObservableCollectionSafe of the item type. The call
	/// runs on coll's underlying collection.
	/// </summary>
	public static void SyncWithData<TData, TID>(ObservableCollectionSafe<TData> coll, ObservableCollectionSafe<TData> data, Func<TData, TID> getID,
			Action? onCollectionChange = null, bool noSync = false, bool disposeRemoved = false)
			where TData: class, T, IPropertyChanged
			where TID: IEquatable<TID>
			=> coll._source.SyncCollectionWithData(data._source, getID, onCollectionChange, noSync, disposeRemoved);

	public static Task<bool> SyncWithDataAsync<TData, TID>(ObservableCollectionSafe<TData> coll, ObservableCollectionSafe<TData> data, Func<TData, TID> getID,
			Action? onCollectionChange = null, bool noSync = false, bool disposeRemoved = false)
			where TData: class, T, IPropertyChanged
			where TID: IEquatable<TID>
			=> coll._source.SyncCollectionWithDataAsync(data._source, getID, onCollectionChange, noSync, disposeRemoved);
	
	public static void SyncWithData<TData, TID>(ObservableCollectionSafe<TData> coll, IReadOnlyCollection<TData> data, Func<TData, TID> getID,
			Action? onCollectionChange = null, bool noSync = false, bool disposeRemoved = false)
			where TData: class, T, IPropertyChanged
			where TID: IEquatable<TID>
			=> coll._source.SyncCollectionWithData(data, getID, onCollectionChange, noSync, disposeRemoved);

	public static Task<bool> SyncWithDataAsync<TData, TID>(ObservableCollectionSafe<TData> coll, IReadOnlyCollection<TData> data, Func<TData, TID> getID,
			Action? onCollectionChange = null, bool noSync = false, bool disposeRemoved = false)
			where TData: class, T, IPropertyChanged
			where TID: IEquatable<TID>
			=> coll._source.SyncCollectionWithDataAsync(data, getID, onCollectionChange, noSync, disposeRemoved);

	/// <summary>
	/// An index at or past the end appends the item. For example, with Count 3, InsertCore(10, x)
	/// adds x at index 3. A negative index goes to Insert, which throws.
	/// </summary>
	private void InsertCore(int i, T item) {
		if(i < _source.Count) {
			_source.Insert(i, item);
		}
		else {
			_source.Add(item);
		}
	}
	/// <summary>
	/// The index is used when the queued action runs on the UI thread, not when Insert is called.
	/// </summary>
	public void Insert(int i, T item)
		=> AsyncTasks.RunInUINoWait(() => InsertCore(i, item));

	public Task InsertAsync(int i, T item)
		=> AsyncTasks.RunInUIAsync(() => InsertCore(i, item));


	/// <summary>
	/// An index at or past the end is ignored, so removing from a collection that has already
	/// shrunk does nothing.
	/// </summary>
	private void RemoveAtCore(int i) {
		if(i < _source.Count) {
			_source.RemoveAt(i);
		}
	}
	public void RemoveAt(int i)
		=> AsyncTasks.RunInUINoWait(() => RemoveAtCore(i));

	public Task RemoveAtAsync(int i)
		=> AsyncTasks.RunInUIAsync(() => RemoveAtCore(i));

	/// <summary>
	/// The item is rejected if check(item, existing) is true for any existing item, for example
	/// when a check compares IDs. The scan and the add run in one UI-thread action, so no other
	/// UI-thread change can come between them.
	/// </summary>
	private bool AddCore(T item, Func<T, T, bool>? check) {
		if(check is not null && _source.Any(i => check(item, i))) {
			return false;
		}
		_source.Add(item);
		return true;
	}
	/// <summary>
	/// The bool from AddCore is dropped here. Use AddAsync to learn whether the item was added.
	/// </summary>
	public void Add(T item, Func<T, T, bool>? check) => AsyncTasks.RunInUINoWait(() => AddCore(item, check));
	public Task<bool> AddAsync(T item, Func<T, T, bool>? check) => AsyncTasks.RunInUIAsync(() => AddCore(item, check));
	internal List<T> ToList() => _source.ToList();
	internal T[] ToArray() => _source.ToArray();
	/// <summary>
	/// Projects the live collection eagerly. Select below instead copies first and then projects
	/// the copy lazily.
	/// </summary>
	internal List<TOut> InternalSelect<TOut>(Func<T, TOut> selector) => _source.Select(selector).ToList();
	public IEnumerable<TOut> Select<TOut>(Func<T, TOut> selector) => _source.ToList().Select(selector);
	public Task<int> IndexOfAsync(T item) => AsyncTasks.RunInUIAsync(() => _source.IndexOf(item));
	public Task<T?> FirstOrDefaultAsync(Func<T, bool> p) => AsyncTasks.RunInUIAsync(() => _source.FirstOrDefault(p));
	public Task<T?> FirstOrDefaultAsync(Func<T, int, bool> p) => AsyncTasks.RunInUIAsync(() => _source.Where(p).FirstOrDefault());
	public Task<List<T>> ToListAsync() => AsyncTasks.RunInUIAsync(() => _source.ToList());
	
}
