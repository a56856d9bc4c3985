using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// Holds a value produced once by an async initializer, unless SetAsync supplies one first or
    /// later; after any SetAsync, getters return the set value and the lazy result is no longer
    /// returned.
    /// </summary>
    public class AsyncCachedProperty<T> where T : class
    {
        private readonly Func<bool, T, Task<T>> _payloadAsync;
        private readonly Action<bool, T> _payload;
        private readonly Func<bool, T, Task> _afterAsync;
        private readonly Action<bool, T> _after;
        
        /// <summary>Set value directly which should be awaitable right away without saving intermediate state. For example string that were set, or file name.</summary>
        private volatile T _valueSetBeforeGetter;
        
        /// <summary>
        /// Flag read and written through Interlocked so that 1 means _valueSetBeforeGetter is
        /// valid; it is never cleared back to 0.
        /// </summary>
        private int _wasValueSetBeforeGetter;

        /// <summary>Wrapped value stored in lazy object that allows to easily create async one that should lazily synchronized.</summary>
        private readonly AsyncLazy<T> _valueLazy;

        /// <param name="initAsync">Initializer that should be executed inside lock to obtain original value.</param>
        /// <param name="payloadAsync">An async operation that should be executed inside value initializer after initAsync.</param>
        /// <param name="afterAsync">An async operation that should be executed after the value is set directly.</param>
        /// <param name="payload">A non-async operation that should be executed inside value initializer after initAsync.</param>
        /// <param name="after">A non-async operation that should be executed after the value is set directly.</param>
        public AsyncCachedProperty(Func<Task<T>> initAsync, Func<bool, T, Task<T>> payloadAsync = null, Action<bool, T> payload = null, Func<bool, T, Task> afterAsync = null, Action<bool, T> after = null)
        {
            _afterAsync = afterAsync;
            _after = after;
            _payload = payload;
            _payloadAsync = payloadAsync;

            //Creating fastest checking lazy function by adding all async and non-async actions right away as opposite to using ifs threre.
            _valueLazy = _payloadAsync == null
                ? _payload == null
                    ? new AsyncLazy<T>(initAsync)
                    : new AsyncLazy<T>(async () =>
                    {
                        // The payload runs only on the first lazy start; the bool argument is true
                        // on this path and false in SetAsync.
                        var originalValue = await initAsync();
                        _payload(true, originalValue);
                        return originalValue;
                    })
                : _payload == null
                    ? new AsyncLazy<T>(async () =>
                    {
                        // With both hooks, payloadAsync runs first and payload sees the value it
                        // returned.
                        var asyncUpdater = _payloadAsync;
                        var originalValue = await initAsync();
                        var updatedValue = await asyncUpdater(true, originalValue);
                        return updatedValue;
                    })
                    : new AsyncLazy<T>(async () =>
                    {
                        var asyncUpdater = _payloadAsync;
                        var originalValue = await initAsync();
                        var updatedValue = await asyncUpdater(true, originalValue);
                        _payload(true, updatedValue);
                        return updatedValue;
                    });
        }

        public Task<T> GetAsync()
        {
            // Adding 0 is an atomic read of the flag.
            if (Interlocked.Add(ref _wasValueSetBeforeGetter, 0) != 0)
            {
                return Task.FromResult(_valueSetBeforeGetter);            
            }
            else
            {
                // The same lazy task is returned to every caller, so initAsync runs at most once
                // even when many callers race here.
                return _valueLazy.Task;
            }
        }

        public async Task SetAsync(T value)
        {
            // A directly set value goes through the same payload hooks as the lazily loaded one,
            // with false to tell the two paths apart.
            if (_payloadAsync != null) value = await _payloadAsync(false, value);
            if (_payload != null) _payload(false, value);
            _valueSetBeforeGetter = value;
            // The flag is raised only after the value is stored, so a getter that sees 1 never
            // reads a stale or null field.
            Interlocked.Exchange(ref _wasValueSetBeforeGetter, 1);
            // The after hooks run only for directly set values and run after the value is already
            // visible to getters.
            if (_afterAsync != null) await _afterAsync(false, value);
            if (_after != null) _after(false, value);
        }
    }    
}
