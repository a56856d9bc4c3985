/*
 * Wraps native Windows file-system calls, mostly the FromApp variants, behind static helpers for
 * listing, reading, writing, creating, copying, moving, deleting, sizing, zipping, existence
 * checks and folder watching. Nearly every public entry point first screens its path with
 * WinAPIFailure, then calls the native function and reads Marshal.GetLastWin32Error straight after
 * it. The outcome becomes an IOResult: a value on success, NegativeResult for conditions such as
 * not found, already exists or a read-only target, and Failed otherwise. Higher operations are
 * built from lower ones, for example CopyDirectory on CreateDirectory and CopyDirectoryImpl, which
 * rest on ListFiles and ListDirectories, and Zip and Unzip on ReadBinaryFile and WriteBinaryFile.
 * The only shared state is the static encoder instances and the watch registry reached through
 * IOWatchersControl.Instance.
 */
using System;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Microsoft.Win32.SafeHandles;

using System.IO;
using System.IO.Compression;

using UnicodeEncoding = Windows.Storage.Streams.UnicodeEncoding;
using CreationCollisionOption = Windows.Storage.CreationCollisionOption;
using NameCollisionOption = Windows.Storage.NameCollisionOption;
using StorageDeleteOption = Windows.Storage.StorageDeleteOption;

namespace Dental.Utils.Core.IO
{

    /// <summary>
    /// Holds no instance state, so every method can be called from any thread; each native handle
    /// is opened, used and disposed inside a single call, except the one OpenFolderForWatching
    /// hands back to its caller.
    /// </summary>
    public static class RawFSAccess
    {
        /// <summary>
        /// Native 64-bit file time split into two 32-bit halves; the sequential layout must match
        /// the native struct, because it is embedded by value in WIN32_FIND_DATA and
        /// WIN32_FILE_ATTRIBUTE_DATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILE_TIME
        {
            internal uint ftTimeLow;
            internal uint ftTimeHigh;

            /// <summary>
            /// Rebuilds the 64-bit count of 100-nanosecond intervals by shifting the high half up
            /// 32 bits and adding the low half; for example high 1 and low 5 give 4294967301.
            /// </summary>
            private long ToTicks() => ((long)ftTimeHigh << 32) + ftTimeLow;

            /// <summary>
            /// Reads the tick count as UTC through DateTime.FromFileTimeUtc, so no local time-zone
            /// shift is applied.
            /// </summary>
            internal DateTime ToUtc() => DateTime.FromFileTimeUtc(ToTicks());
        }

        /// <summary>
        /// Owns a search handle returned by FindFirstFileExFromApp; as a
        /// SafeHandleMinusOneIsInvalid, the value -1 that a failed search returns reports
        /// IsInvalid, and disposal closes the search through FindClose.
        /// </summary>
        public class SafeFindHandle : SafeHandleMinusOneIsInvalid
        {
            /// <summary>
            /// The marshaller creates instances through this constructor when the native call
            /// returns; passing true makes the handle own the native resource and release it.
            /// </summary>
            private SafeFindHandle() : base(true) { }

            /// <summary>
            /// Runs once when the handle is disposed or finalized; its return value tells the
            /// runtime whether the release succeeded.
            /// </summary>
            protected override bool ReleaseHandle() => FindClose(handle);
        }

        /// <summary>
        /// Values follow the native creation dispositions: CREATE_ALWAYS truncates or creates,
        /// CREATE_NEW fails if the name exists, OPEN_ALWAYS opens or creates, and OPEN_EXISTING
        /// fails if the name is missing.
        /// </summary>
        private enum CreationDisposition : uint
        {
            CREATE_ALWAYS = 2,
            CREATE_NEW = 1,
            OPEN_ALWAYS = 4,
            OPEN_EXISTING = 3,
            TRUNCATE_EXISTING = 5
        }

        [Flags]
        private enum CreationFlags : uint
        {
            NORMAL_PRIORITY_CLASS = 0x00000020
        }

        /// <summary>
        /// Several members share a value because the native access rights mean one thing on files
        /// and another on directories: FILE_ADD_FILE equals FILE_WRITE_DATA (2) and
        /// FILE_LIST_DIRECTORY equals FILE_READ_DATA (1). That is why the file methods below open
        /// with FILE_ADD_FILE to write and FILE_LIST_DIRECTORY to read.
        /// </summary>
        [Flags]
        private enum DesiredAccess : uint
        {
            FILE_ADD_FILE = 2,
            FILE_ADD_SUBDIRECTORY = 4,
            FILE_APPEND_DATA = 4,
            FILE_CREATE_PIPE_INSTANCE = 4,
            FILE_DELETE_CHILD = 64,
            FILE_EXECUTE = 32,
            FILE_LIST_DIRECTORY = 1,
            FILE_READ_ATTRIBUTES = 128,
            FILE_READ_DATA = 1,
            FILE_READ_EA = 8,
            FILE_TRAVERSE = 32,
            FILE_WRITE_ATTRIBUTES = 256,
            FILE_WRITE_DATA = 2,
            FILE_WRITE_EA = 16
        }

        /// <summary>
        /// With CharSet.Unicode and without ExactSpelling, the marshaller also looks up the
        /// W-suffixed export of each entry point, so these plain names bind to the wide-character
        /// functions.
        /// </summary>
        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetDriveType")]
        private static extern DriveType GetDriveType(string lpRootPathName);

        /// <summary>
        /// Begins a directory search and returns the first entry in lpFindFileData; every caller
        /// passes a folder path with "*" appended and the name-match search operation.
        /// </summary>
        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindFirstFileExFromApp")]
        private static extern SafeFindHandle FindFirstFileExFromApp(string lpFileName, FINDEX_INFO_LEVELS fInfoLevelId, out WIN32_FIND_DATA lpFindFileData, FINDEX_SEARCH_OPS fSearchOp, nint lpSearchFilter, int dwAdditionalFlags);

        /// <summary>
        /// FindExInfoBasic omits the short alternate name, so cAlternateName stays empty when
        /// GenerateFindStructure selects it.
        /// </summary>
        private enum FINDEX_INFO_LEVELS
        {
            FindExInfoStandard,
            FindExInfoBasic,
        }

        private enum FINDEX_SEARCH_OPS
        {
            FindExSearchNameMatch,
        }

        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFile")]
        private static extern bool FindNextFile(SafeFindHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("api-ms-win-core-file-l1-1-0.dll", SetLastError = true, EntryPoint = "FindClose")]
        private static extern bool FindClose(nint hFindFile);

        /// <summary>
        /// Only the third output, the total free bytes on the volume, is requested; the two other
        /// outputs are passed as null pointers.
        /// </summary>
        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetDiskFreeSpaceEx")]
        private static extern bool GetDiskFreeSpaceEx(string lpRootPathName, nint lpFreeBytesAvailableToCaller, nint lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Every call here passes info level 0, the standard level that fills
        /// WIN32_FILE_ATTRIBUTE_DATA, and the return value is just success or failure, so the
        /// existence helpers also rely on the last error code.
        /// </summary>
        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFileAttributesExFromApp")]
        private static extern bool GetFileAttributesExFromApp(string lpFileName, uint fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA lpFileInformation);

        /// <summary>
        /// Sequential layout matching the native standard attribute data: the attribute bits, three
        /// file times, then the size as high and low 32-bit halves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct WIN32_FILE_ATTRIBUTE_DATA
        {
            internal uint dwAttributes;
            internal FILE_TIME ftCreationTime;
            internal FILE_TIME ftLastAccessTime;
            internal FILE_TIME ftLastWriteTime;
            internal uint nFileSizeHigh;
            internal uint nFileSizeLow;
        }

        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "WriteFile")]
        private static extern bool WriteFile(SafeFileHandle hFile, nint lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, nint lpOverlapped);

        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ReadFile")]
        private unsafe static extern bool ReadFile(SafeFileHandle hFile, nint lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, nint lpOverlapped);

        /// <summary>
        /// Only the low 32 bits of the distance are passed, since the high-part pointer is null;
        /// the return value is the new low 32 bits of the file position.
        /// </summary>
        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetFilePointer")]
        private static extern uint SetFilePointer(SafeFileHandle hFile, int lDistanceToMove, nint lpDistanceToMoveHigh, MoveMethod dwMoveMethod);

        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileFromApp")]
        private static extern SafeFileHandle CreateFileFromApp(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode, nint lpSecurityAttributes, CreationDisposition dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplateFile);

