/*
 * Wraps a file path together with creation and modification times and availability, and passes
 * copy, move, rename, delete, open, size, attribute, launch and unzip requests for that path to
 * DataStorage. Most operations read an IOResult. When Processed is false the method returns null.
 * When IsNegative is true it either throws or returns null, depending on the method. Operations
 * that produce a file return a new LTSFile built from the returned path, so an instance's Path
 * stays fixed after construction. Static bridges convert Windows StorageFile objects in and out so
 * Windows-typed callers can use the same operations.
 */
using System.IO;
using Windows.Storage;

namespace Dental.Utils.Core.IO;

public class LTSFile : TimedObject<string> {

    /// <summary>
    /// Set only by the constructor that takes a parent folder; GetParentAsync returns it directly
    /// instead of resolving the directory.
    /// </summary>
    private readonly LTSFolder? _lazyParentFolder = null;

    /// <summary>
    /// Copy of the base Object, assigned on every constructor path, so Name, DisplayName and
    /// FileType all derive from the same string.
    /// </summary>
    public readonly string Path;

    /// <summary>
    /// Joins folder and s unless folder is null, empty or whitespace, in which case s is used as
    /// is; e.g. folder "" and "a.stl" gives "a.stl".
    /// </summary>
    private static string ComputePath(string folder, string s) {
        if (!string.IsNullOrWhiteSpace(folder)) {
            return Combine(folder, s);
        }

        return s;
    }

    internal LTSFile(string o, DateTimeOffset creationTime, DateTimeOffset modificationTime, bool isAvailable) : base(o, creationTime, modificationTime, isAvailable) {
        Path = Object;
    }

    /// <summary>
    /// Unpacks an open result: Item1 becomes the creation time, Item2 the modification time and
    /// Item3 the availability, so ior.Result must be non-null.
    /// </summary>
    internal LTSFile(string o, IOResult<Tuple<DateTime, DateTime, bool>> ior) : this(o, ior.Result.Item1, ior.Result.Item2, ior.Result.Item3) { }

    public LTSFile(LTSFile from) : base(from) {
        Path = Object;
    }

    /// <summary>
    /// Combines prefix with the source's object string, copies its times and availability, and
    /// caches parentFolder for GetParentAsync.
    /// </summary>
    public LTSFile(string prefix, TimedObject<string> from, LTSFolder parentFolder) : base(Combine(prefix, from.Object), from.DateCreated, from.DateModified, from.IsAvailable) {
        _lazyParentFolder = parentFolder;

        Path = Object;
    }

    /// <summary>
    /// Places the source's object string under parentFolder through ComputePath while keeping its
    /// times and availability.
    /// </summary>
    public LTSFile(TimedObject<string> from, string parentFolder) : this(ComputePath(parentFolder, from.Object), from.DateCreated, from.DateModified, from.IsAvailable) { }

    #region Nominal Access

    public string Name => GetFileName(Path);

    public string DisplayName => GetFileNameWithoutExtension(Path);

    public string FileType => GetFileExtension(Path);

    #endregion

    #region File Operations

    #region Copy

    public Task<LTSFile?> CopyAsync(LTSFolder destinationFolder) {
        return CopyAsync(destinationFolder, Name);
    }

    public Task<LTSFile?> CopyAsync(LTSFolder destinationFolder, NameCollisionOption option) {
        return CopyAsync(destinationFolder, Name, option);
    }

    /// <summary>
    /// With no option given, FailIfExists is passed through as the collision option.
    /// </summary>
    public Task<LTSFile?> CopyAsync(LTSFolder destinationFolder, string desiredNewName) {
        return CopyAsync(destinationFolder, desiredNewName, NameCollisionOption.FailIfExists);
    }

    /// <summary>
    /// Copies a Windows file through LTSFile and gives the copy back as a Windows file; null when
    /// the copy failed.
    /// </summary>
    public static async Task<StorageFile?> CopyAsync(StorageFile file, StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option) {
        var source = await FromUWPAsync(file);
        var destination = await LTSFolder.FromUWPAsync(destinationFolder);
        // The copy is attempted only when both conversions produced objects; otherwise the result
        // is null.
        var copy = source == null || destination == null ? null : await source.CopyAsync(destination, desiredNewName, option);
        // Reopens the copy's path so the caller receives a StorageFile for the new location.
        return copy == null ? null : await StorageFile.GetFileFromPathAsync(copy.Path);
    }

