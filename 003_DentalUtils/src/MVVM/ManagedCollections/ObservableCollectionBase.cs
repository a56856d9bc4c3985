/*
 * Base for managed collections that link a watcher's Result to data services, owner properties and
 * hooks. The constructors register this collection as a dependent of the data service. They also
 * make a private always-false property depend on each owner property, so a change to any of them
 * signals Event. After each processing pass, internal and then external hooks receive one list
 * snapshot of Result. DisposeManaged undoes each registration that the constructor,
 * AddDSDependency and the hook methods made.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

/// <summary>Represents customized list of bindable OC references wrapping source type 'TIn' with a property for every member.</summary>
/// <typeparam name="TIn">Source input type.</typeparam>
/// <typeparam name="TOut">Output type</typeparam>
/// <typeparam name="TItemProperty">IProperty to derive for each TItem</typeparam>
public abstract class ObservableCollectionBase<TIn, TOut, TItemProperty>:
		UICollectionWatcherBase<TIn, TOut, TItemProperty>, IDataServiceDependentType<TOut>, ITypedObservableCollection<TOut>, IHookProvider<TOut>
where TIn: class
where TItemProperty: class, IProperty {
	/// <summary>
	/// Auto-computed property that only exists so owner property changes re-run UpdateCallback. Its
	/// value is always false.
	/// </summary>
	private readonly Property<bool> _callback;
	/// <summary>
	/// Created on first read of CW over Result. DisposeManaged disposes it only if it was created.
	/// </summary>
	private readonly Lazy<CollectionWatcher<TOut>> _cw;
	private readonly IDataServiceType<TIn>? _dataService;
	private readonly CallbackAsync? _onRefreshAsync;
	/// <summary>
	/// Filled by AddDSDependency. It is never checked for duplicates, so adding the same service
	/// twice registers this collection twice.
	/// </summary>
	private readonly List<IDataService> _additionalDSs = [];
	private readonly List<Callback> _internalHooks = [];
	private readonly List<AttachableHook<TOut>.Hook> _externalHooks = [];
	private readonly IProperty[]? _ownerProperties;
	/// <summary>
	/// Stays false until the constructor's last step, so an UpdateCallback run while _callback is
	/// being built does not signal Event.
	/// </summary>
	private readonly bool _initialized;
	private readonly IPropertyChanged? _bindingTarget;
	public delegate Task CallbackAsync(ObservableCollectionBase<TIn, TOut, TItemProperty> instance, List<TOut> snapshot);
	public delegate void Callback(ObservableCollectionBase<TIn, TOut, TItemProperty> instance, List<TOut> snapshot);
	protected ObservableCollectionBase(
			IDataServiceType<TIn>? dataService, 
			CallbackAsync? onRefreshAsync, 
			IProperty[]? ownerProperties,
			Func<TIn, TItemProperty>[]? itemProperties,
			IPropertyChanged? bindingTarget):
			base(itemProperties) {
		_ownerProperties = ownerProperties;
		_bindingTarget = bindingTarget;
		_dataService = dataService;
		_dataService?.AddDependent(this);
		_onRefreshAsync = onRefreshAsync;
		_cw = new Lazy<CollectionWatcher<TOut>>(() => new CollectionWatcher<TOut>(Result, null));
		_callback = new Property<bool>(AutoCompute.Get(UpdateCallback));
		if(_ownerProperties is not null) {
			foreach(var property in _ownerProperties) {
				property.AddDependentProperty(_callback);
			}
		}
		_initialized = true;
	}
	/// <summary>
	/// Same setup as the constructor above, except that the caller supplies the result collection
	/// instead of the base creating one.
	/// </summary>
	protected ObservableCollectionBase(
			IDataServiceType<TIn>? dataService, 
			CallbackAsync? onRefreshAsync, 
			IProperty[]? ownerProperties,
			Func<TIn, TItemProperty>[]? itemProperties,
			ObservableCollectionSafe<TOut> result,
			IPropertyChanged? bindingTarget): base(itemProperties, result) {
		_ownerProperties = ownerProperties;
		_bindingTarget = bindingTarget;
		_dataService = dataService;
		_dataService?.AddDependent(this);
		_onRefreshAsync = onRefreshAsync;
		_cw = new Lazy<CollectionWatcher<TOut>>(() => new CollectionWatcher<TOut>(Result, null));
		_callback = new Property<bool>(AutoCompute.Get(UpdateCallback));
		if(_ownerProperties is not null) {
			foreach(var property in _ownerProperties) {
				property.AddDependentProperty(_callback);
			}
		}
		_initialized = true;
	}
	
	/// <summary>
	/// Always returns false. The owner properties use the call only as a trigger to mark Event's
	/// state as changed.
	/// </summary>
	private bool UpdateCallback() {
		if(!_initialized) {
			return false; // don't notify anything to prevent initializer from being called again
		}
		Event.NotifyStateChange();
		return false;
	}
	
	public CollectionWatcher<TOut> CW => _cw.Value;

	public IDataService? Dependency => _dataService;
	
	public IEnumerable<IDataService> AdditionalDependencies => _additionalDSs;
	
	protected IDataServiceType<TIn>? DataService => _dataService;

	/// <summary>Notifies so that CollectionWatcher dependent pipeline updates.</summary>
	/// <returns>Task conveyor awaitable.</returns>
	public async Task NotifyOnChangeAsync() {
		// Cannot make a snapshot of Result here because some internal bindings have to be processed first!
		await WaitOperationsCompletionAsync();
		// If there is no refresh callback, the method only waits for pending operations. When
		// there is one, the snapshot is copied on the UI thread, so the callback gets a stable
		// list.
		if(_onRefreshAsync is not null) {
			var snapshot = await AsyncTasks.RunInUIAsync(() => Result.ToList());
			await _onRefreshAsync(this, snapshot);
		}		
	}
	
	/// <summary>Provide snapshot of current items. Useful for Getter input.</summary>
	/// <returns>List of all items.</returns>
	public async Task<List<TOut>> GetSnapshotAsync() {
		// Waiting operations will wait till all internal bindings finish processing and the state becomes recovered
		await WaitOperationsCompletionAsync();
		// Copies on the UI thread after pending operations finish, so the list reflects completed
		// bindings.
		return await Result.ToListAsync();		
	}

	/// <summary>Cleanup.</summary>
	protected override void DisposeManaged() {
		// Dropping hooks first means no hook runs against a collection that is being torn down.
		_internalHooks.Clear();
		_externalHooks.Clear();
		if(_ownerProperties is not null) {
			foreach(var property in _ownerProperties) {
				property.RemoveDependentProperty(_callback);
			}
		}
		_dataService?.RemoveDependent(this);
		// Every additional service gets RemoveDependent, once per earlier AddDSDependency call for
		// it.
		foreach(var ds in _additionalDSs) {
			ds.RemoveDependent(this);
		}
		_additionalDSs.Clear();
		if(_cw.IsValueCreated) {
			_cw.Value.Dispose();
		}
		base.DisposeManaged();
	}
	
	public void AddDSDependency(IDataService ds) {
		_additionalDSs.Add(ds);
		ds.AddDependent(this);
	}

	protected override void AfterProcessingComplete(CancellationToken ct) {
		base.AfterProcessingComplete(ct);
		// A copy of Result is made only when at least one hook exists. With no hooks the method
		// returns without touching Result.
		List<TOut>? snapshot = _internalHooks.Any() || _externalHooks.Any() ? Result.ToList() : null;
		if(snapshot is null) {
			return;
		}
		ct.ThrowIfCancellationRequested();
		// Cancellation is checked after each internal hook. External hooks get the token and must
		// check it themselves.
		foreach(var hook in _internalHooks) {
			hook(this, snapshot);
			ct.ThrowIfCancellationRequested();
		}
		foreach(var hook in _externalHooks) {
			hook(snapshot, ct);
		}
	}
	/// <summary>
	/// Refreshes the additional and main data services as one set on a pool thread. Union drops a
	/// service listed in both places. The caller cannot await or observe failures.
	/// </summary>
	[Obsolete("This method is not awaitable! Think twice before using it! Limited use only.")]
	public void PopulateNoWait() => Task.Run(() =>
			AllDataServices.Instance.RefreshSetAsync(_additionalDSs.Union(new IDataService[] { _dataService! })));

	/// <summary>
	/// Each item property's lazy event is keyed by this collection, so Unbind removes only this
	/// collection's link.
	/// </summary>
	protected override void Unbind(TItemProperty prop) {
		prop.UnbindLazyEvent(this);
	}
	protected override void Bind(TItemProperty prop) {
		prop.BindLazyEvent(this, Event);
	}
	protected internal void AddInternalHook(Callback h) {
		// Removing first keeps each delegate at most once and moves a re-added hook to the end of
		// the run order.
		RemoveInternalHook(h);
		_internalHooks.Add(h);
	}
	protected internal void RemoveInternalHook(Callback h) => _internalHooks.RemoveAll(callback => callback == h);
	public void AttachHook(AttachableHook<TOut>.Hook a) {
		// The same de-duplication as AddInternalHook applies. The new hook is then called at once
		// with the current items and a default token, so it sees the present state without waiting
		// for the next pass.
		DetachHook(a);
		_externalHooks.Add(a);
		a(Result.ToList(), default);
	}
	public void DetachHook(AttachableHook<TOut>.Hook a) => _externalHooks.RemoveAll(h => a == h);
}