        /// <summary>
        /// A null pCreateExParams leaves attributes and flags at their defaults, so files opened
        /// through this call are plain synchronous handles.
        /// </summary>
        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFile2FromApp")]
        private static extern SafeFileHandle CreateFile2FromApp(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode, CreationDisposition dwCreationDisposition, nint pCreateExParams);

        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateDirectoryFromApp")]
        private static extern bool CreateDirectoryFromApp(string lpPathName, nint lpSecurityAttributes);

        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "DeleteFileFromApp")]
        private static extern bool DeleteFileFromApp(string lpFileName);

        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "RemoveDirectoryFromApp")]
        private static extern bool RemoveDirectoryFromApp(string lpPathName);

        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFileSizeEx")]
        private static extern bool GetFileSizeEx(SafeFileHandle hFile, out long lpFileSize);

        /// <summary>
        /// Used both to rename files and to move whole directories; the callers delete an existing
        /// destination first.
        /// </summary>
        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "MoveFileFromApp")]
        private static extern bool MoveFileFromApp(string lpExistingFileName, string lpNewFileName);

        /// <summary>
        /// When bFailIfExists is true the copy fails if the destination exists; when false it
        /// overwrites.
        /// </summary>
        [DllImport("api-ms-win-core-file-fromapp-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CopyFileFromApp")]
        private static extern bool CopyFileFromApp(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        /// <summary>
        /// Called with null overlapped and completion arguments by WatchFolder, which makes the
        /// call synchronous.
        /// </summary>
        [DllImport("api-ms-win-core-file-l2-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ReadDirectoryChanges")]
        private static extern bool ReadDirectoryChanges(SafeFileHandle hDirectory, nint lpBuffer, uint nBufferLength, bool bWatchSubtree, System.IO.NotifyFilters dwNotifyFilter, out uint lpBytesReturned, nint lpOverlapped, nint lpCompletionRoutine);

        [DllImport("api-ms-win-core-processthreads-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateProcess")]
        private static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, CreationFlags dwCreationFlags, nint lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SECURITY_ATTRIBUTES
        {
            internal int nLength;
            internal nint lpSecurityDescriptor;
            internal bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct STARTUPINFO
        {
            internal uint cb;

            [MarshalAs(UnmanagedType.LPTStr)]
            internal string lpReserved;

            [MarshalAs(UnmanagedType.LPTStr)]
            internal string lpDesktop;

            [MarshalAs(UnmanagedType.LPTStr)]
            internal string lpTitle;

            internal uint dwX;
            internal uint dwY;
            internal uint dwXSize;
            internal uint dwYSize;
            internal uint dwXCountChars;
            internal uint dwYCountChars;
            internal uint dwFillAttribute;
            internal uint dwFlags;

            internal ushort wShowWindow;
            internal ushort cbReserved2;
            internal byte[] lpReserved2;

            internal nint hStdInput;
            internal nint hStdOutput;
            internal nint hStdError;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct PROCESS_INFORMATION
        {
            internal nint hProcess;
            internal nint hThread;
            internal uint dwProcessId;
            internal uint dwThreadId;
        }

        /// <summary>
        /// Layout must match the native wide-character find data, since the marshaller copies it
        /// back by value; cName and cAlternateName are fixed-size inline character arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WIN32_FIND_DATA
        {
            internal uint dwAttributes;
            internal FILE_TIME ftCreationTime;
            internal FILE_TIME ftLastAccessTime;
            internal FILE_TIME ftLastWriteTime;
            internal uint nFileSizeHigh;
            internal uint nFileSizeLow;
            internal uint dwReserved0;
            internal uint dwReserved1;
            /// <summary>
            /// Holds the bare entry name, not a path; callers prefix the folder path or a relative
            /// prefix themselves.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string cName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            internal string cAlternateName;
        }

        private enum FilesAttributes : uint
        {
            FILE_ATTRIBUTE_ARCHIVE = 0x20,
            FILE_ATTRIBUTE_ENCRYPTED = 0x4000,
            FILE_ATTRIBUTE_HIDDEN = 0x2,
            FILE_ATTRIBUTE_NORMAL = 0x80,
            FILE_ATTRIBUTE_OFFLINE = 0x1000,
            FILE_ATTRIBUTE_READONLY = 0x1,
            FILE_ATTRIBUTE_SYSTEM = 0x4,
            FILE_ATTRIBUTE_TEMPORARY = 0x100
        }

        [Flags]
        private enum FlagAttributes : uint
        {
            FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
            FILE_FLAG_DELETE_ON_CLOSE = 0x04000000,
            FILE_FLAG_NO_BUFFERING = 0x20000000,
            FILE_FLAG_OPEN_NO_RECALL = 0x00100000,
            FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
            FILE_FLAG_OVERLAPPED = 0x40000000,
            FILE_FLAG_POSIX_SEMANTICS = 0x01000000,
            FILE_FLAG_RANDOM_ACCESS = 0x10000000,
            FILE_FLAG_SESSION_AWARE = 0x00800000,
            FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000,
            FILE_FLAG_WRITE_THROUGH = 0x80000000
        }

        private enum MoveMethod : uint
        {
            FILE_BEGIN = 0,
            FILE_CURRENT = 1,
            FILE_END = 2
        }

        [Flags]
        private enum ShareMode : uint
        {
            /// <summary>
            /// Zero means no sharing: while such a handle is open, other attempts to open the same
            /// file fail.
            /// </summary>
            Exclusive = 0x00000000,
            FILE_SHARE_DELETE = 0x00000004,
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002
        }

        /// <summary>
        /// Fills the builder with the final path of an open handle; the return value is either the
        /// length written or, when the buffer is too small, the size it needs. GetActualName relies
        /// on both cases.
        /// </summary>
        [DllImport("api-ms-win-core-file-l1-1-0.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetFinalPathNameByHandle")]
        private static extern uint GetFinalPathNameByHandle(SafeFileHandle hFile, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);

        /// <summary>
        /// Asks the search to fetch entries in larger batches; GenerateFindStructure adds it only
        /// together with the basic info level.
        /// </summary>
        private const int FIND_FIRST_EX_LARGE_FETCH = 0x00000002;

        private const bool UseLastError = true;

        /// <summary>
        /// Ordinal comparison so that only the exact names "." and ".." are filtered out of search
        /// results.
        /// </summary>
        private const StringComparison DotComparison = StringComparison.Ordinal;

        /// <summary>
        /// Shared encoder instances picked by WriteTextFile and AppendTextFile; ReadTextFile
        /// decodes with the plain Encoding properties instead.
        /// </summary>
        private static readonly UTF8Encoding UTF8WithBOM = new UTF8Encoding(true);

        /// <summary>
        /// The full System.Text name is needed because the using alias makes bare UnicodeEncoding
        /// in this file refer to the Windows.Storage.Streams enum used as the encoding selector.
        /// </summary>
        private static readonly System.Text.UnicodeEncoding UTF16BEWithBOM = new System.Text.UnicodeEncoding(true, true);

        private static readonly System.Text.UnicodeEncoding UTF16LEWithBOM = new System.Text.UnicodeEncoding(false, true);

        /// <summary>
        /// Manual exercise of the operations below against fixed paths under c:\Temp, c:\Apps and
        /// other local folders, logging each result through RunningLog; outcomes depend on what
        /// exists on the machine, and later steps reuse files and folders created by earlier ones.
        /// </summary>
        public static void RawTest()
        {
            var raptor_write1 = RawFSAccess.WriteBinaryFile("c:\\Temp\\Test.obj", [0x0D, 0x0E, 0x0A, 0x0D, 0x0B, 0x0E, 0x0E, 0x0F]);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write1);
            var raptor_read1 = RawFSAccess.ReadBinaryFile("c:\\Temp\\Test.obj");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read1);
            var raptor_prev1 = RawFSAccess.PreviewBinaryFile("c:\\Temp\\Test.obj", 4, 2);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_prev1);

            var raptor_write2 = RawFSAccess.WriteTextFile("c:\\Temp\\Test.txt", "fun", UnicodeEncoding.Utf8);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write2);
            var raptor_read2 = RawFSAccess.ReadTextFile("c:\\Temp\\Test.txt", UnicodeEncoding.Utf8);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read2);
            raptor_write2 = RawFSAccess.WriteTextFile("c:\\Temp\\Test.txt", "fun", UnicodeEncoding.Utf16BE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write2);
            raptor_read2 = RawFSAccess.ReadTextFile("c:\\Temp\\Test.txt", UnicodeEncoding.Utf16BE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read2);
            raptor_write2 = RawFSAccess.WriteTextFile("c:\\Temp\\Test.txt", "fun", UnicodeEncoding.Utf16LE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write2);
            raptor_read2 = RawFSAccess.ReadTextFile("c:\\Temp\\Test.txt", UnicodeEncoding.Utf16LE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read2);

            var raptor_write3 = RawFSAccess.AppendTextFile("c:\\Temp\\Test.txt", "+more fun", UnicodeEncoding.Utf16LE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write3);
            raptor_read2 = RawFSAccess.ReadTextFile("c:\\Temp\\Test.txt", UnicodeEncoding.Utf16LE);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read2);
            var raptor_write4 = RawFSAccess.ZeroFile("c:\\Temp\\Test.txt");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write4);

            var raptor_read5 = RawFSAccess.GetAttributes("c:\\Temp");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read5);
            raptor_read5 = RawFSAccess.GetAttributes("c:\\DumpStack.log.tmp");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read5);
            raptor_read5 = RawFSAccess.GetAttributes("c:\\Temp\\Encoding Time.csv");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read5);

            var raptor_read6 = RawFSAccess.GetFileSize("c:\\Temp\\Encoding Time.csv");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read6);
            var raptor_read7 = RawFSAccess.GetFreeSpace("c:\\Users\\testuser\\AppData\\Local\\Packages\\DraraLix.GmbH.DentalCAD_qkazx35xk320r\\LocalState\\");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read7);

            var raptor_read8 = RawFSAccess.OpenFile("c:\\Temp\\Encoding Time.csv");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read8);

            var raptor_read9 = RawFSAccess.OpenDirectory("c:\\Temp");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read9);

            var raptor_write10 = RawFSAccess.DeleteDirectory("c:\\Temp\\1 - Copy", StorageDeleteOption.PermanentDelete);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write10);

            var raptor_read11 = RawFSAccess.CreateFile("c:\\Temp\\Encoding Time.csv", CreationCollisionOption.OpenIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read11);
            var raptor_read12 = RawFSAccess.CreateFile("c:\\Temp\\WHY.csv", CreationCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read12);
            var raptor_read13 = RawFSAccess.CreateFile("c:\\Temp\\Test.obj", CreationCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read13);
            var raptor_read14 = RawFSAccess.CreateFile("c:\\Temp\\Test.obj", CreationCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read14);

            var raptor_read15 = RawFSAccess.CreateDirectory("c:\\Temp\\2", CreationCollisionOption.OpenIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read15);
            var raptor_read16 = RawFSAccess.CreateDirectory("c:\\Temp\\Projects", CreationCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read16);
            var raptor_read17 = RawFSAccess.CreateDirectory("c:\\Temp\\4", CreationCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read17);
            var raptor_read18 = RawFSAccess.CreateDirectory("c:\\Temp\\1", CreationCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read18);
            var raptor_read19 = RawFSAccess.CreateDirectory("c:\\Temp\\x\\y\\z", CreationCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read19);

            var raptor_read20 = RawFSAccess.GetDirectorySize("c:\\Temp");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read20);
            var raptor_read21 = RawFSAccess.OpenDirectory("c:\\Temp\\XYZ");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read21);

            var raptor_write22 = RawFSAccess.MoveDirectory("c:\\Temp\\1", "c:\\Temp\\REAL1");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write22);

            var raptor_write23 = RawFSAccess.FilteredCopy("c:\\Apps", "c:\\Temp", "*.dll", null);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write23);

            var raptor_write26 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write26);
            var raptor_write27 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write27);
            var raptor_write28 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write28);
            var raptor_write29 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies.exe", "c:\\Temp\\roDependencies.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write29);

            var raptor_write30 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write30);
            var raptor_write31 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write31);
            var raptor_write32 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write32);
            var raptor_write33 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\roDependencies.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write33);

            var raptor_write34 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies", "c:\\Temp\\Dependencies", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write34);
            var raptor_write35 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies", "c:\\Temp\\Dependencies", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write35);
            var raptor_write36 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies", "c:\\Temp\\Dependencies", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write36);
            var raptor_write37 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies", "c:\\Temp\\roDependencies", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write37);

            var raptor_write38 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write38);
            var raptor_write39 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write39);
            var raptor_write40 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write40);
            var raptor_write41 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\roDependencies", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write41);
            var raptor_write42 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\New", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write42);

            // Each copy with GenerateUniqueName leaves a fresh duplicate beside the original so
            // that the next move has a source; the move then names that duplicate directly, so it
            // depends on the naming scheme of Extensions.GenUniqueName.
            var raptor_move1 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.GenerateUniqueName);
            var raptor_write43 = RawFSAccess.MoveFile2("c:\\Temp\\Dependencies (2).exe", "c:\\Temp\\mv.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write43);
            raptor_move1 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.GenerateUniqueName);
            var raptor_write44 = RawFSAccess.MoveFile2("c:\\Temp\\Dependencies (2).exe", "c:\\Temp\\mv.exe", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write44);
            raptor_move1 = RawFSAccess.CopyFile("c:\\Apps\\Dependencies_x64_Release\\Dependencies.exe", "c:\\Temp\\Dependencies.exe", NameCollisionOption.GenerateUniqueName);
            var raptor_write45 = RawFSAccess.MoveFile2("c:\\Temp\\Dependencies (2).exe", "c:\\Temp\\mv.exe", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write45);
            var raptor_write45b = RawFSAccess.MoveFile2("c:\\Temp\\roDependencies X.exe", "c:\\Temp\\mv.exe", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write45b);

            var raptor_move2 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.GenerateUniqueName);
            var raptor_write46 = RawFSAccess.MoveDirectory2("c:\\Temp\\Dependencies (2)", "c:\\Temp\\mv", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write46);
            raptor_move2 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.GenerateUniqueName);
            var raptor_write47 = RawFSAccess.MoveDirectory2("c:\\Temp\\Dependencies (2)", "c:\\Temp\\mv", NameCollisionOption.GenerateUniqueName);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write47);
            raptor_move2 = RawFSAccess.CopyDirectory("c:\\Apps\\Dependencies_x64_Release", "c:\\Temp\\Dependencies", NameCollisionOption.GenerateUniqueName);
            var raptor_write48 = RawFSAccess.MoveDirectory2("c:\\Temp\\Dependencies (2)", "c:\\Temp\\mv", NameCollisionOption.FailIfExists);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write48);
            var raptor_write48b = RawFSAccess.MoveDirectory2("c:\\Temp\\roDependencies (2)", "c:\\Temp\\mv", NameCollisionOption.ReplaceExisting);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write48b);

            var raptor_write49 = RawFSAccess.Zip("c:\\Apps", "c:\\Temp\\Fun.zip", "*.dll", null);
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write49);
            var raptor_write50 = RawFSAccess.Unzip("c:\\Temp\\Fun.zip", "c:\\Temp\\Fake");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_write50);

            var raptor_find1 = RawFSAccess.ListAllFiles("z:\\");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_find1);

            DriveType q1 = RawFSAccess.GetDriveType("c:\\");
            RunningLog.Instance.WriteLine("Op status is {0}", q1);
            DriveType q2 = RawFSAccess.GetDriveType("z:\\");
            RunningLog.Instance.WriteLine("Op status is {0}", q2);

            var raptor_list1 = RawFSAccess.OpenDirectory("c:\\Users\\testuser\\Documents\\trix\\");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_list1);
            var raptor_read15s = RawFSAccess.GetFreeSpace("c:\\Users\\testuser\\Documents\\trix\\");
            RunningLog.Instance.WriteLine("Op status is {0}", raptor_read15s);

            var list = RawFSAccess.ListFiles("c:\\Temp\\");
            RunningLog.Instance.WriteLine("Op status is {0}", list);
            var list2 = RawFSAccess.ListAllFiles("c:\\Temp\\");

            RunningLog.Instance.WriteLine("Op status is {0}", list2);
            var list3 = RawFSAccess.ListAllFiles("c:\\Users\\testuser\\Documents\\trix\\");
            RunningLog.Instance.WriteLine("Op status is {0}", list3);
            var list1 = RawFSAccess.ListFiles("c:\\Temp\\2\\");
            RunningLog.Instance.WriteLine("Op status is {0}", list1);

            var createp = RawFSAccess.CreateProcess(@"C:\Windows\notepad.exe", @"C:\Temp\Hello.txt");
            RunningLog.Instance.WriteLine($"Op status is {createp}");

            // Calls GetActualName on one name and on the same name with an extra suffix, so both
            // the success path and the not-found path get logged.
            var tres1 = RawFSAccess.GetActualName(@"c:\Temp\2021-09-15-103217 - artegral_ITS_UIS_S_7_wide.zip");
            RunningLog.Instance.WriteLine($"Op status is {tres1}");
            var tres2 = RawFSAccess.GetActualName(@"c:\Temp\2021-09-15-103217 - artegral_ITS_UIS_S_7_wide.zip.x");
            RunningLog.Instance.WriteLine($"Op status is {tres2}");
        }

        /// <summary>
        /// Depth-first collector behind the public ListAllFiles: it appends each file under path to
        /// files, named by its relative path built from prefix, and returns false as soon as any
        /// folder cannot be searched. For example, a root holding a.txt and folder s containing
        /// b.txt yields "a.txt" and "s\b.txt".
        /// </summary>
        static bool ListAllFiles(string path, List<TimedObject<string>> files, string prefix)
        {
            path = DataStorage.MakeFolderPath(path);
            var level = GenerateFindStructure(out var flags);
            using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
            // A nonzero last error right after the search call counts as failure; an invalid
            // handle with no error recorded is treated as an empty folder.
            if (Marshal.GetLastWin32Error() != 0)
                return false;
            if (hFind.IsInvalid)
                return true;
            // Subfolder names are gathered first and searched only after this folder's loop ends,
            // so every file of a level is added before any of its subfolders' files.
            List<string> folders = new List<string>();
            do
            {
                var x = findData.cName;
                if (IsFolder(ref findData))
                    folders.Add(x);

                if (IsFile(ref findData))
                    files.Add(FromFoundData(findData, prefix));
            } while (FindNextFile(hFind, out findData));

            // All stops at the first subfolder that fails, and files found before that point stay
            // in the list. Because the search handle is declared with using var, the handles of
            // every ancestor folder stay open until its recursion returns, one per depth level.
            return folders.All(subFolder => ListAllFiles(path + subFolder + "\\", files, prefix + subFolder + "\\"));
        }

        /// <summary>
        /// Same walk as the private ListAllFiles but collects folders: every subfolder of a level
        /// is added before any of them is descended into. For example, a and b at the root and c
        /// inside a give "a", "b", then "a\c".
        /// </summary>
        private static bool ListAllDirectories(string path, List<TimedObject<string>> folders, string prefix)
        {
            path = DataStorage.MakeFolderPath(path);
            var level = GenerateFindStructure(out var flags);
            using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
            if (Marshal.GetLastWin32Error() != 0)
                return false;
            if (hFind.IsInvalid)
                return true;
            var subFolders = new List<string>();
            do
            {
                var x = findData.cName;
                if (IsFolder(ref findData))
                {
                    folders.Add(FromFoundData(findData, prefix));
                    subFolders.Add(x);
                }
            } while (FindNextFile(hFind, out findData));

            return subFolders.All(subFolder => ListAllDirectories(path + subFolder + "\\", folders, prefix + subFolder + "\\"));
        }

        /// <summary>
        /// Returns true when a path must not be handed to the native calls: null or empty, starting
        /// with a backslash or slash, or on a drive whose type is network, unknown or has no root.
        /// The drive is taken from the first three characters, so "c:\Temp" is checked as "c:\".
        /// </summary>
        private static bool WinAPIFailure(string p)
        {
            if (string.IsNullOrEmpty(p) || p.StartsWith("\\") || p.StartsWith("/") || GetDriveType(p.Substring(0, 3)) == DriveType.Network || GetDriveType(p.Substring(0, 3)) == DriveType.Unknown || GetDriveType(p.Substring(0, 3)) == DriveType.NoRootDirectory)
                return true;
            return false;
        }

        /// <summary>
        /// Builds a seven-character flag string in the fixed order read-only, archive, hidden,
        /// system, compressed, temporary, directory, with "-" for each flag that is clear; a
        /// read-only archived file gives "ra-----" and a plain folder "------d".
        /// </summary>
        private static string ComputeString(FileAttributes attr) => string.Empty +
                    (attr.HasFlag(FileAttributes.ReadOnly) ? 'r' : '-') +
                        (attr.HasFlag(FileAttributes.Archive) ? 'a' : '-') +
                        (attr.HasFlag(FileAttributes.Hidden) ? 'h' : '-') +
                        (attr.HasFlag(FileAttributes.System) ? 's' : '-') +
                        (attr.HasFlag(FileAttributes.Compressed) ? 'c' : '-') +
                        (attr.HasFlag(FileAttributes.Temporary) ? 't' : '-') +
                        (attr.HasFlag(FileAttributes.Directory) ? 'd' : '-');

        /// <summary>
        /// On an OS whose major version is 6 or later, selects the basic info level with the
        /// large-fetch flag; otherwise the standard level with no extra flags. All search loops
        /// below take both values from here.
        /// </summary>
        private static FINDEX_INFO_LEVELS GenerateFindStructure(out int additionalFlags)
        {
            var dataLevel = FINDEX_INFO_LEVELS.FindExInfoStandard;
            additionalFlags = 0;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                dataLevel = FINDEX_INFO_LEVELS.FindExInfoBasic;
                additionalFlags = FIND_FIRST_EX_LARGE_FETCH;
            }
            return dataLevel;
        }

        /// <summary>
        /// A regular file is any entry without the directory bit; the "." and ".." checks keep the
        /// pseudo-entries out, and IsFolder applies the same checks to entries that do have the
        /// directory bit.
        /// </summary>
        private static bool IsFile(ref WIN32_FIND_DATA findData) => !IsDirectory(findData) && !string.Equals(findData.cName, @".", DotComparison) && !string.Equals(findData.cName, @"..", DotComparison);

        private static bool IsFolder(ref WIN32_FIND_DATA findData) => IsDirectory(findData) && !string.Equals(findData.cName, @".", DotComparison) && !string.Equals(findData.cName, @"..", DotComparison);

        /// <summary>
        /// Packs a found entry into a TimedObject: its name behind the optional relative prefix,
        /// creation and last write times in UTC, and whether it is available.
        /// </summary>
        private static TimedObject<string> FromFoundData(WIN32_FIND_DATA f, string prefix = null) => new TimedObject<string>((prefix ?? string.Empty) + f.cName, f.ftCreationTime.ToUtc(), f.ftLastWriteTime.ToUtc(), IsAvailable(f));

        /// <summary>
        /// An entry counts as available unless its Offline attribute is set.
        /// </summary>
        private static bool IsAvailable(WIN32_FIND_DATA o) => !((FileAttributes)o.dwAttributes).HasFlag(FileAttributes.Offline);

        private static bool IsDirectory(WIN32_FIND_DATA o) => ((FileAttributes)o.dwAttributes).HasFlag(FileAttributes.Directory);

        /// <summary>
        /// Guards extraction paths: name is joined to folder and fully resolved, then must lie
        /// under root. Root is expected to end with a separator, which stops a sibling such as
        /// "C:\outX" from matching root "C:\out\". For example, with root "C:\out\" an entry "..\x"
        /// resolves to "C:\x" and is rejected.
        /// </summary>
        private static bool StaysInsideFolder(string root, string folder, string name)
        {
            var full = Path.GetFullPath(Path.Combine(folder, name));
            // The second test also admits an entry that resolves to the root folder itself, which
            // has no trailing separator after resolution.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                || string.Equals(full, Path.TrimEndingDirectorySeparator(root), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recursive worker for FilteredCopy: copies the matching files of src into dst, then
        /// recreates every subfolder of src under dst and descends into it. Include and exclude
        /// patterns are tested against the file name only, so folders are created even when none of
        /// their files match.
        /// </summary>
        private static bool FilteredCopyImpl(string src, string dst, Regex[] include, Regex[] exclude)
        {
            src = DataStorage.MakeFolderPath(src);
            var files = ListFiles(src);
            if (!files.Success)
                return false;
            bool flag = true;
            foreach (var file in files.Objects)
            {
                // When include patterns are present, a file must match at least one of them; with
                // none present, every file passes this step.
                if (include.Length > 0 && include.All(ext => !ext.IsMatch(file.Object)))
                    continue;
                if (exclude.Length > 0 && exclude.Any(ext => ext.IsMatch(file.Object)))
                    continue;
                // desktop.ini is skipped by name in any letter case, as in the other tree copies
                // below.
                if (string.Equals(file.Object, @"desktop.ini", StringComparison.OrdinalIgnoreCase))
                    continue;
                // false for bFailIfExists makes each copy overwrite an existing destination file;
                // failures are collected in flag and the loop goes on copying the rest.
                flag &= CopyFileFromApp(Path.Combine(src, file.Object), Path.Combine(dst, file.Object), false);
            }
            // Subfolders are only entered when every file copy at this level succeeded.
            if (!flag)
                return false;
            var directories = ListDirectories(src);
            if (!files.Success)
                return false;
            foreach (var folder in directories.Objects)
            {
                // Recursion continues into the path CreateDirectory returns, which is the folder
                // that was actually opened or created.
                var did = CreateDirectory(Path.Combine(dst, folder.Object), CreationCollisionOption.OpenIfExists);
                flag &= did.Processed;
                if (!flag)
                    return false;
                flag &= FilteredCopyImpl(Path.Combine(src, folder.Object), did.Result, include, exclude);
            }
            return flag;
        }

        /// <summary>
        /// Recursive worker for FilteredMove with the same filters and folder handling as
        /// FilteredCopyImpl, except that matching files are moved. Source folders are left in
        /// place, so a moved tree leaves its source directory structure behind.
        /// </summary>
        private static bool FilteredMoveImpl(string src, string dst, Regex[] include, Regex[] exclude)
        {
            src = DataStorage.MakeFolderPath(src);
            var files = ListFiles(src);
            if (!files.Success)
                return false;
            bool flag = true;
            foreach (var file in files.Objects)
            {
                if (include.Length > 0 && include.All(ext => !ext.IsMatch(file.Object)))
                    continue;
                if (exclude.Length > 0 && exclude.Any(ext => ext.IsMatch(file.Object)))
                    continue;
                if (string.Equals(file.Object, @"desktop.ini", StringComparison.OrdinalIgnoreCase))
                    continue;
                // DeleteFile reports success when the target is missing, so clearing the
                // destination first lets the move below proceed whether or not a file with that
                // name exists.
                flag &= DeleteFile(Path.Combine(dst, file.Object), StorageDeleteOption.PermanentDelete);
                flag &= MoveFileFromApp(Path.Combine(src, file.Object), Path.Combine(dst, file.Object));
            }
            if (!flag)
                return false;
            var directories = ListDirectories(src);
            if (!files.Success)
                return false;
            foreach (var folder in directories.Objects)
            {
                var did = CreateDirectory(Path.Combine(dst, folder.Object), CreationCollisionOption.OpenIfExists);
                flag &= did.Processed;
                if (!flag)
                    return false;
                flag &= FilteredMoveImpl(Path.Combine(src, folder.Object), did.Result, include, exclude);
            }
            return flag;
        }

        /// <summary>
        /// Existence test for regular files: the attribute lookup must succeed and the directory
        /// bit must be clear, so a folder with the same name counts as absent.
        /// </summary>
        private static bool FileExists(string path)
        {
            var file_info = GetFileAttributesExFromApp(path, 0, out var attr);
            if (!file_info || ((FileAttributes)attr.dwAttributes).HasFlag(FileAttributes.Directory))
                return false;
            return true;
        }

        /// <summary>
        /// True only for an existing non-directory whose read-only bit is set; the copy methods use
        /// it to refuse overwriting such a file.
        /// </summary>
        private static bool FileExistsAndReadonly(string path)
        {
            var file_info = GetFileAttributesExFromApp(path, 0, out var attr);
            if (!file_info)
                return false;
            var att = (FileAttributes)attr.dwAttributes;
            if (att.HasFlag(FileAttributes.Directory) || !att.HasFlag(FileAttributes.ReadOnly))
                return false;
            return true;
        }

        /// <summary>
        /// True only when the attribute lookup succeeds and the directory bit is set.
        /// </summary>
        private static bool DirectoryExists(string path)
        {
            var file_info = GetFileAttributesExFromApp(path, 0, out var attr);
            if (!file_info)
                return false;
            if (!((FileAttributes)attr.dwAttributes).HasFlag(FileAttributes.Directory))
                return false;
            return true;
        }

        /// <summary>
        /// Splits path into its folder, base name and, in file mode, extension, then lets
        /// Extensions.GenUniqueName try candidate names; each candidate is rebuilt as folder plus
        /// name plus extension and accepted once no file (file mode) or folder (folder mode) of
        /// that name exists.
        /// </summary>
        private static string GenUniqueName(string path, bool fileMode)
        {
            var root = Legacy.GetDirectoryName(path);
            var ext = fileMode ? Legacy.GetExtension(path) : string.Empty;
            return Extensions.GenUniqueName(
                fileMode ? Legacy.GetFileNameWithoutExtension(path) : Legacy.GetFileName(path),
                n => Path.Combine(root, n + ext),
                n => (fileMode && !FileExists(n)) || (!fileMode && !DirectoryExists(n)));
        }

        /// <summary>
        /// Recursive copy of the contents of src into the existing folder dst. Subfolders are
        /// handled before files at each level, and a NegativeResult from a deeper level is passed
        /// straight up.
        /// </summary>
        private static IOResult<bool> CopyDirectoryImpl(string src, string dst, bool overwrite)
        {
            src = DataStorage.MakeFolderPath(src);
            var o = ListDirectories(src);
            if (!o.Success)
                return IOResult<bool>.Failed;
            // Each subfolder is opened or created under dst, and the recursion uses the path
            // CreateDirectory returns.
            foreach (var folder in o.Objects)
            {
                var r1 = CreateDirectory(Path.Combine(dst, folder.Object), CreationCollisionOption.OpenIfExists);
                if (!r1.Processed)
                    return IOResult<bool>.Failed;

                var r2 = CopyDirectoryImpl(Path.Combine(src, folder.Object), r1.Result, overwrite);
                // Stops at the first nested result that failed or was negative; the folders and
                // files copied up to then stay in place.
                if (!r2.Processed || r2.IsNegative)
                    return r2;
            }

            var f = ListFiles(src);
            if (!f.Success)
                return IOResult<bool>.Failed;
            foreach (var file in f.Objects)
            {
                if (string.Equals(file.Object, @"desktop.ini", StringComparison.OrdinalIgnoreCase))
                    continue;
                var n = Path.Combine(dst, file.Object);
                // With overwrite on, a read-only file already at the target turns the whole copy
                // into NegativeResult instead of a native failure.
                if (overwrite && FileExistsAndReadonly(n))
                    return IOResult<bool>.NegativeResult;
                // bFailIfExists is the inverse of overwrite, so without overwrite an existing
                // target file makes the native copy fail and the method returns Failed.
                if (!CopyFileFromApp(Path.Combine(src, file.Object), n, !overwrite))
                    return IOResult<bool>.Failed;
            }
            return new IOResult<bool>(true);
        }

        internal static IOResult<bool> CreateProcess(string path, string arguments)
        {
            return IOResult<bool>.Failed;
        }

        /// <summary>
        /// Lists the regular files directly inside path, without prefixes or recursion. It returns
        /// the default-constructed FoundObjects when the path is rejected or the search reports an
        /// error, and one built with true, possibly empty, otherwise.
        /// </summary>
        internal static FoundObjects ListFiles(string path)
        {
            FoundObjects project = new FoundObjects();
            if (WinAPIFailure(path))
                return project;
            path = DataStorage.MakeFolderPath(path);
            var level = GenerateFindStructure(out var flags);
            using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
            // Any nonzero last error after the search call is treated as failure.
            if (Marshal.GetLastWin32Error() != 0)
                return project;
            // From here on the result is built with true; an invalid handle without an error
            // yields it with no entries.
            FoundObjects hehe = new FoundObjects(true);
            if (hFind.IsInvalid)
                return hehe;
            do
            {
                if (IsFile(ref findData))
                    hehe.Objects.Add(FromFoundData(findData));
            } while (FindNextFile(hFind, out findData));

            return hehe;
        }

        /// <summary>
        /// Public recursive listing: names are relative to path, for example "s\b.txt". The result
        /// is built from the collector's success flag, and files gathered before a failed subfolder
        /// are still included.
        /// </summary>
        internal static FoundObjects ListAllFiles(string path)
        {
            if (WinAPIFailure(path))
                return new FoundObjects();
            path = DataStorage.MakeFolderPath(path);
            var files = new List<TimedObject<string>>();
            var project = new FoundObjects(ListAllFiles(path, files, string.Empty));
            project.Objects.AddRange(files);
            return project;
        }

        /// <summary>
        /// Lists only the direct subfolders of path, excluding "." and "..", with the same empty
        /// and failure handling as ListFiles.
        /// </summary>
        internal static FoundObjects ListDirectories(string path)
        {
            FoundObjects project = new FoundObjects();
            if (WinAPIFailure(path))
                return project;
            path = DataStorage.MakeFolderPath(path);
            var level = GenerateFindStructure(out var flags);
            using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
            if (Marshal.GetLastWin32Error() != 0)
                return project;

            FoundObjects hehe = new FoundObjects(true);
            if (hFind.IsInvalid)
                return hehe;
            do
            {
                if (IsFolder(ref findData))
                    hehe.Objects.Add(FromFoundData(findData));
            } while (FindNextFile(hFind, out findData));

            return hehe;
        }

        /// <summary>
        /// Recursive folder listing with relative names; the result is built from the collector's
        /// success flag, and folders gathered before a failure are kept.
        /// </summary>
        internal static FoundObjects ListAllDirectories(string path)
        {
            if (WinAPIFailure(path))
                return new FoundObjects();
            path = DataStorage.MakeFolderPath(path);
            var folders = new List<TimedObject<string>>();
            var project = new FoundObjects(ListAllDirectories(path, folders, string.Empty));
            project.Objects.AddRange(folders);
            return project;
        }

        /// <summary>
        /// Reports the total free bytes on the volume holding path, not the quota-limited amount,
        /// as a long; Failed for rejected paths or a failed native call.
        /// </summary>
        internal static IOResult<long> GetFreeSpace(string path)
        {
            if (WinAPIFailure(path))
                return IOResult<long>.Failed;
            path= DataStorage.MakeFolderPath(path);
            if (!GetDiskFreeSpaceEx(path, nint.Zero, nint.Zero, out var n))
                return IOResult<long>.Failed;
            return new IOResult<long>((long)n);
        }

        /// <summary>
        /// Returns the attribute letters from ComputeString, or null when the path is rejected or
        /// its attributes cannot be read; it works for files and folders alike.
        /// </summary>
        internal static string GetAttributes(string path)
        {
            if (WinAPIFailure(path) || !GetFileAttributesExFromApp(path, 0, out var attr))
                return null;
            return ComputeString((FileAttributes)attr.dwAttributes);
        }

        /// <summary>
        /// Truncates an existing file to zero length, or creates it empty, by opening with
        /// CREATE_ALWAYS and closing the handle at once; true when the open gave a usable handle,
        /// and any exception becomes false.
        /// </summary>
        internal static bool ZeroFile(string path)
        {
            if (WinAPIFailure(path))
                return false;
            try
            {
                // Exclusive sharing makes the open fail while another handle has the file open.
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_ADD_FILE, ShareMode.Exclusive, CreationDisposition.CREATE_ALWAYS, nint.Zero);
                return !f.IsInvalid && !f.IsClosed;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes path and then recreates it empty; if the delete fails, including when the file
        /// does not exist, nothing is created and the result is false.
        /// </summary>
        internal static bool EmptyFile(string path)
        {
            if (WinAPIFailure(path))
                return false;
            var e = DeleteFileFromApp(path);
            return e && ZeroFile(path);
        }

        /// <summary>
        /// Replaces the file at path with content in a single WriteFile call, creating it if
        /// needed; true only when every byte was written. Any exception, including a null content
        /// array, becomes false.
        /// </summary>
        internal static unsafe bool WriteBinaryFile(string path, byte[] content)
        {
            if (WinAPIFailure(path))
                return false;
            try
            {
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_ADD_FILE, ShareMode.Exclusive, CreationDisposition.CREATE_ALWAYS, nint.Zero);
                // CREATE_ALWAYS on an existing file succeeds while still leaving an "already
                // exists" last error, so only the two not-found codes are treated as failure here
                // rather than any nonzero value.
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return false;
                if (f.IsInvalid || f.IsClosed)
                    return false;
                var d = content.Length;
                bool write;
                // Pins the managed array so its address stays fixed while the native write reads
                // from it; the pointer is valid only inside this block.
                fixed (byte* buffer = content)
                {
                    var l = new nint(buffer);
                    write = WriteFile(f, l, (uint)d, out var ret, nint.Zero);
                    // A short write is treated as failure, so true means the whole array reached
                    // the file.
                    write &= (d == ret);
                }
                return write;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file into a new array sized from GetFileSizeEx: NegativeResult when the
        /// file or its folder is missing, Failed on any other problem or a short read.
        /// </summary>
        internal unsafe static IOResult<byte[]> ReadBinaryFile(string path)
        {
            IOResult<byte[]> rhggh = IOResult<byte[]>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            try
            {
                // FILE_LIST_DIRECTORY has the same value as FILE_READ_DATA, so this opens the file
                // for reading; FILE_SHARE_READ lets other readers keep it open at the same time.
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_READ, CreationDisposition.OPEN_EXISTING, nint.Zero);
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<byte[]>.NegativeResult;
                if (f.IsInvalid || f.IsClosed)
                    return rhggh;
                bool read;
                // The size is read through the open handle, so it matches the file just opened.
                read = GetFileSizeEx(f, out var i);
                if (!read)
                    return rhggh;
                byte[] buffer = new byte[i];
                var d = (uint)i;
                fixed (byte* buff = buffer)
                {
                    var l = new nint(buff);
                    read = ReadFile(f, l, d, out var ret, nint.Zero);
                    // The read counts only if the byte count returned equals the file size.
                    read &= (d == ret);
                }
                return read ? new IOResult<byte[]>(buffer) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Reads exactly length bytes starting at byte position. For example, on an 8-byte file,
        /// position 4 and length 2 return the fifth and sixth bytes, while length 5 would get only
        /// 4 bytes back and yield Failed.
        /// </summary>
        internal unsafe static IOResult<byte[]> PreviewBinaryFile(string path, long position, long length)
        {
            IOResult<byte[]> rhggh = IOResult<byte[]>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            try
            {
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_READ, CreationDisposition.OPEN_EXISTING, nint.Zero);
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<byte[]>.NegativeResult;
                if (f.IsInvalid || f.IsClosed)
                    return rhggh;
                // The new position returned must equal the requested one; otherwise the preview is
                // abandoned as Failed.
                if ((long)SetFilePointer(f, (int)position, nint.Zero, MoveMethod.FILE_BEGIN) != position)
                    return rhggh;
                bool read;
                byte[] buffer = new byte[length];
                var d = (uint)length;
                fixed (byte* buff = buffer)
                {
                    var l = new nint(buff);
                    read = ReadFile(f, l, d, out var ret, nint.Zero);
                    // Fewer bytes than requested, for example when the range runs past end of
                    // file, makes the whole preview fail instead of returning a partial buffer.
                    read &= (d == ret);
                }
                return read ? new IOResult<byte[]>(buffer) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Replaces the file's content with the text encoded as UTF-8, UTF-16 big-endian or UTF-16
        /// little-endian, chosen from the Windows.Storage.Streams selector; any other selector or a
        /// short write gives false.
        /// </summary>
        internal unsafe static bool WriteTextFile(string path, string content, UnicodeEncoding encoding)
        {
            if (WinAPIFailure(path))
                return false;
            try
            {
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_ADD_FILE, ShareMode.Exclusive, CreationDisposition.CREATE_ALWAYS, nint.Zero);
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return false;
                if (f.IsInvalid || f.IsClosed)
                    return false;
                Encoding h;
                // The selector is matched to the shared encoder instances declared at the top of
                // the class.
                switch (encoding)
                {
                    case UnicodeEncoding.Utf8:
                        h = UTF8WithBOM;
                        break;
                    case UnicodeEncoding.Utf16BE:
                        h = UTF16BEWithBOM;
                        break;
                    case UnicodeEncoding.Utf16LE:
                        h = UTF16LEWithBOM;
                        break;
                    default:
                        return false;
                }
                bool write;

                byte[] buffer = h.GetBytes(content);
                var d = (uint)buffer.Length;
                fixed (byte* buff = buffer)
                {
                    var l = new nint(buff);
                    write = WriteFile(f, l, d, out var ret, nint.Zero);
                    write &= (d == ret);
                }

                return write;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the encoded text to the end of the file, creating the file if it is missing; the
        /// encoding is chosen as in WriteTextFile.
        /// </summary>
        internal unsafe static bool AppendTextFile(string path, string content, UnicodeEncoding encoding)
        {
            if (WinAPIFailure(path))
                return false;
            try
            {
                // OPEN_ALWAYS keeps the existing content; like CREATE_ALWAYS, on an existing file
                // it succeeds with an "already exists" last error, which is why only the not-found
                // codes are checked.
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_ADD_FILE, ShareMode.Exclusive, CreationDisposition.OPEN_ALWAYS, nint.Zero);
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return false;
                if (f.IsInvalid || f.IsClosed)
                    return false;
                Encoding h;
                switch (encoding)
                {
                    case UnicodeEncoding.Utf8:
                        h = UTF8WithBOM;
                        break;
                    case UnicodeEncoding.Utf16BE:
                        h = UTF16BEWithBOM;
                        break;
                    case UnicodeEncoding.Utf16LE:
                        h = UTF16LEWithBOM;
                        break;
                    default:
                        return false;
                }
                // Moving the file pointer to the end before writing is what makes this an append;
                // without it the write would overwrite from offset 0.
                SetFilePointer(f, 0, nint.Zero, MoveMethod.FILE_END);
                bool write;
                byte[] buffer = h.GetBytes(content);
                var d = (uint)buffer.Length;
                fixed (byte* buff = buffer)
                {
                    var l = new nint(buff);
                    write = WriteFile(f, l, d, out var ret, nint.Zero);
                    write &= (d == ret);
                }
                return write;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file and decodes it with the chosen encoding: NegativeResult when the
        /// file or folder is missing, Failed on a short read, an unknown selector or an exception.
        /// </summary>
        internal unsafe static IOResult<string> ReadTextFile(string path, UnicodeEncoding encoding)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            try
            {
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_READ, CreationDisposition.OPEN_EXISTING, nint.Zero);
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<string>.NegativeResult;
                if (f.IsInvalid || f.IsClosed)
                    return rhggh;
                bool read;
                read = GetFileSizeEx(f, out var i);
                if (!read)
                    return rhggh;
                byte[] buffer = new byte[i];
                var d = (uint)i;
                fixed (byte* buff = buffer)
                {
                    var l = new nint(buff);
                    read = ReadFile(f, l, d, out var ret, nint.Zero);
                    read &= (d == ret);
                }

                // Decoding uses the plain Encoding properties rather than the shared instances
                // used for writing.
                Encoding h;
                switch (encoding)
                {
                    case UnicodeEncoding.Utf8:
                        h = Encoding.UTF8;
                        break;
                    case UnicodeEncoding.Utf16BE:
                        h = Encoding.BigEndianUnicode;
                        break;
                    case UnicodeEncoding.Utf16LE:
                        h = Encoding.Unicode;
                        break;
                    default:
                        return rhggh;
                }
                int c = 0;
                // Only UTF-8 input is checked for its preamble (EF BB BF), which is skipped when
                // present; UTF-16 bytes are decoded exactly as read. The j >= buffer.Length test
                // makes a file shorter than the preamble count as having none. For example, bytes
                // EF BB BF 66 give c = 3 and decode to "f".
                if (read && encoding == UnicodeEncoding.Utf8)
                {
                    var pre = h.GetPreamble();
                    bool found = true;
                    for (int j = 0; j < pre.Length; j++)
                    {
                        if (j >= buffer.Length || buffer[j] != pre[j])
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                        c = pre.Length;
                }
                // A failed or short read falls through to Failed even though the decoder was
                // chosen.
                return read ? new IOResult<string>(h.GetString(buffer, c, buffer.Length - c)) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// For an existing non-directory, returns its creation time, last write time (both UTC) and
        /// whether it is available (Offline bit clear). A missing file or folder gives
        /// NegativeResult, and an existing directory falls through to Failed.
        /// </summary>
        internal static IOResult<Tuple<DateTime, DateTime, bool>> OpenFile(string path)
        {
            IOResult<Tuple<DateTime, DateTime, bool>> rhggh = IOResult<Tuple<DateTime, DateTime, bool>>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            bool f;
            f = GetFileAttributesExFromApp(path, 0, out var attr);
            if (f)
            {
                var att = (FileAttributes)attr.dwAttributes;
                if (!att.HasFlag(FileAttributes.Directory))
                    return new IOResult<Tuple<DateTime, DateTime, bool>> (new Tuple<DateTime, DateTime, bool>(attr.ftCreationTime.ToUtc(), attr.ftLastWriteTime.ToUtc(), !att.HasFlag(FileAttributes.Offline)));
            }
            else
            {
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<Tuple<DateTime, DateTime, bool>>.NegativeResult;
            }
            // Reached when the path names a directory or the lookup failed with an error other
            // than the not-found codes.
            return rhggh;
        }

        /// <summary>
        /// Directory counterpart of OpenFile with the same tuple layout; an existing regular file
        /// at path gives Failed, and a missing one gives NegativeResult.
        /// </summary>
        internal static IOResult<Tuple<DateTime, DateTime, bool>> OpenDirectory(string path)
        {
            IOResult<Tuple<DateTime, DateTime, bool>> rhggh = IOResult<Tuple<DateTime, DateTime, bool>>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            bool f;
            f = GetFileAttributesExFromApp(path, 0, out var attr);
            if (f)
            {
                var att = (FileAttributes)attr.dwAttributes;
                if (!att.HasFlag(FileAttributes.Directory))
                    return rhggh;
                return new IOResult<Tuple<DateTime, DateTime, bool>>(new Tuple<DateTime, DateTime, bool>(attr.ftCreationTime.ToUtc(), attr.ftLastWriteTime.ToUtc(), !att.HasFlag(FileAttributes.Offline)));
            }
            else
            {
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<Tuple<DateTime, DateTime, bool>>.NegativeResult;
            }
            return rhggh;
        }

        /// <summary>
        /// Creates or opens a file and returns the path actually used, which differs from the
        /// argument only with GenerateUniqueName. The handle is closed at once, so the file exists
        /// afterwards but nothing is kept open.
        /// </summary>
        internal static IOResult<string> CreateFile(string path, CreationCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            try
            {
                CreationDisposition c;
                // ReplaceExisting truncates or creates and OpenIfExists keeps existing content; a
                // selector outside the four cases gives Failed.
                switch (option)
                {
                    case CreationCollisionOption.ReplaceExisting:
                        c = CreationDisposition.CREATE_ALWAYS;
                        break;
                    case CreationCollisionOption.OpenIfExists:
                        c = CreationDisposition.OPEN_ALWAYS;
                        break;
                    case CreationCollisionOption.FailIfExists:
                        // The explicit check turns an existing file into NegativeResult;
                        // CREATE_NEW alone would only make the open fail, which would come back as
                        // Failed.
                        if (FileExists(path))
                            return IOResult<string>.NegativeResult;
                        c = CreationDisposition.CREATE_NEW;
                        break;
                    case CreationCollisionOption.GenerateUniqueName:
                        // A free name is chosen first, and CREATE_NEW then makes the open fail if
                        // that name was taken in the meantime.
                        path = GenUniqueName(path, true);
                        c = CreationDisposition.CREATE_NEW;
                        break;
                    default:
                        return rhggh;
                }
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_ADD_FILE, ShareMode.Exclusive, c, nint.Zero);
                if (f.IsInvalid || f.IsClosed)
                    return rhggh;
                // The returned path is the one the file was opened under, which callers need after
                // GenerateUniqueName.
                return new IOResult<string>(path);
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Ensures a folder exists and returns the path actually used. Missing parents are created
        /// first, each by a recursive call with OpenIfExists, so "c:\Temp\x\y\z" with none of x, y,
        /// z present creates x, then y, then z.
        /// </summary>
        internal static IOResult<string> CreateDirectory(string path, CreationCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (string.IsNullOrEmpty(path))
                return rhggh;
            if (WinAPIFailure(path))
                return rhggh;
            // A parent that cannot be created makes the whole call fail before any option is
            // considered.
            var prnt = Legacy.GetDirectoryName(path);
            if (!DirectoryExists(prnt))
            {
                var rep = CreateDirectory(prnt, CreationCollisionOption.OpenIfExists);
                if (!rep.Processed)
                    return rhggh;
            }
            try
            {
                switch (option)
                {
                    // An existing folder is returned as is, without calling the native create.
                    case CreationCollisionOption.OpenIfExists:
                        if (DirectoryExists(path))
                            return new IOResult<string>(path);
                        break;
                    // The existing tree is deleted first; DeleteDirectory also reports success for
                    // a missing folder, so this works whether or not the target exists.
                    case CreationCollisionOption.ReplaceExisting:
                        if (!DeleteDirectory(path, StorageDeleteOption.PermanentDelete))
                            return rhggh;
                        break;
                    // Picks the first free folder name, which is then created and returned.
                    case CreationCollisionOption.GenerateUniqueName:
                        path = GenUniqueName(path, false);
                        break;
                    case CreationCollisionOption.FailIfExists:
                        if (DirectoryExists(path))
                            return IOResult<string>.NegativeResult;
                        break;
                }
                // Also reached for option values outside the four cases, which go straight to the
                // native create.
                return CreateDirectoryFromApp(path, nint.Zero) ? new IOResult<string>(path) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Deletes a single file; only PermanentDelete is accepted. A file that is already missing
        /// counts as deleted, so callers can clear a destination unconditionally before moving or
        /// copying onto it.
        /// </summary>
        internal static bool DeleteFile(string path, StorageDeleteOption option)
        {
            if (WinAPIFailure(path) || option != StorageDeleteOption.PermanentDelete)
                return false;

            var ret = DeleteFileFromApp(path);
            if (ret)
                return true;
            // Any error other than the two not-found codes, such as a read-only file or one held
            // open elsewhere, gives false.
            var error = Marshal.GetLastWin32Error();
            if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                return true;
            return false;
        }

        /// <summary>
        /// Deletes a folder tree in two passes over its entries: subfolders first, through
        /// recursion, then the files of this level, and finally the now empty folder itself.
        /// Failures are collected in flag while deletion continues, and a folder that does not
        /// exist counts as deleted.
        /// </summary>
        internal static bool DeleteDirectory(string path, StorageDeleteOption option)
        {
            if (WinAPIFailure(path))
                return false;
            if (option != StorageDeleteOption.PermanentDelete)
                return false;
            path = DataStorage.MakeFolderPath(path);
            bool flag = true;
            {
                // Each pass opens its own search, so both enumerations start from the top of the
                // folder.
                var level = GenerateFindStructure(out var flags);
                using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
                var error = Marshal.GetLastWin32Error();
                // Not-found codes are tolerated so a missing folder is not an error; the
                // RemoveDirectory step below then settles the result.
                if (error != 0 && error != 0x02 && error != 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return false;
                if (!hFind.IsInvalid)
                    do
                    {
                        if (IsFolder(ref findData))
                            flag &= DeleteDirectory(path + findData.cName, StorageDeleteOption.PermanentDelete);
                    } while (FindNextFile(hFind, out findData));
            }

            {
                // The second search lists the files left after the subfolders were removed.
                var level = GenerateFindStructure(out var flags);
                using var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags);
                var error = Marshal.GetLastWin32Error();
                if (error != 0 && error != 0x02 && error != 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return false;
                if (!hFind.IsInvalid)
                    do
                    {
                        if (IsFile(ref findData))
                            flag &= DeleteFileFromApp(path + findData.cName);
                    } while (FindNextFile(hFind, out findData));
            }
            // The folder can only be removed once it is empty, so any entry that failed to delete
            // above also makes this step fail.
            var rem = RemoveDirectoryFromApp(path);
            if (!rem)
            {
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    rem = true;
            }
            // True only if every nested deletion, every file deletion and the removal of this
            // folder succeeded.
            flag &= rem;
            return flag;
        }

        /// <summary>
        /// Returns the byte size of a regular file; NegativeResult when no regular file exists at
        /// path, including when path names a folder.
        /// </summary>
        internal static IOResult<long> GetFileSize(string path)
        {
            IOResult<long> rhggh = IOResult<long>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            // Checked before opening so a missing file or a folder gives NegativeResult instead of
            // a failed open.
            if (!FileExists(path))
                return IOResult<long>.NegativeResult;
            try
            {
                using var f = CreateFile2FromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_READ, CreationDisposition.OPEN_EXISTING, nint.Zero);
                if (f.IsInvalid || f.IsClosed)
                    return rhggh;
                bool read;
                read = GetFileSizeEx(f, out var i);
                return read ? new IOResult<long>(i) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Sums the byte sizes of all files under path recursively, subfolders first and then
        /// files. Any entry that fails or comes back negative turns the whole result into Failed,
        /// though the sum is still accumulated. Empty folders add 0.
        /// </summary>
        internal static IOResult<long> GetDirectorySize(string path)
        {
            IOResult<long> rhggh = IOResult<long>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            if (!DirectoryExists(path))
                return IOResult<long>.NegativeResult;
            path = DataStorage.MakeFolderPath(path);
            bool flag = true;
            long ermm = 0;
            var level = GenerateFindStructure(out var flags);
            using (var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags))
            {
                if (Marshal.GetLastWin32Error() != 0)
                    return rhggh;
                if (!hFind.IsInvalid)
                    do
                    {
                        if (IsFolder(ref findData))
                        {
                            // The recursive call applies the same rules, so one unreadable file
                            // anywhere below makes the top-level result Failed.
                            var rest = GetDirectorySize(path + findData.cName);
                            flag &= rest.Processed;
                            flag &= !rest.IsNegative;
                            ermm += rest.Result;
                        }
                    } while (FindNextFile(hFind, out findData));
            }

            level = GenerateFindStructure(out flags);
            using (var hFind = FindFirstFileExFromApp(path + "*", level, out var findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, nint.Zero, flags))
            {
                if (Marshal.GetLastWin32Error() != 0)
                    return rhggh;
                if (!hFind.IsInvalid)
                    do
                    {
                        if (IsFile(ref findData))
                        {
                            // Each file is measured by opening it through GetFileSize, so a file
                            // held open without read sharing fails the total.
                            var rest = GetFileSize(path + findData.cName);
                            flag &= rest.Processed;
                            flag &= !rest.IsNegative;
                            ermm += rest.Result;
                        }
                    } while (FindNextFile(hFind, out findData));
            }

            // ermm is the plain sum of file lengths, not of the space they occupy on disk.
            return flag ? new IOResult<long>(ermm) : rhggh;
        }

        /// <summary>
        /// Moves a file, replacing any existing destination: the destination is deleted first, and
        /// if that deletion fails the move is not attempted.
        /// </summary>
        internal static bool MoveFile(string from, string to)
        {
            if (WinAPIFailure(from) || WinAPIFailure(to))
                return false;
            bool flag = true;
            flag &= DeleteFile(to, StorageDeleteOption.PermanentDelete);
            return flag && MoveFileFromApp(from, to);
        }

        /// <summary>
        /// Moves a folder onto to after deleting any existing tree there; a failed deletion stops
        /// before the move.
        /// </summary>
        internal static bool MoveDirectory(string from, string to)
        {
            if (WinAPIFailure(from) || WinAPIFailure(to))
                return false;
            bool flag = true;
            flag &= DeleteDirectory(to, StorageDeleteOption.PermanentDelete);
            return flag && MoveFileFromApp(from, to);
        }

        /// <summary>
        /// Renames path to path plus Constants.BAK_EXTENSION after deleting any earlier backup; a
        /// missing source file also counts as success, so backing up a file that does not exist yet
        /// is harmless.
        /// </summary>
        internal static bool BackupFile(string path)
        {
            if (WinAPIFailure(path))
                return false;
            bool flag = true;
            flag &= DeleteFile(path + Constants.BAK_EXTENSION, StorageDeleteOption.PermanentDelete);
            if (!flag)
                return false;
            if (MoveFileFromApp(path, path + Constants.BAK_EXTENSION))
                return true;
            var error = Marshal.GetLastWin32Error();
            if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                return true;
            return false;
        }

        /// <summary>
        /// Screens both paths, turns the include and exclude pattern strings into regex arrays
        /// through Legacy.SplitIntoRegexes, and hands them to FilteredCopyImpl.
        /// </summary>
        internal static bool FilteredCopy(string src, string dst, string include, string exclude)
        {
            if (WinAPIFailure(src) || WinAPIFailure(dst))
                return false;
            return FilteredCopyImpl(src, dst, Legacy.SplitIntoRegexes(include), Legacy.SplitIntoRegexes(exclude));
        }

        /// <summary>
        /// Same front end as FilteredCopy, dispatching to FilteredMoveImpl.
        /// </summary>
        internal static bool FilteredMove(string src, string dst, string include, string exclude)
        {
            if (WinAPIFailure(src) || WinAPIFailure(dst))
                return false;
            return FilteredMoveImpl(src, dst, Legacy.SplitIntoRegexes(include), Legacy.SplitIntoRegexes(exclude));
        }

        /// <summary>
        /// Copies one file and returns the destination path actually written. NegativeResult when
        /// the source is not a regular file or when the collision rule forbids the target; Failed
        /// for rejected paths or a failed native copy.
        /// </summary>
        internal static IOResult<string> CopyFile(string src, string dst, NameCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(src))
                return rhggh;
            if (WinAPIFailure(dst))
                return rhggh;
            if (!FileExists(src))
                return IOResult<string>.NegativeResult;
            try
            {
                bool ov;
                switch (option)
                {
                    // A read-only target is reported as NegativeResult; otherwise bFailIfExists
                    // false lets the native copy overwrite.
                    case NameCollisionOption.ReplaceExisting:
                        if (FileExistsAndReadonly(dst))
                            return IOResult<string>.NegativeResult;
                        ov = false;
                        break;
                    // The pre-check gives NegativeResult for an existing target, and bFailIfExists
                    // true makes the copy fail if the target appears in the meantime.
                    case NameCollisionOption.FailIfExists:
                        if (FileExists(dst))
                            return IOResult<string>.NegativeResult;
                        ov = true;
                        break;
                    // The copy goes to a newly chosen free name, with bFailIfExists true so an
                    // existing file of that name is never overwritten.
                    case NameCollisionOption.GenerateUniqueName:
                        dst = GenUniqueName(dst, true);
                        ov = true;
                        break;
                    default:
                        return rhggh;
                }
                var c = CopyFileFromApp(src, dst, ov);
                return c ? new IOResult<string>(dst) : rhggh ;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Moves one file under the same collision rules as CopyFile and returns the destination
        /// path used; NegativeResult when the source is not a regular file or the target exists
        /// under FailIfExists.
        /// </summary>
        internal static IOResult<string> MoveFile2(string src, string dst, NameCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(src))
                return rhggh;
            if (WinAPIFailure(dst))
                return rhggh;
            if (!FileExists(src))
                return IOResult<string>.NegativeResult;
            try
            {
                switch (option)
                {
                    // The existing target is deleted first, which DeleteFile also accepts when
                    // none exists; a failed deletion, such as a read-only target, gives Failed.
                    case NameCollisionOption.ReplaceExisting:
                        if (!DeleteFile(dst, StorageDeleteOption.PermanentDelete))
                            return rhggh;
                        break;
                    case NameCollisionOption.FailIfExists:
                        if (FileExists(dst))
                            return IOResult<string>.NegativeResult;
                        break;
                    case NameCollisionOption.GenerateUniqueName:
                        dst = GenUniqueName(dst, true);
                        break;
                }
                var c = MoveFileFromApp(src, dst);
                return c ? new IOResult<string>(dst) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Copies a folder tree and returns the destination path used. ReplaceExisting merges into
        /// an existing target and overwrites files; FailIfExists gives NegativeResult when the
        /// target exists; GenerateUniqueName copies into a free name. A read-only file in the way
        /// of an overwrite gives NegativeResult.
        /// </summary>
        internal static IOResult<string> CopyDirectory(string src, string dst, NameCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(src))
                return rhggh;
            if (WinAPIFailure(dst))
                return rhggh;
            if (!DirectoryExists(src))
                return IOResult<string>.NegativeResult;
            try
            {
                // Defaults fit FailIfExists and GenerateUniqueName: the destination folder must be
                // newly created and existing files are not overwritten.
                bool overwrite = false;
                CreationCollisionOption dirOption = CreationCollisionOption.FailIfExists;
                switch (option)
                {
                    // OpenIfExists keeps the existing target folder, so files already there that
                    // the source lacks remain after the copy.
                    case NameCollisionOption.ReplaceExisting:
                        overwrite = true;
                        dirOption = CreationCollisionOption.OpenIfExists;
                        break;
                    case NameCollisionOption.FailIfExists:
                        if (DirectoryExists(dst))
                            return IOResult<string>.NegativeResult;
                        break;
                    // The free name comes from GenUniqueName in folder mode and is then created
                    // with FailIfExists.
                    case NameCollisionOption.GenerateUniqueName:
                        dst = GenUniqueName(dst, false);
                        break;
                }
                if (!CreateDirectory(dst, dirOption).Processed)
                    return rhggh;
                // Only runs once the destination folder exists; a negative inner result, from a
                // read-only target file, is reported as NegativeResult.
                var v = CopyDirectoryImpl(src, dst, overwrite);
                if (!v.Processed)
                    return rhggh;
                return v.IsNegative ? IOResult<string>.NegativeResult : (new IOResult<string>(dst));
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Moves a folder and returns the destination path used, with ReplaceExisting deleting the
        /// target tree first, FailIfExists giving NegativeResult on an existing target, and
        /// GenerateUniqueName choosing a free name.
        /// </summary>
        internal static IOResult<string> MoveDirectory2(string src, string dst, NameCollisionOption option)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(src))
                return rhggh;
            if (WinAPIFailure(dst))
                return rhggh;
            if (!DirectoryExists(src))
                return IOResult<string>.NegativeResult;
            try
            {
                switch (option)
                {
                    case NameCollisionOption.ReplaceExisting:
                        if (!DeleteDirectory(dst, StorageDeleteOption.PermanentDelete))
                            return rhggh;
                        break;
                    case NameCollisionOption.FailIfExists:
                        if (DirectoryExists(dst))
                            return IOResult<string>.NegativeResult;
                        break;
                    case NameCollisionOption.GenerateUniqueName:
                        dst = GenUniqueName(dst, false);
                        break;
                }
                // The rename moves the whole folder in one native call, so the source and
                // destination must be on the same volume.
                var c = MoveFileFromApp(src, dst);
                return c ? new IOResult<string>(dst) : rhggh;
            }
            catch
            {
                return rhggh;
            }
        }

        /// <summary>
        /// Builds a zip of the tree under src entirely in memory and writes it to dst in one
        /// WriteBinaryFile call. Every folder becomes an entry ending in "/", even when all its
        /// files are filtered out; files are named by their relative path. Any failure, including
        /// an exception, returns false.
        /// </summary>
        internal static bool Zip(string src, string dst, string include = null, string exclude = null)
        {
            try
            {
                var o = ListAllFiles(src);
                if (!o.Success)
                    return false;
                var d = ListAllDirectories(src);
                if (!d.Success)
                    return false;
                var regs_inc = Legacy.SplitIntoRegexes(include);
                var regs_exc = Legacy.SplitIntoRegexes(exclude);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(memoryStream, ZipArchiveMode.Create))
                    {
                        // Folder entries come first, so an empty folder still appears in the
                        // archive.
                        foreach (var folder in d.Objects)
                            zip.CreateEntry(folder.Object + "/");
                        foreach (var file in o.Objects)
                        {
                            // Filters apply to the bare file name, not the relative path, so a
                            // pattern cannot select by folder.
                            var name = Path.GetFileName(file.Object);
                            if (regs_inc.Length > 0 && regs_inc.All(ext => !ext.IsMatch(name)))
                                continue;
                            if (regs_exc.Length > 0 && regs_exc.Any(ext => ext.IsMatch(name)))
                                continue;
                            // Each file is read whole into memory and written into its entry; a
                            // file that cannot be read aborts the archive and nothing is written
                            // to dst.
                            using (BinaryWriter writer = new BinaryWriter(zip.CreateEntry(file.Object).Open()))
                            {
                                var binRead = ReadBinaryFile(Path.Combine(src, file.Object));
                                if (!binRead.Processed || binRead.IsNegative)
                                    return false;
                                writer.Write(binRead.Result);
                            }
                        }
                    }
                    // Runs only after the ZipArchive has been disposed, because disposal writes
                    // the archive's closing directory into the stream; reading the bytes earlier
                    // would give an incomplete zip.
                    if (!WriteBinaryFile(dst, memoryStream.ToArray()))
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts the zip at src into dst: the archive is read whole into memory, each entry's
        /// folder is created as needed, and each file is written with WriteBinaryFile, overwriting
        /// existing ones. An entry that would land outside dst aborts the extraction, and entries
        /// already written stay.
        /// </summary>
        internal static bool Unzip(string src, string dst)
        {
            try
            {
                var binRead = ReadBinaryFile(src);
                if (!binRead.Processed || binRead.IsNegative)
                    return false;
                using (MemoryStream memoryStream = new MemoryStream(binRead.Result))
                {
                    using (ZipArchive zip = new ZipArchive(memoryStream, ZipArchiveMode.Read))
                    {
                        // The resolved destination always ends with a separator, which
                        // StaysInsideFolder needs for its prefix test.
                        var root = Path.GetFullPath(dst);
                        if (!Path.EndsInDirectorySeparator(root))
                            root += Path.DirectorySeparatorChar;
                        foreach (var entry in zip.Entries)
                        {
                            var name = entry.FullName;
                            // Entries such as "..\x" or absolute names resolve outside root and
                            // stop the whole extraction with false.
                            if (!StaysInsideFolder(root, dst, name))
                                return false;
                            var p = Legacy.GetDirectoryName(name);
                            var n = Legacy.GetFileName(name);
                            string path;
                            // An entry without a folder part makes p empty, and Path.Combine then
                            // yields dst itself.
                            var r = CreateDirectory(Path.Combine(dst, p), CreationCollisionOption.OpenIfExists);
                            if (!r.Processed)
                                return false;
                            path = r.Result;
                            // Entries naming only a folder, ending in "/", have an empty file
                            // name; their folder has been created and no file is written.
                            if (!string.IsNullOrEmpty(n))
                            {
                                using (BinaryReader reader = new BinaryReader(entry.Open()))
                                {
                                    // Reads exactly the uncompressed length recorded for the
                                    // entry; the cast to int limits a single entry to int range.
                                    if (!WriteBinaryFile(Path.Combine(path, n), reader.ReadBytes((int)entry.Length)))
                                        return false;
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
        /// Reports, for each path in order, whether anything exists there, file or folder alike. If
        /// any path is rejected up front, or any lookup fails with an error other than the
        /// not-found codes, the whole call returns Failed instead of a partial array.
        /// </summary>
        internal static IOResult<bool[]> CheckFSObjects(string[] paths)
        {
            IOResult<bool[]> rhggh = IOResult<bool[]>.Failed;
            // All paths are screened before any lookup, so one bad path fails the call without
            // touching the file system.
            if (paths.Any(WinAPIFailure))
                return rhggh;
            bool[] array = new bool[paths.Length];
            for(int i = 0; i < paths.Length; i++)
            {
                var path = paths[i];
                // A successful lookup means true for that slot; not-found codes leave it false and
                // move on to the next path.
                var exists = GetFileAttributesExFromApp(path, 0, out var attr);
                if (!exists)
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                        array[i] = false;
                    else
                        return rhggh;
                    continue;
                }
                array[i] = true;
            }
            return new IOResult<bool[]>(array);
        }

        /// <summary>
        /// Single-path form of CheckFSObjects: a value of true when anything exists at path,
        /// NegativeResult for the not-found codes, Failed for other errors.
        /// </summary>
        internal static IOResult<bool> CheckFSObject(string path)
        {
            IOResult<bool> rhggh = IOResult<bool>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            var exists = GetFileAttributesExFromApp(path, 0, out var attr);
            if (!exists)
            {
                var error = Marshal.GetLastWin32Error();
                if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                    return IOResult<bool>.NegativeResult;
                return rhggh;
            }
            return new IOResult<bool>(true);
        }

        /// <summary>
        /// Returns the path the system reports for an open handle to path, which gives the name as
        /// stored on disk, such as its actual letter case. NegativeResult when the file or folder
        /// is missing, Failed for other errors or a path longer than the retry limit.
        /// </summary>
        internal static IOResult<string> GetActualName(string path)
        {
            IOResult<string> rhggh = IOResult<string>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            // Opened with flags 0, so this handle can be obtained for files; opening a directory
            // this way fails, and folders end up as Failed.
            using var handle = CreateFileFromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_READ, nint.Zero, CreationDisposition.OPEN_EXISTING, 0, nint.Zero);
            var error = Marshal.GetLastWin32Error();
            if (error == 0x02 || error == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                return IOResult<string>.NegativeResult;
            if (handle.IsInvalid || handle.IsClosed)
                return rhggh;
            // Starting buffer size in characters, grown in steps of 100 until the path fits or the
            // size passes 32000.
            int size = 255;
            StringBuilder stringBuilder = new StringBuilder(size);
            uint result;
            while (true)
            {
                if (size > 32000)
                    return rhggh;
                // A zero return is an error; otherwise the value is the length written, or the
                // buffer size needed when the buffer was too small.
                result = GetFinalPathNameByHandle(handle, stringBuilder, (uint)stringBuilder.Capacity, 0);
                if (result == 0)
                {
                    var error1 = Marshal.GetLastWin32Error();
                    if (error1 == 0x02 || error1 == 0x03)//FILE_NOT_FOUND | ERROR_PATH_NOT_FOUND
                        return IOResult<string>.NegativeResult;
                    return rhggh;
                }
                // A result that fits is the string length; for example, a 300-character path
                // returns 301 (the needed size) against 255, the size grows to 355, and the next
                // call returns 300 and ends the loop.
                if (result <= size)
                    break;
                size += 100;
                stringBuilder.EnsureCapacity(size);
            }
            int ia = (int)result;
            // Only the characters reported by the last call are taken from the builder.
            return new IOResult<string>(stringBuilder.ToString(0, ia));
        }

        /// <summary>
        /// Opens a folder handle for ReadDirectoryChanges with read, write and delete sharing, so
        /// other processes can keep changing the folder while it is watched. The caller owns the
        /// returned handle and must dispose it; a rejected path gives null.
        /// </summary>
        internal static SafeFileHandle OpenFolderForWatching(string path)
        {
            if (WinAPIFailure(path))
                return null;
            return CreateFileFromApp(path, DesiredAccess.FILE_LIST_DIRECTORY, ShareMode.FILE_SHARE_DELETE | ShareMode.FILE_SHARE_READ | ShareMode.FILE_SHARE_WRITE, nint.Zero, CreationDisposition.OPEN_EXISTING, 33554560U, nint.Zero);
        }

        /// <summary>
        /// Waits synchronously for changes in the folder behind p and writes change records into
        /// the caller's buffer, which must stay valid for length bytes during the call. The
        /// NotifyFilters value is passed straight through as the native filter mask, and bytes
        /// receives the number of bytes written.
        /// </summary>
        internal static bool WatchFolder(SafeFileHandle p, nint buffer, int length, bool recursive, NotifyFilters filter, out uint bytes)
        {
            var f = ReadDirectoryChanges(p, buffer, (uint)length, recursive, filter, out bytes, nint.Zero, nint.Zero);
            return f;
        }

        /// <summary>
        /// Returns the raw attribute bits for a file or folder; unlike CheckFSObject, a missing
        /// path gives Failed rather than NegativeResult.
        /// </summary>
        internal static IOResult<FileAttributes> GetFileAttributes(string path)
        {
            IOResult<FileAttributes> rhggh = IOResult<FileAttributes>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            var exists = GetFileAttributesExFromApp(path, 0, out var attr);
            if (!exists)
                return rhggh;
            return new IOResult<FileAttributes>((FileAttributes)attr.dwAttributes);
        }

        /// <summary>
        /// Screens the path and then registers the watch with the shared IOWatchersControl
        /// instance, which owns all watch state; the methods below address that state only by id.
        /// </summary>
        internal static IOResult<Tuple<FileEntryChange[],bool>> AddIOWatch(string path, string exts, bool recursive, string id, string content, bool fullDifference)
        {
            IOResult<Tuple<FileEntryChange[], bool>> rhggh = IOResult<Tuple<FileEntryChange[], bool>>.Failed;
            if (WinAPIFailure(path))
                return rhggh;
            return IOWatchersControl.Instance.AddIOWatch(path, exts, recursive, id, content, fullDifference);
        }

        /// <summary>
        /// Passes straight to the shared watcher registry; the id is not checked here.
        /// </summary>
        internal static bool RemoveIOWatch(string id)
        {
            return IOWatchersControl.Instance.RemoveIOWatch(id);
        }

        /// <summary>
        /// Returns whatever changes the registry reports for this watch id.
        /// </summary>
        internal static IOResult<FileEntryChange[]> SyncIOWatcher(string id)
        {
            return IOWatchersControl.Instance.SyncIOWatcher(id);
        }

        /// <summary>
        /// Passes straight to the shared watcher registry by id.
        /// </summary>
        internal static bool PauseIOWatch(string id)
        {
            return IOWatchersControl.Instance.PauseIOWatch(id);
        }

        /// <summary>
        /// Resumes through the shared registry, which returns the changes it reports for the watch.
        /// </summary>
        internal static IOResult<FileEntryChange[]> ResumeIOWatch(string id)
        {
            return IOWatchersControl.Instance.ResumeIOWatch(id);
        }
    }
}
