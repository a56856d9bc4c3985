/*
 * Keeps one shared registry of data services, a dependency graph between them, a set of services
 * marked lazy and a session counter. A refresh copies the chosen services into a list and wraps
 * the work in a SyncPoint that is handed to the dispatcher. Inside it, the graph splits the
 * services into layers. The services in one layer refresh concurrently, and the next layer starts
 * only after they all finish. Cleaning goes through the same dispatcher: it bumps the session ID
 * and cleans only services flagged Sensitive. The registry and the lazy set are each guarded by a
 * lock on the set itself.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.Win32;
using Nito.AsyncEx.Synchronous;
using Nito.Collections;
using System.Collections.Concurrent;
using static Dental.Utils.Core.DataServices.DataServiceDispatcher;

namespace Dental.Utils.Core.DataServices
{
    [Singleton]
    public class AllDataServices
    {
        /// <summary>
        /// The predicate passed here returns true unconditionally; every refresh and clean built in
        /// this class is dispatched through this instance.
        /// </summary>
        private readonly DataServiceDispatcher _dispatcher = new(() => true, typeof(AllDataServices));
        private readonly HashSet<IDataService> _services = new();
        /// <summary>
        /// The graph is given IsParentOfService so it can ask whether one service is a
        /// parameterized parent of another.
        /// </summary>
        private readonly DependencyGraph<IDataService> _dependencyGraph = new(IsParentOfService);

        /// <summary>
        /// Incremented by each CleanAsync and read by GetSessionID without a lock.
        /// </summary>
        private int _sessionID = 0;

        /// <summary>
        /// Membership here is only stored and queried; the refresh code never reads it.
        /// </summary>
        private readonly HashSet<IDataService> _lazy = new();

        private AllDataServices()
        {
        }

        private static bool IsParentOfService(IDataService parent, IDataService child)
        {
            // Only a parameterized service can be a parent; any other service yields false.
            return parent is IParameterizedDataService paramService && paramService.IsParentOf(child);
        }

        public bool CheckDependency(IDataService dependent, IDataService dependency)
        {
            return _dependencyGraph.CheckDependency(dependent, dependency);
        }

        public void AddDependency(IDataService dependent, IDataService dependency)
        {
            _dependencyGraph.AddDependency(dependent, dependency);
        }

        public void RemoveDependency(IDataService dependent, IDataService dependency)
        {
            _dependencyGraph.RemoveDependency(dependent, dependency);
        }

        public void RemoveDependenciesOf(IDataService o)
        {
            _dependencyGraph.RemoveDependenciesOf(o);
        }

        public IDataService[] GetDependentsOf(IDataService item)
        {
            return _dependencyGraph.GetDependentsOf(item);
        }

        public void Register(IDataService service)
        {
            // The same lock guards the snapshots taken in RefreshAllAsync and CleanAsync, so adds
            // and removes never race those copies.
            lock (_services)
            {
                _services.Add(service);
            }
        }

        public void Deregister(IDataService service)
        {
            lock (_services)
            {
                _services.Remove(service);
            }
        }

        public async Task RefreshAllAsync(bool force, bool repeater = false)
        {
            IDataService[] dss;
            lock (_services)
            {
                // The refresh runs on this fixed array, so services registered or deregistered
                // while it runs do not affect it.
                dss = _services.ToArray();
            }
            await RefreshSetAsync(dss, force, repeater: repeater);
        }

        public Task RefreshDSsAsync(bool force, params IDataService[] dss)
        {
            return RefreshSetAsync(dss, force);
        }

        public Task RefreshDSsAsync(bool force, IList<IDataService> dss)
        {
            return RefreshSetAsync(dss, force);
        }

        public async Task RefreshSetAsync(IEnumerable<IDataService> dss, bool force = false, ISyncPropertyByType<bool>? indicator = null, bool repeater = false)
        {
            // The input is enumerated exactly once; an empty set returns at once and nothing is
            // dispatched.
            var data = dss.ToList();
            if (data.Count == 0)
                return;
            await InternalRefreshSet(data, force, indicator, repeater).WaitAsync();
        }

        public void RefreshSetNoWait(IEnumerable<IDataService> dss, bool force = false, ISyncPropertyByType<bool>? indicator = null)
        {
            List<IDataService> data = dss.ToList();
            if (data.Count == 0)
                return;

            // The SyncPoint is dropped, so the caller cannot await it; per-service errors still go
            // to the running log.
            InternalRefreshSet(data, force, indicator, false);
        }

        private DataServiceDispatcher.SyncPoint<bool> InternalRefreshSet(List<IDataService> dss, bool force, ISyncPropertyByType<bool>? indicator, bool repeater)
        {
            var syncPoint =
                new DataServiceDispatcher.SyncPoint<bool>(EOperation.NoOperation, async () =>
                {
                    // The indicator is set before the graph is built and cleared in the finally
                    // block, so it resets even if BuildGraph or a layer throws.
                    indicator?.Set(true, false);
                    try
                    {
                        IDataService[][] layers = _dependencyGraph.BuildGraph(dss, true);
                        // Layers run in the order BuildGraph returns them; a layer waits for every
                        // task of the layer before it.
                        foreach (IDataService[] layer in layers)
                        {
                            async Task Inner(IDataService ds)
                            {
                                try
                                {
                                    // Services that are not refreshable are skipped without error.
                                    if (ds is IRefreshableDataService rds)
                                    {
                                        // Repeater refreshes skip InvalidateMultiplier; all other
                                        // refreshes call it before RefreshAsync.
                                        if (!repeater) { rds.InvalidateMultiplier(); }
                                        await rds.RefreshAsync(force);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures are caught per service, so one failing service does
                                    // not cancel its siblings or the later layers.
                                    RunningLog.Instance.LogException(ex);
                                }
                            }
                            await Task.WhenAll(layer.Select(Inner));
                        }
                    }
                    finally
                    {
                        indicator?.Set(false, false);
                    }

                    return true;
                });


            _dispatcher.Dispatch(syncPoint);
            return syncPoint;
        }

        public async Task CleanAsync()
        {
            var syncPoint = new DataServiceDispatcher.SyncPoint<bool>(EOperation.NoOperation,
           async () =>
           {
               // The increment comes before any cleaning, so GetSessionID already shows the new
               // session while the clean is still running.
               Interlocked.Increment(ref _sessionID);
               IDataService[] dss;
               lock (_services)
               {
                   dss = _services.Where(s => s.Sensitive).ToArray();
               }
               // Sensitive services are cleaned one at a time; a failure is logged and the loop
               // continues.
               foreach (var ds in dss)
               {
                   try
                   {
                       await ds.CleanAsync();
                   }
                   catch (Exception ex)
                   {
                       RunningLog.Instance.LogException(ex);
                   }
               }
               return true;
           });

            _dispatcher.Dispatch(syncPoint);
            await syncPoint.WaitAsync();
        }
        /// <summary>
        /// The constructor is private, so this property holds the only instance.
        /// </summary>
        public static AllDataServices Instance { get; } = new();

        public void MarkAsLazy(IDataService service)
        {
            lock (_lazy)
            {
                _lazy.Add(service);
            }
        }

        public void MarkAsGreedy(IDataService service)
        {
            lock (_lazy)
            {
                _lazy.Remove(service);
            }
        }

        public bool CheckIfLazy(IDataService service)
        {
            lock (_lazy)
            {
                return _lazy.Contains(service);
            }
        }

        public int GetSessionID()
        {
            return _sessionID;
        }
    }
}
