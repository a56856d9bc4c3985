/*
 * Type casts with both conversions, registered on both properties so a change on either side is
 * copied to the other.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class PropertyTwoWaySetter<T> : TypeCast<T, T>
    {
        public PropertyTwoWaySetter(ISyncPropertyByType<T> prop1, ISyncPropertyByType<T> prop2)
            : base(prop1, prop2, t => t, t => t)
        {
        }

        public PropertyTwoWaySetter(ISyncPropertyByType<T> prop1, ISyncPropertyByType<T> prop2, Func<T, T> convert, Func<T, T> convertBack)
            : base(prop1, prop2, convert, convertBack)
        {
        }
    }
}
