/*
 * Maps a changing parameter to a child data service of a parameterized root and mirrors that
 * child's collection into DataHook. When the parameter property changes, resolve converts its
 * value, and the mapper swaps both the current service and the collection it binds to. A lazy UI
 * event then resyncs DataHook from the current collection. If a busy property is supplied, it
 * follows the Loading value of the current service. The root is activated on construction and
 * deactivated on Dispose.
 */
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.ObjectModel;
using System.Threading;

namespace Dental.Utils.Core.DataServices
{
    public class CollectionMapper<TData, TKey, TParam, TResolve> : ICollectionMapper, IDisposable where TData : class, IPropertyChanged where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Consumers bind to this one collection; its contents are replaced but the object never
        /// is.
        /// </summary>
        public readonly ObservableCollection<TData> DataHook = new ObservableCollection<TData>();
        private readonly IPropertyByType<TResolve> _param;
        private readonly ParameterizedDataServiceBase<TData, TKey, TParam, CodeDataService<TData, TKey>> _root;


        /// <summary>
        /// The collection currently mirrored; it is swapped atomically and is null after Dispose.
        /// </summary>
        private ObservableCollection<TData>? _binding;
        private CodeDataService<TData, TKey>? _service;
        private readonly ISyncPropertyByType<bool>? _busy;
        private readonly Func<TResolve, TParam> _resolve;
        private readonly MVVM.LazyEvents.LazyUICodeEvent _event;
        private readonly ChangeResponse<TResolve> _parameterResponse;
        private readonly ChangeResponse<bool> _loadingResponse;



        public CollectionMapper(ParameterizedDataServiceBase<TData, TKey, TParam, CodeDataService<TData, TKey>> root, IPropertyByType<TResolve> param, Func<TResolve, TParam> resolve, ISyncPropertyByType<bool>? busy = null)
        {
            _root = root;
            _param = param;
            _resolve = resolve;
            _busy = busy;
            // The initial value is resolved before the responses exist, so the first service and
            // binding come from the value at construction time.
            var initial = _resolve(_param.ReadonlyValue);
            // Calls UpdateService whenever the loading property it is switched to changes.
            _loadingResponse = new ChangeResponse<bool>(_ => UpdateService(), false);
            _parameterResponse = new ChangeResponse<TResolve>(_param, ParameterResponse);
            // The lazy event runs UpdateBinding whenever a bound collection changes or a state
            // change is notified.
            _event = new(UpdateBinding);
            // The root is activated before GetDataService and GetCollectionMapNoWait are called on
            // it.
            _root.Activate();
            ChangeService(_root.GetDataService(initial));
            ChangeBinding(_root.GetCollectionMapNoWait(initial));
        }

        public void Dispose()
        {
            // The responses are disposed first, so a late parameter change cannot rebind while the
            // binding and service are being cleared.
            _parameterResponse.Dispose();
            _loadingResponse.Dispose();
            ChangeBinding(null);
            ChangeService(null);
            _root.Deactivate();
            _event.Dispose();
        }

        private void ParameterResponse(IPropertyByType<TResolve> a)
        {
            var parameter = _resolve(_param.ReadonlyValue);
            ChangeService(_root.GetDataService(parameter));
            ChangeBinding(_root.GetCollectionMapNoWait(parameter));
        }

        private void ChangeBinding(ObservableCollection<TData>? newBinding)
        {
            // If the exchange returns the same collection, there is no rebind and no notification.
            var prevBinding = Interlocked.Exchange(ref _binding, newBinding);
            if (ReferenceEquals(newBinding, prevBinding))
                return;
            if (prevBinding != null)
                _event.UnbindFromObservableCollection(prevBinding);
            if (newBinding != null)
                _event.BindToObservableCollection(newBinding);
            // Notifying the state change makes the event rerun UpdateBinding against the new
            // collection.
            _event.NotifyStateChange();
        }

        private void UpdateBinding(CancellationToken ct)
        {
            // The field is read once, so a concurrent ChangeBinding cannot swap it between the
            // null check and the sync.
            var snapshot = _binding;
            if (snapshot == null)
            {
                // With no binding, as after Dispose, DataHook is emptied.
                DataHook.Clear();
                return;
            }
            DataHook.SyncCollection(snapshot);
        }

        private void ChangeService(CodeDataService<TData, TKey>? newService)
        {
            var prevService = Interlocked.Exchange(ref _service, newService);
            if (ReferenceEquals(newService, prevService))
                return;
            // Without a busy property, the service is still stored, but no loading subscription is
            // made.
            if (_busy == null) return;
            // Switches the response to the new service's Loading property, or to null when the
            // service is cleared.
            _loadingResponse.Switch(newService?.Loading.Value, false);
            UpdateService();
        }

        private void UpdateService()
        {
            // Busy becomes false when no service is set.
            _busy?.Set(_service?.Loading.Value.Value ?? false);
        }
        public IDataService Dependency => _root;
    }
    
    /// <summary>
    /// A convenience form where the parameter is used as is, through an identity resolve.
    /// </summary>
    public class CollectionMapper<TData, TKey, TParam> : CollectionMapper<TData, TKey, TParam, TParam> where TData : class, IPropertyChanged where TKey : IEquatable<TKey>
    {
        public CollectionMapper(ParameterizedDataServiceBase<TData, TKey, TParam, CodeDataService<TData, TKey>> root, IPropertyByType<TParam> param, ISyncPropertyByType<bool>? busy = null) : base(root, param, a => a, busy)
        {
        }
    }
}
