using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.SuiteAPI.Models;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dental.Utils.SuiteAPI
{
    /// <summary>
    /// T needs a parameterless constructor because fallback results for no connection, unset
    /// messages and local exceptions are created here rather than by the service.
    /// </summary>
    public class APICall<T> where T : APIResultBase, new()
    {
        /// <summary>
        /// Name of the API method that will be used to call the api. this will be used for getting the 
        /// localized error messages from code strings or self.
        /// </summary>
        private string _apiMethodName;
        /// <summary>
        /// API calls mostly uses the <see cref="APIProgress"/> to show progress and success/fail message on the UI.
        /// If you don't want to use this feature set this property to false.
        /// </summary>
        public bool APIShowProgress { get; set; } = true;
        /// <summary>
        /// if this is set to true we will add the result message to the APIProgress Notification Center.
        /// Set it to false if you don't want this or havn't a notification center specified.
        /// Use this when <see cref="APIShowProgress" /> is not active but you still want to show the message directly on the shotcut.
        /// </summary>
        public bool ShowMessageInNotificationCenter { get; set; } = true;

        /// <summary>
        /// Call the API call. the <see cref="ServerCall"/> must be set for this to work.
        /// Use the <see cref="OnSuccess"/> and <see cref="OnError"/> to add your custom
        /// functions to call when a called success to .net server or fail.
        /// </summary>
        /// <param name="apiMethodName">
        /// Name of the API method that will be used to call the api. this will be used for getting the 
        /// localized error messages from code strings or self.
        /// </param>
        public APICall(string apiMethodName)
        {
            _apiMethodName = apiMethodName;
        }

        /// <summary>
        /// This function must be set by the caller of the APICall.
        /// This is a generic fuction that takes a function as a paramter that calls the wanted
        /// function from SDKProxy or some other API method that must not return a response immediately.
        /// since some SuiteAPI methods are non blocking.
        /// The passed functions will be used in the <see cref="Execute()"/> method.
        /// NOTE:: YOU SHOULD ONLY CATCH EXCEPTIONS. NO CLIENT ERRORS
        /// </summary>
        /// <example>
        /// <code>
        /// apiCall.ServerCall = async () => SDKProxy.WebCheckResult(xuid, maxAge);
        /// </code>
        /// You can also pass parameters to your server call methods:
        /// <code>
        /// var apiCall = new APICall<APIResultEntities<TestEntity>>("WebCheckResult");
        /// apiCall.ServerCall = async () => await SDKProxy.SuiteAPI.WebCheckResult(xuid, maxAge);
        /// apiCall.OnSuccess = (result) => UpdateUiForResult(result);
        /// apiCall.OnError = (result) => UpdateUiForErrorResult(result);
        /// apiCall.Execute();
        /// </code>
        /// </example>
        public Func<Task<T>> ServerCall { get; set; }

        /// <summary>
        /// OnSuccess will be called after the ServerCall job is done 
        /// and the response from the service is EResult.Success.
        /// Also the UI logic that should be called after the job is done.
        /// </summary>
        public Action<T> OnSuccess { get; set; }

        /// <summary>
        /// OnSuccess will be called after the ServerCall job is done 
        /// and the response from the service is EResult.Success.
        /// Use this method if an async method should be called after the success call.
        /// NOTE: When both OnSuccess and OnSuccessAsync are assigned both will be called.
        /// </summary>
        public Func<T, Task> OnSuccessAsync { get; set; }

        /// <summary>
        /// OnError will be called after the ServerCall job is done 
        /// and the response from the service is not EResult.Success.
        /// Also The UI logic that should be called after the error returns from service.
        /// </summary>
        public Action<T> OnError { get; set; }

        /// <summary>
        /// OnErrorAsync will be called after the ServerCall job is done 
        /// and the response from the service is not EResult.Success.
        /// Use this method if an async method should be called after the error call.
        /// NOTE: When both OnError and OnErrorAsync are assigned both will be called.
        /// </summary>
        public Func<T, Task> OnErrorAsync { get; set; }

        /// <summary>
        /// The key used to get the progress message. If APIShowProgress is true this must be set.
        /// </summary>
        public string APIProgressMessageKey { get; set; }

        /// <summary>
        /// Use this if you want to send a windows notification toast notification when ever api is completed with an error
        /// </summary>
        public bool SendToastNotificationOnError { get; set; }

        /// <summary>
        /// Use this if you want to send a windows notification toast notification when ever api is completed with an success
        /// </summary>
        public bool SendToastNotificationOnSuccess { get; set; }

        /// <summary>
        /// Calls the API endpoint and handel general cases.
        /// After that the specified methods will be called for custom 
        /// methods.
        /// </summary>
        public async Task<T> Execute()
        {
            // The connection check runs before ServerCall and progress-key validation, so while
            // offline a missing ServerCall or key never throws, no progress is shown and neither
            // OnError nor OnErrorAsync is called; the caller only gets a NoConnection result.
            if (!InternetAvailability.Instance.IsAvailable.Value)
            {
                var result = new T();
                result.ServerResult = EResult.NoConnection;
                result.Message = GetServerMessages(EResult.NoConnection);
                return result;
            }
            if (ServerCall == null)
            {
                throw new ArgumentNullException("ServerCall", "The server call can not be null.");
            }
            if (APIShowProgress && string.IsNullOrWhiteSpace(APIProgressMessageKey))
            {
                throw new ArgumentNullException("APIProgressMessageKey", "If APIShowProgress is active, you have to provide a key for APIProgressMessageKey");
            }
            // Show progress
            if (APIShowProgress)
            {
                // Disposing the region ends the progress display even when ExecuteServerAction
                // returns early or the await faults.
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
            T result = new T();
            try
            {
                // If ServerCall returns null, reading ServerResult throws and the call ends as
                // ClientError through the catch below.
                result = await ServerCall();
                #region Catch Errors

                if (result.ServerResult == EResult.Success)
                {
                    if (progress != null)
                    {
                        // The success status passes an empty message, so
                        // ShowMessageInNotificationCenter has no effect on success.
                        progress.SetStatus(true, APIProgressMessageKey, "", SendToastNotificationOnSuccess);
                    }
                    // The synchronous handler always runs before the async one, and the async one
                    // runs only after it returns without throwing.
                    OnSuccess?.Invoke(result);
                    // run the OnSuccessAsync only when it is assigned
                    Task successTask = OnSuccessAsync?.Invoke(result);
                    if (successTask != null)
                    {
                        await successTask;
                    }
                }
                else
                {
                    // Create a default response
                    result.Message = GetServerMessages(result.ServerResult);
                    // Only a non-OK ServerResult reaches this path; the message returned by the
                    // service is always replaced by the localized text before the handlers see it.
                    await HandleError(progress, result);
                }
                #endregion
                return result;
            }
            catch (Exception ex)
            {
                // catch locla exceptions.
                RunningLog.Instance.LogException(ex);
                // Any exception from ServerCall, the progress status or a success or error handler
                // lands here, so a throwing OnSuccess turns an OK response into ClientError. The
                // returned result carries no Message and no error handler is run for it.
                return new T
                {
                    ServerResult = EResult.ClientError
                };
            }
        }

        private async Task HandleError(APIProgress.Region progress, T result)
        {
            // Post the status depending on the result.
            progress?.SetStatus(result.IsSuccess,
                                APIProgressMessageKey,
                                ShowMessageInNotificationCenter ? result.Message : string.Empty,
                                SendToastNotificationOnError);
            OnError?.Invoke(result);
            // run the OnErrorAsync only when it is assigned
            Task errorTask = OnErrorAsync?.Invoke(result);
            if (errorTask != null)
            {
                await errorTask;
            }
        }

        /// <summary>
        /// Overrides the message from the response with a message in the local codes/strings
        /// that matches the EResult code.
        /// </summary>
        /// <param name="serverResult">Server result to match the message with</param>
        /// <returns></returns>
        private string GetServerMessages(EResult serverResult)
        {
            string progressMessage = string.Empty;

            // Look if there is a localized string for the error result and method name.
            progressMessage = Resources.GetStringOrDefault($"SuiteAPI_Result_{_apiMethodName}_{serverResult}", "");

            // if there is no method specific message, log it
            if (string.IsNullOrEmpty(progressMessage))
            {
                // Whitespace-only text is not logged here but still falls through to the generic
                // lookup below.
                RunningLog.Instance.WriteLine($"MethodName: {_apiMethodName} - There is no error message in the dictionary provided for {serverResult}.");
            }

            // If there is no method specific message in the local strings
            // then get from local string the normal error result
            if (string.IsNullOrWhiteSpace(progressMessage))
            {
                // Falls back to the per-result key, e.g. "SuiteAPI_Result_NoConnection", shared by
                // all methods.
                progressMessage = Resources.GetString($"SuiteAPI_Result_{serverResult}");
            }

            return progressMessage;
        }
    }
}
