/*
 * Binds two async properties through a forward and an optional backward conversion, and registers
 * itself in both properties' type-cast lists. When ExecuteAsync is called with one property as
 * source, the other is set to the converted value. A shared counter stops the nested calls that
 * this write sets off. Dispose unregisters from both lists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncTypeCast<T1, T2> : IAsyncTypeCast, IDisposable
    {
        private readonly IAsyncPropertyByType<T1> _prop1;
        private readonly IAsyncPropertyByType<T2> _prop2;
        private readonly Func<T1, T2> _convert;
        private readonly Func<T2, T1> _convertBack;
        /// <summary>
        /// Number of ExecuteAsync calls in progress; only the outermost one, at value 1,
        /// propagates.
        /// </summary>
        private int _stackLevel;


        public AsyncTypeCast(IAsyncPropertyByType<T1> prop1, IAsyncPropertyByType<T2> prop2, Func<T1, T2> convert, Func<T2, T1> convertBack)
        {
            _convert = convert;
            _convertBack = convertBack;
            _prop1 = prop1;
            _prop2 = prop2;
            
            _prop1.AsyncTypeCasts.Add(this);
            _prop2.AsyncTypeCasts.Add(this);

            // The first sync from prop1 to prop2 runs on the thread pool and is not awaited, so
            // prop2 may still hold its old value when the constructor returns.
            if (_convert != null)
                Task.Run(() => _prop2.SetAsync(_convert(_prop1.ReadonlyValue)));
        }


        public async Task ExecuteAsync(IAsyncProperty src)
        {
            int stackLevel = Interlocked.Increment(ref _stackLevel);

            try
            {
            // Example: setting prop1 runs this at level 1 and awaits prop2.SetAsync. If that write
            // comes back here with src prop2, the level is 2 and nothing is done, so values do not
            // bounce forever. The counter is shared by all callers, so a concurrent call is also
            // skipped while one is running.
            if (1 == stackLevel)
            {
                if (ReferenceEquals(src, _prop1))
                {
                    if (_convert != null)
                    {
                        await _prop2.SetAsync(_convert(_prop1.ReadonlyValue));
                    }
                }
                else if (ReferenceEquals(src, _prop2))
                {
                    if (_convertBack != null)
                    {
                        await _prop1.SetAsync(_convertBack(_prop2.ReadonlyValue));
                    }
                }
                else
                {
                    throw new ArgumentException("Wrong attempt to execute the type-cast. No property was matched!");
                }
            }

            }
            finally
            {
                Interlocked.Decrement(ref _stackLevel);
            }
        }

        public Task ExecuteForwardAsync() => ExecuteAsync(_prop1);

        public Task ExecuteBackwardAsync() => ExecuteAsync(_prop2);

        public void Dispose()
        {
            _prop1.AsyncTypeCasts.Remove(this);
            _prop2.AsyncTypeCasts.Remove(this);
        }
    }
}
