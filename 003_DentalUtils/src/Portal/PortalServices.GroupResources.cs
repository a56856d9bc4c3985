/*
 * Wraps group-scoped portal endpoints, mostly as thin calls that pass an endpoint path plus either
 * a request built by PortalRequests.Get or a file context to the shared FastCall, FastUpload,
 * FastDownload, FastDownloads or FastZipUpload helpers. Group translations are kept in
 * _translationCache, which GroupTranslations fills and GroupTranslationImport refreshes after a
 * successful upload. Url mapping calls go through APIService.Instance instead, inside a
 * busy-message region, and a thrown exception becomes a NoServer result. LibraryDownload and
 * DownloadByURI share DownloadByUriCoreAsync, which buffers a whole HTTP response and writes it to
 * a folder. GetHardwareID unpacks the application's hardware token into lists of values keyed by
 * group.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.SuiteAPI;
using Dental.Utils.SuiteAPI.Models;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Profile;
using Windows.Web.Http;

namespace Dental.Utils.Portal
{
    public partial class PortalServices
    {
        #region Group downloads

        /// <summary>
        /// Builds one download context per file and sends them all in a single request; the file
        /// name is used as both target name and display name. A single file with an empty ID makes
        /// the whole call NotValid with nothing downloaded. For example, with three files where the
        /// second has Guid.Empty, the first and third are queued but then discarded.
        /// </summary>
        public async Task<PortalResult> GroupVarianceAnalysisDownload(LTSFolder folder, List<File> files, bool sync = true)
        {
            List<DownloadFileContext> contexts = new List<DownloadFileContext>();
            PortalResult ret = new PortalResult { ServerResult = EResult.Success };

            foreach (File file in files)
            {
                if (file.ID.Value != Guid.Empty)
                {
                    contexts.Add(new DownloadFileContext(file.ID.Value, null, folder, file.FileName.Value, null, 0, file.FileName.Value, null));
                }
                else
                {
                    // The loop keeps going after this, but the check below throws away any
                    // contexts already collected.
                    ret.ServerResult = EResult.NotValid;
                }
            }

            // An empty file list returns Success without contacting the server.
            if (!contexts.Any() || ret.ServerResult != EResult.Success)
            {
                return ret;
            }

            PortalResult downloadResult = await FastDownloads(true, "api/Group/VarianceAnalysisDownload", contexts, sync);
            // ret is still Success here, so Worst merges it with the download's own status to give
            // the final result.
            ret.ServerResult = Worst(ret.ServerResult, downloadResult.ServerResult);
            return ret;
        }

        /// <summary>
        /// No file ID exists for a generated form, so a fresh Guid identifies the context. The
        /// payload carries the order, the language and the local UTC offset at the moment of the
        /// call.
        /// </summary>
        public Task<PortalResult> DownloadOrderForm(Guid orderID, Guid languageID, LTSFolder folder, string filename, string displayName, bool sync = true)
        {
            return FastDownload(false, "api/Group/DownloadOrderForm",
                new DownloadFileContextWithPayload<(Guid, Guid, TimeSpan)>(Guid.NewGuid(), null, folder, filename, null, 0, displayName, (orderID, languageID, DateTimeOffset.Now.Offset), null));
        }

        /// <summary>
        /// Same payload shape as the order form: order ID, language ID and the current local UTC
        /// offset.
        /// </summary>
        public Task<PortalResult> DownloadDeclOfConformity(Guid orderID, Guid languageID, LTSFolder folder, string filename, string displayName, bool sync = true)
        {
            return FastDownload(false, "api/Group/DownloadDeclOfConformity",
                new DownloadFileContextWithPayload<(Guid, Guid, TimeSpan)>(Guid.NewGuid(), null, folder, filename, null, 0, displayName, (orderID, languageID, DateTimeOffset.Now.Offset), null));
        }

        /// <summary>
        /// Keyed by the CAD order ID instead of the order ID; the rest of the payload matches the
        /// other generated documents.
        /// </summary>
        public Task<PortalResult> DownloadVarianceAnalysisByCadID(Guid orderCadID, Guid languageID, LTSFolder folder, string filename, string displayName, bool sync = true)
        {
            return FastDownload(false, "api/Group/DownloadVarianceAnalysisByCadID",
                new DownloadFileContextWithPayload<(Guid, Guid, TimeSpan)>(Guid.NewGuid(), null, folder, filename, null, 0, displayName, (orderCadID, languageID, DateTimeOffset.Now.Offset), null));
        }

        #endregion

        #region Orders

        /// <summary>
        /// The server replies with a list of notes for the order, given the new note's content and
        /// the caller's unread note IDs.
        /// </summary>
        public Task<PortalResult<List<OrderNote>>> OrderNoteAdd(Guid orderID, string content, List<Guid> unreadNotes, bool isInternal, bool isCustomer)
        {
            return FastCall<List<OrderNote>>("api/Group/OrderNoteAdd", PortalRequests.Get(orderID, content, unreadNotes, isInternal, isCustomer));
        }

        public Task<PortalResult<(string, string)>> GetTermsLinks(Guid groupID)
        {
            return FastCall<(string, string)>("api/Group/GetTermsLinks", PortalRequests.Get(groupID));
        }

        /// <summary>
        /// sinceUTC is passed through as given, including null.
        /// </summary>
        public Task<PortalResult<List<GroupOrderCount>>> GroupOrderCounts(Guid groupID, int numberOfDays, DateTime? sinceUTC = null)
        {
            return FastCall<List<GroupOrderCount>>("api/Group/GroupOrderCounts", PortalRequests.Get(groupID, numberOfDays, sinceUTC, true));
        }

        public Task<PortalResult<List<GroupOrderReconstructionCount>>> GroupOrderReconstructionCounts(Guid groupID, int numberOfDays, DateTime? sinceUTC = null)
        {
            return FastCall<List<GroupOrderReconstructionCount>>("api/Group/GroupOrderReconstructionCounts", PortalRequests.Get(groupID, numberOfDays, sinceUTC, true));
        }

        /// <summary>
        /// Each Guid key maps to its screenshot files, which are zipped under zipFileName in folder
        /// and sent to the V2 endpoint. The result comes back in the same dictionary shape.
        /// </summary>
        public Task<PortalResult<Dictionary<Guid, List<File>>>> OrderUpdateScreenshots(Guid orderID, LTSFolder folder, Dictionary<Guid, List<File>> files, string zipFileName)
        {
            return FastZipUpload<Dictionary<Guid, List<File>>>("api/Group/OrderUpdateScreenshotV2", orderID, folder, files, zipFileName, true);
        }

        #endregion

        #region Articles and mappings

        public Task<PortalResult<List<Pricelist>>> GroupPricelists(Guid groupID, DateTime? sinceUTC = null)
        {
            return FastCall<List<Pricelist>>("api/Group/ListPricelists", PortalRequests.Get(groupID, sinceUTC));
        }

        /// <summary>
        /// The group ID and both separators travel as the payload next to the CSV file. A fresh
        /// Guid identifies the upload and the file's own name is its display name.
        /// </summary>
        public Task<PortalResult> GroupImportArticles(Guid groupID, LTSFile csvFile, char fieldSep, char decimalSep)
        {
            return FastUpload("api/Group/ImportArticlesExt",
                new UploadFileContextWithPayload<(Guid, char, char)>(Guid.NewGuid(), null, csvFile, (string)null, csvFile.Name, (groupID, fieldSep, decimalSep), true), false);
        }

        /// <summary>
        /// csvFile is used both as the file name written into csvFolder and as the display name.
        /// </summary>
        public Task<PortalResult> GroupExportArticles(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep, char decimalSep)
        {
            return FastDownload(false, "api/Group/ExportArticlesExt",
                new DownloadFileContextWithPayload<(Guid, char, char)>(Guid.NewGuid(), null, csvFolder, csvFile, null, 0, csvFile, (groupID, fieldSep, decimalSep), null));
        }

        /// <summary>
        /// Same as the article import but without a decimal separator in the payload.
        /// </summary>
        public Task<PortalResult> GroupImportMapping(Guid groupID, LTSFile csvFile, char fieldSep)
        {
            return FastUpload("api/Group/ImportMappingExt",
                new UploadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFile, (string)null, csvFile.Name, (groupID, fieldSep), true), false);
        }

        /// <summary>
        /// Mirror of GroupImportMapping; the exported CSV is written to csvFolder under csvFile.
        /// </summary>
        public Task<PortalResult> GroupExportMapping(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep)
        {
            return FastDownload(false, "api/Group/ExportMappingExt",
                new DownloadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFolder, csvFile, null, 0, csvFile, (groupID, fieldSep), null));
        }

        /// <summary>
        /// Targets the specific-mapping endpoint with the same payload as the plain mapping import.
        /// </summary>
        public Task<PortalResult> GroupImportSpecificMapping(Guid groupID, LTSFile csvFile, char fieldSep)
        {
            return FastUpload("api/Group/ImportSpecificMappingExt",
                new UploadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFile, (string)null, csvFile.Name, (groupID, fieldSep), true), false);
        }

        public Task<PortalResult> GroupExportSpecificMapping(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep)
        {
            return FastDownload(false, "api/Group/ExportSpecificMappingExt",
                new DownloadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFolder, csvFile, null, 0, csvFile, (groupID, fieldSep), null));
        }

        /// <summary>
        /// Sends only the group ID; no file is involved.
        /// </summary>
        public Task<PortalResult> GroupClearAllMappings(Guid groupID)
        {
            return FastCall("api/Group/ClearAllMappings", PortalRequests.Get(groupID));
        }

        #endregion

        #region Sales channels

        /// <summary>
        /// Lists the admins of a single sales channel, keyed by the channel ID rather than the
        /// group ID.
        /// </summary>
        public Task<PortalResult<List<User>>> GroupSalesChannelAdmins(Guid channelID, DateTime? sinceUTC = null)
        {
            return FastCall<List<User>>("api/Group/SalesChannelAdmins", PortalRequests.Get(channelID, sinceUTC, true));
        }

        public Task<PortalResult<User>> GroupSalesChannelAdminAdd(Guid channelId, Guid orgMemberId)
        {
            return FastCall<User>("api/Group/SalesChannelAdminAdd", PortalRequests.Get(channelId, orgMemberId));
        }

        public Task<PortalResult> GroupSalesChannelAdminDelete(Guid channelId, Guid orgMemberId)
        {
            return FastCall("api/Group/SalesChannelAdminDelete", PortalRequests.Get(channelId, orgMemberId));
        }

        public Task<PortalResult<List<SalesChannel>>> GroupSalesChannels(Guid groupID, DateTime? sinceUTC = null)
        {
            return FastCall<List<SalesChannel>>("api/Group/SalesChannelList", PortalRequests.Get(groupID, sinceUTC, true));
        }

        public Task<PortalResult<SalesChannel>> GroupSalesChannel(Guid channelID)
        {
            return FastCall<SalesChannel>("api/Group/SalesChannel", PortalRequests.Get(channelID));
        }

        /// <summary>
        /// Returns the channel as the server stored it.
        /// </summary>
        public Task<PortalResult<SalesChannel>> GroupSalesChannelAdd(Guid groupId, SalesChannel sc)
        {
            return FastCall<SalesChannel>("api/Group/SalesChannelAdd", PortalRequests.Get(groupId, sc));
        }

        public Task<PortalResult<SalesChannel>> GroupSalesChannelSet(Guid groupId, SalesChannel salesChannel)
        {
            return FastCall<SalesChannel>("api/Group/SalesChannelSet", PortalRequests.Get(groupId, salesChannel));
        }

        public Task<PortalResult> GroupSalesChannelDelete(Guid channelID)
        {
            return FastCall("api/Group/SalesChannelDelete", PortalRequests.Get(channelID));
        }

        #endregion

        #region Translations

        /// <summary>
        /// Answers from _translationCache unless forceUpdate is set. Only successful results are
        /// stored, so a failed fetch is retried on the next call. With forceUpdate the cache is
        /// skipped on read, but a successful reply still replaces the entry.
        /// </summary>
        public async Task<PortalResult<Translations>> GroupTranslations(Guid groupID, bool forceUpdate = false)
        {
            if (!forceUpdate && _translationCache.ContainsKey(groupID))
            {
                // Returns the same PortalResult instance that was stored earlier, not a copy.
                return _translationCache[groupID];
            }

            PortalResult<Translations> result = await FastCall<Translations>("api/Group/TranslationGet", PortalRequests.Get(groupID));

            if (result.ServerResult == EResult.Success)
            {
                // A failed forced refresh does not remove or overwrite an older cached entry.
                _translationCache[groupID] = result;
            }

            return result;
        }

        /// <summary>
        /// Uploads the translation CSV and then, if asked and the upload succeeded, forces a reload
        /// so later GroupTranslations calls see the imported texts.
        /// </summary>
        public async Task<PortalResult> GroupTranslationImport(Guid groupID, LTSFile csvFile, char fieldSep, bool refreshCache = true)
        {
            PortalResult ret = await FastUpload("api/Group/TranslationImportExt",
                new UploadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFile, (string)null, csvFile.Name, (groupID, fieldSep), true), true);

            if (refreshCache && ret.ServerResult == EResult.Success)
            {
                // The refresh result is ignored; ret reflects only the upload, and a failed
                // refresh leaves the older cache entry in place.
                await GroupTranslations(groupID, true);
            }

            return ret;
        }

        public Task<PortalResult> GroupTranslationExport(Guid groupID, LTSFolder csvFolder, string csvFile, char fieldSep)
        {
            return FastDownload(false, "api/Group/TranslationExportExt",
                new DownloadFileContextWithPayload<(Guid, char)>(Guid.NewGuid(), null, csvFolder, csvFile, null, 0, csvFile, (groupID, fieldSep), null));
        }

        #endregion

        #region Url mapping

        /// <summary>
        /// The busy message lasts only as long as the using block and is disposed on every return
        /// path. An exception is logged and a null reply from GetAction is treated the same way,
        /// both giving a NoServer result.
        /// </summary>
        public async Task<APIResult<WebUrlMapping>> GetUrlMapping(Guid groupID)
        {
            using (new BusyMessage.RegionByResource("BusyMessage_CheckingWTD", false))
            {
                APIResult<WebUrlMapping> result = null;
                // The {0} placeholder is filled with groupID by GetAction.
                string call = "SuiteAPI/Branding/GetUrlMapping/?groupID={0}";

                try
                {
                    result = await APIService.Instance.GetAction<APIResult<WebUrlMapping>>(call, groupID);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
                }

                return result ?? new APIResult<WebUrlMapping> { ServerResult = Dental.Utils.SuiteAPI.Models.EResult.NoServer };
            }
        }

        /// <summary>
        /// Same pattern as GetUrlMapping but uses PutAction with the mapping as the argument.
        /// Failures are logged and come back as NoServer.
        /// </summary>
        public async Task<APIResult<WebUrlMapping>> SetUrlMapping(WebUrlMapping mapping)
        {
            using (new BusyMessage.RegionByResource("BusyMessage_CheckingWTD", false))
            {
                APIResult<WebUrlMapping> result = null;
                string call = "SuiteAPI/Branding/SetUrlMapping/?mapping={0}";

                try
                {
                    result = await APIService.Instance.PutAction<APIResult<WebUrlMapping>>(call, mapping);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.WriteLine($"{call} - Error: {ex}");
                }

                return result ?? new APIResult<WebUrlMapping> { ServerResult = Dental.Utils.SuiteAPI.Models.EResult.NoServer };
            }
        }

        #endregion

        #region Storage and statistics

        public Task<PortalResult<List<StorageProject>>> StorageProjects(Guid groupID, DateTime? sinceUTC = null)
        {
            return FastCall<List<StorageProject>>("api/Group/StorageProjects", PortalRequests.Get(groupID, sinceUTC));
        }

        /// <summary>
        /// Both dates go to the server unchanged.
        /// </summary>
        public Task<PortalResult<List<ProjectStatistic>>> GroupStatistics(Guid groupID, DateTime startDate, DateTime endDate)
        {
            return FastCall<List<ProjectStatistic>>("api/Group/Statistic", PortalRequests.Get(groupID, startDate, endDate));
        }

        #endregion

        #region Worktypes

        /// <summary>
        /// The group ID serves as the context ID here rather than a fresh Guid. Unlike the
        /// downloads, sync defaults to false.
        /// </summary>
        public Task<PortalResult> GroupWorktypeUpload(Guid groupID, LTSFile file, bool sync = false)
        {
            return FastUpload("api/Group/UploadWorktype", new UploadFileContext(groupID, null, file, (string)null, file.Name, true, null), sync, false);
        }

        /// <summary>
        /// The worktype ID is the context ID, so it identifies which worktype the server returns.
        /// </summary>
        public Task<PortalResult> WorktypeDownload(Guid worktypeID, LTSFolder folder, string filename, string displayName, bool sync = true)
        {
            return FastDownload(true, "api/Group/DownloadWorktype", new DownloadFileContext(worktypeID, null, folder, filename, null, 0, displayName, null), sync);
        }

        public Task<PortalResult<List<Worktype>>> GroupDelWorktype(Guid groupID, Guid worktypeID)
        {
            return FastCall<List<Worktype>>("api/Group/DeleteWorktype", PortalRequests.Get(groupID, worktypeID));
        }

        /// <summary>
        /// Same context shape as GroupWorktypeUpload, sent to the web manager endpoint.
        /// </summary>
        public Task<PortalResult> GroupWebManagerWorktypeUpload(Guid groupID, LTSFile file, bool sync = false)
        {
            return FastUpload("api/Group/WebManagerWorktypeUpload", new UploadFileContext(groupID, null, file, (string)null, file.Name, true, null), sync, false);
        }

        public Task<PortalResult> GroupWebManagerWorktypeDownload(Guid worktypeID, LTSFolder folder, string filename, string displayName, bool sync = true)
        {
            return FastDownload(true, "api/Group/WebManagerWorktypeDownload", new DownloadFileContext(worktypeID, null, folder, filename, null, 0, displayName, null), sync);
        }

        #endregion

        #region Library

        /// <summary>
        /// Sends the module and the caller's current package headers; the reply is a list of
        /// package headers.
        /// </summary>
        public Task<PortalResult<List<LPLHeader>>> LibraryList(string module, List<LPLHeader> packages)
        {
            return FastCall<List<LPLHeader>>("api/Library/List", PortalRequests.Get(module, packages));
        }

        public Task<PortalResult<List<LPLHeader>>> LibraryListAll()
        {
            return FastCall<List<LPLHeader>>("api/Library/ListAll", PortalRequests.Get());
        }

        public Task<PortalResult> LibrarySign(LPLHeader package)
        {
            return FastCall("api/Library/Sign", PortalRequests.Get(package));
        }

        public Task<PortalResult> LibraryUnlist(LPLHeader package, bool restorePrevious)
        {
            return FastCall("api/Library/Unlist", PortalRequests.Get(package, restorePrevious));
        }

        /// <summary>
        /// A fresh Guid identifies the upload, "Library" is its display name, and progress is
        /// handed to the upload context.
        /// </summary>
        public Task<PortalResult> LibraryUpload(LTSFile file, bool sync = true, ISyncPropertyByType<float?> progress = null)
        {
            return FastUpload("api/Library/Upload", new UploadFileContext(Guid.NewGuid(), null, file, (string)null, "Library", true, progress), sync, false);
        }

        /// <summary>
        /// Works in two steps: the portal is asked for the package URL, which is then fetched with
        /// the shared _httpClient through DownloadByUriCoreAsync. Any exception in either step
        /// returns ClientError with no message.
        /// </summary>
        public async Task<PortalResult> LibraryDownload(LPLHeader package, LTSFolder folder, string filename, ISyncPropertyByType<float?> progress = null)
        {
            try
            {
                PortalResult<Uri> urlResult = await FastCall<Uri>("api/Library/GetURL", PortalRequests.Get(package));

                if (!urlResult.Success)
                {
                    // Copies status and message from the typed failure into the untyped result.
                    return new PortalResult { ServerResult = urlResult.ServerResult, Message = urlResult.Message };
                }

                PortalResult<LTSFile> downloadResult = await DownloadByUriCoreAsync(urlResult.Data, folder, filename, progress, _httpClient);
                // The written file in downloadResult.Data is dropped; only the status and message
                // are returned.
                return new PortalResult { ServerResult = downloadResult.ServerResult, Message = downloadResult.Message };
            }
            catch
            {
                return new PortalResult { ServerResult = EResult.ClientError };
            }
        }

        #endregion

        #region Download by URI

        /// <summary>
        /// Uses a client of its own, disposed once the download finishes, with a browser-style
        /// User-Agent on its default headers. Unlike LibraryDownload it does not catch exceptions,
        /// so network or write failures reach the caller.
        /// </summary>
        public async Task<PortalResult<LTSFile>> DownloadByURI(Uri uri, LTSFolder folder, string filename, ISyncPropertyByType<float?> progress = null)
        {
            using (Windows.Web.Http.HttpClient httpClient = new Windows.Web.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36");
                return await DownloadByUriCoreAsync(uri, folder, filename, progress, httpClient);
            }
        }

        /// <summary>
        /// A null URI returns NotFound without a request. Otherwise the whole response is held in
        /// one buffer before anything is written.
        /// </summary>
        private static async Task<PortalResult<LTSFile>> DownloadByUriCoreAsync(Uri uri, LTSFolder folder, string filename, ISyncPropertyByType<float?> progress, Windows.Web.Http.HttpClient httpClient)
        {
            if (uri == null)
            {
                return new PortalResult<LTSFile> { ServerResult = EResult.NotFound };
            }

            IAsyncOperationWithProgress<IBuffer, HttpProgress> operation = httpClient.GetBufferAsync(uri);

            if (progress != null)
            {
                // Reports a percentage only when the total size is known. For example, 524,288 of
                // 2,097,152 bytes gives 25.
                operation.Progress = (info, progressInfo) =>
                {
                    ulong? total = progressInfo.TotalBytesToReceive;
                    if (total.HasValue)
                    {
                        progress.Set((float)progressInfo.BytesReceived / total.Value * 100f, false, true, true);
                    }
                };
            }

            // Waits for the complete body; an HTTP or network failure surfaces here as an
            // exception.
            IBuffer buffer = await operation.AsTask();

            LTSFile writtenFile = null;
            // The limit is 1.5 GiB, i.e. 1,610,612,736 bytes. Below it the buffer is copied into
            // one array and written through DataStorage.WriteFileAsync. At or above it the bytes
            // are streamed to a new file in chunks.
            if (buffer.Length < 1.5m * 1024 * 1024 * 1024)
            {
                byte[] data = buffer.ToArray();
                await DataStorage.WriteFileAsync(folder, filename, data);
            }
            else
            {
                // Chunks are 1 MiB.
                uint bufSize = 1048576;
                uint position = 0;

                // GenerateUniqueName can give a name different from filename, which is why the
                // created file is kept in writtenFile.
                LTSFile targetFile = await folder.CreateFileAsync(Legacy.GetFileName(filename), Dental.Utils.Core.IO.CreationCollisionOption.GenerateUniqueName);
                writtenFile = targetFile;

                using (FileStream stream = System.IO.File.Open(targetFile.Path, FileMode.OpenOrCreate, FileAccess.Write))
                using (BinaryWriter dataWriter = new BinaryWriter(stream))
                using (BinaryReader dataReader = new BinaryReader(buffer.AsStream()))
                {
                    stream.Seek(0, SeekOrigin.Begin);

                    while (position < buffer.Length)
                    {
                        // The last chunk takes whatever is left. For a 3.5 MiB buffer the chunks
                        // are 1, 1, 1 and 0.5 MiB, and after that last step position is past the
                        // length, which ends the loop.
                        uint count = Math.Min(buffer.Length - position, bufSize);
                        byte[] chunk = dataReader.ReadBytes((int)count);
                        dataWriter.Write(chunk);
                        position += bufSize;
                    }

                    dataWriter.Flush();
                    await stream.FlushAsync();
                }
            }

            // Sets 100 at the end even if the server never sent a total size.
            progress?.Set(100f, false, true, true);

            // On the small-file path the written file is looked up again by the requested name.
            // On the large-file path the file actually created is returned, even if its name was
            // made unique.
            return new PortalResult<LTSFile>
            {
                ServerResult = EResult.Success,
                Data = writtenFile ?? await folder.TryGetFileAsync(filename)
            };
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Sends MachineKey along with the optional since time and language.
        /// </summary>
        public Task<PortalResult<List<App>>> FullAppList(DateTime? sinceUTC = null, string language = null)
        {
            return FastCall<List<App>>("api/License/FullAppListEx", PortalRequests.Get(MachineKey, sinceUTC, language));
        }

        public Task<PortalResult<App>> GetAppInfo(string moduleKey)
        {
            return FastCall<App>("api/License/AppInfo", PortalRequests.Get(moduleKey));
        }

        public Task<PortalResult> DongleAdd(string dongleKey)
        {
            return FastCall("api/License/DongleAdd", PortalRequests.Get(dongleKey));
        }

        #endregion

        #region Machine information

        /// <summary>
        /// Reads the hardware token from the running application when it implements
        /// IWindowedApplication, asking it to acquire a token once if none is held yet. With no
        /// token it returns an empty dictionary. An exception is logged, and any entries collected
        /// before it are still returned.
        /// </summary>
        private Dictionary<ushort, List<ushort>> GetHardwareID()
        {
            Dictionary<ushort, List<ushort>> ret = new Dictionary<ushort, List<ushort>>();

            try
            {
                HardwareToken hwToken = (Application.Current as IWindowedApplication)?.HWToken;
                if (hwToken is null)
                {
                    (Application.Current as IWindowedApplication)?.AcquireHWToken();
                    hwToken = (Application.Current as IWindowedApplication)?.HWToken;
                }

                if (hwToken == null)
                {
                    return ret;
                }
                // The token is read as 4-byte records: two bytes give the group and the next two
                // the value, read by BitConverter in the machine's byte order.
                byte[] hwTokenData = hwToken.Id.ToArray();

                // Integer division drops any trailing bytes; a 10-byte token gives two records and
                // ignores the last two bytes.
                int idCount = hwTokenData.Length / 4;

                for (int i = 0; i < idCount; i++)
                {
                    UInt16 group = BitConverter.ToUInt16(hwTokenData, i * 4);
                    UInt16 value = BitConverter.ToUInt16(hwTokenData, i * 4 + 2);

                    // Values are appended in token order under their group, and duplicates are
                    // kept.
                    if (!ret.ContainsKey(group))
                    {
                        ret[group] = new List<ushort>();
                    }

                    ret[group].Add(value);
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }

            return ret;
        }

        #endregion
    }
}
