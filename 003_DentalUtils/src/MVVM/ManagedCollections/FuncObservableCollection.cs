/*
 * Projects each item of a source ObservableCollection through a function and keeps Result.UI in
 * step with that projection. The constructor binds Event to the source and starts a first run, and
 * each run goes through ProcessItemsCore. The data-service constructor also registers the service
 * with AddDataSource.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using System;
using System.Linq;
using System.Threading;

namespace Dental.Utils.MVVM.ManagedCollections;

public sealed class FuncObservableCollection<TIn, TOut>
    : ObservableCollectionBase<TOut, TOut, IProperty>
    where TOut : class
{
    private readonly System.Collections.ObjectModel.ObservableCollection<TIn> _source;
    private readonly Func<TIn, TOut> _func;

    public FuncObservableCollection(
        IDataServiceDependentType<TIn> source,
        Func<TIn, TOut> func,
        IPropertyChanged bindingTarget)
        : this(source.Result.UI, func, bindingTarget)
    {
        AddDataSource(source);
    }

    public FuncObservableCollection(
        System.Collections.ObjectModel.ObservableCollection<TIn> source,
        Func<TIn, TOut> func,
        IPropertyChanged bindingTarget)
        : base(null, null, [], [], bindingTarget)
    {
        _source = source;
        _func = func;
        Event.BindToObservableCollection(_source);
        Event.DirectExecuteNoWait();
    }

    protected override void ProcessItemsCore(CancellationToken ct)
    {
        // Select is deferred, so _func runs inside SyncCollection, after the cancellation check
        // below.
        var source = _source?.Select(_func);
        ct.ThrowIfCancellationRequested();
        Result.UI.SyncCollection(source);
    }
}
