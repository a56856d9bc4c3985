/*
 * Contract for a dispatched task that callers can cancel through Cancel.
 */
namespace Dental.VisLibPP.Core
{
    public interface IDispatchedParallelTask
    {
        void Cancel();
    }
}
