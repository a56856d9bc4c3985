using System.Threading.Tasks;
using Dental.VisLib.Core;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class DispatchedParallelTaskTests
{
    /// <summary>A task that is not queued to the dispatcher; the test finishes it itself.</summary>
    private sealed class UnqueuedTask : DispatchedParallelTask
    {
        public UnqueuedTask() : base(null, null, null, false) { }
    }

    [Fact]
    public async Task ASucceededTaskWithExceptionsEnabledIsAwaitedWithoutThrowing()
    {
        var task = new UnqueuedTask();
        task.EnableException();
        var wait = task.WaitUntilFinished();
        task.SetFinished();
        task.SetFetch();

        await wait;
        Assert.True(task.Succeeded);
    }
}
