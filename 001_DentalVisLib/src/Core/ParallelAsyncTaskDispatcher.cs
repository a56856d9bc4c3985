/*
 * Runs one background loop that takes dispatched tasks from a concurrent queue, starts each one
 * only when the state machine reports its conditions met, and keeps a set of running tasks for
 * progress and stop requests. Add feeds the queue and wakes the loop through _event. The loop
 * keeps tasks that have not started in a local list in arrival order, so a task that cannot start
 * yet blocks those behind it until a finishing task sets _event again. Thread-unsafe tasks run
 * inline on the loop, while others run on the thread pool; after a task ends, its objects are
 * reloaded into the target in the background.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.VisLib.Application3D;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Nito.AsyncEx;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Dental.VisLib.Core;

[Singleton]
public class ParallelAsyncTaskDispatcher : IDisposable
{
    /// <summary>
    /// Keeping the instance in a nested class with an explicit static constructor delays its
    /// creation until Instance is first read.
    /// </summary>
    private class Nested
    {
        static Nested() { }

        internal static readonly ParallelAsyncTaskDispatcher SingletonInstance = new ParallelAsyncTaskDispatcher();
    }
    public static ParallelAsyncTaskDispatcher Instance => Nested.SingletonInstance;


    /// <summary>
    /// Field initializers have already run here, so _tokenSource and the events exist when the loop
    /// starts; the loop then waits on _event.
    /// </summary>
    private ParallelAsyncTaskDispatcher()
    {
        _stateChanged = new(HasRunning, (state, _) => PATD2RelayCommand.Update(state)) { Delay = 1000 }; // set mode bit if something is running
        RestartThreadIfNecessary();
    }

    public D3DApp? Target { get => _target; set => _target = value; }

    /// <summary>
    /// The flag is set first so a loop woken by _event returns instead of processing, and
    /// _completed is set so pending WaitUntilCompletedAsync calls end; Add throws from then on.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;

        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;

        _task = null;

        _event?.Set();
        _completed?.Set();
        _runningTasksLock?.Dispose();
    }



    /// <summary>
    /// Completes once the loop finds nothing queued and nothing running; every Add resets it.
    /// Returns at once if nothing was ever added.
    /// </summary>
    public async Task WaitUntilCompletedAsync()
    {
        await _completed.WaitAsync();
    }

    /// <summary>
    /// Starts the loop at construction, or again after the loop ended through an exception, which
    /// clears _task.
    /// </summary>
    private void RestartThreadIfNecessary()
    {
        if (_task == null)
            _task = Task.Factory.StartNew(ExecuteQueueAsync, _tokenSource!.Token);
    }

    public void Add(DispatchedParallelTask task)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(ParallelAsyncTaskDispatcher));

        // Only consecutive additions are compared: if A and B share CancellationID "x", adding B
        // cancels A, but after A, C, B the previous task is C and A stays.
        var prev = Interlocked.Exchange(ref _lastQueuedTask, task);

        if (!string.IsNullOrEmpty(task.CancellationID) &&
            prev != null && string.Equals(task.CancellationID, prev.CancellationID))
        {
            prev.Cancel();
        }

        // Resetting before enqueueing means a waiter cannot see completion while this task is not
        // yet in the queue.
        _completed.Reset();
        _tasks.Enqueue(task);
        _event.Set();

        RestartThreadIfNecessary();
    }

    private async Task ExecuteQueueAsync()
    {
        try
        {
            // Tasks that could not start stay here across wake-ups, ahead of newly dequeued ones.
            List<DispatchedParallelTask> localQueue = [];
            HashSet<eDentalObject> missing = [];

            while (true)
            {
                await _event.WaitAsync();

                if (_disposed)
                    return;

                // Reset before draining, so an Add arriving after this point sets the event again
                // and is picked up on the next pass.
                _event.Reset();


                while (_tasks.TryDequeue(out var t))
                    localQueue.Add(t);

                if (!HasRunning() && localQueue.Count == 0)
                {
                    _lastQueuedTask = null;
                    _stateChanged.NotifyStateChange(); // notify since command validation can be done now
                    _completed.Set(); // so WaitUntilCompletedAsync() can exit and/or Reset() may be called
                    continue; // just wait until anything new coming in `Add'
                }

                // remove all tasks that are cancelled by any later task
                for (int it1 = 0; it1 < localQueue.Count; it1++)
                    for (int it2 = it1 + 1; it2 < localQueue.Count; it2++)
                        if (localQueue[it1].IsCancelledBy(localQueue[it2]))
                            break;


                // Only localQueue[0] is considered, so a later task never overtakes one that is
                // waiting.
                while (localQueue.Count > 0)
                {
                    DispatchedParallelTask task = localQueue[0];

                    if (!task.ReturnIfCancelled())
                    {
                        task.ExpandDynamicReferences();

                        // Taken before the condition check: if conditions fail while others run,
                        // the task stays at the head and is retried when a running task finishes
                        // and sets _event.
                        var hadRunning = HasRunning();

                        StateMachine.Instance.CheckConditions(task, out var success, missing);

                        if (success)
                        {
                            localQueue.RemoveAt(0);

                            // The await covers lock entry and, for thread-unsafe tasks, their
                            // whole execution; parallel tasks continue on the thread pool.
                            await DispatchAsync(task);
                            continue;
                        }

                        if (hadRunning)
                            break;

                        // With nothing running, a task that cannot start would wait forever; tasks
                        // with this flag are failed and the queue moves on.
                        if (task.FailIfCannotStart)
                        {
                            localQueue.RemoveAt(0);

                            task.SetException(null);
                            task.FailTask(new DivideByZeroException());
                            task.SetFinished();
                            task.SetFetch();
                            continue;
                        }
                    }
                    else
                    {
                        localQueue.RemoveAt(0);
                        continue;
                    }

                    // Nothing was running and the task may not fail quietly, so it is failed with
                    // exceptions enabled and the loop waits for the next wake-up; unlike the
                    // branch above, SetFetch is not called.
                    task.EnableException();

                    localQueue.RemoveAt(0);

                    task.SetException(null);
                    task.FailTask(new DivideByZeroException());
                    task.SetFinished();
                    break;
                }
            }
        }
        catch
        {
            // Clearing _task lets the next Add start a new loop.
            _task = null;
        }
    }

    /// <summary>
    /// Reloads objects the task used read-write, produced or listed in InputsC, minus anything
    /// deleted; objects known to the state machine that have a renderer reload through it, the rest
    /// are fetched in one batch. SetFetch runs on every path, including early returns and
    /// exceptions.
    /// </summary>
    private async Task FetchResultsAsync(DispatchedParallelTask task)
    {
        try
        {
            if (task.PreventFetching)
                return;

            var t = _target;
            if (t == null)
                return;

            IEnumerable<eDentalObject> toBeReplaced = task.InputsRW.Union(task.Outputs).Union(task.InputsC).Except(task.Deletes).Except(task.Deleted);

            // Thread-unsafe tasks with CancellationID UpdateFunctionalLinks also reload every
            // object they modified or created.
            if (task.ThreadUnsafe && "UpdateFunctionalLinks".Equals(task.CancellationID))
            {
                toBeReplaced = toBeReplaced.Union(task.ModifiedOrCreated);
            }


            List<eDentalObject> toFetch = [];

            foreach (var o in toBeReplaced)
            {
                if (o.ExistsInSm())
                {
                    if (t.GetRenderer<RendererBase>(o) is { } r)
                    {
                        await r.LoadObjectAsync();
                    }
                    else
                    {
                        toFetch.Add(o);
                    }
                }
            }

            if (toFetch.Any())
                await t.FetchObjectsAsync(toFetch);
        }
        finally
        {
            task.SetFetch();
        }
    }

    /// <summary>
    /// Builds a report of the missing resources and each waiting task's creation stack trace;
    /// without a debugger it logs the report, shows a message box and then ends the process with
    /// FailFast.
    /// </summary>
    private async Task StopScreenAsync(HashSet<eDentalObject> missing, List<DispatchedParallelTask> localQueue)
    {
        if (_target != null)
            D3DApp.AddPopup(Resources.GetString("Livelock_Warning"), 10000);

        StateMachine.Instance.EnumObjects();

        var m = string.Join(", ", missing.Select(e => e.FriendlyNameOf()));
        var t = localQueue.Aggregate(string.Empty, (s, e) => s + $"\r\nTask #{e.TaskID} was created here:\r\n{e.DebugStackTrace}");
        var debugMessage = $"{nameof(ParallelAsyncTaskDispatcher)} *** None of {localQueue.Count} tasks could have been started. Inspect if input conditions are specified correctly.\r\nMissing resources: {m}\r\nLive-locked tasks:{t}";

        // The exception is thrown and caught at once, so a debugger set to break on thrown
        // exceptions stops here while the process keeps running.
        if (Debugger.IsAttached)
        {
            try
            {
                throw new InvalidOperationException("DEBUG WHY TASKS CANNOT CONTINUE!");
            }
            catch { }
            return; // if this occurs at post-mortem or when attached, just ignore it
        }

        RunningLog.Instance.WriteLine(debugMessage);
        await MessageBox.ShowOkAsync(Resources.GetString("Livelock_WarningTitle"), Resources.GetString("Livelock_WarningText"));

        Environment.FailFast(debugMessage); // cannot throw exception since then this code will be cancelled also
    }



    /// <summary>
    /// _runningTasks is a plain HashSet that ReportProgress, TryToStop and HasRunning read from
    /// other threads, so every change takes the write lock.
    /// </summary>
    private void AddProgressReporting(DispatchedParallelTask task)
    {
        try
        {
            _runningTasksLock.EnterWriteLock();

            _runningTasks.Add(task);
        }
        finally
        {
            _runningTasksLock.ExitWriteLock();
        }
    }

    private void RemoveProgressReporting(DispatchedParallelTask task)
    {
        try
        {
            _runningTasksLock.EnterWriteLock();

            _runningTasks.Remove(task);
        }
        finally
        {
            _runningTasksLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Order: mode lock, running set, state-machine lock, notification; ExecuteTaskAsync releases
    /// these in reverse order.
    /// </summary>
    private async Task DispatchAsync(DispatchedParallelTask task)
    {
        await EnterModeLocksAsync(task);

        AddProgressReporting(task);

        StateMachine.Instance.Lock(task);

        _stateChanged.NotifyStateChange(); // notify to set the flag `hasRunning' mode bit

        if (task.ThreadUnsafe)
        {
            await ExecuteTaskAsync(task);
        }
        else
        {
#pragma warning disable CS4014
            Task.Run(() => ExecuteTaskAsync(task));
#pragma warning restore CS4014
        }
    }

    /// <summary>
    /// Exceptions from the task itself are stored on it rather than rethrown.
    /// </summary>
    private async Task ExecuteTaskAsync(DispatchedParallelTask task)
    {
        Exception? exception = null;
        try
        {
            await task.ExecuteTaskAsync();
        }
        catch (Exception ex)
        {
            exception = ex;
        }
        finally
        {
            task.Track(finish: false, forcePolling: true);
            task.SetException(exception);

            // A halt request turns a code cancellation into success, so results are still fetched:
            // CodeCancelled true with a halt requested, neither Incomplete nor Failed, gives fail
            // false.
            var fail1 = task.CodeCancelled;
            if (task.WasHaltRequested())
                fail1 = false;

            var fail2 = task.Incomplete || task.Failed;
            var fail = fail1 || fail2;

            StateMachine.Instance.Release(task);
            RemoveProgressReporting(task);

            LeaveModeLocks(task);

            task.SetFinished();
            // Wakes the loop so a head task waiting on the resources just released is checked
            // again.
            _event.Set();

            // Only real failures show the popup, and the previous one is removed first so a new
            // failure replaces it.
            if (fail2 && !MuteWarningsRegion.Muted)
            {
                D3DApp.RemovePopup(ref _warningPopupID);
                _warningPopupID = D3DApp.AddPopup(Resources.GetString("Message_TaskFailure"), 10000);
            }

            if (fail)
            {
                task.SetFetch();
            }
            else
            {
#pragma warning disable CS4014
                Task.Run(() => FetchResultsAsync(task));
#pragma warning restore CS4014
            }
        }
    }

    /// <summary>
    /// Waits until the dispatcher is idle so the state machine is not reset under a running task.
    /// </summary>
    public async Task ResetAsync()
    {
        await WaitUntilCompletedAsync();

        StateMachine.Instance.Reset();
    }

    /// <summary>
    /// Combines ProgressRegion's value with the slowest running task: pv is the start and pw the
    /// span, defaulting to 0 and 1 when null or NaN. Example: pv 0.2, pw 0.5 and task values 0.4
    /// and 0.8 give 0.2 + 0.5 × 0.4 = 0.4. If no running task reports a number, pv is returned as
    /// is, possibly null.
    /// </summary>
    public float? ReportProgress()
    {
        ProgressRegion.ReportProgress(out var pv, out var pw);

        try
        {
            _runningTasksLock.EnterReadLock();

            var indeterminateSet = _runningTasks.Select(t => t.TryGetProgress()).Where(p => !float.IsNaN(p)).ToList();
            if (indeterminateSet.Any())
            {
                var pv1 = pv ?? 0.0f;
                if (float.IsNaN(pv1))
                    pv1 = 0.0f;

                var pw1 = pw ?? 1.0f;
                if (float.IsNaN(pw1))
                    pw1 = 1.0f;

                return pv1 + pw1 * indeterminateSet.Min();
            }

            return pv;
        }
        finally
        {
            _runningTasksLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Only asks running tasks to stop; queued tasks are untouched and nothing is awaited.
    /// </summary>
    public void TryToStop()
    {
        try
        {
            _runningTasksLock.EnterReadLock();

            if (_runningTasks.Count == 0)
                return;

            foreach (var item in _runningTasks)
            {
                item.TryToStop();
            }
        }
        finally
        {
            _runningTasksLock.ExitReadLock();
        }
    }

    /// <summary>
    /// Thread-unsafe tasks wait until _multiModeLock is set; each parallel task resets it on entry
    /// and sets it in LeaveModeLocks, so an exclusive task waits while the event is reset by a
    /// parallel one.
    /// </summary>
    private async Task EnterModeLocksAsync(DispatchedParallelTask task)
    {
        if (task.ThreadUnsafe)
        {
            await _multiModeLock.WaitAsync();
        }
        else
        {
            _multiModeLock.Reset();
        }
    }

    private void LeaveModeLocks(DispatchedParallelTask task)
    {
        if (!task.ThreadUnsafe)
        {
            _multiModeLock.Set();
        }
    }

    private bool HasRunning()
    {
        try
        {
            _runningTasksLock.EnterReadLock();

            return _runningTasks.Any();
        }
        finally
        {
            _runningTasksLock.ExitReadLock();
        }
    }



    public const string WaitTaskName = "WAIT";
    public const string SmallWaitTaskName = "SMALLWAIT";
    public const string TinyWaitTaskName = "TINYWAIT";

    private int _warningPopupID = 0;

    private D3DApp? _target;
    private bool _disposed;

    /// <summary>
    /// Starts set, so the dispatcher counts as idle before anything is added.
    /// </summary>
    private readonly AsyncManualResetEvent _completed = new(set: true);
    /// <summary>
    /// Wakes the loop; set by Add, by each finished task and by Dispose.
    /// </summary>
    private readonly AsyncManualResetEvent _event = new();
    private readonly ConcurrentQueue<DispatchedParallelTask> _tasks = new();

    /// <summary>
    /// Null means the loop must be started again by the next Add.
    /// </summary>
    private Task? _task;
    /// <summary>
    /// Last task given to Add, compared for CancellationID; cleared when the loop goes idle.
    /// </summary>
    private DispatchedParallelTask? _lastQueuedTask;

    private CancellationTokenSource _tokenSource = new();

    private readonly ReaderWriterLockSlim _runningTasksLock = new();
    private readonly HashSet<DispatchedParallelTask> _runningTasks = [];

    private readonly AsyncMultiManualResetEvent _multiModeLock = new();

    private readonly LazyUICodeEvent<bool> _stateChanged;
}
