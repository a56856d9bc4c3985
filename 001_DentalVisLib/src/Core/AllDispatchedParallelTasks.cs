/*
 * Wraps a per-object callback over a batch of eDentalObject items into a DispatchedParallelTask,
 * in three shapes (untyped, class-typed and struct-typed results), each with a synchronous and an
 * asynchronous callback. Each public Batch or BatchAsync copies the input to an array. It returns
 * an already completed task when that array is empty, and otherwise builds a task whose body sets
 * PreventFetching and then runs the matching loop. The loop walks the objects in order and updates
 * Progress. It skips objects that fail ExistsInSm unless createOnly is set, calls the callback,
 * and adds the object to the task output unless the callback returned true or the batch is
 * readOnly or deleteOnly. The readOnly and createOnly flags also choose which of three array slots
 * the task constructor receives.
 */
using Dental.VisLibPP.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.VisLib.Core
{
  public static class AllDispatchedParallelTasks
  {
    /// <summary>
    /// Async callback for one object, where the int is its zero-based position in the batch;
    /// returning true means the object must not be added to the task output.
    /// </summary>
    public delegate Task<bool> BatchProcessingAsync(
      DispatchedParallelTask t, eDentalObject o, int i);

    /// <summary>
    /// Synchronous form of BatchProcessingAsync, with the same meaning for its arguments and return
    /// value.
    /// </summary>
    public delegate bool BatchProcessing(
      DispatchedParallelTask t, eDentalObject o, int i);

    /// <summary>
    /// Builds the task for a synchronous batch. The three arrays after the body follow the flags:
    /// readOnly alone gives (input, null, null), createOnly gives (null, null, input) whether or
    /// not readOnly is set, and no flag gives (null, input, null). deleteOnly leaves them unchanged
    /// and only affects output in InternalBatch.
    /// </summary>
    public static DispatchedParallelTask Batch(
      IEnumerable<eDentalObject> os, BatchProcessing func,
      bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false)
    {
      // Reuses the caller's array when given one and otherwise enumerates once; input is then a
      // separate copy passed to the task constructor, while the body loops over oa.
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      // With no objects the callback never runs and PreventFetching is never set; a finished task
      // is returned instead.
      if (input.Length == 0)
      {
        return DispatchedParallelTask.GetCompletedTask();
      }
      return new DispatchedParallelTask(
        e =>
        {
          // Set before the loop starts, so every callback call in this batch sees the same
          // PreventFetching value.
          e.PreventFetching = preventFetching;
          InternalBatch(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Runs the whole batch inside the task body; unlike the other loops it is public, so it can be
    /// driven directly with an existing task.
    /// </summary>
    public static void InternalBatch(IEnumerable<eDentalObject> os, BatchProcessing func, DispatchedParallelTask t,
      bool readOnly, bool createOnly, bool deleteOnly)
    {
      // Starts at -1 so the increment at the top of each pass yields zero-based indices, even when
      // a pass ends early with continue.
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        // Progress is counter/max taken before each object. With 4 objects it goes 0, 0.25, 0.5,
        // 0.75 and never reaches 1 inside this loop; with 0 or 1 object it stays null.
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          // An object for which ExistsInSm is false is skipped without calling func and without
          // output, except in createOnly batches, where every object reaches func.
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          // A true result from the callback drops the object from the output.
          if (func(t, o, counter))
          {
            continue;
          }
          // Read-only and delete-only batches never add output, even when the callback returns
          // false.
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          // The exception is recorded on the task and the loop moves on to the next object, so one
          // failing object does not stop the rest.
          t.FailTask(e);
        }
      }
    }

    /// <summary>
    /// Async counterpart of Batch, with the same flags, array slots and empty-input shortcut, but
    /// the task body awaits the loop.
    /// </summary>
    public static DispatchedParallelTask BatchAsync(
      IEnumerable<eDentalObject> os, BatchProcessingAsync func, bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false)
    {
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      if (input.Length == 0)
      {
        return DispatchedParallelTask.GetCompletedTask();
      }
      return new DispatchedParallelTask(
        async e =>
        {
          e.PreventFetching = preventFetching;
          await InternalBatchAsync(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Same steps as InternalBatch, but it awaits func for each object in turn, so the callbacks
    /// run one after another rather than concurrently.
    /// </summary>
    private static async Task InternalBatchAsync(IEnumerable<eDentalObject> os, BatchProcessingAsync func, DispatchedParallelTask t,
      bool readOnly, bool createOnly, bool deleteOnly)
    {
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          if (await func(t, o, counter))
          {
            continue;
          }
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          // As in the synchronous loop, an exception from the awaited callback goes to FailTask
          // and the next object is still processed.
          t.FailTask(e);
        }
      }
    }

    /// <summary>
    /// Callback for batches whose task carries a result of reference type T; the index and return
    /// value mean the same as in BatchProcessing.
    /// </summary>
    public delegate bool BatchProcessingC<T>(
      DispatchedParallelTaskC<T> t, eDentalObject o, int i) where T : class;

    public delegate Task<bool> BatchProcessingAsyncC<T>(
      DispatchedParallelTaskC<T> t, eDentalObject o, int i) where T : class;

    /// <summary>
    /// Reference-type variant of Batch; an empty input returns a completed task whose result is
    /// default, which is null for a class.
    /// </summary>
    public static DispatchedParallelTaskC<T> Batch<T>(
      IEnumerable<eDentalObject> os, BatchProcessingC<T> func, 
      bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false) where T : class
    {
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      if (input.Length == 0)
      {
        return DispatchedParallelTaskC<T>.GetCompletedTask(default);
      }
      return new DispatchedParallelTaskC<T>(
        e =>
        {
          e.PreventFetching = preventFetching;
          InternalBatch(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Same loop as the untyped InternalBatch, applied to a DispatchedParallelTaskC&lt;T&gt;.
    /// </summary>
    private static void InternalBatch<T>(IEnumerable<eDentalObject> os, BatchProcessingC<T> func, DispatchedParallelTaskC<T> t,
      bool readOnly, bool createOnly, bool deleteOnly) where T : class
    {
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          if (func(t, o, counter))
          {
            continue;
          }
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          t.FailTask(e);
        }
      }
    }

    /// <summary>
    /// Async reference-type variant, sharing the flag handling and empty-input result of
    /// Batch&lt;T&gt;.
    /// </summary>
    public static DispatchedParallelTaskC<T> BatchAsync<T>(
      IEnumerable<eDentalObject> os, BatchProcessingAsyncC<T> func, bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false) where T : class
    {
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      if (input.Length == 0)
      {
        return DispatchedParallelTaskC<T>.GetCompletedTask(default);
      }
      return new DispatchedParallelTaskC<T>(
        async e =>
        {
          e.PreventFetching = preventFetching;
          await InternalBatchAsync(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Awaits each callback in order, as InternalBatchAsync does.
    /// </summary>
    private static async Task InternalBatchAsync<T>(IEnumerable<eDentalObject> os, BatchProcessingAsyncC<T> func, DispatchedParallelTaskC<T> t,
      bool readOnly, bool createOnly, bool deleteOnly) where T : class
    {
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          if (await func(t, o, counter))
          {
            continue;
          }
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          t.FailTask(e);
        }
      }
    }

    /// <summary>
    /// Struct-constrained counterparts; the overloads below differ from the class versions only in
    /// the constraint and the task type.
    /// </summary>
    public delegate bool BatchProcessingS<T>(
      DispatchedParallelTaskS<T> t, eDentalObject o, int i) where T : struct;

    public delegate Task<bool> BatchProcessingAsyncS<T>(
      DispatchedParallelTaskS<T> t, eDentalObject o, int i) where T : struct;

    /// <summary>
    /// Empty input gives a completed task whose result is default(T), the zero value of the struct,
    /// for example 0 for int or false for bool.
    /// </summary>
    public static DispatchedParallelTaskS<T> Batch<T>(
      IEnumerable<eDentalObject> os, BatchProcessingS<T> func,
      bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false) where T : struct
    {
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      if (input.Length == 0)
      {
        return DispatchedParallelTaskS<T>.GetCompletedTask(default);
      }
      return new DispatchedParallelTaskS<T>(
        e =>
        {
          e.PreventFetching = preventFetching;
          InternalBatch(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Same loop as the other InternalBatch overloads, applied to a
    /// DispatchedParallelTaskS&lt;T&gt;.
    /// </summary>
    private static void InternalBatch<T>(IEnumerable<eDentalObject> os, BatchProcessingS<T> func, DispatchedParallelTaskS<T> t,
      bool readOnly, bool createOnly, bool deleteOnly) where T : struct
    {
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          if (func(t, o, counter))
          {
            continue;
          }
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          t.FailTask(e);
        }
      }
    }

    /// <summary>
    /// Async struct variant with the same flag-to-slot mapping as Batch.
    /// </summary>
    public static DispatchedParallelTaskS<T> BatchAsync<T>(
      IEnumerable<eDentalObject> os, BatchProcessingAsyncS<T> func, bool threadUnsafe = false,
      bool readOnly = false, bool createOnly = false, bool deleteOnly = false, bool preventFetching = false) where T : struct
    {
      var oa = os as eDentalObject[] ?? os.ToArray();
      var input = oa.ToArray();
      if (input.Length == 0)
      {
        return DispatchedParallelTaskS<T>.GetCompletedTask(default);
      }
      return new DispatchedParallelTaskS<T>(
        async e =>
        {
          e.PreventFetching = preventFetching;
          await InternalBatchAsync(oa, func, e, readOnly, createOnly, deleteOnly);
        },
        readOnly && !createOnly ? input : null,
        readOnly || createOnly ? null : input,
        createOnly ? input : null,
        threadUnsafe);
    }

    /// <summary>
    /// Awaits each callback sequentially; failures are passed to FailTask per object.
    /// </summary>
    private static async Task InternalBatchAsync<T>(IEnumerable<eDentalObject> os, BatchProcessingAsyncS<T> func, DispatchedParallelTaskS<T> t,
      bool readOnly, bool createOnly, bool deleteOnly) where T : struct
    {
      var counter = -1;
      var objarr = os as eDentalObject[] ?? os.ToArray();
      var max = objarr.Count();
      foreach (var o in objarr)
      {
        counter++;
        t.Progress = max < 2 ? (float?)null : (float)counter / max;

        // Execute
        try
        {
          if (!createOnly && !o.ExistsInSm())
          {
            continue;
          }
          if (await func(t, o, counter))
          {
            continue;
          }
          if (readOnly || deleteOnly)
          {
            continue;
          }
          t.AddOutput(o);
        }
        catch (Exception e)
        {
          t.FailTask(e);
        }
      }
    }

  }
}
