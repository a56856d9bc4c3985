/*
 * Raises a .NET event on the UI thread each time the lazy event runs, so subscribers replace a
 * fixed delegate. The generic form computes the event argument through the supplied constructor at
 * each raise. Direct execution from the UI thread raises the event synchronously, without
 * queueing.
 */
using Dental.Utils.Core.Async;

#pragma warning disable 1591
#pragma warning disable 1573

namespace Dental.Utils.MVVM.LazyEvents
{
    public class LazyUIEvent : LazyEventBase
    {
        public event EventHandler Event;

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            // Event is read inside the UI callback, so handlers subscribed between scheduling and
            // running are included.
            return AsyncTasks.RunInUIExAsync(_ => Event?.Invoke(this, EventArgs.Empty), ct);
        }

        protected override void Dispose(bool disposing)
        {
            // Subscribers are dropped on dispose, so a run that is still queued finds no handlers
            // and raises nothing.
            Event = null;
            base.Dispose(disposing);
        }

        protected override bool UIAffine => true;

        protected override void ShortcutUIAction()
        {
            Event?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LazyUIEvent<T> : LazyEventBase
    {
        public delegate T ArgumentConstructor();

        private readonly ArgumentConstructor _ac;

        public LazyUIEvent(ArgumentConstructor ac)
        {
            _ac = ac;
        }

        public event EventHandler<T> Event;

        protected override Task CoreEventAsync(CancellationToken ct)
        {
            // The argument constructor runs inside the UI-thread callback, once per raise.
            return AsyncTasks.RunInUIExAsync(_ => Event?.Invoke(this, _ac()), ct);
        }

        protected override void Dispose(bool disposing)
        {
            Event = null;
            base.Dispose(disposing);
        }

        protected override bool UIAffine => true;

        protected override void ShortcutUIAction()
        {
            // Direct raise on the UI thread; the argument is built here too.
            Event?.Invoke(this, _ac());
        }
    }
}
