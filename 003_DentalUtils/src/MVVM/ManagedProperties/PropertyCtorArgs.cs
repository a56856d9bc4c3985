/*
 * Immutable bundle of validator, start value and custom-callback flag that PropertyBase reads at
 * construction, validation, reset and HasCustomCallback.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
    public class PropertyCtorArgs<T>
    {
        public readonly PropertyBase<T>.Validator? Validator;
        public readonly T DefaultValue;
        public readonly bool HasCustomCallback;

        public PropertyCtorArgs(PropertyBase<T>.Validator? validator, T defaultValue, bool hasCustomCallback)
        {
            Validator = validator;
            DefaultValue = defaultValue;
            HasCustomCallback = hasCustomCallback;
        }
    }
}