    /// <summary>
    /// Renames a Windows file through LTSFile and gives the renamed file back as a Windows file;
    /// null when the rename failed.
    /// </summary>
    public static async Task<StorageFile?> RenameAsync(StorageFile file, string desiredName) {
        var source = await FromUWPAsync(file);
        var renamed = source == null ? null : await source.RenameAsync(desiredName);
        return renamed == null ? null : await StorageFile.GetFileFromPathAsync(renamed.Path);
    }

    /// <summary>
    /// Joins the destination folder's path with the new name and defers to the path-based overload.
    /// </summary>
    public Task<LTSFile?> CopyAsync(LTSFolder destinationFolder, string desiredNewName, NameCollisionOption option) {
        return CopyAsync(Combine(destinationFolder.Path, desiredNewName), option);
    }

    /// <summary>
    /// Returns null for a null or empty name, and for any destination ending in \desktop.ini
    /// compared case-insensitively, so such targets are not written by this method.
    /// </summary>
    public async Task<LTSFile?> CopyAsync(string desiredName, NameCollisionOption option) {
        if (string.IsNullOrEmpty(desiredName)) {
            return null;
        }

        if (desiredName.EndsWith("\\desktop.ini", StringComparison.OrdinalIgnoreCase)) {
            return null;
        }

        IOResult<string> result = await DataStorage.CopyFileAsync(Path, desiredName, option);
        if (result.Processed) {
            if (result.IsNegative) {
                // A processed but negative result is reported as an existing destination.
                throw new IOException("The destination file already exists.");
            }

            // The copy is stamped with the current time for both creation and modification, not
            // with the source's times.
            return new LTSFile(result.Result!, GetCurrentDateTime(), GetCurrentDateTime(), true);
        }

        return null;
    }

    #endregion

    #region Move

    public Task<LTSFile?> MoveAsync(LTSFolder destinationFolder) {
        return MoveAsync(destinationFolder, Name);
    }

    public Task<LTSFile?> MoveAsync(LTSFolder destinationFolder, string desiredNewName) {
        return MoveAsync(destinationFolder, desiredNewName, NameCollisionOption.FailIfExists);
    }

    public Task<LTSFile?> MoveAsync(LTSFolder destinationFolder, string desiredNewName, NameCollisionOption option) {
        return MoveAsync(Combine(destinationFolder.Path, desiredNewName), option);
    }

    public Task<LTSFile?> RenameAsync(string desiredName) {
        return RenameAsync(desiredName, NameCollisionOption.FailIfExists);
    }

    /// <summary>
    /// Keeps the file in its current directory, so a rename is a move to the same folder under
    /// desiredName.
    /// </summary>
    public Task<LTSFile?> RenameAsync(string desiredName, NameCollisionOption option) {
        return MoveAsync(Combine(GetDirectoryName(Path), desiredName), option);
    }

    public async Task<LTSFile?> MoveAsync(string desiredName, NameCollisionOption option) {
        if (string.IsNullOrEmpty(desiredName)) {
            return null;
        }

        IOResult<string> result = await DataStorage.MoveFile2Async(Path, desiredName, option);
        if (result.Processed) {
            if (result.IsNegative) {
                throw new IOException("The destination file already exists.");
            }

            // Unlike a copy, the moved file keeps this instance's times and availability, while
            // this instance still holds the old path.
            return new LTSFile(result.Result!, DateCreated, DateModified, IsAvailable);
        }

        return null;
    }

    #endregion

    #region Delete

    public Task DeleteAsync() {
        return DeleteAsync(StorageDeleteOption.Default);
    }

    /// <summary>
    /// Awaits DataStorage with the given option and returns no success value.
    /// </summary>
    public async Task DeleteAsync(StorageDeleteOption option) {
        await DataStorage.DeleteFileAsync(Path, option);
    }

    #endregion

    #endregion

    #region Helpers

