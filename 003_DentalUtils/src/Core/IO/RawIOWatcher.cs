/*
 * Keeps an in-memory snapshot of the files under a directory, keyed by lowercased path, and turns
 * filesystem events into a queue of Added, Changed and Removed records. A derived class supplies
 * the filesystem hooks and calls OnCreated, OnDeleted, OnRenamed or OnChanged, which update State,
 * enqueue changes and call SignalChanges. SignalChanges debounces bursts: only the last signal
 * within one second drains the queue, merges repeated changes to the same path and passes them,
 * packed into T, to the callback. A snapshot saved as JSON can seed State in the constructor, so
 * the first scan reports what changed since then. While paused, nothing is delivered and the queue
 * keeps growing until Resume or GetChanges drains it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Newtonsoft.Json;

#pragma warning disable CA1416

namespace Dental.Utils.Core.IO
{
    internal abstract class RawIOWatcher<T> : IDisposable
    {
        #region Delays
        /// <summary>
        /// Debounce window in seconds: SignalChanges waits this long, and only the last signal of a
        /// burst delivers.
        /// </summary>
        private const float IOEventDelay = 1f;
        #endregion

        #region Constants
        protected const StringComparison ExtensionComparison = StringComparison.OrdinalIgnoreCase;
        protected const char DirectorySeparatorChar = '\\';
        #endregion

        #region Backing Fields
        /// <summary>
        /// Extension filter built from the semicolon-separated list; when it is empty, every file
        /// is kept.
        /// </summary>
        private readonly string[] _exts;
        private readonly Action<string, T> _callback;
        private readonly string _id;

        /// <summary>
        /// Counts signals whose delay has not yet elapsed; the signal that brings it to zero
        /// delivers the batch. Example: signals at 0 s, 0.3 s and 0.6 s raise it to 3, the delayed
        /// tasks lower it to 2, 1 and 0 at 1.0, 1.3 and 1.6 s, so only the third delivers.
        /// </summary>
        private int _callID;
        protected readonly bool Recursive;
        protected readonly string Path;
        /// <summary>
        /// When true, each delivery first runs a full rescan through ComputeDifference.
        /// </summary>
        protected readonly bool FullDifference;
        #endregion

        #region Abstraction (Layer)
        protected abstract void SetWatcherUp();
        protected abstract void TearWatcherDown();

        protected abstract bool IsInProcess();
        protected abstract List<FileEntry> GetFiles(string path, bool recursive);
        protected abstract bool IsDirectory(string path);

        /// <summary>
        /// Returns creation time, modification time and availability for a path, in the order
        /// FileEntry's constructor takes them.
        /// </summary>
        protected abstract Tuple<DateTime, DateTime, bool> GetData(string path);
        #endregion

        #region Abstraction (State)
        /// <summary>
        /// Holds 1 while paused and 0 otherwise; it is read and written only through Interlocked,
        /// because Pause, Resume and the background delivery task all use it.
        /// </summary>
        private int _paused;

        protected abstract T PackChanges(FileEntryChange[] changes);
        #endregion

        #region Utilities
        /// <summary>
        /// Splits on ';' and drops empty pieces, so "jpg;;png" gives two entries and null or ""
        /// gives none.
        /// </summary>
        private static string[] SplitIntoExtensions(string exts)
        {
            return string.IsNullOrEmpty(exts) ?
                [] :
                exts.Split(';', StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// SetWatcherUp runs here, before the derived constructor body and before State is seeded,
        /// so overrides may rely only on fields assigned above it.
        /// </summary>
        protected RawIOWatcher(string path, string exts, bool recursive, string id, Action<string, T> callback, string content = null, bool fullDifference = false)
        {
            Path = path;
            _exts = SplitIntoExtensions(exts);
            _callback = callback;
            _id = id;

            Recursive = recursive;
            FullDifference = fullDifference;

            SetWatcherUp();

            if (!string.IsNullOrEmpty(content))
            {
                // content is a JSON array of FileEntry, a previously saved snapshot.
                var files = JsonConvert.DeserializeObject<FileEntry[]>(content);

                var prefix = Prefix;
                // hasPrefix is true when the prefix is empty, so Expand runs only when there is a
                // non-empty prefix.
                var hasPrefix = string.IsNullOrEmpty(prefix);

                foreach (var f in files)
                {
                    if (!hasPrefix) f.Expand(prefix);
                    // If the snapshot lists a path twice, TryAdd keeps the first entry.
                    State.TryAdd(f.Path.ToLower(), f);
                }
            }

            // Reconciles the seeded snapshot with the disk, so the queue starts with what differs
            // from the snapshot.
            ComputeDifference();
        }
        #endregion

        #region State Backing Fields
        private readonly ConcurrentQueue<FileEntryChange> _changes = new();
        #endregion

        #region State
        /// <summary>
        /// Tracked files keyed by lowercased full path; it is concurrent because event handlers,
        /// the delayed delivery task and public calls may use it at the same time.
        /// </summary>
        protected readonly ConcurrentDictionary<string, FileEntry> State = new();
        protected FileEntry GenerateNewEntry(string path)
        {
            var d = GetData(path);
            return new FileEntry(path, d.Item1, d.Item2, d.Item3);
        }

        /// <summary>
        /// With no filter nothing is ignored. Otherwise a file with no extension is ignored,
        /// because the split removes empty entries, and a file with an extension is kept only if
        /// its path ends with some entry, ignoring case. Example: the filter "jpg;.png" keeps
        /// "a.JPG" and "b.png" and ignores "c.txt" and "readme".
        /// </summary>
        private bool IgnoreFile(string path)
        {
            var ext = System.IO.Path.GetExtension(path);

            return (_exts.Length != 0) && (string.IsNullOrEmpty(ext) ||
                                           _exts.All(ext => string.IsNullOrEmpty(ext) || (!path.EndsWith(ext, ExtensionComparison)))) && ((!string.IsNullOrEmpty(ext)) ||
                                                                                                                                          _exts.All(ext => (!string.IsNullOrEmpty(ext))));
        }
        #endregion

        #region Prefixing
        private string Prefix
        {
            get
            {
                if (!RequiresPrefixing) return string.Empty;

                var prefix = Path;
                // Adds a trailing backslash so that stripping "c:\data" from "c:\data\sub\a.jpg"
                // leaves "sub\a.jpg" rather than "\sub\a.jpg".
                if (prefix.Length > 0 && prefix[^1] != DirectorySeparatorChar) prefix += DirectorySeparatorChar.ToString();
                return prefix;
            }
        }
        #endregion

        #region IO Event Logic
        /// <summary>
        /// Returns false when the key was not tracked, so callers signal only on a real removal;
        /// the queued record carries the last known entry.
        /// </summary>
        protected bool IsDeleted(string key)
        {
            if (!State.TryRemove(key, out var fe)) return false;

            _changes.Enqueue(new(EFileChange.Removed, fe));

            return true;
        }

        /// <summary>
        /// Inserts fe if the key is new, then has InSync compare fe with the stored entry; the
        /// stored entry, not fe, is queued, and a NoChange result queues nothing.
        /// </summary>
        protected bool IsAddedOrUpdated(string key, FileEntry fe)
        {
            var actualEntry = State.GetOrAdd(key, fe);
            var change = fe.InSync(actualEntry);

            if (change == EFileChange.NoChange) return false;

            _changes.Enqueue(new(change, actualEntry));

            return true;
        }

        /// <summary>
        /// Re-reads the file's current times and availability and compares them with the stored
        /// entry.
        /// </summary>
        protected bool IsUpdated(FileEntry fe)
        {
            var data = GetData(fe.Path);
            var change = fe.InSync(data);

            if (change == EFileChange.NoChange) return false;

            _changes.Enqueue(new(change, fe));

            return true;
        }
        #endregion

        #region Difference Calculation
        /// <summary>
        /// Every State key missing from the scan is treated as deleted. Keys are compared
        /// lowercased, so a difference in case alone does not count as a delete plus an add.
        /// </summary>
        private void ComputeDifference()
        {
            var hs = new HashSet<string>();

            foreach (var f in GetFiles(Path, Recursive))
            {
                var path = f.Path;
                if (IgnoreFile(path)) continue;

                var key = path.ToLower();
                hs.Add(key);
                IsAddedOrUpdated(key, f);
            }

            foreach (var kvp in State)
                if (!hs.Contains(kvp.Key)) IsDeleted(kvp.Key);
        }
        #endregion

        #region Information Dispatching
        protected void SignalChanges()
        {
            // The signal is dropped while paused, but its changes stay queued for Resume or
            // GetChanges.
            if (Interlocked.Add(ref _paused, 0) != 0) return;

            Interlocked.Increment(ref _callID);

            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(IOEventDelay));

                if (Interlocked.Decrement(ref _callID) == 0)
                {
                    // In full-difference mode the event handlers only signal, so this rescan is
                    // what fills the queue.
                    if (FullDifference) ComputeDifference();

                    var changes = GetRawChanges();
                    // When the queue merges to nothing, for example a file added and then removed
                    // within the window, the callback is skipped.
                    if (changes.Length == 0) return;

                    _callback?.Invoke(_id, PackChanges(changes));
                }
            });
        }

        /// <summary>
        /// Drains the queue whether or not the watcher is paused.
        /// </summary>
        public T GetChanges() => PackChanges(GetRawChanges());

        public T GetDifferences()
        {
            // Unlike GetChanges, this returns an empty payload while paused and leaves the queue
            // untouched.
            var toReturn = Interlocked.Add(ref _paused, 0) == 0;
            if (toReturn && FullDifference) ComputeDifference();

            return toReturn ? GetChanges() : GetEmptyChanges();
        }

        private T GetEmptyChanges() => PackChanges([]);

        private readonly object _changeLock = new();
        /// <summary>
        /// The lock keeps two drains from splitting one path's records between them; records are
        /// merged per lowercased path, and the latest times are kept.
        /// </summary>
        private FileEntryChange[] GetRawChanges()
        {
            lock (_changeLock)
            {
                var fdic = new Dictionary<string, Tuple<DateTime, DateTime, bool, EFileChange>>();

                while (_changes.TryDequeue(out var change))
                {
                    var key = change.Path.ToLower();
                    // p is the earlier record for this path; change is the later one.
                    var p = fdic.ContainsKey(key) ? fdic[key] : null;

                    if (p == null) fdic.Add(key, new Tuple<DateTime, DateTime, bool, EFileChange>(change.CreationTime, change.ModificationTime, change.IsAvailable, change.ChangeType));
                    else if (change.ChangeType == p.Item4)
                    {
                        // A repeat of the same kind replaces the earlier record, so the newest
                        // times win.
                        fdic.Remove(key);
                        fdic.Add(key, new Tuple<DateTime, DateTime, bool, EFileChange>(change.CreationTime, change.ModificationTime, change.IsAvailable, change.ChangeType));
                    }
                    else
                    {
                        // Merging differing kinds, earlier then later: Added then Changed stays
                        // Added, Added then Removed vanishes, Changed then Removed becomes
                        // Removed, and Removed then Added, Removed then Changed or Changed then
                        // Added become Changed.
                        var result = EFileChange.NoChange;

                        fdic.Remove(key);

                        switch (change.ChangeType)
                        {
                            case EFileChange.Added:
                                switch (p.Item4)
                                {
                                    case EFileChange.Changed: result = EFileChange.Changed; break;
                                    case EFileChange.Removed: result = EFileChange.Changed; break;
                                    default: break;
                                }
                                break;
                            case EFileChange.Removed:
                                switch (p.Item4)
                                {
                                    case EFileChange.Added: result = EFileChange.NoChange; break;
                                    case EFileChange.Changed: result = EFileChange.Removed; break;
                                    default: break;
                                }
                                break;
                            case EFileChange.Changed:
                                switch (p.Item4)
                                {
                                    case EFileChange.Added: result = EFileChange.Added; break;
                                    case EFileChange.Removed: result = EFileChange.Changed; break;
                                    default: break;
                                }
                                break;
                        }

                        if (result != EFileChange.NoChange) fdic.Add(key, new Tuple<DateTime, DateTime, bool, EFileChange>(change.CreationTime, change.ModificationTime, change.IsAvailable, result));
                    }
                }

                // Paths are emitted lowercased. When there is a prefix and IsInProcess is false,
                // every occurrence of the prefix is cut out, giving paths relative to the watched
                // directory.
                var prefix = Prefix.ToLower();
                return string.IsNullOrEmpty(prefix) || IsInProcess() ?
                    fdic.Select(p => new FileEntryChange(p.Value.Item4, p.Key, p.Value.Item1, p.Value.Item2, p.Value.Item3)).ToArray() :
                    fdic.Select(p => new FileEntryChange(p.Value.Item4, p.Key.Replace(prefix, string.Empty), p.Value.Item1, p.Value.Item2, p.Value.Item3)).ToArray();
            }
        }
        #endregion

        #region Dispose
        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so the watcher is torn down only by an explicit Dispose.
            if (disposing) TearWatcherDown();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RawIOWatcher()
        {
            Dispose(false);
        }
        #endregion

        #region Behavioral Control
        /// <summary>
        /// Returns true only when this call moves the watcher from running to paused; a second
        /// Pause returns false.
        /// </summary>
        public bool Pause() => Interlocked.Exchange(ref _paused, 1) == 0;

        public T Resume()
        {
            // Returns what queued during the pause, after a rescan in full-difference mode, or an
            // empty payload if the watcher was not paused.
            var toReturn = Interlocked.Exchange(ref _paused, 0) == 1;
            if (toReturn && FullDifference) ComputeDifference();

            return toReturn ? GetChanges() : GetEmptyChanges();
        }
        #endregion

        #region Event Handling
        protected void OnCreated(string path)
        {
            // The path is lowercased to match State keys. Any exception, such as the path
            // vanishing before its attributes are read, is swallowed and the event is dropped.
            path = path.ToLower();
            try
            {
                if (IsDirectory(path))
                {
                    var hasChanges = false;
                    var files = GetFiles(path, Recursive);

                    foreach (var f in files)
                    {
                        var _path = f.Path.ToLower();
                        if (IgnoreFile(_path)) continue;
                        if (IsAddedOrUpdated(_path, f)) hasChanges = true;
                    }

                    if (hasChanges) SignalChanges();
                }
                else
                {
                    if (IgnoreFile(path) || !IsAddedOrUpdated(path, GenerateNewEntry(path))) return;
                    SignalChanges();
                }
            }
            catch
            {
            }
        }

        protected void OnDeleted(string path)
        {
            path = path.ToLower();
            try
            {
                var hasChanges = false;
                // A deleted path can no longer be probed, so it is first treated as a directory
                // and every key containing it plus a separator is removed; only when none match is
                // it handled as a file.
                var key = path + DirectorySeparatorChar;

                foreach (var e in State)
                    if (e.Key.Contains(key) && IsDeleted(e.Key))
                        hasChanges = true;

                if (hasChanges)
                {
                    SignalChanges();
                    return;
                }

                if (IgnoreFile(path)) return;
                if (!IsDeleted(path)) return;

                SignalChanges();
            }
            catch
            {
            }
        }

        protected void OnRenamed(string oldPath, string newPath)
        {
            oldPath = oldPath.ToLower();
            newPath = newPath.ToLower();
            try
            {
                // newPath is probed because oldPath no longer exists.
                if (IsDirectory(newPath))
                {
                    var hasChanges = false;

                    var oldDirectory = oldPath + DirectorySeparatorChar;
                    var newDirectory = newPath + DirectorySeparatorChar;

                    foreach (var e in State)
                    {
                        if (e.Key.Contains(oldDirectory) && IsDeleted(e.Key))
                        {
                            hasChanges = true;

                            // Example: renaming "c:\d\old" to "c:\d\new" turns "c:\d\old\a.jpg"
                            // into a removal plus a fresh entry for "c:\d\new\a.jpg".
                            var key = e.Key.Replace(oldDirectory, newDirectory).ToLower();
                            IsAddedOrUpdated(key, GenerateNewEntry(key));
                        }
                    }

                    if (hasChanges) SignalChanges();
                }
                else
                {
                    // The new name is added only when the old name was tracked and accepted, so
                    // renaming "a.tmp" to "a.jpg" under a "jpg" filter reports nothing.
                    var matchingEntry = false;

                    if (!IgnoreFile(oldPath))
                    {
                        matchingEntry = IsDeleted(oldPath);
                    }

                    if (matchingEntry && !IgnoreFile(newPath))
                    {
                        IsAddedOrUpdated(newPath, GenerateNewEntry(newPath));
                    }

                    if (matchingEntry) SignalChanges();
                }
            }
            catch
            {
            }
        }

        protected void OnChanged(string path)
        {
            path = path.ToLower();
            try
            {
                // A directory change re-checks every tracked file under it; a file change updates
                // only a file already in State.
                if (IsDirectory(path))
                {
                    var hasChanges = false;
                    var key = path + DirectorySeparatorChar;

                    foreach (var e in State)
                        if (e.Key.Contains(key) && IsUpdated(e.Value))
                            hasChanges = true;

                    if (hasChanges) SignalChanges();
                }
                else
                {
                    if (IgnoreFile(path)) return;

                    if (State.TryGetValue(path, out var fe) && IsUpdated(fe))
                        SignalChanges();
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// When true, delivered paths lose the watched-directory prefix unless IsInProcess returns
        /// true.
        /// </summary>
        public virtual bool RequiresPrefixing => true;
        #endregion
    }
}
