/*
 * Gathers the options a watcher is built with into one immutable object: subdirectory search,
 * serial handling, difference mode, file grouping, two dispatchers and an optional pause flag.
 * Every field is readonly and set once by the constructor, whose defaults make a call with no
 * arguments valid.
 */
using Dental.Utils.Core.Dispatching;
using Dental.Utils.MVVM;
using Windows.Storage;
using Windows.Storage.Search;

namespace Dental.Utils.Core.IO;

public class BaseWatcherCtorArgs
{

    /// <summary>Performe subdirectory search.</summary>
    public readonly bool Recursive;
    public readonly bool Serial;
    public readonly bool FullDifference;

    public readonly bool UseFileGrouping;
    public readonly AsyncTaskDispatcher ItemsProcessingDispatcher;
    /// <summary>Dispatcher for the file operations; a new one is created when none is given.</summary>
    public readonly AsyncTaskDispatcher OperatingDispatcher;
    public readonly MVVM.ManagedProperties.IPropertyByType<bool>? Paused;

    public BaseWatcherCtorArgs(bool serial = false, bool recursive = true, AsyncTaskDispatcher? itemsProcessingDispatcher = null, AsyncTaskDispatcher? operatingDispatcher = null, MVVM.ManagedProperties.IPropertyByType<bool>? paused = null, bool fullDifference = false, bool useFileGrouping = false)
    {
        FullDifference = fullDifference;
        Paused = paused;
        Recursive = recursive;
        Serial = serial;
        ItemsProcessingDispatcher = itemsProcessingDispatcher;
        // Unlike ItemsProcessingDispatcher, which stays null when none is passed, this field is
        // never null.
        OperatingDispatcher = operatingDispatcher ?? new AsyncTaskDispatcher(null);
        UseFileGrouping = useFileGrouping;
    }

}
