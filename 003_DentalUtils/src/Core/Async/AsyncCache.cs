/*
 * Shares one lazily started asynchronous result of the generator among all callers and creates a
 * new one only on request.
 */
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.Async
{
    public class AsyncCache<T>
    {
        private readonly Func<Task<T>> _generator;

        private AsyncLazy<T> _instance;
        private readonly object _minorLock = new object();

        public AsyncCache(Func<Task<T>> generator)
        {
            _generator = generator;
         }


        public Task<T> AccessAsync(bool refresh)
        {
            AsyncLazy<T> result;
            lock (_minorLock)
            {
                // With refresh true the stored instance is replaced, while earlier callers keep
                // the old task; a faulted task stays cached until such a call.
                result = refresh ? null : _instance;
                result = result ?? (_instance = new AsyncLazy<T>(_generator, AsyncLazyFlags.None));

            }
            return result.Task;
        }
    }
}
