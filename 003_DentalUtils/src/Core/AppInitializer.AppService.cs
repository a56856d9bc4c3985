/*
 * Bridges the app to a companion full-trust process over an AppServiceConnection. Typed public
 * wrappers name a remote operation and pass its arguments. Two generic cores then build a ValueSet
 * request and make sure a connection exists, launching the process through InitAppServiceAsync and
 * pinging it with CheckIfAliveAsync. They send the request and unpack the "response" value.
 * ExecuteRPCAsync turns failed or unexpected replies into default(TOut), while
 * ExecuteRPCWithRetAsync wraps outcomes in IOResult so failures and negative answers stay apart.
 * Connection setup is serialized by _rpcLock and _onlyOnceLock and sends by _rpcSingleThread;
 * DestroyConnection clears the shared _connection after a close, a cancellation or a failed ping,
 * and requests coming the other way arrive in MessageFromRPC.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Nito.AsyncEx;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.Utils.Core
{
    [Singleton]
    public partial class AppInitializer
    {
        #region class definitions

        /// <summary>
        /// Callback that adds the argument entries to a request ValueSet; the bool tells it whether
        /// string arguments should be deflated by Compress. It runs once per call, before the
        /// liveness check, so the same ValueSet is sent even after a reconnect.
        /// </summary>
        private delegate void AddArguments(ValueSet valueSet, bool deflateStringMode);

        #endregion

        #region class variables

        private const int KeepAliveInterval = 5; //seconds
        private const int KeepAliveTrigger = 15; //seconds
        /// <summary>
        /// Passed to CancelAfter for the ping send in CheckIfAliveAsync.
        /// </summary>
        private const int PingTimeout = 10; //seconds
        /// <summary>
        /// Upper bound on how long InitAppServiceAsync waits for _startupLock after launching the
        /// full-trust process; past it the connection is torn down.
        /// </summary>
        private const int StartupTimeout = 10; //seconds
        /// <summary>
        /// Pause before the optional "app service runs" message box appears after a successful
        /// start.
        /// </summary>
        private const int DialogDelay = 2; //secs

        #endregion

        #region manager variables

        /// <summary>
        /// Starts signalled so the first InitAppServiceAsync passes at once; each caller consumes
        /// the signal and gives it back in finally, so only one launch attempt runs at a time.
        /// </summary>
        private readonly AsyncAutoResetEvent _onlyOnceLock = new(true);
        /// <summary>
        /// Guards reading and re-creating _connection in the RPC cores, so concurrent calls that
        /// find no connection start InitAppServiceAsync in turn and the later ones read the
        /// connection left by the earlier one.
        /// </summary>
        private readonly AsyncLock _rpcLock = new();
        /// <summary>
        /// Allows only one SendMessageAsync, ping or request, to be outstanding on the connection
        /// at a time.
        /// </summary>
        private readonly AsyncLock _rpcSingleThread = new();
        /// <summary>
        /// Reset before each launch and awaited with the StartupTimeout token; InitAppServiceAsync
        /// treats it being set as the sign that startup finished.
        /// </summary>
        private readonly AsyncManualResetEvent _startupLock = new(false);
        /// <summary>
        /// Count of sends currently inside _rpcSingleThread, raised and lowered with Interlocked
        /// around each SendMessageAsync.
        /// </summary>
        private int _inCriticalSection = 0;
        /// <summary>
        /// Stamped with DateTime.Now before and after each ping and request, and reset to MinValue
        /// when the connection is destroyed.
        /// </summary>
        private DateTime _lastAliveTime = DateTime.MinValue;

        #endregion

        #region communication variables

        /// <summary>
        /// Key under which the reply value is read from each response, in pings and requests alike.
        /// </summary>
        private const string ResponseKey = @"response";
        /// <summary>
        /// Key that carries the remote operation name, or "Ping", in each outgoing ValueSet.
        /// </summary>
        private const string RequestKey = @"request";

        #endregion

        #region helper variables

        /// <summary>
        /// Deferral of the background task hosting the app service; completing it in the close and
        /// cancel handlers lets that task end.
        /// </summary>
        private BackgroundTaskDeferral _appServiceDeferral = null;
        /// <summary>
        /// Shared connection read under _rpcLock by the RPC cores and swapped to null atomically by
        /// DestroyConnection.
        /// </summary>
        private AppServiceConnection _connection = null;

        /// <summary>
        /// When true, both RPC cores return default or IOResult.Failed straight away without
        /// connecting or sending; volatile so a flag set on another thread is seen by the next
        /// call.
        /// </summary>
        public volatile bool FailFastMode = false;

        public volatile bool ExitFastMode = false;

        #endregion

        #region app service methods

        /// <summary>
        /// Handles requests sent from the other end: reads caller, arg0 and arg1, hands them to
        /// IOWatchersState.ProcessMessageAsync and replies with result=processed. A missing key
        /// becomes an empty string, while a non-string value becomes null through the as cast. If
        /// processing throws, the error is only logged and no reply is sent; being async void,
        /// nothing escapes to the event source.
        /// </summary>
        private async void MessageFromRPC(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // Get a deferral because we use an awaitable API below to respond to the message and we don't want to
            // let our task object go out of scope/ we exit the handler prematurely
            AppServiceDeferral deferral = args.GetDeferral();
            try
            {
                // Get the data that was sent to as in this request
                ValueSet valueSet = args.Request.Message;
                string caller = valueSet.ContainsKey(@"caller") ? (valueSet[@"caller"] as string) : string.Empty;
                string arg0 = valueSet.ContainsKey(@"arg0") ? (valueSet[@"arg0"] as string) : string.Empty;
                string arg1 = valueSet.ContainsKey(@"arg1") ? (valueSet[@"arg1"] as string) : string.Empty;
                await IOWatchersState.Instance.ProcessMessageAsync(caller, arg0, arg1);

                // We set our status to success
                ValueSet rets = new()
                {
                    { "result", "processed" }
                };

                // Reached only after ProcessMessageAsync completes, so the reply confirms
                // processing rather than mere receipt.
                await args.Request.SendResponseAsync(rets);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine(@"{0} *** Message processing error: {1}", nameof(MessageFromRPC), ex.Message);
            }
            finally
            {
                // Complete the deferral so that the platform knows that we're done responding to the app service call.
                // Note for error handling: this must be called even if SendResponseAsync() throws an exception.
                deferral.Complete();
            }
        }

        /// <summary>
        /// Ends the background task's deferral, clears the field so a repeated event finds null,
        /// and drops the connection so the next RPC relaunches.
        /// </summary>
        private void OnTaskCanceled(IBackgroundTaskInstance _, BackgroundTaskCancellationReason __)
        {
            _appServiceDeferral?.Complete();
            _appServiceDeferral = null;
            DestroyConnection();
        }

        /// <summary>
        /// Same teardown as OnTaskCanceled, run when the connection itself closes.
        /// </summary>
        private void OnServiceClosed(AppServiceConnection _, AppServiceClosedEventArgs __)
        {
            _appServiceDeferral?.Complete();
            _appServiceDeferral = null;
            DestroyConnection();
        }

        /// <summary>
        /// Tears down the current connection so the next RPC starts a new one. Interlocked.Exchange
        /// hands the old connection to exactly one caller, so a failed ping and a close event
        /// arriving together unsubscribe and dispose it once; later callers see null and only reset
        /// _lastAliveTime.
        /// </summary>
        public void DestroyConnection()
        {
            _lastAliveTime = DateTime.MinValue;
            AppServiceConnection connection = Interlocked.Exchange(ref _connection, null);
            if (connection != null)
            {
                // Unsubscribe before disposing so this instance's handler is detached from the old
                // connection.
                connection.RequestReceived -= MessageFromRPC;
                connection.Dispose();
            }
        }

        /// <summary>
        /// Prepares one argument value for the request. Only when deflateStringMode is set and the
        /// value is a string is it replaced by a byte array: the text written as UTF-16
        /// (Encoding.Unicode, two bytes per char) through a DeflateStream at
        /// CompressionLevel.Optimal. Every other value, and every value when the mode is off, is
        /// returned unchanged, null included.
        /// </summary>
        private object Compress(object a, bool deflateStringMode)
        {
            if (deflateStringMode)
            {
                if (a is string str)
                {
                    using MemoryStream ms = new();
                    using (DeflateStream ds = new(ms, CompressionLevel.Optimal))
                    {
                        using StreamWriter sw = new(ds, Encoding.Unicode);
                        sw.Write(str);
                        // Flush pushes the writer's buffered chars into the DeflateStream before
                        // that stream is closed at the end of the block.
                        sw.Flush();
                    }
                    // ToArray is read after the DeflateStream is disposed, so the final
                    // deflate block is in the buffer.
                    a = ms.ToArray();
                }
            }
            return a;
        }

        /// <summary>
        /// Pings the given connection with request=Ping and reports true only when the reply
        /// succeeded and its response value equals "Back" ignoring case. The ping takes
        /// _rpcSingleThread like any request, so it waits behind a send in progress. A timeout or
        /// exception leaves response null, which, like a wrong status, a missing key or a
        /// non-string value, yields false and a NEGATIVE log line.
        /// </summary>
        private async Task<bool> CheckIfAliveAsync(AppServiceConnection connection)
        {
            bool ret;
            try
            {
                ValueSet valueSet = new()
                {
                    { RequestKey, @"Ping" }
                };

                _lastAliveTime = DateTime.Now;
                AppServiceResponse response = null;
                using (await _rpcSingleThread.LockAsync())
                {
                    try
                    {
                        Interlocked.Increment(ref _inCriticalSection);
                        // Any exception from the send is swallowed here so the method falls
                        // through to the null-response check.
                        response = await connection.SendMessageAsync(valueSet).CancelAfter(TimeSpan.FromSeconds(PingTimeout));
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _inCriticalSection);
                    }
                }
                _lastAliveTime = DateTime.Now;

                string res = string.Empty;
                if (response is not null && response.Status == AppServiceResponseStatus.Success && response.Message.ContainsKey(ResponseKey))
                {
                    res = response.Message[ResponseKey] as string;
                }
                // Example: a reply of "back" or "BACK" counts as alive, while "Back " with a
                // trailing space does not.
                ret = string.Equals(res, @"Back", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                ret = false;
            }
            if (!ret) RunningLog.Instance.WriteLine(@"{0} *** Check for alive status - NEGATIVE!", nameof(CheckIfAliveAsync));
            return ret;
        }

        /// <summary>
        /// Generic core for calls whose failure is reported as default(TOut). The request name is
        /// func with every "Async" and "RPC" removed ignoring case, so "ListAllFilesJsonRPCAsync"
        /// becomes "ListAllFilesJson". Substrings of func pick modes: "Exit" makes the call
        /// one-way, "Json" means the reply is a JSON string to deserialize into TOut, and
        /// "DeflateString" makes Compress deflate string arguments. A non-success status, a missing
        /// response key, a JSON mismatch or a reply of another type yield default, e.g. null for
        /// arrays and false for bool.
        /// </summary>
        private async Task<TOut> ExecuteRPCAsync<TOut>(string func, AddArguments addArguments)
        {
            if (FailFastMode) return default;

            var exitMode = func.IndexOf(@"Exit", StringComparison.OrdinalIgnoreCase) != -1;
            var fname = func.Replace(@"Async", string.Empty, StringComparison.OrdinalIgnoreCase).Replace(@"RPC", string.Empty, StringComparison.OrdinalIgnoreCase);

            AppServiceConnection connection;
            using (await _rpcLock.LockAsync())
            {
                connection = _connection;
                // An exit request never starts the process: with no connection there is nothing to
                // stop, so it returns at once.
                if (connection is null && exitMode) return default;
                // Runs while _rpcLock is held, so callers arriving together queue here and the
                // later ones pick up the connection left by the first.
                if (connection is null) await InitAppServiceAsync();
                connection = _connection;
            }
            // Null here means InitAppServiceAsync produced no connection, so the call ends with
            // default.
            if (connection is null) return default;

            bool useJSON = func.IndexOf(@"Json", StringComparison.OrdinalIgnoreCase) != -1;
            bool deflateStringMode = func.IndexOf(@"DeflateString", StringComparison.OrdinalIgnoreCase) != -1;
            ValueSet valueSet = new()
            {
                { RequestKey, fname }
            };
            // Arguments are packed before the liveness check, so a reconnect below reuses this
            // ValueSet.
            addArguments(valueSet, deflateStringMode);

            // Exit is fire-and-forget: it skips the ping and _rpcSingleThread, sends on a pool
            // thread, ignores the reply and returns default without waiting. Example: ExitRPCAsync
            // sends request=Exit with arg0=NOW.
            if (exitMode)
            {
                _ = Task.Run(async () =>
                {
                    await connection.SendMessageAsync(valueSet);
                });
                return default;
            }

            // A failed ping drops the connection and relaunches once under _rpcLock; there is no
            // second ping, and the request goes to whatever connection InitAppServiceAsync left.
            if (!await CheckIfAliveAsync(connection))
            {
                DestroyConnection();

                using (await _rpcLock.LockAsync())
                {
                    await InitAppServiceAsync();
                    connection = _connection;
                }

                if (connection is null) return default;
            }
            _lastAliveTime = DateTime.Now;

            AppServiceResponse response;
            // Holding _rpcSingleThread keeps this send from overlapping pings or other requests.
            // The counter is decremented in finally so it stays balanced when SendMessageAsync
            // throws; that exception is not caught here and reaches the caller.
            using (await _rpcSingleThread.LockAsync())
            {
                Interlocked.Increment(ref _inCriticalSection);
                try
                {
                    response = await connection.SendMessageAsync(valueSet);
                }
                finally
                {
                    Interlocked.Decrement(ref _inCriticalSection);
                }
            }
            _lastAliveTime = DateTime.Now;
            if (response.Status != AppServiceResponseStatus.Success) return default;
            if (!response.Message.ContainsKey(ResponseKey)) return default;

            object ret = response.Message[ResponseKey];
            if (useJSON)
            {
                if (ret is not string str)
                {
                    RunningLog.Instance.WriteLine(@"{0} *** Unexpected return for JSON interface: {1}", nameof(ExecuteRPCAsync), ret);
                    return default;
                }
                try
                {
                    // JSON replies are deserialized with the VersionConverter from JSONUtils; any
                    // deserialization exception gives default.
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<TOut>(str, new Newtonsoft.Json.JsonConverter[] { new JSONUtils.VersionConverter() });
                }
                catch
                {
                    return default;
                }
            }
            // The final type test also covers non-JSON replies: the raw ValueSet value is returned
            // only if it already is a TOut, e.g. a boxed bool for the Task<bool> wrappers.
            if (ret is TOut tOutValue)
            {
                return tOutValue;
            }
            return default;
        }

        /// <summary>
        /// The arity overloads capture the typed arguments in a lambda that adds them as arg0, arg1
        /// and so on in order, each passed through Compress, so parameter order fixes which key
        /// each value lands under.
        /// </summary>
        private Task<TOut> ExecuteRPCAsync<TIn0, TOut>(string func, TIn0 arg0)
            => ExecuteRPCAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
            });

        private Task<TOut> ExecuteRPCAsync<TIn0, TIn1, TOut>(string func, TIn0 arg0, TIn1 arg1)
            => ExecuteRPCAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
            });

        private Task<TOut> ExecuteRPCAsync<TIn0, TIn1, TIn2, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2)
            => ExecuteRPCAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
            });

        private Task<TOut> ExecuteRPCAsync<TIn0, TIn1, TIn2, TIn3, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2, TIn3 arg3)
            => ExecuteRPCAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
                valueSet.Add(@"arg3", Compress(arg3, deflateStringMode));
            });

        private Task<TOut> ExecuteRPCAsync<TIn0, TIn1, TIn2, TIn3, TIn4, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2, TIn3 arg3, TIn4 arg4)
            => ExecuteRPCAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
                valueSet.Add(@"arg3", Compress(arg3, deflateStringMode));
                valueSet.Add(@"arg4", Compress(arg4, deflateStringMode));
            });

        /// <summary>
        /// Generic core like ExecuteRPCAsync, without the exit mode, that reports outcomes as
        /// IOResult: Failed when disabled, unconnected, unsuccessful or malformed, a wrapped TOut
        /// on success, and NegativeResult when the reply is the boolean true instead of a TOut. A
        /// reply of false also becomes Failed. Example: GetFileSizeRPCAsync receiving 42 returns 42
        /// wrapped, receiving true returns NegativeResult and receiving false returns Failed.
        /// </summary>
        private async Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TOut>(string func, AddArguments addArguments)
        {
            if (FailFastMode) return IOResult<TOut>.Failed;

            var fname = func.Replace(@"Async", string.Empty, StringComparison.OrdinalIgnoreCase).Replace(@"RPC", string.Empty, StringComparison.OrdinalIgnoreCase);

            AppServiceConnection connection;
            using (await _rpcLock.LockAsync())
            {
                connection = _connection;
                // No exit shortcut here: a missing connection always triggers a launch attempt.
                if (connection is null) await InitAppServiceAsync();
                connection = _connection;
            }
            if (connection is null) return IOResult<TOut>.Failed;

            bool useJSON = func.IndexOf(@"Json", StringComparison.OrdinalIgnoreCase) != -1;
            bool deflateStringMode = func.IndexOf(@"DeflateString", StringComparison.OrdinalIgnoreCase) != -1;
            ValueSet valueSet = new()
            {
                { RequestKey, fname }
            };
            addArguments(valueSet, deflateStringMode);

            // Same single ping-and-relaunch recovery as in ExecuteRPCAsync.
            if (!await CheckIfAliveAsync(connection))
            {
                DestroyConnection();

                using (await _rpcLock.LockAsync())
                {
                    await InitAppServiceAsync();
                    connection = _connection;
                }

                if (connection is null) return IOResult<TOut>.Failed;
            }
            _lastAliveTime = DateTime.Now;

            AppServiceResponse response;
            // Sends are serialized with pings and other requests; the counter is balanced in
            // finally and a send exception propagates to the caller.
            using (await _rpcSingleThread.LockAsync())
            {
                Interlocked.Increment(ref _inCriticalSection);
                try
                {
                    response = await connection.SendMessageAsync(valueSet);
                }
                finally
                {
                    Interlocked.Decrement(ref _inCriticalSection);
                }
            }
            _lastAliveTime = DateTime.Now;
            if (response.Status != AppServiceResponseStatus.Success) return IOResult<TOut>.Failed;
            if (!response.Message.ContainsKey(ResponseKey)) return IOResult<TOut>.Failed;

            object ret = response.Message[ResponseKey];
            if (useJSON)
            {
                if (ret is not string str)
                {
                    RunningLog.Instance.WriteLine(@"{0} *** Unexpected return for JSON interface: {1}", nameof(ExecuteRPCAsync), ret);
                    return IOResult<TOut>.Failed;
                }
                try
                {
                    // The Error callback marks each error as handled, so Newtonsoft records it in
                    // success instead of raising it. If the string does not fit TOut it is parsed
                    // again as bool, so a JSON true or false still reaches the bool branch below;
                    // only when both passes fail does the call end as Failed.
                    bool success = true;
                    Newtonsoft.Json.JsonSerializerSettings settings = new()
                    {
                        Error = (sender, args) =>
                        {
                            success = false;
                            args.ErrorContext.Handled = true;
                        }
                    };
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<TOut>(str, settings);
                    if (!success)
                    {
                        success = true;
                        ret = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(str, settings);
                    }
                    if (!success)
                    {
                        RunningLog.Instance.WriteLine(@"{0} *** Unexpected return for JSON interface: {1}", nameof(ExecuteRPCAsync), ret);
                        return IOResult<TOut>.Failed;
                    }
                }
                catch
                {
                    RunningLog.Instance.WriteLine(@"{0} *** Unexpected return for JSON interface: {1}", nameof(ExecuteRPCAsync), ret);
                    return IOResult<TOut>.Failed;
                }
            }
            // The bool test comes before the TOut test, so true maps to NegativeResult and false
            // to Failed whatever TOut is.
            if (ret is bool boolValue)
            {
                return boolValue ? IOResult<TOut>.NegativeResult : IOResult<TOut>.Failed;
            }
            else if (ret is TOut tOutValue)
            {
                return new IOResult<TOut>(tOutValue);
            }
            return IOResult<TOut>.Failed;
        }

        /// <summary>
        /// Positional packing as for ExecuteRPCAsync, for up to six arguments in arg0 to arg5.
        /// </summary>
        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TOut>(string func, TIn0 arg0)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
            });

        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TIn1, TOut>(string func, TIn0 arg0, TIn1 arg1)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
            });

        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TIn1, TIn2, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
            });

        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TIn1, TIn2, TIn3, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2, TIn3 arg3)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
                valueSet.Add(@"arg3", Compress(arg3, deflateStringMode));
            });

        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TIn1, TIn2, TIn3, TIn4, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2, TIn3 arg3, TIn4 arg4)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
                valueSet.Add(@"arg3", Compress(arg3, deflateStringMode));
                valueSet.Add(@"arg4", Compress(arg4, deflateStringMode));
            });

        private Task<IOResult<TOut>> ExecuteRPCWithRetAsync<TIn0, TIn1, TIn2, TIn3, TIn4, TIn5, TOut>(string func, TIn0 arg0, TIn1 arg1, TIn2 arg2, TIn3 arg3, TIn4 arg4, TIn5 arg5)
            => ExecuteRPCWithRetAsync<TOut>(func, (ValueSet valueSet, bool deflateStringMode) =>
            {
                valueSet.Add(@"arg0", Compress(arg0, deflateStringMode));
                valueSet.Add(@"arg1", Compress(arg1, deflateStringMode));
                valueSet.Add(@"arg2", Compress(arg2, deflateStringMode));
                valueSet.Add(@"arg3", Compress(arg3, deflateStringMode));
                valueSet.Add(@"arg4", Compress(arg4, deflateStringMode));
                valueSet.Add(@"arg5", Compress(arg5, deflateStringMode));
            });

        /// <summary>
        /// Each wrapper passes its own name through nameof, so renaming a wrapper changes the
        /// request name sent; here it is "ListAllFilesJson", and the Json part makes the core
        /// deserialize the reply into the tuple array.
        /// </summary>
        public Task<Tuple<string, DateTime, DateTime, bool>[]> ListAllFilesJsonRPCAsync(string path)
            => ExecuteRPCAsync<string, Tuple<string, DateTime, DateTime, bool>[]>(nameof(ListAllFilesJsonRPCAsync), path);

        public Task<Tuple<string, DateTime, DateTime, bool>[]> ListFilesJsonRPCAsync(string path)
            => ExecuteRPCAsync<string, Tuple<string, DateTime, DateTime, bool>[]>(nameof(ListFilesJsonRPCAsync), path);

        public Task<Tuple<string, DateTime, DateTime, bool>[]> ListAllDirectoriesJsonRPCAsync(string path)
            => ExecuteRPCAsync<string, Tuple<string, DateTime, DateTime, bool>[]>(nameof(ListAllDirectoriesJsonRPCAsync), path);

        public Task<Tuple<string, DateTime, DateTime, bool>[]> ListDirectoriesJsonRPCAsync(string path)
            => ExecuteRPCAsync<string, Tuple<string, DateTime, DateTime, bool>[]>(nameof(ListDirectoriesJsonRPCAsync), path);

        public Task<bool> SetFileAttributesRPCAsync(string path, string attr)
            => ExecuteRPCAsync<string, string, bool>(nameof(SetFileAttributesRPCAsync), path, attr);

        public Task<bool> SetDirectoryAttributesRPCAsync(string path, string attr)
            => ExecuteRPCAsync<string, string, bool>(nameof(SetDirectoryAttributesRPCAsync), path, attr);

        public Task<string> GetFileAttributesRPCAsync(string path)
            => ExecuteRPCAsync<string, string>(nameof(GetFileAttributesRPCAsync), path);

        public Task<string> GetDirectoryAttributesRPCAsync(string path)
            => ExecuteRPCAsync<string, string>(nameof(GetDirectoryAttributesRPCAsync), path);

        /// <summary>
        /// Returns false both when the remote answers false and when the call fails, since
        /// ExecuteRPCAsync maps failures to default.
        /// </summary>
        public Task<bool> MoveFileRPCAsync(string src, string dst)
            => ExecuteRPCAsync<string, string, bool>(nameof(MoveFileRPCAsync), src, dst);

        public Task<bool> MoveDirectoryRPCAsync(string src, string dst)
            => ExecuteRPCAsync<string, string, bool>(nameof(MoveDirectoryRPCAsync), src, dst);

        public Task<bool> IsAppInstalledRPCAsync(string app)
            => ExecuteRPCAsync<string, bool>(nameof(IsAppInstalledRPCAsync), app);

        public Task<string[]> FindAppVersionsRPCAsync(string app)
            => ExecuteRPCAsync<string, string[]>(nameof(FindAppVersionsRPCAsync), app);

        /// <summary>
        /// The encoding travels as arg1 in the form SetEncoding gives it; through
        /// ExecuteRPCWithRetAsync a bare true reply becomes NegativeResult.
        /// </summary>
        public async Task<IOResult<string>> ReadTextFileRPCAsync(string path, UnicodeEncoding encoding)
            => await ExecuteRPCWithRetAsync<string, string, string>(nameof(ReadTextFileRPCAsync), path, encoding.SetEncoding());

        public Task<bool> WriteTextFileRPCAsync(string path, string content, UnicodeEncoding encoding)
            => ExecuteRPCAsync<string, string, string, bool>(nameof(WriteTextFileRPCAsync), path, content, encoding.SetEncoding());

        public Task<bool> AppendTextFileRPCAsync(string path, string content, UnicodeEncoding encoding)
            => ExecuteRPCAsync<string, string, string, bool>(nameof(AppendTextFileRPCAsync), path, content, encoding.SetEncoding());

        public Task<IOResult<byte[]>> ReadBinaryFileRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, byte[]>(nameof(ReadBinaryFileRPCAsync), path);

        /// <summary>
        /// A length of zero or less returns an empty array wrapped as a result at once, with no
        /// RPC; otherwise path, position and length go out as arg0 to arg2.
        /// </summary>
        public Task<IOResult<byte[]>> PreviewBinaryFileRPCAsync(string path, long position, long length)
        {
            if (length > 0)
            {
                return ExecuteRPCWithRetAsync<string, long, long, byte[]>(nameof(PreviewBinaryFileRPCAsync), path, position, length);
            }
            else
            {
                return Task.FromResult(new IOResult<byte[]>(Array.Empty<byte>()));
            }
        }

        public Task<bool> WriteBinaryFileRPCAsync(string path, byte[] content)
            => ExecuteRPCAsync<string, byte[], bool>(nameof(WriteBinaryFileRPCAsync), path, content);

        /// <summary>
        /// Sends request Exit with arg0 NOW; exit mode in ExecuteRPCAsync makes this return without
        /// waiting and send nothing when there is no connection.
        /// </summary>
        public Task ExitRPCAsync()
            => ExecuteRPCAsync<string, bool>(nameof(ExitRPCAsync), @"NOW");

        /// <summary>
        /// The option is reduced to one bool: true for StorageDeleteOption.Default, false for
        /// PermanentDelete.
        /// </summary>
        public Task<bool> DeleteFileRPCAsync(string path, StorageDeleteOption option)
            => ExecuteRPCAsync<string, bool, bool>(nameof(DeleteFileRPCAsync), path, option == StorageDeleteOption.Default);

        /// <summary>
        /// NameCollisionOption becomes two flags: ReplaceExisting gives (true, false),
        /// GenerateUniqueName (false, true) and FailIfExists (false, false).
        /// </summary>
        public Task<IOResult<string>> CopyFileRPCAsync(string src, string dst, NameCollisionOption option)
            => ExecuteRPCWithRetAsync<string, string, bool, bool, string>(nameof(CopyFileRPCAsync), src, dst,
                option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName);

        public Task<IOResult<string>> MoveFile2RPCAsync(string src, string dst, NameCollisionOption option)
            => ExecuteRPCWithRetAsync<string, string, bool, bool, string>(nameof(MoveFile2RPCAsync), src, dst,
                option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName);

        public Task<bool> DeleteDirectoryRPCAsync(string path, StorageDeleteOption option)
            => ExecuteRPCAsync<string, bool, bool>(nameof(DeleteDirectoryRPCAsync), path, option == StorageDeleteOption.Default);

        public Task<IOResult<string>> CopyDirectoryRPCAsync(string src, string dst, NameCollisionOption option)
            => ExecuteRPCWithRetAsync<string, string, bool, bool, string>(nameof(CopyDirectoryRPCAsync), src, dst,
                option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName);

        public Task<IOResult<string>> MoveDirectory2RPCAsync(string src, string dst, NameCollisionOption option)
            => ExecuteRPCWithRetAsync<string, string, bool, bool, string>(nameof(MoveDirectory2RPCAsync), src, dst,
                option == NameCollisionOption.ReplaceExisting, option == NameCollisionOption.GenerateUniqueName);

        /// <summary>
        /// CreationCollisionOption becomes three flags in arg1 to arg3: ReplaceExisting,
        /// GenerateUniqueName and OpenIfExists each set their own, and FailIfExists leaves all
        /// three false.
        /// </summary>
        public Task<IOResult<string>> CreateFileRPCAsync(string path, CreationCollisionOption option)
            => ExecuteRPCWithRetAsync<string, bool, bool, bool, string>(nameof(CreateFileRPCAsync), path,
                option == CreationCollisionOption.ReplaceExisting, option == CreationCollisionOption.GenerateUniqueName, option == CreationCollisionOption.OpenIfExists);

        public Task<IOResult<string>> CreateDirectoryRPCAsync(string path, CreationCollisionOption option)
            => ExecuteRPCWithRetAsync<string, bool, bool, bool, string>(nameof(CreateDirectoryRPCAsync), path,
                option == CreationCollisionOption.ReplaceExisting, option == CreationCollisionOption.GenerateUniqueName, option == CreationCollisionOption.OpenIfExists);

        public Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenFileJsonRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, Tuple<DateTime, DateTime, bool>>(nameof(OpenFileJsonRPCAsync), path);

        /// <summary>
        /// All paths travel as one string joined with '\0', e.g. {"a", "b"} becomes "a\0b"; an
        /// empty array sends an empty string.
        /// </summary>
        public Task<IOResult<bool[]>> CheckFSObjectsJsonRPCAsync(string[] paths)
            => ExecuteRPCWithRetAsync<string, bool[]>(nameof(CheckFSObjectsJsonRPCAsync), string.Join('\0', paths));

        /// <summary>
        /// Maps the string reply to a bool: when the call was processed, exactly "T" gives true and
        /// any other value gives false; an unprocessed call stays Failed.
        /// </summary>
        public async Task<IOResult<bool>> CheckFSObjectRPCAsync(string path)
        {
            var res0 = await ExecuteRPCWithRetAsync<string, string>(nameof(CheckFSObjectRPCAsync), path);
            return !res0.Processed ? IOResult<bool>.Failed : new IOResult<bool>(res0.Result == @"T");
        }

        public Task<IOResult<Tuple<DateTime, DateTime, bool>>> OpenDirectoryJsonRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, Tuple<DateTime, DateTime, bool>>(nameof(OpenDirectoryJsonRPCAsync), path);

        public Task<bool> ZeroFileRPCAsync(string path)
            => ExecuteRPCAsync<string, bool>(nameof(ZeroFileRPCAsync), path);

        /// <summary>
        /// Registers a watch and converts the string reply with IOWatchersState.ConvertToFECs.
        /// Failed and negative outcomes are passed on as such, and a result is paired with false in
        /// the tuple.
        /// </summary>
        internal async Task<IOResult<Tuple<FileEntryChange[], bool>>> AddIOWatchRPCAsync(string path, string exts, bool recursive, string id, bool fullDifference)
        {
            var res = IOWatchersState.ConvertToFECs(await ExecuteRPCWithRetAsync<string, string, bool, string, bool, string>(nameof(AddIOWatchRPCAsync), path, exts, recursive, id, fullDifference));
            if (!res.Processed)
            {
                return IOResult<Tuple<FileEntryChange[], bool>>.Failed;
            }
            if (res.IsNegative)
            {
                return IOResult<Tuple<FileEntryChange[], bool>>.NegativeResult;
            }
            return new IOResult<Tuple<FileEntryChange[], bool>>(new Tuple<FileEntryChange[], bool>(res.Result, false));
        }

        /// <summary>
        /// Same request name as the overload above, but with content as arg4 and fullDifference
        /// moved to arg5; the converted result is returned as is.
        /// </summary>
        internal async Task<IOResult<FileEntryChange[]>> AddIOWatchRPCAsync(string path, string exts, bool recursive, string id, string content, bool fullDifference)
        {
            var ret = IOWatchersState.ConvertToFECs(await ExecuteRPCWithRetAsync<string, string, bool, string, string, bool, string>(nameof(AddIOWatchRPCAsync), path, exts, recursive, id, content, fullDifference));
            return ret;
        }

        internal Task<bool> RemoveIOWatchRPCAsync(string id)
            => ExecuteRPCAsync<string, bool>(nameof(RemoveIOWatchRPCAsync), id);

        internal async Task<IOResult<FileEntryChange[]>> SyncIOWatcherRPCAsync(string id)
            => IOWatchersState.ConvertToFECs(await ExecuteRPCWithRetAsync<string, string>(nameof(SyncIOWatcherRPCAsync), id));

        internal Task<bool> PauseIOWatchRPCAsync(string id)
            => ExecuteRPCAsync<string, bool>(nameof(PauseIOWatchRPCAsync), id);

        internal async Task<IOResult<FileEntryChange[]>> ResumeIOWatchRPCAsync(string id)
            => IOWatchersState.ConvertToFECs(await ExecuteRPCWithRetAsync<string, string>(nameof(ResumeIOWatchRPCAsync), id));

        public Task<IOResult<long>> GetFileSizeRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, long>(nameof(GetFileSizeRPCAsync), path);

        public Task<IOResult<long>> GetDirectorySizeRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, long>(nameof(GetDirectorySizeRPCAsync), path);

        public Task<IOResult<string>> CopyAndReplaceFileRPCAsync(string src, string dst)
            => ExecuteRPCWithRetAsync<string, string, string>(nameof(CopyAndReplaceFileRPCAsync), src, dst);

        public Task<IOResult<string>> MoveAndReplaceFileRPCAsync(string src, string dst)
            => ExecuteRPCWithRetAsync<string, string, string>(nameof(MoveAndReplaceFileRPCAsync), src, dst);

        public Task<bool> FilteredCopyRPCAsync(string src, string dst, string include, string exclude)
            => ExecuteRPCAsync<string, string, string, string, bool>(nameof(FilteredCopyRPCAsync), src, dst, include, exclude);

        public Task<bool> FilteredMoveRPCAsync(string src, string dst, string include, string exclude)
            => ExecuteRPCAsync<string, string, string, string, bool>(nameof(FilteredMoveRPCAsync), src, dst, include, exclude);

        /// <summary>
        /// Constants.BAK_EXTENSION is sent as arg1 after the source path.
        /// </summary>
        public Task<bool> BackupFileRPCAsync(string src)
            => ExecuteRPCAsync<string, string, bool>(nameof(BackupFileRPCAsync), src, Constants.BAK_EXTENSION);

        public Task<bool> EmptyFileRPCAsync(string path)
            => ExecuteRPCAsync<string, bool>(nameof(EmptyFileRPCAsync), path);

        public Task<IOResult<long>> GetFreeSpaceRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, long>(nameof(GetFreeSpaceRPCAsync), path);

        public Task<IOResult<DateTime>> FileCreatedJsonRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, DateTime>(nameof(FileCreatedJsonRPCAsync), path);

        public Task<IOResult<DateTime>> DirectoryCreatedJsonRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, DateTime>(nameof(DirectoryCreatedJsonRPCAsync), path);

        public Task<string> GetContentTypeRPCAsync(string path)
            => ExecuteRPCAsync<string, string>(nameof(GetContentTypeRPCAsync), path);

        public Task<IOResult<string>> GetActualNameRPCAsync(string path)
            => ExecuteRPCWithRetAsync<string, string>(nameof(GetActualNameRPCAsync), path);

        public Task<bool> OpenDirectoryInExplorerRPCAsync(string path)
            => ExecuteRPCAsync<string, bool>(nameof(OpenDirectoryInExplorerRPCAsync), path);

        public Task<bool> RunFileRPCAsync(string path)
            => ExecuteRPCAsync<string, bool>(nameof(RunFileRPCAsync), path);

        public Task<bool> ZipDirectoryRPCAsync(string src, string dst, string include, string exclude)
            => ExecuteRPCAsync<string, string, string, string, bool>(nameof(ZipDirectoryRPCAsync), src, dst, include, exclude);

        public Task<bool> UnzipArchiveRPCAsync(string src, string dst)
            => ExecuteRPCAsync<string, string, bool>(nameof(UnzipArchiveRPCAsync), src, dst);

        public Task<IOResult<Tuple<string, DateTime, DateTime, bool>>> GetLibraryFolderJsonRPCAsync(string src)
            => ExecuteRPCWithRetAsync<string, Tuple<string, DateTime, DateTime, bool>>(nameof(GetLibraryFolderJsonRPCAsync), src);

        /// <summary>
        /// Same "T" mapping as CheckFSObjectRPCAsync: a processed reply of exactly "T" is true,
        /// anything else false.
        /// </summary>
        public async Task<IOResult<bool>> CreateProcessRPCAsync(string path, string arguments)
        {
            var res0 = await ExecuteRPCWithRetAsync<string, string, string>(nameof(CreateProcessRPCAsync), path, arguments);
            return !res0.Processed ? IOResult<bool>.Failed : new IOResult<bool>(res0.Result == @"T");
        }

        /// <summary>
        /// These names lack the RPC suffix, so the request names equal the method names.
        /// </summary>
        public Task<IOResult<string>> ReadCurrentUserRegistryValue(string subkey, string name)
            => ExecuteRPCWithRetAsync<string, string, string>(nameof(ReadCurrentUserRegistryValue), subkey, name);

        public Task<IOResult<string>> ReadLocalMachineRegistryValue(string subkey, string name)
            => ExecuteRPCWithRetAsync<string, string, string>(nameof(ReadLocalMachineRegistryValue), subkey, name);

        /// <summary>
        /// Starts the full-trust companion process if no connection exists and waits up to
        /// StartupTimeout for _startupLock to be set. _onlyOnceLock makes this single-entry:
        /// callers queue on it, and each rechecks _connection before launching. If the wait times
        /// out or anything throws, DestroyConnection clears state, and the lock is released in
        /// finally in every case.
        /// </summary>
        public async Task InitAppServiceAsync()
        {
            await _onlyOnceLock.WaitAsync();
            try
            {
                if (_connection is null)
                {
                    // Reset first so a signal left from an earlier start cannot end the wait below
                    // early.
                    _startupLock.Reset();
                    await FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
                    using CancellationTokenSource src = new(TimeSpan.FromSeconds(StartupTimeout));
                    // Cancelling after StartupTimeout ends this wait either by an exception or
                    // through the IsCancellationRequested check; both paths lead to
                    // DestroyConnection.
                    await _startupLock.WaitAsync(src.Token);
                    if (!src.IsCancellationRequested)
                    {
                        // Not awaited, so InitAppServiceAsync returns and the pending RPC goes
                        // ahead; the notice appears after DialogDelay and only if the brand flag
                        // ShowAppServiceRunsDialog is set.
                        _= Task.Run(async () =>
                        {
                            await Task.Delay(TimeSpan.FromSeconds(DialogDelay));
                            if (Resources.GetBrandConfigResource<bool>(@"ShowAppServiceRunsDialog"))
                            {
                                await Dental.Utils.Popups.MessageBox.ShowOkAsync(Resources.GetString(@"Message_AppService_Runs_Title"), Resources.GetString(@"Message_AppService_Runs_Content"));
                            }
                        });
                    }
                    else
                    {
                        DestroyConnection();
                    }
                }
            }
            catch
            {
                DestroyConnection();
            }
            finally
            {
                _onlyOnceLock.Set();
            }
        }

        #endregion
    }
}
