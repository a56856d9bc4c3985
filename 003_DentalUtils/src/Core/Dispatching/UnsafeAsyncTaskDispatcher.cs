/*
 * Variant of AsyncTaskDispatcher whose awaited additions are always queued.
 */
namespace Dental.Utils.Core.Dispatching
{
    public class UnsafeAsyncTaskDispatcher : AsyncTaskDispatcher
    {
        protected override bool CanDeadlock => false;

        public UnsafeAsyncTaskDispatcher() : base(null)
        {
        }
    }
}
