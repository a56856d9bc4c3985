/*
 * Collects the files of an order into one batch download from the portal, then tidies up the
 * target folder. UploadOrderData builds DownloadFileContext entries for the project, construction
 * and model files, plus CAD and additional files when a project file exists. It stops before any
 * request if there is nothing to fetch or an entry lacks an ID. After a successful FastDownloads
 * it creates the Manager360 file, may rename a construction-info file, and updates the Manager360
 * ID. The InternalRequestAsync overloads send a request through the shared HttpClient and return
 * the response body as text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.Library.FileFilter;
using Dental.Utils.MVVM.ManagedProperties;
using Windows.Foundation;
using Windows.Web.Http;

namespace Dental.Utils.Portal;

public partial class PortalServices
{
    /// <summary>
    /// Read-only description of one file to fetch. FileSize is in bytes, and callers here pass 0
    /// when the size is unknown. Progress is optional and may stay null.
    /// </summary>
    public class DownloadFileContext
    {
        public readonly Guid ID;
        public readonly ProjectFileID? ProjectID;
        public readonly LTSFolder Folder;
        public readonly string Filename;
        public readonly string SubFolder;
        public readonly ulong FileSize;

        public readonly string DisplayName;
        public readonly ISyncPropertyByType<float?>? Progress;
        public DownloadFileContext(Guid id, ProjectFileID? projectID, LTSFolder folder, string filename,
            string subFolder, ulong fileSize, string displayName, ISyncPropertyByType<float?>? progress = null)
        {
            ID = id;
            ProjectID = projectID;
            Folder = folder;
            Filename = filename;
            SubFolder = subFolder;
            FileSize = fileSize;
            DisplayName = displayName;
            Progress = progress;
        }
    }

    /// <summary>
    /// Same description with a settable Payload of any type, so callers can carry their own data
    /// alongside each file.
    /// </summary>
    public class DownloadFileContextWithPayload<T>:DownloadFileContext
    {
        public DownloadFileContextWithPayload(Guid id, ProjectFileID? projectID, LTSFolder folder, 
            string filename, string subFolder, ulong fileSize, string displayName, T payload, ISyncPropertyByType<float?>? progress = null) :
            base(id, projectID, folder, filename, subFolder, fileSize, displayName, progress)
        {
            Payload = payload;
        }

        public T Payload { get; set; }
    }

    /// <summary>
    /// Holds the singleton instance. The explicit static constructor stops the runtime from
    /// initializing SingletonInstance early, so the instance is created when Nested is first
    /// touched.
    /// </summary>
    private class Nested
    {
        static Nested()
        {
        }

        internal static readonly PortalServices SingletonInstance = new PortalServices();
    }

    public async Task<PortalResult> UploadOrderData(
            Order order,
            LTSFolder folder,
            bool sync = false,
            bool keepFilesLocked = false,
            bool alreadyLocked = false)
    {
        File? fileInf = order.ProjectFile.Value;
        File? smiFile = order.ConstructionInfo.Value;
        File? model = order.ModelInfo.Value;
        // Every entry shares this one ProjectFileID, which pairs the project file's ID with a
        // fresh Guid. Without a project file it stays default.
        ProjectFileID projectFileInf = fileInf != null
            ? new ProjectFileID(fileInf.ID.Value, Guid.NewGuid())
            : default;

        PortalResult ret = new PortalResult()
        {
            ServerResult = EResult.Success
        };

        List<DownloadFileContext> downloads = new List<DownloadFileContext>();
        // The size is given in KB and turned into bytes, e.g. 250 KB becomes 256000.
        if (fileInf?.SizeInKB.Value != null)
            downloads.Add(new DownloadFileContext(
                fileInf.ID.Value,
                projectFileInf,
                folder,
                fileInf.FileName.Value!,
                null,
                fileInf.SizeInKB.Value!.Value * 1024,
                fileInf.FileName.Value!));
        if (smiFile?.SizeInKB.Value != null)
            downloads.Add(new DownloadFileContext(
                smiFile.ID.Value,
                projectFileInf,
                folder,
                smiFile.FileName.Value!,
                null,
                smiFile.SizeInKB.Value!.Value * 1024,
                smiFile.FileName.Value!));
        if (model?.SizeInKB.Value != null)
            downloads.Add(new DownloadFileContext(
                model.ID.Value,
                projectFileInf,
                folder,
                model.FileName.Value!,
                null,
                model.SizeInKB.Value!.Value * 1024,
                model.FileName.Value!));
        // CAD and additional files are requested only when the project file has a size.
        if (fileInf?.SizeInKB.Value != null)
        {
            // CAD files of DesignProduction orders are not downloaded.
            if (order.OrderType.Value != EProjectOrderType.DesignProduction)
            {
                foreach (Tuple<OrderCadFile?, ObservableCollection<OrderArticle>> tuple in order.Articles)
                {
                    if (tuple.Item1 != null)
                    {
                        if (tuple.Item1.FileID.Value != null)
                        {
                            downloads.Add(new DownloadFileContext(
                                tuple.Item1.FileID.Value!.Value,
                                projectFileInf,
                                folder,
                                tuple.Item1.FileName.Value!,
                                null,
                                0,
                                tuple.Item1.FileName.Value!));
                        }
                        else
                        {
                            // A CAD file without FileID marks the whole result NotValid, but the
                            // loop goes on. The check below then returns before anything is
                            // downloaded.
                            ret.ServerResult = EResult.NotValid;
                        }
                    }
                }
            }

            foreach (Tuple<Guid, string> tuple in order.AdditionalFiles)
            {
                Guid id = tuple.Item1;
                // An empty Guid counts as a missing ID, the same as a missing CAD FileID.
                if (id != Guid.Empty)
                {
                    downloads.Add(new DownloadFileContext(
                        id,
                        projectFileInf,
                        folder,
                        tuple.Item2,
                        null,
                        0,
                        tuple.Item2));
                }
                else
                {
                    ret.ServerResult = EResult.NotValid;
                }
            }
        }

        // Nothing is sent when the list is empty or any entry was invalid. The caller gets ret,
        // which is still Success when the list was empty.
        if (!downloads.Any() || ret.ServerResult != EResult.Success)
            return ret;

        PortalResult postRet = await FastDownloads(true, "api/Group/OrderDownload", downloads, sync,
            "GroupOrderDownload");

        // Merges the local status with the server status through Worst.
        ret.ServerResult = Worst(ret.ServerResult, postRet.ServerResult);

        // On failure the download's own result is returned, not ret, so the caller sees the
        // details FastDownloads produced.
        if (ret.ServerResult != EResult.Success)
            return postRet;

        if (fileInf?.SizeInKB.Value != null)
        {
            // Runs only after the downloads succeed, and only when a project file was part of the
            // order.
            await CreateManager360FileAsync(alreadyLocked, folder);
        }

        const string fxi4dGuid = "DFC68149-444F-4731-B57B-BC2C7BD47AF2";
        const string constructionInfoFileRegex = "constructioninfo";

        // Finds the CAM with the fixed Guid, then its file filter whose RegexCondition contains
        // "constructioninfo", compared case-insensitively.
        var fxi4d = LibraryLoader.Current.CamLibrary.Cams(false).FirstOrDefault(c => c.Id == new Guid(fxi4dGuid));
        var filter = fxi4d?.FileFilters.FirstOrDefault(f => f.RegexCondition.Contains(constructionInfoFileRegex, StringComparison.OrdinalIgnoreCase));
        if (filter != null && !string.IsNullOrWhiteSpace(filter.ReplacementRegexCondition))
        {
            // The existing construction file is renamed only when one of the additional files
            // matches the filter. The new name is its DisplayName plus the resource suffix.
            if (order.AdditionalFiles.Any(o => filter.Matches(o.Item2, true)))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(smiFile?.FileName.Value))
                    {
                        var tmpFile = await folder.TryGetFileAsync(smiFile.FileName.Value);
                        if (tmpFile != null)
                        {
                            await tmpFile.RenameAsync($"{tmpFile.DisplayName}{Resources.GetString("BackupExtensionConstructionInfo")}");
                        }
                    }

                }
                catch (Exception e)
                {
                    // Rename errors are logged and swallowed, so UpdateManager360IDAsync still
                    // runs.
                    RunningLog.Instance.WriteLine("***{0} Renaming issue: {1}", "GroupOrderDownload", e);
                }
            }
        }
        else
        {
            RunningLog.Instance.WriteLine("***{0} Configuration issue, CAM or filter not defined.");
        }

        // Runs whether or not the rename happened.
        await UpdateManager360IDAsync(folder, order);
        return ret;
    }

    internal async Task<string?> InternalRequestAsync(String request, HttpMethod method)
    {
        // The message stays alive until the method ends, after the response has been read.
        using var msg = GetServiceMessage(request, method);
        HttpClient client = GetHttpClient();
        IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> res;

        // The lock covers only starting the send on the shared client. The await stays outside,
        // since a lock body cannot contain await.
        lock (client)
        {
            res = client.SendRequestAsync(msg);
        }

        using var result = await res;
        // A null response gives null instead of an exception.
        if (result == null)
            return null;

        // if something does not work out, this will throw an exception
        result.EnsureSuccessStatusCode();
        // Returns the whole response body as a string.
        return await result.Content.ReadAsStringAsync();
    }

    internal async Task<string?> InternalRequestAsync(String request, HttpMethod method, IHttpContent content)
    {
        using var msg = GetServiceMessage(request, method);
        // Same flow as the overload without content; the content is attached to the message before
        // it is sent.
        msg.Content = content;
        HttpClient client = GetHttpClient();
        IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> res;

        lock (client)
        {
            res = client.SendRequestAsync(msg);
        }

        using var result = await res;
        if (result == null)
            return null;

        // if something does not work out, this will throw an exception
        result.EnsureSuccessStatusCode();
        return await result.Content.ReadAsStringAsync();
    }
}
