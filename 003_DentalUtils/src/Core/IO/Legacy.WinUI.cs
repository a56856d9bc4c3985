/*
 * Static extension helpers that link plain path strings and System.IO calls with Windows.Storage
 * files and folders. The path-string helpers mostly wrap Path, while the folder operations (copy,
 * filtered copy and move, zip, size) walk the tree recursively through GetFoldersAsync and
 * GetFilesAsync. Wildcard lists such as "*.txt; *.jpg" go through SplitIntoRegexes into Regex
 * arrays, which the filtered copy, filtered move and zip share. Failures are handled differently
 * per method: some are logged through RunningLog, some become false, an empty string, 0 or
 * DateTimeOffset.MinValue, and the rest reach the caller.
 */
using static Dental.Utils.Core.Constants;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Utils;
using Windows.Storage;
using Windows.Storage.Search;

namespace Dental.Utils.Core.IO
{
    public static class Legacy
    {
        /// <summary>安全文件名</summary>
        /// <param name="name">原始文件名</param>
        /// <returns>安全文件名</returns>
        public static string ToSafeFileName(this string name)
        {
            // Each invalid character is replaced with an underscore in turn, so on Windows
            // "a:b?.txt" becomes "a_b_.txt"; the length of the name never changes.
            string ret = name;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                ret = ret.Replace(c, '_');
            }
            return ret;
        }

        /// <summary>重建路径 </summary>
        /// <returns>重建的路径</returns>
        public static string Renormalize(this string @this)
        {
            // The wrapper seeds the result with the input, so a relative path comes back exactly
            // as given.
            string that = @this;
            RenormalizeByRef(@this, ref that);
            return that;
        }

        private static void RenormalizeByRef(string @this, ref string that)
        {
            // Only rooted paths have forward slashes turned into backslashes, so "C:/a/b" becomes
            // "C:\a\b" and a relative "a/b" is left alone.
            that = @this.IsPathRooted() ? @this.Replace('/', '\\') : @this;
        }

        /// <summary>合并路径</summary>
        /// <param name="a">路径一</param>
        /// <param name="b">路径二</param>
        /// <returns>合并后的路径</returns>
        public static string CombinePaths(string a, string b) => !string.IsNullOrEmpty(a) ?
                            !string.IsNullOrEmpty(b) ?
                                Path.Combine(a, b) : a : b;

        /// <summary>合并路径</summary>
        /// <param name="a">文件夹</param>
        /// <param name="b">路径</param>
        /// <returns>合片后的路径</returns>
        public static string CombinePaths(LTSFolder a, string b) => CombinePaths(a.Path, b);

        /// <summary>取得相对路径 </summary>
        public static string GetRelativePath(this string path, string to) => Path.GetRelativePath(to, path);

        /// <summary>是否根路径</summary>
        /// <param name="this">路径</param>
        /// <returns>true=根路径</returns>
        public static bool IsPathRooted(this string @this)
        {
            try
            {
                // The null-or-empty check runs first, so null and "" count as not rooted and
                // Path.IsPathRooted never sees them.
                return !string.IsNullOrEmpty(@this) && Path.IsPathRooted(@this);
            }
            catch
            {
                // Any exception from Path.IsPathRooted also makes the path count as not rooted, so
                // callers never see an exception from this check.
                return false;
            }
        }

        /// <summary>取得扩展名</summary>
        public static string GetExtension(this string @this) => Path.GetExtension(@this);

        /// <summary>取得不带扩展名的文件名</summary>
        public static string GetFileNameWithoutExtension(this string @this) => Path.GetFileNameWithoutExtension(@this);

        /// <summary>取得不带扩展名的文件全路径</summary>
        public static string GetFilePathWithoutExtension(this string @this) => CombinePaths(GetDirectoryName(@this), GetFileNameWithoutExtension(@this));

        /// <summary>取得文件名</summary>
        public static string GetFileName(this string @this) => Path.GetFileName(@this);

