/*
 * Runs queued work items one after another on a single background loop and reports progress while
 * doing so. AddInternal puts items on a concurrent queue and signals an event. ExecuteQueueAsync
 * then moves them into a local deque and hands each one to the subclass's ExecuteTask. A newer
 * item with the same name supersedes older ones, and names that carry a wait marker are delayed,
 * so a burst of them collapses into the last one. Prologue/action/epilogue triples are expanded in
 * place, and a depth counter decides which prologues and epilogues actually run. StopAsync drops
 * queued work through a flag that the loop checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;
using Nito.Collections;

// ReSharper disable AssignNullToNotNullAttribute
#pragma warning disable CS8032 // Instanzen automatisierter Bestandteile der Analyse können nicht geladen werden.

namespace Dental.Utils.Core.Dispatching
{
    public abstract class TaskDispatcherBase<T> : IDisposable
    {
        /// <summary>
        /// Marker lookups and removals in task names use exact ordinal matching, with no culture or
        /// case folding.
        /// </summary>
        private const StringComparison Comparer = StringComparison.Ordinal;

        /// <summary>
        /// Delay lengths in milliseconds that the wait markers below give a task before it runs.
        /// </summary>
        private const int StandardCancellationTimeout = 3000;
        private const int SmallCancellationTimeout = 200;
        private const int TinyCancellationTimeout = 50;

        public bool Log { get; set; }

        /// <summary>
        /// Appending one of these markers to a task name gives that task a delay (3000, 200 or 50
        /// ms); the constructor of DispatchedTask strips the marker again.
        /// </summary>
        public const string WaitTaskName = "##wait##NO_ONE_WILL_MATCH_THIS STRING";
        public const string SmallWaitTaskName = "##smallwait##NO_ONE_WILL_MATCH_THIS STRING";
        public const string TinyWaitTaskName = "##tinywait##NO_ONE_WILL_MATCH_THIS STRING";
        protected const string CleanupTaskName = "##cleanup##NO_ONE_WILL_MATCH_THIS STRING";
        private int _taskId;
        /// <summary>
        /// Set while nothing is queued or running; WaitUntilCompletedAsync and StopAsync wait on
        /// it. It starts set, so waiting on a fresh dispatcher returns at once.
        /// </summary>
        private readonly AsyncManualResetEvent _completed = new AsyncManualResetEvent(true);
        /// <summary>
        /// Wakes the loop when work is queued or the dispatcher is disposed.
        /// </summary>
        private readonly AsyncManualResetEvent _event = new AsyncManualResetEvent();
        private bool _disposed;
        private readonly ConcurrentQueue<DispatchedTask> _pending = new ConcurrentQueue<DispatchedTask>();
        /// <summary>
        /// Latest execution code handed out per task name; only the task holding the current code
        /// counts as the last instance of that name.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _execution = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Cancellation sources for named tasks that are currently in their delay; queuing a task
        /// with the same name cancels the source and ends the delay early.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _breakers = new ConcurrentDictionary<string, CancellationTokenSource>();
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// True in the async flow of the loop and in everything it awaits, so AddImpl can tell when
        /// it is called from inside a running task.
        /// </summary>
        private readonly AsyncLocal<bool> _insideExecutionThread = new AsyncLocal<bool>();
        /// <summary>
        /// True while a plain task runs between a prologue and its epilogue; nested triples started
        /// from such a task skip their own prologue and epilogue.
        /// </summary>
        private readonly AsyncLocal<bool> _inSafeSection = new AsyncLocal<bool>();
        /// <summary>
        /// Set to 1 by StopAsync and swapped back to 0 by the loop, so each stop request is
        /// consumed exactly once.
        /// </summary>
        private int _clearFlag;

        /// <summary>
        /// Counts of queued and finished items, used for Progress; both are reset to zero once the
        /// local work list runs empty.
        /// </summary>
        private int _in;
        private int _out;
        private Task _task;
        public Property<float?> Progress;
        public Property<bool> Runs;

        protected TaskDispatcherBase(Property<float?>.OnChangedEx progressCallback = null)
        {
            Progress = new Property<float?>(new PropertyCA<float?>(progressCallback));
            Runs = new Property<bool>(new PropertyCA<bool>());
            RestartThreadIfNecessary();
        }

        /// <summary>
        /// Marks the dispatcher disposed and cancels its token. It sets both events so that the
        /// waiting loop wakes, sees the flag and exits, and so that completion waiters are
        /// released.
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
        }


        private void UpdateProgress()
        {
            // Adding zero is used as an atomic read of the counters.
            var i = Interlocked.Add(ref _in, 0);
            var o = Interlocked.Add(ref _out, 0);
            var empty = i == o;
            Runs.Set(!empty);
            if (empty)
            {
                Progress.Set(null);
                return;
            }

            // Example: 4 items queued and 1 finished gives 0.25. When the counters are reset
            // between the two reads, _in can be 0 with _out nonzero, and the result is infinite,
            // which the next check turns into null.
            var f = 1f * o / i;
            if (float.IsNaN(f) || float.IsInfinity(f))
            {
                Progress.Set(null);
                return;
            }

            Progress.Set(f);
        }

        public async Task WaitUntilCompletedAsync()
        {
            await _completed.WaitAsync();
        }

        /// <summary>
        /// Starts the loop only when no loop task is recorded; the constructor, the exception
        /// handler and every AddInternal call come through here.
        /// </summary>
        private void RestartThreadIfNecessary()
        {
            if (_task == null)
            {
                _task = Task.Factory.StartNew<Task>(ExecuteQueueAsync, _tokenSource.Token);
            }
        }


        /// <summary>
        /// Main loop. In each round it drains the pending queue into the deque, handles a stop
        /// request, and either waits for work or processes exactly one item from the front.
        /// </summary>
        private async Task ExecuteQueueAsync()
        {
            _insideExecutionThread.Value = true;
            var work = new Deque<DispatchedTask>();
            var depth = 0;
            try
            {
                while (true)
                {
                    if (_disposed)
                    {
                        break;
                    }

                    // Reset before draining, so that a Set coming from an AddInternal during or
                    // after the drain still wakes the later wait.
                    _event.Reset();
                    var matchingPair = false;
                    while (_pending.TryDequeue(out var t))
                    {
                        work.AddToBack(t);
                    }


                    // StopAsync sets the flag before queuing its cleanup task, so that task is
                    // drained here and dropped with the rest; waiters are released but none of the
                    // dropped jobs run. The epilogue of a group whose prologue already ran is kept.
                    var isCleanup = Interlocked.Exchange(ref _clearFlag, 0) == 1;
                    if (isCleanup)
                    {
                        var kept = new Deque<DispatchedTask>();
                        while (work.Count > 0)
                        {
                            var t2 = work.RemoveFromFront();
                            if (t2.IsEpilogue && depth > kept.Count)
                            {
                                kept.AddToBack(t2);
                                continue;
                            }

                            t2.SetFinished();
                        }

                        while (kept.Count > 0)
                        {
                            work.AddToBack(kept.RemoveFromFront());
                        }
                    }

                    // Nothing is left to run, so the counters and Progress are reset and waiters
                    // of WaitUntilCompletedAsync are released.
                    if (work.Count == 0)
                    {
                        Interlocked.Exchange(ref _in, 0);
                        Interlocked.Exchange(ref _out, 0);
                        UpdateProgress();
                        _completed.Set();
                        if (_disposed)
                        {
                            break;
                        }

                        // Reset and then recheck the queue: an item queued before this point is
                        // caught by the check, and one queued afterwards sets the event again, so
                        // no wake-up is lost.
                        _event.Reset();
                        if (!_pending.IsEmpty)
                        {
                            _completed.Reset();
                            continue;
                        }

                        if (Log)
                        {
                            RunningLog.Instance.WriteLine("{0} *** 1:Waiting for tasks", nameof(TaskDispatcherBase<T>));
                        }

                        await _event.WaitAsync();
                        if (Log)
                        {
                            RunningLog.Instance.WriteLine("{0} *** 1:Received tasks", nameof(TaskDispatcherBase<T>));
                        }

                        continue;
                    }

                    if (work.Count == 0)
                    {
                        continue;
                    }

                    // When an epilogue is directly followed by an expanded prologue, it is marked
                    // as a matching pair, and the epilogue is then not executed.
                    var t3 = work.RemoveFromFront();
                    matchingPair = false;
                    if (t3.IsEpilogue)
                    {
                        var t4 = work.FirstOrDefault();
                        if (t4 != null && t4.IsPrologue)
                        {
                            matchingPair = true;
                        }
                    }

                    // Delays only a task that is still the newest with its name. A named task
                    // registers a breaker, so a later add with that name ends the wait early; the
                    // check below then sees the task has been superseded.
                    if (t3.Delay != null && t3.CheckIfLastInstanceOf())
                    {
                        var name = t3.Name;
                        if (!string.IsNullOrEmpty(name))
                        {
                            using var c = new CancellationTokenSource();
                            _breakers.TryAdd(name, c);
                            try
                            {
                                await Task.Delay(t3.Delay.Value, c.Token);
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            _breakers.TryRemove(name, out _);
                            c.Cancel();
                        }
                        else
                        {
                            await Task.Delay(t3.Delay.Value);
                        }
                    }

                    // A superseded task, one for which a newer task with the same name was
                    // created, is finished without running and still counts as done. Example:
                    // three tasks named "save" get codes 1, 2 and 3, so only the third runs.
                    if (!t3.CheckIfLastInstanceOf())
                    {
                        t3.SetFinished();
                        Interlocked.Increment(ref _out);
                        UpdateProgress();
                        continue;
                    }

                    if (t3 == null)
                    {
                        continue;
                    }

                    // Cleared for an expanded triple, because its waiter is completed through the
                    // epilogue, which shares the triple's completion source.
                    var setFinished = true;
                    try
                    {
                        if (Log)
                        {
                            RunningLog.Instance.WriteLine("{0} *** 2:Started task", nameof(TaskDispatcherBase<T>));
                        }

                        // wenn Task3 (oder multi) dann gleich epilogue vor Action und prologue vor Epilogue in Queue packen
                        if (t3 is DispatchedTask3 t4)
                        {
                            // The three parts are pushed to the front in reverse order so that
                            // they run as prologue, action, epilogue before any other queued work;
                            // _in grows by 3 to cover them.
                            setFinished = false;
                            work.AddToFront(DispatchedTask.GetEpilogue(t4));
                            work.AddToFront(DispatchedTask.GetAction(t4));
                            work.AddToFront(DispatchedTask.GetPrologue(t4));
                            Interlocked.Add(ref _in, 3);
                            UpdateProgress();
                        }
                        else
                        {
                            // The depth counter counts open prologues. Only the outermost prologue
                            // runs, and an epilogue runs only when the depth drops back to 0 and
                            // no adjacent prologue follows; the counters are changed even when
                            // nothing runs.
                            if (t3.IsPrologue && ++depth == 1)
                            {
                                await ExecuteTask(t3);
                            }
                            else if (t3.IsEpilogue && --depth == 0 && !matchingPair)
                            {
                                await ExecuteTask(t3);
                            }
                            else if (!t3.IsPrologue && !t3.IsEpilogue)
                            {
                                // Tells nested triples added from this task that a prologue is
                                // already active.
                                _inSafeSection.Value = depth > 0;
                                await ExecuteTask(t3);
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when ExecuteTask throws, so the waiters of the item are
                        // released before the exception leaves the loop.
                        if (setFinished)
                        {
                            t3.SetFinished();
                        }

                        if (Log)
                        {
                            RunningLog.Instance.WriteLine("{0} *** 2:Finished task", nameof(TaskDispatcherBase<T>));
                        }

                        Interlocked.Increment(ref _out);
                        UpdateProgress();
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception leaves the loop. Work still in the local list is dropped and its
                // waiters are released; the exception is logged and a new loop is started.
                while (work.Count > 0) work.RemoveFromFront().SetFinished();
                RunningLog.Instance.LogException(x);
                _task = null;
                RestartThreadIfNecessary();
            }
        }


        /// <summary>
        /// When true, awaited additions made from inside a running task run directly on the thread
        /// pool instead of being queued behind the task that is waiting for them.
        /// </summary>
        protected virtual bool CanDeadlock => false;

        /// <summary>
        /// Queues without waiting; this path never takes the direct-run route, even when
        /// CanDeadlock is true.
        /// </summary>
        public void Add(TaskCall computation, string name = null)
        {
            AddImpl(computation, name, false, false);
        }

        /// <summary>
        /// Returns once the task has finished or has been dropped, whether by supersession, a stop
        /// request or an exception.
        /// </summary>
        public async Task<DispatchedTask> AddAndWaitUntilFinishedAsync(TaskCall computation, string name = null)
        {
            var t = AddImpl(computation, name, true, true);
            await t.WaitUntilCompletedAsync();
            return t;
        }


        /// <summary>
        /// Queues the task. However, if awaiting it could block the loop, because the caller runs
        /// inside the loop and CanDeadlock is set, it runs the task at once on the thread pool and
        /// logs its exceptions.
        /// </summary>
        private DispatchedTask AddImpl(TaskCall computation, string name, bool awaitable, bool preventDeadlock)
        {
            var t = new DispatchedTask(this, computation, name, awaitable);
            if (CanDeadlock & preventDeadlock)
            {
                if (_insideExecutionThread.Value)
                {
                    // erhöht die Stackdepth -> KANN zu Deadlock führen 
                    Task.Run(async () =>
                    {
                        try
                        {
                            await ExecuteTask(t);
                        }
                        catch (Exception ex)
                        {
                            RunningLog.Instance.LogException(ex);
                        }
                        finally
                        {
                            t.SetFinished();
                        }
                    });
                }
                else
                {
                    AddInternal(t);
                }
            }
            else
            {
                AddInternal(t);
            }
            return t;
        }

        public void Add(TaskCall prologue, TaskCall action, TaskCall epilogue)
        {
            AddImpl(prologue, action, epilogue, false);
        }

        public async Task<DispatchedTask3> AddAndWaitUntilFinishedAsync(TaskCall prologue, TaskCall action, TaskCall epilogue)
        {
            var t = AddImpl(prologue, action, epilogue, true);
            await t.WaitUntilCompletedAsync();
            return t;
        }

        private DispatchedTask3 AddImpl(TaskCall prologue, TaskCall action, TaskCall epilogue, bool preventDeadlock)
        {
            var t = new DispatchedTask3(this, prologue, action, epilogue);
            if (CanDeadlock & preventDeadlock)
            {
                if (_insideExecutionThread.Value)
                {
                    // erhöht die Stackdepth -> KANN zu Deadlock führen 
                    Task.Run(async () =>
                    {
                        var p = DispatchedTask.GetPrologue(t);
                        var a = DispatchedTask.GetAction(t);
                        var e = DispatchedTask.GetEpilogue(t);
                        // Inside a plain task of an active group, the prologue and epilogue of the
                        // outer group already apply, so only the action is run here.
                        var needPrologueEpilogue = !_inSafeSection.Value;
                        try
                        {
                            /* 
                             * WICHTIG:
                             *
                             * task.Action kann innerhalb einer ausgeführten Task aufgerufen werden
                             * ... zu diesen Calls kommen Prologue und Epilogue hinzu !
                             *
                             * deshalb:
                             *
                             * bool _inSafeSection wird von allen DispatchedTask3 gesetzt
                             * -> nur der erste macht prologue und epilogue
                             *
                             */
                            if (needPrologueEpilogue)
                            {
                                await ExecuteTask(p);
                            }

                            await ExecuteTask(a);
                            if (needPrologueEpilogue)
                            {
                                await ExecuteTask(e);
                            }
                        }
                        catch (Exception ex)
                        {
                            RunningLog.Instance.LogException(ex);
                        }
                        finally
                        {
                            // The action copy owns no completion source, so it is the triple that
                            // releases the caller.
                            a.SetFinished();
                            t.SetFinished();
                        }
                    });
                }
                else
                {
                    AddInternal(t);
                }
            }
            else
            {
                AddInternal(t);
            }
            return t;
        }


        /// <summary>
        /// Throws ObjectDisposedException after Dispose. It clears the completed event before
        /// enqueuing, so a concurrent wait cannot slip through between the two.
        /// </summary>
        protected void AddInternal(DispatchedTask task)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(TaskDispatcherBase<T>));
            }

            if (Log)
            {
                RunningLog.Instance.WriteLine("{0} *** 3:Queuing task", nameof(TaskDispatcherBase<T>));
            }

            _completed.Reset();
            _pending.Enqueue(task);
            Interlocked.Increment(ref _in);
            UpdateProgress();
            var n = task.Name;
            if (!string.IsNullOrEmpty(n))
            {
                // Cancels a running delay of an older task with the same name so that the loop
                // moves on to this newer one.
                if (_breakers.TryGetValue(n, out var c))
                {
                    if (!c.IsCancellationRequested)
                    {
                        c.Cancel();
                    }
                }
            }
            
            _event.Set();
            if (Log)
            {
                RunningLog.Instance.WriteLine("{0} *** 3:Queued task", nameof(TaskDispatcherBase<T>));
            }

            // Starts the loop if no loop task is recorded.
            RestartThreadIfNecessary();
        }

        protected abstract Task ExecuteTask(DispatchedTask t);

        /// <summary>
        /// Signature of a work item: it receives two predicates and returns the subclass's result
        /// type.
        /// </summary>
        public delegate T TaskCall(Func<bool> isLastOne, Func<bool> isLastInstanceOf);

        /// <summary>
        /// A queued unit of work. It holds the computation, the name with any wait marker already
        /// removed, an optional delay and an optional completion source for waiters.
        /// </summary>
        public class DispatchedTask
        {
            public readonly TaskCall Computation;
            public readonly string Name;
            public readonly TimeSpan? Delay;
            private readonly TaskCompletionSource<int> _wait;
            /// <summary>
            /// Null for ordinary items, false for an expanded prologue, true for an expanded
            /// epilogue.
            /// </summary>
            private readonly bool? _matchingSlot;
            private readonly int _executionCode;
            private readonly int _id;
            private readonly TaskDispatcherBase<T> _dispatcher;

            public bool IsPrologue => _matchingSlot.GetValueOrDefault() == false && _matchingSlot.HasValue;
            public bool IsEpilogue => _matchingSlot.GetValueOrDefault();

            public DispatchedTask(TaskDispatcherBase<T> dispatcher, TaskCall computation, string name = null, bool awaitable = false)
            {
                _dispatcher = dispatcher;
                var n = name ?? string.Empty;
                TimeSpan? delay = null;
                // The markers are checked in a fixed order, so when several are present, the last
                // match wins: the tiny marker overrides the small one, and the small one overrides
                // the standard one. Example: "save" plus SmallWaitTaskName gives Name "save" with
                // a 200 ms delay.
                if (n.Contains(WaitTaskName, Comparer))
                {
                    delay = TimeSpan.FromMilliseconds(StandardCancellationTimeout);
                    n = n.Replace(WaitTaskName, string.Empty, Comparer);
                }
                if (n.Contains(SmallWaitTaskName, Comparer))
                {
                    delay = TimeSpan.FromMilliseconds(SmallCancellationTimeout);
                    n = n.Replace(SmallWaitTaskName, string.Empty, Comparer);
                }
                if (n.Contains(TinyWaitTaskName, Comparer))
                {
                    delay = TimeSpan.FromMilliseconds(TinyCancellationTimeout);
                    n = n.Replace(TinyWaitTaskName, string.Empty, Comparer);
                }

                // Each construction advances both the per-name code and the global id, so a newly
                // created task supersedes earlier ones even before it is queued.
                _executionCode = dispatcher.GetExecutionCode(n);
                _id = dispatcher.GetID();
                Computation = computation;
                Name = n;
                Delay = delay;
                // Only awaitable tasks get a completion source; for the others, SetFinished does
                // nothing and waiting returns immediately.
                _wait = awaitable ? new TaskCompletionSource<int>() : null;
                _matchingSlot = null;
            }

            /// <summary>
            /// Used only for the expanded parts of a triple. They have an empty name (code 0, so
            /// they are never superseded) and no delay.
            /// </summary>
            private DispatchedTask(TaskDispatcherBase<T> dispatcher, TaskCall call, bool? matchingSlot, TaskCompletionSource<int> wait)
            {
                _dispatcher = dispatcher;
                _executionCode = 0;
                _id = dispatcher.GetID();
                Computation = call;
                Name = string.Empty;
                Delay = null;
                _wait = wait;
                _matchingSlot = matchingSlot;
            }

            /// <summary>
            /// Uses TrySetResult, so calling it more than once is harmless.
            /// </summary>
            public void SetFinished()
            {
                _wait?.TrySetResult(0);
            }

            protected internal Task WaitUntilCompletedAsync()
            {
                return _wait == null ? Task.CompletedTask : _wait.Task;
            }

            public static DispatchedTask GetPrologue(DispatchedTask3 parent)
            {
                return new DispatchedTask(parent._dispatcher, parent.Prologue, false, null);
            }

            public static DispatchedTask GetAction(DispatchedTask3 parent)
            {
                return new DispatchedTask(parent._dispatcher, parent.Action, null, null);
            }

            public static DispatchedTask GetEpilogue(DispatchedTask3 parent)
            {
                // The epilogue shares the parent's completion source, so finishing the epilogue
                // releases whoever awaits the triple.
                return new DispatchedTask(parent._dispatcher, parent.Epilogue, true, parent._wait);
            }

            public bool CheckIfLastInstanceOf()
            {
                return _dispatcher.CheckExecutionCode(Name, _executionCode);
            }

            /// <summary>
            /// True only if no other task of this dispatcher has been created since this one.
            /// </summary>
            public bool CheckIfLastOne()
            {
                return _dispatcher.CheckID(_id);
            }
        }

        /// <summary>
        /// A prologue/action/epilogue group. It is awaitable with a no-op computation of its own,
        /// and the loop replaces it with its three parts when it reaches the front.
        /// </summary>
        public class DispatchedTask3 : DispatchedTask
        {
            public readonly TaskCall Prologue;
            public readonly TaskCall Action;
            public readonly TaskCall Epilogue;


            public DispatchedTask3(TaskDispatcherBase<T> dispatcher, TaskCall prologue, TaskCall action, TaskCall epilogue) :
                base(dispatcher, (_, __) => default(T), null, true)
            {
                Prologue = prologue;
                Action = action;
                Epilogue = epilogue;
            }

        }


        /// <summary>
        /// An empty name gets 0 and is never superseded. Otherwise the count for the name starts at
        /// 1 and grows by one per new task.
        /// </summary>
        protected int GetExecutionCode(string s)
        {
            return string.IsNullOrEmpty(s) ? 0 : _execution.AddOrUpdate(s, 1, (_, i) => i + 1);
        }

        /// <summary>
        /// True for empty names and for names with no entry; otherwise true only if the code is the
        /// latest one issued for the name.
        /// </summary>
        protected bool CheckExecutionCode(string s, int code)
        {
            if (string.IsNullOrEmpty(s))
            {
                return true;
            }
            if (!_execution.TryGetValue(s, out var i))
            {
                return true;
            }
            return i == code;
        }

        protected int GetID()
        {
            return Interlocked.Increment(ref _taskId);
        }

        protected bool CheckID(int id)
        {
            return Interlocked.Add(ref _taskId, 0) == id;
        }

        /// <summary>
        /// Supplies the item that StopAsync queues to wake the loop after setting the stop flag.
        /// </summary>
        protected abstract DispatchedTask GetCleanupTask();

        /// <summary>
        /// The returned task completes once the loop finds nothing left to run, that is, once the
        /// pending items have been dropped and only kept epilogues have run.
        /// </summary>
        public Task StopAsync()
        {
            Interlocked.Exchange(ref _clearFlag, 1);
            AddInternal(GetCleanupTask());
            return WaitUntilCompletedAsync();
        }

    }
}
