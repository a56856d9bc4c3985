/*
 * Lazy event that runs a synchronous delegate and returns a completed task. The token is handed to
 * the action without being checked first. The generic form builds its argument anew at each run.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using System.Runtime;

namespace Dental.Utils.MVVM.LazyEvents
{
    public class LazyEvent : LazyEventBase
    {
        private readonly Action<CancellationToken> _action;

        public LazyEvent(Action<CancellationToken> action)
        {
            _action = action;
        }

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            _action(ct);
            return Task.CompletedTask;
        }
    }
    public class LazyEvent<T> : LazyEvent
    {
        public delegate T ArgumentConstructor();

        public LazyEvent(
            ArgumentConstructor ac,
            Action<T, CancellationToken> action)
            : base(ct => action(ac(), ct))
        {
        }
    }
}
