/*
 * Links two async properties so that only changes of the first are converted and written to the
 * second. Passing a null back-conversion to AsyncTypeCast means changes of the second are never
 * copied back; the single-type version converts by identity.
 */
using System;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncPropertyOneWaySetter<T> : AsyncTypeCast<T, T>
    {
        public AsyncPropertyOneWaySetter(IAsyncPropertyByType<T> prop1, IAsyncPropertyByType<T> prop2)
            : base(prop1, prop2, t => t, null)
        {
        }
    }

    public class AsyncPropertyOneWaySetter<T1, T2> : AsyncTypeCast<T1, T2>
    {
        public AsyncPropertyOneWaySetter(IAsyncPropertyByType<T1> prop1, IAsyncPropertyByType<T2> prop2, Func<T1, T2> convert)
            : base(prop1, prop2, convert, null)
        {
        }
    }
}
