/*
 * Compares an enum value's name with the binding parameter, ignoring case. In reverse, true yields
 * the parameter parsed as T, and false yields a fallback.
 */
using System;

namespace Dental.Utils.Core.Converters
{
    public abstract class DirectEnumEqualityConverterBase<T> : DataConverterBase<T, bool> where T : struct
    {
        private readonly T _default;
        protected DirectEnumEqualityConverterBase()
        {
            // The fallback is whatever AsEnum gives for "undefined", or default(T) when it gives
            // nothing.
            _default = Conversions.AsEnum<T>("undefined").GetValueOrDefault();
        }

        public override T GetImpl(bool value, object parameter)
        {
            return parameter != null && value ? Conversions.AsEnum<T>(parameter.ToString()) ?? _default : _default;
        }

        public override bool SetImpl(T value, object parameter)
        {
            return parameter != null && string.Equals(value.ToString(), parameter.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
