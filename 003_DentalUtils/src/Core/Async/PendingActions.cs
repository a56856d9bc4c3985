using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// <see cref="Add"/> action methods from any thread that are to be <see cref="FinalizeInUI"/> in order by the UI thread.
    /// </summary>
    public class PendingActions
    {
        /// <summary>
        /// Returns true to log the actions performed by <see cref="PendingActions"/> to <see cref="RunningLog"/>
        /// </summary>
        public bool Log { get; set; }

        /// <summary>
        /// Queue a method to be executed when <see cref="FinalizeInUI"/> is called
        /// </summary>
        public void Add(Action a)
        {
            _pending.Enqueue(a);

            if (Log)
            {
                RunningLog.Instance.WriteLine("{0} *** 3:Queued task", nameof(PendingActions));
            }
        }

        /// <summary>
        /// Run pending in UI if this is the last one, the queue is long or forced
        /// </summary>
        public Task FinalizeAsync(Func<bool> isLastOne, bool force = false)
        {
            // Read once; actions added after this point still run if FinalizeInUI drains the
            // queue, since it loops until empty.
            int count = _pending.Count;

            // Because | binds tighter than &&, this reads (last or long or forced) and count > 0,
            // so an empty queue is never finalized, even when forced.
            if ((isLastOne() || count > MaxPendingCount) | force && count > 0)
            {
                return AsyncTasks.RunInUIAsync(FinalizeInUI);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Run pending in UI without waiting
        /// </summary>
        public void FinalizeNoWait()
        {
            if (_pending.Count > 0)
            {
                AsyncTasks.RunInUINoWait(FinalizeInUI);
            }
        }
        
        /// <summary>
        /// Calls all recently added methods in order
        /// </summary>
        public void FinalizeInUI()
        {
            if (Log)
            {
                RunningLog.Instance.WriteLine("{0} *** 1:Finalizing", nameof(PendingActions));
            }

            // Dequeues until empty, so actions added by another thread while this runs are also
            // executed in this pass, in FIFO order.
            while (_pending.TryDequeue(out Action a))
            {
                a();
            }

            if (Log)
            {
                RunningLog.Instance.WriteLine("{0} *** 1:Finalized", nameof(PendingActions));
            }
        }

        /// <summary>
        /// With more than 1000 queued actions the queue is flushed even if this is not the last
        /// call, which bounds its growth.
        /// </summary>
        private const int MaxPendingCount = 1000;
        
        private readonly ConcurrentQueue<Action> _pending = new();
    }
}
