/*
 * Wraps a caller-supplied synchronous or asynchronous delegate as a dispatched parallel task whose
 * result is a reference type. Each public constructor stores one delegate and then registers the
 * instance with the dispatcher singleton. ExecuteTaskAsync runs that delegate, which publishes its
 * value through SetTaskResult, and callers await a WaitUntilFinished method to read it. The shown
 * code only reads or writes _result under FinishLock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Core;

public class DispatchedParallelTaskC<T> : DispatchedParallelTask where T : class
{
    public delegate Task ExecuteAsyncC(DispatchedParallelTaskC<T> task);
    public delegate void ExecuteC(DispatchedParallelTaskC<T> task);
    /// <summary>
    /// Holds the value from the last SetTaskResult call, and stays null if the delegate never calls
    /// it.
    /// </summary>
    private T _result;
    private readonly ExecuteC _innerTask;
    private readonly ExecuteAsyncC _innerTaskAsyncC;

    public DispatchedParallelTaskC(
        ExecuteC innerTask,
        IEnumerable<eDentalObject> inputsR = null,
        IEnumerable<eDentalObject> inputsRW = null,
        IEnumerable<eDentalObject> inputsC = null,
        bool threadUnsafe = false,
        string cancellationID = null,
        bool failIfCannotStart = false,
        string familyLock = null)
        : this(inputsR, inputsRW, inputsC,threadUnsafe, cancellationID, failIfCannotStart, familyLock)
    {
        _innerTask = innerTask;
        // The delegate is assigned before Add, so it is already in place when the dispatcher
        // receives the instance.
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    public DispatchedParallelTaskC(
        ExecuteAsyncC innerTaskAsyncC,
        IEnumerable<eDentalObject> inputsR = null,
        IEnumerable<eDentalObject> inputsRW = null,
        IEnumerable<eDentalObject> inputsC = null,
        bool threadUnsafe = false,
        string cancellationID = null,
        bool failIfCannotStart = false,
        string familyLock = null)
        : this(inputsR, inputsRW, inputsC,threadUnsafe, cancellationID, failIfCannotStart, familyLock)
    {
        _innerTaskAsyncC = innerTaskAsyncC;
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    private DispatchedParallelTaskC(IEnumerable<eDentalObject> inputsR, IEnumerable<eDentalObject> inputsRW, IEnumerable<eDentalObject> inputsC, bool threadUnsafe, string cancellationID, bool failIfCannotStart, string familyLock)
        : base(inputsR, inputsRW, inputsC, threadUnsafe, cancellationID, failIfCannotStart, familyLock)
    {
    }

    /// <summary>
    /// Returns null both on failure and when no result was set, so a null return alone does not
    /// mean the task failed.
    /// </summary>
    public async Task<T> WaitUntilFinishedAndGetResult()
    {
        // On this fast path an already finished task returns at once, without awaiting
        // EpilogueAsync.
        lock(FinishLock)
        {
            if (Finished == true)
            {
                return Succeeded ? _result : null;
            }
        }
        // Do not lock here! 
        await CompletionEvent.Task.ConfigureAwait(false);
        // C# does not allow await inside a lock body, so the epilogue runs with FinishLock
        // released, and the lock is taken again below to read the result.
        await EpilogueAsync();
            
        lock (FinishLock)
        {
            return Succeeded ? _result : null;
        }
    }

    /// <summary>
    /// Follows the same flow as WaitUntilFinishedAndGetResult but decides on SucceededEx instead of
    /// Succeeded.
    /// </summary>
    public async Task<T> WaitUntilFinishedAndGetResultEx()
    {
        lock(FinishLock)
        {
            if (Finished == true)
            {
                return SucceededEx ? _result : null;
            }
        }
            
        // Do not lock here! 
        await CompletionEvent.Task.ConfigureAwait(false);
        await EpilogueAsync();
            
        lock (FinishLock)
        {
            return SucceededEx ? _result : null;
        }
    }

    public void SetTaskResult(T taskResult)
    {
        lock(FinishLock)
        {
            _result = taskResult;
        }
    }

    internal override async Task ExecuteTaskAsync()
    {
        // When the prologue returns true the method stops here and neither delegate runs.
        if (await ExecutionPrologue())
        {
            return;
        }
        // The null-conditional call yields null when the synchronous constructor was used; any
        // asynchronous delegate finishes before the synchronous one is invoked.
        await (_innerTaskAsyncC?.Invoke(this)).AwaitIfNonNull();
        _innerTask?.Invoke(this);
    }

    /// <summary>
    /// Builds and registers a new task whose delegate calls FailTask with a generic exception.
    /// </summary>
    public static DispatchedParallelTaskC<T> GetFailedTaskC()
    {
        return new DispatchedParallelTaskC<T>(
            _ => { _.FailTask(new Exception("Generic Failed Task"));},
            null,
            null,
            null
            );
    }

    /// <summary>
    /// Nothing runs here; the new task goes to the dispatcher like any other, and its delegate
    /// later stores value.
    /// </summary>
    public static DispatchedParallelTaskC<T> GetCompletedTask(T value = null)
    {
        return new DispatchedParallelTaskC<T>(
            _ => { _.SetTaskResult(value);},
            null,
            null,
            null
            );
    }
}
