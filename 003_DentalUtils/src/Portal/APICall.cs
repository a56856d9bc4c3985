/*
 * Runs one portal server call and turns its outcome into a result of type T. Execute first checks
 * connectivity, then validates the configuration, and optionally wraps the work in a progress
 * region keyed by APIProgressMessageKey. ExecuteServerAction awaits ServerCall, then runs the
 * synchronous and then the asynchronous success or error callbacks, and turns any thrown exception
 * into a ClientError result. Error messages are looked up by result code and by the stored method
 * name. CallResult pairs a server result code with a client-side exception.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.Core;

namespace Dental.Utils.Portal
{
    public class APICall<T> where T : IPortalResult, new()
    {
        public bool APIShowProgress { get; set; } = true;

        public bool ShowMessageInNotificationCenter { get; set; } = true;

        private string _apiMethodName;

        public APICall(string apiMethodName)
        {
            // Removes every "Async" substring, so "GetPatientsAsync" becomes "GetPatients". This
            // name is the key for message lookups in GetServerMessages.
            _apiMethodName = apiMethodName.Replace("Async", string.Empty, StringComparison.Ordinal);
        }

        public Func<Task<T>> ServerCall { get; set; }

        public Action<T> OnSuccess { get; set; }

        public Func<T, Task> OnSuccessAsync { get; set; }

        public Action<T> OnError { get; set; }

        public Func<T, Task> OnErrorAsync { get; set; }

        public string APIProgressMessageKey { get; set; }

        public bool SendToastNotificationOnError { get; set; }
        public bool SendToastNotificationOnSuccess { get; set; }

        public async Task<T> Execute()
        {
            // When offline, returns a NoConnection result with its message before validation,
            // progress or any callback runs.
            if (!InternetAvailability.Instance.IsAvailable.Value)
            {
                T NoConnectionResult = new T();

                NoConnectionResult.ServerResult = EResult.NoConnection;
                NoConnectionResult.Message = GetServerMessages(EResult.NoConnection);

                return NoConnectionResult;
            }

            if (ServerCall == null)
            {
                throw new ArgumentNullException("ServerCall", "The server call can not be null.");
            }

            // Progress is on by default, so callers must either set a key or turn APIShowProgress
            // off.
            if (APIShowProgress && string.IsNullOrWhiteSpace(APIProgressMessageKey))
            {
                throw new ArgumentNullException("APIProgressMessageKey", "If APIShowProgress is active, you have to provide a key for APIProgressMessageKey");
            }

            if (APIShowProgress)
            {
                // The region is disposed only after the awaited action, including its callbacks,
                // has finished.
                using (APIProgress.Region progress = new APIProgress.Region(APIProgressMessageKey))
                {
                    return await ExecuteServerAction(progress);
                }
            }
            else
            {
                return await ExecuteServerAction();
            }
        }

        private async Task<T> ExecuteServerAction(APIProgress.Region progress = null)
        {
            T serverResult = new T();

            try
            {
                serverResult = await ServerCall();

                if (serverResult.ServerResult == EResult.Success)
                {
                    progress?.SetStatus(true, APIProgressMessageKey, string.Empty, SendToastNotificationOnSuccess);

                    OnSuccess?.Invoke(serverResult);

                    if (OnSuccessAsync != null)
                    {
                        await OnSuccessAsync(serverResult);
                    }
                }
                else
                {
                    // For any non-Success code, the server's message is replaced by the one looked
                    // up for that code and method name.
                    serverResult.Message = GetServerMessages(serverResult.ServerResult);

                    await HandleError(progress, serverResult);
                }

                return serverResult;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);

                T clientResult = new T();

                clientResult.ServerResult = EResult.ClientError;

                return clientResult;
            }
        }

        private async Task HandleError(APIProgress.Region progress, T result)
        {
            // The message is passed on only when ShowMessageInNotificationCenter is true, and an
            // empty string is passed otherwise.
            progress?.SetStatus(result.Success, APIProgressMessageKey, ShowMessageInNotificationCenter ? result.Message : string.Empty, SendToastNotificationOnError);

            OnError?.Invoke(result);

            if (OnErrorAsync != null)
            {
                await OnErrorAsync(result);
            }

            return;
        }

        public string GetServerMessages(EResult serverResult)
        {
            return PortalServices.Instance.GetServerMessages(serverResult, _apiMethodName);
        }
    }

    public class CallResult
    {
        private readonly EResult _server;
        private readonly Exception _client;

        public CallResult(EResult server, Exception client)
        {
            _server = server;
            _client = client;
        }

        public EResult Server
        {
            get { return _server; }
        }

        public Exception Client
        {
            get { return _client; }
        }


        public bool Success
        {
            // True only when the server reported Success and no client exception was recorded.
            get { return _server == EResult.Success && _client == null; }
        }
    }
}
