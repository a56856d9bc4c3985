/*
 * Batches lazy-event notifications per collection. StartUpdate opens a nested update block keyed
 * by the collection. Trigger either records the event in the open block or fires it at once.
 * FinishUpdate closes one nesting level, and when the last level closes it fires each recorded
 * event once. The only shared state is the _updating map, guarded by a lock on the map itself, and
 * notifications are sent after the lock is released.
 */
using System.Collections.Specialized;
using Dental.Utils.Core;
namespace Dental.Utils.MVVM.LazyEvents
{
    [Singleton]
    public class EventStateDispatcher
    {
        /// <summary>
        /// Per-collection bookkeeping: the distinct events triggered during the update, and how
        /// many StartUpdate calls are still unmatched. The HashSet makes an event that is triggered
        /// several times fire only once.
        /// </summary>
        private class UpdateBlock
        {
            public readonly HashSet<ILazyEvent> TriggeredEvents = new();
            /// <summary>
            /// Starts at 1 because the block is created by the first StartUpdate.
            /// </summary>
            public int StackLevel = 1;
        }

        private readonly Dictionary<object, UpdateBlock> _updating = new(); 
        public EventStateDispatcher()
        {
        }

        public void StartUpdate(INotifyCollectionChanged o)
        {
            lock (_updating)
            {
                // Nested calls only count up; two StartUpdate calls give StackLevel 2, so the
                // first FinishUpdate leaves the block open.
                if (_updating.ContainsKey(o))
                    _updating[o].StackLevel++;
                else
                    _updating.Add(o, new UpdateBlock());
            }
        }

        public void FinishUpdate(INotifyCollectionChanged o)
        {
            HashSet<ILazyEvent> events = null;
            lock (_updating)
            {
                if (_updating.TryGetValue(o, out var blocker))
                {
                    blocker.StackLevel--;
                    // Example: level 2 drops to 1 and returns without firing; level 1 drops to 0,
                    // the block is removed and its events fire.
                    if (blocker.StackLevel > 0)
                        return;
                    
                    _updating.Remove(o);
                    events = blocker.TriggeredEvents;
                }
            }

            // Null when the collection had no open block, so a FinishUpdate without a matching
            // StartUpdate does nothing.
            if (events == null) 
                return;

            // The block is already removed, so a Trigger raised during these notifications fires
            // directly instead of being queued.
            foreach (var evt in events)
                evt.NotifyStateChange();

            events.Clear();
        }

        public void Trigger(object o, ILazyEvent evt)
        {
            lock (_updating)
            {
                if (_updating.TryGetValue(o, out var blocker))
                {
                    blocker.TriggeredEvents.Add(evt);
                    return;
                }
            }

            // No update block is open for this sender, so the event is notified immediately.
            evt.NotifyStateChange();
        }

        public static EventStateDispatcher Instance => Nested.SingletonInstance;

        private static class Nested 
        {
            internal static readonly EventStateDispatcher SingletonInstance = new();
        }
    }
}