        /// <summary>取得目录名</summary>
        public static string GetDirectoryName(this string @this) => Path.GetDirectoryName(@this);

        /// <summary>取得随机文件名</summary>
        public static string GetRandomFileName() => Path.GetRandomFileName();

        /// <summary>取得全路径名</summary>
        public static string GetFullPath(this string @this) => Path.GetFullPath(@this);

        /// <summary>取得文件名非法的字符集合</summary>
        public static char[] GetInvalidFileNameChars() => Path.GetInvalidFileNameChars();

        /// <summary>将扩展集拆分为正则表达式</summary>
        /// <param name="exts">扩展集 "*.txt; *.jpg; *.dcm"</param>
        /// <returns>正则表达式集合</returns>
        public static Regex[] SplitIntoRegexes(string exts) => !string.IsNullOrEmpty(exts)
            ? exts.Split([';'], StringSplitOptions.RemoveEmptyEntries).Select(s => new Regex(Extensions.WildCardToRegular(s), RegexOptions.IgnoreCase)).ToArray()
            : [];

        /// <summary>设置推荐的查询选项</summary>
        public static void SetRecommendedSettings(this QueryOptions @this)
        {
            // DoNotUseIndexer makes queries built with these options read the file system directly
            // instead of the search index.
            @this.IndexerOption = IndexerOption.DoNotUseIndexer;
        }

        /// <summary>
        /// A null file gives default(DateTimeOffset), not an exception; the value is DateCreated as
        /// reported by the storage item.
        /// </summary>
        internal static DateTimeOffset UtcCreated(this StorageFile @this) => @this?.DateCreated ?? default;

        internal static DateTimeOffset UtcCreated(this StorageFolder @this) => @this?.DateCreated ?? default;

        internal static Task<DateTimeOffset> UtcModifiedAsync(this StorageFile @this)
        {
            try
            {
                // A null file gives default(DateTimeOffset), while any failure reading the path
                // below gives DateTimeOffset.MinValue.
                if (@this == default) return Task.FromResult(default(DateTimeOffset));
                FileInfo info = new(@this.Path);
                // The time comes from FileInfo on the item's Path, not from the storage
                // properties; because LastWriteTimeUtc is a UTC DateTime, the offset is zero.
                return Task.FromResult(new DateTimeOffset(info.LastWriteTimeUtc));
            }
            catch (Exception)
            {
                return Task.FromResult(DateTimeOffset.MinValue);
            }
        }

        internal static Task<DateTimeOffset> UtcModifiedAsync(this StorageFolder @this)
        {
            try
            {
                // Same scheme as the file overload: null gives default, and any failure of
                // DirectoryInfo on the path gives MinValue.
                if (@this == default) return Task.FromResult(default(DateTimeOffset));
                DirectoryInfo info = new(@this.Path);
                return Task.FromResult(new DateTimeOffset(info.LastWriteTimeUtc));
            }
            catch (Exception)
            {
                return Task.FromResult(DateTimeOffset.MinValue);
            }
        }

        /// <summary>备份文件夹</summary>
        /// <param name="this">文件夹</param>
        /// <param name="name">备份名</param>
        /// <returns>已备份返回true,文件夹为空时返回false</returns>
        internal static async Task<bool> MakeBackupOfAsync(this StorageFolder @this, string name)
        {
            // Only a null folder gives false; the method returns true even when neither the file
            // nor an old backup exists.
            if (@this == default) return false;
            // The old backup is deleted before the rename, so renaming "name" to name +
            // BAK_EXTENSION cannot clash with an existing backup.
            StorageFile bak = await @this.TryGetFileAsync(name + BAK_EXTENSION);
            if (bak != default) await bak.DeleteAsync(StorageDeleteOption.PermanentDelete.Cvt());
            StorageFile his = await @this.TryGetFileAsync(name);
            // After the rename, "name" no longer exists in the folder, so the caller can create it
            // fresh.
            if (his != default) await his.RenameAsync(name + BAK_EXTENSION);
            return true;
        }

