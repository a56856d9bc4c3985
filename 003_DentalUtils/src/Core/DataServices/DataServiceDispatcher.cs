/*
 * Runs the operations submitted to one data service one at a time on a single background loop, and
 * tracks whether that service holds loaded data. Dispatch queues an ISyncPoint, wakes the loop and
 * starts it when none is running. The loop moves queued items into its own scheduled queue and
 * takes them in order. Cleaning marks the data unloaded and refreshing marks it loaded, while
 * writes, reads and checks only execute on loaded data. A run of two or more adjacent reads and
 * checks executes concurrently, and each handled item is signalled from a finally block so its
 * waiters resume.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

namespace Dental.Utils.Core.DataServices;

public class DataServiceDispatcher
{
    /// <summary>
    /// Evaluated only for reads and writes that meet unloaded data; when it returns true the
    /// skipped operation is logged.
    /// </summary>
    private readonly Func<bool> _checkConditions;
    private readonly Type _dsType;
    /// <summary>
    /// Consulted each time a loop starts: true makes that loop begin in the INITIALIZED state.
    /// Defaults to a delegate returning false.
    /// </summary>
    private readonly Func<bool> _isObsolete;
    private readonly string? _nameSuffix;
    /// <summary>
    /// The running loop, or null when none runs; set and cleared only under _taskLock, and cleared
    /// only by the loop itself, so at most one loop exists.
    /// </summary>
    private Task? _task;
    private readonly object _taskLock = new();

    /// <summary>
    /// Name used in log lines: the full type name followed by the suffix, which is empty unless one
    /// was given.
    /// </summary>
    private string GetDSName()
    {
        return _dsType.FullName + _nameSuffix;
    }

    /// <summary>
    /// Items handed over by Dispatch from any thread; the loop drains them into its private
    /// scheduled queue.
    /// </summary>
    private readonly ConcurrentQueue<ISyncPoint> _queue = new();
    private readonly CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// Wakes the loop when Dispatch queues an item while the loop waits on an empty queue.
    /// </summary>
    private readonly AsyncManualResetEvent _event = new();

    public DataServiceDispatcher(Func<bool> checkConditions, Type dsType, Func<bool>? isObsolete = null, string? nameSuffix = null)
    {
        _checkConditions = checkConditions;
        _dsType = dsType;
        _isObsolete = isObsolete ?? (() => false);
        _nameSuffix = nameSuffix ?? string.Empty;
    }

    private const int UNINITIALIZED = 0;
    private const int INITIALIZED = 1;

    /// <summary>
    /// Mirrors the loop's state as stored at the start of each iteration, so it can lag while an
    /// operation runs, and reads false before any loop has started.
    /// </summary>
    public bool WasInitialized => _lastKnownState == INITIALIZED;

    private int _lastKnownState = UNINITIALIZED;

    /// <summary>
    /// Starts a loop only when none is registered; the same lock is taken again from the loop's
    /// finally block, which Monitor reentrancy allows.
    /// </summary>
    private void RestartThreadIfNecessary()
    {
        lock (_taskLock)
        {
            _task ??= Task.Factory.StartNew(ExecuteQueueAsync, _tokenSource.Token);
        }
    }

    public void Dispatch(ISyncPoint task)
    {
        DebugStackTrace();
        // Enqueue comes before Set so a woken loop always finds the item; the start check
        // afterwards covers the case where no loop runs.
        _queue.Enqueue(task);
        _event.Set();
        RestartThreadIfNecessary();
    }

    /// <summary>
    /// How the loop treats each operation: Cleaning and Refreshing execute only when they change
    /// the state, ForcedRefreshing always executes and marks the data loaded, Write, Read and Check
    /// need loaded data, and NoOperation always executes.
    /// </summary>
    public enum EOperation
    {
        Cleaning,
        Refreshing,
        ForcedRefreshing,
        WriteOperation,
        ReadOperation,
        CheckOperation,
        NoOperation,
    }

    private async Task ExecuteQueueAsync()
    {
        Queue<ISyncPoint> scheduled = new();
        // A freshly started loop derives its state from the obsolete delegate, so a loop restarted
        // after a failure does not carry over the previous state.
        var state = _isObsolete() ? INITIALIZED : UNINITIALIZED;
        List<ISyncPoint> promised = new();
       
        try
        {
            while (true)
            {
                _lastKnownState = state;
                // Reset happens before the queue is drained, so a Dispatch between the drain and
                // the wait leaves the event set and the wait returns at once instead of missing
                // the item.
                _event.Reset();

                while (true)
                {
                    while (_queue.TryDequeue(out var item))
                    {
                        scheduled.Enqueue(item);
                    }

                    if (scheduled.Count == 0)
                    {
                        await _event.WaitAsync();
                        continue;
                    }

                    break;
                }

                var task = scheduled.Dequeue();

                // Collects the taken read or check plus any reads or checks directly behind it;
                // the run stops at the first other operation, which keeps its place after them.
                if (task.Operation == EOperation.ReadOperation || task.Operation == EOperation.CheckOperation)
                {
                    promised.Add(task);
                    while (scheduled.TryPeek(out var item) && (item.Operation == EOperation.ReadOperation || item.Operation == EOperation.CheckOperation))
                    {
                        promised.Add(item);
                        scheduled.Dequeue();
                    }
                }

                // Example: scheduled Read, Check, Write gives a batch of two that runs
                // concurrently, then Write alone. A lone read or check falls through to the switch
                // instead.
                if (promised.Count > 1)
                {
                    // Captured once, so every item in the batch sees the same state; on unloaded
                    // data a check in the batch is skipped without logging.
                    var localState = state == INITIALIZED;
                    await promised.WhenAllOptimizedAsync(async pItem =>
                    {
                        try
                        {
                            if (localState)
                            {
                                await pItem.ExecuteAsync();
                            }
                            else if(pItem.Operation == EOperation.ReadOperation)
                            {
                                if (_checkConditions())
                                {
                                    RunningLog.Instance.WriteLine("{0} *** A read operation was executed on uninitialized data service with task {1}", GetDSName(), pItem.StackTrace);
                                }
                            }
                        }
                        finally
                        {
                            pItem.Signal();
                        }
                    });
                    promised.Clear();
                }
                else
                {
                    // Discards a lone collected read or check, which is the same item handled
                    // below as task.
                    promised.Clear();
                    try
                    {
                        // Cases whose condition fails match no branch and only signal the item,
                        // for example Cleaning when already unloaded or Refreshing when already
                        // loaded.
                        switch (task.Operation)
                        {
                            case EOperation.Cleaning when state != UNINITIALIZED:
                                await task.ExecuteAsync();
                                state = UNINITIALIZED;
                                break;
                            case EOperation.Refreshing when state != INITIALIZED:
                                await task.ExecuteAsync();
                                state = INITIALIZED;
                                break;
                            case EOperation.ForcedRefreshing:
                                await task.ExecuteAsync();
                                state = INITIALIZED;
                                break;
                            case EOperation.WriteOperation when state == INITIALIZED:
                            case EOperation.ReadOperation when state == INITIALIZED:
                                await task.ExecuteAsync();
                                break;
                            // Only reached on unloaded data, because loaded reads and writes
                            // matched the cases above; nothing executes and the skip is logged
                            // only when the conditions delegate returns true.
                            case EOperation.WriteOperation or EOperation.ReadOperation when _checkConditions():
                                RunningLog.Instance.WriteLine(
                                    task.Operation == EOperation.WriteOperation ? 
                                    "{0} *** A write operation was executed on uninitialized data service with task {1}" 
                                    : "{0} *** A read operation was executed on uninitialized data service with task {1}"
                                    ,GetDSName() , task.StackTrace);
                                break;
                            case EOperation.CheckOperation when state == INITIALIZED:
                                await task.ExecuteAsync();
                                break;
                            case EOperation.NoOperation:
                                await task.ExecuteAsync();
                                break;
                        }
                    }
                    finally
                    {
                        // Signals even when ExecuteAsync throws; the exception then leaves the
                        // loop and reaches the outer catch.
                        task.Signal();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // A failing operation ends this loop; the finally block below hands the remaining work
            // on.
            RunningLog.Instance.LogException(e);
        }
        finally
        {
            // Items already moved into the private queue would otherwise never be handled, so
            // their waiters are released without executing them.
            while (scheduled.TryDequeue(out var rest))
            {
                rest.Signal();
            }
            lock (_taskLock)
            {
                _task = null;
                // Items dispatched while this loop was ending saw _task still set and started
                // nothing, so a new loop is started for them here.
                if (!_queue.IsEmpty)
                {
                    RestartThreadIfNecessary();
                }
            }
        }
    }

    private void DebugStackTrace()
    {
    }
    
    public interface ISyncPoint
    {
        EOperation Operation { get; }
        void Signal();
        Task ExecuteAsync();
        string StackTrace { get; }
    }

    public interface ISyncPoint<T> : ISyncPoint
    {
        Task<T> WaitAsync();
    }

    /// <summary>
    /// Waiters block on a completion source until the dispatcher signals, then read the stored
    /// result.
    /// </summary>
    public class SyncPoint<T>(EOperation operation, Func<Task<T>> func) : ISyncPoint<T>
    {
        public EOperation Operation { get; } = operation;
        public T? Result { get; private set; }
        private readonly TaskCompletionSource<int> _event = new();

        public void Signal()
        {
            // TrySetResult makes repeated signals harmless.
            _event.TrySetResult(0);
        }

        /// <summary>
        /// Returns default when the operation was skipped or its function threw, because Result is
        /// only assigned after func completes.
        /// </summary>
        public async Task<T?> WaitAsync()
        {
            await _event.Task;
            return Result;
        }

        public async Task ExecuteAsync()
        {
            Result = await func();
        }

        /// <summary>
        /// Always empty for this class, so log lines carry no trace for it.
        /// </summary>
        public string StackTrace { get; } = string.Empty;
    }
}
