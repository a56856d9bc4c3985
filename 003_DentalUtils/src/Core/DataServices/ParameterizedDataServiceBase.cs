/*
 * Keeps one child data service per parameter value, creating each one on first request through
 * InitDataService and storing it under a reader/writer lock, then fans refresh, clean and
 * dependency work out to the children. Cleaning, forced refreshing and readiness checks are queued
 * on a dispatcher as sync points, and callers await the sync point. Broadcast acquirers bound here
 * are attached as dependents to every existing child and to each child created later, and are
 * detached from children removed by a clean. After a refresh or clean, registered dependents are
 * notified one at a time, with exceptions logged instead of rethrown. Per-parameter collection and
 * per-key property caches avoid repeated lookups and are emptied on clean.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;

namespace Dental.Utils.Core.DataServices {
    public abstract class ParameterizedDataServiceBase<TData,TKey,TParam,TService>: IDataService, IDisposable, IParameterizedDataServiceType<TData>, IParameterizedDataService, IRefreshableDataService
        where TData:class where TKey:IEquatable<TKey> where TService: DataService<TData,TKey>, ICodeDataService {
        protected readonly Func<TData,TKey> Key;
        protected readonly Action OnChange;
        protected readonly Func<TData, TData, bool> Sync;
        protected abstract TService InitDataService(TParam p);
        /// <summary>
        /// Last update time per parameter, guarded by locking on the dictionary itself rather than
        /// on _lock.
        /// </summary>
        private readonly Dictionary<TParam, DateTime> _updateTimeStampsUTC = new Dictionary<TParam, DateTime>();
        /// <summary>
        /// Child services keyed by parameter, read and written only while holding _lock.
        /// </summary>
        private readonly Dictionary<TParam, TService> _data= new Dictionary<TParam, TService>();
        private readonly DataServiceDispatcher _dispatcher;
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private bool _background = false;
        /// <summary>
        /// Net count of Activate minus Deactivate calls, from which _background is recomputed on
        /// every change.
        /// </summary>
        private int _usages = 0;
        protected bool IntSensitive = true;
        private readonly List<IDataServiceDependent> _dependents = new List<IDataServiceDependent>();
        private readonly AsyncReaderWriterLock _dependentsLock = new AsyncReaderWriterLock();
        /// <summary>
        /// Counts refresh requests so that only every Multiplier-th one gets through. With
        /// Multiplier 3, calls one and two raise the counter to 1 and 2 and return at once, and
        /// call three reaches 3, resets it to 0 and refreshes.
        /// </summary>
        private int _refreshCounter = 0;
        protected virtual int Multiplier => 1;
        /// <summary>
        /// Setting the counter to Multiplier - 1 makes the very next refresh request pass the
        /// threshold.
        /// </summary>
        public void InvalidateMultiplier() => _refreshCounter = Multiplier - 1;
        private readonly Dictionary<TParam, ObservableCollection<TData>> _collectionMap = new();

        private readonly Dictionary<TParam, Dictionary<TKey, Property<TData>>>
            _objectMapL1 = new();

        
        protected ParameterizedDataServiceBase(Func<TData,TKey> key, Func<TData,TData, bool> sync, Action onChange) {
            // Receives the sync points queued by CleanAsync, the refresh method and IsReadyAsync.
            _dispatcher = new DataServiceDispatcher(() => true, typeof(ParameterizedDataServiceBase<TData,TKey,TParam,TService>), null, null);
            Key = key;
            Sync = sync;
            OnChange = onChange;
            // Registers with the global registry. Dispose later removes this service's
            // dependencies there.
            AllDataServices.Instance.Register(this);
        }
		
        public bool Background => _background;
        public bool Sensitive => IntSensitive;

        public void Activate() {
            int u = Interlocked.Increment(ref _usages);
            // Background is true whenever no net usages remain, that is, when the count is zero or
            // negative.
            _background = u <= 0;
        }
        public void Deactivate() { 
            int u = Interlocked.Decrement(ref _usages);
            _background = u <= 0;
        }
        private readonly HashSet<DataAcquirer<TData>> _broadcasts = new HashSet<DataAcquirer<TData>>();

        public Task CleanAsync() {
            var sync = new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.Cleaning, CleanCoreAsync);
            _dispatcher.Dispatch(sync);
            return sync.WaitAsync();
        }
        /// <summary>
        /// The order matters. The CleanUp hook runs first. _data is then copied and emptied under
        /// the write lock, so later lookups create fresh children. Next the caches are cleared.
        /// Only then is each old child detached from the broadcasts, cleaned and disposed, and
        /// dependents are notified last.
        /// </summary>
        private async Task<bool> CleanCoreAsync() {
            CleanUp();
            TService[] todelete;
            try {
                _lock.EnterWriteLock();
                todelete = _data.Values.ToArray();
                _data.Clear();
            }finally  {
                _lock.ExitWriteLock();
            }
            lock (_updateTimeStampsUTC) {
                _updateTimeStampsUTC.Clear();
            }
            lock (_collectionMap) {
                _collectionMap.Clear();
            }
            lock (_objectMapL1) {
                _objectMapL1.Clear();
            }
            DataAcquirer<TData>[] broadcastscopy;
            lock (_broadcasts) {
                broadcastscopy = _broadcasts.ToArray();
            }

            // These awaits run after the write lock is released, because ReaderWriterLockSlim is
            // thread-affine and an await may resume on another thread.
            foreach (var t in todelete) {
                foreach(var b in broadcastscopy) t.RemoveDependent(b);
                await t.CleanAsync();
                t.Dispose();
            }
            await CastChanges2DependentsAsync();
            return true;
        }

        Task IRefreshableDataService.RefreshAsync(bool force) {
            _refreshCounter++;
            if (_refreshCounter < Multiplier) return Task.CompletedTask;
            _refreshCounter = 0;

            // With no active usages, a forced refresh is downgraded to a normal one.
            if (_background) force = false;
            var sync =
                new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.ForcedRefreshing,
                    ()=>RefreshCoreAsync(force));
            _dispatcher.Dispatch(sync);
            return sync.WaitAsync();
        }
        /// <summary>
        /// Cleaning starts here without being awaited, so Dispose returns before the children are
        /// gone.
        /// </summary>
        public void Dispose() {
            AllDataServices.Instance.RemoveDependenciesOf(this);
            Deactivate();
            CleanAsync().FireAndForget();
        }
        protected virtual bool CheckImpl(TParam p) => !CheckIfObsolete(p);
        protected virtual bool CheckIfObsolete(TParam p) => false;

        /// <summary>
        /// Returns a snapshot, so callers can iterate and await without holding the read lock.
        /// </summary>
        private TService[] GetDSs() {
            try {
                _lock.EnterReadLock();
                return _data.Values.ToArray();
            } finally {
                _lock.ExitReadLock();
            }
        }
        /// <summary>
        /// Refreshes, concurrently, every child that the registry does not report as lazy, then
        /// notifies this service's dependents once.
        /// </summary>
        private async Task<bool> RefreshCoreAsync(bool force) {
            await GetDSs().Where(ds=>!AllDataServices.Instance.CheckIfLazy(ds)).Select(ds=>ds.RefreshAsync(force)).WhenAllNonNull();
            await CastChanges2DependentsAsync();
            return true;
        }

        public async Task RespondToDependenciesAsync() {
            await GetDSs().Select(ds => ds.RespondToDependenciesAsync()).WhenAllNonNull();
        }

        /// <summary>
        /// The upgradeable read lock makes check-then-create atomic, because only one thread can
        /// hold it at a time, so two callers asking for the same p cannot both create a child.
        /// InitDataService runs while the write lock is held. The lock uses the default
        /// no-recursion policy, so an override must not call back into a method that takes _lock. A
        /// new child is linked to this parent, deregistered from the global registry and given
        /// every current broadcast as a dependent.
        /// </summary>
        public TService GetDataService(TParam p) {
            {
                try {
                    _lock.EnterUpgradeableReadLock();
                    if (_data.ContainsKey(p)) {
                        return _data[p];
                    } else {
                        try {
                            _lock.EnterWriteLock();
                            var r = InitDataService(p);
                            r.SetParentDataService(this);
                            AllDataServices.Instance.Deregister(r);
                            _data.Add(p, r);
                            DataAcquirer<TData>[] broadcastscopy;
                            lock (_broadcasts) {
                                broadcastscopy = _broadcasts.ToArray();
                            }

                            foreach(var b in broadcastscopy) r.AddDependent(b);
                            return r;
                        } finally {
                            _lock.ExitWriteLock();
                        }
                    }
                } finally {
                    _lock.ExitUpgradeableReadLock();
                }
            }
        }

        public bool IsDataServiceCreated(TParam p) {
            try {
                _lock.EnterReadLock();
                return _data.ContainsKey(p);
            }
            finally {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Matches children by reference equality.
        /// </summary>
        public bool IsParentOf(IDataService child) {
            try {
                _lock.EnterReadLock();
                return _data.Any((pair) => child == pair.Value);
            }
            finally {
                _lock.ExitReadLock();
            }
        }
		
        /// <summary>
        /// Each AddDependent also counts as a usage, so it must be paired with RemoveDependent to
        /// keep _usages and the background flag balanced.
        /// </summary>
        public void AddDependent(IDataServiceDependent dependent) {
            using (_dependentsLock.WriterLock()) {
                _dependents.Add(dependent);
            }
            Activate();
        }

        public void RemoveDependent(IDataServiceDependent dependent) {
            using (_dependentsLock.WriterLock()) {
                _dependents.Remove(dependent);
            }
            Deactivate();
        }

        /// <summary>
        /// Dependents are copied under the async reader lock and notified outside it, one after
        /// another. A dependent that throws is logged, and the remaining dependents are still
        /// notified.
        /// </summary>
        public async Task CastChanges2DependentsAsync() {
            IDataServiceDependent[] dependentsCopy;
            using(await _dependentsLock.ReaderLockAsync()) dependentsCopy = _dependents.ToArray();
            foreach (var d in dependentsCopy) {
                try {
                    await d.NotifyOnChangeAsync();
                } catch (Exception ex) { RunningLog.Instance.LogException(ex); }
            }
        }

        protected virtual void CleanUp() { }

        /// <summary>
        /// Resolves to true once the dispatcher has run a check operation that does nothing itself.
        /// </summary>
        public Task<bool> IsReadyAsync() {
            var op = new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.CheckOperation, () => Task.FromResult(true));
            _dispatcher.Dispatch(op);
            return op.WaitAsync();
        }
        public bool WasInitialized => false;

        /// <summary>
        /// Null means no time has been recorded for p since the last clean.
        /// </summary>
        protected virtual DateTime? GetTimeStamp(TParam p) {
            lock (_updateTimeStampsUTC) {
                return _updateTimeStampsUTC.ContainsKey(p) ? _updateTimeStampsUTC[p] : null;
            }
        }
        /// <summary>
        /// Inserts or overwrites the time for p.
        /// </summary>
        protected virtual void SetTimeStamp(TParam p, DateTime t) {
            lock (_updateTimeStampsUTC) {
                if (_updateTimeStampsUTC.ContainsKey(p)) {
                    _updateTimeStampsUTC[p] = t;
                } else {
                    _updateTimeStampsUTC.Add(p, t);
                }
            }
        }
        public bool CheckIfObsolete() => false;
        public string NameSuffix => "_ROOT";
        /// <summary>
        /// A second bind of the same acquirer is ignored. Children created later receive it in
        /// GetDataService.
        /// </summary>
        public void BindBroadcast(DataAcquirer<TData> o) {
            bool added;
            lock (_broadcasts) {
                added = _broadcasts.Add(o);
            }
            if (!added) return;
            foreach(var p in GetDSs()) p.AddDependent(o);
        }

        public void UnbindBroadcast(DataAcquirer<TData> o) {
            bool removed;
            lock (_broadcasts) {
                removed = _broadcasts.Remove(o);
            }
            if (!removed) return;
            foreach(var p in GetDSs()) p.RemoveDependent(o);
        }
        /// <summary>
        /// Concatenates every child's DataHook in dictionary order. Items present in more than one
        /// child appear more than once.
        /// </summary>
        public List<TData> CollectData() {
            var rez = new List<TData>();
            foreach (var ds in GetDSs()) {
                rez.AddRange(ds.DataHook);
            }
            return rez;
        }

        /// <summary>
        /// The first request for a key creates the child, caches its DataHook and starts an
        /// unforced refresh on the thread pool without awaiting it. The collection is therefore
        /// returned possibly empty and fills in later. Later requests return the cached collection
        /// and start no refresh.
        /// </summary>
        public ObservableCollection<TData> GetCollectionMapNoWait(TParam key) {
            TService ds;
            lock (_collectionMap) {
                if (_collectionMap.ContainsKey(key)) return _collectionMap[key];
                ds = GetDataService(key);
                _collectionMap.Add(key, ds.DataHook);
            }
            Task.Run(()=>ds.RefreshAsync(false));
            return ds.DataHook;
        }
        /// <summary>
        /// Two-level cache keyed first by parameter, then by key. A miss creates the child service
        /// if needed and stores the property it returns.
        /// </summary>
        public Property<TData> GetObjectMapNoWait(TParam param, TKey key) {
            Property<TData> rez;
            lock (_objectMapL1) {
                if (!_objectMapL1.ContainsKey(param)) _objectMapL1.Add(param, new());
                var menu = _objectMapL1[param];
                if (menu.ContainsKey(key)) return menu[key];
                rez = GetDataService(param).GetObjectMapNoWait(key);
                menu.Add(key, rez);
            }
            return rez;
        }

        public DateTime? UpdateTimeStampUTC => null;
    }
}
