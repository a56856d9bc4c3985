/*
 * Async UI property over a nullable struct; ValueOrDefault turns a null value into default(T),
 * such as 0 for int, and HasValue exposes _hasValue.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public sealed class AsyncUIPropertyN<T> : AsyncUIPropertyBase<T?> where T : struct
    {
        public AsyncUIPropertyN(UniqueID uniqueID, AsyncUIPropertyCA<T?> args)
        : base(uniqueID, args, null, true)
        { Initialize(false); }


        public T ValueOrDefault => Value.GetValueOrDefault();


        public bool HasValue => _hasValue;
    }
}
