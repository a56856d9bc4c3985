/*
 * Mirrors an observable collection of TIn as a collection of its base type TOut. The source's
 * change event drives ProcessItemsCore, which syncs the result's UI collection to the source.
 */
using System.Collections.ObjectModel;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections;

using static PropertyExtensions;


public sealed class CastedObservableCollection<TIn, TOut> : ObservableCollectionBase<TIn, TOut, IProperty> where TIn : class, TOut
{
	private readonly ObservableCollection<TIn> _source;

	public CastedObservableCollection(IDataServiceDependentType<TIn> source, IPropertyChanged bindingTarget) : this(source.Result.UI, bindingTarget) => AddDataSource(source);
	public CastedObservableCollection(ObservableCollection<TIn> source, IPropertyChanged bindingTarget) : base(null, null, null, null, bindingTarget)
	{
		_source = source;
		// Binding the event and then running it once at construction fills the result with the
		// source's current items, rather than waiting for a first change.
		Event.BindToObservableCollection(_source);
		Event.DirectExecuteNoWait();
	}

	protected override void ProcessItemsCore(CancellationToken ct) => Result.UI.SyncCollection(_source);
}
