/*
 * Runs each dispatched computation synchronously inside ExecuteTask, discards its int result and
 * reports an already-completed task. Cleanup is a computation that simply returns 0.
 */
using System.Threading.Tasks;

using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.Dispatching
{
    public class TaskDispatcher(Property<float?>.OnChangedEx progressCallback = null) : TaskDispatcherBase<int>(progressCallback)
    {
        protected override Task ExecuteTask(DispatchedTask t)
        {
            t.Computation(t.CheckIfLastOne, t.CheckIfLastInstanceOf);
            return Task.CompletedTask;
        }

        protected override DispatchedTask GetCleanupTask() => new(this, (_, __) => 0, CleanupTaskName, false);
    }
}
