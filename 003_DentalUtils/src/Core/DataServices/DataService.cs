/*
 * Keeps a keyed, UI-bound collection of records in step with a data source that subclasses supply
 * through RefreshImplAsync. Every refresh, clean, read, write, switch and check is wrapped in a
 * DataServiceDispatcher sync point, handed to the dispatcher and awaited by the caller, so the
 * collection is only touched inside those queued operations. Fetched records are merged into the
 * collection either differentially (per-item add, delete or sync) or through a whole-collection
 * sync. After a change, one response updates per-key object properties, runs subclass hooks,
 * notifies registered dependents, and then asks services that depend on this one to respond.
 * Loaded, Loading and Failure flags are mirrored into lazily created UI properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Portal;
using static Dental.Utils.Core.Async.AsyncTasks;

namespace Dental.Utils.Core.DataServices;

public abstract class DataService<TData, TKey>
    : PropertyChangedBase, IDataServiceType<TData>, IRefreshableDataService
    where TData : class
    where TKey : IEquatable<TKey>
{
    /// <summary>
    /// Extracts the identity of a record; merges, lookups and the object map all match records by
    /// this key.
    /// </summary>
    protected readonly Func<TData, TKey> Key;
    /// <summary>
    /// Merges a fresh record into an existing one and returns true if anything changed.
    /// </summary>
    private readonly Func<TData, TData, bool> _sync;
    private readonly Action _onChange;
    private bool _background = false;
    /// <summary>
    /// Net count of Activate minus Deactivate calls; the service counts as background whenever it
    /// is zero or below.
    /// </summary>
    private int _usages = 0;
    private readonly ObservableCollection<TData> _data = new();
    private readonly HashSet<IDataServiceDependent> _dependents = new();
    private readonly ReaderWriterLockSlim _dependentsLock = new();
    private readonly string _nameSuffix;
    private readonly DataServiceDispatcher _dispatcher;
    /// <summary>
    /// Counts refresh requests so that only every Multiplier-th request actually refreshes.
    /// </summary>
    private int _refreshCounter = 0;
    private bool _forcedRefresh = false;
    private readonly CollectionWatcher<TData> _cw;

    protected bool IntSensitive = true;

    protected abstract Task<(IReadOnlyCollection<TData>, DateTime)> RefreshImplAsync();

    protected virtual int Multiplier => 1;
    /// <summary>
    /// Sets the counter so the very next refresh request runs, e.g. with Multiplier 3 the counter
    /// becomes 2, the next call raises it to 3, which is not below 3.
    /// </summary>
    public void InvalidateMultiplier()
    {
        _refreshCounter = Multiplier - 1;
    }

    public readonly Lazy<UIPropertyS<bool>> Loaded;
    public readonly Lazy<UIPropertyS<bool>> Loading;
    public readonly Lazy<UIPropertyS<bool>> Failure;
    public readonly Property<bool> IsServerFailure;
    private bool _loaded = false;
    private bool _loading = false;
    private bool _failure = false;
    private bool _differentialMode = false;

    /// <summary>
    /// Per-key properties handed out by GetObjectMapNoWait; each change response resets them to the
    /// current record with that key, or null if none is left.
    /// </summary>
    private readonly Dictionary<TKey, Property<TData>> _objectMap = new();

    /// <summary>
    /// The TimeFrameData reference last loaded into the collection; a different reference triggers
    /// a reload of that base data.
    /// </summary>
    private List<TData> _usedTimeFrameData;

    protected DataService(
        Func<TData, TKey> key,
        Func<TData, TData, bool> sync,
        Action onChange,
        string nameSuffix = null)
    {
        // A null suffix becomes empty so it can be concatenated into log lines.
        _nameSuffix = nameSuffix ?? string.Empty;
        _dispatcher = new(
            CheckConditions,
            typeof(DataService<TData, TKey>),
            CheckIfObsolete,
            _nameSuffix);

        // Turns differential merging on only when TData implements IDifferential; see the
        // DifferentialMode setter.
        DifferentialMode = true;

        _cw = new CollectionWatcher<TData>(_data, null);

        Key = key;
        _sync = sync;
        _onChange = onChange;

        AllDataServices.Instance.Register(this);

        // The UI properties are built on first access and start from the current field value;
        // before that, SetStates and refreshes only update the backing fields.
        Loaded = new(() => new UIPropertyS<bool>(UID(nameof(Loaded)), new UIPropertyCA<bool>(null, _loaded, null, null)), true);
        Loading = new(() => new UIPropertyS<bool>(UID(nameof(Loading)), new UIPropertyCA<bool>(null, _loading, null, null)), true);
        Failure = new(() => new UIPropertyS<bool>(UID(nameof(Failure)), new UIPropertyCA<bool>(null, _failure, null, null)), true);
        IsServerFailure = new(new PropertyCA<bool>(null, false));

        // Leaves a new service reporting loaded and not loading before any refresh has run.
        SetStates(false);
    }

    public bool Background => _background;
    public bool Sensitive => IntSensitive;

    public void Activate()
    {
        // Background is recomputed from the new count, so it is false after this call only while
        // the count is positive.
        var k = Interlocked.Increment(ref _usages);
        _background = (k <= 0);
    }

    public void Deactivate()
    {
        var k = Interlocked.Decrement(ref _usages);
        _background = (k <= 0);
    }

    public Task CleanAsync()
    {
        async Task<bool> CleanCoreAsync()
        {
            UpdateTimeStampUTC = null;
            CleanAdditionalAttributes();
            await _data.UIClearAsync();
            TimeFrameData = null;
            _usedTimeFrameData = null;
            DataSnapshot<TData> emptySnapshot = new(this, new List<TData>());
            await ChangeResponseAsync(emptySnapshot);
            return true;
        }

        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.Cleaning,
            CleanCoreAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }

    Task IRefreshableDataService.RefreshAsync(bool force)
    {
        return ProtectedRefreshAsync(force);
    }
    protected Task ProtectedRefreshAsync(bool force)
    {
        // Refresh requests for services that AllDataServices reports as lazy are dropped without
        // effect.
        if (AllDataServices.Instance.CheckIfLazy(this))
            return Task.CompletedTask;

        _refreshCounter++;
        if (_refreshCounter < Multiplier)
            return Task.CompletedTask;
        _refreshCounter = 0;

        // Background services never force; a service that has never stored a timestamp always
        // forces, and this wins over the background rule.
        if (_background)
            force = false;
        if (!UpdateTimeStampUTC.HasValue)
            force = true;
        // Stored for the subclass to read once from RefreshImplAsync.
        ForcedRefresh = force;

        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            force
                ? DataServiceDispatcher.EOperation.ForcedRefreshing
                : DataServiceDispatcher.EOperation.Refreshing,
            RefreshCoreAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }
    /// <summary>
    /// Always queues a forced refresh, skipping the lazy check, the Multiplier counter and the
    /// background rule.
    /// </summary>
    protected Task ExecuteRefreshAsync()
    {
        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.ForcedRefreshing,
            RefreshCoreAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }
    /// <summary>
    /// Sentinel compared by reference: it stands for a refresh skipped because CheckConditions
    /// returned false, as opposed to fetched data.
    /// </summary>
    private static readonly IReadOnlyList<TData> StaticNoDataValue = new List<TData>(10);
    protected bool ForcedRefresh
    {
        // Read-once flag: returns the stored value and resets it, so a second read within the same
        // refresh yields false.
        get
        {
            var ret = _forcedRefresh;
            _forcedRefresh = false;
            return ret;
        }
        private set => _forcedRefresh = value;
    }
    private async Task<bool> RefreshCoreAsync()
    {
        SetStates(true);
        try
        {
            var changed = false;
            (IReadOnlyCollection<TData> Data, DateTime? UpdateTimeUTC) ret = (null, DateTime.MinValue);
            try
            {
                var (data, updateTimeUTC) = CheckConditions()
                    ? await RefreshImplAsync()
                    : ((IReadOnlyCollection<TData>)StaticNoDataValue, DateTime.MinValue);
                ret = (data, updateTimeUTC);
                // The timestamp is only stored for real fetched data, so a skipped refresh leaves
                // the service unstamped and a later request will force.
                if (ret.Data != null && StaticNoDataValue != ret.Data)
                {
                    UpdateTimeStampUTC = ret.UpdateTimeUTC;
                }

                if (StaticNoDataValue == ret.Data)
                    CleanAdditionalAttributes();
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            // Null data, from an exception or a null result, sets the failure flag and keeps the
            // current collection untouched.
            if (ret.Data == null)
            {
                _failure = true;
                RunningLog.Instance.WriteLine("{0}", GetType() + NameSuffix + "::UPDATE *** Failure! ***");
            }
            else
            {
                // Expandable and time-framed services keep their records alive, since those may
                // still be referenced elsewhere, so removed or superseded items are disposed only
                // for other services.
                var disposeRemoved = !(this is IExpandableManagedDataService) &&
                                     !(this is ITimeFramedManagedDataService);

                if (_differentialMode)
                {
                    await RunInUIAsync(() =>
                    {
                        EventStateDispatcher.Instance.StartUpdate(_data);
                        try
                        {
                            // A new time-frame list replaces the whole collection with that base
                            // data before the incoming records are merged on top.
                            if (TimeFrameData != _usedTimeFrameData)
                            {
                                _usedTimeFrameData = TimeFrameData;
                                _data.Clear();
                                if (_usedTimeFrameData != null)
                                {
                                    _data.UIAddRange(_usedTimeFrameData);
                                }
                            }
                            Dictionary<TKey, TData> map = new();
                            foreach (var d in _data)
                            {
                                // TryAdd keeps the first item when keys repeat, so later
                                // duplicates are never matched.
                                map.TryAdd(Key(d), d);
                            }
                            foreach (var n in ret.Data)
                            {
                                var nd = n as IDisposable;
                                var id = Key(n);
                                map.TryGetValue(id, out var o);
                                var od = o as IDisposable;
                                // A deletion marker removes the existing item, if any; an unknown
                                // key adds the new record; a known key merges it into the existing
                                // item and drops the new instance.
                                if ((n as IDifferential)?.IsDeleted() == true)
                                {
                                    _data.Remove(o);
                                    map.Remove(id);
                                    if (disposeRemoved)
                                    {
                                        nd?.Dispose();
                                        od?.Dispose();
                                    }
                                    changed = true;
                                }
                                else if (o == null)
                                {
                                    _data.Add(n);
                                    map.TryAdd(id, n);
                                    changed = true;
                                }
                                else
                                {
                                    // Merging keeps the existing object in the collection, so
                                    // bindings and object-map values stay on the same instance.
                                    changed |= _sync(n, o);
                                    if (disposeRemoved)
                                        nd?.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            EventStateDispatcher.Instance.FinishUpdate(_data);
                            // ReSharper disable once AccessToModifiedClosure
                            if (changed)
                            {
                                // Called inside the UI action so the change callback runs after
                                // the update batch is closed.
                                _onChange?.Invoke();
                            }
                        }
                    });
                }
                else
                {
                    // Only the first record is tested for IDifferential; if it qualifies, deletion
                    // markers are filtered out before the whole-collection sync.
                    if (ret.Data.Any() && ret.Data.First() is IDifferential)
                    {
                        ret.Data = ret.Data.Where(d => (d as IDifferential)?.IsDeleted() != true).ToList();
                    }
                    EventStateDispatcher.Instance.StartUpdate(_data);
                    try
                    {
                        if (TimeFrameData != _usedTimeFrameData)
                        {
                            _usedTimeFrameData = TimeFrameData;
                            await RunInUIAsync(() =>
                            {
                                _data.Clear();
                                if (_usedTimeFrameData != null)
                                {
                                    _data.UIAddRange(_usedTimeFrameData);
                                }
                            });
                        }

                        changed = await _data.SyncCollectionWithDataAsync(
                            ret.Data,
                            Key,
                            _sync,
                            _onChange,
                            keepDisposed: false,
                            disposeRemoved: disposeRemoved);
                    }
                    finally
                    {
                        EventStateDispatcher.Instance.FinishUpdate(_data);
                    }
                }
                _failure = false;
            }

            // The snapshot wraps the live collection after the merge.
            DataSnapshot<TData> snapshot = new(this, _data);
            if (Failure.IsValueCreated)
                Failure.Value.Set(_failure);
            // An unchanged refresh still updates the failure flag but skips object-map updates and
            // dependent notification.
            if (!changed) return true;
            await ChangeResponseAsync(snapshot);
            return true;
        }
        finally
        {
            // Runs even on exceptions so Loading never stays true after a refresh.
            SetStates(false);
        }
    }
    private void SetStates(bool loading)
    {
        // ReSharper disable once InconsistentlySynchronizedField
        _loaded = !loading;
        // Loaded is always the inverse of Loading.
        if (Loaded.IsValueCreated)
            Loaded.Value.Set(!loading);
        // ReSharper disable once InconsistentlySynchronizedField
        _loading = loading;
        if (Loading.IsValueCreated)
            Loading.Value.Set(loading);
    }
    /// <summary>
    /// Queues a read that wraps the collection, optionally filtered by condition, in a snapshot; a
    /// null wait result yields an empty snapshot instead.
    /// </summary>
    public async Task<DataSnapshot<TData>>
        PerformReadOperationAsync(Predicate<TData> condition = null)
    {
        var syncPoint = new DataServiceDispatcher.SyncPoint<DataSnapshot<TData>>(
            DataServiceDispatcher.EOperation.ReadOperation,
            () => Task.FromResult(new DataSnapshot<TData>(this,
                condition != null
                    ? _data.Where(i => condition(i))
                    : _data)));
        _dispatcher.Dispatch(syncPoint);
        return await syncPoint.WaitAsync() ?? new DataSnapshot<TData>(this, new List<TData>());
    }
    /// <summary>
    /// Queues a write that syncs the collection to the given records on the UI thread and then
    /// always runs the change response; null input does nothing.
    /// </summary>
    protected Task PerformSyncOperationAsync(IReadOnlyCollection<TData> data)
    {
        if (data == null)
            return Task.CompletedTask;
        SyncMethod syncMethod = null; syncMethod = () =>
        {
            _data.SyncCollectionWithData(
                data,
                Key,
                (a, b) => _sync(a, b), // ReSharper disable once AccessToModifiedClosure
                _onChange,
                keepDisposed: false,
                disposeRemoved: !(this is IExpandableManagedDataService) &&
                                !(this is ITimeFramedManagedDataService));
        };
        async Task<bool> SyncCoreAsync()
        {
            await RunInUIAsync(syncMethod);
            DataSnapshot<TData> snapshot = new(this, _data);
            await ChangeResponseAsync(snapshot);
            return true;
        }
        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.WriteOperation,
            SyncCoreAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }
    /// <summary>
    /// Runs the caller's action on the UI thread against the live collection, then runs the change
    /// response whether or not the action changed anything.
    /// </summary>
    public Task PerformWriteOperationAsync(
        Action<ObservableCollection<TData>> actionInUI)
    {
        async Task<bool> PerformInternalAsync()
        {
            SyncMethod performUpdate =  () => actionInUI(_data);
            await RunInUIAsync(performUpdate);

            DataSnapshot<TData> snapshot = new(this, _data);
            await ChangeResponseAsync(snapshot);
            return true;
        }
        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.WriteOperation,
            PerformInternalAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }
    /// <summary>
    /// Passes the live collection and a snapshot taken before the call; funcAsync is awaited
    /// without being moved to the UI thread, and its result is returned after the change response.
    /// </summary>
    public Task<T> PerformWriteOperationAsync<T>(
        Func<ObservableCollection<TData>, DataSnapshot<TData>, Task<T>> funcAsync)
    {
        var syncPoint = new DataServiceDispatcher.SyncPoint<T>(
            DataServiceDispatcher.EOperation.WriteOperation,
            async () =>
            {
                DataSnapshot<TData> original = new(this, _data);
                T ret = await funcAsync(_data, original);
                DataSnapshot<TData> snapshot = new(this, _data);
                await ChangeResponseAsync(snapshot);
                return ret;
            });
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }

    /// <summary>
    /// An async lambda passed to PerformWriteOperationAsync would otherwise bind to the Action
    /// overload as async void; these overloads capture such calls and the Obsolete error turns them
    /// into compile errors.
    /// </summary>
    [Obsolete("This method should not be used! If you see this, the caller must become synchronous UI code!", true)]
    // ReSharper disable once UnusedParameter.Global
    public Task PerformWriteOperationAsync(Func<ObservableCollection<TData>, Task> bad)
    {
        return Task.CompletedTask;
    }
    [Obsolete("This method must not be used! If you see this, the caller must become synchronous UI code!", true)]
    // ReSharper disable once UnusedTypeParameter
    // ReSharper disable once UnusedParameter.Global
    public Task PerformWriteOperationAsync<TBad>(Func<ObservableCollection<TData>, Task<TBad>> bad)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Completes with true once the dispatcher gets to this no-op check.
    /// </summary>
    public async Task<bool> IsReadyAsync()
    {
        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.CheckOperation,
            () => Task.FromResult(true));
        _dispatcher.Dispatch(syncPoint);
        return await syncPoint.WaitAsync();
    }

    public CollectionWatcher<TData> CW => _cw;

    public ObservableCollection<TData> DataHook => _data;

    /// <summary>
    /// Drops registrations and dependents and releases this service's own usage, then cleans and
    /// disposes the watcher on a background task without waiting for it.
    /// </summary>
    protected override void DisposeManaged()
    {
        AllDataServices.Instance.RemoveDependenciesOf(this);
        Deactivate();
        try
        {
            _dependentsLock.EnterWriteLock();
            _dependents.Clear();
        }
        finally
        {
            _dependentsLock.ExitWriteLock();
        }
        Task.Run(async () =>
        {
            await CleanAsync();
            _cw?.Dispose();
        });
        base.DisposeManaged();
    }

    /// <summary>
    /// Linear scan of the live collection outside the dispatcher, returning the first match or
    /// null.
    /// </summary>
    public TData Lookup(TKey id)
    {
        return _data.FirstOrDefault(i => id.Equals(Key(i)));
    }

    public DateTime? UpdateTimeStampUTC { get; protected set; }

    protected bool DifferentialMode
    {
        get => _differentialMode;
        set
        {
            // GetInterfaces includes interfaces inherited from base types, so any TData that
            // implements IDifferential qualifies; setting true on other types leaves the mode off.
            _differentialMode = value &&
                typeof(TData)
                    // ReSharper disable once PossibleUnintendedReferenceComparison
                    .GetInterfaces().Contains(typeof(IDifferential));
        }
    }

    private void ComputeClosures(DataSnapshot<TData> original)
    {
        Close(original);
    }
    protected virtual void Close(DataSnapshot<TData> original) { }
    protected virtual void CleanAdditionalAttributes() { }
    protected virtual bool CheckConditions() { return true; }

    /// <summary>
    /// The set ignores duplicates, so Activate runs once per distinct dependent and
    /// RemoveDependent's Deactivate balances it.
    /// </summary>
    public void AddDependent(IDataServiceDependent dependent)
    {
        bool added;
        try
        {
            _dependentsLock.EnterWriteLock();
            added = _dependents.Add(dependent);
        }
        finally
        {
            _dependentsLock.ExitWriteLock();
        }
        if (!added) return;
        Activate();
    }
    public void RemoveDependent(IDataServiceDependent dependent)
    {
        bool removed;
        try
        {
            _dependentsLock.EnterWriteLock();
            removed = _dependents.Remove(dependent);
        }
        finally
        {
            _dependentsLock.ExitWriteLock();
        }
        if (!removed) return;
        Deactivate();
    }
    private async Task CastChanges2DependentsAsync()
    {
        IDataServiceDependent[] dependents;
        try
        {
            _dependentsLock.EnterReadLock();
            // Dependents are copied under the read lock and notified outside it, so a dependent
            // may add or remove dependents without blocking.
            dependents = _dependents.ToArray();
        }
        finally
        {
            _dependentsLock.ExitReadLock();
        }

        foreach (var d in dependents)
        {
            try
            {
                // Each failure is logged and skipped so the remaining dependents are still
                // notified.
                await d.NotifyOnChangeAsync();
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        try
        {
            await OnCastChanges2DependentAsync();
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
    }

    protected virtual Task OnCastChanges2DependentAsync() => Task.CompletedTask;
    public virtual Task RespondToDependenciesAsync() => Task.CompletedTask;
    /// <summary>
    /// Order matters: object-map properties get the new records first, then this service's own
    /// dependency response, the Close hook, direct dependents, and finally services registered in
    /// AllDataServices as depending on this one.
    /// </summary>
    private async Task ChangeResponseAsync(DataSnapshot<TData> s)
    {
        Dictionary<Property<TData>, TData> replacements = new();
        lock (_objectMap)
        {
            // A key no longer present maps to null, which clears that property.
            foreach (var (key, value) in _objectMap)
                replacements.Add(value, s.Data.FirstOrDefault(d => Key(d).Equals(key)));
        }

        foreach (var (prop, value) in replacements)
        {
            prop.Set(value);
        }

        await RespondToDependenciesAsync();
        ComputeClosures(s);

        await CastChanges2DependentsAsync();

        var dependents = AllDataServices.Instance.GetDependentsOf(this);
        foreach (var c in dependents)
        {
            await c.RespondToDependenciesAsync();
        }
    }

    public bool WasInitialized => _dispatcher.WasInitialized;
    public virtual bool CheckIfObsolete() => false;
    public string NameSuffix => _nameSuffix;

    /// <summary>
    /// Returns at once; a new property starts empty and is filled by a queued read, so callers must
    /// observe it rather than read it immediately.
    /// </summary>
    public Property<TData> GetObjectMapNoWait(TKey key)
    {
        Property<TData> prop;
        lock (_objectMap)
        {
            if (_objectMap.ContainsKey(key))
                return _objectMap[key];
            prop = new();
            _objectMap.Add(key, prop);
        }
        var syncPoint = new DataServiceDispatcher.SyncPoint<int>(
            DataServiceDispatcher.EOperation.ReadOperation,
            () =>
            {
                prop.Set(_data.FirstOrDefault(d => Key(d).Equals(key)));
                return Task.FromResult(0);
            });
        _dispatcher.Dispatch(syncPoint);
        return prop;
    }

    protected List<TData> TimeFrameData { get; set; }

    /// <summary>
    /// Applies a changed TimeFrameData without fetching, queued as a forced refresh operation.
    /// </summary>
    protected Task ExecuteSwitchAsync()
    {
        var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(
            DataServiceDispatcher.EOperation.ForcedRefreshing,
            SwitchCoreAsync);
        _dispatcher.Dispatch(syncPoint);
        return syncPoint.WaitAsync();
    }

    private async Task<bool> SwitchCoreAsync()
    {
        SetStates(true);
        try
        {
            var changed = false;
            await RunInUIAsync(() =>
            {
                EventStateDispatcher.Instance.StartUpdate(_data);
                try
                {
                    if (TimeFrameData != _usedTimeFrameData)
                    {
                        _usedTimeFrameData = TimeFrameData;
                        _data.Clear();
                        if (_usedTimeFrameData != null)
                        {
                            _data.UIAddRange(_usedTimeFrameData);
                        }
                        // Only a new time-frame reference counts as a change, so setting the same
                        // list again triggers no change response.
                        changed = true;
                    }
                }
                finally
                {
                    EventStateDispatcher.Instance.FinishUpdate(_data);
                }
            });

            _failure = false;

            var snapshot = new DataSnapshot<TData>(this, _data);
            if (Failure.IsValueCreated)
                Failure.Value.Set(_failure);
            if (!changed) return true;
            await ChangeResponseAsync(snapshot);
            return true;
        }
        finally
        {
            SetStates(false);
        }
    }
}
