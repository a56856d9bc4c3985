/*
 * Wraps an existing ObservableCollection so it serves directly as the managed result, registers
 * with an AsyncInitViewModel owner's DependenciesDD, and binds Event to the source's change
 * notifications before running one first pass.
 */
using System.Collections.ObjectModel;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class ObservableCollectionAdapter<T>: ObservableCollectionBase<T, T, IProperty>
where T: class
{
	private readonly ObservableCollection<T> _source;
	
	public ObservableCollectionAdapter(
			IPropertyChanged vm, ObservableCollection<T> source, IDataServiceType<T>? dataService = null):
			base(dataService, null, null, null, new ObservableCollectionSafe<T>(source), vm) {
		if(vm is AsyncInitViewModel avm) {
			avm.DependenciesDD.Add(this);
		}
		_source = source;
		Event.BindToObservableCollection(_source);
		Event.DirectExecuteNoWait();
	}

	/// <summary>
	/// Nothing to copy here, because the result passed to the base wraps the same source instance.
	/// </summary>
	protected override void ProcessItemsCore(CancellationToken ct) {
	}
}
