/*
 * Turns file transfer requests into items on the shared data transfer queue and lets callers abort
 * queued items, either one by one or by the project they belong to. Upload contexts hold either a
 * file handle or an in-memory byte array, and the private DataUpload/DataDownload helpers pick the
 * matching queue item constructor and Queue.Add overload. The picture helpers build on this path:
 * PictureUploader picks a file, checks its size against a limit, and sends it through
 * PictureUpload and FastUpload. Abort methods set the Aborted flag on matching queue items and
 * tell the user with a message box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;

namespace Dental.Utils.Portal
{
    public partial class PortalServices
    {
        /// <summary>
        /// Describes one upload. Exactly one of File or FileContent is set, depending on the
        /// constructor used. DataUpload checks File for null to choose between the file-based and
        /// byte-based queue paths.
        /// </summary>
        public class UploadFileContext
        {
            public readonly Guid ID;
            public readonly ProjectFileID? ProjectID;
            public readonly LTSFile File;
            public readonly byte[] FileContent;
            public readonly string SubFolder;
            public readonly string DisplayName;
            public readonly bool HighPriority;
            /// <summary>
            /// Optional sink for transfer progress. It is copied onto the queue item, and a null
            /// value means nothing is reported.
            /// </summary>
            public readonly ISyncPropertyByType<float?> Progress;

            public UploadFileContext(Guid id, ProjectFileID? projectID, LTSFile file, string subFolder, string displayName, bool highPriority = true, ISyncPropertyByType<float?> progress = null)
            {
                ID = id;
                ProjectID = projectID;
                File = file;
                SubFolder = subFolder;
                DisplayName = displayName;
                HighPriority = highPriority;
                Progress = progress;
            }

            public UploadFileContext(Guid id, ProjectFileID? projectID, byte[] fileContent, string subFolder, string displayName, bool highPriority = true, ISyncPropertyByType<float?> progress = null)
            {
                ID = id;
                ProjectID = projectID;
                FileContent = fileContent;
                SubFolder = subFolder;
                DisplayName = displayName;
                HighPriority = highPriority;
                Progress = progress;
            }
        }

        /// <summary>
        /// Adds a typed payload that travels with the upload on a DataTransferQueueItemWithPayload.
        /// Neither constructor forwards a progress sink, so Progress is always null here.
        /// </summary>
        public class UploadFileContextWithPayload<T> : UploadFileContext
        {
            public UploadFileContextWithPayload(Guid id, ProjectFileID? projectID, LTSFile file, string subFolder, string displayName, T payload, bool highPriority = true) : base(id, projectID, file, subFolder, displayName, highPriority)
            {
                Payload = payload;
            }

            public UploadFileContextWithPayload(Guid id, ProjectFileID? projectID, byte[] fileContent, string subFolder, string displayName, T payload, bool highPriority = true) : base(id, projectID, fileContent, subFolder, displayName, highPriority)
            {
                Payload = payload;
            }

            public T Payload { get; set; }
        }

        /// <summary>
        /// Read on every access from the application initializer, so all callers share a single
        /// queue.
        /// </summary>
        public DataTransferQueue Queue => AppInitializer.Instance.Queue;

        /// <summary>
        /// The pos and count arguments default to 0 and 1, meaning a single-item batch. Uploads
        /// always pass stopWatching: false.
        /// </summary>
        private Task<Tuple<bool, IPortalResult, Exception>> DataUpload<TOut>(string request, UploadFileContext ctx, bool sync, bool suppressNotification = false, int pos = 0, int count = 1) where TOut : IPortalResult, new()
        {
            // For byte-array uploads the queue item gets DisplayName in the file position, and the
            // bytes are handed over separately.
            if (ctx.File == null)
                return Queue.Add<TOut>(new DataTransferQueueItem(request, ctx.ID, ctx.ProjectID, ctx.DisplayName, ctx.SubFolder, ctx.DisplayName, pos, count, suppressNotification) { Progress = ctx.Progress }, sync, ctx.FileContent, stopWatching: false);

            return Queue.Add<TOut>(new DataTransferQueueItem(request, ctx.ID, ctx.ProjectID, ctx.File, ctx.SubFolder, ctx.DisplayName, pos, count, suppressNotification) { Progress = ctx.Progress }, sync, ctx.File, stopWatching: false);
        }

        private Task<Tuple<bool, IPortalResult, Exception>> DataUpload<T, TOut>(string request, UploadFileContextWithPayload<T> ctx, bool suppressNotification = false, int pos = 0, int count = 1) where TOut : IPortalResult, new()
        {
            if (ctx.File == null)
                return Queue.Add<T, TOut>(new DataTransferQueueItemWithPayload<T>(request, ctx.ID, ctx.ProjectID, ctx.DisplayName, ctx.SubFolder, ctx.DisplayName, ctx.Payload, pos, count, suppressNotification) { Progress = ctx.Progress }, ctx.FileContent, stopWatching: false);

            return Queue.Add<T, TOut>(new DataTransferQueueItemWithPayload<T>(request, ctx.ID, ctx.ProjectID, ctx.File, ctx.SubFolder, ctx.DisplayName, ctx.Payload, pos, count, suppressNotification) { Progress = ctx.Progress }, ctx.File, stopWatching: false);
        }

        /// <summary>
        /// Unlike uploads, downloads let the caller choose stopWatching.
        /// </summary>
        private Task<Tuple<bool, IPortalResult, Exception>> DataDownload<TOut>(bool stopWatching, string request, DownloadFileContext ctx, bool sync, int pos = 0, int count = 1) where TOut : IPortalResult, new()
        {
            return Queue.Add<TOut>(new DataTransferQueueItem(request, ctx.ID, ctx.ProjectID, ctx.Folder, ctx.Filename, ctx.SubFolder, ctx.FileSize, ctx.DisplayName, pos, count) { Progress = ctx.Progress }, sync, stopWatching);
        }

        private Task<Tuple<bool, IPortalResult, Exception>> DataDownload<T, TOut>(bool stopWatching, string request, DownloadFileContextWithPayload<T> ctx, int pos = 0, int count = 1) where TOut : IPortalResult, new()
        {
            return Queue.Add<T, TOut>(new DataTransferQueueItemWithPayload<T>(request, ctx.ID, ctx.ProjectID, ctx.Folder, ctx.Filename, ctx.SubFolder, ctx.FileSize, ctx.DisplayName, ctx.Payload, pos, count) { Progress = ctx.Progress }, stopWatching);
        }

        public async Task<bool> AbortUpload(Guid fileID)
        {
            // The first entry of the queue is excluded from the search, so these abort methods
            // never flag it.
            var dq = Queue.GetQueue().Skip(1).FirstOrDefault(q => q.IsUpload && q.ID == fileID);
            if (dq == null)
                return false;
            // If the item belongs to a project, every upload of that project is aborted and the
            // user sees a count message rather than a per-file one.
            if (dq.ProjectFileID.HasValue)
                return await AbortUploadByProjectID(dq.ProjectFileID.Value);
            dq.Aborted = true;
            await Popups.MessageBox.ShowOkAsync(Resources.GetString("UploadAborted_Title"), Resources.GetString("UploadAborted_Text", dq.Filename));
            return true;
        }

        public Task<bool> AbortUploadByProjectID(ProjectFileID projectID)
        {
            return AbortUploadByProjectID(projectID.Server, false);
        }

        /// <summary>
        /// Every matching item is flagged before the empty check. The method returns false when
        /// nothing matched, and then no message is shown.
        /// </summary>
        public async Task<bool> AbortUploadByProjectID(Guid id, bool silentAbort = false)
        {
            var dqList = Queue.GetQueue().Skip(1).Where(q => q.IsUpload && q.ProjectFileID?.Server == id).ToList();
            foreach (var dq in dqList)
                dq.Aborted = true;
            if (!dqList.Any())
                return false;
            if (!silentAbort)
                await Popups.MessageBox.ShowOkAsync(Resources.GetString("UploadAborted_Title"), Resources.GetString("UploadsAborted_Text", dqList.Count));
            return true;
        }

        public async Task<bool> AbortDownload(Guid fileID)
        {
            var dq = Queue.GetQueue().Skip(1).FirstOrDefault(q => q.IsDownload && q.ID == fileID);
            if (dq == null)
                return false;
            if (dq.ProjectFileID.HasValue)
                return await AbortDownloadByProjectID(dq.ProjectFileID.Value);
            dq.Aborted = true;
            await Popups.MessageBox.ShowOkAsync(Resources.GetString("DownloadAborted_Title"), Resources.GetString("DownloadAborted_Text", dq.Filename));
            return true;
        }

        public Task<bool> AbortDownloadByProjectID(ProjectFileID projectID)
        {
            return AbortDownloadByProjectID(projectID.Server);
        }

        public async Task<bool> AbortDownloadByProjectID(Guid id)
        {
            var dqList = Queue.GetQueue().Skip(1).Where(q => q.IsDownload && q.ProjectFileID?.Server == id).ToList();
            foreach (var dq in dqList)
                dq.Aborted = true;
            if (!dqList.Any())
                return false;
            await Popups.MessageBox.ShowOkAsync(Resources.GetString("DownloadAborted_Title"), Resources.GetString("DownloadsAborted_Text", dqList.Count));
            return true;
        }

        /// <summary>
        /// Returns null when there is no picture ID, so callers can bind to an optional image.
        /// </summary>
        public Uri PictureUri(Guid? pictureID, int? width = null, int? height = null)
        {
            if (!pictureID.HasValue)
                return null;

            return PictureUri(pictureID.Value, width, height);
        }

        private Uri PictureUri(Guid pictureID, int? width = null, int? height = null)
        {
            // The random query value makes each generated URI different from the last. The width
            // and height values are left empty in the query when they are null.
            return GetServiceURI($"api/Service/Picture?pictureID={pictureID}&random={_rand.Next()}&width={width}&height={height}");
        }

        public Task<PortalResult<string>> PictureBase64(Guid pictureID)
        {
            return FastCall<string>("api/Service/PictureBase64", PortalRequests.Get<Guid>(pictureID));
        }

        public Task<PortalResult> PictureUpload(Guid pictureID, LTSFile imgFile)
        {
            // Uploads with no ProjectFileID, with the file name as display name, and synchronously
            // (sync true). The server receives the picture ID and file name as the payload tuple.
            return FastUpload<(Guid pictureID, string imgFile)>("api/Service/PictureUploadWithFileName", new UploadFileContextWithPayload<(Guid, string)>(pictureID, null, imgFile, null, imgFile.Name, (pictureID, imgFile.Name)), true);
        }

        /// <summary>
        /// Select a picture, if recommended File Size is set, will prompt if selected file is bigger than recommended size
        /// </summary>
        /// <param name="recommendedFileSize">The value of the recommended file size as String in Kbytes</param>
        public async Task<Guid?> PictureUploader(DialogID dialogID, string recommendedFileSize = "0")
        {
            // The busy message stays up until the method returns, including on early returns.
            using var bmr = new BusyMessage.RegionByResource("BusyMessage_FileUpload", false);
            var file = await DataStorage.PickFileAsync(dialogID, exts: new[] { ".png", ".jpg" }, view: PickerViewMode.Thumbnail, loc: PickerLocationId.PicturesLibrary);
            if (file == null)
                return null;

            // A limit that is zero or not a number turns the size check off.
            if (long.TryParse(recommendedFileSize, out var recommendedFileSizeLong) && recommendedFileSizeLong != 0)//only compare if recommendedFileSizeLong is not zero
            {
                // Bytes are divided by 1000 using integer division. For example, 2,000,999 bytes
                // gives 2000, which does not exceed a limit of "2000", while 2,500,000 bytes gives
                // 2500 and triggers the prompt.
                var size = (await file.GetSizeAsync()) / 1000;
                if (size > recommendedFileSizeLong)
                {
                    var result = await Popups.MessageBox.ShowYesNoAsync(Resources.GetString("PictureUpload_FileToBig_Title"), Resources.GetString("PictureUpload_FileToBig", recommendedFileSize));
                    if (result == EDialogResult.No)
                        return null;
                }
            }
            // The picture ID is created on the client and returned only if the server reports
            // Success. Otherwise the result is null, just as it is when the pick is cancelled or
            // the user declines.
            var pictureID = Guid.NewGuid();

            return (await PictureUpload(pictureID, file)).ServerResult == EResult.Success ? pictureID : null;
        }
    }
}
