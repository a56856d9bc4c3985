/*
 * Type casts with no back-conversion. They register only on prop1 and copy its converted value
 * into prop2 at construction and whenever prop1 propagates a change; prop2 never flows back.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class PropertyOneWaySetter<T> : TypeCast<T, T>
    {
        public PropertyOneWaySetter(ISyncPropertyByType<T> prop1, ISyncPropertyByType<T> prop2)
            : base(prop1, prop2, t => t, null)
        {
        }
        
        public PropertyOneWaySetter(ISyncPropertyByType<T> prop1, ISyncPropertyByType<T> prop2, Func<T, T> convert)
            : base(prop1, prop2, convert, null)
        {
        }
    }

    public class PropertyOneWaySetter<T1, T2> : TypeCast<T1, T2>
    {
        public PropertyOneWaySetter(ISyncPropertyByType<T1> prop1, ISyncPropertyByType<T2> prop2, Func<T1, T2> convert)
            : base(prop1, prop2, convert, null)
        {
        }
    }
}
