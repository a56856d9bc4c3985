/*
 * Runs a user action over the current results of two managed collections whenever either result
 * list, or a watched property of their items, changes. The watcher derives from a string
 * collection, but it syncs its own Result to an empty list on every run; its use lies in calling
 * func. The constructor registers both sources as data sources and adopts their additional
 * data-service dependencies. It then binds its Event to both UI result collections and starts a
 * first run. The sealed subclass covers sources whose input and output types match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;
#nullable enable

public sealed class CollectionPropertyChangeWatcher<T1,T2> : CollectionPropertyChangeWatcher<T1,T1,T2,T2> where T1: class where T2: class
{
	public CollectionPropertyChangeWatcher(IPropertyChanged vm, ObservableCollectionBase<T1, T1, IProperty> src1, ObservableCollectionBase<T2, T2, IProperty> src2, Func<T1, IProperty>[]? itemProperties1, Func<T2, IProperty>[]? itemProperties2, Action<List<T1>, List<T2>> func) : base(vm, src1, src2, itemProperties1, itemProperties2, func)
	{
	}
}

public class CollectionPropertyChangeWatcher<TIn1,TOut1,TIn2,TOut2> : ObservableCollectionBase<string, string, IProperty> where TIn1: class where TIn2: class
{
	private readonly ObservableCollectionBase<TIn1, TOut1, IProperty> _src1;
	private readonly ObservableCollectionBase<TIn2, TOut2, IProperty> _src2;
	private readonly Action<List<TOut1>, List<TOut2>> _func;
	private readonly Func<TOut1, IProperty>[]? _itemProperties1;
	private readonly Func<TOut2, IProperty>[]? _itemProperties2;

	/// <summary>
	/// The base receives only the view model; item bindings come from the selectors handled in
	/// ProcessItemsCore.
	/// </summary>
	public CollectionPropertyChangeWatcher(IPropertyChanged vm, ObservableCollectionBase<TIn1, TOut1, IProperty> src1, ObservableCollectionBase<TIn2, TOut2, IProperty> src2, Func<TOut1, IProperty>[]? itemProperties1, Func<TOut2, IProperty>[]? itemProperties2, Action<List<TOut1>, List<TOut2>> func) : base(null, null, null, null, vm)
	{
		(vm as ViewModels.AsyncInitViewModel)?.DependenciesDD.Add(this);
		AddDataSource(src1);
		AddDataSource(src2);
		_src1 = src1;
		_src2 = src2;
		_func = func;
		_itemProperties1 = itemProperties1;
		_itemProperties2 = itemProperties2;

		// Registers this watcher with every additional data service of both sources, so those
		// services also notify it.
		foreach (var ds in src1.AdditionalDependencies)
		{
			AddDSDependency(ds);
		}
		foreach (var ds in src2.AdditionalDependencies)
		{
			AddDSDependency(ds);
		}

		Event.BindToObservableCollection(_src1.Result.UI);
		Event.BindToObservableCollection(_src2.Result.UI);
		Event.DirectExecuteNoWait();
	}

	protected override void ProcessItemsCore(CancellationToken ct)
	{
		// Both result lists are copied before func runs, so func works on stable lists.
		var list1 = _src1.Result.ToList();
		var list2 = _src2.Result.ToList();
		ct.ThrowIfCancellationRequested();
		
		var props = new List<IProperty>();
		
		// Each selector is applied to each item and null results are skipped. For example, 3 items
		// with 2 selectors give at most 6 properties.
		if (_itemProperties1 != null && _itemProperties1.Length > 0)
			props.AddRange(list1.SelectMany(i =>
			{
				return _itemProperties1.Select(p => p.Invoke(i)).Where(pr => pr != null);
			}));
		
		if (_itemProperties2 != null && _itemProperties2.Length > 0)
			props.AddRange(list2.SelectMany(i =>
			{
				return _itemProperties2.Select(p => p.Invoke(i)).Where(pr => pr != null);
			}));

		ct.ThrowIfCancellationRequested();

		// Both lists' properties are bound in one call, so a change in either source's items
		// triggers a rerun.
		SetupPropertyBindings(props);
		
		ct.ThrowIfCancellationRequested();
		_func.Invoke(list1,list2);
		
		ct.ThrowIfCancellationRequested();
		// Syncing to an empty list each time keeps this watcher's own Result empty.
		Result.Sync(new List<string>());
	}
}
