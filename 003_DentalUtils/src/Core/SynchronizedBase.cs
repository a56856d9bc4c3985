/*
 * Gives subclasses a non-reentrant mutual-exclusion gate. An AccessLocker blocks in its
 * constructor until the owner's auto-reset event is signaled, and it signals the event again on
 * Dispose, so only one locker holds the owner at a time. Optional logging traces each request,
 * grant and release by stack id.
 */
using System;
using System.Threading;

namespace Dental.Utils.Core
{
    public class SynchronizedBase : IDisposable
    {
        /// <summary>
        /// Starts signaled, so the first WaitOne passes at once. Auto-reset lets exactly one waiter
        /// through per Set, so a thread that already holds it blocks if it asks again.
        /// </summary>
        private EventWaitHandle _lock = new EventWaitHandle(true, EventResetMode.AutoReset);
        protected bool Mute = false;

        public class AccessLocker : IDisposable
        {
            private static int GlobalStackID = 0;
            public static bool LogAccess = false;

            private readonly SynchronizedBase _o;
            private readonly int _stackID;

            public AccessLocker(SynchronizedBase o)
            {
                _o = o;
                if (LogAccess && !_o.Mute)
                {
                    _stackID = Interlocked.Increment(ref GlobalStackID);
                    RunningLog.Instance.LogStacktrace(string.Format("AccessLocker *** Requesting access for {0}", _stackID));
                }

                // After the owner is disposed, _lock is null, so a new locker returns without
                // waiting.
                _o?._lock?.WaitOne();

                if (LogAccess && _o?.Mute != true)
                {
                    RunningLog.Instance.WriteLine($"AccessLocker *** Got access for {_stackID}");
                }
            }

            public void Dispose()
            {
                _o?._lock?.Set();
                if (LogAccess && _o?.Mute != true)
                {
                    RunningLog.Instance.WriteLine($"AccessLocker *** Released access from {_stackID}");
                }
            }
        }

        /// <summary>
        /// Runs subclass cleanup first, then signals once so one blocked locker can return before
        /// the handle is closed.
        /// </summary>
        public void Dispose()
        {
            DisposeResources();
            _lock?.Set();
            _lock?.Dispose();
            _lock = null;
        }

        protected virtual void DisposeResources()
        { 
        }
    }
}
