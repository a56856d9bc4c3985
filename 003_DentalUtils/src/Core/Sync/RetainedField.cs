/*
 * Access(true) returns the value, creating it with the generator if absent; Access(false) passes
 * any held value to the disposer, clears it and returns null. Both paths check without the lock
 * first and check again inside it, so one created value is generated once and disposed once even
 * under concurrent calls.
 */
using System;
using System.Threading;

namespace Dental.Utils.Core.Sync
{
    /// <summary>
    /// A lazily created value that can be released again; the lock object is created on first use
    /// and kept.
    /// </summary>
    public class RetainedField<T> where T : class
    {
        private readonly Action<T> _disposer;
        private readonly Func<T> _generator;

        private object _lock;
        private T _value;


        public RetainedField(Func<T> generator, Action<T> disposer)
        {
            _generator = generator;
            _disposer = disposer;
        }


        /// <summary>
        /// Reads the field without locking, so the result can be null or a value that is being
        /// released.
        /// </summary>
        public T UnsyncValue => _value;

        public T Access(bool existence)
        {
            if (existence)
            {
                if (!(_value is null))
                {
                    return _value;
                }


                lock (GetLock())
                {
                    if (_value is null)
                    {
                        _value = _generator();
                    }
                }


                return _value;
            }


            if (_value is null)
            {
                return null;
            }


            lock (GetLock())
            {
                if (!(_value is null))
                {
                    _disposer(_value);
                    _value = null;
                }
            }


            return null;
        }

        private object GetLock()
        {
            var r = new object();
            // Only the first caller's object is stored; a caller losing the race gets the stored
            // one back, so all threads lock on the same object.
            return Interlocked.CompareExchange(ref _lock, r, null) ?? r;
        }
    }
}
