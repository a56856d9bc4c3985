/*
 * Constructor arguments for Property<T> that add one change callback to the validator and default
 * value. Each public constructor stores exactly one callback kind and sets HasCustomCallback when
 * it is non-null. Property<T>.GetCallback calls GetCallback here after dependent propagation,
 * passing the previous and current values.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
    public class PropertyCA<T> : PropertyCtorArgs<T>
    {
        private readonly Property<T>.OnChanged? _callback;
        private readonly Property<T>.OnChangedEx? _callbackEx;
        private readonly Property<T>.OnChangedExEx? _callbackExEx;
        
        
        /// <summary>
        /// Marks the arguments as having a custom callback while storing none.
        /// </summary>
        protected PropertyCA(bool a, PropertyBase<T>.Validator validator, T defaultValue) 
            : base(validator, defaultValue, true)
        {
            _callback = null;
            _callbackEx = null;
            _callbackExEx = null;
        }
        
        public PropertyCA(PropertyBase<T>.Validator? validator = null, T defaultValue = default) 
            : base(validator, defaultValue, false)
        {
            _callback = null;
            _callbackEx = null;
            _callbackExEx = null;
        }

        /// <summary>
        /// Lets a property be created from its start value alone, as in new Property&lt;bool&gt;(false).
        /// </summary>
        public static implicit operator PropertyCA<T>(T defaultValue) => new(defaultValue: defaultValue);

        public PropertyCA(Property<T>.OnChanged callback, PropertyBase<T>.Validator? validator = null, T defaultValue = default) 
            : base(validator, defaultValue, callback != null)
        {
            _callback = callback;
            _callbackEx = null;
            _callbackExEx = null;
        }

        public PropertyCA(Property<T>.OnChangedEx callback, PropertyBase<T>.Validator? validator = null, T defaultValue = default)
            : base(validator, defaultValue, callback != null)
        {
            _callbackEx = callback;
            _callback = null;
            _callbackExEx = null;
        }
        
        public PropertyCA(Property<T>.OnChangedExEx callback, PropertyBase<T>.Validator? validator = null, T defaultValue = default)
            : base(validator, defaultValue, callback != null)
        {
            _callbackExEx = callback;
            _callbackEx = null;
            _callback = null;
        }

        /// <summary>
        /// With callCallback false, only the previous/current callback still runs, because it
        /// bypasses the early return. For example, an enforced SetUniversal write still reaches a
        /// callbackExEx but not a plain callback.
        /// </summary>
        public void GetCallback(bool enforce, bool callCallback, bool fromCode, Property<T> self, T previous, T value)
        {
            if (!callCallback && _callbackExEx == null)
                return;
            // All three calls are null-conditional, and each constructor leaves at most one of
            // them non-null.
            _callback?.Invoke();            
            _callbackEx?.Invoke(enforce, fromCode, self);
            _callbackExEx?.Invoke(enforce, fromCode, previous, value);
        }
    }
}
