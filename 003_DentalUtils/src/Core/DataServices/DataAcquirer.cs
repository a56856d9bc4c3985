/*
 * Pulls items from a parameterized data service into an observable collection for a view model.
 * The constructor registers the collection in the view model's DependenciesDD, subscribes to the
 * service's broadcasts and runs the event once. Each run collects the data, passes it to the
 * optional callback and syncs Result.UI, checking for cancellation between steps. Disposal
 * unsubscribes from the broadcasts.
 */
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using Microsoft.VisualBasic;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace Dental.Utils.Core.DataServices
{
    public sealed class DataAcquirer<T>: ObservableCollectionBase<T, T, IProperty> where T: class
    {
        private readonly IParameterizedDataServiceType<T> _dataService;
        private readonly Callback? _callback;


        public DataAcquirer(AsyncInitViewModel vm, IParameterizedDataServiceType<T> dataService, ObservableCollectionBase<T, T, IProperty>.Callback? callback) : base(null, null, Array.Empty<IProperty>(), Array.Empty<Func<T, IProperty>>(), vm)
        {
            vm.DependenciesDD.Add(this);
            _dataService = dataService;
            _callback = callback;
            _dataService.BindBroadcast(this);
            Event.DirectExecuteNoWait();
        }
        protected override void ProcessItemsCore(CancellationToken ct)
        {
            var list = _dataService.CollectData();
            ct.ThrowIfCancellationRequested();
            // The callback sees the list before Result.UI is synced, so it can act on that list
            // first.
            _callback?.Invoke(this, list);
            ct.ThrowIfCancellationRequested();
            Result.UI.SyncCollection(list);
        }

        protected override void DisposeManaged()
        {
            _dataService.UnbindBroadcast(this);
            base.DisposeManaged();
        }
    }
}
