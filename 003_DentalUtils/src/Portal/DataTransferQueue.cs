/*
 * Runs portal uploads and downloads either at once or through a background dispatcher, and keeps
 * the deferred items in an XML file so they survive a restart. Callers go through the Add
 * overloads, which first stage the upload content as a temporary file in a local folder and then
 * either transfer it directly or enqueue it. Each transfer sends the file through PortalServices
 * and, for downloads, moves the result to its destination folder. It then fires the end callbacks
 * and lowers a per-project pending counter. Every start raises that counter and every end lowers
 * it, and the started, ended and state-changed events fire only when a project's count leaves or
 * reaches zero.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;

namespace Dental.Utils.Portal;

/// <summary>
/// Instances are created only through InitializeAsync, because the private constructor does not
/// load the saved queue.
/// </summary>
public class DataTransferQueue : IDisposable
{
    #region Members & Init

    /// <summary>
    /// Cached by GetFolderAsync on first use; null until then.
    /// </summary>
    private LTSFolder _folder;
    private readonly string _filename;
    /// <summary>
    /// A project with no ProjectFileID is counted under Guid.Empty. An entry is removed when its
    /// count reaches zero, so every key here has a count of at least one, and the same IDs are kept
    /// in _pendingProjects for IsPending.
    /// </summary>
    private readonly Dictionary<Guid, int> _pendingOperations = new ();                              // GUID=Project ID, int=Counter of pending operations

    // ReSharper disable once InconsistentlySynchronizedField
    private readonly HashSet<Guid> _pendingProjects = new ();

    /// <summary>
    /// OperationStartedAsync fires when a project's count goes from 0 to 1 and OperationEndedAsync
    /// when it returns to 0; StateChangedAsync fires in both cases, after Started and before Ended.
    /// </summary>
    public readonly AsyncEventHandler<Guid> OperationStartedAsync = new ();
    public readonly AsyncEventHandler<Guid> OperationEndedAsync = new ();
    public readonly AsyncEventHandler<Guid> StateChangedAsync = new ();

    /// <summary>
    /// Holds only the items scheduled through AddTask, not direct transfers, and is the snapshot
    /// written to the file by SaveQueueAsync.
    /// </summary>
    private readonly ConcurrentQueue<DataTransferQueueItem> _runningQueue = new ();
    /// <summary>
    /// Serialises reading and writing of the queue file between LoadQueueAsync and SaveQueueAsync.
    /// </summary>
    private readonly AsyncLock _fileLocker = new ();
    
    private readonly AsyncTaskDispatcher _dispatcher = new (null);
    
    /// <summary>
    /// Any failure, including a missing folder or unreadable XML, is logged and leaves the queue
    /// with whatever items were already added.
    /// </summary>
    private async Task LoadQueueAsync()
    {
        try
        {
            using (await _fileLocker.LockAsync())
            {
                // A missing file means nothing was saved, and the method returns without adding
                // items.
                LTSFile file = await (await GetFolderAsync()).TryGetFileAsync(_filename);
                if (file != null)
                {
                    byte[] fileContent = await DataStorage.ReadBinaryFileAsync(file);
                    using (MemoryStream memoryStream = new MemoryStream(fileContent))
                    {
                        using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(memoryStream, new XmlDictionaryReaderQuotas()))
                        {
                            DataContractSerializer ser = new DataContractSerializer(typeof(List<DataTransferQueueItem>));
                            // The true argument makes ReadObject check that the root element
                            // matches the List type before reading.
                            List<DataTransferQueueItem> items = (List<DataTransferQueueItem>)ser.ReadObject(reader, true);
                            // Each reloaded item is rescheduled on the dispatcher in its saved
                            // order.
                            foreach (DataTransferQueueItem item in items)
                            {
                                // Reloaded items are counted as pending here, because
                                // DataTransferAsync calls OnEndingItemAsync for them.
                                await OnStartingItemAsync(item);
                                AddTask<PortalResult>(item);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }
    }

    /// <summary>
    /// The result is false when serialisation or writing fails; the exception is logged rather than
    /// thrown, so callers in the dispatcher and in Suspending are not interrupted.
    /// </summary>
    private async Task<bool> SaveQueueAsync()
    {
        try
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(List<DataTransferQueueItem>));
                // Serialisation runs outside the file lock on a snapshot taken by ToArray, so
                // items enqueued or dequeued later are not in this write.
                dataContractSerializer.WriteObject(memoryStream, _runningQueue.ToArray().ToList());
                using (await _fileLocker.LockAsync())
                {
                    await DataStorage.WriteFileAsync(await GetFolderAsync(), _filename, memoryStream.ToArray());
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
            return false;
        }
    }

    /// <summary>
    /// Enqueues the item and schedules its transfer; the caller, not this method, must already have
    /// raised the pending counter with OnStartingItemAsync.
    /// </summary>
    private void AddTask<TOut>(DataTransferQueueItem item) where TOut : IPortalResult, new()
    {
        _runningQueue.Enqueue(item);
        // Exceptions from the transfer are written to the log here so that the finally block still
        // runs and the dispatcher keeps working.
        _dispatcher.Add(async (_, _) =>
        {
            try
            {
                await DataTransferAsync<TOut>(item);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine($"{nameof(DataTransferQueue)}.{nameof(AddTask)} *** SEVERE *** Encountered exception {ex}");
            }
            finally
            {
                // After the transfer one item is taken off the head of the running queue and the
                // new state is saved, whether the transfer succeeded or not.
                _runningQueue.TryDequeue(out item);
                await SaveQueueAsync();
            }
        });
    }

    private DataTransferQueue(string filename)
    {
        _filename = filename;
        // The queue is saved whenever the app is suspending; Dispose removes this handler again.
        AppLifetime.Suspending.Add(SaveQueueAsync);
    }

    /// <summary>
    /// Builds the queue and reloads any saved items before returning it, so callers get a queue
    /// that already has its earlier work scheduled.
    /// </summary>
    public static async Task<DataTransferQueue> InitializeAsync(string filename)
    {
        DataTransferQueue queue = new DataTransferQueue(filename);
        await queue.LoadQueueAsync();
        return queue;
    }

    public void Dispose()
    {
        AppLifetime.Suspending.Remove(SaveQueueAsync);
    }
    #endregion Members & Init

    #region Add to Queue

    /// <summary>
    /// The pending counter is raised before anything else, so IsPending is true from this point
    /// until the matching OnEndingItemAsync.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<TOut>(DataTransferQueueItem item, bool sync, bool stopWatching)
        where TOut : IPortalResult, new()
    {
        await OnStartingItemAsync(item);

        try
        {
            // Synchronous calls and high-priority uploads bypass the dispatcher and return the
            // real transfer result; all other items are queued.
            if (sync || (item.IsUpload && item.HighPriority))
            {
                return await DataTransferAsync<TOut>(item, stopWatching);
            }

            // The item is queued before the save, so the new file already contains it.
            AddTask<TOut>(item);
            await SaveQueueAsync();
            // For a queued item this Success means only that it was accepted; the transfer result
            // arrives later through the end callback.
            return new (true, new TOut {ServerResult = EResult.Success}, null);
        }
        catch (Exception ex)
        {
            // Balances the OnStartingItemAsync above when queuing or the direct transfer throws.
            await OnEndingItemAsync(item);
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }
    }

    /// <summary>
    /// Items with a payload are never queued; they are transferred at once with the payload
    /// attached.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<T, TOut>(DataTransferQueueItemWithPayload<T> item, bool stopWatching)
        where TOut : IPortalResult, new()
    {
        // Progress is set to 0 before the transfer and cleared to null in the finally block,
        // whatever the outcome.
        item?.Progress?.Set(0.0f);
        await OnStartingItemAsync(item);

        try
        {
            return await DataTransferAsync<T, TOut>(item, stopWatching);
        }
        catch (Exception ex)
        {
            await OnEndingItemAsync(item);
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }
        finally
        {
            item?.Progress?.Set(null);
        }
    }

    /// <summary>
    /// Raises the pending count for the item's project; for example, two items for project P give
    /// counts 1 then 2, and only the first raises the started and state-changed events.
    /// </summary>
    private async Task OnStartingItemAsync(DataTransferQueueItem item)
    {
        Guid localID = item.ProjectFileID?.Client ?? Guid.Empty;
        bool first;
        // The HashSet also guards _pendingOperations, so both collections change together under
        // this one lock.
        lock (_pendingProjects)
        {
            int counter;

            if (_pendingOperations.TryGetValue(localID, out counter))
            {
                counter++;
                _pendingOperations[localID] = counter;
            }
            else
            {
                counter = 1;
                _pendingOperations.Add(localID, counter); // GUID=Project ID, int=Counter of pending operations
            }

            // Only the change from 0 to 1 counts as first; the events are raised after the lock is
            // released so handlers don't run inside it.
            first = counter == 1;

            if (first)
            {
                _pendingProjects.Add(localID);
            }
        }

        if (first)
        {
            await OperationStartedAsync.InvokeAsync(localID);
            await StateChangedAsync.InvokeAsync(localID);
        }
    }

    /// <summary>
    /// Lowers the pending count; for the two items of project P above, the counts go 2 then 1 then
    /// 0, and only the last call removes P and fires the events.
    /// </summary>
    private async Task OnEndingItemAsync(DataTransferQueueItem item)
    {
        Guid localID = item.ProjectFileID?.Client ?? Guid.Empty;
        bool last;
        lock (_pendingProjects)
        {
            int counter;
            // TryGetValue sets counter to 0 when there is no entry, so in that case the log line
            // is written and counter stays 0 for the check below.
            if (_pendingOperations.TryGetValue(localID, out counter))
            {
                --counter;
                if (counter == 0)
                {
                    _pendingOperations.Remove(localID);
                }
                else
                {
                    _pendingOperations[localID] = counter;
                }
            }
            else
            {
                RunningLog.Instance.WriteLine($"Logical problem in the {nameof(DataTransferQueue)}: the index on ending item is negative");
            }

            // A count of zero marks the project as no longer pending.
            last = counter == 0;

            if (last)
            {
                _pendingProjects.Remove(localID);
            }
        }

        if (last)
        {
            await StateChangedAsync.InvokeAsync(localID);
            await OperationEndedAsync.InvokeAsync(localID);
        }
    }

    /// <summary>
    /// Downloads skip the file step; uploads first copy the given file into the transfer folder
    /// under the item's temporary name, which is where UploadItemAsync looks for it.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<TOut>(DataTransferQueueItem item, bool sync, LTSFile uploadFile, bool stopWatching)
        where TOut : IPortalResult, new()
    {
        try
        {
            if (item.IsDownload)
            {
                return await Add<TOut>(item, sync, stopWatching);
            }

            // An upload whose file is null or not available falls through to the ClientError
            // result with no exception.
            if (uploadFile != null && uploadFile.IsAvailable)
            {
                Tuple<bool, Exception> moveFile = await MoveUploadFile(item, uploadFile);
                return moveFile.Item1 ? await Add<TOut>(item, sync, stopWatching) : new (false, new TOut {ServerResult = EResult.ClientError}, moveFile.Item2);
            }
        }
        catch (Exception ex)
        {
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }

        return new (false, new TOut {ServerResult = EResult.ClientError}, null);
    }

    /// <summary>
    /// Writes the given bytes as the temporary upload file; null or empty content returns
    /// ClientError with no exception, whatever the item's direction.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<TOut>(DataTransferQueueItem item, bool sync, byte[] uploadFileContent, bool stopWatching) 
        where TOut : IPortalResult, new()
    {
        try
        {
            if (uploadFileContent != null && uploadFileContent.Length > 0)
            {
                Tuple<bool, Exception> moveFile = await MoveUploadFile(item, uploadFileContent);
                return moveFile.Item1 ? await Add<TOut>(item, sync, stopWatching) : new (false, new TOut {ServerResult = EResult.ClientError}, moveFile.Item2);
            }
        }
        catch (Exception ex)
        {
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }

        return new (false, new TOut {ServerResult = EResult.ClientError}, null);
    }

    /// <summary>
    /// The payload version of the file overload: downloads go straight to the payload Add, uploads
    /// are copied to the temporary file first.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<T, TOut>(DataTransferQueueItemWithPayload<T> item, LTSFile uploadFile, bool stopWatching) 
        where TOut : IPortalResult, new()
    {
        try
        {
            if (item.IsDownload)
            {
                return await Add<T, TOut>(item, stopWatching);
            }

            if (uploadFile != null && uploadFile.IsAvailable)
            {
                Tuple<bool, Exception> moveFile = await MoveUploadFile(item, uploadFile);
                return moveFile.Item1 ? await Add<T, TOut>(item, stopWatching) : new (false, new TOut {ServerResult = EResult.ClientError}, moveFile.Item2);
            }
        }
        catch (Exception ex)
        {
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }

        return new (false, new TOut {ServerResult = EResult.ClientError}, null);
    }

    /// <summary>
    /// The payload version of the byte overload, with the same handling of null or empty content.
    /// </summary>
    public async Task<Tuple<bool, IPortalResult, Exception>> Add<T, TOut>(DataTransferQueueItemWithPayload<T> item, byte[] uploadFileContent, bool stopWatching)
        where TOut : IPortalResult, new()
    {
        try
        {
            if (uploadFileContent != null && uploadFileContent.Length > 0)
            {
                Tuple<bool, Exception> moveFile = await MoveUploadFile(item, uploadFileContent);
                return moveFile.Item1 ? await Add<T, TOut>(item, stopWatching) : new (false, new TOut {ServerResult = EResult.ClientError}, moveFile.Item2);
            }
        }
        catch (Exception ex)
        {
            return new (false, new TOut {ServerResult = EResult.ClientError}, ex);
        }

        return new (false, new TOut {ServerResult = EResult.ClientError}, null);
    }

    #endregion Add to Queue

    #region Access to Queue

    /// <summary>
    /// Returns a snapshot, so later changes to the queue are not reflected in the array.
    /// </summary>
    public DataTransferQueueItem[] GetQueue()
    {
        return _runningQueue.ToArray();
    }

    /// <summary>
    /// Reports whether the project has at least one started and not yet ended transfer, queued or
    /// direct.
    /// </summary>
    public bool IsPending(Guid pid)
    {
        lock (_pendingProjects)
        {
            return _pendingProjects.Contains(pid);
        }
    }

    public bool IsWorking()
    {
        return _dispatcher.Runs.Value;
    }

    #endregion Access to Queue

    #region Temporary Files & Data Transfer
    
    /// <summary>
    /// Creates the folder under the local data folder on first call and reuses it after;
    /// OpenIfExists keeps existing staged files.
    /// </summary>
    public async Task<LTSFolder> GetFolderAsync()
    {
        return _folder ?? (_folder = await (await DataStorage.LocalFolder.GetLTSAsync()).CreateFolderAsync("DataTransferQueue", CreationCollisionOption.OpenIfExists));
    }
    
    /// <summary>
    /// Sends the staged temporary file; a missing or unavailable file gives ClientError with a
    /// FileNotFoundException naming the expected path.
    /// </summary>
    private async Task<Tuple<IPortalResult, Exception>> UploadItemAsync<TOut>(DataTransferQueueItem item) where TOut : IPortalResult, new()
    {
        LTSFolder folder = await GetFolderAsync();
        LTSFile file = await folder.TryGetFileAsync(item.TemporaryFilename);

        if (file == null || !file.IsAvailable)
        {
            return new (new TOut {ServerResult = EResult.ClientError}, new FileNotFoundException(nameof(UploadItemAsync), Legacy.CombinePaths(folder.Path, item.TemporaryFilename)));
        }

        // Set before the try so that the finally block and the catch have a result even when
        // PutAction throws.
        TOut res = new TOut {ServerResult = EResult.ClientError};

        try
        {
            res = await PortalServices.Instance.PutAction<TOut>(item, file);
            return new (res, null);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine("Exception while uploading file!\n" + ex.ToString());
            return new (res, ex);
        }
        finally
        {
            // The staged file is deleted only after a successful upload, so after a failure it
            // stays in place.
            if (res.Success)
            {
                await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        }
    }
    
    /// <summary>
    /// Unlike the version without payload, this one deletes the staged file in the finally block
    /// after any upload attempt, successful or not.
    /// </summary>
    private async Task<Tuple<IPortalResult, Exception>> UploadItemAsync<T, TOut>(DataTransferQueueItemWithPayload<T> item) 
        where TOut : IPortalResult, new()
    {
        LTSFolder folder = await GetFolderAsync();
        LTSFile file = await folder.TryGetFileAsync(item.TemporaryFilename);

        if (file == null || !file.IsAvailable)
        { 
            return new (new TOut {ServerResult = EResult.ClientError}, new FileNotFoundException(nameof(UploadItemAsync), Legacy.CombinePaths(folder.Path, item.TemporaryFilename)));
        }

        

        try
        {
            TOut res = await PortalServices.Instance.PutAction<T, TOut>(item, file, d => PortalRequests.Get<T>(item.Payload));
            return new (res, null);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine("Exception while uploading file!\n" + ex.ToString());
            return new (new TOut {ServerResult = EResult.ClientError}, ex);
        }
        finally
        {
            await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
        }
    }

    /// <summary>
    /// Downloads into a temporary file in the transfer folder; the result is Success only when
    /// PutAction returns a file, and that file is later moved by MoveDownloadFileAsync.
    /// </summary>
    private async Task<Tuple<LTSFile, PortalResult, Exception>> DownloadItemAsync(DataTransferQueueItem item)
    {
        LTSFolder folder = await GetFolderAsync();

        try
        {
            LTSFile file = await folder.CreateFileAsync(item.TemporaryFilename, CreationCollisionOption.ReplaceExisting);
            LTSFile downloadedFile = await PortalServices.Instance.PutAction(item, file.Path);
            return new (downloadedFile, new PortalResult {ServerResult = (downloadedFile != null) ? EResult.Success : EResult.ClientError}, null);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine("Exception while downloading file!\n" + ex.ToString());
            EResult errorResult = EResult.ClientError;
            // The status code is read from the exception's Data entry "StatusCode" and compared by
            // name text, so a stored value whose ToString gives "PreconditionFailed" maps to
            // NoSpace and anything else stays ClientError.
            if (ex?.Data?.Contains("StatusCode") == true)
            {
                object sc = ex.Data["StatusCode"];
                if (sc != null)
                {
                    if (sc.ToString().Equals(HttpStatusCode.PreconditionFailed.ToString()))
                    {
                        errorResult = EResult.NoSpace;
                    }
                }
            }

            return new (null, new PortalResult {ServerResult = errorResult}, ex);
        }
    }

    /// <summary>
    /// Same as the version without payload, but sends the payload with the request.
    /// </summary>
    private async Task<Tuple<LTSFile, PortalResult, Exception>> DownloadItemAsync<T>(DataTransferQueueItemWithPayload<T> item)
    {
        LTSFolder folder = await GetFolderAsync();

        try
        {
            LTSFile file = await folder.CreateFileAsync(item.TemporaryFilename, CreationCollisionOption.ReplaceExisting);
            LTSFile downloadedFile = await PortalServices.Instance.PutAction(item, file.Path, d => PortalRequests.Get(item.Payload));
            return new (downloadedFile, new PortalResult {ServerResult = (downloadedFile != null) ? EResult.Success : EResult.ClientError}, null);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine("Exception while downloading file!\n" + ex.ToString());
            EResult errorResult = EResult.ClientError;
            if (ex?.Data?.Contains("StatusCode") == true)
            {
                object sc = ex.Data["StatusCode"];
                if (sc != null)
                {
                    // The payload version also maps NotAcceptable to FilePending.
                    if (sc.ToString().Equals(HttpStatusCode.PreconditionFailed.ToString()))
                    {
                        errorResult = EResult.NoSpace;
                    }
                    else if (sc.ToString().Equals(HttpStatusCode.NotAcceptable.ToString()))
                    {
                        errorResult = EResult.FilePending;
                    }
                }
            }

            return new (null, new PortalResult {ServerResult = errorResult}, ex);
        }
    }

    /// <summary>
    /// Moves the downloaded temporary file to Folder plus SubFolder, replacing any file with the
    /// same name there; any failure comes back as ClientError with its exception.
    /// </summary>
    private async Task<Tuple<EResult, Exception>> MoveDownloadFileAsync(DataTransferQueueItem item, LTSFile file)
    {
        try
        {
            LTSFolder target2Folder = await (await LTSFolder.GetFolderFromPathAsync(item.Folder)).GetMixedFolderAsync(item.SubFolder);
            LTSFile target2File = await target2Folder.CreateFileAsync(item.Filename, CreationCollisionOption.ReplaceExisting);
            await file.MoveAndReplaceAsync(target2File);
            return new (EResult.Success, null);
        }
        catch (Exception ex)
        {
            return new (EResult.ClientError, ex);
        }
    }

    /// <summary>
    /// Despite the name, the source file is copied, not moved, so the caller's file stays where it
    /// is.
    /// </summary>
    private async Task<Tuple<bool, Exception>> MoveUploadFile(DataTransferQueueItem item, LTSFile file)
    {
        try
        {
            LTSFolder folder = await GetFolderAsync();
            LTSFile target = await folder.CreateFileAsync(item.TemporaryFilename, CreationCollisionOption.ReplaceExisting);
            await file.CopyAndReplaceAsync(target);
            return new (true, null);
        }
        catch (Exception ex)
        {
            return new (false, ex);
        }
    }

    /// <summary>
    /// Writes the raw bytes into the temporary upload file, replacing an older file with the same
    /// name.
    /// </summary>
    private async Task<Tuple<bool, Exception>> MoveUploadFile(DataTransferQueueItem item, byte[] content)
    {
        try
        {
            LTSFolder folder = await GetFolderAsync();
            LTSFile target = await folder.CreateFileAsync(item.TemporaryFilename, CreationCollisionOption.ReplaceExisting);
            await DataStorage.WriteFileRawAsync(target, content);
            return new (true, null);
        }
        catch (Exception ex)
        {
            return new (false, ex);
        }
    }

    #endregion Temporary Files & Data Transfer

    #region Queue Processing

    /// <summary>
    /// Runs one transfer, either from the dispatcher or directly from Add, and always ends the
    /// item's pending count exactly once along the paths below: either in the abort branch or in
    /// FinishTransferAsync.
    /// </summary>
    private async Task<Tuple<bool, IPortalResult, Exception>> DataTransferAsync<TOut>(DataTransferQueueItem item, bool stopWatching = true)
        where TOut : IPortalResult, new()
    {
        // abort check
        if (item.Aborted)
        {
            // Aborted items return before the begin callback and before FinishTransferAsync.
            // OnEndingItemAsync is called here so that the project's pending counter is lowered.
            await OnEndingItemAsync(item);
            return new (true, new TOut { ServerResult = EResult.Success }, null);
        }

        // The begin callback also reports progress 0 before any network work starts.
        InvokeBeginCallBack(item);

        LTSFile file2Move = null;
        // Starts as ClientError so that a thrown transfer still produces a failure result.
        IPortalResult pr = new TOut {ServerResult = EResult.ClientError};
        Exception ex = null;

        try
        {
            if (item.IsUpload)
            {
                (pr, ex) = await UploadItemAsync<TOut>(item);
            }
            else
            {
                (file2Move, pr, ex) = await DownloadItemAsync(item);
            }
        }
        catch (Exception ex2)
        {
            ex = ex2;
            file2Move = null;
        }
        finally
        {
            if (item.IsUpload)
            {
                // don't stop watching for upload operations
                stopWatching = false;
            }

            // A download whose target path is not inside the raw root folder is finished without
            // PerformIOAsync.
            if (item.IsDownload)
            {
                // For example, Folder "C:\Data", no SubFolder and Filename "a.stl" give
                // "C:\Data\a.stl", which stays on the PerformIOAsync path when the root path is
                // "C:\Data" and stopWatching was true.
                string path = Path.Combine(item.Folder, item.SubFolder ?? string.Empty, item.Filename);

                var rootFolder = DataStorage.GetRawRootFolder();
                if (rootFolder is not null && !path.StartsWith(rootFolder.Path, StringComparison.OrdinalIgnoreCase))
                {
                    stopWatching = false;
                }
            }

            // Only when stopWatching is still true is FinishTransferAsync run through
            // Core.ProjectFile.PerformIOAsync; otherwise it is awaited directly.
            if (stopWatching)
            {
                await Core.ProjectFile.PerformIOAsync(_ => FinishTransferAsync(file2Move, pr, ex));
            }
            else
            {
                await FinishTransferAsync(file2Move, pr, ex);
            }
        }

        // The boolean is true only when the final ServerResult, after any move, is Success.
        return new (pr.ServerResult == EResult.Success, pr, ex);

        // Moves a downloaded file into place, then fires the end callback, and finally lowers the
        // pending count, which is why a caller of DataTransferAsync must not lower it again after
        // success.
        async Task FinishTransferAsync(LTSFile ltsFile, IPortalResult portalResult, Exception exc)
        {
            if (ltsFile != null && item.IsDownload)
            {
                (EResult moveResult, Exception moveException) = await MoveDownloadFileAsync(item, ltsFile);
                // After a move, ServerResult is replaced by the result of Worst over the transfer
                // and move results, and the move exception is used only when the transfer had
                // none.
                portalResult.ServerResult = PortalServices.Instance.Worst(portalResult.ServerResult, moveResult);
                exc ??= moveException;
            }

            await InvokeEndCallBackAsync(item, new CallResult(portalResult.ServerResult, exc));
            await OnEndingItemAsync(item);
        }
    }

    /// <summary>
    /// Follows the same steps as the version without payload but calls the payload upload and
    /// download methods.
    /// </summary>
    private async Task<Tuple<bool, IPortalResult, Exception>> DataTransferAsync<T, TOut>(DataTransferQueueItemWithPayload<T> item, bool stopWatching = true) 
        where TOut : IPortalResult, new()
    {
        if (item.Aborted)
        {
            await OnEndingItemAsync(item);
            return new (true, new TOut { ServerResult = EResult.Success }, null);
        }

        InvokeBeginCallBack(item);

        LTSFile file2Move = null;
        IPortalResult pr = new TOut {ServerResult = EResult.ClientError};
        Exception ex = null;

        try
        {
            if (item.IsUpload)
            {
                (pr, ex) = await UploadItemAsync<T, TOut>(item);
            }
            else
            {
                (file2Move, pr, ex) = await DownloadItemAsync(item);
            }
        }
        catch (Exception ex2)
        {
            ex = ex2;
            file2Move = null;
        }
        finally
        {
            // Same folder and watching rules as the version without payload.
            if (item.IsUpload)
            {
                // don't stop watching for upload operations
                stopWatching = false;
            }

            if (item.IsDownload)
            {
                string path = Path.Combine(item.Folder, item.SubFolder ?? string.Empty, item.Filename);

                var rootFolder = DataStorage.GetRawRootFolder();
                if (rootFolder is not null && !path.StartsWith(rootFolder.Path, StringComparison.OrdinalIgnoreCase))
                {
                    stopWatching = false;
                }
            }

            if (stopWatching)
            {
                await Core.ProjectFile.PerformIOAsync(_ => FinishTransferAsync(file2Move, pr, ex));
            }
            else
            {
                await FinishTransferAsync(file2Move, pr, ex);
            }
        }
        return new (pr.ServerResult == EResult.Success, pr, ex);

        async Task FinishTransferAsync(LTSFile ltsFile, IPortalResult portalResult, Exception exc)
        {
            if (ltsFile != null && item.IsDownload)
            {
                (EResult moveResult, Exception moveException) = await MoveDownloadFileAsync(item, ltsFile);
                portalResult.ServerResult = PortalServices.Instance.Worst(portalResult.ServerResult, moveResult);
                exc ??= moveException;
            }

            await InvokeEndCallBackAsync(item, new CallResult(portalResult.ServerResult, exc));
            await OnEndingItemAsync(item);
        }
    }

    #endregion Queue Processing

    #region invokes

    /// <summary>
    /// Errors thrown by the begin callback are ignored, and the progress-0 callback runs in every
    /// case.
    /// </summary>
    private void InvokeBeginCallBack(DataTransferQueueItem item)
    {
        try
        {
            PortalServices.Instance.DataTransferBeginCallback?.Invoke(item);
        }
        catch
        {
        }
        finally
        {
            InvokeProgressCallBack(item, 0);
        }
    }

    /// <summary>
    /// Errors from the progress callback are ignored, so it cannot stop a transfer.
    /// </summary>
    private void InvokeProgressCallBack(DataTransferQueueItem item, float progress)
    {
        try
        {
            PortalServices.Instance.DataTransferProgressCallback?.Invoke(item, progress);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports progress 1 first, then raises DataTransferEndedAsync with the item and result;
    /// errors from either are ignored, so OnEndingItemAsync still runs afterwards.
    /// </summary>
    private async Task InvokeEndCallBackAsync(DataTransferQueueItem item, CallResult result)
    {
        try
        {
            InvokeProgressCallBack(item, 1);
            await PortalServices.Instance.DataTransferEndedAsync.InvokeAsync(new Tuple<DataTransferQueueItem, CallResult>(item, result));
        }
        catch
        {
        }
    }
    #endregion invokes
}
