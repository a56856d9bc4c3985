/*
 * Represents one unit of work that is handed to ParallelAsyncTaskDispatcher from its own
 * constructor. It declares the objects it reads, reads and writes, and creates. When
 * ExecuteTaskAsync is called, it runs a cancellation prologue, opens core change tracking and
 * invokes the task's delegate. The delegate reports core failures through FailTaskIf, which marks
 * the task incomplete, and records outputs and destructions. Awaiters return only after both
 * SetFinished and SetFetch, and then read Succeeded or SucceededEx. Cancellation flags are shared
 * between threads under _cancelLock.
 */
using System.Text;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Core;

public class DispatchedParallelTask : IDispatchedParallelTask
{
    /// <summary>
    /// Delays in milliseconds that ExecutionPrologue waits before its second cancellation check.
    /// The delay is picked by the text of the cancellation ID.
    /// </summary>
    public const int StandardCancellationTimeout = 3000;
    public const int SmallCancellationTimeout = 200;
    public const int TinyCancellationTimeout = 50;

    /// <summary>
    /// Counter shared by all instances and incremented atomically, so TaskID values start at 1 and
    /// never repeat.
    /// </summary>
    private static int _taskCounter;

    private readonly List<eDentalObject> _deletes = [];
    private readonly List<eDentalObject> _doNotSaves = [];
    private readonly List<eDentalObject> _doSaves = [];
    private readonly List<eDentalObject> _fixes = [];
    private readonly object _cancelLock = new();
    /// <summary>
    /// Completed by SetFetch. EpilogueAsync waits on it, so awaiters of an unfinished task return
    /// only after both SetFinished and SetFetch.
    /// </summary>
    private readonly TaskCompletionSource<int> _fetchLock = new();
    private readonly bool _threadUnsafe;
    private readonly List<eDentalObject> _unfixes = [];
    private readonly List<eDentalObject> _inputsC = [];
    private readonly List<eDentalObject> _inputsRW = [];
    private readonly List<eDentalObject> _inputsR = [];
    private readonly StringBuilder _log = new();
    /// <summary>
    /// Completed by SetFinished. Because TrySetResult is used, repeated calls do nothing.
    /// </summary>
    protected readonly TaskCompletionSource<int> CompletionEvent = new();
    protected readonly object FinishLock = new();
    /// <summary>
    /// Objects reported changed by core tracking, kept apart from _deleted by Track and
    /// SafeDestroyObject.
    /// </summary>
    private readonly HashSet<eDentalObject> _modifiedOrCreated = [];
    private readonly HashSet<eDentalObject> _deleted = [];
    private readonly List<eDentalObject> _outputs = [];
    public readonly List<Tuple<eDentalObject, StateMachine.RuntimeInformation>> RuntimeInformation = [];
    public readonly List<Tuple<eDentalObject, string>> SourceInformation = [];

    public bool TriggerDoNotSaveUpdates = true;
    public bool TriggerFixUpdates = true;
    public bool UseStandardTracing = true;

    public readonly string FamilyLock;

    private readonly Execute? _innerTask;
    private readonly ExecuteAsync? _innerTaskAsync;
    private readonly int _taskID;
    private bool _failed;
    private bool _incomplete;
    private Exception? _innerException;
    private readonly string? _cancellationID;
    private readonly string? _stackTrace;
    protected bool Finished;

    private bool _codeCancellationRequested;
    private bool _codeCancelled;

    private bool _enableException;
    /// <summary>
    /// Managed thread that opened the current tracking session. It is null before the first Track
    /// call and after Track(finish: true).
    /// </summary>
    private int? _threadID;

    /// <summary>
    /// Identifies the open core change-tracking session that Track closes to collect changed
    /// objects.
    /// </summary>
    private ulong _coreTrackingID;

    public static bool DebugTracking;

    /// <summary>
    /// Counter consumed and reset by WasHaltRequested.
    /// </summary>
    private int _halted;
    private int _stopRequested;
    private ulong _coreCancellationID;
    private eStatus _lastStatus;

