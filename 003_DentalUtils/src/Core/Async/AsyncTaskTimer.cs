using System;
using System.Threading.Tasks;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// Executes callback methods every <see cref="TaskTimerBase.Delay"/> seconds, roughly
    /// </summary>
    public class AsyncTaskTimer : TaskTimerBase
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="AsyncTaskTimer"/>
        /// </summary>
        /// <param name="call">The callback</param>
        /// <param name="delay">A delay of at least this many seconds is required between two executions</param>
        public AsyncTaskTimer(Call call, double delay) :
            this(call, TimeSpan.FromSeconds(delay))
        { }

        /// <summary>
        /// Creates a new <see cref="AsyncTaskTimer"/>
        /// </summary>
        /// <param name="call">The callback</param>
        /// <param name="delay">A delay of at least this long is required between two executions</param>
        public AsyncTaskTimer(Call call, TimeSpan delay) :
            base(delay)
        {
            // The callback is stored as given; nothing here checks it for null, so a null callback
            // fails only when the timer fires.
            _call = call;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// For the generic subclass this holds a closure over the fixed parameter, so the same
        /// value is passed on every execution.
        /// </summary>
        private readonly Call _call;

        #endregion

        #region Protected methods

        /// <summary>
        /// Invokes the callback
        /// </summary>
        /// <returns>No result</returns>
        protected override Task CallAsync()
        {
            // A null task from the callback is treated as already finished, so the base timer
            // always has a task to await.
            return _call() ?? Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Call the <see cref="AsyncTaskTimer.Call"/> function
        /// </summary>
        public delegate Task Call();
    }

    /// <summary>
    /// Passes a fixed parameter to the callback on each execution
    /// </summary>
    public class AsyncTaskTimer<T> : AsyncTaskTimer
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="AsyncTaskTimer"/>
        /// </summary>
        /// <param name="o">The parameter passed to <see cref="ParameterizedCall"/></param>
        /// <param name="call">The callback</param>
        /// <param name="delay">A delay of at least this many seconds is required between two executions</param>
        public AsyncTaskTimer(T o, ParameterizedCall call, double delay) :
            base(() => call(o), delay)
        { }

        /// <summary>
        /// Creates a new <see cref="AsyncTaskTimer"/>
        /// </summary>
        /// <param name="o">The parameter passed to <see cref="ParameterizedCall"/></param>
        /// <param name="call">The callback</param>
        /// <param name="delay">A delay of at least this long is required between two executions</param>
        public AsyncTaskTimer(T o, ParameterizedCall call, TimeSpan delay) :
            base(() => call(o), delay)
        { }

        #endregion

        /// <summary>
        /// Call the <see cref="AsyncTaskTimer{T}.ParameterizedCall"/> function
        /// </summary>
        public delegate Task ParameterizedCall(T o);
    }
}