        internal static Task CopyFolderAsync(this StorageFolder @this, StorageFolder dst, NameCollisionOption option)
        {
            // Conversion rule for folder targetings
            CreationCollisionOption fileOption = option switch
            {
                NameCollisionOption.FailIfExists => CreationCollisionOption.FailIfExists,
                NameCollisionOption.ReplaceExisting => CreationCollisionOption.ReplaceExisting,
                _ => CreationCollisionOption.GenerateUniqueName,
            };
            // The mapped CreationCollisionOption is named fileOption but is used when creating
            // subfolders, while the original NameCollisionOption is used when copying files.
            return CopyFolderImplAsync(@this, dst, fileOption, option);
        }

        private static async Task CopyFolderImplAsync(StorageFolder @this, StorageFolder dst
            , CreationCollisionOption fileOption, NameCollisionOption folderOption)
        {
            // Any exception stops the whole copy at that level and is only logged, so the returned
            // Task still completes normally and the destination may be partly filled.
            try
            {
                // Copying subfolders
                foreach (StorageFolder directory in await @this.GetFoldersAsync())
                {
                    // Subfolders are created first, then the method recurses into each one, and
                    // only after that are this folder's files copied.
                    StorageFolder newDirectory = await dst.CreateFolderAsync(directory.Name, fileOption.Cvt());
                    // Recursive call to this method
                    await CopyFolderImplAsync(directory, newDirectory, fileOption, folderOption);
                }
                // Copying files
                foreach (StorageFile file in await @this.GetFilesAsync())
                {
                    // desktop.ini is skipped by name, ignoring case, at every level.
                    if (string.Equals(file.Name, "desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                    await file.CopyAsync(dst, file.Name, folderOption.Cvt());
                }
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>有筛选的复制</summary>
        /// <param name="src">源文夹</param>
        /// <param name="dst">目的文件夹</param>
        /// <param name="include">包含扩展集 "*.txt; *.jpg; *.dcm"</param>
        /// <param name="exclude">不含扩展集</param>
        /// <returns>结果</returns>
        internal static Task FilteredCopyAsync(this StorageFolder src, StorageFolder dst, string include = null, string exclude = null)
        {
            // A null or empty list gives an empty array, and an empty array places no limit in the
            // filter below.
            Regex[] includeExts = SplitIntoRegexes(include);
            Regex[] excludeExts = SplitIntoRegexes(exclude);
            return FilteredCopyImplAsync(src, dst, includeExts, excludeExts);
        }

        private static async Task FilteredCopyImplAsync(StorageFolder src, StorageFolder dst, Regex[] include, Regex[] exclude)
        {
            // 复制文件
            foreach (StorageFile file in await src.GetFilesAsync())
            {
                // && binds tighter than ||, so a file is skipped if an include list exists and
                // none of its patterns match, or if any exclude pattern matches, or if it is
                // desktop.ini; with include "*.dcm", "a.dcm" is copied and "b.txt" is skipped.
                if (include.Length > 0 && include.All(ext => !ext.IsMatch(file.Name)) ||
                    exclude.Length > 0 && exclude.Any(ext => ext.IsMatch(file.Name)) ||
                    string.Equals(file.Name, "desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    // Existing files at the destination are replaced; a file that fails is logged
                    // and the loop goes on with the next one.
                    await file.CopyAsync(dst, file.Name, NameCollisionOption.ReplaceExisting.Cvt());
                }
                catch (Exception e) // Not copyable file.
                {
                    RunningLog.Instance.LogException(e);
                }
            }
            // 复制子文件夹
            foreach (StorageFolder folder in await src.GetFoldersAsync())
            {
                // OpenIfExists reuses a destination subfolder that already exists, so repeated
                // copies merge into it; subfolders are created even when no file in them passes
                // the filter.
                StorageFolder destFolder = await dst.CreateFolderAsync(folder.Name, CreationCollisionOption.OpenIfExists.Cvt());
                await FilteredCopyImplAsync(folder, destFolder, include, exclude);
            }
        }

        /// <summary>有筛选的移动</summary>
        /// <param name="src">源文夹</param>
        /// <param name="dst">目的文件夹</param>
        /// <param name="include">包含扩展集 "*.txt; *.jpg; *.dcm"</param>
        /// <param name="exclude">不含扩展集</param>
        /// <returns>结果</returns>
        internal static Task FilteredMoveAsync(this StorageFolder src, StorageFolder dst, string include = null, string exclude = null)
        {
            // The same filter parsing as FilteredCopyAsync, so the two methods accept the same
            // include and exclude strings.
            Regex[] includeExts = SplitIntoRegexes(include);
            Regex[] excludeExts = SplitIntoRegexes(exclude);
            return FilteredMoveImplAsync(src, dst, includeExts, excludeExts);
        }

        private static async Task FilteredMoveImplAsync(StorageFolder src, StorageFolder dst, Regex[] include, Regex[] exclude)
        {
            // 移动文件
            foreach (StorageFile file in await src.GetFilesAsync())
            {
                // The same skip rule as the filtered copy: include list unmatched, any exclude
                // match, or desktop.ini.
                if (include.Length > 0 && include.All(ext => !ext.IsMatch(file.Name)) ||
                    exclude.Length > 0 && exclude.Any(ext => ext.IsMatch(file.Name)) ||
                    string.Equals(file.Name, "desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    // Each file that passes is moved and replaces any file with the same name at
                    // the destination; a failure is logged and the next file is tried.
                    await file.MoveAsync(dst, file.Name, NameCollisionOption.ReplaceExisting.Cvt());
                }
                catch (Exception e) // Not movable file.
                {
                    RunningLog.Instance.LogException(e);
                }
            }
            // 移动子文件夹
            foreach (StorageFolder folder in await src.GetFoldersAsync())
            {
                // Destination subfolders are opened or created before recursing; this method does
                // not delete the source subfolders.
                StorageFolder destFolder = await dst.CreateFolderAsync(folder.Name, CreationCollisionOption.OpenIfExists.Cvt());
                await FilteredMoveImplAsync(folder, destFolder, include, exclude);
            }
        }



        /// <summary>压缩有滤筛</summary>
        /// <param name="src">源文件夹</param>
        /// <param name="dst">目标文件</param>
        /// <param name="include">包含扩展集 "*.txt; *.jpg; *.dcm"</param>
        /// <param name="exclude">排除包含集</param>
        /// <returns>结果</returns>
        internal static async Task<bool> ZipAsync(this StorageFolder src, string dst, string include = null, string exclude = null)
        {
            try
            {
                // Files and folders are collected first by the local recursive function f, so the
                // archive is built from two flat lists.
                List<StorageFile> files = [];
                List<StorageFolder> directories = [];
                async Task f(StorageFolder folder)
                {
                    files.AddRange(await folder.GetFilesAsync());
                    foreach (StorageFolder di in await folder.GetFoldersAsync())
                    {
                        directories.Add(di);
                        await f(di);
                    }
                }
                // The filter patterns are applied only to files; every subfolder found gets a
                // directory entry, even one whose files are all filtered out.
                await f(src);
                Regex[] includeExts = SplitIntoRegexes(include);
                Regex[] excludeExts = SplitIntoRegexes(exclude);
                // truncate is the length of the prefix cut from each full path; for src "C:\A" (4
                // chars, no trailing separator) it becomes 5, so "C:\A\b\c.txt" turns into the
                // entry name "b\c.txt".
                int truncate = src.Path.Length;
                if (!src.Path.EndsWith(Path.DirectorySeparatorChar.ToString())) truncate++;
                // The whole archive is built in memory and written to dst in one call only after
                // the ZipArchive is disposed, which completes the archive inside the stream.
                using (MemoryStream zip = new())
                {
                    using (ZipArchive archive = new(zip, ZipArchiveMode.Create))
                    {
                        foreach (var directory in directories)
                        {

                            // The trailing "/" marks the entry as a directory entry with no
                            // content.
                            _ = archive.CreateEntry(directory.Path[truncate..] + "/");
                        }
                        foreach (StorageFile file in files)
                        {
                            // Same include/exclude rule as the filtered copy, but desktop.ini is
                            // not skipped here.
                            if (includeExts.Length > 0 && includeExts.All(ext => !ext.IsMatch(file.Name)) ||
                                excludeExts.Length > 0 && excludeExts.Any(ext => ext.IsMatch(file.Name))) continue;

                            ZipArchiveEntry entry = archive.CreateEntry(file.Path[truncate..]);

                            using BinaryWriter writer = new(entry.Open());
                            // The whole file is read into memory and written to the entry; the
                            // writer is disposed at the end of each pass of the loop, which closes
                            // the entry stream before the next entry is created.
                            writer.Write(await file.ReadAsBinaryRawAsync());
                        }
                    }
                    await DataStorage.WriteFileRawAsync(dst, zip.ToArray());
                }
                return true;
            }
            catch
            {
                // Any failure, while collecting, compressing or writing, gives false and is not
                // logged.
                return false;
            }
        }

        /// <summary>解压缩</summary>
        /// <param name="src">源文件</param>
        /// <param name="dst">目标文件夹</param>
        /// <returns>结果</returns>
        internal static async Task<bool> UnzipAsync(this StorageFile src, string dst)
        {
            try
            {
                byte[] content = await src.ReadAsBinaryRawAsync();
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(dst);
                // root gets a trailing separator so the prefix check below cannot match a sibling
                // folder; "C:\Out" becomes "C:\Out\" and so "C:\OutX\f" does not pass.
                string root = Path.GetFullPath(folder.Path);
                if (!root.EndsWith(Path.DirectorySeparatorChar)) root += Path.DirectorySeparatorChar;
                using (MemoryStream zip = new(content))
                {
                    using ZipArchive archive = new(zip, ZipArchiveMode.Read);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string fn = entry.FullName;
                        // Each entry name is resolved against root; an entry such as "../x.txt"
                        // resolves to a path outside root and is skipped.
                        string target = Path.GetFullPath(Path.Combine(root, fn));
                        if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                        string dn = fn.GetDirectoryName();
                        string un = fn.GetFileName();
                        // Entries with a directory part open or create that subfolder, otherwise
                        // the target folder itself is used.
                        StorageFolder subFolder = string.IsNullOrEmpty(dn) ? folder : await folder.CreateFolderAsync(dn, CreationCollisionOption.OpenIfExists.Cvt());
                        // Directory entries such as "sub/" have an empty file name, so only their
                        // folder is created.
                        if (string.IsNullOrEmpty(un)) continue;
                        using BinaryReader r = new(entry.Open());
                        StorageFile file = await subFolder.CreateFileAsync(un, CreationCollisionOption.ReplaceExisting.Cvt());
                        // The entry's uncompressed Length is cast to int and read in one call, and
                        // existing files are replaced.
                        await file.WriteFileRawAsync(r.ReadBytes((int)entry.Length));
                    }
                }
                return true;
            }
            catch
            {
                // Any failure gives false without logging; entries written before the failure stay
                // on disk.
                return false;
            }
        }

        /// <summary>取得存储文件或null</summary>
        /// <param name="this">父文件夹</param>
        /// <param name="name">基本名</param>
        /// <returns></returns>
        internal static async Task<StorageFile> TryGetFileAsync(this StorageFolder @this, string name) => @this == default || string.IsNullOrEmpty(name) ? default : await @this.TryGetItemAsync(name).AsTask() as StorageFile;

        /// <summary>取得存储文件夹或null</summary>
        /// <param name="this">父文件夹</param>
        /// <param name="name">基本名</param>
        /// <returns></returns>
        internal static async Task<StorageFolder> TryGetFolderAsync(this StorageFolder @this, string name) => @this == default || string.IsNullOrEmpty(name) ? default : await @this.TryGetItemAsync(name).AsTask() as StorageFolder;

        /// <summary>取得文件属性字符串</summary>
        internal static async Task<string> GetFileAttributesAsync(this StorageFolder @this, string name)
        {
            // An empty string stands both for a null parent folder and for a missing file.
            if (default == @this) return string.Empty;
            StorageFile file = await TryGetFileAsync(@this, name);
            // TryGetFileAsync gives null when the name is missing or names a folder, because the
            // `as` cast fails.
            return file == null ? string.Empty : TimedObject<int>.ComputeString(file.Attributes);
        }

        /// <summary>取得目录属性字符串</summary>
        internal static async Task<string> GetFolderAttributesAsync(this StorageFolder @this, string name)
        {
            // An empty string is returned for a null parent or when no folder has that name.
            if (default == @this) return string.Empty;
            StorageFolder folder = await TryGetFolderAsync(@this, name);
            return folder == null ? string.Empty : TimedObject<int>.ComputeString(folder.Attributes);
        }

        /// <summary>读取文件夹尺寸</summary>
        /// <returns>尺寸计算</returns>
        internal static async Task<long?> GetSizeAsync(this StorageFolder @this)
        {
            // null is returned only for a null folder, and a null from any subfolder makes the
            // whole total null.
            if (@this == null) return null;
            long result = 0;
            //先求子文件夹的大小, 采用递归计算
            foreach (var sub in await @this.GetFoldersAsync())
            {
                // Subfolder sizes are added first by recursion, then the sizes of the files in
                // this folder.
                long? k = await sub.GetSizeAsync();
                if (k == null) return null;
                result += (long)k;
            }

            //再求当前文件夹下所有文件的大小
            foreach (var sub in await @this.GetFilesAsync())
            {
                // Sizes come from FileInfo on each file's Path, in bytes.
                FileInfo info = new(sub.Path);
                result += info.Length;
            }
            return result;
        }

        /// <summary>读取文件尺寸</summary>
        /// <returns>尺寸计算</returns>
        internal static Task<long?> GetSizeAsync(this StorageFile @this)
        {
            // A null file gives a completed task holding null, not zero.
            if (@this == null) return Task.FromResult(default(long?));
            FileInfo info = new(@this.Path);
            return Task.FromResult((long?)info.Length);
        }

        /// <summary>读取二进制文件</summary>
        /// <returns>读取内容</returns>
        internal static async Task<byte[]> ReadAsBinaryRawAsync(this StorageFile @this)
        {
            return (await FileIO.ReadBufferAsync(@this).AsTask()).ToArray();
        }

        /// <summary>读取文本文件</summary>
        /// <returns>读取内容</returns>
        internal static async Task<string> ReadAsTextRawAsync(this StorageFile @this, UnicodeEncoding encoding)
        {
            return await FileIO.ReadTextAsync(@this, encoding.Cvt()).AsTask();
        }

        /// <summary>接续式读取二进制文件</summary>
        /// <param name="this">文件名</param>
        /// <param name="position">开始读取的文件位置</param>
        /// <param name="length">读取的字节数</param>
        /// <returns>Stream底膝的字节数组</returns>
        internal static async Task<byte[]> PreviewBinaryFileRawAsync(this StorageFile @this, long position, long length)
        {
            using Stream s = await @this.OpenStreamForReadAsync();
            // The length is clamped to the bytes left after position; for a 100-byte file,
            // position 90 and length 20, 10 bytes are read.
            length = Math.Min(length, s.Length - position);
            // A position at or past the end gives an empty array without seeking.
            if (length <= 0) return [];
            s.Seek(position, SeekOrigin.Begin);
            byte[] result = new byte[length];
            // The count returned by ReadAsync is discarded, so the array keeps the clamped length.
            _ = await s.ReadAsync(result, 0, (int)length);
            return result;
        }

        /// <summary>写入二进制文件</summary>
        /// <param name="this">文件名</param>
        /// <param name="content">二进制文件体</param>
        internal static Task WriteFileRawAsync(this StorageFile @this, byte[] content)
        {
            return FileIO.WriteBytesAsync(@this, content).AsTask();
        }

        /// <summary>写入文字文件</summary>
        /// <param name="this">文件名</param>
        /// <param name="content">文字文件体</param>
        internal static Task WriteFileRawAsync(this StorageFile @this, string content, UnicodeEncoding encoding)
        {
            return FileIO.WriteTextAsync(@this, content, encoding.Cvt()).AsTask();
        }

        /// <summary>尾接式写入文本文件</summary>
        /// <param name="this">文件名</param>
        /// <param name="content">文字文件体</param>
        internal static Task AppendFileRawAsync(this StorageFile @this, string content, UnicodeEncoding encoding)
        {
            return FileIO.AppendTextAsync(@this, content, encoding.Cvt()).AsTask();
        }

        /// <summary>读取二进制文件</summary>
        /// <param name="this">文件名</param>
        /// <param name="showMessage">true=发生错误时显示错误对话窗</param>
        /// <returns>读取的字节数组</returns>
        public static Task<byte[]> ReadBinaryFileAsync(this StorageFile @this, bool showMessage = true, bool noThrow = false) => DataStorage.GenericReadAsync(@this, showMessage, noThrow, [], ReadAsBinaryRawAsync, static f => f.Path);

        /// <summary>取得磁碟分区剩余体积</summary>
        /// <returns>剩余字节数</returns>
        internal static Task<long> GetFreeSpaceRawAsync(this string @this)
        {
            try
            {
                // The drive is taken from the path root, so "D:\data\x" checks drive "D:\".
                DriveInfo drive = new(Path.GetPathRoot(@this));
                return Task.FromResult(drive.AvailableFreeSpace);
            }
            catch
            {
                // Any failure, including a path with no root, reports 0 free bytes.
                return Task.FromResult(0L);
            }
        }

        /// <summary>
        /// A null folder wrapper gives a completed task holding null, so callers can await it in
        /// either case.
        /// </summary>
        public static Task<StorageFolder> ToUWPAsync(this LTSFolder @this) => @this?.FolderAsync ?? Task.FromResult<StorageFolder>(default);

        public static Task<StorageFile> ToUWPAsync(this LTSFile @this) => @this?.FileAsync ?? Task.FromResult<StorageFile>(default);

        /// <summary>取得符合匹配规则的文件列表</summary>
        /// <param name="wildCard">匹配规则(*=所有file)</param>
        /// <returns>符合匹配规则的文件列表</returns>
        public static async Task<IReadOnlyList<StorageFile>> GetFilesAsync(this StorageFolder @this, string wildCard)
        {
            //使用译码解析式
            Regex regex = wildCard.WildCardToRegex();
            // 取得符合匹配规则的档案
            return (await @this.GetFilesAsync()).Where(@file => regex.IsMatch(file.Name)).ToList();
        }

        /// <summary>取得全路径</summary>
        /// <remarks>如说是绝对路径,则直接返回,否则将预执行目录与指明的目录合并</remarks>
        /// <param name="this">指明的目录</param>
        /// <returns>全路径</returns>
        public static string PrependIfNotRooted(this string @this)
        {
            // Relative paths are based on DataStorage.InstalledLocation; rooted paths come back
            // unchanged.
            return @this.IsPathRooted() ? @this : Legacy.CombinePaths(DataStorage.InstalledLocation.Path, @this);
        }

        /// <summary>取得全路径</summary>
        /// <remarks>如说是绝对路径,则直接返回,否则将第二路径与第一路径合并</remarks>
        /// <param name="this">首选路径</param>
        /// <param name="custom">备理路径</param>
        /// <returns>全路径</returns>
        public static string PrependIfNotRooted(this string @this, string custom)
        {
            // If custom is null or empty, CombinePaths returns the relative path as it is.
            return @this.IsPathRooted() ? @this : CombinePaths(custom, @this);
        }

        /// <summary>目录分隔符</summary>
        public static char DirectorySeparatorChar = Path.DirectorySeparatorChar;
    }
}
