/*
 * Mirrors a data service's DataHook into an observable collection. Each run takes a snapshot array
 * and sets up item property bindings for it. It then passes the snapshot to the modifier callback
 * and syncs Result.UI. Cancellation is checked between steps. The constructor registers the
 * collection in the view model's DependenciesDD, binds the event to DataHook and runs it once.
 */
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Microsoft.VisualBasic;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Threading;

namespace Dental.Utils.Core.DataServices
{
    public sealed class DataModifier<T>: ObservableCollectionBase<T, T, IProperty> where T: class
    {
        public delegate void ModifierCallback(DataModifier<T> modifier, IDataServiceType<T> service, T[] snapshot);

        private readonly ModifierCallback _callback;
        private readonly ObservableCollection<T> _source;


        public DataModifier(AsyncInitViewModel vm, IDataServiceType<T> dataService, IProperty[] ownerProperties, Func<T, IProperty>[] itemProperties, ModifierCallback callback) : base(dataService, null, ownerProperties, itemProperties, vm)
        {
            vm.DependenciesDD.Add(this);
            _source = dataService.DataHook;
            _callback = callback;
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }
        protected override void ProcessItemsCore(CancellationToken ct)
        {
            // Copying to an array lets the later steps work on a fixed snapshot even if DataHook
            // changes meanwhile.
            var list = _source.ToArray();
            ct.ThrowIfCancellationRequested();
            SetupItemBindings(list);
            ct.ThrowIfCancellationRequested();
            // The callback runs after the bindings are set up and before Result.UI is synced.
            _callback(this, DataService, list);
            ct.ThrowIfCancellationRequested();
            Result.UI.SyncCollection(list);
        }
    }
}
