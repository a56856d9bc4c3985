/*
 * Wraps an action that runs at most once, on the first Dispose, with the lock serializing
 * concurrent calls. The action is cleared in a finally block, so even if it throws, that exception
 * propagates once and later Dispose calls do nothing.
 */
using System;

namespace Dental.Utils.WorkTypes.ExternalResources.Helpers
{
    internal class DisposableAction : IDisposable
    {
        private Action _onDispose;
        private object _lock;

        public DisposableAction(Action onDispose)
        {
            this._onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
            this._lock = new object();
        }

        public void Dispose()
        {
            lock (this._lock)
            {
                if (this._onDispose is not null)
                {
                    try
                    {
                        this._onDispose.Invoke();
                    }
                    finally
                    {
                        this._onDispose = null;
                    }
                }
            }
        }
    }
}
