/*
 * Lazy event whose work is an asynchronous delegate, run whenever the base class schedules or
 * directly executes it with its cancellation token. The generic form calls the argument
 * constructor again on every run and passes that fresh value to the action.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using System.Runtime;

namespace Dental.Utils.MVVM.LazyEvents
{
    public class LazyAsyncEvent : LazyEventBase
    {
        private readonly Func<CancellationToken, Task> _action;

        public LazyAsyncEvent(Func<CancellationToken, Task> action)
        {
            // A null action becomes a no-op that completes at once.
            _action = action ?? (_ => Task.CompletedTask);
        }

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            return _action(ct);
        }

    }
    public class LazyAsyncEvent<T> : LazyAsyncEvent
    {
        public delegate T ArgumentConstructor();

        public LazyAsyncEvent(
            Func<T, CancellationToken, Task> action,
            ArgumentConstructor ac)
            : base(ct => action(ac(), ct))
        {
        }
    }
}
