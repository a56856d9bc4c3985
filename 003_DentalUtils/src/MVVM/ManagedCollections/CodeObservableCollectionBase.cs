/*
 * Links a code-driven collection to data services and owner properties so that changes in them
 * schedule reprocessing. A Property<bool> built with AutoCompute is added as a dependent of each
 * owner property; when it recomputes, it calls Event.NotifyStateChange. Disposal removes every
 * registration made here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;
#nullable enable

public abstract class CodeObservableCollectionBase<TIn, TOut, TItemProperty>
	: CodeCollectionWatcherBase<TIn, TItemProperty>, IDataServiceDependent
	where TIn : class
	where TItemProperty: class, IProperty
{
	public delegate void Callback(CodeObservableCollectionBase<TIn,TOut,TItemProperty> instance, List<TOut> snapshot);
	public delegate Task CallbackAsync(CodeObservableCollectionBase<TIn,TOut,TItemProperty> instance, List<TOut> snapshot);
	private readonly Property<bool> _callback;
	private readonly IDataServiceType<TIn>? _dataService;
	private readonly IProperty[]? _ownerProperties;
	private readonly List<IDataService> _additionalDSs = new();
	/// <summary>
	/// Set last in the constructor, so any evaluation of _callback during construction returns
	/// without firing the event.
	/// </summary>
	private readonly bool _initialized;
	protected readonly List<TOut> Result = new();

	protected CodeObservableCollectionBase(IDataServiceType<TIn>? dataService, IProperty[]? ownerProperties, Func<TIn, TItemProperty>[]? itemProperties) : base(itemProperties)
	{
		_ownerProperties = ownerProperties;
		_dataService = dataService;
		_dataService?.AddDependent(this);

		// The computed value is always false; the property exists only for the side effect in
		// UpdateCallback.
		_callback = new Property<bool>(AutoCompute.Get(() =>
		{
			return UpdateCallback();
		}));

		if (_ownerProperties != null)
		{
			foreach (var prop in _ownerProperties)
			{
				prop.AddDependentProperty(_callback);
			}
		}

		_initialized = true;
	}

	private bool UpdateCallback()
	{
		if (!_initialized)
			return false;
		
		Event.NotifyStateChange();

		return false;
	}

	public IDataService? Dependency => _dataService;
	public IEnumerable<IDataService> AdditionalDependencies => _additionalDSs;
	
	/// <summary>
	/// Completes once pending processing operations have finished.
	/// </summary>
	public async Task NotifyOnChangeAsync()
	{
		await WaitOperationsCompletionAsync();
	}

	protected override void DisposeManaged()
	{
		if (_ownerProperties != null)
		{
			foreach (var prop in _ownerProperties)
			{
				prop.RemoveDependentProperty(_callback);
			}
		}

		_dataService?.RemoveDependent(this);

		foreach (var ds in _additionalDSs)
		{
			ds.RemoveDependent(this);
		}

		_additionalDSs.Clear();
		
		base.DisposeManaged();
	}

	/// <summary>
	/// Duplicates are not checked: each call adds a list entry, and disposal calls RemoveDependent
	/// once per entry.
	/// </summary>
	public void AddDSDependency(IDataService ds)
	{
		_additionalDSs.Add(ds);
		ds.AddDependent(this);
	}

	protected override void Unbind(TItemProperty prop)
	{
		prop.UnbindLazyEvent(this);
	}

	/// <summary>
	/// Ties an item property's changes to this collection's Event, so editing an item triggers
	/// reprocessing.
	/// </summary>
	protected override void Bind(TItemProperty prop)
	{
		prop.BindLazyEvent(this, this.Event);
	}
}