    /// <summary>
    /// Uses the cached parent when one was supplied at construction; otherwise resolves the folder
    /// from the directory part of Path on each call.
    /// </summary>
    public Task<LTSFolder> GetParentAsync() {
        return _lazyParentFolder != null ? Task.FromResult(_lazyParentFolder) : LTSFolder.GetFolderFromPathAsync(GetDirectoryName(Path)!);
    }

    #endregion

    #region Static Helpers

    /// <summary>
    /// Renormalizes the path before opening it. A negative result throws FileNotFoundException
    /// carrying that path, while an unprocessed result returns null.
    /// </summary>
    public static async Task<LTSFile?> GetFileFromPathAsync(string path) {
        path = Legacy.Renormalize(path);

        IOResult<Tuple<DateTime, DateTime, bool>> result = await DataStorage.OpenFileAsync(path);
        if (result.Processed) {
            if (result.IsNegative) {
                throw new FileNotFoundException("The requested file is not found.", path);
            }

            return new LTSFile(path, result);
        }

        return null;
    }

    /// <summary>
    /// Same flow as GetFileFromPathAsync, but a negative result yields null instead of an
    /// exception.
    /// </summary>
    public static async Task<LTSFile?> TryGetFileFromPathAsync(string path) {
        path = Legacy.Renormalize(path);

        IOResult<Tuple<DateTime, DateTime, bool>> result = await DataStorage.OpenFileAsync(path);
        if (result.Processed) {
            if (result.IsNegative) {
                return null;
            }

            return new LTSFile(path, result);
        }

        return null;
    }

    public static async Task<LTSFile?> CreateFileFromPathAsync(string path) {
        // ReplaceExisting means an existing file at path is replaced. Unlike the lookups, the path
        // is not renormalized, and both times are set to now.
        if ((await DataStorage.CreateFileAsync(path, CreationCollisionOption.ReplaceExisting)).Processed) {
            return new LTSFile(path, GetCurrentDateTime(), GetCurrentDateTime(), true);
        }

        return null;
    }

    /// <summary>
    /// Negative and unprocessed results both give null, so callers cannot tell them apart.
    /// </summary>
    public async Task<long?> GetSizeAsync() {
        IOResult<long> result = await DataStorage.GetFileSizeAsync(Path);
        if (result.Processed) {
            if (result.IsNegative) {
                return null;
            }

            return result.Result;
        }

        return null;
    }

    #endregion

    #region CopyAndReplace

    public async Task<LTSFile?> CopyAndReplaceAsync(LTSFile fileToReplace) {
        // Returns null instead of overwriting a target ending in \desktop.ini.
        if (fileToReplace.Path.EndsWith("\\desktop.ini", StringComparison.OrdinalIgnoreCase)) {
            return null;
        }

        IOResult<string> result = await DataStorage.CopyAndReplaceFileAsync(Path, fileToReplace.Path);
        if (result.Processed) {
            if (result.IsNegative) {
                throw new IOException("The requested file was not copied.");
            }

            // Reopens the resulting path to read fresh times, so this step can throw
            // FileNotFoundException if that lookup comes back negative.
            return await GetFileFromPathAsync(result.Result!);
        }

        return null;
    }

    #endregion

    #region MoveAndReplace

    public async Task<LTSFile?> MoveAndReplaceAsync(LTSFile fileToReplace) {
        if (fileToReplace.Path.EndsWith("\\desktop.ini", StringComparison.OrdinalIgnoreCase)) {
            return null;
        }

        // Same flow as CopyAndReplaceAsync, except the source is moved onto the target.
        IOResult<string> result = await DataStorage.MoveAndReplaceFileAsync(Path, fileToReplace.Path);
        if (result.Processed) {
            if (result.IsNegative) {
                throw new IOException("The requested file was not moved.");
            }

            return await GetFileFromPathAsync(result.Result!);
        }

        return null;
    }

    #endregion

    #region File Attributes

    public async Task<string> GetAttributesAsync() {
        string? result = await DataStorage.GetFileAttributesAsync(Path);
        // Null, empty or whitespace-only attribute strings all become string.Empty.
        if (!string.IsNullOrWhiteSpace(result)) {
            return result;
        }

        return string.Empty;
    }

