/*
 * Settings for async UI properties: one of two callback shapes, plus the ThreadSafe flag that
 * makes the property create its lock. The validator, default value, derived names and index go on
 * to UIPropertyCA<T>.
 */
using System.Threading.Tasks;

using Dental.Utils.TestAutomation;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncUIPropertyCA<T> : UIPropertyCA<T>
    {
        private readonly AsyncUIPropertyBase<T>.OnChangedAsync _callback;
        private readonly AsyncUIPropertyBase<T>.OnChangedAsyncEx _callbackEx;
        public readonly bool ThreadSafe;

        public AsyncUIPropertyCA(AsyncUIPropertyBase<T>.OnChangedAsync callback,
                                PropertyBase<T>.Validator validator = null, T defaultValue = default(T),
                                string[] derivedProperties = null, bool threadSafe = false, IIndexedOnByType<T> indexedOn = null)
        : base(true, validator, defaultValue, derivedProperties, indexedOn)
        {
            _callback = callback;
            ThreadSafe = threadSafe;
            _callbackEx = null;
        }

        public AsyncUIPropertyCA(AsyncUIPropertyBase<T>.OnChangedAsyncEx callback,
                                PropertyBase<T>.Validator validator = null, T defaultValue = default(T),
                                string[] derivedProperties = null, bool threadSafe = false, IIndexedOnByType<T> indexedOn = null)
        : base(true, validator, defaultValue, derivedProperties, indexedOn)
        {
            _callbackEx = callback;
            ThreadSafe = threadSafe;
            _callback = null;
        }

        /// <summary>
        /// True when the constructor got a null callback; the property then logs that it could be
        /// synchronous.
        /// </summary>
        public bool NoAsyncCallback => (_callback == null && _callbackEx == null);

        /// <summary>
        /// When callCallback is false, either callback is suppressed. Otherwise the stored one is
        /// invoked, with the Ex shape also getting fromCode, and with none stored
        /// Task.CompletedTask is returned.
        /// </summary>
        public Task GetCallbackAsync(bool enforce, bool callCallback, bool fromCode, AsyncUIPropertyBase<T> self)
            => callCallback ? _callback?.Invoke(enforce, self) ?? _callbackEx?.Invoke(enforce, fromCode, self) ?? Task.CompletedTask : Task.CompletedTask;
    }
}
