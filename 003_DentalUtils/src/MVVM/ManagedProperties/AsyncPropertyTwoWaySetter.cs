/*
 * Keeps two async properties of one type equal by copying either side's value unchanged to the
 * other.
 */
namespace Dental.Utils.MVVM.ManagedProperties
{
    public class AsyncPropertyTwoWaySetter<T> : AsyncTypeCast<T, T>
    {
        public AsyncPropertyTwoWaySetter(IAsyncPropertyByType<T> prop1, IAsyncPropertyByType<T> prop2)
            : base(prop1, prop2, t => t, t => t)
        {
        }
    }
}
