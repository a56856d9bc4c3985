/*
 * Connects the abstract watcher to a FileSystemWatcher on Path and uses FileInfo and DirectoryInfo
 * for scans and per-file data. Each watcher event either just signals a debounced full rescan,
 * when FullDifference is set, or passes the affected full path to the incremental handler.
 * Payloads are the raw change arrays, and because IsInProcess returns true, delivered paths stay
 * full and lowercased.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Dental.Utils.Core.IO
{
    internal class RawIOWatcherImpl : RawIOWatcher<FileEntryChange[]>
    {
        #region State
        private FileSystemWatcher _watcher;
        #endregion

        #region State Implementation
        protected override FileEntryChange[] PackChanges(FileEntryChange[] changes) => changes;
        #endregion

        #region Constructor
        public RawIOWatcherImpl(string path, string exts, bool recursive, string id, Action<string, FileEntryChange[]> callback, string content = null, bool fullDifference = false)
            : base(path, exts, recursive, id, callback, content, fullDifference)
        {}

        /// <summary>
        /// A file counts as available when it lacks the Offline attribute; both times are taken in
        /// UTC.
        /// </summary>
        private FileEntry GenerateNewEntry(FileInfo fi) => new(
            fi.FullName,
            fi.CreationTimeUtc,
            fi.LastWriteTimeUtc,
            !fi.Attributes.HasFlag(FileAttributes.Offline));
        #endregion

        #region Events
        /// <summary>
        /// Called from the base constructor before this class's constructor body, so it uses only
        /// Path and Recursive. It watches file names, directory names, writes and creation times,
        /// including subdirectories when recursive.
        /// </summary>
        protected override void SetWatcherUp()
        {
            _watcher = new FileSystemWatcher(Path)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                IncludeSubdirectories = Recursive
            };

            _watcher.Created += WatcherOnCreated;
            _watcher.Deleted += WatcherOnDeleted;
            _watcher.Renamed += WatcherOnRenamed;
            _watcher.Changed += WatcherOnChanged;

            _watcher.EnableRaisingEvents = true;
        }

        protected override void TearWatcherDown()
        {
            // Events stop before the handlers are detached and the watcher is disposed.
            _watcher.EnableRaisingEvents = false;

            _watcher.Created -= WatcherOnCreated;
            _watcher.Deleted -= WatcherOnDeleted;
            _watcher.Renamed -= WatcherOnRenamed;
            _watcher.Changed -= WatcherOnChanged;

            _watcher.Dispose();
        }

        private void WatcherOnCreated(object a, FileSystemEventArgs e)
        {
            // In full-difference mode the event's details are ignored, and the rescan after the
            // debounce finds the change.
            if (FullDifference)
            {
                SignalChanges();
                return;
            }
            OnCreated(e.FullPath);
        }

        protected void WatcherOnDeleted(object a, FileSystemEventArgs e)
        {
            if (FullDifference)
            {
                SignalChanges();
                return;
            }
            OnDeleted(e.FullPath);
        }

        protected void WatcherOnRenamed(object a, RenamedEventArgs e)
        {
            if (FullDifference)
            {
                SignalChanges();
                return;
            }
            OnRenamed(e.OldFullPath, e.FullPath);
        }

        protected void WatcherOnChanged(object a, FileSystemEventArgs e)
        {
            if (FullDifference)
            {
                SignalChanges();
                return;
            }
            OnChanged(e.FullPath);
        }
        #endregion

        #region Hooks
        protected override bool IsInProcess() => true;

        /// <summary>
        /// Lists files only, not directories, searching every level when recursive.
        /// </summary>
        protected override List<FileEntry> GetFiles(string path, bool recursive)
        {
            var di = new DirectoryInfo(path);
            return di.GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(GenerateNewEntry).ToList();
        }

        /// <summary>
        /// File.GetAttributes throws when the path no longer exists; the base handlers catch that.
        /// </summary>
        protected override bool IsDirectory(string path) => File.GetAttributes(path).HasFlag(FileAttributes.Directory);

        protected override Tuple<DateTime, DateTime, bool> GetData(string path)
        {
            var fi = new FileInfo(path);
            return new Tuple<DateTime, DateTime, bool>(fi.CreationTimeUtc, fi.LastWriteTimeUtc, (!fi.Attributes.HasFlag(FileAttributes.Offline)));
        }
        #endregion
    }
}
