/*
 * Wraps a portal web API. It lazily builds one shared Windows.Web.Http client that sends a JSON
 * Accept header and a brand header. GET, DELETE, PUT and POST helpers deserialize each reply
 * string with a VersionConverter. The public Fast* methods are the main entry points: each awaits
 * CheckVersion first and returns that result unless it is Success, then runs the call or transfer
 * and turns any later exception into a logged ServerError result instead of throwing. Batch
 * transfers go file by file and fold failures together with Worst. Helpers map result codes to
 * localized messages and build default user tokens carrying the cached machine key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Storage.Streams;
using Windows.Web.Http;
using Windows.Web.Http.Filters;
using Microsoft.Win32;
using Nito.AsyncEx;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Dental.Utils.Core.IO;
using Dental.Utils.Core;
using Windows.Foundation;
using Dental.Utils.MVVM.ManagedProperties;
using Windows.Security.Cryptography.Certificates;
using System.IO.Compression;
using Dental.Utils.Core.Async;
using System.Runtime.CompilerServices;
using Windows.Foundation.Collections;
using Dental.Utils.BrandManagement;
using Dental.Utils.JSONUtils;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    [Singleton]
    [PrivateData]
    public partial class PortalServices
    {
        /// <summary>
        /// Holds the serialized machine key once the MachineKey property has built it; it stays
        /// null until the first read.
        /// </summary>
        private string? _machineKey;

        /// <summary>
        /// The single client handed out by GetHttpClient; request helpers always obtain it through
        /// that method, which creates it on first use.
        /// </summary>
        private HttpClient? _httpClient;

        public string ModuleKey { get; set; } = "CAD";

        /// <summary>
        /// Subscribers receive the transfer item paired with its CallResult as one tuple; the
        /// handlers are awaited asynchronously.
        /// </summary>
        public readonly AsyncEventHandler<Tuple<DataTransferQueueItem, CallResult>> DataTransferEndedAsync 
            = new AsyncEventHandler<Tuple<DataTransferQueueItem, CallResult>>();

        public Uri? BaseAddress;

        /// <summary>
        /// Optional hook that GetDefaultUserToken calls after setting the machine key; when null,
        /// tokens carry only the machine key.
        /// </summary>
        public PortalServices.DecorateDefaultUserTokenProc DecorateDefaultUserToken;

        public delegate void DecorateDefaultUserTokenProc(UserToken template);

        public PortalServices.DataTransferProgress DataTransferProgressCallback;

        public PortalServices.DataTransferBegin DataTransferBeginCallback;

        /// <summary>
        /// Built on first read from the hardware ID, machine name and system ID, serialized to JSON
        /// and cached. Every later read returns that same string, even if those values change while
        /// the process runs.
        /// </summary>
        public string MachineKey
        {
            get
            {
                if (_machineKey == null)
                {
                    var key = new MachineKey();

                    key.HardwareID = GetHardwareID();
                    key.MachineName.Set(GetMachineName());
                    key.SystemID.Set(GetSystemID());

                    _machineKey = key.JSON();
                }

                return _machineKey;
            }

        }

        /// <summary>
        /// Returns the cached client when one exists. Otherwise it builds a client with a JSON-only
        /// Accept header and a BrandID header, logs the server and brand, and publishes the client.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            var c = _httpClient;

            if (c != null)
                return c;

            try
            {
                HttpBaseProtocolFilter filter = new HttpBaseProtocolFilter();

                HttpClient httpClient = new HttpClient(filter);
                // Clearing first makes application/json the only default Accept value, so every
                // helper below expects a JSON reply.
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new Windows.Web.Http.Headers.HttpMediaTypeWithQualityHeaderValue("application/json"));
                string brandID;
                // The brand value read from BrandConfig is attached to every request the client
                // sends, as the BrandID header.
                BrandConfig.GetString("BrandID", out brandID);
                httpClient.DefaultRequestHeaders.Add("BrandID", brandID);
                RunningLog.Instance.WriteLine("Operating with server '{0}' and brand '{1}'", ServerUrlReadOnly, brandID);

                // Interlocked.Exchange stores the new client and disposes whichever client was
                // stored before, for example one that a concurrent caller created between the null
                // check and this line.
                Interlocked.Exchange(ref _httpClient, httpClient)?.Dispose();
                return httpClient;
            }
            catch (Exception e)
            {
                // The failure is logged and then rethrown, so callers such as FastCall see it in
                // their own catch block and map it to ServerError.
                RunningLog.Instance.WriteLine("{0} -> Error: {1}", "GetHttpClient", e);
                throw;
            }
        }

        /// <summary>
        /// Fills the request template with string.Format, e.g. ("api/X/{0}", id) becomes "api/X/"
        /// plus the id; literal braces in the template must be doubled. A call with only a request
        /// string binds to the overload below instead.
        /// </summary>
        private Task<T> GetAction<T>(string request, params object[] parameter)
        {
            return GetAction<T>(string.Format(request, parameter));
        }

        /// <summary>
        /// Sends a GET through SendAndReturnResult and deserializes the returned string into T. The
        /// VersionConverter reads System.Version values that were written as strings.
        /// </summary>
        private async Task<T> GetAction<T>(string request)
        {
            HttpClient httpClient = GetHttpClient();
            var result = await SendAndReturnResult(httpClient, request, HttpMethod.Get);

            return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
        }

        private Task<T> DeleteAction<T>(string request, params object[] parameter)
        {
            return DeleteAction<T>(string.Format(request, parameter));
        }

        /// <summary>
        /// Same flow as the GET helper, using the DELETE method; the reply string is deserialized
        /// the same way.
        /// </summary>
        private async Task<T> DeleteAction<T>(string request)
        {
            HttpClient httpClient = GetHttpClient();
            var result = await SendAndReturnResult(httpClient, request, HttpMethod.Delete);

            return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
        }

        private Task<T> PutAction<T>(string request, string content, params object[] parameter)
        {
            return PutAction<T>(string.Format(request, parameter), content);
        }

        private Task<T> PutAction<T>(string request, IReadOnlyDictionary<string, string> content, params object[] parameter)
        {
            return PutAction<T>(string.Format(request, parameter), content);
        }

        /// <summary>
        /// Marking this Obsolete with error set to true turns any call that binds here into a build
        /// error, so an unawaited Task can never fall through to the object overload and be
        /// serialized as content.
        /// </summary>
        [Obsolete("You forgot to await the task", true)]
        public Task<T> PutAction<T>(string request, Task content, params object[] parameter)
        {
            // This is only an utility function to avoid compiler errors that await
            // is missing. Compiler does not detect this because the Task<T> stuff confuses it
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serializes the content to compact JSON, with the same VersionConverter used for replies,
        /// before the PUT; FastCall reaches the server through this overload.
        /// </summary>
        public Task<T> PutAction<T>(string request, object content, params object[] parameter)
        {
            return PutAction<T>(string.Format(request, parameter), JsonConvert.SerializeObject(content, Formatting.None, new VersionConverter()));
        }

        /// <summary>
        /// The body is sent as UTF-8 application/json. The using block keeps the content alive
        /// until the reply has been read and deserialized.
        /// </summary>
        private async Task<T> PutAction<T>(string request, string content)
        {
            HttpClient httpClient = GetHttpClient();
            using (HttpStringContent jsonContent = GetJsonContent(content))
            {
                var result = await SendAndReturnResult(httpClient, request, HttpMethod.Put, jsonContent);

                return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
            }
        }

        /// <summary>
        /// Sends the dictionary as form-url-encoded key/value pairs instead of JSON; the reply is
        /// still parsed as JSON.
        /// </summary>
        private async Task<T> PutAction<T>(string request, IReadOnlyDictionary<string, string> content)
        {
            HttpClient httpClient = GetHttpClient();
            using (HttpFormUrlEncodedContent formContent = GetFormUrlContent(content))
            {
                var result = await SendAndReturnResult(httpClient, request, HttpMethod.Put, formContent);

                return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
            }
        }

        #region DataTransfers

        /// <summary>
        /// Data-transfer overloads hand off to SendRequestAsync: this one builds its request from
        /// the item's ID, while the payload variant lets the caller build the request from the
        /// payload through setup.
        /// </summary>
        public Task<TOut> PutAction<TOut>(DataTransferQueueItem item, LTSFile file) => SendRequestAsync<Guid, TOut>(d => PortalRequests.Get(d), item.ID, item, file);

        public Task<TOut> PutAction<T, TOut>(DataTransferQueueItemWithPayload<T> item, LTSFile file, Func<T, PortalRequest<T>> setup) => SendRequestAsync<T, TOut>(d => setup(d), item.Payload, item, file);

        #endregion

        #region FileUploads

        /// <summary>
        /// File-upload counterparts of the overloads above; they go through SendRequestAsyncEx with
        /// a file name and yield an LTSFile.
        /// </summary>
        public Task<LTSFile> PutAction(DataTransferQueueItem item, string filename) => SendRequestAsyncEx<Guid>(d => PortalRequests.Get(d), item.ID, item, filename);

        public Task<LTSFile> PutAction<T>(DataTransferQueueItemWithPayload<T> item, string filename, Func<T, PortalRequest<T>> setup) => SendRequestAsyncEx<T>(d => setup(d), item.Payload, item, filename);

        #endregion

        #region Generic methods

        private Task<T> PostAction<T>(string request, string content, params object[] parameter)
        {
            return PostAction<T>(string.Format(request, parameter), content);
        }

        private Task<T> PostAction<T>(string request, IReadOnlyDictionary<string, string> content, params object[] parameter)
        {
            return PostAction<T>(string.Format(request, parameter), content);
        }

        /// <summary>
        /// The object is serialized to JSON but sent through GetStringContent, so unlike PutAction
        /// no application/json media type is set here.
        /// </summary>
        private Task<T> PostAction<T>(string request, object content, params object[] parameter)
        {
            return PostAction<T>(string.Format(request, parameter), JsonConvert.SerializeObject(content, Formatting.None, new VersionConverter()));
        }

        /// <summary>
        /// POST with a plain string body; the reply is deserialized exactly as in the PUT helpers.
        /// </summary>
        private async Task<T> PostAction<T>(string request, string content)
        {
            HttpClient httpClient = GetHttpClient();
            using (HttpStringContent stringContent = GetStringContent(content))
            {
                var result = await SendAndReturnResult(httpClient, request, HttpMethod.Post, stringContent);

                return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
            }
        }

        /// <summary>
        /// Form-url-encoded POST, mirroring the dictionary PUT helper.
        /// </summary>
        private async Task<T> PostAction<T>(string request, IReadOnlyDictionary<string, string> content)
        {
            HttpClient httpClient = GetHttpClient();
            using (HttpFormUrlEncodedContent formContent = GetFormUrlContent(content))
            {
                var result = await SendAndReturnResult(httpClient, request, HttpMethod.Post, formContent);

                return JsonConvert.DeserializeObject<T>(result, new VersionConverter());
            }
        }

        #endregion

        #region Utility

        // Opt in to defaulting information. This will always send the machine key.
        public UserToken GetDefaultUserToken()
        {
            // All three constructor arguments start as null. The machine key is set before the
            // decorator runs, so the decorator can read or overwrite it.
            var retVal = new UserToken(null, null, null);
            retVal.MachineKey.Set(MachineKey);

            DecorateDefaultUserToken?.Invoke(retVal);
            return retVal;
        }

        /// <summary>
        /// Returns null for Success, AccessDenied, InvalidPassword, NotFound and NotUnique, so
        /// callers must treat null as "nothing to show" and handle those codes themselves.
        /// ServerError, and any code not listed such as NoSpace or ClientError, yields the general
        /// error text, or an empty string if that resource is missing.
        /// </summary>
        public string GetResultMessage(IPortalResult result)
        {
            switch (result.ServerResult)
            {
                case EResult.Success:
                    return null;
                case EResult.AccessDenied:
                    // No message for this case.
                    return null;
                case EResult.IncorrectVersion:
                    return Resources.GetString("Error_ClientVersionInvalid");
                case EResult.InvalidLogin:
                    return Resources.GetString("Error_EmailOrPasswordInvalid");
                case EResult.AlreadyLoggedIn:
                    return Resources.GetString("Message_ServerAlreadyLoggedIn");
                case EResult.UserNotActivated:
                    return Resources.GetString("Message_ServerUserNotActivated");
                case EResult.InvalidPassword:
                    // We intentionally do not return an error message here, need custom handler
                    return null;
                case EResult.LicenseUsed:
                    return Resources.GetString("Error_LicenseUsed");
                case EResult.NoLicense:
                    return Resources.GetString("Error_NoLicense");
                case EResult.NoServer:
                    return Resources.GetString("Error_ServerNotAvailable");
                case EResult.NotFound:
                    // We intentionally do not return an error message here. in general we will need custom handling
                    return null;
                case EResult.NotUnique:
                    return null;
                case EResult.ServerError:
                    return Resources.GetStringOrDefault("Error_GeneralError", "");
                default:
                    return Resources.GetStringOrDefault("Error_GeneralError", "");
            }
        }

        /// <summary>
        /// The method-specific key comes first. For apiMethodName "ContactAdd" and NotFound, it
        /// tries "Portal_Result_ContactAdd_NotFound", then falls back to "Portal_Result_NotFound".
        /// </summary>
        public string GetServerMessages(EResult serverResult, string apiMethodName)
        {
            var serverMessage = Resources.GetStringOrDefault($"Portal_Result_{apiMethodName}_{serverResult}", "");
            // Only a null or empty lookup is logged. A whitespace-only entry skips the log but
            // still triggers the fallback below.
            if (string.IsNullOrEmpty(serverMessage))
            {
                RunningLog.Instance.WriteLine($"MethodName: {apiMethodName} - There is no error message in the dictionary provided for {serverResult}.");
            }
            if (string.IsNullOrWhiteSpace(serverMessage))
            {
                serverMessage = Resources.GetString($"Portal_Result_{serverResult}");               
            }
            return serverMessage;
        }

        HttpStringContent GetJsonContent(string content)
        {
            // Used by the PUT helpers; sets the UTF-8 encoding and the application/json media type
            // explicitly.
            return new HttpStringContent(content, Windows.Storage.Streams.UnicodeEncoding.Utf8, "application/json");
        }

        HttpStringContent GetStringContent(string content)
        {
            // Used by the POST helpers; relies on the HttpStringContent defaults for encoding and
            // media type.
            return new HttpStringContent(content);
        }

        /// <summary>
        /// Wraps the dictionary as form-url-encoded content for both the PUT and POST dictionary
        /// helpers.
        /// </summary>
        HttpFormUrlEncodedContent GetFormUrlContent(IReadOnlyDictionary<string, string> content)
        {
            return new HttpFormUrlEncodedContent(content);
        }

        IAsyncOperationWithProgress<T, HttpProgress> GetOp<T>()
        {
            return null;
        }

        string? ServerURL;

        readonly Dictionary<Guid, PortalResult<Translations>> _translationCache = new();

        PortalResult<Translations>? _orgTranslationCache = null;

        readonly Random _rand = new Random();

        EResult? _lastCheckVersion = null;

        /// <summary>
        /// An AsyncLock from Nito.AsyncEx can be held across an await, which the C# lock statement
        /// does not allow.
        /// </summary>
        readonly AsyncLock _versionLock = new AsyncLock();

        #endregion

        #region Results

        // Worst case merge two returns. 
        public EResult Worst(EResult a, EResult b)
        {
            // Success is never the worst case
            if (a == EResult.NoSpace || b == EResult.NoSpace)
                return EResult.NoSpace;
            // Precedence is NoSpace, then ServerError, then ClientError, then any other failure.
            // Examples: Worst(ServerError, NoSpace) gives NoSpace, and Worst(NotFound,
            // ClientError) gives ClientError.
            if (a == EResult.ServerError || b == EResult.ServerError)
                return EResult.ServerError;

            // Client side errors
            if (a == EResult.ClientError || b == EResult.ClientError)
                return EResult.ClientError;

            // When neither argument is one of the three codes above, the first argument wins
            // unless it is Success. So Worst(Success, NotFound) gives NotFound, Worst(NotFound,
            // AccessDenied) gives NotFound, and Worst(Success, Success) stays Success.
            return a == EResult.Success ? b : a;
        }

        #endregion

        /// <summary>
        /// Sends sinceUTC, which may be null, together with a constant true flag packed into one
        /// request object.
        /// </summary>
        public Task<PortalResult<List<Contact>>> Contacts(DateTime? sinceUTC = null)
        {
            return FastCall<List<Contact>>(
                "api/Contact/List",
                PortalRequests.Get<DateTime?, bool>(sinceUTC, true));
        }

        /// <summary>
        /// A single lookup call carries both an ID and an email; each public overload below sets
        /// exactly one and leaves the other null.
        /// </summary>
        Task<PortalResult<Contact>> Contact(Guid? contactID, string? email)
                => FastCall<Contact>(
                "api/Contact/Get",
                PortalRequests.Get<Guid?, string?>(contactID, email));

        public Task<PortalResult<Contact>> Contact(Guid contactID) => Contact(contactID, null);

        public Task<PortalResult<Contact>> Contact(string email) => Contact(null, email);

        public Task<PortalResult<Contact>> ContactAdd(string email, Contact contact = null, bool forceConfirmation = false)
        {
            return FastCall<Contact>(
                "api/Contact/Add",
                PortalRequests.Get<string, Contact, bool>(email, contact, forceConfirmation));
        }

        public Task<PortalResult<Contact>> ContactAddFromCountry(Guid countryID, Contact contact = null)
        {
            return FastCall<Contact>(
                "api/Contact/AddFromCountry",
                PortalRequests.Get<Guid, Contact>(countryID, contact));
        }

        public Task<PortalResult<Contact>> ContactSet(Guid contactID, Contact contact = null)
        {
            return FastCall<Contact>(
                "api/Contact/Set",
                PortalRequests.Get<Guid, Contact>(contactID, contact));
        }

        public Task<PortalResult> ContactDelete(Guid contactID)
        {
            return FastCall(
                "api/Contact/Delete",
                PortalRequests.Get<Guid>(contactID));
        }

        public Task<PortalResult<List<Encode>>> Encodes(DateTime? sinceUTC = null)
        {
            return FastCall<List<Encode>>(
                "api/Encode/List",
                PortalRequests.Get<DateTime?, bool>(sinceUTC, true));
        }

        public Task<PortalResult<Encode>> Encode(Guid conversionID)
        {
            return FastCall<Encode>(
                "api/Encode/Get",
                PortalRequests.Get<Guid>(conversionID));
        }

        /// <summary>
        /// Each import gets a fresh random context ID and uses the file's own name as the upload
        /// name. FastUpload's sync flag is passed as true.
        /// </summary>
        public Task<PortalResult> EncodeImportConversions(LTSFile jsonFile)
        {
            return FastUpload(
                "api/Encode/ImportConversions",
                new UploadFileContext(Guid.NewGuid(), null, jsonFile, null, jsonFile.Name, true, null),
                true);
        }

        /// <summary>
        /// After the version gate, the request object is PUT as JSON and the reply is parsed as
        /// PortalResult&lt;TOut&gt;. The caller parameter is filled automatically with the calling
        /// member's name, purely for logging.
        /// </summary>
        public async Task<PortalResult<TOut>> FastCall<TOut>(string call, object request, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult<TOut>() { ServerResult = e };
            
            try
            {
                return await PutAction<PortalResult<TOut>>(call, request);
            }
            catch (Exception ex)
            {
                // The log uses the request's DebugString when it implements IPortalRequest;
                // otherwise the request object itself is formatted into the message.
                if(request is IPortalRequest irequest)
                    RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, irequest.DebugString);
                else
                    RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, request);
                // Any exception after the version check becomes a ServerError result, so callers
                // branch on ServerResult instead of catching.
                return new PortalResult<TOut>() { ServerResult = EResult.ServerError };
            }
        }

        /// <summary>
        /// Untyped variant of the call above, for endpoints whose reply carries only a result code
        /// and message.
        /// </summary>
        public async Task<PortalResult> FastCall(string call, object request, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                return await PutAction<PortalResult>(call, request);
            }
            catch (Exception ex)
            {
                if (request is IPortalRequest irequest)
                    RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, irequest.DebugString);
                else
                    RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, request);
                return new PortalResult() { ServerResult = EResult.ServerError };
            }
        }

        public async Task<PortalResult> FastUpload(string request, UploadFileContext file, bool sync, bool suppressNotification = false, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                // A single file is reported as index 0 of 1 total. Only the result data is used;
                // the "as" cast yields null if DataUpload returned some other type.
                var (_, resultData, _) = await DataUpload<PortalResult>(request, file, sync, suppressNotification, 0, 1);
                return resultData as PortalResult;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2},{3}) - Error: {1}", caller, ex, request, file.File.Path);
                // Unlike FastCall, the exception text is copied into Message so callers can show
                // it.
                return new PortalResult() { ServerResult = EResult.ServerError, Message = ex.Message };
            }
        }

        public async Task<PortalResult> FastUpload<T>(string request, UploadFileContextWithPayload<T> file, bool suppressNotification = false, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                // Payload variant: the context carries typed data alongside the file, and no sync
                // flag is passed on.
                var (_, resultData, _) = await DataUpload<T, PortalResult>(request, file, suppressNotification, 0, 1);
                return resultData as PortalResult;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2},{3}) - Error: {1}", caller, ex, request, file.File.Path);
                return new PortalResult() { ServerResult = EResult.ServerError, Message = ex.Message };
            }
        }

        public async Task<PortalResult> FastUploads(string request, List<UploadFileContext> files, bool sync, bool suppressNotification = false, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                // Index and total are passed on for progress reporting: with three files, count++
                // sends 0, 1 and 2, each with size 3.
                int count = 0, size = files.Count;
                PortalResult ret = new PortalResult() { ServerResult = EResult.Success };
                foreach(var file in files)
                {
                    // A high-priority file is transferred as if sync were set, even inside a
                    // background batch.
                    var (success, resultData, _) = await DataUpload<PortalResult>(request, file, sync || file.HighPriority, suppressNotification, count++, size);
                    if (!success)
                    {
                        // Failures are folded with Worst, and Message is overwritten with the
                        // latest failed file's name. For example, if file two of three fails with
                        // NotFound in a background batch, the result is NotFound, the message
                        // names file two, and file three is still uploaded.
                        ret.ServerResult = Worst(ret.ServerResult, resultData.ServerResult);
                        ret.Message = file.DisplayName;
                        // This is what we do for folders. Either ALL files upload correctly or we fail. For
                        // "background" upload items there's no need to error out on this file.
                        if (sync || file.HighPriority)
                        {
                            // Adding ClientError here lifts a milder code such as NotFound to
                            // ClientError before the loop stops at the failing file.
                            ret.ServerResult = Worst(ret.ServerResult, EResult.ClientError);
                            break;
                        }
                    }
                }
                // Success comes back only when every attempted file succeeded.
                return ret;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, request);
                return new PortalResult() { ServerResult = EResult.ServerError };
            }
        }

        public async Task<PortalResult<TOut>> FastZipUpload<TOut>(
            string request,
            Guid entityID,
            LTSFolder folder,
            Dictionary<Guid, List<File>> files,
            string zipFileName,
            bool suppressNotification = false,
            [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult<TOut>() { ServerResult = e };

            try
            {
                // The whole archive is built in memory, so its size is bounded by available
                // memory.
                using (var compressedFileStream = new MemoryStream())
                {
                    //Create an archive and store the stream in memory.
                    using (var zipArchive = new ZipArchive(compressedFileStream, ZipArchiveMode.Create, true))
                    {
                        // Lists from all dictionary keys are flattened. Each entry is looked up in
                        // the folder by its FileName and stored in the archive under that same
                        // name.
                        foreach (var f in files.SelectMany(f => f.Value))
                        {
                            string fName = f.FileName.Value;
                            // Open the file
                            var file = await folder.GetFileAsync(fName);
                            // Create the entry and open it 

                            var zipEntry = zipArchive.CreateEntry(fName);
                            // Add it to the stream 
                            var readFile = await DataStorage.ReadBinaryFileAsync(file, true);
                            // Each file is read fully into a byte array first and then copied into
                            // its archive entry.
                            using (var entryStream = new MemoryStream(readFile))
                            {
                                using (var zipEntryStream = zipEntry.Open())
                                {
                                    await entryStream.CopyToAsync(zipEntryStream);
                                }
                            }
                        }
                    }

                    // The archive's using block has closed by this point, which completes the zip
                    // in the stream; leaveOpen true keeps the stream usable for ToArray. The name
                    // gains ".zip" only if it has no dot, e.g. "case12" becomes "case12.zip" while
                    // "case12.dat" stays as is.
                    var resultZip = new UploadFileContextWithPayload<Dictionary<Guid, List<File>>>(
                            Guid.NewGuid(),
                            new(entityID, entityID),
                            compressedFileStream.ToArray(),
                            null,
                            zipFileName.Contains('.') ? zipFileName : zipFileName + ".zip",
                            files,
                            false);

                    // The original file dictionary travels as the upload payload, so the server
                    // receives the list alongside the archive bytes.
                    var (_, resultData, _) = await DataUpload<Dictionary<Guid, List<File>>, PortalResult<TOut>>(request, resultZip, suppressNotification, 0, 1);
                    return resultData as PortalResult<TOut>;
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, request);
                return new PortalResult<TOut>() { ServerResult = EResult.ServerError };
            }
        }

        /// <summary>
        /// stopWatching is only passed through to DataDownload. A single download is reported as
        /// index 0 of 1.
        /// </summary>
        public async Task<PortalResult> FastDownload(bool stopWatching, string request, DownloadFileContext file, bool sync, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                var (_, resultData, _) = await DataDownload<PortalResult>(stopWatching, request, file, sync, 0, 1);
                return resultData as PortalResult;
            }
            catch (Exception ex)
            {
                // For the log, SubFolder is joined to Filename by plain concatenation, without
                // adding a separator, before combining with the folder path.
                RunningLog.Instance.WriteLine("{0}({2},{3}) - Error: {1}", caller, ex, request, Legacy.CombinePaths(file.Folder.Path, file.SubFolder + file.Filename));
                return new PortalResult() { ServerResult = EResult.ServerError, Message = ex.Message };
            }
        }

        /// <summary>
        /// Payload variant of the download; the context carries typed data and no sync flag is
        /// passed.
        /// </summary>
        public async Task<PortalResult> FastDownload<T>(bool stopWatching, string request, DownloadFileContextWithPayload<T> file, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                var (_, resultData, _) = await DataDownload<T, PortalResult>(stopWatching, request, file, 0, 1);
                return resultData as PortalResult;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2},{3}) - Error: {1}", caller, ex, request, Legacy.CombinePaths(file.Folder.Path, file.SubFolder + file.Filename));
                return new PortalResult() { ServerResult = EResult.ServerError, Message = ex.Message };
            }
        }

        /// <summary>
        /// Unlike FastUploads, the loop stops at the first failed file whatever sync is set to, and
        /// no ClientError is added.
        /// </summary>
        public async Task<PortalResult> FastDownloads(bool stopWatching, string request, List<DownloadFileContext> files, bool sync, [CallerMemberName] string? caller = null)
        {
            var e = await CheckVersion();
            if (e != EResult.Success)
                return new PortalResult() { ServerResult = e };

            try
            {
                int count = 0, size = files.Count;
                PortalResult ret = new PortalResult() { ServerResult = EResult.Success };
                foreach (var file in files)
                {
                    var (success, resultData, _) = await DataDownload<PortalResult>(stopWatching, request, file, sync, count++, size);
                    if (!success)
                    {
                        // The result starts as Success, so Worst leaves exactly the failing file's
                        // code, and Message names that file.
                        ret.ServerResult = Worst(ret.ServerResult, resultData.ServerResult);
                        ret.Message = file.DisplayName;
                        break;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("{0}({2}) - Error: {1}", caller, ex, request);
                return new PortalResult() { ServerResult = EResult.ServerError };
            }
        }

        /// <summary>
        /// Builds a feedback record with a fresh ID. Publisher, product and version come from
        /// Package.Current, which requires the process to run with package identity.
        /// </summary>
        private Feedback TextFeedback(bool isProblem, string shortFeedback, string longFeedback)
        {
            var ret = new Feedback();

            ret.ID.Set(Guid.NewGuid());
            ret.IsProblem.Set(isProblem);
            ret.Title.Set(shortFeedback);
            ret.Content.Set(longFeedback);
            ret.Publisher.Set(Windows.ApplicationModel.Package.Current.PublisherDisplayName);
            ret.Product.Set(Windows.ApplicationModel.Package.Current.DisplayName);
            // The version is assembled as Major.Minor.Build.Revision, e.g. 1.4.200.0.
            ret.Version.Set(Windows.ApplicationModel.Package.Current.Id.Version.Major + "." +
                Windows.ApplicationModel.Package.Current.Id.Version.Minor + "." +
                Windows.ApplicationModel.Package.Current.Id.Version.Build + "." +
                Windows.ApplicationModel.Package.Current.Id.Version.Revision);


            return ret;
        }

        /// <summary>
        /// Read-only instance field fixed at construction; it is declared here alongside the
        /// version-checking state.
        /// </summary>
        public readonly System.Version ClientAPIVersion = new System.Version(1, 1, 17045, 0);
    }
}
