/*
 * Gives TaskTimerBase a synchronous callback wrapped as an already completed task; the generic
 * form binds a fixed argument into that callback when constructed.
 */
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Core.Sync
{
    public class TaskTimer : TaskTimerBase
    {
        public delegate void Call();

        readonly Call _call;



        /// <summary>
        /// This delay is in seconds, e.g. 0.5 becomes a 500 ms TimeSpan.
        /// </summary>
        public TaskTimer(Call call, double delay) : this(call, TimeSpan.FromSeconds(delay))
        {
        }
        public TaskTimer(Call call, TimeSpan delay) : base(delay)
        {
            _call = call;
        }



        protected override Task CallAsync()
        {
            // An exception from the callback is thrown directly from CallAsync rather than stored
            // in a returned task.
            _call();
            return Task.CompletedTask;
        }
    }


    public class TaskTimer<T> : TaskTimer
    {
        public delegate void ParameterizedCall(T o);

        /// <summary>
        /// o is captured once, so every call receives that same object.
        /// </summary>
        public TaskTimer(T o, ParameterizedCall call, double delay) : base(() => call(o), delay)
        {
        }
        public TaskTimer(T o, ParameterizedCall call, TimeSpan delay) : base(() => call(o), delay)
        {
        }
    }
}
