/*
 * Builds a list of TOut from an observable collection of TIn and rebuilds it whenever the source,
 * an owner property or a watched item property changes. Each run copies the source, optionally
 * reorders the copy, and passes every item through a filter that both decides whether to keep it
 * and maps it. It then optionally reorders the output and replaces Result with it. The constructor
 * binds the inherited Event to the source collection and starts a first run without waiting. The
 * single-type subclass turns a plain bool filter into the keep-and-map form, so kept items pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Linq;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedCollections;
#nullable enable

public class CodeFilteredObservableCollection<TIn, TOut> : CodeObservableCollectionBase<TIn, TOut, IProperty> where TIn : class
{
	/// <summary>
	/// Filter is dereferenced with ! during processing, so a null Filter throws as soon as a run
	/// reaches any source item; an empty source never calls it.
	/// </summary>
	public class CtorArgs
	{
		public readonly Action<List<TIn>>? OrderBefore;
		/// <summary>
		/// Item1 decides whether the item is kept, and Item2 is the value added to the output when
		/// it is.
		/// </summary>
		public readonly Func<TIn, Tuple<bool, TOut>>? Filter;
		public readonly IProperty[]? OwnerProperties;
		public readonly Func<TIn, IProperty>[]? ItemProperties;
		public readonly ISyncPropertyByType<bool>? InFiltering;
		public readonly Action<List<TOut>>? OrderAfter;

		public CtorArgs(Action<List<TIn>>? orderBefore, Func<TIn, Tuple<bool,TOut>>? filter = null, IProperty[]? ownerProperties = null, Func<TIn, IProperty>[]? itemProperties = null, ISyncPropertyByType<bool>? inFiltering = null, Action<List<TOut>>? orderAfter = null)
		{
			OrderBefore = orderBefore;
			Filter = filter;
			OwnerProperties = ownerProperties;
			ItemProperties = itemProperties;
			InFiltering = inFiltering;
			OrderAfter = orderAfter;
		}
		
		/// <summary>
		/// Same as the full constructor with orderBefore left null.
		/// </summary>
		public CtorArgs(Func<TIn, Tuple<bool,TOut>>? filter = null, IProperty[]? ownerProperties = null, Func<TIn, IProperty>[]? itemProperties = null, ISyncPropertyByType<bool>? inFiltering = null, Action<List<TOut>>? orderAfter = null) : this (null, filter, ownerProperties, itemProperties, inFiltering, orderAfter)
		{
		}
	}
	
	public readonly CtorArgs Args;
	private readonly Callback? _beforeRefresh;
	private readonly Callback? _onRefresh;
	private readonly ObservableCollection<TIn> _source;

	/// <summary>
	/// The fields are assigned before the Event is bound and started because the processing run
	/// reads _source and both callbacks. The view model is registered in DependenciesDD only when
	/// it is an AsyncInitViewModel.
	/// </summary>
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, ObservableCollection<TIn> source, Callback? onRefresh = null, Callback? beforeRefresh = null, IDataServiceType<TIn>? dataService = null) : base(dataService, args.OwnerProperties, args.ItemProperties)
	{
		Args = args;
		(vm as ViewModels.AsyncInitViewModel)?.DependenciesDD.Add(this);
		_beforeRefresh = beforeRefresh;
		_onRefresh = onRefresh;
		_source = source;

		Event.BindToObservableCollection(_source);
		Event.DirectExecuteNoWait();
	}

	/// <summary>
	/// Watches the UI side of the safe collection.
	/// </summary>
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, ObservableCollectionSafe<TIn> source, Callback? onRefresh = null, Callback? beforeRefresh = null, IDataServiceType<TIn>? dataService = null) : this (args, vm, source.UI, onRefresh, beforeRefresh, dataService)
	{
	}
	
	/// <summary>
	/// Uses the service's DataHook as the source and passes null as the data service, so this
	/// overload does not register the collection as a dependent of that service.
	/// </summary>
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, IDataServiceType<TIn> dataService, Callback? onRefresh = null, Callback? beforeRefresh = null) : this (args, vm, dataService.DataHook, onRefresh, beforeRefresh, null)
	{
	}
	
	/// <summary>
	/// Watches source.Result.UI.
	/// </summary>
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, IObservableDataCollection<TIn> source, Callback? onRefresh = null, Callback? beforeRefresh = null, IDataServiceType<TIn>? dataService = null) : this (args, vm, source.Result.UI, onRefresh, beforeRefresh, dataService)
	{
	}

	/// <summary>
	/// The new output is built in a local list and is copied into Result only near the end, so a
	/// cancellation before that point leaves the previous Result untouched.
	/// </summary>
	protected override void ProcessItemsCore(CancellationToken ct)
	{
		List<TOut> newResult = [];
		
		// _beforeRefresh sees the Result of the previous run.
		_beforeRefresh?.Invoke(this, Result);
		
		ct.ThrowIfCancellationRequested();

		Args.InFiltering?.Set(true, false, true, true);

		// The snapshot lets OrderBefore sort in place without reordering the source collection
		// itself.
		List<TIn> list = _source.ToList();

		// Exceptions from OrderBefore are logged and swallowed, and processing continues with the
		// list in whatever order it has reached.
		try
		{
			Args.OrderBefore?.Invoke(list);
		}
		catch
		{
			RunningLog.Instance.LogStacktrace("WEIRD #3. The ordering operation (before) cannot succeed due to .Value being missing. Please check the code.");
		}

		ct.ThrowIfCancellationRequested();
		
		// Bindings are set up from the full snapshot before filtering, so items the filter drops
		// still have their properties watched and can bring an item back in a later run.
		SetupItemBindings(list);

		ct.ThrowIfCancellationRequested();
		
		// For example, with source [a, b, c] and a filter that keeps only a and c, newResult
		// becomes [f(a), f(c)] in snapshot order.
		foreach (TIn obj in list)
		{
			var res = Args.Filter!.Invoke(obj);
			if (res.Item1)
			{
				newResult.Add(res.Item2);
			}

			ct.ThrowIfCancellationRequested();
		}

		// Failures in OrderAfter are handled the same way; the unsorted filtered list is still
		// published.
		try
		{
			Args.OrderAfter?.Invoke(newResult);
		}
		catch
		{
			RunningLog.Instance.LogStacktrace("WEIRD #3. The ordering operation (after) cannot succeed due to .Value being missing. Please check the code.");
		}

		ct.ThrowIfCancellationRequested();

		// Clear followed by AddRange swaps the whole content at once and keeps the Result list
		// instance the same.
		Result.Clear();
		Result.AddRange(newResult);
		
		Args.InFiltering?.Set(false, false, true, true);

		ct.ThrowIfCancellationRequested();

		// _onRefresh receives the updated Result.
		_onRefresh?.Invoke(this, Result);
	}
}

public sealed class CodeFilteredObservableCollection<T> : CodeFilteredObservableCollection < T, T> where T : class
{
	public new class CtorArgs
	{
		public readonly Action<List<T>>? OrderBefore;
		public readonly Func<T, bool>? Filter;
		public readonly IProperty[]? OwnerProperties;
		public readonly Func<T, IProperty>[]? ItemProperties;
		public readonly ISyncPropertyByType<bool>? InFiltering;
		public readonly Action<List<T>>? OrderAfter;
		public static CodeFilteredObservableCollection<T, T>.CtorArgs Cvt(CtorArgs @this)
		{
			return new CodeFilteredObservableCollection<T, T>.CtorArgs(orderBefore: @this.OrderBefore,
				filter: (t) => new Tuple<bool, T>(@this.Filter!.Invoke(t), t),
				ownerProperties: @this.OwnerProperties, itemProperties: @this.ItemProperties,
				inFiltering: @this.InFiltering, orderAfter: @this.OrderAfter);
		}

		public CtorArgs(Action<List<T>>? orderBefore, Func<T, bool>? filter = null, IProperty[]? ownerProperties = null, Func<T, IProperty>[]? itemProperties = null, ISyncPropertyByType<bool>? inFiltering = null, Action<List<T>>? orderAfter = null)
		{
			OrderBefore = orderBefore;
			Filter = filter;
			OwnerProperties = ownerProperties;
			ItemProperties = itemProperties;
			InFiltering = inFiltering;
			OrderAfter = orderAfter;
		}
		
		public CtorArgs(Func<T, bool>? filter = null, IProperty[]? ownerProperties = null, Func<T, IProperty>[]? itemProperties = null, ISyncPropertyByType<bool>? inFiltering = null, Action<List<T>>? orderAfter = null) : this (null, filter, ownerProperties, itemProperties, inFiltering, orderAfter)
		{
		}
	}

	/// <summary>
	/// Each constructor converts its arguments with Cvt and forwards to the matching two-type
	/// constructor.
	/// </summary>
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, IDataServiceType<T> dataService, Callback? onRefresh = null, Callback? beforeRefresh = null) : base(CtorArgs.Cvt(args), vm, dataService, onRefresh, beforeRefresh)
	{
	}
	
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, ObservableCollection<T> source, Callback? onRefresh = null, Callback? beforeRefresh = null) : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
	{
	}
	
	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, ObservableCollectionSafe<T> source, Callback? onRefresh = null, Callback? beforeRefresh = null) : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
	{
	}

	public CodeFilteredObservableCollection(CtorArgs args, IPropertyChanged vm, IObservableDataCollection<T> source, Callback? onRefresh = null, Callback? beforeRefresh = null) : base(CtorArgs.Cvt(args), vm, source, onRefresh, beforeRefresh)
	{
	}

}
