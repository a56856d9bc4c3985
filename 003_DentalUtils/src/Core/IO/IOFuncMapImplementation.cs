/*
 * Runs file-system, process, registry and watcher operations on the thread pool and turns the
 * loosely typed values returned by BackgroundProcess.Implementations into the typed results that
 * IOFuncMap declares. The private Template helpers differ only in how they read the returned
 * object: pass it through, cast it with a default fallback, convert it with a supplied function,
 * or map a false bool to a negative IOResult and any other unexpected value to Failed. Watcher
 * calls go to IOWatchersControl.Instance instead. A single shared instance is held in a nested
 * class behind a private constructor.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Dental.Utils.Core.IO;

[Singleton]
public class IOFuncMapImplementation: IOFuncMap
{
    /// <summary>
    /// Runs the action on the thread pool, so an exception it throws faults the returned task
    /// rather than reaching the caller directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Task TemplateAsync(Action a)
    {
        return Task.Run(a);
    }

    /// <summary>
    /// Returns whatever the function produces unchanged, including null, so callers using this
    /// helper see raw results.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Task<T> TemplateAsync<T>(Func<T> f)
    {
        return Task.Run(f);
    }

    /// <summary>
    /// Produces three outcomes: a false bool gives NegativeResult, a value of type T gives a
    /// success, and anything else, including null or true when T is not bool, gives Failed. For T =
    /// long, 42L gives a result of 42, false gives NegativeResult and null gives Failed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Task<IOResult<T>> TemplateBoolFailureAsync<T>(Func<object> f)
    {
        return Task.Run(() =>
        {
            var ret = f();
            // The bool test comes first, so when T is bool a returned false becomes NegativeResult
            // rather than a success carrying false.
            if (ret is bool b && !b) return IOResult<T>.NegativeResult;
            return ret is T t ? new IOResult<T>(t) : IOResult<T>.Failed;
        });
    }

    /// <summary>
    /// Any value that is not a T becomes default(T): null for byte[] and string, 0 for long.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Task<T> TemplateCastAsync<T>(Func<object> f)
    {
        return Task.Run(() =>
        {
            var ret = f();
            return ret is T t ? t : default(T);
        });
    }

    /// <summary>
    /// The converter runs only when the value is a T; otherwise the result is default(TX), which is
    /// null for LTSFolder and LTSFile and false for bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Task<TX> TemplateRecastAsync<T, TX>(Func<object> f, Func<T, TX> recast)
    {
        return Task.Run(() =>
        {
            var ret = f();
            return ret is T t ? recast(t) : default(TX);
        });
    }

    /// <summary>
    /// Each tuple from the listing supplies a name joined onto path, and its other three items are
    /// passed to TimedObject in order.
    /// </summary>
    public override Task<FoundObjects> ListFilesAsync(string path)
        => TemplateAsync(() => {
            var ret = new FoundObjects(true);
            var data = BackgroundProcess.Implementations.ListFilesJson(path);
            // Path.Combine joins folder and name, so "C:\cases" and "a.stl" give "C:\cases\a.stl";
            // a rooted name replaces the folder entirely.
            ret.Objects.AddRange(data.Select(f => new TimedObject<string>(System.IO.Path.Combine(path, f.Item1), f.Item2, f.Item3, f.Item4)));
            return ret;
        });

    /// <summary>
    /// Same shape as ListFilesAsync; only the listing call differs.
    /// </summary>
    public override Task<FoundObjects> ListAllFilesAsync(string path)
        => TemplateAsync(() => {
            var ret = new FoundObjects(true);
            var data = BackgroundProcess.Implementations.ListAllFilesJson(path);
            ret.Objects.AddRange(data.Select(f => new TimedObject<string>(System.IO.Path.Combine(path, f.Item1), f.Item2, f.Item3, f.Item4)));
            return ret;
        });

    public override Task<FoundObjects> ListDirectoriesAsync(string path)
        => TemplateAsync(() => {
            var ret = new FoundObjects(true);
            var data = BackgroundProcess.Implementations.ListDirectoriesJson(path);
            ret.Objects.AddRange(data.Select(
                f => new TimedObject<string>(System.IO.Path.Combine(path, f.Item1), f.Item2, f.Item3, f.Item4)));
            return ret;
        });

    public override Task<FoundObjects> ListAllDirectoriesAsync(string path)
        => TemplateAsync(() => {
            var ret = new FoundObjects(true);
            var data = BackgroundProcess.Implementations.ListAllDirectoriesJson(path);
            ret.Objects.AddRange(data.Select(
                f => new TimedObject<string>(System.IO.Path.Combine(path, f.Item1), f.Item2, f.Item3, f.Item4)));
            return ret;
        });

    /// <summary>
    /// A result that is not a long comes back as 0, which callers cannot tell apart from a disk
    /// with no free space.
    /// </summary>
    public override Task<long> GetFreeSpaceAsync(string path)
        => TemplateCastAsync<long>(() => BackgroundProcess.Implementations.GetFreeSpace(path));

    public override Task<string> GetFileAttributesAsync(string path) => TemplateAsync<string>(() => {
        var ret = BackgroundProcess.Implementations.GetFileAttributes(path);
        // Null, empty and whitespace-only attribute strings are all returned as string.Empty, so
        // callers never receive null.
        return !string.IsNullOrWhiteSpace(ret) ? ret : string.Empty;
    });

    public override Task<string> GetDirectoryAttributesAsync(string path) => TemplateAsync<string>(() => {
        var ret = BackgroundProcess.Implementations.GetDirectoryAttributes(path);
        return !string.IsNullOrWhiteSpace(ret) ? ret : string.Empty;
    });

    /// <summary>
    /// With a suffix the zero-length file is made beside the file, e.g. "a.stl" and ".printed" give
    /// "a.stl.printed"; without one the file itself is truncated.
    /// </summary>
    public override Task ZeroFileAsync(LTSFile @this, string suffix = null)
        => TemplateAsync(() => BackgroundProcess.Implementations.ZeroFile(@this.Path + suffix));

    public override Task EmptyFileAsync(LTSFile @this)
        => TemplateAsync(() => BackgroundProcess.Implementations.EmptyFile(@this.Path));

    public override Task WriteFileRawAsync(LTSFile @this, byte[] content)
        => TemplateAsync(() => BackgroundProcess.Implementations.WriteBinaryFile(@this.Path, content));

    /// <summary>
    /// A missing file gives null.
    /// </summary>
    public override Task<byte[]> ReadAsBinaryRawAsync(LTSFile @this)
        => TemplateCastAsync<byte[]>(() => BackgroundProcess.Implementations.ReadBinaryFile(@this.Path));

    /// <summary>
    /// The position and length go straight to the preview call; a result that is not a byte array
    /// gives null.
    /// </summary>
    public override Task<byte[]> PreviewBinaryFileRawAsync(LTSFile @this, long position, long length)
        => TemplateCastAsync<byte[]>(() => BackgroundProcess.Implementations.PreviewBinaryFile(@this.Path, position, length));

    public override Task WriteFileRawAsync(LTSFile @this, string content, UnicodeEncoding encoding)
        => TemplateAsync(() => BackgroundProcess.Implementations.WriteTextFile(@this.Path, content, encoding.SetEncoding()));

    public override Task AppendFileRawAsync(LTSFile @this, string content, UnicodeEncoding encoding)
        => TemplateAsync(() => BackgroundProcess.Implementations.AppendTextFile(@this.Path, content, encoding.SetEncoding()));

    /// <summary>
    /// A missing file gives null.
    /// </summary>
    public override Task<string> ReadAsTextRawAsync(LTSFile @this, UnicodeEncoding encoding)
        => TemplateCastAsync<string>(() => BackgroundProcess.Implementations.ReadTextFile(@this.Path, encoding.SetEncoding()));

    /// <summary>
    /// True when the file exists in the folder and holds at least one byte.
    /// </summary>
    public override Task<bool> CheckNonZeroFile(LTSFolder @this, string name)
        => TemplateAsync(() => BackgroundProcess.Implementations.GetFileSize(System.IO.Path.Combine(@this.Path, name)) is long size && size > 0);

    /// <summary>
    /// Success carries the tuple, a false from the call gives NegativeResult, and any other value
    /// gives Failed.
    /// </summary>
    public override Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenFileAsync(string path)
        => TemplateBoolFailureAsync<Tuple<DateTime, DateTime, bool>>(() => BackgroundProcess.Implementations.OpenFileJson(path));

    public override Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenDirectoryAsync(string path)
        => TemplateBoolFailureAsync<Tuple<DateTime, DateTime, bool>>(() => BackgroundProcess.Implementations.OpenDirectoryJson(path));

    /// <summary>
    /// The option becomes three flags, of which at most one is true; any option other than the
    /// three compared here leaves all three false.
    /// </summary>
    public override Task<IOResult<string>> CreateFileAsync(string path, CreationCollisionOption option) =>
        TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CreateFile(
            path,
            option == CreationCollisionOption.ReplaceExisting,
            option == CreationCollisionOption.GenerateUniqueName,
            option == CreationCollisionOption.OpenIfExists));

    public override Task<IOResult<string>> CreateDirectoryAsync(string path, CreationCollisionOption option) =>
        TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CreateDirectory(
            path,
            option == CreationCollisionOption.ReplaceExisting,
            option == CreationCollisionOption.GenerateUniqueName,
            option == CreationCollisionOption.OpenIfExists));

    /// <summary>
    /// Returns true whenever Delete returns normally; if Delete throws, the task faults instead of
    /// yielding false.
    /// </summary>
    public override Task<bool> DeleteFileAsync(string path, StorageDeleteOption option)
        => TemplateAsync<bool>(() => {
            BackgroundProcess.Implementations.Safe.File.Delete(path);
            return true;
        });

    public override Task<bool> DeleteDirectoryAsync(string path, StorageDeleteOption option)
        => TemplateAsync<bool>(() => {
            BackgroundProcess.Implementations.Safe.Directory.Delete(path);
            return true;
        });

    /// <summary>
    /// A long from the call is the size, false gives NegativeResult, and any other value gives
    /// Failed.
    /// </summary>
    public override Task<IOResult<long>> GetFileSizeAsync(string path)
        => TemplateBoolFailureAsync<long>(() => BackgroundProcess.Implementations.GetFileSize(path));

    public override Task<IOResult<long>> GetDirectorySizeAsync(string path)
        => TemplateBoolFailureAsync<long>(() => BackgroundProcess.Implementations.GetDirectorySize(path));

    public override Task<bool> MoveDirectoryAsync(string fromPath, string to)
        => TemplateAsync<bool>(() => BackgroundProcess.Implementations.MoveDirectory(fromPath, to));

    /// <summary>
    /// The backup is made with the extension taken from Constants.BAK_EXTENSION.
    /// </summary>
    public override Task<bool> BackupFileAsync(string path)
        => TemplateAsync<bool>(() => BackgroundProcess.Implementations.BackupFile(path, Constants.BAK_EXTENSION));

    public override Task<bool> FilteredCopyAsync(string src, string dst, string include, string exclude)
        => TemplateAsync<bool>(() => BackgroundProcess.Implementations.FilteredCopy(src, dst, include, exclude));

    public override Task<bool> FilteredMoveAsync(string src, string dst, string include, string exclude)
        => TemplateAsync<bool>(() => BackgroundProcess.Implementations.FilteredMove(src, dst, include, exclude));

    /// <summary>
    /// Only two flags are derived here, so any option besides ReplaceExisting and
    /// GenerateUniqueName passes both as false.
    /// </summary>
    public override Task<IOResult<string>> CopyFileAsync(string src, string dst, NameCollisionOption option)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CopyFile(src, dst,
            option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName));

    public override Task<IOResult<string>> MoveFile2Async(string src, string dst, NameCollisionOption option)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.MoveFile2(src, dst,
            option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName));

    public override Task<IOResult<string>> CopyAndReplaceFileAsync(string src, string dst) =>
        TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CopyAndReplaceFile(src, dst));

    public override Task<IOResult<string>> MoveAndReplaceFileAsync(string src, string dst) =>
        TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.MoveAndReplaceFile(src, dst));

    public override Task<IOResult<string>> CopyDirectoryAsync(string src, string dst, NameCollisionOption option)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CopyDirectory(src, dst,
            option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName));

    public override Task<IOResult<string>> MoveDirectory2Async(string src, string dst, NameCollisionOption option)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.MoveDirectory2(src, dst,
            option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName));

    public override Task<bool> ZipDirectoryAsync(string src, string dst, string include, string exclude)
        => TemplateAsync<bool>(() => BackgroundProcess.Implementations.ZipDirectory(src, dst, include, exclude));

    public override Task<bool> UnzipArchiveAsync(string src, string dst) =>
        TemplateAsync<bool>(() => BackgroundProcess.Implementations.UnzipArchive(src, dst));

    /// <summary>
    /// A tuple from the open call becomes an LTSFolder built from path and the tuple's three items;
    /// any other result, such as false or null, yields null.
    /// </summary>
    public override Task<LTSFolder> DirectoryExistsAsync(string path) =>
        TemplateRecastAsync<Tuple<DateTime, DateTime, bool>, LTSFolder>(() => BackgroundProcess.Implementations.OpenDirectoryJson(path),
            t => t != null ? new LTSFolder(path, t.Item1, t.Item2, t.Item3) : null);

    /// <summary>
    /// Works like DirectoryExistsAsync, building an LTSFile from the file open call.
    /// </summary>
    public override Task<LTSFile> FileExistsAsync(string path) =>
        TemplateRecastAsync<Tuple<DateTime, DateTime, bool>, LTSFile>(() => BackgroundProcess.Implementations.OpenFileJson(path),
            t => t != null ? new LTSFile(path, t.Item1, t.Item2, t.Item3) : null);

    /// <summary>
    /// All paths travel as one string separated by '\0', so ["a", "b"] is sent as "a\0b"; a result
    /// that is not a bool array gives null, and a null paths array faults the task.
    /// </summary>
    public override Task<bool[]> FSObjectsExistAsync(string[] paths) =>
        TemplateCastAsync<bool[]>(() => BackgroundProcess.Implementations.CheckFSObjectsJson(string.Join('\0', paths)));

    /// <summary>
    /// Only the exact string "T" counts as existing; any other string, or a value that is not a
    /// string, gives false.
    /// </summary>
    public override Task<bool> FSObjectExistsAsync(string path) =>
        TemplateRecastAsync<string, bool>(() => BackgroundProcess.Implementations.CheckFSObject(path), s => string.Equals(s, "T"));

    /// <summary>
    /// Watcher results from IOWatchersControl.Instance are returned as produced, with only the move
    /// onto the thread pool added.
    /// </summary>
    public override Task<IOResult<Tuple<FileEntryChange[], bool>>> AddIOWatch(string path, string exts, bool recursive, string id, string content, bool fullDifference) =>
        TemplateAsync( () => IOWatchersControl.Instance.AddIOWatch(path, exts, recursive, id, content, fullDifference));

    public override Task<bool> RemoveIOWatchAsync(string id) =>
        TemplateAsync(() => IOWatchersControl.Instance.RemoveIOWatch(id));

    public override Task<IOResult<FileEntryChange[]>> SyncIOWatcherAsync(string id) =>
        TemplateAsync(() => IOWatchersControl.Instance.SyncIOWatcher(id));

    public override Task<bool> PauseIOWatchAsync(string id) =>
        TemplateAsync(() => IOWatchersControl.Instance.PauseIOWatch(id));

    public override Task<IOResult<FileEntryChange[]>> ResumeIOWatchAsync(string id) =>
        TemplateAsync(() => IOWatchersControl.Instance.ResumeIOWatch(id));

    /// <summary>
    /// A Failed outcome stays Failed; otherwise the result is true only when the call returned "T".
    /// NegativeResult has Processed set and a null Result, so it turns into a success carrying
    /// false.
    /// </summary>
    public override async Task<IOResult<bool>> CreateProcessAsync(string path, string arguments)
    {
        var ret = await TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.CreateProcess(path, arguments));
        return ret.Processed ? new IOResult<bool>(ret.Result == "T") : IOResult<bool>.Failed;
    }

    public override Task<bool> LaunchAsync(string path)
        => TemplateAsync(() => BackgroundProcess.Implementations.RunFile(path));

    public override Task<bool> OpenInExplorerAsync(string path)
        => TemplateAsync(() => BackgroundProcess.Implementations.OpenDirectoryInExplorer(path));

    /// <summary>
    /// A tuple from the lookup is the success value, false gives NegativeResult, and any other
    /// value gives Failed.
    /// </summary>
    public override Task<IOResult<Tuple<string, DateTime, DateTime, bool>>> GetLibraryFolderAsync(string code)
        => TemplateBoolFailureAsync<Tuple<string, DateTime, DateTime, bool>>(() => BackgroundProcess.Implementations.GetLibraryFolderJson(code));

    /// <summary>
    /// If the extension is unknown, the type is built from the extension without its leading dot,
    /// for example ".xyz" becomes "application/xyz". A path without an extension gives an empty
    /// subtype.
    /// </summary>
    public override Task<string> GetContentTypeAsync(string path)
        => TemplateAsync(() => FileExtensionContentTypeProvider.Instance.TryGetContentType(path, out var ret) ? ret : "application/" + Legacy.GetExtension(path).TrimStart('.'));

    /// <summary>
    /// A string from the call is the success value, false gives NegativeResult, and any other value
    /// gives Failed.
    /// </summary>
    public override Task<IOResult<string>> GetActualNameAsync(string path)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.GetActualName(path));

    public override Task<bool> IsAppInstalledAsync(string app)
        => TemplateAsync(() => BackgroundProcess.Implementations.IsAppInstalled(app));

    public override Task<string[]> FindAppVersionsAsync(string app)
        => TemplateAsync(() => BackgroundProcess.Implementations.FindAppVersions(app));

    /// <summary>
    /// The registry value is returned when it is a string; false gives NegativeResult and anything
    /// else gives Failed.
    /// </summary>
    public override Task<IOResult<string>> ReadCurrentUserRegistryValueAsync(string subkey, string name)
        => TemplateBoolFailureAsync<string>(() => BackgroundProcess.Implementations.ReadCurrentUserRegistryValue(subkey, name));

    public override Task<IOResult<string>> ReadLocalMachineRegistryValueAsync(string subkey, string name)
        => TemplateBoolFailureAsync<string>(() =>
            BackgroundProcess.Implementations.ReadLocalMachineRegistryValue(subkey, name));

    public override Task<bool> SetFileAttributesAsync(string path, string attr)
        => TemplateAsync(() => BackgroundProcess.Implementations.SetFileAttributes(path, attr));

    public override Task<bool> SetDirectoryAttributesAsync(string path, string attr)
        => TemplateAsync(() => BackgroundProcess.Implementations.SetDirectoryAttributes(path, attr));

    /// <summary>
    /// Every caller receives the same object, held by the nested class.
    /// </summary>
    public static IOFuncMapImplementation Instance => Nested.SingletonInstance;

    /// <summary>
    /// Private so that the nested class holds the only instance.
    /// </summary>
    private IOFuncMapImplementation()
    {
    }

    /// <summary>
    /// The field is set when this class's type initializer runs, before the first read of
    /// SingletonInstance.
    /// </summary>
    private class Nested
    {
        internal static readonly IOFuncMapImplementation SingletonInstance = new();
    }
}
