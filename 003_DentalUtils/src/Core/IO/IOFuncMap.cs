/*
 * Declares the full set of async file-system, process, registry and watcher operations that a
 * concrete subclass must supply; this class holds no state of its own. The signatures show three
 * result styles: a bare bool for success, IOResult wrapping a value, and FoundObjects for
 * listings. The operations take either plain path strings or LTSFile and LTSFolder objects. The
 * Raw members take an LTSFile directly and read or write its content in the given UnicodeEncoding.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Dental.Utils.Core.IO;

public abstract class IOFuncMap
{
    /// <summary>
    /// The listing members report failure through FoundObjects.Success instead of throwing, and the
    /// entries are returned in FoundObjects.Objects.
    /// </summary>
    public abstract Task<FoundObjects> ListFilesAsync(string path);
    public abstract Task<FoundObjects> ListAllFilesAsync(string path);
    public abstract Task<FoundObjects> ListDirectoriesAsync(string path);
    public abstract Task<FoundObjects> ListAllDirectoriesAsync(string path);
    public abstract Task<long> GetFreeSpaceAsync(string path);
    public abstract Task<string> GetFileAttributesAsync(string path);
    public abstract Task<string> GetDirectoryAttributesAsync(string path);
    public abstract Task<bool> SetFileAttributesAsync(string path, string attr);
    public abstract Task<bool> SetDirectoryAttributesAsync(string path, string attr);

    /// <summary>
    /// These members read and write file content directly from an LTSFile.
    /// PreviewBinaryFileRawAsync reads only the byte range given by position and length.
    /// </summary>
    public abstract Task ZeroFileAsync(LTSFile @this, string suffix = null);
    public abstract Task EmptyFileAsync(LTSFile @this);
    public abstract Task WriteFileRawAsync(LTSFile @this, byte[] content);
    public abstract Task<byte[]> ReadAsBinaryRawAsync(LTSFile @this);
    public abstract Task<byte[]> PreviewBinaryFileRawAsync(LTSFile @this, long position, long length);
    public abstract Task WriteFileRawAsync(LTSFile @this, string content, UnicodeEncoding encoding);
    public abstract Task AppendFileRawAsync(LTSFile @this, string content, UnicodeEncoding encoding);
    public abstract Task<string> ReadAsTextRawAsync(LTSFile @this, UnicodeEncoding encoding);

    /// <summary>
    /// Opening a file or directory returns an IOResult holding two DateTime values and a bool.
    /// </summary>
    public abstract Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenFileAsync(string path);
    public abstract Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenDirectoryAsync(string path);
    /// <summary>
    /// Creation follows the CreationCollisionOption that is passed in, and the IOResult carries a
    /// string back.
    /// </summary>
    public abstract Task<IOResult<string>> CreateFileAsync(string path, CreationCollisionOption option);
    public abstract Task<IOResult<string>> CreateDirectoryAsync(string path, CreationCollisionOption option);
    public abstract Task<bool> DeleteFileAsync(string path, StorageDeleteOption option);
    public abstract Task<bool> DeleteDirectoryAsync(string path, StorageDeleteOption option);
    public abstract Task<IOResult<long>> GetFileSizeAsync(string path);
    public abstract Task<IOResult<long>> GetDirectorySizeAsync(string path);
    public abstract Task<bool> MoveDirectoryAsync(string fromPath, string to);
    public abstract Task<bool> CheckNonZeroFile(LTSFolder @this, string name);
    public abstract Task<bool> BackupFileAsync(string path);
    public abstract Task<bool> FilteredCopyAsync(string src, string dst, string include, string exclude);
    public abstract Task<bool> FilteredMoveAsync(string src, string dst, string include, string exclude);
    /// <summary>
    /// The copy and move members that take a NameCollisionOption let the caller choose how an
    /// existing target is handled, while the AndReplace forms take no such option.
    /// </summary>
    public abstract Task<IOResult<string>> CopyFileAsync(string src, string dst, NameCollisionOption option);
    public abstract Task<IOResult<string>> MoveFile2Async(string src, string dst, NameCollisionOption option);
    public abstract Task<IOResult<string>> CopyAndReplaceFileAsync(string src, string dst);
    public abstract Task<IOResult<string>> MoveAndReplaceFileAsync(string src, string dst);
    public abstract Task<IOResult<string>> CopyDirectoryAsync(string src, string dst, NameCollisionOption option);
    public abstract Task<IOResult<string>> MoveDirectory2Async(string src, string dst, NameCollisionOption option);
    public abstract Task<bool> ZipDirectoryAsync(string src, string dst, string include, string exclude);
    public abstract Task<bool> UnzipArchiveAsync(string src, string dst);
    /// <summary>
    /// These existence checks return the LTSFolder or LTSFile itself rather than a bool.
    /// </summary>
    public abstract Task<LTSFolder> DirectoryExistsAsync(string path);
    public abstract Task<LTSFile> FileExistsAsync(string path);
    /// <summary>
    /// Takes a batch of paths and returns an array of bools, so one call can check many paths; the
    /// single-path form follows.
    /// </summary>
    public abstract Task<bool[]> FSObjectsExistAsync(string[] paths);
    public abstract Task<bool> FSObjectExistsAsync(string path);

    /// <summary>
    /// The id given here is the same kind of key taken by RemoveIOWatchAsync, SyncIOWatcherAsync,
    /// PauseIOWatchAsync and ResumeIOWatchAsync. The result holds an array of FileEntryChange
    /// values and a bool.
    /// </summary>
    public abstract Task<IOResult<Tuple<FileEntryChange[], bool>>> AddIOWatch(string path, string exts, bool recursive,
        string id, string content, bool fullDifference);

    public abstract Task<bool> RemoveIOWatchAsync(string id);
    public abstract Task<IOResult<FileEntryChange[]>> SyncIOWatcherAsync(string id);
    public abstract Task<bool> PauseIOWatchAsync(string id);
    public abstract Task<IOResult<FileEntryChange[]>> ResumeIOWatchAsync(string id);

    /// <summary>
    /// Starting a process returns an IOResult&lt;bool&gt;, while launching a path and opening it in
    /// the file explorer return a plain bool.
    /// </summary>
    public abstract Task<IOResult<bool>> CreateProcessAsync(string path, string arguments);
    public abstract Task<bool> LaunchAsync(string path);
    public abstract Task<bool> OpenInExplorerAsync(string path);
    public abstract Task<IOResult<Tuple<string, DateTime, DateTime, bool>>> GetLibraryFolderAsync(string code);
    public abstract Task<string> GetContentTypeAsync(string path);
    public abstract Task<IOResult<string>> GetActualNameAsync(string path);

    public abstract Task<bool> IsAppInstalledAsync(string app);
    public abstract Task<string[]> FindAppVersionsAsync(string app);
    /// <summary>
    /// Both registry reads take a subkey and a value name and return the value as a string inside
    /// an IOResult.
    /// </summary>
    public abstract Task<IOResult<string>> ReadCurrentUserRegistryValueAsync(string subkey, string name);
    public abstract Task<IOResult<string>> ReadLocalMachineRegistryValueAsync(string subkey, string name);
}
