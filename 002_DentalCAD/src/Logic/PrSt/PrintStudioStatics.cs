/*
 * Resolves the folders a print workflow uses, based on DataStorage folder properties and the app
 * mode after PrintingWTDLPL.Transform. Each async getter creates or opens a subfolder named by the
 * "WorkingFolder" resource string plus a mode-dependent suffix. The working and watched getters
 * also cache the resolved path in static fields, which WorkingFolder and WatchedFolder expose.
 * Those properties stay null until the matching async getter has run.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.Resources;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

public static class PrintStudioStatics
{
    /// <summary>
    /// Null before any call; an empty string when the last call resolved no folder.
    /// </summary>
    private static string? _workingFolder;
    private static string? _watchedFolder;



    public static string? WorkingFolder => _workingFolder;
    public static string? WatchedFolder => _watchedFolder;



    public static IAsyncPropertyByType<LTSFolder?> GetWorkingFolderProperty() => DataStorage.SceneFolder;

    /// <summary>
    /// PRS mode watches the root folder and every other mode the scene folder;
    /// GetWatchedFolderEventHandler must make the same choice so the event matches the folder.
    /// </summary>
    public static IAsyncPropertyByType<LTSFolder?> GetWatchedFolderProperty() => PrintingWTDLPL.Transform(AppModeProperty.Value) switch
    {
        EAppMode.PRS => DataStorage.RootFolder,
        _ => DataStorage.SceneFolder,
    };
    public static IAsyncPropertyByType<LTSFolder?> GetStorageFolderProperty() => DataStorage.RootFolder;


    public static AsyncEventHandler<LTSFolder?> GetWatchedFolderEventHandler() => PrintingWTDLPL.Transform(AppModeProperty.Value) switch
    {
        EAppMode.PRS => DataStorage.OnRootFolderChangedAsync,
        _ => DataStorage.OnSceneFolderChangedAsync,
    };



    public static async Task<LTSFolder?> GetWorkingFolderAsync()
    {
        var appMode = PrintingWTDLPL.Transform(AppModeProperty.Value);
        // When Transform changes the mode, no folder is created and the cached path is cleared
        // rather than left stale.
        if (appMode != AppModeProperty.Value) { _workingFolder = string.Empty; return null; }
        var folder = GetWorkingFolderProperty()?.ReadonlyValue;
        var res = string.Empty;
        if (folder is not null)
        {
            var suffix = string.Empty;
            // Suffix is empty here, so with the default string the folder is "Working Folder"
            // under the scene folder.
            folder = await folder!.CreateFolderAsync(GetStringOrDefault("WorkingFolder", "Working Folder") + suffix, CreationCollisionOption.OpenIfExists);
            res = folder!.Path;
            // Only the DE, NC and PRS modes take over files from a working folder left inside the
            // project.
            if (appMode is EAppMode.DE or EAppMode.NC or EAppMode.PRS)
            {
                var src = DataStorage.ProjectFolder?.ReadonlyValue;
                if (src is not null) src = await src!.TryGetFolderAsync(GetStringOrDefault("WorkingFolder", "Working Folder") + suffix);
                if (src is not null)
                {
                    var files = await src!.GetFilesAsync();
                    foreach (var file in files) { await file.MoveAsync(folder); }
                    // Directory.Move throws if the target already holds a directory of that name,
                    // which would stop the run before the delete.
                    foreach (var dir in System.IO.Directory.GetDirectories(src!.Path)) { System.IO.Directory.Move(dir, System.IO.Path.Combine(folder!.Path, System.IO.Path.GetFileName(dir))); }
                    // The delete is permanent, so subfolders of the old working folder are moved
                    // along with the top-level files before it.
                    await src.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
            }
        }
        _workingFolder = res;

        return folder;
    }
    public static async Task<LTSFolder?> GetWatchedFolderAsync()
    {
        var folder = GetWatchedFolderProperty()?.ReadonlyValue;
        var res = string.Empty;
        if (folder is not null)
        {
            // In PRS mode this yields "Working Folder.CAM" under the root; otherwise it is the
            // same scene subfolder that GetWorkingFolderAsync uses.
            var suffix = PrintingWTDLPL.Transform(AppModeProperty.Value) == EAppMode.PRS ? ".CAM" : string.Empty;
            folder = await folder!.CreateFolderAsync(GetStringOrDefault("WorkingFolder", "Working Folder") + suffix, CreationCollisionOption.OpenIfExists);
            res = folder!.Path;
        }
        _watchedFolder = res;

        return folder;
    }
    public static async Task<LTSFolder?> GetStorageFolderAsync()
    {
        var folder = GetStorageFolderProperty()?.ReadonlyValue;
        if (folder is not null)
        {
            // Always under the root folder, e.g. "Working Folder.CAD" outside PRS mode; no path is
            // cached here.
            var suffix = PrintingWTDLPL.Transform(AppModeProperty.Value) == EAppMode.PRS ? ".CAM" : ".CAD";
            folder = await folder!.CreateFolderAsync(GetStringOrDefault("WorkingFolder", "Working Folder") + suffix, CreationCollisionOption.OpenIfExists);
        }

        return folder;
    }
}
