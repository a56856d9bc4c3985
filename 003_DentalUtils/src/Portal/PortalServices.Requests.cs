/*
 * Sends portal requests over Windows.Web.Http with progress reporting. One method uploads a file
 * next to a JSON request and deserializes the JSON reply. The other sends a JSON request and saves
 * the binary reply to disk. Both build the request body through a caller-supplied setup function
 * and serialize it with VersionConverter. Both lock the shared HttpClient only while starting the
 * send. Progress is reported through DataTransferProgressCallback as a fraction of an estimated
 * total size.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.JSONUtils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Popups;
using Windows.Web.Http;
using Windows.Web.Http.Filters;

namespace Dental.Utils.Portal;

public partial class PortalServices
{
    /// <summary>
    /// Describes a subscriber called when a queued transfer item begins.
    /// </summary>
    public delegate void DataTransferBegin(DataTransferQueueItem sender);
    /// <summary>
    /// Matches the (item, fraction) signature that DataTransferProgressCallback is invoked with.
    /// </summary>
    public delegate void DataTransferProgress(DataTransferQueueItem sender, float progress);

    public async Task<TOut> SendRequestAsync<T, TOut>(
        Func<T, PortalRequest<T>> setup,
        T? payload,
        DataTransferQueueItem item,
        LTSFile file)
    {
        var httpClient = GetHttpClient();
        var resourceAddress = GetServiceURI(item.Request);

        var body = setup(payload!);
        var jsonRequest = JsonConvert.SerializeObject(body, Formatting.None, new VersionConverter());

        // The total counts file bytes plus JSON characters; a null size counts as 0, so a
        // 1,000-byte file with a 200-character request gives 1,200.
        var totalSize = (ulong)(await file.GetSizeAsync() ?? 0L) + (ulong)jsonRequest.Length;

        // The JSON request is added as the first multipart part, ahead of the file.
        using var form = new HttpMultipartFormDataContent
        {
            GetJsonContent(jsonRequest) // json is mandatory
        };
        // The file is read fully into memory and wrapped as a random-access stream for
        // HttpStreamContent.
        var byteArr = await DataStorage.ReadBinaryFileAsync(file);
        var stream = new MemoryStream(byteArr).AsRandomAccessStream();

        // Add to form
        form.Add(new HttpStreamContent(stream), item.ID.ToString(), item.TemporaryFilename);

        using (var request = new HttpRequestMessage(HttpMethod.Put, resourceAddress)
        {
            Content = form
        })
        {
            var operation = GetOp<HttpResponseMessage>();
            // The lock covers only the start of the send; the await happens outside it.
            lock (httpClient)
            {
                operation = httpClient.SendRequestAsync(request);
            }
            // The progress handler is attached after the operation has started.
            operation.Progress = (result, progressInformation) => UploadProgressCallback(item, totalSize, progressInformation);
            using (var httpResponseMessage = await operation)
            {
                // A non-success status throws here, before the body is read or deserialized.
                httpResponseMessage.EnsureSuccessStatusCode();
                var responseContent = await httpResponseMessage.Content.ReadAsStringAsync();                
                return JsonConvert.DeserializeObject<TOut>(responseContent,new VersionConverter());
            }
        }
    }

    /// <summary>
    /// Returns the saved file rather than parsed JSON; on failure the HTTP status is attached to
    /// the exception's Data under "StatusCode".
    /// </summary>
    public async Task<LTSFile> SendRequestAsyncEx<T>(
        Func<T, PortalRequest<T>> setup,
        T? payload,
        DataTransferQueueItem item,
        string filename)
    {
        var httpClient = GetHttpClient();
        var resourceAddress = GetServiceURI(item.Request);

        // Starts as Ok, so failures that happen before a response arrives are tagged Ok.
        var responseStatusCode = HttpStatusCode.Ok;
        try
        {
            var request = setup(payload!);

            // With no known size, progress is measured against 104,857,600 bytes (100 MiB); a
            // 52,428,800-byte download would then report 0.5.
            var totalSize = item.FileSize == 0 ? 104_857_600 : item.FileSize;
            var httpContent = GetJsonContent(JsonConvert.SerializeObject(request, Formatting.None, new VersionConverter()));
            using (httpContent)
            {
                HttpResponseMessage? response;
                var operation = GetOp<HttpResponseMessage>();
                lock (httpClient)
                {
                    operation = httpClient.PutAsync(resourceAddress, httpContent);
                }
                operation.Progress = (result, progressInformation) => DownloadProgressCallback(
                    item,
                    totalSize,
                    progressInformation);
                response = await operation;

                using (response)
                {
                    // Both for success and for failure, we check the header
                    responseStatusCode = response == null ? HttpStatusCode.BadRequest : response.StatusCode;
                    response!.EnsureSuccessStatusCode();
                    // The whole response body is buffered into memory, then written to filename
                    // before that path is reopened as an LTSFile.
                    var allBytes = (await response.Content.ReadAsBufferAsync()).ToArray();
                    await DataStorage.WriteFileAsync(filename, allBytes);
                    return await LTSFile.GetFileFromPathAsync(filename);
                }
            }
        }
        catch (Exception ex)
        {
            // throw rethrows the same exception with its stack intact, now carrying the recorded
            // status code.
            ex.Data.Add("StatusCode", responseStatusCode);
            throw;
        }
    }
    /// <summary>
    /// Reports the bytes sent so far as a fraction (0 to 1) of the total size.
    /// </summary>
    private void UploadProgressCallback(DataTransferQueueItem item, double totalSize, HttpProgress progress) =>
        DataTransferProgressCallback?.Invoke(item, totalSize > 0 ? (float)Math.Min(1, progress.BytesSent / totalSize) : 0);

    /// <summary>
    /// Reports the bytes received so far as a fraction (0 to 1) of the total size.
    /// </summary>
    private void DownloadProgressCallback(DataTransferQueueItem item, double totalSize, HttpProgress progress) =>
        DataTransferProgressCallback?.Invoke(item, totalSize > 0 ? (float)Math.Min(1, progress.BytesReceived / totalSize) : 0);
}
