using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.VisLib.Core;

namespace Dental.VisLib;

public static partial class Extensions
{
    /// <summary>
    /// Runs the action inside the task; an exception it throws fails the task instead of
    /// escaping.
    /// </summary>
    public static void SafeExecute(this DispatchedParallelTask t, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            t.FailTask(e);
        }
    }

    /// <summary>Waits for every task given that is not null.</summary>
    public static Task WhenAllNonNull(params Task?[] tasks) => Task.WhenAll(tasks.Where(t => t is not null)!);
}
