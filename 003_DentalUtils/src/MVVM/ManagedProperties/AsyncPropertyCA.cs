/*
 * Holds the settings an async property is built from: one of three change-callback shapes, an
 * optional validator, a default value and a ThreadSafe flag. All but the callbacks and the flag go
 * on to PropertyCA<T>. GetCallbackAsync later picks whichever callback was given and returns its
 * task, so the property always awaits a single Task whatever the shape.
 */
using System.Threading.Tasks;
using Dental.Utils.Core.Async;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncPropertyCA<T> : PropertyCA<T>
    {
        private readonly AsyncProperty<T>.OnChangedAsync _callback;
        private readonly AsyncProperty<T>.OnChangedAsyncEx _callbackEx;
        private readonly AsyncProperty<T>.OnChangedAsyncExEx _callbackExEx;
        public readonly bool ThreadSafe;

        /// <summary>
        /// True when the chosen constructor got a null callback, since each constructor stores its
        /// one callback and nulls the other two.
        /// </summary>
        public bool NoAsyncCallback => _callback == null && _callbackEx == null && _callbackExEx == null;

        public AsyncPropertyCA(AsyncProperty<T>.OnChangedAsync callback, PropertyBase<T>.Validator validator = null,
                               T defaultValue = default(T), bool threadSafe = false) : base(true, validator, defaultValue)
        {
            _callback = callback;
            _callbackEx = null;
            _callbackExEx = null;
            ThreadSafe = threadSafe;
        }

        public AsyncPropertyCA(AsyncProperty<T>.OnChangedAsyncEx callback, PropertyBase<T>.Validator validator = null,
                               T defaultValue = default(T), bool threadSafe = false) : base(true, validator, defaultValue)
        {
            _callbackEx = callback;
            _callback = null;
            _callbackExEx = null;
            ThreadSafe = threadSafe;
        }

        public AsyncPropertyCA(AsyncProperty<T>.OnChangedAsyncExEx callback, PropertyBase<T>.Validator validator = null,
                               T defaultValue = default(T), bool threadSafe = false) : base(true, validator, defaultValue)
        {
            _callbackExEx = callback;
            _callbackEx = null;
            _callback = null;
            ThreadSafe = threadSafe;
        }

        /// <summary>
        /// Returns a completed task when callCallback is false, unless the previous/value callback
        /// was supplied; that one runs even then. Otherwise the ?? chain invokes the single stored
        /// callback, and with none stored the result is Task.CompletedTask.
        /// </summary>
        public Task GetCallbackAsync(bool callCallback, AsyncProperty<T> self, T previous, T value)
            => (!callCallback && _callbackExEx == null) ? Task.CompletedTask
                                                        : _callback?.Invoke() ?? _callbackEx?.Invoke(self) ?? _callbackExEx?.Invoke(previous, value) ?? Task.CompletedTask;
    }
}
