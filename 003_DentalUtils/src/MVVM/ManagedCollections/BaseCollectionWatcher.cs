using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

/// <summary>
/// A helper class to work more conveniently with observable collections. It computes basic properties:
/// How many items are in the collection (<see cref="Count"/>)
/// is the item in a given collection right now (<see cref="Contains"/>)
/// </summary>
public class BaseCollectionWatcher<T, TEvent> : PropertyChangedBase where TEvent : ILazyEvent
{
	private readonly ObservableCollection<T> _collection;
	private readonly Lazy<UIPropertyS<bool>> _isEmpty;
	private readonly Lazy<UIPropertyS<bool>> _containsItems;
	private readonly Lazy<UIPropertyS<int>> _itemCount;
	private readonly Lazy<UIPropertyS<bool>> _containsMultipleItems;
	/// <summary>
	/// The map is lazy and thread-safe. Entries are created on first query per item and are never
	/// removed, so it grows with every distinct item asked about.
	/// </summary>
	private readonly Lazy<ConcurrentDictionary<T, Property<bool>>> _contains = new(true);

	private readonly List<Response> _responses = new();
	
	private readonly Action? _onUpdate;

	
	public delegate void Response(ObservableCollection<T> self);

	public UIPropertyS<bool> Empty => _isEmpty.Value;
	
	public UIPropertyS<bool> ContainsItems => _containsItems.Value;
	
	public UIPropertyS<int> Count => _itemCount.Value;
	
	public UIPropertyS<bool> ContainsMultipleItems => _containsMultipleItems.Value;

	
	/// <summary>
	/// Returns the same property instance for repeated calls with an equal item. The key equality
	/// is the dictionary's default comparer for T.
	/// </summary>
	public Property<bool> Contains(T item)
	{
		if (!_contains.Value.ContainsKey(item))
			_contains.Value.TryAdd(item, new Property<bool>(new PropertyCA<bool>(defaultValue: _collection.Contains(item))));
		return _contains.Value[item];
	}

	// ReSharper disable once MemberCanBePrivate.Global
	// ReSharper disable once UnusedMember.Global
	public BaseCollectionWatcher(ObservableCollectionSafe<T> collection,
	                             Action? onUpdate,
	                             Func<Action<CancellationToken>, TEvent> constructEvent)
		: this(collection.UI, onUpdate, constructEvent) { }

	/// <summary>
	/// For protected operations (UI thread)
	/// </summary>
	public BaseCollectionWatcher(ManagedObservableCollection<T> collection, Action? onUpdate, Func<Action<CancellationToken>, TEvent> constructEvent)
		: this(collection.Source, onUpdate, constructEvent) { }

	/// <summary>
	/// For unprotected operations (Multithreading). You should preliminarily add all events - because they are binded to the user-defined collection directly,
	/// but properties will be synchronized in the separate thread.
	/// </summary>
	public BaseCollectionWatcher(ObservableCollection<T> collection, Action? onUpdate, Func<Action<CancellationToken>, TEvent> constructEvent)
	{
		_collection = collection;
		_onUpdate = onUpdate;
		// Each summary property is built on first access and seeded from the current count. Update
		// only refreshes the ones already created, so unused summaries cost nothing.
		_isEmpty = new Lazy<UIPropertyS<bool>>(() => new UIPropertyS<bool>(UID("Empty"), 
		                                                                   new UIPropertyCA<bool>(defaultValue: _collection.Count == 0)),
		                                       true);

		_containsItems = new Lazy<UIPropertyS<bool>>(() => new UIPropertyS<bool>(UID("ContainsItems"), 
		                                                                         new UIPropertyCA<bool>(defaultValue: _collection.Count > 0)),
		                                             true);

		_itemCount = new Lazy<UIPropertyS<int>>(() => new UIPropertyS<int>(UID("Count"), 
		                                                                   new UIPropertyCA<int>(defaultValue: _collection.Count)),
		                                        true);

		_containsMultipleItems = new Lazy<UIPropertyS<bool>>(() => new UIPropertyS<bool>(UID("ContainsMultipleItems"),
		                                                                                 new UIPropertyCA<bool>(defaultValue: _collection.Count > 1)),
		                                                     true);

		// The event must be assigned before binding so Update can run. The no-wait execution
		// brings any already-created properties in line with the initial contents.
		Event = constructEvent(Update);
		Event.BindToObservableCollection(_collection);
		Event.DirectExecuteNoWait();
	}

	void Update(CancellationToken ct)
	{
		var c = _collection.Count;
		var cv = c > 0;

		// A summary that has not been created yet is skipped. When it is first read, it takes the
		// count as it stands then.
		if (_isEmpty.IsValueCreated)
			_isEmpty.Value.Set(!cv);
		if (_containsItems.IsValueCreated)
			_containsItems.Value.Set(cv);
		if (_itemCount.IsValueCreated)
			_itemCount.Value.Set(c);
		if (_containsMultipleItems.IsValueCreated)
			_containsMultipleItems.Value.Set(c > 1);

		// Cancellation is checked between stages, so a cancelled pass may have refreshed the
		// counts but not Contains or the responses.
		ct.ThrowIfCancellationRequested();

		if (_contains.IsValueCreated)
			foreach (var kvp in _contains.Value)
				kvp.Value.Set(_collection.Contains(kvp.Key));

		ct.ThrowIfCancellationRequested();
		// onUpdate runs after all properties are refreshed, so it sees consistent values.
		_onUpdate?.Invoke();

		// The responses are copied under the lock, so adding or removing one meanwhile does not
		// break this pass.
		Response[] responses;
		lock (_responses) responses = _responses.ToArray();
		foreach (var response in responses)
		{
			ct.ThrowIfCancellationRequested();
			response(_collection);
		}
	}

	protected readonly TEvent Event;

	protected override void DisposeManaged()
	{
		// The event is disposed first, so no Update pass starts after the base teardown.
		Event.Dispose();
		base.DisposeManaged();
	}

	public void AddResponse(Response r)
	{
		lock (_responses) _responses.Add(r);
		// A new response runs at once against the current collection, not only on the next change.
		r(_collection);
	}

	public void RemoveResponse(Response r)
	{
		// Removes only the first matching delegate. If a response was added twice, it stays
		// registered once.
		lock (_responses) _responses.Remove(r);
	}
}
