// Stand-in for CommunityToolkit.WinUI (not served): awaiting work enqueued on a DispatcherQueue.
using System;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;

namespace CommunityToolkit.WinUI
{
    public static class DispatcherQueueExtensions
    {
        /// <summary>Runs the action on the queue's thread; the task ends when it has run.</summary>
        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Action function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
            => dispatcher.EnqueueAsync(() => { function(); return 0; }, priority);

        /// <summary>Runs the function on the queue's thread and hands back its result or exception.</summary>
        public static Task<T> EnqueueAsync<T>(this DispatcherQueue dispatcher, Func<T> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
        {
            if (dispatcher.HasThreadAccess)
            {
                try
                {
                    return Task.FromResult(function());
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }

            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!dispatcher.TryEnqueue(priority, () =>
                {
                    try
                    {
                        source.SetResult(function());
                    }
                    catch (Exception e)
                    {
                        source.SetException(e);
                    }
                }))
            {
                source.SetException(new InvalidOperationException("The dispatcher queue does not accept work."));
            }
            return source.Task;
        }

        /// <summary>Runs the asynchronous function on the queue's thread and waits for it.</summary>
        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Func<Task> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
            => dispatcher.EnqueueAsync(async () => { await function(); return 0; }, priority);

        public static async Task<T> EnqueueAsync<T>(this DispatcherQueue dispatcher, Func<Task<T>> function, DispatcherQueuePriority priority = DispatcherQueuePriority.Normal)
            => await await dispatcher.EnqueueAsync<Task<T>>(function, priority);
    }
}
