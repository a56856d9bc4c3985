/*
 * General async UI property that lets the base constructor run Initialize itself and exposes the
 * base _hasValue flag as HasValue.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncUIProperty<T> : AsyncUIPropertyBase<T>
    {
        public AsyncUIProperty(UniqueID uniqueID, AsyncUIPropertyCA<T> args) : base(uniqueID, args, null, false)
        { }


        public bool HasValue => _hasValue;
    }
}
