/*
 * Keeps a dictionary of loaded entries of type T in step with the files of one watched folder,
 * loading new files, removing vanished ones and refreshing changed ones through hooks a subclass
 * supplies. Each pass runs on CtorArgs.OperatingDispatcher: WatchAsync sets the folder and
 * extensions, then Dispatched_MainBodyAsync either drains the change queue of an IO watch event
 * or, when no event exists, rescans the folder and compares it with Files. Both paths remove
 * first, then add, then resynchronise the secondary files grouped with each entry by folder or by
 * base name. Safe sections pause the watch event around caller code and run a pass afterwards, and
 * IgnoreChange lets callers suppress events caused by their own writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Nito.AsyncEx;
using System.Threading;
using System.Text.RegularExpressions;

namespace Dental.Utils.Core.IO
{
    /// <summary>
    /// Subclasses supply AddAsync, GetAsync and AfterCallAsync; the other hooks are optional.
    /// Files, Pinned, the filter list and the extension lists are shared between dispatched passes
    /// and public callers.
    /// </summary>
    public abstract class BaseWatcher<T>
    {
        public const bool Profile = false;
        /// <summary>
        /// Limit on back-to-back passes inside one Dispatched_MainBodyAsync call. After five passes
        /// that are each followed by a non-zero _updateEvents, the loop stops and a new pass is
        /// queued on the dispatcher instead.
        /// </summary>
        public const int MaxUpdates = 5;

        /// <summary>
        /// Supplies the dispatchers, the Paused flag and the Serial, Recursive, FullDifference and
        /// UseFileGrouping switches that the passes read.
        /// </summary>
        public readonly BaseWatcherCtorArgs CtorArgs;

        /// <summary>
        /// Shares of the internal progress scale, one per stage of a pass. They sum to 1.0, so
        /// _internalProgress reads 0.2 after draining or scanning, 0.3 after comparing, 0.4 after
        /// updating, 0.6 after removal, 0.8 after adding and 1.0 after secondary files.
        /// </summary>
        private const float Time1 = 0.2f;
        private const float Time2 = 0.1f;
        private const float Time3 = 0.1f;
        private const float Time4 = 0.2f;
        private const float Time5 = 0.2f;
        private const float Time6 = 0.2f;

        /// <summary>
        /// Optional in-place refresher, called as (newly loaded, existing) for files whose content
        /// changed. When it is null, a full rescan removes changed files and loads them again.
        /// </summary>
        private readonly Action<LTSContent<T>, LTSContent<T>> _updater;
        /// <summary>
        /// Called with the key of each entry taken out of Files; its exceptions are logged one
        /// entry at a time.
        /// </summary>
        protected readonly Func<string, Task> _onRemovingAsync;
        /// <summary>
        /// Folder as last passed to WatchAsync. Folder, Path and RefreshAsync read it outside the
        /// dispatcher.
        /// </summary>
        private LTSFolder _folder;

        /// <summary>
        /// Watch event for _safeFolder. Null means the next main pass registers one, or that
        /// registration returned null, in which case every pass does a full rescan.
        /// </summary>
        private IOWatcherEvent _safeEvent;
        /// <summary>
        /// Folder used by the dispatched passes, written only inside the dispatched step of
        /// WatchAsync. A null value makes the next pass remove every entry.
        /// </summary>
        private LTSFolder _safeFolder;

        /// <summary>
        /// Set this [OLD] flag to false for processing in single (large batch) update.
        /// Progressive [NEW] update is useful, for example, for models coloration.
        /// It shows every model processed independently, while in single update process
        /// watcher waits until every model is processed and then switch the current view on the new model batch.
        /// </summary>
        public bool Progressive;

        /// <summary>
        /// Show that watcher is busy. If watcher updates the list after editing application writes into watching folder,
        /// list update will be ignored until watcher is busy. Watcher will then start the second update (really it will be restarted again)
        /// after it finishes the current state.
        /// </summary>
        public readonly Property<bool> Busy = new();

        /// <summary>
        /// Shows the update progress. Use before awaiting the Refresh operation to show on the screen waiting for the first content arrival.
        /// </summary>
        public readonly Property<float?> Progress;

        /// <summary>
        /// Nesting counter for Enter and Exit, changed with Interlocked. Busy mirrors whether it is
        /// above zero.
        /// </summary>
        private int _callLevel;

        /// <summary>
        /// Property indicating that the watcher created to run content synchronizer for the contents stored in the watcher.
        /// It can be used by content synchronizers for different purposes, for example, to supress reflection from the watcher storage.
        /// </summary>
        protected bool HasSynchronizer;

        /// <summary>
        /// Property indicating that the update event is triggered while the previous update event is being processed.
        /// If so, the update is restarted at the end of the processing.
        /// </summary>
        private int _updateEvents;
        /// <summary>
        /// Set true while a pause or pass is active and false when a pass ends, returns early or
        /// fails. It is volatile so writes made on dispatcher threads are visible to other threads.
        /// </summary>
        private volatile bool _inUpdateSection;

        /// <summary>
        /// Raw 0..1 progress of the current pass, driven by the Time constants and null when no
        /// pass is active. Progress is computed from it.
        /// </summary>
        private readonly Property<float?> _internalProgress = new();
        /// <summary>
        /// Progress region created in Enter and disposed in Exit. The Progress computation writes
        /// whole percentages into it.
        /// </summary>
        private ProgressRegion _internalRegion;

        /// <summary>
        /// Call Watch method to bind the watching folder and file extension list to the watcher.
        /// </summary>
        public Task WatchAsync
        (
            LTSFolder folder             //  Folder to watch
          , IEnumerable<string> exts     //  Extensions to watch
          , bool enforce = false         //  Enforces the extension overriding despite of whether the folder is same or not
        )
        {
            // The comparison receives _folder by reference. When it reports the same folder and
            // enforce is false, the extensions are left as they are and nothing is queued.
            if (DataStorage.AreFoldersSame(ref _folder, folder) && !enforce)
            {
                return Task.CompletedTask;
            }

            // The whole reconfiguration is one dispatched step, and the returned task completes
            // after the first pass on the new folder has run.
            return CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync(async (_, _) =>
            {
                // MainExts is replaced, not merged; AdditionalExts keeps its contents.
                MainExts.Clear();
                MainExts.AddRange(exts);
                _safeFolder = folder;
                // Dropping the old event first leaves _safeEvent null. The following pass
                // therefore registers a new event for the new folder with the new extension set.
                await Dispatched_DestroyQueryAsync();
                // A null folder binds no unpause handler, and the pass that follows removes every
                // stored entry.
                if (_safeFolder != null && CtorArgs.Paused != null)
                {
                    // Each later change of Paused to false queues a pass through _unpaused without
                    // waiting for it.
                    CtorArgs.Paused.BindLazyEvent(this, _unpaused);
                }
                await Dispatched_MainBodyAsync();
            });
        }

        public LTSFolder Folder => _folder;
        /// <summary>
        /// Returns a marker string when no folder is set. IgnoreChange uses Path as a prefix
        /// filter, so while nothing is watched only paths starting with that marker pass it.
        /// </summary>
        public string Path => _folder?.Path ?? "NOT_WATCHING:";

        /// <summary>
        /// Current version of watcher supports only one folder with specified extension and additional files.
        /// </summary>
        private const string UpdateTaskName = "UPDATE_NO_ONE_SHOULD_INTERFERE_WITH";

        /// <summary>
        /// Lazy handler bound to CtorArgs.Paused; it is built in the constructor.
        /// </summary>
        private readonly LazyCodeEvent _unpaused;

        /// <summary>
        /// Runs f between dispatched steps: first pause the watch event, then await f, then resume
        /// and run a main pass so that Files catches up with whatever f wrote to the folder.
        /// </summary>
        public Task InSafeSectionAsync(Func<Task> f)
        {
            return CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync((_, _) =>
            {
                _inUpdateSection = true;
                return PauseWatchAsync();
            }, (_, _) =>
            {
                return f(); 
            }, async (_, _) =>
            {
                // Resuming comes before the pass, so the pass drains the event queue, or rescans,
                // with watching active again.
                await ResumeWatchAsync();
                await Dispatched_MainBodyAsync();
            });
        }

        /// <summary>
        /// Uses the same three steps as the non-generic overload. The result of f is stored in res
        /// and returned once the dispatcher call completes; res stays default until the step that
        /// runs f has finished.
        /// </summary>
        public async Task<TRet> InSafeSectionAsync<TRet>(Func<Task<TRet>> f)
        {
            TRet res = default;
            await CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync((_, _) =>
            {
                _inUpdateSection = true;
                return PauseWatchAsync();
            }, async (_, _) =>
            {
                res = await f();
            }, async (_, _) =>
            {
                await ResumeWatchAsync();
                await Dispatched_MainBodyAsync();
            });
            return res;
        }

        private Task PauseWatchAsync()
        {
            // Forwards _safeEvent as it is at call time; it is null before the first pass has
            // registered an event.
            return IOWatchersState.Instance.PauseIOWatchRPCAsync(_safeEvent);
        }

        private Task ResumeWatchAsync()
        {
            return IOWatchersState.Instance.ResumeIOWatchRPCAsync(_safeEvent);
        }

        /// <summary>
        /// Pauses without a following pass. Pair it with ResumeAsync, which resumes and then runs a
        /// main pass.
        /// </summary>
        public Task PauseAsync()
        {
            return CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync((_, _) =>
            {
                _inUpdateSection = true;
                return PauseWatchAsync();
            });
        }

        public Task ResumeAsync()
        {
            return CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync(async (_, _) =>
            {
                await ResumeWatchAsync();
                await Dispatched_MainBodyAsync();
            });
        }

        /// <summary>
        /// Nests safe sections recursively. For [a, b, c] it runs a.InSafeSectionAsync(() =&gt;
        /// b.InSafeSectionAsync(() =&gt; c.InSafeSectionAsync(f))), so f runs with all three
        /// paused, and they resume and run their passes in the order c, b, a. With no watchers, f
        /// is just called.
        /// </summary>
        public static Task InSafeSectionsAsync
        (
            Func<Task> f,
            params BaseWatcher<T>[] watchers
        )
        {
            switch (watchers.Length)
            {
                case 0:
                    return f();
                case 1:
                    return watchers[0].InSafeSectionAsync(f);
                default:
                    var c = watchers.First();
                    var rest = watchers.Skip(1).ToArray();
                    return c.InSafeSectionAsync(() => InSafeSectionsAsync(f, rest));
            }
        }

        /// <summary>
        /// Generic twin of the overload above; it returns the result of f through the same nesting.
        /// </summary>
        public static Task<TRet> InSafeSectionsAsync<TRet>
        (
            Func<Task<TRet>> f,
            params BaseWatcher<T>[] watchers
        )
        {
            switch (watchers.Length)
            {
                case 0:
                    return f();
                case 1:
                    return watchers[0].InSafeSectionAsync(f);
                default:
                    var c = watchers.First();
                    var rest = watchers.Skip(1).ToArray();
                    return c.InSafeSectionAsync(() => InSafeSectionsAsync(f, rest));
            }
        }

        /// <summary>
        /// Loaded entries keyed by GetKey, that is the lower-cased full path.
        /// </summary>
        protected readonly ConcurrentDictionary<string, LTSContent<T>> Files = new();
        /// <summary>
        /// Keys registered through RegisterItem. Files with these keys pass the name filters in
        /// Dispatched_SplitByExt. Access goes through lock(Pinned).
        /// </summary>
        protected readonly List<string> Pinned = new();

        /// <summary>
        /// Extensions that assume loading models of the type T.
        /// </summary>
        protected readonly List<string> MainExts = new();

        /// <summary>
        /// Extensions (secondary and not) that cause refresh of previously loaded models of type T.
        /// </summary>
        protected readonly List<string> AdditionalExts = new();

        /// <summary>
        /// Ordered filters on file names. The bool is the match result the filter imposes, and a
        /// later matching filter overrides an earlier one.
        /// </summary>
        protected readonly List<Tuple<Regex, bool>> AdvancedFilters = new();
        /// <summary>
        /// Result for a file that no filter matches.
        /// </summary>
        public bool DefaultFilterCondition = true;

        /// <summary>
        /// One-shot marks that force the next secondary-file sync of an entry. Only the key
        /// matters; the bool value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<LTSContent<T>, bool> _toInitialize = new();

        /// <summary>
        /// Maps each lower-cased path to the change flags to suppress and the UTC time they were
        /// last registered.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<EFileChange, DateTime>> _ignoresChanges = new();

        /// <summary>
        /// The updater may be null, in which case changed files are reloaded by removal and
        /// addition instead of merged.
        /// </summary>
        protected BaseWatcher(BaseWatcherCtorArgs ctorArgs, Func<string, Task> onRemoving, Action<LTSContent<T>, LTSContent<T>> updater = null)
        {
            CtorArgs = ctorArgs;
            // Queues a pass only when Paused reads exactly false. A null Paused makes the
            // comparison false, so no pass is queued.
            _unpaused = new LazyCodeEvent(_ =>
            {
                if (CtorArgs.Paused?.ReadonlyValue == false)
                {
                    UpdateNoWait();
                }
            });
            // Without an items-processing dispatcher, a whole pass covers only the first 10% of
            // Progress. With one, its progress fills the remaining 90%.
            var secondaryProgress = CtorArgs.ItemsProcessingDispatcher?.Progress;
            // Example without secondary progress: an internal value of 1.0 gives Progress 0.1 and
            // region value 10. An internal null gives a null Progress and region value 100.
            Progress = secondaryProgress == null
                ? new Property<float?>(AutoCompute.Get<float?, float?>(_internalProgress, mainP => { var r = mainP * 0.1f; _internalRegion?.Set((int)((r ?? 1) * 100)); return r; }))
                : new Property<float?>(AutoCompute.Get<float?, float?, float?>(_internalProgress, secondaryProgress, (mainP, secondaryP) => {
                    // Once secondary progress is non-null, it alone decides the value. For
                    // example, 0.5 maps to 0.1 + 0.45 = 0.55 and region value 55.
                    if (secondaryP != null)
                    {
                        var r = 0.1f + (float)secondaryP * 0.9f;
                        _internalRegion?.Set((int)(r * 100));
                        return r;
                    }
                    // Falls back to the scaled main progress while the secondary progress is null.
                    var r2 = mainP * 0.1f;
                    _internalRegion?.Set((int)((r2 ?? 1) * 100));
                    return r2;
                }));

            _onRemovingAsync = onRemoving;
            _updater = updater;
        }

        /// <summary>
        /// A file whose name matches is accepted, unless a filter added later also matches and says
        /// otherwise.
        /// </summary>
        public void AddInclusionFilter(Regex r)
        {
            AdvancedFilters.Add(new Tuple<Regex, bool>(r, true));
        }

        /// <summary>
        /// A file whose name matches is rejected, unless a filter added later also matches and
        /// accepts it.
        /// </summary>
        public void AddExclusionFilter(Regex r)
        {
            AdvancedFilters.Add(new Tuple<Regex, bool>(r, false));
        }

        /// <summary>
        /// Resets to accepting every file. This only matters while AdditionalExts is non-empty,
        /// because the filters run only then.
        /// </summary>
        public void ClearFilters()
        {
            DefaultFilterCondition = true;
            AdvancedFilters.Clear();
        }

        protected static string GetKey<TFile>(TFile f)
            where TFile : LTSFile
        {
            // Lower-cased with the invariant culture, so paths that differ only in letter case
            // share one key.
            return f.Path.ToLowerInvariant();
        }

        private static string GetDirectory(string a)
        {
            // Keeps everything up to and including the last backslash, lower-cased:
            // C:\Scans\Jaw.stl gives c:\scans\. A path without a backslash gives an empty string.
            return a.Substring(0, a.LastIndexOf('\\') + 1).ToLowerInvariant();
        }

        private static string GetDirectoryAndFile(string a)
        {
            // Keeps the path up to and including its last dot, lower-cased, so a main file is
            // grouped by folder and base name: c:\s\jaw.stl gives c:\s\jaw.
            return a.Substring(0, a.LastIndexOf('.') + 1).ToLowerInvariant();
        }

        private static string GetDirectoryAndFile2(string a)
        {
            // Strips the last extension, then keeps everything up to and including the dot before
            // it, so a two-part suffix lines up with GetDirectoryAndFile: c:\s\jaw.tags.json gives
            // c:\s\jaw., the key of c:\s\jaw.stl. A path with no dot makes this first Substring
            // throw.
            a = a.Substring(0, a.LastIndexOf('.'));
            a = a.Substring(0, a.LastIndexOf('.') + 1);
            return a.ToLowerInvariant();
        }

        /// <summary>
        /// Background removal procedure. 
        /// </summary>
        protected async Task RemoveAsync(IEnumerable<string> keys)
        {
            // Serial mode removes and notifies one key at a time, in the given order.
            if (CtorArgs.Serial)
            {
                foreach (var f in keys)
                {
                    // Only keys still present are notified, so duplicate or unknown keys are
                    // skipped.
                    if (Files.TryRemove(f, out _))
                    {
                        try
                        {
                            await RemoveInstanceAsync(f);
                        }
                        catch (Exception e)
                        {
                            RunningLog.Instance.LogException(e);
                        }
                    }
                }
            }
            else
            {
                // Parallel mode takes every key out of Files first, then runs all removal
                // callbacks together.
                var removedEntries = new List<string>();
                foreach (string f in keys)
                {
                    if (Files.TryRemove(f, out _))
                    {
                        removedEntries.Add(f);
                    }
                }
                
                await removedEntries.ToArray().WhenAllOptimizedAsync(RemoveInstanceAsync);
            }

            // In progressive mode consumers see removals at once. Otherwise AfterCallAsync runs
            // once at the end of the main pass.
            if (Progressive)
            {
                await AfterCallAsync();
            }
        }

        /// <summary>
        /// Wraps the removal callback so that one failing removal is logged without stopping the
        /// others.
        /// </summary>
        private async Task RemoveInstanceAsync(string instance)
        {
            try
            {
                await _onRemovingAsync(instance);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Refresh of watching system state, including removed entries and updated tags
        /// </summary>
        private async Task Dispatched_UpdateFilesCoreAsync(IReadOnlyList<LTSFile> mainFiles, IReadOnlyList<LTSFile> additionalFiles)
        {
            // Full-rescan comparison. Scanned main files that are already stored are candidates,
            // and a timestamp that differs from the stored one marks a file as changed. Progress
            // moves from 0.2 to 0.3 over the candidates: with 4 of them it reads 0.2 + 0.1 * 2 / 4
            // = 0.25 after the second.
            var changedFiles = mainFiles.Where(f => Files.ContainsKey(GetKey(f))).ToArray();
            var changedFilesData = new List<LTSFile>();
            int currentProgress = 0;
            foreach (var f in changedFiles)
            {
                var utc = Files[GetKey(f)].UtcDateTime;
                if (utc != f.UtcDateTime)
                {
                    changedFilesData.Add(f);
                }
                _internalProgress.Set(Time1 + Time2 * ++currentProgress / changedFiles.Length);
            }

            // With an updater, changed files are loaded again and merged into their existing
            // entries. The list is then cleared, so these files are neither removed nor added
            // below.
            if (_updater != null)
            {
                currentProgress = 0;
                // GetAsync must return one result per input file, in the same order, because
                // results are paired with files by index.
                var newDatas = await GetAsync(changedFilesData, true);

                if (CtorArgs.Serial)
                {
                    for (int i = 0; i < changedFilesData.Count; i++)
                    {
                        var to = changedFilesData[i];
                        var newInstance = newDatas[i];
                        try
                        {
                            UpdateInstance(newInstance, Files[GetKey(to)]);

                            // The freshly loaded content only feeds the updater and is disposed
                            // once it has been merged.
                            if (newInstance.Content is IDisposable disposable)
                            {
                                disposable.Dispose();
                            }

                            // Progress moves from 0.3 to 0.4 over the changed files.
                            _internalProgress.Set(Time1 + Time2 + Time3 * ++currentProgress / changedFilesData.Count);

                            if (Progressive)
                            {
                                await AfterCallAsync();
                            }
                        }
                        catch (Exception e)
                        {
                            RunningLog.Instance.LogException(e);
                        }
                    }
                }
                else
                {
                    // The parallel variant pairs changedFilesData and newDatas item by item.
                    // AfterCallAsync is passed only in progressive mode.
                    await changedFilesData.WhenAllOptimizedAsync(newDatas, (to, newInstance) =>
                    {
                        UpdateInstance(newInstance, Files[GetKey(to)]);

                        if (newInstance.Content is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }

                        return Task.CompletedTask;
                    }, Progressive ? AfterCallAsync : null);
                }
                
                changedFilesData.Clear();
                newDatas = null;
            }

            // Without an updater but with a synchronizer, changed entries are kept and only
            // marked, so their secondary files are processed again. With an updater the list is
            // already empty here.
            if (HasSynchronizer)
            {
                foreach (var f in changedFilesData)
                {
                    MarkToInitialize(Files[GetKey(f)]);
                }
                changedFilesData.Clear();
            }

            _internalProgress.Set(Time1 + Time2 + Time3);

            // Stale keys are those stored but missing from the scan, plus any changed files still
            // left in the list, which are then reloaded from scratch.
            var removedKeys = new HashSet<string>(Files.Keys);
            foreach (var f in mainFiles)
            {
                removedKeys.Remove(GetKey(f));
            }
            removedKeys.UnionWith(changedFilesData.Select(GetKey));
            // Files to add are the new paths plus any changed files still in the list.
            var changedFiles1 = mainFiles.Where(f => !Files.ContainsKey(GetKey(f))).Union(changedFilesData).ToArray();

            //  Cleanup stage
            await RemoveAsync(removedKeys.ToArray());

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4);

            //  Adding stage
            await AddAsync(changedFiles1);

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4 + Time5);

            //  Update secondary files
            await SyncExtFilesAsync(additionalFiles);

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4 + Time5 + Time6);
        }

        /// <summary>
        /// Applies the queued file changes to the stored entries.
        /// </summary>
        private async Task Dispatched_UpdateChangesCoreAsync(IReadOnlyList<LTSFileChange> mainChanges, IReadOnlyList<LTSFileChange> additionalChanges)
        {
            // Incremental path fed by the watch event queue. An empty batch sets no progress and
            // changes nothing.
            if (mainChanges.Count == 0 && additionalChanges.Count == 0) return;

            if (_updater != null)
            {
                // Only Changed records are candidates for the in-place updater.
                var changedFilesData = mainChanges.Where(f => f.Change == EFileChange.Changed).OfType<LTSFile>().ToList();
                int currentProgress = 0;

                var newDatas = await GetAsync(changedFilesData, true);

                if (CtorArgs.Serial)
                {
                    for (int i = 0; i < changedFilesData.Count; i++)
                    {
                        var to = changedFilesData[i];
                        var newInstance = newDatas[i];
                        try
                        {
                            // The key may no longer be in Files. That case is logged, and the
                            // loaded content is still disposed.
                            if (Files.TryGetValue(GetKey(to), out var value))
                            {
                                UpdateInstance(newInstance, value);
                            }
                            else
                            {
                                RunningLog.Instance.WriteLine("{0} *** Entry {1} was deleted before it can be updated",
                                    nameof(BaseWatcher<T>),
                                    GetKey(to));
                            }

                            if (newInstance.Content is IDisposable disposable)
                            {
                                disposable.Dispose();
                            }

                            // Same 0.3 to 0.4 progress step; the comparison share has no work on
                            // this path.
                            _internalProgress.Set(Time1 + Time2 + Time3 * ++currentProgress / changedFilesData.Count);

                            if (Progressive)
                            {
                                await AfterCallAsync();
                            }
                        }
                        catch (Exception e)
                        {
                            RunningLog.Instance.LogException(e);
                        }
                    }
                }
                else
                {
                    // Parallel variant with the same missing-key handling; AfterCallAsync is
                    // passed only in progressive mode.
                    await changedFilesData.WhenAllOptimizedAsync(newDatas, (to, newInstance) =>
                    {
                        if (Files.TryGetValue(GetKey(to), out var value))
                        {
                            UpdateInstance(newInstance, value);
                        }
                        else
                        {
                            RunningLog.Instance.WriteLine("{0} *** Entry {1} was deleted before it can be updated", 
                                nameof(BaseWatcher<T>),
                                GetKey(to));
                        }

                        if (newInstance.Content is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }

                        return Task.CompletedTask;
                    }, Progressive ? AfterCallAsync : null);
                }

                changedFilesData.Clear();
                newDatas = null;
            }

            _internalProgress.Set(Time1 + Time2 + Time3);

            // Changed records appear in both lists, so they are removed and added again here
            // whether or not the updater refreshed them above.
            var removedKeys = mainChanges.Where(f => f.Change == EFileChange.Removed || f.Change == EFileChange.Changed).Select(GetKey).ToArray();
            var changedFiles1 = mainChanges.Where(f => f.Change == EFileChange.Added || f.Change == EFileChange.Changed).OfType<LTSFile>().ToArray();

            //  Cleanup stage
            await RemoveAsync(removedKeys);

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4);

            //  Adding stage
            await AddAsync(changedFiles1);

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4 + Time5);

            //  Update secondary files
            await SyncExtChangesAsync(additionalChanges);

            _internalProgress.Set(Time1 + Time2 + Time3 + Time4 + Time5 + Time6);
        }

        private void UpdateInstance(LTSContent<T> newInstance, LTSContent<T> existingInstance)
        {
            try
            {
                // Called as (new, existing). Exceptions are logged so that one failing file does
                // not stop the batch.
                _updater(newInstance, existingInstance);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        /// <summary>
        /// Matches the dispatcher's callback shape; both arguments are ignored.
        /// </summary>
        private async Task UpdateImplAsync(Func<bool> a, Func<bool> __)
        {
            await Dispatched_MainBodyAsync();
        }

        private void UpdateNoWait()
        {
            // Queues a pass under UpdateTaskName without waiting for it. It is used by the unpause
            // handler and to start over after a failure or after too many repeated passes.
            CtorArgs.OperatingDispatcher.Add(UpdateImplAsync, UpdateTaskName);
        }

        private Task<TaskDispatcherBase<Task>.DispatchedTask> UpdateAsync()
        {
            // Queues the same pass and completes once it has been run.
            return CtorArgs.OperatingDispatcher.AddAndWaitUntilFinishedAsync(UpdateImplAsync, UpdateTaskName);
        }

        /// <summary>
        /// Refreshes information about files contained in the folder being observed
        /// </summary>
        public Task RefreshAsync()
        {
            // _folder is null until WatchAsync has been given a folder; the stack trace is logged
            // and nothing is queued.
            if (_folder == null)
            {
                RunningLog.Instance.LogStacktrace("BaseWatcher *** Attempt to refresh list of empty watcher");
                return Task.CompletedTask;
            }

            return UpdateAsync();
        }

        /// <summary>
        /// Scans the folder provided as an argument by using predefined instance of root-type objects provider (LTSDataStorage)
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="files">List of models found in the folder, including subfolders if recursion flag is on</param>
        public async Task<bool> Dispatched_GetFilesOfAsync(LTSFolder folder, List<LTSFile> files)
        {
            // Lists the folder, recursively when CtorArgs.Recursive is set. It appends to the
            // caller's list every object whose name ends with a main or additional extension,
            // ignoring case. The list is not cleared first, and the listing's Success flag is
            // returned.
            var folderPath = folder.Path;

            FoundObjects paths;
            using (new RegionTimeMeasurer(@"IOWatcher - stage I-a"))
            {
                paths = await
                    (CtorArgs.Recursive
                        ? DataStorage.ListAllFilesAsync(folderPath)
                        : DataStorage.ListFilesAsync(folderPath));
            }

            using (new RegionTimeMeasurer(@"IOWatcher - stage I-b"))
            {
                foreach (var instance in paths.Objects)
                {
                    // Example: MainExts [.stl] and AdditionalExts [.json] keep jaw.stl and
                    // jaw.json and drop jaw.png. With MainExts empty, all three are kept.
                    if (MainExts.Count == 0
                        || MainExts.Any(ext => instance.Object.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                        || AdditionalExts.Any(ext => instance.Object.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                        files.Add(new LTSFile(instance, folderPath));
                }
            }

            return paths.Success;
        }

        protected Task QueryOnContentsChangedAsync()
        {
            // Handler attached to the watch event. Each notification queues a pass and completes
            // once that pass has run.
            return UpdateAsync();
        }

        private async Task Dispatched_DestroyQueryAsync()
        {
            // Detaches the unpause handler, atomically takes the current event and clears
            // _safeEvent, unsubscribes this watcher's handler, and only then removes the watch
            // registration.
            CtorArgs.Paused?.UnbindLazyEvent(this);
            var evt = Extensions.Exchange(ref _safeEvent, null);
            if (evt != null)
            {
                evt.ContentsChangedAsync.Remove(QueryOnContentsChangedAsync);
                await IOWatchersState.Instance.RemoveIOWatchRPCAsync(evt);
            }
        }

        /// <summary>
        /// Added routine to update new elements of a model folder.
        /// </summary>
        private async Task Dispatched_MainBodyAsync()
        {
            // While paused no pass runs. The repeat counter and the section flag are reset, and
            // when bound, the _unpaused handler queues a pass once Paused turns false.
            if (CtorArgs.Paused != null && CtorArgs.Paused.ReadonlyValue)
            {
                _inUpdateSection = false;
                Interlocked.Exchange(ref _updateEvents, 0);
                return;
            }

            // Passes repeat, up to MaxUpdates, while _updateEvents is found non-zero after a pass.
            int attempt = 0;

            do
            {
                _inUpdateSection = true;
                try
                {
                    // Enter, together with Exit in the finally block, brackets every attempt, so
                    // Busy stays true and Progress stays live throughout.
                    Enter();

                    if (_safeFolder == null)
                    {
                        // With no folder, every stored entry is removed.
                        await RemoveAsync(Files.Keys.ToArray());
                    }
                    else
                    {
                        var evt = _safeEvent;
                        // The first pass after WatchAsync, or after a reset, registers the watch
                        // for main plus additional extensions and subscribes the handler.
                        if (evt == null)
                        {
                            evt = await IOWatchersState.Instance.AddIOWatchRPCAsync(_safeFolder.Path,
                                MainExts.Union(AdditionalExts).ToArray(),
                                CtorArgs.Recursive, CtorArgs.FullDifference, CtorArgs.Paused);
                            _safeEvent = evt;

                            if (evt != null)
                            {
                                evt.ContentsChangedAsync.Add(QueryOnContentsChangedAsync);
                            }
                        }

                        // Cleared before draining, so a non-zero value read after the pass was set
                        // while the pass ran.
                        Interlocked.Exchange(ref _updateEvents, 0);

                        //** If watch function is dummy then, event is null.
                        if (evt != null)
                        {
                            var watchChanges = new List<LTSFileChange>();
                            var queueChanges = new List<LTSFileChange>();
                            // Every dequeued change goes into watchChanges. queueChanges leaves
                            // out those whose flags overlap an ignore entry for the same path.
                            while (evt.Changes.TryDequeue(out var c))
                            {
                                /* save file watch events in old and new collection */
                                watchChanges.Add(c);

                                /* save only non-ignored changes for future */
                                var key = GetKey(c);
                                if (_ignoresChanges.TryGetValue(key, out var p))
                                {
                                    // Bitwise test, so an entry built up from several flags
                                    // through IgnoreChange suppresses any of them.
                                    if ((c.Change & p.Item1) != 0) continue;
                                }
                                
                                queueChanges.Add(c);
                            }

                            // An ignore entry is dropped once a change newer than its registration
                            // time is seen. That change itself was still suppressed in the loop
                            // above.
                            foreach (var f1 in watchChanges)
                            {
                                var key = GetKey(f1);
                                if (_ignoresChanges.TryGetValue(key, out var p))
                                {
                                    if (p.Item2 < f1.UtcDateTime) _ignoresChanges.TryRemove(key, out _);
                                }
                            }

                            // Draining the queue counts as the first 0.2 of progress.
                            _internalProgress.Set(Time1);

                            List<LTSFileChange> fileChanges;
                            List<LTSFileChange> additionalFileChanges;
                            using (new RegionTimeMeasurer(@"IOWatcher - stage I"))
                            {
                                // Splits into main and secondary changes, with filtering applied
                                // only when additional extensions exist.
                                Dispatched_SplitByExt(queueChanges, out fileChanges, out additionalFileChanges);
                            }

                            using (new RegionTimeMeasurer(@"IOWatcher - stage II"))
                            {
                                await Dispatched_UpdateChangesCoreAsync(fileChanges, additionalFileChanges);
                            }
                        }
                        else
                        {
                            // No watch event: the pass does a full rescan and compares it with
                            // Files.
                            List<LTSFile> files = new List<LTSFile>();
                            using (new RegionTimeMeasurer(@"IOWatcher - stage I"))
                            {
                                await Dispatched_GetFilesOfAsync(_safeFolder, files);
                            }

                            _internalProgress.Set(Time1);
                            
                            List<LTSFile> mainFiles;
                            List<LTSFile> additionalFiles;
                            using (new RegionTimeMeasurer(@"IOWatcher - stage II"))
                            {
                                Dispatched_SplitByExt(files, out mainFiles, out additionalFiles);
                            }

                            using (new RegionTimeMeasurer(@"IOWatcher - stage III"))
                            {
                                await Dispatched_UpdateFilesCoreAsync(mainFiles, additionalFiles);
                            }
                        }
                    }

                    // In non-progressive mode the whole batch is published once per pass, here.
                    if (!Progressive)
                    {
                        await AfterCallAsync();
                    }

                    // The pass also waits for the items-processing dispatcher, so Busy stays set
                    // and any repeat pass starts only after the queued item work is done.
                    if (CtorArgs.ItemsProcessingDispatcher != null)
                    {
                        await CtorArgs.ItemsProcessingDispatcher.WaitUntilCompletedAsync();
                    }
                }
                catch (Exception e)
                {
                    // A failure ends this call: the flags are reset and a fresh pass is queued
                    // rather than retried inline. Exit in the finally block still runs.
                    RunningLog.Instance.LogException(e);

                    _inUpdateSection = false;
                    Interlocked.Exchange(ref _updateEvents, 0);

                    UpdateNoWait();
                    return;
                }
                finally
                {
                    Exit();
                }

                _inUpdateSection = false;

                // Read and reset in one step. Zero means nothing arrived during the pass, and the
                // method returns.
                var call = Interlocked.Exchange(ref _updateEvents, 0);
                if (call == 0) 
                    return;
                if (++attempt >= MaxUpdates)
                    break;
            } while (attempt < MaxUpdates);

            // Reached after MaxUpdates consecutive passes, each followed by a new request. The
            // work goes back to the dispatcher as a new queued pass.
            RunningLog.Instance.WriteLine("{0} *** Hit maximal number of internal updates. Restarting the update procedure.", nameof(BaseWatcher<T>)); 

            _inUpdateSection = false;
            Interlocked.Exchange(ref _updateEvents, 0);
            
            UpdateNoWait();
        }

        protected abstract Task AfterCallAsync();

        #region Additional files updates support

        /// <summary>
        /// Links each entry to the secondary files of its group, then refreshes the handles and
        /// secondary-file state of every entry in Files, not only the changed ones.
        /// </summary>
        private async Task SyncExtFilesAsync(IReadOnlyList<LTSFile> additionalFiles)
        {
            var associatedFiles = new ConcurrentDictionary<LTSContent<T>, List<LTSFile>>();
            var empty = new List<LTSFile>();
            if (additionalFiles != null && additionalFiles.Count != 0)
            {
                IGrouping<string, LTSFile>[] additionalFilesChunks;

                IEnumerable<IGrouping<string, KeyValuePair<string, LTSContent<T>>>> grouping;
                
                // With UseFileGrouping the grouping key is folder plus base name, so jaw.stl pairs
                // with jaw.tags.json. Otherwise the key is the whole folder, and every secondary
                // file in a folder belongs to every entry in it.
                if (CtorArgs.UseFileGrouping)
                {
                    grouping = Files.ToArray().OrderBy(p => p.Key).GroupBy(p => GetDirectoryAndFile(p.Key));
                    additionalFilesChunks = additionalFiles.OrderBy(p => p.Path).GroupBy(p => GetDirectoryAndFile2(p.Path)).ToArray();
                }
                else
                {
                    grouping = Files.ToArray().OrderBy(p => p.Key).GroupBy(p => GetDirectory(p.Key));
                    additionalFilesChunks = additionalFiles.OrderBy(p => p.Path).GroupBy(p => GetDirectory(p.Path)).ToArray();
                }

                // Groups are matched ignoring case, and all entries of one group share the same
                // List instance. associatedFiles is concurrent because groups are handled in
                // parallel.
                Parallel.ForEach(grouping, filesChunk =>
                {
                    var additionalFilesChunk = additionalFilesChunks.FirstOrDefault(c => c.Key.Equals(filesChunk.Key, StringComparison.OrdinalIgnoreCase));
                    if (additionalFilesChunk == null) return;

                    var chunk = additionalFilesChunk.ToList();

                    foreach (var file in filesChunk)
                    {
                        associatedFiles.TryAdd(file.Value, chunk);
                    }
                });
            }
            
            // Runs for every stored entry. An entry with no matching group gets the shared empty
            // list, which replaces a previously stored non-empty list.
            await Files.ToArray().Select(file => file.Value).ToList()
                .WhenAllOptimizedAsync(
                    async o => 
                    {
                        var item = GetHandle(o.Content);
                        var itemAsync = GetHandleAsync(o.Content);
                        var itemIsNull = item == null;
                        var itemAsyncIsNull = itemAsync == null;
                        // value is null only when both handles are null, and then neither Set
                        // runs, so any handle that is called always receives the entry itself.
                        var value = itemIsNull & itemAsyncIsNull ? null : o;
                        if (!itemIsNull)
                        {
                            try
                            {
                                item.Set(value);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }

                        if (!itemAsyncIsNull)
                        {
                            try
                            {
                                await itemAsync.SetAsync(value);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }

                        var ve = !associatedFiles.TryGetValue(o, out var value1) ? empty : value1;
                        await SyncSecondaryFilesAsync(o, ve);
                    });

            associatedFiles.Clear();
        }

        /// <summary>
        /// Updates secondary files when equal-name ones are updated.
        /// </summary>
        /// <param name="o">File pointed to synchronize.</param>
        /// <param name="srcColl">Content collection that shall be used as source.</param>
        protected async Task SyncSecondaryFilesAsync(LTSContent<T> o, IReadOnlyList<LTSFile> srcColl)
        {
            // Starts out true, so when SyncStorage does not call back, or passes a null list,
            // SecondaryFilesProcAsync runs for the entry on every sync.
            bool mustSync = true;
            SyncStorage(o.Content, dstColl =>
            {
                if (dstColl == null) return;
                bool m = true;
                // Unchanged means the same count, with every source file found in the stored list
                // under an equal path (ignoring case) and an equal timestamp. Example: stored
                // [jaw.json@t1] against source [jaw.json@t2] forces a sync, while equal lists skip
                // it.
                if (srcColl.Count == dstColl.Count)
                {
                    m = false;
                    foreach (var srcEntry in srcColl)
                    {
                        int index = dstColl.FindIndex(dstEntry =>
                            string.Equals(srcEntry.Path, dstEntry.Path, StringComparison.OrdinalIgnoreCase) &&
                            srcEntry.UtcDateTime == dstEntry.UtcDateTime);
                        if (-1 == index)
                        {
                            m = true;
                            break;
                        }
                    }
                }

                // A pending MarkToInitialize mark forces a sync, and the check consumes the mark.
                // It is checked only when a stored list exists.
                if (CheckIfToInitialize(o))
                    m = true;

                mustSync = m;
                if (!m) return;
                // The stored list is replaced by the source entries.
                dstColl.Clear();
                dstColl.AddRange(srcColl);

            });

            if (mustSync)
            {
                // SecondaryFilesProcAsync may return null, meaning there is nothing to await; its
                // failures are logged.
                var task = SecondaryFilesProcAsync(o.Content);
                if (task != null)
                {
                    try
                    {
                        await task;
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e);
                    }
                }
            }
        }

        private async Task SyncExtChangesAsync(IReadOnlyList<LTSFileChange> additionalChanges)
        {
            // Incremental counterpart of SyncExtFilesAsync. It groups change records instead of
            // listed files, using the same keys.
            var associatedChanges = new ConcurrentDictionary<LTSContent<T>, List<LTSFileChange>>();
            var empty = new List<LTSFileChange>();
            if (additionalChanges != null && additionalChanges.Count != 0)
            {
                IGrouping<string, LTSFileChange>[] additionalChangesChunks;

                IEnumerable<IGrouping<string, KeyValuePair<string, LTSContent<T>>>> grouping;
                
                if (CtorArgs.UseFileGrouping)
                {
                    grouping = Files.ToArray().OrderBy(p => p.Key).GroupBy(p => GetDirectoryAndFile(p.Key));
                    additionalChangesChunks = additionalChanges.OrderBy(p => p.Path).GroupBy(p => GetDirectoryAndFile2(p.Path)).ToArray();
                }
                else
                {
                    grouping = Files.ToArray().OrderBy(p => p.Key).GroupBy(p => GetDirectory(p.Key));
                    additionalChangesChunks = additionalChanges.OrderBy(p => p.Path).GroupBy(p => GetDirectory(p.Path)).ToArray();
                }

                Parallel.ForEach(grouping, filesChunk =>
                {
                    var additionalChangesChunk = additionalChangesChunks.FirstOrDefault(c => c.Key.Equals(filesChunk.Key, StringComparison.OrdinalIgnoreCase));
                    if (additionalChangesChunk == null) return;

                    var chunk = additionalChangesChunk.ToList();

                    foreach (var file in filesChunk)
                    {
                        associatedChanges.TryAdd(file.Value, chunk);
                    }
                });
            }

            // As in SyncExtFilesAsync, every stored entry has its handles refreshed and is passed
            // on, with an empty list when no changes belong to it.
            await Files.ToArray().Select(file => file.Value).ToList()
                .WhenAllOptimizedAsync(
                    async o =>
                    {
                        var item = GetHandle(o.Content);
                        var itemAsync = GetHandleAsync(o.Content);
                        var itemIsNull = item == null;
                        var itemAsyncIsNull = itemAsync == null;
                        var value = itemIsNull & itemAsyncIsNull ? null : o;
                        if (!itemIsNull)
                        {
                            try
                            {
                                item.Set(value);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }

                        if (!itemAsyncIsNull)
                        {
                            try
                            {
                                await itemAsync.SetAsync(value);
                            }
                            catch (Exception e)
                            {
                                RunningLog.Instance.LogException(e);
                            }
                        }

                        var ve = !associatedChanges.TryGetValue(o, out var value1) ? empty : value1;
                        await SyncSecondaryChangesAsync(o, ve);
                    });

            associatedChanges.Clear();
        }

        private async Task SyncSecondaryChangesAsync(LTSContent<T> o, IReadOnlyList<LTSFileChange> changes)
        {
            bool mustSync = true;
            SyncStorage(o.Content, dstColl =>
            {
                if (dstColl == null) return;
                // Here an empty change list means there is nothing to do, unlike the full
                // comparison in SyncSecondaryFilesAsync; only a pending mark forces the
                // processing.
                var hasChanges = changes.Count != 0;

                if (CheckIfToInitialize(o))
                    hasChanges = true;

                mustSync = hasChanges;
                if (!hasChanges) return;

                foreach (var change in changes)
                {
                    switch (change.Change)
                    {
                        case EFileChange.Added:
                            // Added records are appended without a duplicate check.
                            dstColl.Add(change);
                            break;
                        case EFileChange.Changed:
                            // A Changed record is appended only if its path is not stored yet; an
                            // existing record is kept as it is.
                            if (-1 == dstColl.IndexOf(f => string.Equals(f.Path, change.Path, StringComparison.OrdinalIgnoreCase)))
                            {
                                dstColl.Add(change);
                            }

                            break;
                        case EFileChange.Removed:
                            // Removes every stored record with that path, ignoring case.
                            dstColl.RemoveAll(f => string.Equals(f.Path, change.Path, StringComparison.OrdinalIgnoreCase));
                            break;
                    }
                }
            });

            if (mustSync)
            {
                var task = SecondaryFilesProcAsync(o.Content);
                if (task != null)
                {
                    try
                    {
                        await task;
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e);
                    }
                }
            }
        }

        #endregion

        #region service functions 

        /// <summary>
        /// If <see cref="AdditionalExts"/> is not empty, moves the files that pass the filters or are <see cref="Pinned"/>
        /// to <paramref name="output1"/> (sorted by path) and the additional files to <paramref name="output2"/>.
        /// Otherwise the whole input goes to <paramref name="output1"/>.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output1"></param>
        /// <param name="output2"></param>
        protected void Dispatched_SplitByExt<TFile>(
            List<TFile> input,
            out List<TFile> output1,
            out List<TFile> output2)
            where TFile : LTSFile
        {
            // Filters and Pinned apply only when additional extensions exist. With none, the input
            // list itself becomes the main output, unsorted and unfiltered.
            if (AdditionalExts.Any())
            {
                // Capacity hints only.
                var r2 = new List<TFile>(input.Count / 10);
                var r1 = new List<TFile>(input.Count);
                foreach (var f in input)
                {
                    // Secondary files bypass the filters and pinning and go to the second output
                    // in input order.
                    if (MatchesAdditionalFiles(f))
                    {
                        r1.Add(f);
                    }
                    else
                    {
                        var isPinned = false;
                        var key = GetKey(f);
                        // The last matching filter wins. With default true, then exclusion /tmp/,
                        // then inclusion /keep/, tmp_keep.stl gives true, tmp.stl gives false and
                        // a.stl gives true.
                        var isMatching = DefaultFilterCondition;
                        foreach (var (regex, requirement) in AdvancedFilters)
                        {
                            if (regex.IsMatch(f.Name)) isMatching = requirement;
                        }

                        // Taken under the same lock that RegisterItem uses when it writes Pinned.
                        lock (Pinned)
                        {
                            if (Pinned.Contains(key)) isPinned = true;
                        }

                        if (isPinned || isMatching)
                        {
                            r2.Add(f);
                        }
                    }
                }

                // Main outputs leave here sorted by path, ignoring case, so AddAsync receives them
                // in that order.
                r2.Sort((f1, f2) => string.Compare(f1.Path, f2.Path, StringComparison.OrdinalIgnoreCase));

                output1 = r2;
                output2 = r1;
            }
            else
            {
                output1 = input;
                output2 = new List<TFile>();
            }
        }

        /// <summary>
        /// Checks whether the file belongs to additional files.
        /// </summary>
        public bool MatchesAdditionalFiles<TFile>(TFile f)
            where TFile : LTSFile
        {
            // Suffix test ignoring case. An empty AdditionalExts matches nothing.
            return AdditionalExts.Any(ext => f.Path.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Override API

        /// <summary>
        /// Loads and stores entries for the given files. It is called once per pass with the new
        /// and the reloaded files.
        /// </summary>
        protected abstract Task AddAsync(IEnumerable<LTSFile> l);

        /// <summary>
        /// Must return one result per input file, in the same order. outdatedMode is true when
        /// changed files are reloaded for the updater.
        /// </summary>
        protected abstract Task<LTSContent<T>[]> GetAsync(List<LTSFile> l, bool outdatedMode);

        /// <summary>
        /// Gives the callback an entry's stored secondary-file list. The default never calls it, so
        /// every sync runs SecondaryFilesProcAsync.
        /// </summary>
        protected virtual void SyncStorage(T item, Action<List<LTSFile>> sync) {}
        /// <summary>
        /// Optional handle set to the entry on every secondary-file sync; null means there is none.
        /// </summary>
        protected virtual ISyncPropertyByType<LTSFile> GetHandle(T o)
        {
            return null;
        }

        /// <summary>
        /// Asynchronous counterpart of GetHandle; it is awaited after the synchronous handle is
        /// set.
        /// </summary>
        protected virtual IAsyncPropertyByType<LTSFile> GetHandleAsync(T o)
        {
            return null;
        }

        /// <summary>
        /// Processes an entry's secondary files once a sync is due; null means there is nothing to
        /// await.
        /// </summary>
        protected virtual Task SecondaryFilesProcAsync(T item)
        {
            return null;
        }

        #endregion

        #region Internal service functions

        private void Enter()
        {
            // Increments the nesting counter, sets Busy, swaps in a fresh 100-step progress region
            // and resets internal progress to 0.
            var c = Interlocked.Increment(ref _callLevel);
            var flag = c > 0;
            Busy.Set(flag);

            if (flag)
            {
                Extensions.SafeReplace(ref _internalRegion, new ProgressRegion(100));
                _internalProgress.Set(0);
            }
        }

        private void Exit()
        {
            // Decrements the counter. At zero, Busy clears, the region is disposed and internal
            // progress returns to null, which also makes Progress null while there is no secondary
            // progress.
            var c = Interlocked.Decrement(ref _callLevel);
            var flag = c > 0;
            Busy.Set(flag);

            if (!flag)
            {
                Extensions.SafeDispose(ref _internalRegion);
                _internalProgress.Set(null);
            }
        }

        protected void MarkToInitialize(LTSContent<T> item)
        {
            // Marks an entry so that its next secondary sync processes it even without file
            // changes; marking twice is the same as marking once.
            _toInitialize.TryAdd(item, true);
        }

        protected bool CheckIfToInitialize(LTSContent<T> item)
        {
            // Returns whether the mark was set, and removes it.
            return _toInitialize.TryRemove(item, out _);
        }

        public void RegisterItem(LTSFile file, T item)
        {
            // Stores an externally built item under the file's key, replacing any existing entry,
            // and pins the key so the file passes the name filters in later passes. The key is
            // appended to Pinned on every call.
            var key = GetKey(file);
            lock (Pinned)
            {
                Pinned.Add(key);
            }
            var newItem = new LTSContent<T>(file, item);
            Files.AddOrUpdate(key, _ => newItem, (_, _) => newItem);
        }
        
        /// <summary>
        /// Extracts content from <see cref="LTSContent{T}"/> and uses it as an argument to <see cref="Action{T}"/>
        /// </summary>
        protected static Action<LTSContent<TItem>, LTSContent<TItem>> Adapt<TItem>(Action<TItem, TItem> action)
            where TItem : class
        {
            // A null action yields a null updater, which makes a full rescan reload changed files
            // instead of merging them.
            if (action == null) return null;
            // The updater is called as (new, existing), so action receives the newly loaded
            // content first. Nothing happens when either content is null.
            return (t1, t2) =>
            {
                var itemInstance = t1.Content;
                var updateInstance = t2.Content;
                if (itemInstance != null && updateInstance != null)
                {
                    action(itemInstance, updateInstance);
                }
            };
        }

        public Task WaitUntilFinishedAsync()
        {
            // Waits on the operating dispatcher as a whole.
            return CtorArgs.OperatingDispatcher.WaitUntilCompletedAsync();
        }

        public void IgnoreChange(string file, EFileChange change)
        {
            // Empty paths, paths outside Path and NoChange are ignored. Example: calling with
            // Changed and then with Removed for the same path leaves both flags OR-ed together,
            // stamped with the time of the second call.
            if (string.IsNullOrEmpty(file)) return;
            if (!file.StartsWith(Path, StringComparison.OrdinalIgnoreCase)) return;
            if (change == EFileChange.NoChange) return;
            // The key is lower-cased to match GetKey, so lookups in the main pass find it.
            _ignoresChanges.AddOrUpdate(
                file.ToLowerInvariant(),
                _ => new Tuple<EFileChange, DateTime>(change, DateTime.UtcNow),
                (_, prev) => new Tuple<EFileChange, DateTime>(change | prev.Item1, DateTime.UtcNow));
        }

        public void IgnoreChange<TFile>(TFile file, EFileChange change)
            where TFile : LTSFile
        {
            // Convenience overload that uses the file's Path.
            IgnoreChange(file.Path, change);
        }

        #endregion
    }
}
