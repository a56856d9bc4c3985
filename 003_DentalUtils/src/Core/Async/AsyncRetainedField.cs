/*
 * Holds one lazily created value: AccessAsync(true) creates it through the generator if absent,
 * AccessAsync(false) disposes and clears it, and both recheck under an async lock so concurrent
 * callers create or dispose once.
 */
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// Synchronization object that can be used to create async globals with disposing.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AsyncRetainedField<T> where T : class
    {
        readonly System.Func<T, Task> _disposer;
        readonly System.Func<Task<T>> _generator;
        AsyncLock _lock;
        T _value;

        public AsyncRetainedField(System.Func<Task<T>> generator, System.Func<T, Task> disposer)
        {
            _generator = generator;
            _disposer = disposer;
        }
        
        /// <summary>
        /// Reads the field without the lock, so it can be null while creation is in progress.
        /// </summary>
        public T UnsyncValue => _value;

        public async Task<T> AccessAsync(bool existence)
        {
            if (existence)
            {
                if (_value != null) return _value;
                using (await GetLock().LockAsync())
                {
                    if (_value == null) _value = await _generator();
                }
                
                return _value;
            }
            else
            {
                if (_value == null) return null;
                using (await GetLock().LockAsync())
                {
                    if (_value != null)
                    {
                        await _disposer(_value);
                        _value = null;
                    }
                }

                return null;
            }
        }

        AsyncLock GetLock()
        {
            var lck = new AsyncLock();
            // CompareExchange stores the new lock only if none exists; a caller losing the race
            // gets the stored one and drops its own, so all callers share one lock.
            return Interlocked.CompareExchange(ref _lock, lck, null) ?? lck;
        }
    }    
}
