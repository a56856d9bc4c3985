/*
 * Runs a function on queued inputs across at most eight thread-pool loops and stores each result
 * under its id. Callers read the results with GetIDs and TryGetOutput. _processors counts active
 * loops: the event is reset when the count goes from 0 to 1 and set when it returns to 0, so
 * WaitAsync completes once no loop is running. Inputs sit in a bag, so they are not processed in
 * the order they were added.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.Utils.Core.Async
{
    public class Processor<TID, TIn, TOut>
    {
        public Processor(Func<TIn, TOut> func)
        {
            _func = func;
        }

        public void AddTask(TID id, TIn data)
        {
            _inputs.Add(new Tuple<TID, TIn>(id, data));

            // If more than eight loops are active, the slot is released and the input is left for
            // a running loop to take.
            if (Enter() <= MaxProcessors)
            {
                Task.Run(ProcessingLoop);
            }
            else
            {
                Exit();
            }
        }
        
        private void ProcessingLoop()
        {
            while (true)
            {
                while (_inputs.TryTake(out var t))
                {
                    TOut output = _func(t.Item2);
                    // A repeated id overwrites its earlier output.
                    _outputs.AddOrUpdate(t.Item1, output, (_,_) => output);
                }

                // Leaving before the emptiness check lets this loop pick up an input added while
                // it was still counted, which may have been refused its own loop.
                Exit();

                if (_inputs.IsEmpty)
                {
                    return;
                }

                if (Enter() > MaxProcessors)
                {
                    Exit();
                    return;
                }
            }
        }

        private int Enter()
        {
            int result;
            // The lock keeps the count change and the event change together, so the event state
            // matches the count.
            lock (_sync)
            {
                result = Interlocked.Increment(ref _processors);

                if (result == 1)
                {
                    _event.Reset();
                }
            }

            return result;
        }

        private void Exit()
        {
            lock (_sync)
            {
                if (Interlocked.Decrement(ref _processors) == 0)
                {
                    _event.Set();
                }
            }
        }

        public List<TID> GetIDs()
        {
            return _outputs.Keys.ToList();
        }

        public bool TryGetOutput(TID input, out TOut output)
        {
            // The output is removed, so a second call for the same id returns false.
            return _outputs.TryRemove(input, out output);
        }

        public Task WaitAsync()
        {
            // The event starts set, so this completes at once if no task was ever added.
            return _event.WaitAsync();
        }

        private const int MaxProcessors = 8;

        private readonly Func<TIn, TOut> _func;
        private int _processors;
        private readonly object _sync = new();
        private readonly AsyncManualResetEvent _event = new(true);
        private readonly ConcurrentBag<Tuple<TID, TIn>> _inputs = new();
        private readonly ConcurrentDictionary<TID, TOut> _outputs = new();
    }
}
