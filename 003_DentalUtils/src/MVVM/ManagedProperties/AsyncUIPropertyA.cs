/*
 * Async UI property over arrays that compares values element by element through ArraysEqual. The
 * static constructor installs that comparison before any instance exists, and the instance
 * constructor runs Initialize itself after base construction.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.TestAutomation;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public sealed class AsyncUIPropertyA<T> : AsyncUIPropertyBase<T[]>
    {
        static AsyncUIPropertyA()
        {
            Comparator = PropertyExtensions.ArraysEqual<T>;
        }

        public AsyncUIPropertyA(UniqueID uniqueID, AsyncUIPropertyCA<T[]> args) : base(uniqueID, args, null, true)
        { Initialize(false); }
    }
}