    public async Task<string> GetContentTypeAsync() {
        string? result = await DataStorage.GetContentTypeAsync(Path);
        // Only null or empty becomes string.Empty; a whitespace-only result is returned unchanged.
        if (!string.IsNullOrEmpty(result)) {
            return result;
        }

        return string.Empty;
    }

    public string ContentType {
        get {
            // Looks up the type by Object's extension. An unknown extension gives "application/"
            // plus the extension with leading dots trimmed, so ".xyz" becomes "application/xyz".
            return FileExtensionContentTypeProvider.Instance.TryGetContentType(Object, out string contentType) ? contentType : "application/" + GetFileExtension(Object).TrimStart('.');
        }
    }

    public async Task<string> GetActualNameAsync() {
        IOResult<string> result = await DataStorage.GetActualNameAsync(Path);
        // Falls back to Path when the lookup is unprocessed or negative.
        if (result.Processed && !result.IsNegative)
            return result.Result!;
        
        return Path;
    }

    #endregion

    #region URI & LTSFiles

    /// <summary>
    /// A URI that does not resolve to a path and a file that is not found both yield null.
    /// </summary>
    public static async Task<LTSFile?> GetFileFromApplicationUriAsync(Uri uri) {
        Task<LTSFile?>? t = null;
        GetFileFromApplicationUriByRef(uri, ref t);
        return t == null ? null : await t;
    }

    private static void GetFileFromApplicationUriByRef(Uri uri, ref Task<LTSFile?>? t) {
        if (DataStorage.TryComputeFilePathFromURI(uri, out string path)) {
            // The lookup runs on the thread pool through Task.Run, using the non-throwing
            // TryGetFileFromPathAsync.
            t = Task.Run(async () => {
                return await TryGetFileFromPathAsync(path);
            });
        } else {
            t = Task.FromResult<LTSFile?>(null);
        }
    }

    #endregion

    #region Sub-path Extraction

    public string Extension => Legacy.GetExtension(Path);

    public string DirectoryPath => Legacy.GetDirectoryName(Path);

    #endregion

    #region Launch File

    /// <summary>
    /// Tries DataStorage first, and only when that returns false falls back to the Windows launcher
    /// with a StorageFile for Path.
    /// </summary>
    public async Task<bool> LaunchAsync() {
        if (await DataStorage.LaunchAsync(Path)) {
            return true;
        }

        Task<bool>? t = null;
        LaunchByRef(ref t);
        bool result = t != null && await t;
        return result;
    }

    void LaunchByRef(ref Task<bool>? t) {
        t = Task.Run(async () => {
            // An exception from opening the StorageFile propagates through the awaited task to
            // LaunchAsync's caller.
            return await Windows.System.Launcher.LaunchFileAsync(await FileAsync);
        });
    }

    #endregion

    #region Path Helpers

    public string GetRelativePath(LTSFolder folder) {
        // Result is relative to folder.Path; e.g. folder C:\a and file C:\a\b\c.stl give b\c.stl.
        return System.IO.Path.GetRelativePath(folder.Path, Path);
    }

    #endregion

    #region Archive Helpers

    /// <summary>
    /// Extracts into the directory that contains the archive.
    /// </summary>
    public Task<bool> UnzipAsync() {
        return UnzipAsync(DirectoryPath);
    }

    public async Task<bool> UnzipAsync(string dst) {
        if (await DataStorage.UnzipArchiveAsync(Path, dst)) {
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Converts forward slashes to backslashes before asking Windows for the file, and starts a new
    /// lookup on each access.
    /// </summary>
    internal Task<StorageFile> FileAsync => StorageFile.GetFileFromPathAsync(Object.Replace('/', '\\')).AsTask();

    public static async Task<LTSFile?> FromUWPAsync(StorageFile? file) {
        // Null input gives null. Creation time comes from Legacy.UtcCreated, while modification
        // time is read asynchronously.
        return file == null ? null : new LTSFile(file.Path, Legacy.UtcCreated(file), await Legacy.UtcModifiedAsync(file), file.IsAvailable);
    }
}
