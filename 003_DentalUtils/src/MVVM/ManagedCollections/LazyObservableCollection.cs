/*
 * Defines collections built on ObservableCollectionBase. LazyObservableCollection mirrors a data
 * service's DataHook collection directly and registers itself with the owning AsyncInitViewModel.
 * When constructed with a switch that is currently false, its data service is marked lazy. Once
 * the switch turns true, the service is marked greedy, the collection moves from
 * LazyDependenciesDI to LazyDependenciesDD, and a refresh of that service starts.
 * LogicObservableCollection recomputes its Result from the Results of two source collections
 * through a caller-supplied function. Each source reports its changes through an internal hook,
 * and that hook only signals a state change.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.ViewModels;
using System.Collections.ObjectModel;

namespace Dental.Utils.MVVM.ManagedCollections {

    /// <summary>
    /// The item pipeline is empty and DirectDataHook is true, so the contents come straight from
    /// the data service's hook collection.
    /// </summary>
    public sealed class LazyObservableCollection<T> : ObservableCollectionBase<T, T, IProperty> where T : class {
        private readonly ObservableCollection<T> _source;
        private readonly AsyncInitViewModel? _vm;
        private readonly Property<bool>? _switch;
        /// <summary>
        /// Holds 1 while the data service is marked lazy and 0 otherwise. It is an int so that
        /// Interlocked.Exchange can clear it exactly once.
        /// </summary>
        private int _markedAsLazy;

        public LazyObservableCollection(IPropertyChanged vm, IDataServiceType<T> dataService, CallbackAsync? onRefreshAsync = null) : base(dataService, onRefreshAsync, null, null, new ObservableCollectionSafe<T>(dataService.DataHook), vm) {
            _vm = vm as AsyncInitViewModel;
            _vm?.LazyDependenciesDD.Add(this);
            _switch = null;
            _source = dataService.DataHook;
            // Binds the event to changes in the source collection and runs it once immediately,
            // without waiting for it to finish.
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }

        public LazyObservableCollection(IPropertyChanged vm, IDataServiceType<T> dataService, IPropertyByType<bool> @switch, CallbackAsync? onRefreshAsync = null, ISyncPropertyByType<bool>? indicator = null) : base(dataService, onRefreshAsync, null, null, new ObservableCollectionSafe<T>(dataService.DataHook), vm) {
            _vm = vm as AsyncInitViewModel;
            // A switch that is already true takes the same path as the first constructor: eager,
            // with no switch kept.
            if (@switch.ReadonlyValue) {
                _vm?.LazyDependenciesDD.Add(this);
                _switch = null;
            } else {
                _vm?.LazyDependenciesDI.Add(this);
                _markedAsLazy = 1;
                AllDataServices.Instance.MarkAsLazy(dataService);
                // The handler runs when the computed copy of @switch changes and ignores the
                // change to false. On true it marks the service greedy, moves this collection from
                // the DI list to the DD list, and starts a refresh of the single data service,
                // reporting to the optional indicator.
                _switch = new(AutoCompute.Get<bool, bool>(@switch, (bool activate) => activate, new Property<bool>.OnChanged(() => {
                    if (!_switch!.Value) return;
                    MarkAsGreedy();
                    _vm?.LazyDependenciesDI.Remove(this);
                    _vm?.LazyDependenciesDD.Add(this);
                    AllDataServices.Instance.RefreshSetNoWait(new[] { dataService }, false, indicator);
                }))); 
            }
            _source = dataService.DataHook;
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }

        protected override void ProcessItemsCore(CancellationToken ct) { }
        protected override bool DirectDataHook => true;

        private void MarkAsGreedy() {
            // Exchange returns the previous value. With the field at 1, the first call sets it to
            // 0 and carries on; any later call sees 0 and returns early.
            if (Interlocked.Exchange(ref _markedAsLazy, 0) == 0) return;
            AllDataServices.Instance.MarkAsGreedy(DataService);
        }
    }

    /// <summary>
    /// The base gets no data service of its own, so the two sources are registered with
    /// AddDataSource. Their additional dependencies are forwarded as well.
    /// </summary>
    public class LogicObservableCollection<T, TMiddle, TIn1, TIn2> : ObservableCollectionBase<T, T, IProperty>
        where T : class where TIn1: class where TIn2 : class{

        private readonly ObservableCollectionBase<TIn1, TMiddle, IProperty> _a;
        private readonly ObservableCollectionBase<TIn2, TMiddle, IProperty> _b;
        private readonly Func<List<TMiddle>, List<TMiddle>, List<T>> _func;
        private readonly ObservableCollectionBase<T, T, IProperty>.Callback? _onRefresh;

        public LogicObservableCollection(IPropertyChanged vm,
            ObservableCollectionBase<TIn1, TMiddle, IProperty> a, ObservableCollectionBase<TIn2, TMiddle, IProperty> b,
            Func<List<TMiddle>, List<TMiddle>, List<T>> func,
            IProperty[]? ownerProperties = null, Func<T, IProperty>[]? itemProperties = null, ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null
            ) : base(null!, null, ownerProperties, itemProperties, vm) {
            (vm as AsyncInitViewModel)?.DependenciesDD.Add(this);
            AddDataSource(a);
            AddDataSource(b);
            _a = a;
            _b = b;
            _func = func;
            _onRefresh = onRefresh;
            foreach(var dep in a.AdditionalDependencies) AddDSDependency(dep);
            foreach(var dep  in b.AdditionalDependencies) AddDSDependency(dep);

            // The hook ignores the snapshot it receives and only signals a state change, so
            // ProcessItemsCore always reads the sources' current Result.
            _a.AddInternalHook(Hook);
            _b.AddInternalHook(Hook);
            Event.DirectExecuteNoWait();
        }

        private void Hook(IDataServiceDependentType<TMiddle> src, List<TMiddle> snapshot) => Event.NotifyStateChange();

        protected override void DisposeManaged() {
            // The hooks are removed before the base is disposed, so the sources stop notifying
            // this instance.
            _a.RemoveInternalHook(Hook);
            _b.RemoveInternalHook(Hook);
            base.DisposeManaged();
        }
        /// <summary>
        /// The sources are copied with ToList so the function gets lists of its own. Cancellation
        /// is checked after each stage. A cancellation after Sync leaves Result updated but skips
        /// the onRefresh callback.
        /// </summary>
        protected override void ProcessItemsCore(CancellationToken ct) {
            List<TMiddle> a = _a.Result.ToList();
            List<TMiddle> b = _b.Result.ToList();
            ct.ThrowIfCancellationRequested();

            List<T> result = _func(a, b);
            ct.ThrowIfCancellationRequested();

            SetupItemBindings(result);
            ct.ThrowIfCancellationRequested();

            Result.Sync(result);
            ct.ThrowIfCancellationRequested();

            _onRefresh?.Invoke(this, result);
        }

    }

    /// <summary>
    /// A variant whose intermediate item type is T itself.
    /// </summary>
    public sealed class LogicObservableCollection<T, TIn1, TIn2>(
        IPropertyChanged vm,
        ObservableCollectionBase<TIn1, T, IProperty> a,
        ObservableCollectionBase<TIn2, T, IProperty> b,
        Func<List<T>, List<T>, List<T>> func,
        IProperty[]? ownerProperties = null,
        Func<T, IProperty>[]? itemProperties = null,
        ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null) : LogicObservableCollection<T, T, TIn1, TIn2>(vm, a, b, func, ownerProperties, itemProperties, onRefresh)
        where T : class where TIn1 : class where TIn2 : class { }

    /// <summary>
    /// A variant where both sources and the result share the item type T.
    /// </summary>
    public sealed class LogicObservableCollection<T>(
        IPropertyChanged vm,
        ObservableCollectionBase<T, T, IProperty> a,
        ObservableCollectionBase<T, T, IProperty> b,
        Func<List<T>, List<T>, List<T>> func,
        IProperty[]? ownerProperties = null,
        Func<T, IProperty>[]? itemProperties = null,
        ObservableCollectionBase<T, T, IProperty>.Callback? onRefresh = null) : LogicObservableCollection<T, T, T, T>(vm, a, b, func, ownerProperties, itemProperties, onRefresh)
        where T : class { }
}
