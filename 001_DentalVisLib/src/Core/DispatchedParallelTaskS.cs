/*
 * Wraps a caller-supplied synchronous or asynchronous delegate as a dispatched parallel task whose
 * value-type result is returned as a nullable, so an unsuccessful task yields null instead of a
 * default value. Each public constructor stores one delegate and registers the instance with the
 * dispatcher singleton. ExecuteTaskAsync runs the delegate, SetTaskResult stores its value under
 * FinishLock, and the WaitUntilFinished methods await completion and the epilogue before reading
 * it. Both wait methods can write a caller-supplied message to the running log when the task did
 * not succeed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP.Core;

namespace Dental.VisLib.Core;

public class DispatchedParallelTaskS<T> : DispatchedParallelTask where T : struct
{
    public delegate Task ExecuteAsyncS(DispatchedParallelTaskS<T> task);
    public delegate void ExecuteS(DispatchedParallelTaskS<T> task);
    private readonly ExecuteS _innerTask;
    private readonly ExecuteAsyncS _innerTaskAsyncS;
    /// <summary>
    /// Starts as default(T), so for int a successful task that never called SetTaskResult yields 0,
    /// not null.
    /// </summary>
    private T _result;

    public DispatchedParallelTaskS(
        ExecuteS innerTask,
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
        // The delegate is assigned before Add, so it is already set when the dispatcher receives
        // the instance.
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    public DispatchedParallelTaskS(
        ExecuteAsyncS innerTaskAsyncS,
        IEnumerable<eDentalObject> inputsR = null,
        IEnumerable<eDentalObject> inputsRW = null,
        IEnumerable<eDentalObject> inputsC = null,
        bool threadUnsafe = false,
        string cancellationID = null,
        bool failIfCannotStart = false,
        string familyLock = null)
        : this(inputsR, inputsRW, inputsC,threadUnsafe, cancellationID, failIfCannotStart, familyLock)
    {
        _innerTaskAsyncS = innerTaskAsyncS;
        ParallelAsyncTaskDispatcher.Instance.Add(this);
    }

    private DispatchedParallelTaskS
    (IEnumerable<eDentalObject> inputsR, IEnumerable<eDentalObject> inputsRW, IEnumerable<eDentalObject> inputsC, bool threadUnsafe, string cancellationID, bool failIfCannotStart, string familyLock)
        : base(inputsR, inputsRW, inputsC, threadUnsafe, cancellationID, failIfCannotStart, familyLock)
    {
    }

    /// <summary>
    /// The message is logged only when the task did not succeed and the text is not blank, so a
    /// null message or one of only spaces logs nothing.
    /// </summary>
    public async Task<T?> WaitUntilFinishedAndGetResult(string message = null)
    {
        lock(FinishLock)
        {
            if (Finished == true)
            {
                if (!Succeeded && !string.IsNullOrWhiteSpace(message))
                {
                    // The log write happens inside FinishLock, so it tests the same Succeeded
                    // value that decides the return.
                    RunningLog.Instance.WriteLine(message);
                }
                return Succeeded ? _result : null;
            }
        }
        // Do not lock here!
        await CompletionEvent.Task.ConfigureAwait(false);
        // C# does not allow await inside a lock body, so the epilogue runs with FinishLock
        // released, and the lock is taken again below.
        await EpilogueAsync();
            
        lock (FinishLock)
        {
            if (!Succeeded && !string.IsNullOrWhiteSpace(message))
            {
                RunningLog.Instance.WriteLine(message);
            }
            return Succeeded ? _result : null;
        }
    }
        
    /// <summary>
    /// Judged by SucceededEx instead of Succeeded, for both the log write and the returned value.
    /// </summary>
    public async Task<T?> WaitUntilFinishedAndGetResultEx(string message = null)
    {
        lock(FinishLock)
        {
            if (Finished)
            {
                if (!SucceededEx && !string.IsNullOrWhiteSpace(message))
                {
                    RunningLog.Instance.WriteLine(message);
                }
                return SucceededEx ? _result : null;
            }
        }
            
        // Do not lock here! 
        await CompletionEvent.Task.ConfigureAwait(false);
        await EpilogueAsync();
            
        lock (FinishLock)
        {
            if (!SucceededEx && !string.IsNullOrWhiteSpace(message))
            {
                RunningLog.Instance.WriteLine(message);
            }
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
        // When the prologue returns true, neither delegate runs.
        if (await ExecutionPrologue())
        {
            return;
        }
        // The null-conditional call yields null when the synchronous constructor was used; any
        // asynchronous delegate finishes before the synchronous one is invoked.
        await (_innerTaskAsyncS?.Invoke(this)).AwaitIfNonNull();
        _innerTask?.Invoke(this);
    }

    /// <summary>
    /// Builds and registers a new task whose delegate calls FailTask with a generic exception.
    /// </summary>
    public static DispatchedParallelTaskS<T> GetFailedTaskS()
    {
        return new DispatchedParallelTaskS<T>(
            _ => { _.FailTask(new Exception("Generic Failed Task"));},
            null,
            null,
            null
        );
    }

    public static DispatchedParallelTaskS<T> GetCompletedTask(T? value = null)
    {
        return new DispatchedParallelTaskS<T>(
            t =>
            {
                // A null value skips SetTaskResult and leaves _result at default(T): for int,
                // GetCompletedTask() yields 0 if the task succeeds, while GetCompletedTask(5)
                // yields 5.
                if (value != null)
                {
                    t.SetTaskResult((T)value);
                }
            },
            null,
            null,
            null
        );
    }
}
