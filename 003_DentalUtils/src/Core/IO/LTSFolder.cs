/*
 * Wraps a folder path, together with its creation time, modification time and availability, and
 * offers folder operations: creating, opening, listing, filtering, copying, moving, renaming,
 * deleting, sizing, zipping and reading attributes. Most operations join a name onto Path with
 * Combine and hand the full path to DataStorage, which returns an IOResult. The pattern is the
 * same in most of them: if the result is not Processed, the method returns null; if it is
 * Processed but IsNegative, the method throws or returns null; otherwise it builds a new LTSFolder
 * or LTSFile from the result. Path never changes after construction, so copy, move and rename
 * return new instances, and the original still points at the old location. A few operations fall
 * back to Windows.Storage or Windows.System calls when DataStorage does not handle them.
 */
using System.Text.RegularExpressions;

namespace Dental.Utils.Core.IO {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "UWP API guideline")]
    public class LTSFolder : TimedObject<string> {
        /// <summary>
        /// Every constructor sets this to Object, the wrapped string, so Path and Object always
        /// hold the same text.
        /// </summary>
        public readonly string Path;

        internal LTSFolder(string o, DateTimeOffset creationTime, DateTimeOffset modificationTime, bool isAvailable)
            : base(o, creationTime, modificationTime, isAvailable) {
            Path = Object;
        }

        /// <summary>
        /// Used for listing entries: the entry's Object is joined onto prefix by Combine, while the
        /// entry's timestamps and availability are copied unchanged.
        /// </summary>
        private LTSFolder(string prefix, TimedObject<string> from)
            : base(Combine(prefix, from.Object), from.DateCreated, from.DateModified, from.IsAvailable) {
            Path = Object;
        }

        /// <summary>
        /// Reads ior.Result without checking it, so callers must first confirm that the result is
        /// Processed and not IsNegative, as GetLibraryAsync does.
        /// </summary>
        internal LTSFolder(IOResult<Tuple<string, DateTime, DateTime, bool>> ior)
            : this(ior.Result.Item1,
                   ior.Result.Item2,
                   ior.Result.Item3,
                   ior.Result.Item4) {
        }

        /// <summary>
        /// The path comes from the caller, and only the timestamps and availability come from the
        /// result, which must already be checked as Processed and not negative.
        /// </summary>
        internal LTSFolder(string o, IOResult<Tuple<DateTime, DateTime, bool>> ior)
            : this(o,
                   ior.Result.Item1,
                   ior.Result.Item2,
                   ior.Result.Item3) {
        }

        private static string GetFolderName(string path) {
            // Only backslashes are searched; a path that uses forward slashes is not split at
            // them.
            int index = path.LastIndexOf('\\');

            // Returns the text after the last backslash, so "C:\data\x" gives "x" and "C:\data\"
            // gives "". When there is no backslash, index is -1, the start becomes 0, and the
            // whole path is returned.
            return path[(index + 1)..];
        }

        /// <summary>
        /// The name of the wrapped folder.
        /// </summary>
        public string Name => GetFolderName(Path);

        /// <summary>
        /// User-friendly name of the folder file (if at all).
        /// </summary>
        public string DisplayName => Name;

        /// <summary>
        /// Copies the folder to another directory.
        /// </summary>
        public async Task<LTSFolder> CopyAsync(LTSFolder newFolder, NameCollisionOption option) {
            // A null destination or one with an empty Path returns null before any IO is
            // attempted.
            string? newPath = newFolder?.Path;

            if (string.IsNullOrEmpty(newPath)) {
                return null;
            }

            var ioResult = await DataStorage.CopyDirectoryAsync(Path, newPath, option);

            if (ioResult.Processed) {
                if (ioResult.IsNegative) {
                    // A Processed but negative copy result is reported as an existing destination,
                    // whatever collision option was passed.
                    throw new IOException("The destination folder already existed.");
                }

                // The copy is a new folder, so both of its timestamps are set to the current time
                // rather than copied from this instance.
                return new LTSFolder(ioResult.Result, GetCurrentDateTime(), GetCurrentDateTime(), true);
            }

            return null;
        }

        /// <summary>
        /// Moves the folder to another directory.
        /// </summary>
        public async Task<LTSFolder> MoveAsync(LTSFolder newFolder, NameCollisionOption option) {
            string? newPath = newFolder?.Path;

            if (string.IsNullOrEmpty(newPath)) {
                return null;
            }

            var ioResult = await DataStorage.MoveDirectory2Async(Path, newPath, option);

            if (ioResult.Processed) {
                if (ioResult.IsNegative) {
                    throw new IOException("The destination folder already existed.");
                }

                // The moved folder keeps this instance's timestamps and availability; this
                // instance itself still holds the old Path.
                return new LTSFolder(ioResult.Result, DateCreated, DateModified, IsAvailable);
            }

            return null;
        }

        /// <summary>
        /// Defaults to StorageDeleteOption.Default, whereas DeleteFileAsync and DeleteFolderAsync
        /// default to PermanentDelete.
        /// </summary>
        public Task DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        public async Task DeleteAsync(StorageDeleteOption option) {
            var ioResult = await DataStorage.DeleteDirectoryAsync(Path, option);

            if (ioResult) {
                return;
            }
        }

        /// <summary>
        /// Performs no IO, so the file may not exist; both timestamps are set to now and
        /// availability to true.
        /// </summary>
        public LTSFile LazyOpen(string file) => new(Combine(Path, file), GetCurrentDateTime(), GetCurrentDateTime(), true);

        /// <summary>
        /// 1. Creates the file with the specified name in the current folder.
        /// 2. Does not open the created file.
        /// </summary>
        public Task<LTSFile?> CreateFileAsync(string desiredName) => CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);

        /// <summary>
        /// 1. Creates the file with the specified name in the current folder.
        /// 2. Does not open the created file.
        /// </summary>
        public async Task<LTSFile?> CreateFileAsync(string desiredName, CreationCollisionOption option) {
            // The new file goes directly under Path; under the single-argument overload,
            // FailIfExists turns an existing file into an IOException.
            var ioResult = await DataStorage.CreateFileAsync(Combine(Path, desiredName), option);

            if (ioResult.Processed) {
                if (ioResult.IsNegative) {
                    throw new IOException("The requested file already exists.");
                }

                return new LTSFile(ioResult.Result, GetCurrentDateTime(), GetCurrentDateTime(), true);
            }

            return null;
        }

        /// <summary>
        /// 1. Creates the folder with the specified name in the current folder.
        /// 2. Fails if the folder already exists.
        /// </summary>
        public Task<LTSFolder?> CreateFolderAsync(string desiredName) => CreateFolderAsync(desiredName, CreationCollisionOption.FailIfExists);

        /// <summary>
        /// 1. Creates the folder with the specified name in the current folder.
        /// </summary>
        public async Task<LTSFolder?> CreateFolderAsync(string desiredName, CreationCollisionOption option) {
            // The new folder goes directly under Path; the single-argument overload passes
            // FailIfExists, so an existing folder throws.
            var ioResult = await DataStorage.CreateDirectoryAsync(Combine(Path, desiredName), option);

            if (ioResult.Processed) {
                if (ioResult.IsNegative) {
                    throw new IOException("The requested folder already exists.");
                }

                return new LTSFolder(ioResult.Result, GetCurrentDateTime(), GetCurrentDateTime(), true);
            }

            return null;
        }

        public async Task<LTSFile> GetFileAsync(string name) {
            string path = Combine(Path, name);
            // The combined path is passed through Legacy.Renormalize before opening, and that
            // renormalized path is the one stored in the returned LTSFile.
            path = Legacy.Renormalize(path);
            var ioResult = await DataStorage.OpenFileAsync(path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? throw new FileNotFoundException("The requested file is not found.", path) : new LTSFile(path, ioResult);
            }

            return null;
        }

        /// <summary>
        /// Unlike GetFileAsync, this never throws: an empty name, a missing file and any exception
        /// from DataStorage all give null.
        /// </summary>
        public async Task<LTSFile?> TryGetFileAsync(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }

            try {
                // Returns whatever DataStorage.FileExistsAsync yields for the renormalized path.
                return await DataStorage.FileExistsAsync(Legacy.Renormalize(Combine(Path, name)));
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetFileAsync: the path is combined and renormalized, a negative result throws
        /// FileNotFoundException, and a result that is not Processed gives null.
        /// </summary>
        public async Task<LTSFolder?> GetFolderAsync(string name) {
            string path = Combine(Path, name);
            path = Legacy.Renormalize(path);
            var ioResult = await DataStorage.OpenDirectoryAsync(path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? throw new FileNotFoundException("The requested folder is not found.", path) : new LTSFolder(path, ioResult);
            }

            return null;
        }

        /// <summary>
        /// Never throws. An empty name, a negative result, a result that is not Processed, and any
        /// exception all return null.
        /// </summary>
        public async Task<LTSFolder?> TryGetFolderAsync(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }

            try {
                string path = Combine(Path, name);
                path = Legacy.Renormalize(path);
                var ioResult = await DataStorage.OpenDirectoryAsync(path);

                if (ioResult.Processed) {
                    return ioResult.IsNegative ? null : new LTSFolder(path, ioResult);
                }

                return null;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Only FolderDepth.Deep selects the recursive listing; every other value lists just this
        /// folder.
        /// </summary>
        public Task<List<LTSFile>> GetFilesAsync(FolderDepth depth) => depth == FolderDepth.Deep ? GetRecursiveFilesAsync() : GetFilesAsync();

        public async Task<List<LTSFile>> GetFilesAsync(FolderDepth depth, params string[] extensions) {
            var files = await GetFilesAsync(depth);

            if (extensions == null || extensions.Length == 0) {
                return files;
            }

            // Keeps files whose full Path ends with any listed extension, ignoring case. With
            // {".png", ".jpg"}, "C:\x\photo.JPG" is kept and "C:\x\photo.gif" is dropped. The
            // match is a plain suffix, so "jpg" without a dot would also match "ajpg".
            return [.. files.Where(file => extensions.Any(extension => file.Path.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))];
        }

        public async Task<List<LTSFile>> GetFilesAsync() {
            string currentFolderPath = Path;
            // The folder path is captured once, and every listed entry is wrapped with it as the
            // prefix and with this instance as its folder.
            var foundFiles = await DataStorage.ListFilesAsync(currentFolderPath);

            if (foundFiles.Success) {
                return foundFiles.Objects.Select(file => new LTSFile(currentFolderPath, file, this)).ToList();
            }

            // A failed listing gives an empty list rather than null or an exception.
            return [];
        }

        public async Task<List<LTSFile>> GetRecursiveFilesAsync() {
            string currentFolderPath = Path;
            // The two listings are awaited one after the other; if either fails, the whole result
            // is an empty list.
            var foundFiles = await DataStorage.ListAllFilesAsync(currentFolderPath);
            var foundFolders = await DataStorage.ListAllDirectoriesAsync(currentFolderPath);

            if (foundFiles.Success && foundFolders.Success) {
                // Each listed folder is wrapped with the current path as prefix, so its Object is
                // the combined path that the parent lookup below compares against.
                var completeFolders = foundFolders.Objects.Select(folder => new LTSFolder(currentFolderPath, folder)).ToList();

                // For each file, the folder passed to LTSFile is the listed folder whose path
                // equals the file's parent path. It is null when none matches, for example for
                // files directly in this folder.
                return foundFiles.Objects.Select(file => {
                    string parentPath = GetDirectoryName(Combine(currentFolderPath, file.Object));
                    // The comparison ignores case and scans all folders for every file, so the
                    // cost grows with files times folders.
                    var folder = completeFolders.FirstOrDefault(folder => string.Equals(folder.Object, parentPath, StringComparison.OrdinalIgnoreCase));

                    return new LTSFile(currentFolderPath, file, folder);
                }).ToList();
            }

            return [];
        }

        /// <summary>
        /// Only FolderDepth.Deep selects ListAllDirectoriesAsync; any other value lists just the
        /// direct subfolders.
        /// </summary>
        public Task<List<LTSFolder>> GetFoldersAsync(FolderDepth depth) => depth == FolderDepth.Deep ? GetRecursiveFoldersAsync() : GetFoldersAsync();

        public async Task<List<LTSFolder>> GetFoldersAsync() {
            string currentFolderPath = Path;
            var foundFolders = await DataStorage.ListDirectoriesAsync(currentFolderPath);

            if (foundFolders.Success) {
                return foundFolders.Objects.Select(folder => new LTSFolder(currentFolderPath, folder)).ToList();
            }

            return [];
        }

        /// <summary>
        /// Uses the same all-directories listing as GetRecursiveFilesAsync, and returns an empty
        /// list when it fails.
        /// </summary>
        public async Task<List<LTSFolder>> GetRecursiveFoldersAsync() {
            string currentFolderPath = Path;
            var foundFolders = await DataStorage.ListAllDirectoriesAsync(currentFolderPath);

            if (foundFolders.Success) {
                return foundFolders.Objects.Select(folder => new LTSFolder(currentFolderPath, folder)).ToList();
            }

            return [];
        }

        /// <summary>
        /// The Windows folder at the path, for code that works on Windows.Storage directly.
        /// </summary>
        public static Task<Windows.Storage.StorageFolder> StorageFolderFromPath(string path) =>
            Windows.Storage.StorageFolder.GetFolderFromPathAsync(path.Replace('/', '\\')).AsTask();

        /// <summary>
        /// The path is used exactly as given, with no Combine or Legacy.Renormalize, unlike
        /// GetFolderAsync.
        /// </summary>
        public static async Task<LTSFolder> GetFolderFromPathAsync(string path) {
            var ioResult = await DataStorage.OpenDirectoryAsync(path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? throw new FileNotFoundException("The requested folder is not found.", path) : new LTSFolder(path, ioResult);
            }

            return null;
        }

        /// <summary>
        /// Returns null for a negative result or a result that is not Processed, but unlike
        /// TryGetFolderAsync it does not catch exceptions from OpenDirectoryAsync.
        /// </summary>
        public static async Task<LTSFolder?> TryGetFolderFromPathAsync(string path) {
            var ioResult = await DataStorage.OpenDirectoryAsync(path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? null : new LTSFolder(path, ioResult);
            }

            return null;
        }

        /// <summary>
        /// Defaults to FailIfExists, so renaming onto an existing name throws IOException.
        /// </summary>
        public Task<LTSFolder?> RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public async Task<LTSFolder?> RenameAsync(string desiredName, NameCollisionOption option) {
            // The new path is the directory part of Path from GetDirectoryName, joined with
            // desiredName, so the rename is carried out as a move within that directory.
            string newPath = Combine(GetDirectoryName(Path), desiredName);
            var ioResult = await DataStorage.MoveDirectory2Async(Path, newPath, option);

            if (ioResult.Processed) {
                if (ioResult.IsNegative) {
                    throw new IOException("The requested folder already exists.");
                }

                // As with MoveAsync, the renamed instance keeps this instance's timestamps and
                // availability.
                return new LTSFolder(ioResult.Result, DateCreated, DateModified, IsAvailable);
            }

            return null;
        }

        public async Task<LTSFolder?> GetParentAsync() {
            // shortest valid path, for example, "c:\"
            if (Path.Length <= 3 && !Path.Contains('/')) {
                return null; // already top level (has no parent)
            }

            // The check above treats only paths of three or fewer characters without '/' as top
            // level; a path such as "c:\a" (4 characters) continues here. The parent is opened
            // through DataStorage, and a missing parent throws FileNotFoundException.
            string path = GetDirectoryName(Path);
            var ioResult = await DataStorage.OpenDirectoryAsync(path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? throw new FileNotFoundException("The requested folder is not found.", path) : new LTSFolder(path, ioResult);
            }

            return null;
        }

        public Task DeleteFileAsync(string name) => DeleteFileAsync(name, StorageDeleteOption.PermanentDelete);

        public async Task DeleteFileAsync(string name, StorageDeleteOption option) {
            // The name is combined with Path, so only entries under this folder are addressed.
            if (await DataStorage.DeleteFileAsync(Combine(Path, name), option)) {
                return;
            }
        }

        public Task DeleteFolderAsync(string name) => DeleteFolderAsync(name, StorageDeleteOption.PermanentDelete);

        public async Task DeleteFolderAsync(string name, StorageDeleteOption option) {
            if (await DataStorage.DeleteDirectoryAsync(Combine(Path, name), option)) {
                return;
            }
        }

        public async Task<long?> GetSizeAsync() {
            // Returns null when the size request is not Processed or is negative; otherwise it
            // returns the result unchanged.
            var ioResult = await DataStorage.GetDirectorySizeAsync(Path);

            if (ioResult.Processed) {
                return ioResult.IsNegative ? null : ioResult.Result;
            }

            return null;
        }

        public async Task<List<LTSFile>> GetFilesAsync(string wildCard) {
            // The wildcard becomes a Regex through Extensions.WildCardToRegex and is matched
            // against Name, the text after the last backslash, not against the full path.
            var regex = Extensions.WildCardToRegex(wildCard);
            var files = await GetFilesAsync();

            return [.. files.Where(file => regex.IsMatch(file.Name))];
        }

        /// <summary>
        /// Works like the wildcard overload of GetFilesAsync, but over the recursive listing, so
        /// matching files in subfolders are included.
        /// </summary>
        public async Task<List<LTSFile>> GetRecursiveFilesAsync(string wildCard) {
            var regex = Extensions.WildCardToRegex(wildCard);
            var files = await GetRecursiveFilesAsync();

            return [.. files.Where(file => regex.IsMatch(file.Name))];
        }

        /// <summary>
        /// Only direct subfolders are matched, using their Name.
        /// </summary>
        public async Task<List<LTSFolder>> GetFoldersAsync(string wildCard) {
            var regex = Extensions.WildCardToRegex(wildCard);
            var folders = await GetFoldersAsync();

            return [.. folders.Where(folder => regex.IsMatch(folder.Name))];
        }

        public async Task FilteredCopyAsync(LTSFolder dst, string include = null, string exclude = null) {
            // include and exclude are passed unchanged to DataStorage; dst is dereferenced, so a
            // null destination throws NullReferenceException.
            if (await DataStorage.FilteredCopyAsync(Path, dst.Path, include, exclude)) {
                return;
            }
        }

        public async Task FilteredMoveAsync(LTSFolder dst, string include = null, string exclude = null) {
            if (await DataStorage.FilteredMoveAsync(Path, dst.Path, include, exclude)) {
                return;
            }
        }

        /// <summary>
        /// Backs up the given file.
        /// </summary>
        public async Task<bool> MakeBackupOfAsync(string name) {
            string dst = Combine(Path, name);

            // The backup of the combined path runs inside a callback given to
            // FileRWLocker.Instance.WriteAsync with that same path, and the returned bool is the
            // one DataStorage.BackupFileAsync reported.
            return await FileRWLocker.Instance.WriteAsync(dst, async () => {
                if (await DataStorage.BackupFileAsync(dst)) {
                    return true;
                }

                return false;
            });
        }

        public async Task<LTSFolder> GetMixedFolderAsync(string name) {
            LTSFolder folder = this;

            if (string.IsNullOrEmpty(name)) {
                return folder;
            }

            // Both slash kinds separate segments, and empty segments are dropped, so "a//b\c"
            // walks a, b, c.
            var names = name.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in names) {
                try {
                    // Each segment is opened or created with OpenIfExists under the previous
                    // folder. If a step returns null, the next step's call on null throws inside
                    // the try and the method returns null.
                    folder = await folder!.CreateFolderAsync(item, CreationCollisionOption.OpenIfExists);
                } catch {
                    // Any failure along the way discards the partly walked chain and returns null,
                    // although folders already created stay on disk.
                    return null;
                }
            }

            return folder;
        }

        public async Task<string> GetAttributesAsync() {
            string attr = await DataStorage.GetDirectoryAttributesAsync(Path);

            // Null, empty and whitespace-only attribute strings all collapse to string.Empty, so
            // callers never receive null.
            if (!string.IsNullOrWhiteSpace(attr)) {
                return attr;
            }

            return string.Empty;
        }

        public async Task<string> GetFileAttributesAsync(string name) {
            // The attributes are read for the file at the combined path under this folder; blank
            // results become string.Empty.
            string attr = await DataStorage.GetFileAttributesAsync(Combine(Path, name));

            if (!string.IsNullOrWhiteSpace(attr)) {
                return attr;
            }

            return string.Empty;
        }

        public async Task<string> GetFolderAttributesAsync(string name) {
            string attr = await DataStorage.GetDirectoryAttributesAsync(Combine(Path, name));

            if (!string.IsNullOrWhiteSpace(attr)) {
                return attr;
            }

            return string.Empty;
        }

        public async Task<bool> OpenInExplorerAsync() {
            // DataStorage is tried first; only when it reports false does the Windows launcher
            // fallback run.
            if (await DataStorage.OpenInExplorerAsync(Path)) {
                return true;
            }

            try {
                // The fallback resolves FolderAsync and launches it on a thread-pool task; any
                // exception is logged to RunningLog and reported as false.
                return await Task.Run(OpenInExplorerByRef);
            } catch (Exception ex) {
                RunningLog.Instance.LogException(ex);

                return false;
            }

            async Task<bool> OpenInExplorerByRef() => await Windows.System.Launcher.LaunchFolderAsync(await FolderAsync);
        }

        public Task<bool> ZipAsync(string dst) => ZipAsync(dst, null, null);

        public async Task<bool> ZipAsync(string dst, string? include, string? exclude) {
            // Returns exactly the bool from DataStorage.ZipDirectoryAsync; the parameterless
            // overload passes null for both filters.
            if (await DataStorage.ZipDirectoryAsync(Path, dst, include, exclude)) {
                return true;
            }

            return false;
        }

        public static async Task<LTSFolder?> GetLibraryAsync(KnownLibraryId id) {
            // Ids other than the four handled below are sent to DataStorage as "unknown".
            string library = "unknown";

            switch (id) {
                case KnownLibraryId.Documents:
                    library = "documents"; break;
                case KnownLibraryId.Music:
                    library = "music"; break;
                case KnownLibraryId.Pictures:
                    library = "pictures"; break;
                case KnownLibraryId.Videos:
                    library = "videos"; break;
                default:
                    break;
            }

            var ior = await DataStorage.GetLibraryFolderAsync(library);

            if (ior.Processed) {
                // A Processed, non-negative result carries the path and times as a tuple, which
                // the IOResult constructor unpacks.
                return ior.IsNegative ? null : new LTSFolder(ior);
            }

            // Only when DataStorage does not process the request does the code ask
            // Windows.Storage.StorageLibrary, using id.Cvt(), and convert the library's SaveFolder
            // through FromUWPAsync.
            return await Task.Run(GetLibraryByRef);

            async Task<LTSFolder> GetLibraryByRef() {
                var lib = await Windows.Storage.StorageLibrary.GetLibraryAsync(id.Cvt());

                return await FromUWPAsync(lib.SaveFolder);
            }
        }

        public string DirectoryPath {
            get {
                // Guarantees a trailing separator: "C:\a" becomes "C:\a\", "C:\a/" and "C:\a\"
                // stay as they are, and a null or empty Path gives "".
                return string.IsNullOrEmpty(Path) ? string.Empty : Path.EndsWith('/') || Path.EndsWith('\\') ? Path : Path + "\\";
            }
        }

        public async Task<string> GetUniqueFileNameAsync(string name) {
            // The name is split by Legacy into an extension and a base name, and the extension is
            // appended back unchanged on each attempt.
            string ext = Legacy.GetExtension(name);
            string fName = Legacy.GetFileNameWithoutExtension(name);

            while (true) {
                // TryGetFileAsync also returns null on an exception, so an IO error ends the loop
                // and returns the candidate name being tried.
                var file = await TryGetFileAsync(fName + ext);

                if (file == null) {
                    return fName + ext;
                }

                // Each taken name is replaced by Extensions.PatchName applied to the base name,
                // and the loop checks again until a free name is found.
                fName = Extensions.PatchName(fName);
            }
        }


        /// <summary>
        /// Every access starts a new Windows.Storage lookup, with forward slashes replaced by
        /// backslashes first.
        /// </summary>
        internal Task<Windows.Storage.StorageFolder> FolderAsync => Windows.Storage.StorageFolder.GetFolderFromPathAsync(Object.Replace('/', '\\')).AsTask();

        /// <summary>
        /// A null folder gives null; otherwise the creation time comes from Legacy.UtcCreated, the
        /// modification time is awaited from Legacy.UtcModifiedAsync, and availability is set to
        /// true.
        /// </summary>
        public static async Task<LTSFolder?> FromUWPAsync(Windows.Storage.StorageFolder folder) {
            return folder == null ? null : new LTSFolder(
                folder.Path,
                Legacy.UtcCreated(folder),
                await Legacy.UtcModifiedAsync(folder),
                true);
        }

    }
}
