/*
 * Async UI property for reference types that rejects arrays, which must use the element-wise
 * AsyncUIPropertyA. The base constructor gets true, and this one calls Initialize with the
 * caller's overridden flag after the array check.
 */
using System;
using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncUIPropertyC<T> : AsyncUIPropertyBase<T> where T : class
    {
        public AsyncUIPropertyC(UniqueID uniqueID, AsyncUIPropertyCA<T> args, bool overridden = false) : base(uniqueID, args, null, true)
        {
            if (IsArray)
            {
                throw new ArgumentException("Please, use AsyncUIPropertyA instead of AsyncUIPropertyC");
            }

            Initialize(overridden);
        }


        public bool HasValue => _hasValue;
    }
}
