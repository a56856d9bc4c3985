/*
 * Drives grouped dispatcher jobs: one test queues prologue and epilogue tasks by hand so that one
 * group sits inside another, and the other waits on a group whose action throws.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core.Dispatching;
using Xunit;

namespace Dental.Tests.DentalUtils;

/// <summary>
/// Setup and teardown of grouped jobs on the dispatcher queue.
/// </summary>
public class TaskDispatcherGroupTests
{
    /// <summary>
    /// Exposes the protected AddInternal so the test can queue prologue and epilogue tasks
    /// directly.
    /// </summary>
    private sealed class QueueingDispatcher : TaskDispatcher
    {
        public void Queue(DispatchedTask t) => AddInternal(t);
    }

    [Fact]
    public async Task SetupAndTeardownOfAGroupInsideAnotherAreSkipped()
    {
        var dispatcher = new QueueingDispatcher();
        var ran = new List<string>();
        var outer = new TaskDispatcherBase<int>.DispatchedTask3(dispatcher,
            (_, _) => { ran.Add("outer setup"); return 0; }, (_, _) => 0, (_, _) => { ran.Add("outer teardown"); return 0; });
        var inner = new TaskDispatcherBase<int>.DispatchedTask3(dispatcher,
            (_, _) => { ran.Add("inner setup"); return 0; }, (_, _) => 0, (_, _) => { ran.Add("inner teardown"); return 0; });

        // The queue order nests inner inside outer: outer prologue, inner prologue, inner
        // epilogue, outer epilogue.
        dispatcher.Queue(TaskDispatcherBase<int>.DispatchedTask.GetPrologue(outer));
        dispatcher.Queue(TaskDispatcherBase<int>.DispatchedTask.GetPrologue(inner));
        dispatcher.Queue(TaskDispatcherBase<int>.DispatchedTask.GetEpilogue(inner));
        dispatcher.Queue(TaskDispatcherBase<int>.DispatchedTask.GetEpilogue(outer));
        await dispatcher.WaitUntilCompletedAsync();

        // Only the outer group's setup and teardown ran; those of the nested group were skipped.
        Assert.Equal(new[] { "outer setup", "outer teardown" }, ran);
        dispatcher.Dispose();
    }

    [Fact]
    public async Task AGroupWhoseActionThrowsStillReleasesItsWaiter()
    {
        var dispatcher = new TaskDispatcher();
        var waiting = dispatcher.AddAndWaitUntilFinishedAsync((_, _) => 0, (_, _) => throw new System.InvalidOperationException(), (_, _) => 0);

        // A waiter left pending by the throwing action would show up here as the 5-second delay
        // winning.
        Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(5000)));
        dispatcher.Dispose();
    }
}
