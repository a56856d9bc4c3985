/*
 * Counting gate: each Reset increments a counter and each Set decrements it, and the event is set
 * again only when the count returns to zero. It starts set, so waiting before any Reset completes
 * at once.
 */
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.Async
{
    public class AsyncMultiManualResetEvent
    {
        readonly AsyncManualResetEvent _evt = new AsyncManualResetEvent(true);

        int _counter;

        public void Reset()
        {
            var newValue = Interlocked.Increment(ref _counter);
            if (1 == newValue)
                _evt.Reset();
        }

        public void Set()
        {
            var newValue = Interlocked.Decrement(ref _counter);
            if (newValue == 0)
                _evt.Set();
        }

        public Task WaitAsync()
        {
            return _evt.WaitAsync();
        }
    }
}
