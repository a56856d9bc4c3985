/*
 * Provides static file system, archive, registry and process helpers whose results are plain
 * values. On success they return a path string or the data read. They return true for a not-found,
 * already-exists or refused case, and false when an exception was caught. Several copy, move and
 * create methods share GetUniqueName and PatchName to pick a free name, and they delete through
 * the nested Safe classes, which reset attributes before deleting. Listing methods turn
 * DirectoryInfo and FileInfo arrays into tuples of relative path, UTC creation time, UTC write
 * time and a not-offline flag, while filtered copy, move and zip turn semicolon-separated wildcard
 * lists into case-insensitive regexes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace BackgroundProcess
{
    /// <summary>
    /// Holds no mutable state: only a compiled regex, the desktop.ini name and three encodings are
    /// kept in static readonly fields, so the public methods can be called in any order.
    /// </summary>
    public static class Implementations
    {
        /// <summary>
        /// Splits a name that ends in a parenthesized number into prefix and number: for "Report
        /// (3)", group 1 is "Report " and group 2 is "(3)". The number must be the very last part
        /// of the name, so "Report (3).old" does not match.
        /// </summary>
        private static readonly Regex UniqueNameMatcher = new Regex(@"^(.*)(\([0-9]+\))$");

        /// <summary>
        /// Several copy and move paths skip or refuse a destination with this file name, compared
        /// ignoring case.
        /// </summary>
        private static readonly string DesktopIni = "desktop.ini";

        /// <summary>
        /// The Int* wrappers below are the thin System.IO calls used for existence, attribute and
        /// size checks throughout the class, including by the nested Safe classes.
        /// </summary>
        private static bool IntFileExists(string path)
        {
            return File.Exists(path);
        }

        private static bool IntDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        private static FileAttributes IntGetFileAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        private static void IntSetFileAttributes(string path, FileAttributes a)
        {
            File.SetAttributes(path, a);
        }

        private static FileAttributes IntGetDirectoryAttributes(string path)
        {
            return new DirectoryInfo(path).Attributes;
        }

        private static void IntSetDirectoryAttributes(string path, FileAttributes a)
        {
            var info = new DirectoryInfo(path);
            // This replaces the current attributes, so passing Normal removes ReadOnly or Hidden.
            info.Attributes = a;
        }

        /// <summary>
        /// Throws for a missing file, so callers check IntFileExists first, or in GetDirectorySize
        /// only pass paths that were just listed.
        /// </summary>
        private static long IntGetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Turns a list like "*.txt;report?.doc" into one anchored, case-insensitive regex per
        /// non-empty entry; empty pieces from ";;" are dropped. Null or empty input gives an empty
        /// array, which the filter loops treat as no filter at all.
        /// </summary>
        private static Regex[] SplitIntoRegexes(string exts)
        {
            if (!string.IsNullOrEmpty(exts))
                return exts.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries).Select(s => new Regex(WildCardToRegular(s), RegexOptions.IgnoreCase)).ToArray();
           
            return new Regex[0];
        }

        /// <summary>
        /// False for a missing path, so a destination that does not exist is never treated as
        /// read-only.
        /// </summary>
        private static bool IsReadOnly(string path)
        {
            return IntFileExists(path) && IntGetFileAttributes(path).HasFlag(FileAttributes.ReadOnly);
        }

        private static Tuple<DateTime, DateTime, bool> GetDirectoryTimeUtc(string path)
        {
            return GetDirectoryTimeUtc(new DirectoryInfo(path));
        }

        /// <summary>
        /// Creation time and last write time, both UTC, plus true unless the Offline attribute is
        /// set. The file variant further down builds the same triple, which becomes items 2 to 4 of
        /// the listing tuples.
        /// </summary>
        private static Tuple<DateTime, DateTime, bool> GetDirectoryTimeUtc(DirectoryInfo info)
        {
            return new Tuple<DateTime, DateTime, bool>(info.CreationTimeUtc, info.LastWriteTimeUtc, !info.Attributes.HasFlag(FileAttributes.Offline));
        }

        /// <summary>
        /// Walks each subkey of path and returns true at the first DisplayName that starts with
        /// search, ignoring case. A missing key or a subkey without a string DisplayName counts as
        /// no match; an empty search matches any entry that has a DisplayName.
        /// </summary>
        private static bool RegistrySearch(RegistryKey rootKey, string path, string search)
        {
            using (var key = rootKey.OpenSubKey(path))
            {
                if (key == null)
                {
                    return false;
                }

                foreach (string subkeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                    {
                        // OpenSubKey can return null, hence the null-conditional; a non-string
                        // value also becomes null through the as cast and is skipped.
                        var name = subkey?.GetValue("DisplayName") as string;
                        if (name == null)
                        {
                            continue;
                        }

                        // Query only needs to match the start
                        if (name.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Adds the DisplayVersion of each subkey whose DisplayName matches search to r; entries
        /// missing either string value are skipped. With a star, the rest of search is matched as a
        /// substring anywhere in the name, so "Foo*" and "*Foo" both match "My Foo Tool". Without a
        /// star the whole name must be equal, ignoring case. Duplicate versions are not filtered
        /// out.
        /// </summary>
        private static void FindAppVersions(RegistryKey uninstallKey, string search, ICollection<string> r)
        {
            // Only the last star is removed; any earlier star stays in withoutWild and is matched
            // as a literal character.
            int star = search.LastIndexOf("*", StringComparison.OrdinalIgnoreCase);
            bool wildCard = star >= 0;
            var withoutWild = wildCard ? search.Remove(star, "*".Length) : string.Empty;

            foreach (string subkeyName in uninstallKey.GetSubKeyNames())
            {
                using (RegistryKey subkey = uninstallKey.OpenSubKey(subkeyName))
                {
                    if (subkey == null)
                    {
                        continue;
                    }

                    if (subkey.GetValue("DisplayName") is not string name)
                    {
                        continue;
                    }

                    if (subkey.GetValue("DisplayVersion") is not string version)
                    {
                        continue;
                    }

                    if (wildCard)
                    {
                        if (name.IndexOf(withoutWild, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            r.Add(version);
                        }
                    }
                    else if (string.Equals(name, search, StringComparison.OrdinalIgnoreCase))
                    {
                        r.Add(version);
                    }
                }
            }
        }

        private static RegistryKey OpenRegistry(RegistryHive h, RegistryView v)
        {
            return RegistryKey.OpenBaseKey(h, v);
        }

        /// <summary>
        /// Looks in the 64-bit view first and falls back to the 32-bit view. Only a string value
        /// that is not blank is returned, so numeric, binary and whitespace values fall through to
        /// the next view. The result is that string, null when neither view has one, or false when
        /// opening or reading throws.
        /// </summary>
        private static object ReadRegistryValue(string subkey, string name, RegistryHive registryHive)
        {
            try
            {
                using (RegistryKey hklm64 = OpenRegistry(registryHive, RegistryView.Registry64))
                {
                    using (RegistryKey key64 = hklm64.OpenSubKey(subkey, false))
                    {
                        if (key64 != null)
                        {
                            // The empty property pattern ensures the value is a non-null string
                            // before the whitespace test.
                            if (key64.GetValue(name) is string { } value && !string.IsNullOrWhiteSpace(value))
                                return value;
                        }
                    }
                }

                using (RegistryKey hklm32 = OpenRegistry(registryHive, RegistryView.Registry32))
                {
                    using (RegistryKey key32 = hklm32.OpenSubKey(subkey, false))
                    {
                        if (key32 != null)
                        {
                            if (key32.GetValue(name) is string { } value && !string.IsNullOrWhiteSpace(value))
                                return value;
                        }
                    }
                }
            }
            catch
            {
                // Invalid key?
                return false;
            }

            // Value not found
            return null;
        }

        /// <summary>
        /// Turns directories into tuples of path relative to path, creation UTC, last write UTC and
        /// not-offline flag. truncate skips the prefix plus one separator: for "C:\data" (7 chars)
        /// and "C:\data\sub", truncate is 8 and the name is "sub"; for "C:\data\" no extra
        /// character is added. The prefix is not compared, so entries must lie under path as given.
        /// An entry whose times or attributes cannot be read is left out rather than failing the
        /// whole list.
        /// </summary>
        public static Tuple<string, DateTime, DateTime, bool>[]? ConvertDirectories(string path, DirectoryInfo[] directories)
        {
            var l = new List<Tuple<string, DateTime, DateTime, bool>>(directories.Length);
            int truncate = path.Length;
            if (!path.EndsWith(@"\"))
            {
                truncate++;
            }

            for (var i = 0; i < directories.Length; i++)
            {
                try
                {
                    var d = directories[i];
                    var t = GetDirectoryTimeUtc(d);
                    l.Add(new Tuple<string, DateTime, DateTime, bool>(d.FullName.Substring(truncate), t.Item1, t.Item2, t.Item3));
                }
                catch
                {
                    // ignore access / io exceptions
                }
            }

            return l.ToArray();
        }

        /// <summary>
        /// Recursive listing. An exception from GetDirectories itself, such as for a missing path,
        /// reaches the caller, since only the per-entry work is caught.
        /// </summary>
        public static Tuple<string, DateTime, DateTime, bool>[]? ListAllDirectoriesJson(string path)
        {
            return ConvertDirectories(path, new DirectoryInfo(path).GetDirectories("*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Lists the immediate children only.
        /// </summary>
        public static Tuple<string, DateTime, DateTime, bool>[]? ListDirectoriesJson(string path)
        {
            return ConvertDirectories(path, new DirectoryInfo(path).GetDirectories("*", SearchOption.TopDirectoryOnly));
        }

        private static Tuple<DateTime, DateTime, bool> GetFileTimeUtc(string path)
        {
            return GetFileTimeUtc(new FileInfo(path));
        }

        private static Tuple<DateTime, DateTime, bool> GetFileTimeUtc(FileInfo info)
        {
            return new Tuple<DateTime, DateTime, bool>(info.CreationTimeUtc, info.LastWriteTimeUtc, !info.Attributes.HasFlag(FileAttributes.Offline));
        }

        /// <summary>
        /// File counterpart of ConvertDirectories with the same truncate rule and the same skipping
        /// of entries that throw.
        /// </summary>
        private static Tuple<string, DateTime, DateTime, bool>[]? ConvertFiles(string path, FileInfo[] files)
        {
            var l = new List<Tuple<string, DateTime, DateTime, bool>>(files.Length);
            int truncate = path.Length;
            if (!path.EndsWith(@"\"))
            {
                truncate++;
            }

            for (var i = 0; i < files.Length; i++)
            {
                try
                {
                    var d = files[i];
                    var t = GetFileTimeUtc(d);
                    l.Add(new Tuple<string, DateTime, DateTime, bool>(d.FullName.Substring(truncate), t.Item1, t.Item2, t.Item3));
                }
                catch
                {
                    // ignore access / io exceptions
                }
            }

            return l.ToArray();
        }

        /// <summary>
        /// Recursive file listing; names include their subfolder part, e.g. "sub\a.txt".
        /// </summary>
        public static Tuple<string, DateTime, DateTime, bool>[]? ListAllFilesJson(string path)
        {
            return ConvertFiles(path, new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories));
        }

        public static Tuple<string, DateTime, DateTime, bool>[]? ListFilesJson(string path)
        {
            return ConvertFiles(path, new DirectoryInfo(path).GetFiles("*", SearchOption.TopDirectoryOnly));
        }
        
        /// <summary>
        /// Parses a letter string such as "rh" into flags. Letters match anywhere and in any case,
        /// and unknown letters are ignored. Example: "RH" gives ReadOnly | Hidden.
        /// </summary>
        private static FileAttributes ComputeAttributes(string attr)
        {
            var attrs = FileAttributes.None;
            if (attr.IndexOf("r", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.ReadOnly;
            if (attr.IndexOf("a", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Archive;
            if (attr.IndexOf("h", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Hidden;
            if (attr.IndexOf("s", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.System;
            if (attr.IndexOf("c", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Compressed;
            if (attr.IndexOf("t", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Temporary;
            // This runs before the d test, so "" gives Normal and "d" gives Normal | Directory.
            if (attrs == FileAttributes.None) attrs |= FileAttributes.Normal;
            if (attr.IndexOf("d", StringComparison.OrdinalIgnoreCase) != -1) attrs |= FileAttributes.Directory;
            return attrs;
        }

        /// <summary>
        /// Inverse of ComputeAttributes: always seven characters in the order r a h s c t d, with
        /// '-' for a missing flag. A hidden read-only file gives "r-h----". Normal has no letter.
        /// </summary>
        private static string ComputeString(FileAttributes attr)
        {
            return string.Empty +
                (attr.HasFlag(FileAttributes.ReadOnly) ? 'r' : '-') +
                (attr.HasFlag(FileAttributes.Archive) ? 'a' : '-') +
                (attr.HasFlag(FileAttributes.Hidden) ? 'h' : '-') +
                (attr.HasFlag(FileAttributes.System) ? 's' : '-') +
                (attr.HasFlag(FileAttributes.Compressed) ? 'c' : '-') +
                (attr.HasFlag(FileAttributes.Temporary) ? 't' : '-') +
                (attr.HasFlag(FileAttributes.Directory) ? 'd' : '-');
        }

        /// <summary>
        /// Applies the parsed flags, reads them back and compares only ReadOnly, Archive, Hidden,
        /// System and Normal, so Compressed and Temporary requests do not change the result.
        /// Setting replaces the old set, so flags that were not requested are cleared. Example: "r"
        /// sets ReadOnly, reads back ReadOnly and returns true.
        /// </summary>
        public static bool SetFileAttributes(string path, string attr)
        {
            var attrs = ComputeAttributes(attr);
            IntSetFileAttributes(path, attrs);
            var newAttrs = IntGetFileAttributes(path);
            return (attrs & (FileAttributes.ReadOnly | FileAttributes.Archive | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Normal)) == (newAttrs & (FileAttributes.ReadOnly | FileAttributes.Archive | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Normal));
        }

        /// <summary>
        /// Directory is added because the whole set is assigned to DirectoryInfo.Attributes, and it
        /// takes part in the comparison.
        /// </summary>
        public static bool SetDirectoryAttributes(string path, string attr)
        {
            var attrs = ComputeAttributes(attr);
            attrs |= FileAttributes.Directory;
            IntSetDirectoryAttributes(path, attrs);
            var newAttrs = IntGetDirectoryAttributes(path);
            // Same check as for files, plus the Directory bit. The setter replaces the flags, so
            // a flag that was already set and not requested is cleared.
            return (attrs & (FileAttributes.ReadOnly | FileAttributes.Archive | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Normal | FileAttributes.Directory)) == (newAttrs & (FileAttributes.ReadOnly | FileAttributes.Archive | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Normal | FileAttributes.Directory));
        }

        /// <summary>
        /// Empty string for a missing file, otherwise the seven-letter form.
        /// </summary>
        public static string GetFileAttributes(string path)
        {
            return IntFileExists(path) ? ComputeString(IntGetFileAttributes(path)) : string.Empty;
        }

        public static string GetDirectoryAttributes(string path)
        {
            return IntDirectoryExists(path) ? ComputeString(IntGetDirectoryAttributes(path)) : string.Empty;
        }

        /// <summary>
        /// Returns false without touching either file when dst is named desktop.ini. Otherwise an
        /// existing dst is deleted through Safe.File.Delete, which first clears ReadOnly and other
        /// flags. Exceptions from File.Move, such as for a missing src, reach the caller.
        /// </summary>
        public static bool MoveFile(string src, string dst)
        {
            // special case for desktop.ini
            if (string.Equals(Path.GetFileName(dst), DesktopIni, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Delete destination if it exists
            if (IntFileExists(dst))
            {
                Safe.File.Delete(dst);
            }

            File.Move(src, dst);
            return true;
        }

        /// <summary>
        /// An existing dst is deleted recursively before the move, so its content is lost, not
        /// merged.
        /// </summary>
        public static bool MoveDirectory(string src, string dst)
        {
            // Delete destination if it exists
            if (IntDirectoryExists(dst))
            {
                Safe.Directory.Delete(dst);
            }

            Directory.Move(src, dst);
            return true;
        }

        /// <summary>
        /// Maps the exact, case-sensitive names "utf8", "utf16le" and "utf16be" to the BOM-writing
        /// encodings declared at the end of the class. Any other name, including null, falls to
        /// Encoding.Default.
        /// </summary>
        private static Encoding GetEncoding(string encoding)
        {
            switch (encoding)
            {
                case "utf8":
                    return UTF8WithBOM;
                case "utf16le":
                    return UTF16LEWithBOM;
                case "utf16be":
                    return UTF16BEWithBOM;
                default:
                    return Encoding.Default;
            }
        }

        /// <summary>
        /// Returns true for a missing file, otherwise the text as a string. File.ReadAllText still
        /// lets a byte order mark in the file decide the decoding.
        /// </summary>
        public static object ReadTextFile(string path, string encoding)
        {
            if (!IntFileExists(path))
            {
                return true; // Not found
            }

            return File.ReadAllText(path, GetEncoding(encoding));
        }

        /// <summary>
        /// For the three named encodings the written file starts with a byte order mark, because
        /// those encoding objects are created with BOM output on.
        /// </summary>
        public static bool WriteTextFile(string path, string content, string encoding)
        {
            File.WriteAllText(path, content, GetEncoding(encoding));
            return true;
        }

        public static bool AppendTextFile(string path, string content, string encoding)
        {
            File.AppendAllText(path, content, GetEncoding(encoding));
            return true;
        }

        /// <summary>
        /// Returns true when missing, otherwise the whole file as a byte array.
        /// </summary>
        public static object ReadBinaryFile(string path)
        {
            if (!IntFileExists(path))
            {
                return true; // Not found
            }

            var b = File.ReadAllBytes(path);
            return b;
        }

        /// <summary>
        /// Reads up to length bytes starting at index, with length clamped to what remains. For a
        /// 100-byte file, index 90 and length 50 give 10 bytes; index 100 or more gives true, the
        /// same value as for a missing file. The buffer has the clamped size and is filled by one
        /// Read call.
        /// </summary>
        public static object PreviewBinaryFile(string path, long index, long length)
        {
            if (!IntFileExists(path))
            {
                return true; // Not found
            }

            using var fileStream = File.OpenRead(path);
            length = Math.Min(length, fileStream.Length - index);
            if (length <= 0)
            {
                return true; // Not found
            }

            fileStream.Seek(index, SeekOrigin.Begin);
            byte[] b = new byte[length];
            fileStream.Read(b, 0, Convert.ToInt32(length));

            return b;
        }

        public static bool WriteBinaryFile(string path, byte[] content)
        {
            File.WriteAllBytes(path, content);
            return true;
        }
        
        /// <summary>
        /// Produces the next candidate name: "Report (3)" becomes "Report (4)" and "Report" becomes
        /// "Report (2)". Spacing before the parenthesis is kept, so "a(1)" gives "a(2)". A number
        /// too large for int makes Convert.ToInt32 throw.
        /// </summary>
        private static string PatchName(string name)
        {
            var match = UniqueNameMatcher.Match(name);
            if (match.Success)
            {
                var resultGroups = match.Groups;
                string prefix = resultGroups[1].Value;
                string number = resultGroups[2].Value;
                // Strips the surrounding parentheses: "(3)" yields "3".
                string intValue = number[1..(number.Length - 1)]; // (..)
                int value = Convert.ToInt32(intValue);
                name = $"{prefix}({value + 1})";
            }
            else
            {
                name += " (2)";
            }

            return name;
        }

        /// <summary>
        /// Tries path first, then PatchName variants of the base name, until nothing of the given
        /// kind exists there. In file mode the extension is kept: "a.txt", "a (2).txt", "a
        /// (3).txt". Directories keep their whole name, so "v1.0" becomes "v1.0 (2)". After 1000
        /// tries the base name is replaced by the stem of a random name, and patching continues
        /// from that. The loop only ends when a free name is found.
        /// </summary>
        private static string GetUniqueName(string path, bool fileMode)
        {
            var dirName = Path.GetDirectoryName(path);
            var extension = fileMode ? Path.GetExtension(path) : string.Empty;
            var fileName = fileMode ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
            int tries = 1000;
            while (true)
            {
                string other = Path.Combine(dirName, fileName + extension);
                if (fileMode && !IntFileExists(other))
                {
                    return other;
                }

                if (!fileMode && !IntDirectoryExists(other))
                {
                    return other;
                }

                fileName = PatchName(fileName);
                tries--;
                if (tries == 0)
                {
                    var temp = Path.GetRandomFileName();
                    fileName = temp.Substring(0, temp.IndexOf('.'));
                }
            }
        }

        /// <summary>
        /// Copies src to dst and returns the path actually used. When dst exists, unique wins over
        /// overwrite and copies to a free name. overwrite replaces dst unless it is named
        /// desktop.ini, which returns true. With neither flag it returns true. A missing src also
        /// returns true, so callers get a string only when a copy happened.
        /// </summary>
        public static object CopyFile(string src, string dst, bool overwrite, bool unique)
        {
            if (!IntFileExists(src))
            {
                return true; // Not found
            }

            if (IntFileExists(dst))
            {
                if (unique)
                {
                    dst = GetUniqueName(dst, true);
                    File.Copy(src, dst);
                    return dst;
                }

                if (overwrite)
                {
                    // special case for desktop.ini
                    if (string.Equals(Path.GetFileName(dst), DesktopIni, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    File.Copy(src, dst, true);
                    return dst;
                }

                return true; // Exists
            }

            File.Copy(src, dst);
            return dst;
        }
        
        /// <summary>
        /// Makes the same decisions as CopyFile but moves. An overwritten dst is removed with
        /// Safe.File.Delete first, because the two-argument File.Move fails when the target exists.
        /// </summary>
        internal static object MoveFile2(string src, string dst, bool overwrite, bool unique)
        {
            if (!IntFileExists(src))
            {
                return true; // Not found
            }

            if (IntFileExists(dst))
            {
                if (unique)
                {
                    dst = GetUniqueName(dst, true);
                    File.Move(src, dst);
                    return dst;
                }

                if (overwrite)
                {
                    Safe.File.Delete(dst);
                    File.Move(src, dst);
                    return dst;
                }

                return true; // Exists
            }

            File.Move(src, dst);
            return dst;
        }

        /// <summary>
        /// Copies a tree into an existing dst: first every subfolder is recreated, then each file
        /// is copied to the same relative path. srcPath cuts the src prefix plus one separator.
        /// Files named desktop.ini are skipped, and an existing target is kept unless overwrite is
        /// set. The first UnauthorizedAccessException stops the copy and returns true, leaving what
        /// was already copied; other exceptions reach the caller.
        /// </summary>
        private static object CopyDirectoryImpl(string src, string dst, bool overwrite)
        {
            int srcPath = src.Length;
            if (!src.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                srcPath++;
            }
            
            var folders = Directory.GetDirectories(src, "*", SearchOption.AllDirectories);
            for (var i = 0; i < folders.Length; i++)
            {
                var folder = folders[i];
                var newFolder = Path.Combine(dst, folder.Substring(srcPath));
                if (!IntDirectoryExists(newFolder))
                {
                    Directory.CreateDirectory(newFolder);
                }
            }

            var files = Directory.GetFiles(src, "*", SearchOption.AllDirectories);
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                var newFile = Path.Combine(dst, file.Substring(srcPath));
                if ((!IntFileExists(newFile) || overwrite) && !string.Equals(Path.GetFileName(newFile), DesktopIni, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        File.Copy(file, newFile, overwrite);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return true; // Acces denied
                    }
                }
            }

            return dst;
        }

        /// <summary>
        /// Creates dst through CreateDirectory and copies into it only when that returned a path
        /// string; otherwise its true result is passed on. With unique, a free name is chosen and
        /// created as a new folder. Without unique, overwrite is passed as open, so an existing dst
        /// is reused, not deleted. If dst exists and overwrite is false, CreateDirectory returns
        /// true and nothing is copied.
        /// </summary>
        public static object CopyDirectory(string src, string dst, bool overwrite, bool unique)
        {
            if (!IntDirectoryExists(src))
            {
                return true; // Not found
            }

            if (unique)
            {
                dst = GetUniqueName(dst, false);
                var r1 = CreateDirectory(dst, false, false, false);
                // The cast yields null for the bool result, so only a path string leads on to the
                // copy.
                return r1 as string == null ? r1 : CopyDirectoryImpl(src, dst, overwrite);
            }
            else
            {
                var r1 = CreateDirectory(dst, false, false, overwrite);
                return r1 as string == null ? r1 : CopyDirectoryImpl(src, dst, overwrite);
            }
        }
        
        /// <summary>
        /// Moves src to dst and returns the path used. unique takes precedence and picks a free
        /// name, overwrite deletes the existing tree first, and with neither flag it returns true.
        /// Directory.Move cannot move onto an existing folder, which is why dst must be renamed
        /// around or removed.
        /// </summary>
        public static object MoveDirectory2(string src, string dst, bool overwrite, bool unique)
        {
            if (!IntDirectoryExists(src))
            {
                return true; // Not found
            }

            if (IntDirectoryExists(dst))
            {
                if (unique)
                {
                    dst = GetUniqueName(dst, false);
                    Directory.Move(src, dst);
                    return dst;
                }

                if (overwrite)
                {
                    Safe.Directory.Delete(dst);
                    Directory.Move(src, dst);
                    return dst;
                }

                return true; // Exists
            }
            else
            {
                Directory.Move(src, dst);
            }

            return dst;
        }

        private static void CreateEmptyFile(string path)
        {
            File.WriteAllBytes(path, Array.Empty<byte>());
        }

        /// <summary>
        /// Returns path when the file was missing, in which case it is created empty, or when open
        /// is set, which leaves an existing file untouched. Otherwise overwrite recreates the file
        /// empty and unique creates a new empty file under a free name. With neither flag it
        /// returns true. Here overwrite is checked before unique, the reverse of CopyFile.
        /// </summary>
        public static object CreateFile(string path, bool overwrite, bool unique, bool open)
        {
            bool exists = IntFileExists(path);
            if (!exists || open)
            {
                if (!exists)
                {
                    CreateEmptyFile(path);
                }
                return path;
            }
            else
            {
                if (overwrite)
                {
                    Safe.File.Delete(path);
                    CreateEmptyFile(path);
                    return path;
                }

                if (unique)
                {
                    path = GetUniqueName(path, true);
                    CreateEmptyFile(path);
                    return path;
                }

                return true; // Exists
            }
        }

        /// <summary>
        /// Uses the same decision order as CreateFile. overwrite deletes the whole existing tree
        /// before recreating the folder empty.
        /// </summary>
        public static object CreateDirectory(string path, bool overwrite, bool unique, bool open)
        {
            bool exists = IntDirectoryExists(path);
            if (!exists || open)
            {
                if (!exists)
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
            else
            {
                if (overwrite)
                {
                    Safe.Directory.Delete(path);
                    Directory.CreateDirectory(path);
                    return path;
                }

                if (unique)
                {
                    path = GetUniqueName(path, false);
                    Directory.CreateDirectory(path);
                    return path;
                }

                return true; // Exists
            }
        }

        /// <summary>
        /// Returns true when missing, otherwise the triple of creation time, write time and
        /// not-offline flag.
        /// </summary>
        public static object OpenFileJson(string path)
        {
            if (!IntFileExists(path))
            {
                return true;
            }
            else
            {
                return GetFileTimeUtc(path);
            }
        }

        public static object OpenDirectoryJson(string path)
        {
            if (!IntDirectoryExists(path))
            {
                return true;
            }
            else
            {
                return GetDirectoryTimeUtc(path);
            }
        }

        /// <summary>
        /// Creates the file or cuts it to zero bytes; unlike EmptyFile, ReadOnly and other
        /// attributes are not cleared first.
        /// </summary>
        public static bool ZeroFile(string path)
        {
            CreateEmptyFile(path);
            return true;
        }

        public static object GetFileSize(string path)
        {
            if (!IntFileExists(path))
            {
                return true; // Not found
            }

            return IntGetFileSize(path);
        }

        /// <summary>
        /// Sums the length of every file in the tree; folders add nothing themselves. Any access
        /// error while listing or sizing reaches the caller.
        /// </summary>
        public static object GetDirectorySize(string path)
        {
            if (!IntDirectoryExists(path))
            {
                return true; // Not found
            }

            var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            long size = 0;
            foreach (var file in files)
            {
                size += IntGetFileSize(file);
            }
            return size;
        }

        /// <summary>
        /// Copies src over dst, refusing with true when dst is read-only or named desktop.ini.
        /// Because a read-only dst is refused first, Safe.File.Delete here only clears other flags,
        /// such as Hidden, before deleting.
        /// </summary>
        public static object CopyAndReplaceFile(string src, string dst)
        {
            if (IntFileExists(dst))
            {
                // deny readonly
                if (IsReadOnly(dst))
                {
                    return true; // Access denied
                }

                // special case for desktop.ini
                if (string.Equals(Path.GetFileName(dst), DesktopIni, StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Access denied
                }

                Safe.File.Delete(dst);
            }

            File.Copy(src, dst);
            
            return dst;
        }
        
        /// <summary>
        /// Move counterpart of CopyAndReplaceFile with the same refusal rules; src is gone
        /// afterwards.
        /// </summary>
        public static object MoveAndReplaceFile(string src, string dst)
        {
            if (IntFileExists(dst))
            {
                // deny readonly
                if (IsReadOnly(dst))
                {
                    return true; // Access denied
                }

                // special case for desktop.ini
                if (string.Equals(Path.GetFileName(dst), DesktopIni, StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Access denied
                }

                Safe.File.Delete(dst);
            }

            File.Move(src, dst);
            
            return dst;
        }

        /// <summary>
        /// Recursive worker: copies the files in src whose names pass the filters, then recurses
        /// into each subfolder, creating it under dst first. A file is kept when include is empty
        /// or any include regex matches, and exclude is empty or none matches. Example: include
        /// "*.txt" with exclude "tmp*" copies "a.txt" but not "tmp1.txt". Existing targets are
        /// deleted first, and desktop.ini is skipped. Subfolders are created even when none of
        /// their files pass.
        /// </summary>
        private static void FilteredCopy(string src, string dst, Regex[] include, Regex[] exclude)
        {
            int truncate = src.Length;
            if (!src.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                truncate++;
            }
            
            // Names are relative to the current level, so the filters see plain file names, not
            // subfolder paths.
            var files = (from file in Directory.GetFiles(src) select file.Substring(truncate)).ToArray();
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // !include.All(no match) means at least one include pattern matches.
                if (include.Length == 0 || !include.All(ext => !ext.IsMatch(file)))
                {
                    if (exclude.Length == 0 || !exclude.Any(ext => ext.IsMatch(file)))
                    {
                        var from = Path.Combine(src, file);
                        var to = Path.Combine(dst, file);
                        if (!string.Equals(Path.GetFileName(to), DesktopIni, StringComparison.OrdinalIgnoreCase))
                        {
                            if (IntFileExists(to))
                            {
                                Safe.File.Delete(to);
                            }
                            File.Copy(from, to);
                        }
                    }
                }
            }

            var directories = (from folder in Directory.GetDirectories(src) select folder.Substring(truncate)).ToArray();
            foreach (var folder in directories)
            {
                var from = Path.Combine(src, folder);
                var to = Path.Combine(dst, folder);
                if (!IntDirectoryExists(to))
                {
                    Directory.CreateDirectory(to);
                }
                FilteredCopy(from, to, include, exclude);
            }
        }

        /// <summary>
        /// Parses both lists once and hands the arrays to the recursive overload. dst itself must
        /// already exist; only subfolders are created.
        /// </summary>
        public static bool FilteredCopy(string src, string dst, string include, string exclude)
        {
            var includeExts = SplitIntoRegexes(include);
            var excludeExts = SplitIntoRegexes(exclude);
            FilteredCopy(src, dst, includeExts, excludeExts);
            return true;
        }

        /// <summary>
        /// Walks the tree like FilteredCopy but moves files. Source folders stay in place,
        /// including ones left empty or still holding filtered-out files.
        /// </summary>
        private static void FilteredMove(string src, string dst, Regex[] include, Regex[] exclude)
        {
            int truncate = src.Length;
            if (!src.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                truncate++;
            }

            var files = (from file in Directory.GetFiles(src) select file.Substring(truncate)).ToArray();
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                if (include.Length == 0 || !include.All(ext => !ext.IsMatch(file)))
                {
                    if (exclude.Length == 0 || !exclude.Any(ext => ext.IsMatch(file)))
                    {
                        var from = Path.Combine(src, file);
                        var to = Path.Combine(dst, file);
                        if (!string.Equals(Path.GetFileName(to), DesktopIni, StringComparison.OrdinalIgnoreCase))
                        {
                            if (IntFileExists(to))
                            {
                                Safe.File.Delete(to);
                            }
                            File.Move(from, to);
                        }
                    }
                }
            }

            var directories = (from folder in Directory.GetDirectories(src) select folder.Substring(truncate)).ToArray();
            foreach (var folder in directories)
            {
                var from = Path.Combine(src, folder);
                var to = Path.Combine(dst, folder);
                if (!IntDirectoryExists(to))
                {
                    Directory.CreateDirectory(to);
                }
                FilteredMove(from, to, include, exclude);
            }
        }

        public static bool FilteredMove(string src, string dst, string include, string exclude)
        {
            var includeExts = SplitIntoRegexes(include);
            var excludeExts = SplitIntoRegexes(exclude);
            FilteredMove(src, dst, includeExts, excludeExts);
            return true;
        }
        
        /// <summary>
        /// Builds an anchored pattern from a wildcard by escaping everything, then turning the
        /// escaped ? into . and the escaped * into .*. Example: "a?.t*" becomes "^a.\.t.*$". No
        /// other wildcard syntax is recognised.
        /// </summary>
        public static string WildCardToRegular(string value) {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// backupExtension is appended as given, so it must carry its own dot: "a.txt" with ".bak"
        /// becomes "a.txt.bak". The old backup is deleted even when src is missing, and the result
        /// is true whenever nothing throws.
        /// </summary>
        public static bool BackupFile(string src, string backupExtension)
        {
            // move file to <path>.<extension> overriding any file there
            string backupFile = src + backupExtension;

            if (IntFileExists(backupFile))
            {
                Safe.File.Delete(backupFile);
            }

            if (IntFileExists(src))
            {
                File.Move(src, backupFile);
            }

            return true;
        }

        /// <summary>
        /// Unlike ZeroFile, it deletes first through Safe.File.Delete, so a read-only or hidden
        /// file is replaced by a plain empty one.
        /// </summary>
        public static bool EmptyFile(string path)
        {
            if (IntFileExists(path))
            {
                Safe.File.Delete(path);
            }

            CreateEmptyFile(path);

            return true;
        }

        /// <summary>
        /// Uses only the first character of path as the drive name, so "D:\work" queries drive D.
        /// Returns the free bytes available to the current user as a long. It returns false when
        /// the drive is unknown or not ready, or when path is empty.
        /// </summary>
        public static object GetFreeSpace(string path)
        {
            try
            {
                char c = path[0];
                var info = new DriveInfo(c.ToString());
                return info.AvailableFreeSpace;
            }
            catch
            {
                // ignore access / io exceptions
            }
            return false;
        }

        /// <summary>
        /// Returns the UTC creation time as a DateTime, or true when the file is missing.
        /// </summary>
        public static object FileCreatedJson(string path)
        {
            if (!IntFileExists(path))
            {
                return true; // Not found
            }
            
            return File.GetCreationTimeUtc(path);
        }

        /// <summary>
        /// Returns the UTC creation time as a DateTime, or true when the folder is missing.
        /// </summary>
        public static object DirectoryCreatedJson(string path)
        {
            if (!IntDirectoryExists(path))
            {
                return true; // Not found
            }

            return Directory.GetCreationTimeUtc(path);
        }

        public static bool OpenDirectoryInExplorer(string path)
        {
            // Windows Explorer thinks "C:\tmp" is a file, so enforce trailing separator
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }

            // Shell-executes the folder path with the open verb; any failure to start, such as for
            // a missing folder, gives false.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                    Verb = "open"
                });

                return true;
            }
            catch
            {
                // Failed
                return false;
            }           
        }

        /// <summary>
        /// Opens path with its associated program through the shell. true only means the start call
        /// did not throw, not that the program ran successfully.
        /// </summary>
        public static bool RunFile(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                    Verb = "open"
                });

                return true;
            }
            catch
            {
                // Failed
                return false;
            }
        }

        /// <summary>
        /// Writes a new archive at dst, replacing any file there. It holds an entry ending in '/'
        /// for every subfolder, then entries for the files that pass the filters. The filters test
        /// only each file's own name, not its relative path, and folders are added even when all
        /// their files are filtered out. Any exception gives false and can leave a partial archive
        /// at dst.
        /// </summary>
        public static bool ZipDirectory(string src, string dst, string include, string exclude)
        {
            try
            {
                int truncate = src.Length;
                if (!src.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    truncate++;
                }

                var includeExts = SplitIntoRegexes(include);
                var excludeExts = SplitIntoRegexes(exclude);

                using (var fileStream = new FileStream(dst, FileMode.Create, FileAccess.Write))
                {
                    using (var zipFile = new ZipArchive(fileStream, ZipArchiveMode.Create))
                    {
                        var directories = Directory.GetDirectories(src, "*", SearchOption.AllDirectories);
                        foreach (var directory in (from d in directories select d.Substring(truncate)).ToArray())
                        {
                            zipFile.CreateEntry(directory + '/');
                        }

                        var files = Directory.GetFiles(src, "*", SearchOption.AllDirectories);
                        foreach (var file in (from d in files select d.Substring(truncate)).ToArray())
                        {
                            var fullPath = Path.Combine(src, file);
                            var srcName = Path.GetFileName(fullPath);

                            if (includeExts.Length == 0 || !includeExts.All(ext => !ext.IsMatch(srcName)))
                            {
                                if (excludeExts.Length == 0 || !excludeExts.Any(ext => ext.IsMatch(srcName)))
                                {
                                    // Each file is read fully into memory and written to a new
                                    // entry. The writer is disposed each time, closing the entry
                                    // stream before the next entry is created.
                                    using var writer = new BinaryWriter(zipFile.CreateEntry(file).Open());
                                    writer.Write(File.ReadAllBytes(fullPath));
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts every entry under dst, creating folders as needed and overwriting existing
        /// files. The first exception returns false and leaves the files already written in place.
        /// </summary>
        public static bool UnzipArchive(string src, string dst)
        {
            // The trailing separator makes the prefix test below accept only paths inside dst;
            // without it, "C:\out" would also accept "C:\output\x".
            if (!dst.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                dst += Path.DirectorySeparatorChar;
            }

            try
            {
                string fullDst = Path.GetFullPath(dst);

                using (var fileStream = new FileStream(src, FileMode.Open, FileAccess.Read))
                {
                    using (var zipFile = new ZipArchive(fileStream, ZipArchiveMode.Read))
                    {
                        foreach (var entry in zipFile.Entries)
                        {
                            string relativePath = entry.FullName;

                            string outPath = Path.GetFullPath(Path.Combine(fullDst, relativePath));
                            // Skips entries whose resolved path lies outside dst, such as names
                            // containing "..\".
                            if (!outPath.StartsWith(fullDst, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            string dirPath = Path.GetDirectoryName(outPath);
                            string fileName = Path.GetFileName(outPath);

                            if (!IntDirectoryExists(dirPath))
                            {
                                Directory.CreateDirectory(dirPath);
                            }

                            // a trailing / is considered a file
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                // The whole entry is held in memory before it is written out.
                                using var reader = new BinaryReader(entry.Open());
                                var bytes = reader.ReadBytes((int) entry.Length);
                                File.WriteAllBytes(outPath, bytes);
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                // failed
                return false;
            }
        }

        /// <summary>
        /// Maps "documents", "music", "pictures" or "videos", in any case, to a special folder and
        /// returns its path with creation time, write time and not-offline flag. Desktop serves as
        /// the unset marker, so any other name, including "desktop", returns false, as does any
        /// exception.
        /// </summary>
        public static object GetLibraryFolderJson(string src)
        {
            try
            {
                var folder = Environment.SpecialFolder.Desktop;
                if (string.Equals(src, "documents", StringComparison.OrdinalIgnoreCase))
                    folder = Environment.SpecialFolder.MyDocuments;
                if (string.Equals(src, "music", StringComparison.OrdinalIgnoreCase))
                    folder = Environment.SpecialFolder.MyMusic;
                if (string.Equals(src, "pictures", StringComparison.OrdinalIgnoreCase))
                    folder = Environment.SpecialFolder.MyPictures;
                if (string.Equals(src, "videos", StringComparison.OrdinalIgnoreCase))
                    folder = Environment.SpecialFolder.MyVideos;
                if (folder == Environment.SpecialFolder.Desktop)
                    return false; // Lib name not found

                var path = Environment.GetFolderPath(folder);
                var t = GetDirectoryTimeUtc(path);
                return new Tuple<string, DateTime, DateTime, bool>(path, t.Item1, t.Item2, t.Item3);
            }
            catch
            {
                // failed
                return false;
            }
        }

        /// <summary>
        /// Splits on NUL characters and drops empty segments, so "a\0\0b\0" checks two paths. Each
        /// result is true when the path is an existing file or folder, in input order.
        /// </summary>
        public static object CheckFSObjectsJson(string combinedPaths)
        {
            var paths = combinedPaths.Split(new[]{'\0'}, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                var results = new bool[paths.Length];
                for (var i = 0; i < paths.Length; i++)
                {
                    var path = paths[i];
                    results[i] = IntDirectoryExists(path) || IntFileExists(path);
                }

                return results;
            }
            catch
            {
                // failed
                return false;
            }
        }
        
        /// <summary>
        /// Returns the string "T" or "F", keeping the bool false for a thrown exception.
        /// </summary>
        public static object CheckFSObject(string path)
        {
            try
            {
                return IntDirectoryExists(path) || IntFileExists(path) ? "T" : "F";
            }
            catch
            {
                return false;
            }
        }

        public static object GetActualName(string path)
        {
            var root = Path.GetPathRoot(path);
            if (root[1] == ':')
                root = root.ToUpper();
            var tokens = path.Substring(root.Length).Split(new[]{Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar},
                StringSplitOptions.RemoveEmptyEntries);
            try
            {
                foreach (string file in tokens)
                {
                    // The segment is used as a search pattern, so wildcard characters in it match
                    // several entries, and First takes the first one.
                    var entries = Directory.GetFileSystemEntries(root, file);
                    if (entries == null || entries.Length == 0)
                        return true;

                    root = entries.First();
                }
            }
            catch
            {
                return false;
            }

            return root;
        }

        #region Registry

        /// <summary>
        /// Makes six checks over Uninstall keys in LocalMachine and CurrentUser, in both views, and
        /// stops at the first DisplayName that starts with app. Missing keys count as no match.
        /// </summary>
        public static bool IsAppInstalled(string app)
        {
            using (RegistryKey hklm64 = OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey hklm32 = OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey hkcu64 = OpenRegistry(RegistryHive.CurrentUser, RegistryView.Registry64))
                    {
                        using (RegistryKey hkcu32 = OpenRegistry(RegistryHive.CurrentUser, RegistryView.Registry32))
                        {
                            // Search all 4 combinations and return true if any of them referes to an installed application
                            return RegistrySearch(hklm64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", app) ||
                                   RegistrySearch(hklm64, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", app) ||
                                   RegistrySearch(hkcu64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", app) ||
                                   RegistrySearch(hklm32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", app) ||
                                   RegistrySearch(hklm32, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", app) ||
                                   RegistrySearch(hkcu32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", app);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects versions from the LocalMachine Uninstall key in the 64-bit view, then in the
        /// 32-bit view, using the star rule of the private overload. CurrentUser is not searched
        /// here, unlike IsAppInstalled.
        /// </summary>
        public static string[] FindAppVersions(string app)
        {
            var versions = new List<string>();

            using (RegistryKey hklm = OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey uninstallKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (uninstallKey != null)
                    {
                        FindAppVersions(uninstallKey, app, versions);
                    }
                }
            }
            
            using (RegistryKey hklm = OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey uninstallKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (uninstallKey != null)
                    {
                        FindAppVersions(uninstallKey, app, versions);
                    }
                }
            }            

            return versions.ToArray();
        }

        /// <summary>
        /// The result is a string, null or false, as produced by ReadRegistryValue.
        /// </summary>
        public static object ReadCurrentUserRegistryValue(string subkey, string name)
        {
            return ReadRegistryValue(subkey, name, RegistryHive.CurrentUser);
        }

        public static object ReadLocalMachineRegistryValue(string subkey, string name)
        {
            return ReadRegistryValue(subkey, name, RegistryHive.LocalMachine);
        }

        #endregion

        /// <summary>
        /// Starts path with arguments through the shell and frees the Process handle at once,
        /// without waiting. Returns "T" or "F" from Start, or false on an exception. Start can
        /// return false when no new process was started.
        /// </summary>
        public static object CreateProcess(string path, string arguments)
        {
            try
            {
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = path,
                        Arguments = arguments,
                        UseShellExecute = true
                    }
                };
                var b = process.Start();
                process.Close();
                return b ? "T" : "F";
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Delete helpers that reset attributes first so read-only or hidden items can be removed;
        /// both return without effect when nothing of their kind exists at the path.
        /// </summary>
        internal static class Safe
        {
            public static class File
            {
                public static void Delete(string path)
                {
                    if (!IntFileExists(path))
                    {
                        return;
                    }

                    // Normal replaces every other flag, clearing ReadOnly so File.Delete does not
                    // fail on it.
                    IntSetFileAttributes(path, FileAttributes.Normal);
                    System.IO.File.Delete(path);
                }
            }

            public static class Directory
            {
                /// <summary>
                /// Lists every file and subfolder before changing anything, then resets attributes
                /// on all of them and on path itself. This comes before the recursive delete
                /// because Directory.Delete fails on read-only files.
                /// </summary>
                public static void Delete(string path)
                {
                    if (!IntDirectoryExists(path))
                    {
                        return;
                    }

                    var files = System.IO.Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                    var folders = System.IO.Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                    // set everything normal
                    foreach (var file in files)
                    {
                        IntSetFileAttributes(file, FileAttributes.Normal);
                    }
                    foreach (var folder in folders)
                    {
                        IntSetDirectoryAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                    }
                    IntSetDirectoryAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                    // Delete the whole directory and it's contents
                    System.IO.Directory.Delete(path, true);
                }
            }
        }

        /// <summary>
        /// The BOM-writing encodings returned by GetEncoding: UTF-8, UTF-16 big-endian and UTF-16
        /// little-endian. The constructor flags select the byte order and turn BOM output on.
        /// </summary>
        private static readonly UTF8Encoding UTF8WithBOM = new(true);
        private static readonly UnicodeEncoding UTF16BEWithBOM = new(true, true);
        private static readonly UnicodeEncoding UTF16LEWithBOM = new(false, true);
    }
}
