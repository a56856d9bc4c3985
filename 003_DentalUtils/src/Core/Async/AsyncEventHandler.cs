/*
 * Keeps a set of asynchronous callbacks and runs them as an event, returning one task for the
 * whole batch; the second class does the same for callbacks that take an argument of type T. Every
 * member locks on the lazily built set, so registering and invoking from different threads do not
 * interleave, and the set is allocated only on the first Add or non-empty SetTargets. Handlers are
 * started inside the lock on the caller's thread, and their tasks are gathered into an array
 * handed to WhenAllNonNull. GetAndResetTargets and SetTargets let a caller take the whole handler
 * set out and later put it back.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.Core.Async
{
    public class AsyncEventHandler
    {
        public delegate Task TargetDelegate();
        
        /// <summary>
        /// Built without thread safety because every access happens inside lock on this same Lazy
        /// object; as a HashSet it keeps one entry per equal delegate, so the same method on the
        /// same target is stored once.
        /// </summary>
        readonly Lazy<HashSet<TargetDelegate>> _targets = new Lazy<HashSet<TargetDelegate>>(false);

        /// <summary>
        /// Shared placeholder: every member returns early for it, so handlers are never stored on
        /// it and invoking it always yields a completed task.
        /// </summary>
        public static readonly AsyncEventHandler Empty = new AsyncEventHandler();
        
        public Task InvokeAsync()
        {
           if (this == Empty) return Task.CompletedTask;
           Task[] nullableTasks;
           // ToArray copies the handlers before any runs, so a handler that synchronously adds or
           // removes handlers on this thread (the lock is reentrant) changes the set without
           // breaking the enumeration.
           lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
           {
              // Checking IsValueCreated avoids allocating the set when nothing was ever added.
              if (!_targets.IsValueCreated) return Task.CompletedTask;
              nullableTasks = _targets.Value.ToArray().Select(t => t?.Invoke()).ToArray();
           }
           // An entry is null when a stored delegate is null; the combined wait is built after the
           // lock is released, so waiting on handlers does not hold it.
           return nullableTasks.WhenAllNonNull();
        }

        public void InvokeNoWait()
        {
            if (this == Empty) return;
            Task[] targets;
            lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
            {
                if (!_targets.IsValueCreated) return;
                targets = _targets.Value.ToArray().Select(t => t?.Invoke()).ToArray();
            };

            // The handlers were already started inside the lock; Task.Run only moves the combined
            // wait to the thread pool and nothing observes its result, so the caller returns
            // without waiting.
            Task.Run(() => targets.WhenAllNonNull());
        }

        public Task InvokeOnceAsync()
        {
            if (this == Empty) return Task.CompletedTask;
            Task[] nullableTasks;
            lock (_targets) //Exclusive Lock since we clearing a list here.
            {
                if (!_targets.IsValueCreated) return Task.CompletedTask;
                nullableTasks = _targets.Value.ToArray().Select(t => t?.Invoke()).ToArray();
                // Clearing under the same lock as the invocation means each handler registered at
                // that moment runs once through this call; a handler that synchronously registers
                // itself again while running is cleared as well.
                _targets.Value.Clear();
            }
            return nullableTasks.WhenAllNonNull();
        }

        public void Add(TargetDelegate callback)
        {
            if (this == Empty) return;
            lock (_targets)
            {
                // Reading Value here is what creates the set on the first Add.
                if (!_targets.Value.Contains(callback)) _targets.Value.Add(callback);
            }
        }
        
        public void Remove(TargetDelegate callback)
        {
            if (this == Empty) return;
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return;
                _targets.Value.Remove(callback);
            }
        }

        public void Reset()
        {
            if (this == Empty) return;
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return;
                _targets.Value.Clear();
            }
        }

        public bool HasBindings()
        {
            if (this == Empty) return false;
            lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
            {
                // A set that was allocated and later emptied still reports false.
                return _targets.IsValueCreated && _targets.Value.Any();
            }                
        }

        public TargetDelegate[] GetAndResetTargets()
        {
            if (this == Empty) return Array.Empty<TargetDelegate>();
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return Array.Empty<TargetDelegate>();
                // The copy is taken before Clear so the returned array keeps the handlers; passing
                // it to SetTargets later restores them.
                var result = _targets.Value.ToArray();
                _targets.Value.Clear();
                return result;
            }
        }

        public void SetTargets(TargetDelegate[] targets)
        {
            if (this == Empty) return;
            // An empty array returns before taking the lock, leaving the set unallocated; repeated
            // entries collapse because the HashSet ignores adds of a delegate it already holds.
            if (!targets.Any()) return;
            lock (_targets)
            {
                foreach (var target in targets)
                {
                    _targets.Value.Add(target);
                }
            }
        }
    }

    /// <summary>
    /// Same design as the non-generic handler, with args passed unchanged to every callback; this
    /// variant has no InvokeOnceAsync.
    /// </summary>
    public class AsyncEventHandler<T>
    {
        public delegate Task TargetDelegate(T args);
        
        readonly Lazy<HashSet<TargetDelegate>> _targets = new Lazy<HashSet<TargetDelegate>>(false);

        public static readonly AsyncEventHandler<T> Empty = new AsyncEventHandler<T>();
        
        public Task InvokeAsync(T args)
        {
            if (this == Empty) return Task.CompletedTask;
            Task[] nullableTasks;
            lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
            {
                if (!_targets.IsValueCreated) return Task.CompletedTask;
                nullableTasks = _targets.Value.ToArray().Select(t => t?.Invoke(args)).ToArray();
            }

            return nullableTasks.WhenAllNonNull();
        }

        public void InvokeNoWait(T args)
        {
            if (this == Empty) return;
            Task[] targets;
            lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
            {
                if (!_targets.IsValueCreated) return;
                targets = _targets.Value.ToArray().Select(t => t?.Invoke(args)).ToArray();
            }
            
            // As in the non-generic version, handlers already started inside the lock; Task.Run
            // only detaches the wait from the caller.
            Task.Run(() => targets.WhenAllNonNull());
        }

        public void Add(TargetDelegate callback)
        {
            if (this == Empty) return;
            lock (_targets)
            {
                if (!_targets.Value.Contains(callback)) _targets.Value.Add(callback);
            }
        }

        public void Remove(TargetDelegate callback)
        {
            if (this == Empty) return;
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return;
                _targets.Value.Remove(callback);
            }
        }

        public void Reset()
        {
            if (this == Empty) return;
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return;
                _targets.Value.Clear();
            }
        }

        public bool HasBindings()
        {
            if (this == Empty) return false;
            lock (_targets) //We don't need Exclusive Lock since no one will modify list, just use copy of it.
            {
                return _targets.IsValueCreated && _targets.Value.Any();
            }
        }

        public TargetDelegate[] GetAndResetTargets()
        {
            if (this == Empty) return Array.Empty<TargetDelegate>();
            lock (_targets)
            {
                if (!_targets.IsValueCreated) return Array.Empty<TargetDelegate>();
                var result = _targets.Value.ToArray();
                _targets.Value.Clear();
                return result;
            }
        }

        public void SetTargets(TargetDelegate[] targets)
        {
            if (this == Empty) return;
            if (!targets.Any()) return;
            lock (_targets)
            {
                foreach (var target in targets)
                {
                    _targets.Value.Add(target);
                }
            }
        }
    }
}
