/*
 * Lazy event that runs a synchronous delegate on the base class's thread and then returns a
 * completed task. The generic form calls the argument constructor on every run and passes its
 * result along with the token.
 */
#pragma warning disable 1591
#pragma warning disable 1573


namespace Dental.Utils.MVVM.LazyEvents
{
    public class LazyCodeEvent : LazyEventBase
    {
        private readonly Action<CancellationToken> _action;

        public LazyCodeEvent(Action<CancellationToken> action)
        {
            _action = action;
        }

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            // A run whose token is already cancelled skips the action entirely.
            if (ct.IsCancellationRequested)
                return Task.CompletedTask;

            _action(ct);
            return Task.CompletedTask;
        }
    }

    public class LazyCodeEvent<T> : LazyCodeEvent
    {
        public delegate T ArgumentConstructor();

        public LazyCodeEvent(
            ArgumentConstructor ac,
            Action<T, CancellationToken> action)
            : base(ct => action(ac(), ct))
        {
        }
    }
}
