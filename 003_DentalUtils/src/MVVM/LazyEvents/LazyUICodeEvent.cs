/*
 * Lazy event whose action runs on the UI thread through AsyncTasks.RunInUIExAsync, after the base
 * class's debounce. When it is executed directly from the UI thread, the base class calls
 * ShortcutUIAction instead, which runs the action at once with a default token. The generic form
 * builds its argument at each run.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using Dental.Utils.Core.Async;

namespace Dental.Utils.MVVM.LazyEvents
{
    public class LazyUICodeEvent : LazyEventBase
    {
        private readonly Action<CancellationToken> _action;

        public LazyUICodeEvent(Action<CancellationToken> action)
        {
            _action = action;
        }

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            return AsyncTasks.RunInUIExAsync(_action, ct);
        }

        protected override bool UIAffine => true;

        protected override void ShortcutUIAction()
        {
            _action(default);
        }


    }
    public class LazyUICodeEvent<T> : LazyUICodeEvent
    {
        public delegate T ArgumentConstructor();

        public LazyUICodeEvent(
            ArgumentConstructor ac,
            Action<T, CancellationToken> action)
            : base(ct => action(ac(), ct))
        {
        }


    }
}