    protected DispatchedParallelTask(IEnumerable<eDentalObject>? inputsR,
        IEnumerable<eDentalObject>? inputsRW,
        IEnumerable<eDentalObject>? inputsC,
        bool threadUnsafe,
        string? cancellationID = null,
        bool failIfCannotStart = false,
        string? familyLock = null) // some stuff to ensure consistency
    {
        FamilyLock = familyLock;
        FailIfCannotStart = failIfCannotStart;
        _stackTrace = ShrunkStackTrace();
        _cancellationID = cancellationID;

        _taskID = Interlocked.Increment(ref _taskCounter);

        // Inputs are deduplicated with priority create over read-write over read. An object listed
        // as created is dropped from the other two lists, and one listed read-write is dropped
        // from read. Null objects are skipped.
        if (inputsC != null)
        {
            // Throws before any input is stored, so a cancellable task cannot declare objects it
            // creates.
            if (!string.IsNullOrEmpty(_cancellationID)) throw new ArgumentException("Cancellable tasks should not create objects!");
            foreach (var o in inputsC)
                if (!o.IsNull())
                    _inputsC.Add(o);
        }

        if (inputsRW != null)
        {
            foreach (var o in inputsRW)
                if (!o.IsNull() && !_inputsC.Contains(o))
                    _inputsRW.Add(o);
        }

        if (inputsR != null)
        {
            foreach (var o in inputsR)
                if (!o.IsNull() && !_inputsC.Contains(o) && !_inputsRW.Contains(o))
                    _inputsR.Add(o);
        }

        _threadUnsafe = threadUnsafe;
    }

    public static string
        ShrunkStackTrace()
    {
        return string.Empty;
    }

