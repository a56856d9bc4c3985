/*
 * Holds construction settings for a UI property. These are an optional validator and a default
 * value passed to PropertyCtorArgs, at most one change callback, the names of derived properties
 * to re-announce, and an IndexedOn reference. The owning property calls GetCallback after a
 * change, and DerivedSideEffect to raise change notifications for the derived names on its owner.
 */
using System;
using WinRT;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public partial class UIPropertyCA<T> : PropertyCtorArgs<T>
    {
        private readonly UIPropertyBase<T>.OnChanged _callback;
        private readonly UIPropertyBase<T>.OnChangedEx _callbackEx;

        /// <summary>
        /// Names passed to CoreRaisePropertyChanged on the owner; null means none are raised.
        /// </summary>
        private readonly string[]? _derivedProperties;

        public readonly IIndexedOnByType<T>? IndexedOn;

        /// <summary>
        /// The unused flag only gives this constructor a distinct signature. It always passes true
        /// as the base's third argument, where the public constructors pass false or whether a
        /// callback was given.
        /// </summary>
        protected UIPropertyCA(
            bool a, //is ignored, but prevents default ctor from being generated
            PropertyBase<T>.Validator validator,
            T defaultValue,
            string[]? derivedProperties,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, true)
        {
            _callback = null;
            _callbackEx = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        /// <summary>
        /// No callback is stored, so the base receives false.
        /// </summary>
        public UIPropertyCA(
            PropertyBase<T>.Validator? validator = null,
            T? defaultValue = default,
            string[]? derivedProperties = null,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, false)
        {
            _callback = null;
            _callbackEx = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        /// <summary>
        /// Only _callback is set, so GetCallback fires the short form without fromCode.
        /// </summary>
        public UIPropertyCA(
            UIPropertyBase<T>.OnChanged callback,
            PropertyBase<T>.Validator? validator = null,
            T? defaultValue = default,
            string[]? derivedProperties = null,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, callback != null)
        {
            _callback = callback;
            _callbackEx = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        public UIPropertyCA(
            UIPropertyBase<T>.OnChangedEx callback,
            PropertyBase<T>.Validator? validator = null,
            T? defaultValue = default,
            string[]? derivedProperties = null,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, callback != null)
        {
            _callbackEx = callback;
            _callback = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        /// <summary>
        /// Marked obsolete as an error, so passing an asynchronous-style callback to a synchronous
        /// property fails at compile time. The callback is never stored.
        /// </summary>
        [Obsolete("Attempt to use asynchronous callback on synchronous property.", true)]
        public UIPropertyCA(
            UIPropertyBase<T>.BadOnChanged callback,
            PropertyBase<T>.Validator? validator = null,
            T? defaultValue = default,
            string[]? derivedProperties = null,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, callback != null)
        {
            _callback = null;
            _callbackEx = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        [Obsolete("Attempt to use asynchronous callback on synchronous property.", true)]
        public UIPropertyCA(
            UIPropertyBase<T>.BadOnChangedEx callback,
            PropertyBase<T>.Validator? validator = null,
            T? defaultValue = default,
            string[]? derivedProperties = null,
            IIndexedOnByType<T>? indexedOn = null
        ) : base(validator, defaultValue, callback != null)
        {
            _callbackEx = null;
            _callback = null;
            _derivedProperties = derivedProperties;
            IndexedOn = indexedOn;
        }

        /// <summary>
        /// Does nothing when callCallback is false. Each constructor sets at most one callback, so
        /// a single handler runs, and fromCode reaches only the extended form.
        /// </summary>
        public void GetCallback(bool enforce, bool callCallback, bool fromCode, UIPropertyBase<T> self)
        {
            if (!callCallback) return;
            _callback?.Invoke(enforce, self);
            _callbackEx?.Invoke(enforce, fromCode, self);
        }

        /// <summary>
        /// Only an owner implementing IPropertyChanged is notified, once per derived name in stored
        /// order. With no such owner, or no names, nothing is raised.
        /// </summary>
        public void DerivedSideEffect(UniqueID uniqueID)
        {
            var owner = uniqueID.Owner;
            if (owner is IPropertyChanged pc && _derivedProperties != null)
            {
                foreach (var property in _derivedProperties)
                {
                    pc.CoreRaisePropertyChanged(property);
                }
            }
        }
    }
}
