/*
 * Wraps a single disposable object so that it can be replaced or disposed through one holder, in
 * synchronous and asynchronous forms. Replacement and disposal go through Extensions helpers that
 * receive the field by ref, so they can change what the holder stores. IsNull reports whether a
 * value is currently held.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;

namespace Dental.Utils.Core
{
    public class SafeAsyncDisposedHandle<T> : IAsyncDisposable where T : class, IAsyncDisposable
    {
        private T _value;

        public SafeAsyncDisposedHandle(T value)
        {
            this._value = value;
        }

        /// <summary>
        /// Starts empty, so IsNull stays true until SetAsync supplies a value.
        /// </summary>
        public SafeAsyncDisposedHandle()
        {
            this._value = null;
        }

        public T Value => _value;

        public Task DisposeAsync()
        {
            return Extensions.SafeDisposeAsync(ref _value);
        }

        public AsyncEventHandler<object> OnDisposingAsync => null;

        public Task SetAsync(T value)
        {
            return Extensions.SafeReplaceAsync(ref _value, value);
        }

        public bool IsNull()
        {
            return _value == null;
        }
    }

    public class SafeDisposedHandle<T> : IDisposable where T : class, IDisposable
    {
        private T _value;

        public SafeDisposedHandle(T value)
        {
            this._value = value;
        }

        /// <summary>
        /// Starts empty, so IsNull stays true until Value is assigned.
        /// </summary>
        public SafeDisposedHandle()
        {
            this._value = null;
        }

        public T Value
        {
            get => _value;
            set => Extensions.SafeReplace(ref _value, value);
        }

        public void Dispose()
        {
            Extensions.SafeDispose(ref _value);
        }

        public bool IsNull()
        {
            return _value == null;
        }
    }
}
