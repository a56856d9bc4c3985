/*
 * Synchronous managed property. Its Set validates and stores a value through the base setter. Only
 * when a value was stored does it then run the base dependent propagation, followed by the
 * callbacks from its PropertyCA arguments.
 */
using Dental.Utils.MVVM.LazyEvents;

namespace Dental.Utils.MVVM.ManagedProperties
{
    [System.Diagnostics.DebuggerDisplay("Value: {Value}")]
    public partial class Property<T> : PropertyBase<T>, ISyncPropertyByType<T>
    {
        public delegate void OnChanged();
        public delegate void OnChangedEx(bool enforce, bool fromCode, Property<T> self);
        public delegate void OnChangedExEx(bool enforce, bool fromCode, T previous, T current);
        
        private readonly PropertyCA<T> _syncCtorArgs;

        public Property(PropertyCA<T>? syncCtorArgs = null)
            : this(syncCtorArgs, false)
        {
        }
        
        /// <summary>
        /// Passes overridden=true so the base constructor skips Initialize. The field is assigned
        /// first, so callbacks raised while linking auto-compute already see these arguments.
        /// </summary>
        protected Property(PropertyCA<T>? syncCtorArgs, bool overridden)
            : base(syncCtorArgs, null, true)
        {
            _syncCtorArgs = syncCtorArgs;
            Initialize(overridden);
        }
        
        /// <summary>
        /// Returns false, and runs no callbacks, when enforce is false and the validated value
        /// equals the current one.
        /// </summary>
        public bool Set(T value, bool enforce = false, bool callCallback = true, bool fromCode = true)
        {
            if (DefaultSetter(value, enforce, fromCode))
                return false;

            GetCallback(enforce, callCallback, fromCode);
            return true;
        }

        public override void GetCallback(bool enforce, bool callCallback, bool fromCode)
        {
            base.GetCallback(enforce, callCallback, fromCode);
            _syncCtorArgs?.GetCallback(enforce, callCallback, fromCode, this, _previous!, _value!);
        }
        
        protected override void SetInternal(T value)
        {
            // Writes that arrive through the base, such as UIHack and auto-computation, are marked
            // fromCode=false.
            Set(value, false, true, false);
        }
        
        /// <summary>
        /// The readonly property value.
        /// To modify it use Set().
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MaybeNull]
        public T Value => _value;

        public void UpdateSelfAndDependent() => CallChangedEvent();
    }
}
