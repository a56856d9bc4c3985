/*
 * Runs each dispatched computation and hands back the Task it returns, so the caller can await the
 * computation's real completion. Cleanup is a no-op task that is already complete.
 */
using System.Threading.Tasks;

using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.Dispatching
{
    public class AsyncTaskDispatcher(Property<float?>.OnChangedEx progressCallback = null) : TaskDispatcherBase<Task>(progressCallback)
    {
        protected override Task ExecuteTask(DispatchedTask t) => t.Computation(t.CheckIfLastOne, t.CheckIfLastInstanceOf);
        protected override DispatchedTask GetCleanupTask() => new(this, (_, __) => Task.CompletedTask, CleanupTaskName, false);
        protected override bool CanDeadlock => true;
    }
}