    // Normal Tasks 
    public DispatchedParallelTask(Execute? innerTask,
        IEnumerable<eDentalObject>? inputsR = null,
        IEnumerable<eDentalObject>? inputsRW = null,
        IEnumerable<eDentalObject>? inputsC = null,
        bool threadUnsafe = false,
        string? cancellationID = null,
        bool failIfCannotStart = false,
        string? familyLock = null) : this(inputsR, inputsRW,
        inputsC, threadUnsafe, cancellationID,
        failIfCannotStart, familyLock)
    {
        // The task is queued before the constructor returns, so settings the caller applies
        // afterwards (EnableException, PreventFetching, the trigger flags) land on an already
        // queued task.
        _innerTask = innerTask;

        // Queue this task to arbiter's queue
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    // Await tasks (Those can return immediately when the awaitee returns immediately)
    public DispatchedParallelTask(ExecuteAsync? innerTaskAsync,
        IEnumerable<eDentalObject>? inputsR = null,
        IEnumerable<eDentalObject>? inputsRW = null,
        IEnumerable<eDentalObject>? inputsC = null,
        bool threadUnsafe = false,
        string? cancellationID = null,
        bool failIfCannotStart = false,
        string? familyLock = null) : this(inputsR, inputsRW,
        inputsC, threadUnsafe, cancellationID,
        failIfCannotStart, familyLock)
    {
        _innerTaskAsync = innerTaskAsync;

        // Queue this task to arbiter's queue
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    /// <summary>
    /// Releases awaiters blocked in EpilogueAsync. Calling it again has no effect.
    /// </summary>
    public void SetFetch()
    {
        _fetchLock.TrySetResult(0);
    }

    public IReadOnlyList<eDentalObject> InputsR => _inputsR;

    public bool ThreadUnsafe => _threadUnsafe;

    public int TaskID => _taskID;
    public IReadOnlyList<eDentalObject> InputsRW => _inputsRW;

    public IReadOnlyList<eDentalObject> Outputs => _outputs;

    /// <summary>
    /// Outputs and Deletes are kept apart: adding an output removes it from Deletes, and
    /// SafeDestroyObject does the reverse.
    /// </summary>
    public void AddOutput(eDentalObject o)
    {
        if (o.IsNull()) return;

        _outputs.Add(o);
        _deletes.Remove(o);
    }

    /// <summary>
    /// Returns true when the core destroy failed, and the task is then incomplete. On success the
    /// object moves from the modified set to Deleted and Deletes and leaves Outputs.
    /// </summary>
    public bool SafeDestroyObject(eDentalObject o)
    {
        if (FailTaskIf(Core3D_WinRT.API.destroy((ulong)o), "destroy", o)) return true;
        _modifiedOrCreated.Remove(o);
        _deleted.Add(o);
        _outputs.Remove(o);
        _deletes.Add(o);
        return false;
    }

    public bool Failed => _failed;

    public bool Incomplete => _incomplete;

    public bool Succeeded
    {
        get
        {
            lock (FinishLock)
            {
                // Reading this before SetFinished throws. SucceededEx below skips that check and
                // also counts code cancellation as not succeeded.
                if (!Finished) throw new Exception("DispatchedParallelTask" + " *** Task " + _taskID + " should be awaited first:\r\n" + DebugStackTrace);
                return !_incomplete && !_failed;
            }
        }
    }

    public bool SucceededEx => !_incomplete && !_failed && !_codeCancelled;

    public bool FailIfCannotStart { get; }

    public List<eDentalObject> Deletes => _deletes;

    public IReadOnlyList<eDentalObject> InputsC => _inputsC;

    [Obsolete("THE C# WORLD IS PUT IN DANGER BY C++ CODERS!")]
    public bool MB_HACK_AMAZING { get; set; } = false;

    public bool PreventFetching { get; set; }

    public bool CodeCancelled
    {
        get
        {
            lock (_cancelLock)
            {
                return _codeCancelled;
            }
        }
    }

    public string? CancellationID => _cancellationID;

    public string? DebugStackTrace => _stackTrace;

    public void SetException(Exception? exc)
    {
        // Passing null clears the failure flag as well as the stored exception.
        _failed = exc != null;
        _innerException = exc;
    }


    /// <summary>
    /// Each public constructor sets only one delegate: the async one is awaited first, then the
    /// sync one runs. A true prologue result means the task was cancelled, and neither runs.
    /// </summary>
    internal virtual async Task ExecuteTaskAsync()
    {
        if (await ExecutionPrologue()) return;
        await (_innerTaskAsync?.Invoke(this)).AwaitIfNonNull();
        _innerTask?.Invoke(this);
    }

    protected async Task<bool> ExecutionPrologue()
    {
        if (!string.IsNullOrEmpty(_cancellationID))
        {
            if (ReturnIfCancelled()) return true;
            // TINYWAIT and SMALLWAIT are tested before WAIT because both contain it. For example,
            // "ReloadSMALLWAIT" waits 200 ms and "ReloadWAIT" waits 3000 ms. The check after the
            // delay sees cancellations requested during it.
            if (_cancellationID.Contains("TINYWAIT"))
            {
                await Task.Delay(TinyCancellationTimeout);
                if (ReturnIfCancelled()) return true;
            }
            else if (_cancellationID.Contains("SMALLWAIT"))
            {
                await Task.Delay(SmallCancellationTimeout);
                if (ReturnIfCancelled()) return true;
            }
            else if (_cancellationID.Contains("WAIT"))
            {
                await Task.Delay(StandardCancellationTimeout);
                if (ReturnIfCancelled()) return true;
            }
        }

        // Change tracking is opened only when the task will actually run its delegate.
        Track();
        return false;
    }

    /// <summary>
    /// Messages are joined with CRLF. Any message marks the task incomplete, which Succeeded,
    /// ReturnIfFailed and CastException read.
    /// </summary>
    public void SignalIncomplete(string message)
    {
        lock (_log)
        {
            if (_log.Length != 0) _log.Append("\r\n");
            _log.Append(message);
            _incomplete = true;
        }
    }

    public void AddToLog(string message)
    {
    }

    /// <summary>
    /// Clears the incomplete state and its log but leaves the _failed flag set by SetException as
    /// it is.
    /// </summary>
    public void Recover()
    {
        lock (_log)
        {
            _log.Clear();
            _incomplete = false;
        }
    }

    /// <summary>
    /// Reports only the incomplete flag, not a failure recorded through SetException.
    /// </summary>
    public bool ReturnIfFailed()
    {
        lock (_log)
        {
            return _incomplete;
        }
    }

    public void PrintDebugInfo()
    {
        lock (_log)
        {
            // Placeholders are {0} task ID, {1} log and {2} creation stack trace. For the failed
            // line, {1} is the exception.
            if (_incomplete) RunningLog.Instance.WriteLine("DispatchedParallelTask *** Task #{0} (incomplete)@\r\n{2}\r\n reports the following:\r\n{1}", _taskID, _log, _stackTrace);
            else if (_log.Length > 0) RunningLog.Instance.WriteLine("DispatchedParallelTask *** Task #{0} (completed)@\r\n{2}\r\n reports the following:\r\n{1}", _taskID, _log, _stackTrace);
            if (_failed) RunningLog.Instance.WriteLine("DispatchedParallelTask *** Task #{0} (failed)@\r\n{2}\r\n reports the following:\r\n{1}", _taskID, _innerException!, _stackTrace);
        }
    }

    public static DispatchedParallelTask GetFailedTask()
    {
        // Both helpers build ordinary tasks, so they are queued with the dispatcher like any
        // other. The failed one marks itself incomplete through FailTask when its delegate runs.
        return new DispatchedParallelTask(t => t.FailTask(new Exception("Generic Failed Task")), null, null, null);
    }
    public static DispatchedParallelTask GetCompletedTask()
    {
        return new DispatchedParallelTask(_ => { }, null, null, null);
    }

    public void SetFinished()
    {
        lock (FinishLock)
        {
            Finished = true;
        }

        // Finished is already set here, so callers arriving after this point take the fast path in
        // WaitUntilFinished.
        CompletionEvent.TrySetResult(0);
    }

    public async Task WaitUntilFinished()
    {
        // When already finished, this returns without EpilogueAsync, so neither the fetch wait nor
        // CastException runs on that path.
        lock (FinishLock)
            if (Finished)
                return;

        // ConfigureAwait(false) lets the epilogue continue on a thread-pool thread.
        await CompletionEvent.Task.ConfigureAwait(false);
        await EpilogueAsync();
    }

    protected async Task EpilogueAsync()
    {
        // Checked before blocking on the fetch signal and again after it, so a failure recorded
        // while waiting still throws.
        CastException();
        await _fetchLock.Task;
        CastException();
    }

    public async Task<bool> WaitUntilFinishedAndReportStatus(string? message = null)
    {
        await WaitUntilFinished();
        // Succeeded does not throw here, because CompletionEvent is only completed after
        // SetFinished has set Finished.
        if (!Succeeded && !string.IsNullOrWhiteSpace(message)) RunningLog.Instance.WriteLine(message);
        // causes no harm
        return Succeeded;
    }

    public async Task<bool> WaitUntilFinishedAndReportStatusEx(string? message = null)
    {
        await WaitUntilFinished();
        // In this variant, a task cancelled by code counts as not succeeded.
        if (!SucceededEx && !string.IsNullOrWhiteSpace(message)) RunningLog.Instance.WriteLine(message);
        // causes no harm
        return SucceededEx;
    }

    public delegate void Execute(DispatchedParallelTask task);

    public delegate Task ExecuteAsync(DispatchedParallelTask task);

    public void Cancel()
    {
        // Only records the request. The task sees it when its prologue or its delegate calls
        // ReturnIfCancelled.
        if (string.IsNullOrEmpty(_cancellationID)) throw new InvalidOperationException("Cannot cancel non-cancellable task!");
        lock (_cancelLock)
        {
            _codeCancellationRequested = true;
        }
    }

    /// <summary>
    /// Turns a pending request into the cancelled state. Tasks without a cancellation ID always get
    /// false.
    /// </summary>
    public bool ReturnIfCancelled()
    {
        if (string.IsNullOrEmpty(_cancellationID))
            return false;
        lock (_cancelLock)
        {
            if (_codeCancellationRequested)
            {
                _codeCancelled = true;
                return true;
            }
        }

        return false;
    }

    // Returns true if the canceling was successful
    public bool IsCancelledBy(DispatchedParallelTask t)
    {
        // This task is cancelled when t carries the same cancellation ID, compared
        // case-insensitively, so "scan" matches "SCAN". A task never cancels itself, and tasks
        // without an ID are never cancelled this way.
        if (ReferenceEquals(this, t)) return false;
        if (string.IsNullOrEmpty(_cancellationID)) return false;
        if (!string.Equals(_cancellationID, t._cancellationID, StringComparison.OrdinalIgnoreCase)) return false;
        lock (_cancelLock)
        {
            _codeCancellationRequested = true;
            _codeCancelled = true; //convenience, it does no harm to declare it cancelled
        }

        return true;
    }

    public HashSet<eDentalObject> ModifiedOrCreated => _modifiedOrCreated;
    public HashSet<eDentalObject> Deleted => _deleted;
    public List<eDentalObject> DoNotSaves => _doNotSaves;
    public List<eDentalObject> DoSaves => _doSaves;

    public List<eDentalObject> Fixes => _fixes;
    public List<eDentalObject> Unfixes => _unfixes;
    public float? Progress { get; set; }

    public void Track(
        bool finish = false,
        bool forcePolling = false // polling vs standard; polling reduces dependency building overhead; can cause many problems ...
    )
    {
        // The first call only opens a session. Later calls on the same thread do nothing unless
        // DebugTracking, forcePolling or finish is set. A call from another thread, or any forced
        // call, closes the open session. Its changed objects go into ModifiedOrCreated and are
        // removed from Deleted, and a new session opens unless finish is set.
        var id = Environment.CurrentManagedThreadId;
        var oldID = _threadID;
        // finish clears the thread, so the next Track call opens a session without trying to close
        // one.
        _threadID = !finish ? id : null;

        if (oldID != id || DebugTracking || forcePolling || finish)
        {
            if (oldID.HasValue)
            {
                try
                {
                    var changes = MB_HACK_AMAZING
                        ? []
                        : Core3D_WinRT.API.endTrackChangedObjects(_coreTrackingID);

                    if (changes != null)
                    {
                        foreach (var change in changes)
                        {
                            var o = change.Cast();
                            _modifiedOrCreated.Add(o);
                            _deleted.Remove(o);
                        }
                    }
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    RunningLog.Instance.WriteLine("Cannot track changes for task {0}!", _taskID);
                }

                // Zeroed so TryToStop and TryGetProgress ignore the closed session until a new one
                // is opened.
                _coreCancellationID = 0;
            }


            if (!finish)
            {
                try
                {
                    _coreTrackingID = MB_HACK_AMAZING ? 0 : Core3D_WinRT.API.beginTrackChangedObjects();
                    _coreCancellationID = Core3D_WinRT.API.getThreadId();
                }
                catch (Exception e)
                {
                    RunningLog.Instance.LogException(e);
                    RunningLog.Instance.WriteLine("Cannot track changes for task {0}!", _taskID);
                }
            }
        }
    }

    public void TryToStop()
    {
        // With no open session, nothing is recorded, not even the code cancellation request.
        var id = _coreCancellationID;
        if (id == 0) return;
        _ = Interlocked.Increment(ref _stopRequested);
        _ = Interlocked.Increment(ref _halted);
        lock (_cancelLock)
        {
            _codeCancellationRequested = true;
        }

        Core3D_WinRT.API.tryStopProcess(id);
    }

    //WAIT! THIS IS NOT WAIT! IT IS TryGet!
    public float TryGetProgress()
    {
        // With Progress 0.4 and a core result of -1 the answer is 0.4. With Progress 1.5 (out of
        // range), NaN is the fallback. With no session, the fallback is returned directly.
        var progress = Progress is >= 0 and <= 1 ? Progress.Value : float.NaN;
        var id = _coreCancellationID;
        if (id == 0) return progress;
        var result = Core3D_WinRT.API.tryGetProgress(id);
        if (result < 0) result = float.NaN;
        if (float.IsNaN(result)) result = progress;
        return result;
    }

    public bool WasHaltRequested()
    {
        // The exchange reads and resets in one step, so several TryToStop calls before one check
        // report a single true.
        return Interlocked.Exchange(ref _halted, 0) != 0;
    }

    public eStatus LastStatus => _lastStatus;

    public void FailTask(Exception e)
    {
        SignalIncomplete(e.ToString());
        RunningLog.Instance.LogException(e, ShrunkStackTrace());
    }

    private bool FailTaskIfCore(eStatus s, string message, out string log)
    {
        // Tracking is refreshed before the core log is fetched, so changes made by the reported
        // call are collected. A "destroy" message forces polling.
        _lastStatus = s;
        log = string.Empty;
        TrackChanges(message);
        if (Core3D_WinRT.API.getLog(out log) != eStatus.Success) log = "Acquisition of log failed.";

        // HandleExit decides first. Only statuses it leaves undecided (null) reach HandleIssues,
        // which fails the task.
        var exit = HandleExit(s);
        return exit ?? HandleIssues(s);
    }

    public bool FailTaskIf(eStatus s,
        string message)
    {
        // A true result means the task is now incomplete and the caller should stop. False means
        // carry on.
        if (!FailTaskIfCore(s, message, out var log))
        {
            if (!string.IsNullOrWhiteSpace(log))
                AddToLog($"{message} issued a warning due to {s}\r\n>>>{log}\r\n<<<");

            return false;
        }

        SignalIncomplete($"{message} failed due to {s}\r\n>>>{log}\r\n<<<");
        return true;
    }

    public bool FailTaskIf(eStatus s,
        string message,
        eDentalObject o)
    {
        if (!FailTaskIfCore(s, message, out var log))
        {
            if (!string.IsNullOrWhiteSpace(log))
                AddToLog($"{message} issued a warning at {o.FriendlyNameOf()} due to {s}\r\n>>>{log}\r\n<<<");

            return false;
        }

        SignalIncomplete($"{message} failed at {o.FriendlyNameOf()} due to {s}\r\n>>>{log}\r\n<<<");
        return true;
    }

    public bool FailTaskIf(eStatus s,
        string message,
        ulong u)
    {
        return FailTaskIf(s, message, u.Cast());
    }

    private void TrackChanges(string message)
    {
        var dest = message.Equals("destroy");
        Track(forcePolling: dest); // polling during destructions; maximal
    }

    private bool? HandleExit(eStatus s)
    {
        switch (s)
        {
            // Success, Failure and any status with the Error flag do not fail the task, so
            // FailTaskIf(eStatus.Failure, ...) returns false. An interrupted-process warning marks
            // the task code-cancelled and fails it.
            case eStatus.Success:
                return false;
            case eStatus.General_InterruptedProc_Warning:
                lock (_cancelLock)
                {
                    _codeCancelled = true;
                }

                return true;
            case eStatus.Failure:
                return false;
        }

        if (s.HasFlag(eStatus.Error)) return false;
        return null;
    }

    private bool HandleIssues(eStatus s)
    {
        // Any other status fails the task.
        return true;
    }

    public void ExpandDynamicReferences()
    {
        // One scratch set serves both calls, and Expand clears it whenever it added anything.
        var expansion = new HashSet<eDentalObject>();
        Expand(_inputsR, expansion);
        Expand(_inputsRW, expansion);
    }

    private static void Expand(List<eDentalObject> target,
        HashSet<eDentalObject> expansion)
    {
        // Appends each non-null polyline from GetPolylineOf that is not already in the list.
        // Polylines appended in this pass are not themselves expanded.
        foreach (var p in target)
        {
            var d = p.GetPolylineOf();
            if (!d.IsNull())
                expansion.Add(d);
        }

        if (!expansion.Any()) return;
        expansion.ExceptWith(target);
        target.AddRange(expansion);
        expansion.Clear();
    }

    /// <summary>
    /// After this call, WaitUntilFinished throws for failed or incomplete tasks, unless it takes
    /// the already-finished fast path.
    /// </summary>
    public void EnableException()
    {
        _enableException = true;
    }

    protected void CastException()
    {
        // Throws only for a failed or incomplete task after EnableException has been called, both
        // before and after the fetch wait.
        if (_enableException && (_failed || _incomplete)) throw new Exception("The execution of the task failed!");
    }
}
