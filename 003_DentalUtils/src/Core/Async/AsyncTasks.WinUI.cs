/*
 * Provides static helpers that move work between background threads and the WinUI UI thread, and
 * that show one content dialog at a time. Most entry points get the main window's DispatcherQueue
 * from GetDispatcher. If the caller already has UI access, they run the delegate inline; otherwise
 * they enqueue it, and some variants block until it finishes. Exceptions from user delegates are
 * logged, cancellations are ignored, and failures become default results instead of being thrown.
 * Dialog helpers share DialogLock and the LockKeyboard flag, and can replay or record answers
 * through ChangesCapture. Cursor helpers cache cursors and push them to the main content and to
 * registered pointer sources.
 */
using CommunityToolkit.WinUI;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.TestAutomation;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using ContentDialog = Microsoft.UI.Xaml.Controls.ContentDialog;

namespace Dental.Utils.Core.Async
{
    /// <summary>
    /// Holds shared state in static fields, so every caller in the process uses the same
    /// dispatcher, resource and cursor caches.
    /// </summary>
    public static class AsyncTasks
    {
        /// <summary>
        /// Milliseconds that RunSync waits before giving up, so 5000 means five seconds.
        /// </summary>
        public const int Timeout = 5000;
        /// <summary>
        /// Passed as the second argument to RegionTimeMeasurer in RunSync.
        /// </summary>
        public const bool ProfileSyncOperations = false;

        /// <summary>
        /// Set to true while a dialog helper is waiting for or showing a dialog, and reset in a
        /// finally block, so it goes back to false even when showing fails.
        /// </summary>
        public static bool LockKeyboard;

        #region Synchronous call to asynchronous method

	/// <summary>
	/// Blocks the caller until the async delegate l finishes or Timeout elapses. For example, if l
	/// takes 7 seconds, the caller resumes after 5 seconds with only a log line, and l keeps
	/// running in the background.
	/// </summary>
	public static void RunSync(Func<Task> l, string desc)
            {
                using Core.RegionTimeMeasurer timer = new(string.Format("{0}.{1}.Task<{2}>", nameof(AsyncTasks), nameof(RunSync), desc), ProfileSyncOperations, false);
                // The completion source connects the pool task to the blocked caller, so a fault
                // in l is carried back instead of being lost.
                var sync = new TaskCompletionSource<int>();

                // The delegate is started on the thread pool, so its awaits do not need the
                // blocked caller's context to resume.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await l();
                        sync.SetResult(0);
                    }
                    catch (Exception e)
                    {
                        sync.SetException(e);
                    }
                });

                // A faulted task makes Wait throw an AggregateException here, so failures of l
                // reach the caller. Only a timeout is swallowed and logged.
                if (!sync.Task.Wait(Timeout))
                {
                    RunningLog.Instance.WriteLineIgnore("{0}.{1} *** Timed out while waiting for the task '{2}'", nameof(AsyncTasks), nameof(RunSync), desc);
                }
            }

        /// <summary>
        /// Awaits the task inside a discarded pool task, so the caller neither waits for it nor
        /// observes its outcome.
        /// </summary>
        public static void FireAndForget(this Task task) { _ = Task.Run(async () => await task); }
        /// <summary>
        /// Starts the delegate on the thread pool and discards the resulting task.
        /// </summary>
        public static void FireAndForget(this Func<Task> f) { _ = Task.Run(f); }
        #endregion

        #region IsUIThread / RunInUI

        /// <summary>
        /// Cached lazily by GetDispatcher and cleared by ResetDispatcher, always under lock L.
        /// </summary>
        static DispatcherQueue? _dispatcherQueue = null;
        static Microsoft.UI.Xaml.ResourceDictionary? _resources = null;
        /// <summary>
        /// Guards both _dispatcherQueue and _resources.
        /// </summary>
        private static readonly object L = new();

        /// <summary>
        /// Returns through a ref parameter. With no dispatcher it logs a NullReferenceException
        /// without throwing it and reports false.
        /// </summary>
        private static void InUIThreadByRef(ref bool res)
        {
            DispatcherQueue dispatcher = GetDispatcher();
            if (null == dispatcher)
            {
                NullReferenceException ex = new(nameof(dispatcher));
                RunningLog.Instance.LogException(ex);
                res = false;
                return;
            }
            res = dispatcher.HasThreadAccess;
        }

        /// <summary>
        /// True only when a dispatcher exists and the current thread has access to it.
        /// </summary>
        public static bool InUIThread()
        {
            bool res = false;
            InUIThreadByRef(ref res);
            return res;
        }

        /// <summary>
        /// Returns without waiting. When no dispatcher is available the method is dropped silently,
        /// and a failed TryEnqueue is not reported either.
        /// </summary>
        private static void InternalRunInUINoWaitByRef(SyncMethod method)
        {
            DispatcherQueue dispatcher = GetDispatcher();
            if (null == dispatcher)
            {
                return;
            }
            // On the UI thread the method runs inline, so it has finished before this call
            // returns.
            if (dispatcher.HasThreadAccess)
            {
                try
                {
                    method();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }
            }
            else
            {
                // Runs the method later at Normal priority. Exceptions are logged inside the
                // queued callback, because nothing awaits it.
                _ = dispatcher.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                {
                    try
                    {
                        method();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        RunningLog.Instance.LogException(ex);
                    }
                });
            }
        }

        public static void RunInUINoWait(SyncMethod method)
        {
            AsyncTasks.InternalRunInUINoWaitByRef(method);
        }

        /// <summary>
        /// The synchronous part of the async method runs on the UI thread, and the rest continues
        /// wherever its awaits resume.
        /// </summary>
        public static void RunInUINoWait(Func<Task> method)
        {
            InternalRunInUINoWaitByRef(() =>
            {
                Task t = method();
                // The wrapping task is discarded, so faults of t are not observed here.
                _ = Task.Run(() => { return t; }); // to start and then forget this
            });
        }

        /// <summary>
        /// Adapts a void method to the generic RunInUIImpl by returning the constant ret, which is
        /// 0. The caller blocks until the method has run on the UI thread.
        /// </summary>
        private static void InternalRunInUIByRef(SyncMethod method)
        {
            int ret = 0;
            RunInUIImpl(() =>
        {
            try
            {
                method();
                return ret;
            }
            catch (OperationCanceledException)
            {
                return ret;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                return ret;
            }
        }, ref ret);
        }

        // for methods not returning a value
        public static void RunInUI(SyncMethod method)
        {
            InternalRunInUIByRef(method);
        }

        /// <summary>
        /// Blocks until the method has run on the UI thread. Returns default when there is no
        /// dispatcher, when the method is cancelled, or when it throws.
        /// </summary>
        public static T? RunInUI<T>(SyncMethod<T> method)
        {
            T? res = default;
            RunUnUIByRef<T>(method, ref res);
            return res;
        }

        /// <summary>
        /// Catches inside the UI-thread delegate, so RunInUIImpl only ever sees a normal return
        /// value.
        /// </summary>
        private static void RunUnUIByRef<T>(SyncMethod<T> method, ref T? res)
        {
            RunInUIImpl(() =>
            {
                try
                {
                    return method();
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    return default;
                }
            }, ref res);
        }

        /// <summary>
        /// Starts an action in the UI thread.
        /// </summary>
        /// <param name="method">Action to execute.</param>
        /// <returns>A task to wait for the scheduled task to complete.</returns>
        public static Task RunInUIAsync(SyncMethod method)
        {
            // Stays null when the method ran inline on the UI thread or no dispatcher was found,
            // and the null is turned into an already completed task.
            Task? t = null;
            RunInUIByRef(method, ref t);
            return t ?? Task.CompletedTask;
        }

        private static void RunInUIByRef(SyncMethod method, ref Task? t)
        {
            // Uses the DispatchedHandler overload of RunInUIImpl, which hands back the enqueue
            // task instead of blocking.
            RunInUIImpl(new DispatchedHandler(() =>
            {
                try
                {
                    method();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }
                return;
            }), ref t);
        }

        /// <summary>
        /// Starts a cancellable method in the UI thread.
        /// </summary>
        /// <param name="method">Method to execute.</param>
        /// <param name="ct">Cancellation token passed to the method.</param>
        /// <returns>Task of the running method.</returns>
#pragma warning disable VSTHRD200
        public static Task RunInUIExAsync(Action<CancellationToken> method, CancellationToken ct)
        {
            // Returns a completed task when the method ran inline or could not be dispatched.
            Task? t = null;
            RunInUIExByRef(method, ct, ref t);
            return t ?? Task.CompletedTask;
        }

        private static void RunInUIExByRef(Action<CancellationToken> method, CancellationToken ct, ref Task? t)
        {
            RunInUIImpl(new DispatchedHandler(() =>
            {
                // The token is checked only once, just before the method starts. Cancelling later
                // depends on the method observing ct itself.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    method(ct);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }
                return;
            }), ref t);
        }

        /// <summary>
        /// Starts a method in the UI thread, and return the task.
        /// The method must return a result.
        /// </summary>
        /// <typeparam name="T">The expected return type of the executed task. 
        /// Generic not constrained, so that all T types are accepted</typeparam>
        /// <param name="method">Method to execute.</param>
        /// <returns>Task of the running method.</returns>
        public static Task<T> RunInUIAsync<T>(SyncMethod<T> method)
        {
            Task<T>? t = null;
            RunInUIByRef(method, ref t);
            return t ?? Task.FromResult<T>(default!);
        }

        /// <summary>
        /// Produces a task for the result. If the caller is on the UI thread, the result is
        /// computed now and wrapped in a completed task. Otherwise a pool task enqueues the work
        /// and awaits it, so the caller is not blocked.
        /// </summary>
        private static void RunInUIByRef<T>(SyncMethod<T> method, ref Task<T>? t)
        {
            DispatcherQueue dispatcher = GetDispatcher();
            if (null == dispatcher)
            {
                // Setting t to null makes RunInUIAsync<T> return a completed task whose result is
                // default.
                NullReferenceException ex = new(nameof(dispatcher));
                RunningLog.Instance.LogException(ex);
                t = null;
                return;
            }
            if (dispatcher.HasThreadAccess)
            {
                t = Task.FromResult<T>(RunTask()!);
                return;
            }
            else
            {
                // Runs RunTaskAsync on the thread pool so that the enqueue and the await happen
                // off the caller's thread.
                t = Task.Run(RunTaskAsync);
            }

            T? RunTask()
            {
                try
                {
                    return method();
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                    return default;
                }
            }

            // Captures the result in a local variable, because the toolkit's EnqueueAsync overload
            // used here takes a void callback.
            async Task<T> RunTaskAsync()
            {
                T? value = default;
                await dispatcher.EnqueueAsync(() =>
                {
                    value = RunTask();
                });
                return value ?? default!;
            }
        }
#pragma warning restore VSTHRD200
        #endregion

        #region Return Task from CancellationToken

        /// <summary>
        /// Gets a task that is cancelled once a cancellation token is cancelled.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to observe.</param>
        /// <returns>A task to await.</returns>
        public static Task AsTask(this CancellationToken cancellationToken)
        {
            // The returned task never completes successfully. It stays pending until the token is
            // cancelled and then ends in the Canceled state.
            var tcs = new TaskCompletionSource<object?>();
            // If the token is already cancelled, Register runs the callback at once, so the task
            // is cancelled before it is returned.
            _ = cancellationToken.Register(() => tcs.TrySetCanceled());
            return tcs.Task;
        }
        #endregion

        #region Location / Application
        /// <summary>
        /// Caches the application's resource dictionary under lock L until ResetResources clears
        /// it.
        /// </summary>
        public static ResourceDictionary GetResources()
        {
            lock (L)
            {
                return _resources ??= Microsoft.UI.Xaml.Application.Current.Resources;
            }
        }

        /// <summary>
        /// A missing key returns the fixed marker string, not null. A present key whose value is
        /// not a string returns null.
        /// </summary>
        public static string? GetImagePath(string imageKey)
        {
            ResourceDictionary r = GetResources();
            if (false == r.ContainsKey(imageKey))
            {
                return "nopathFoundInResources";
            }
            else
            {
                return r[imageKey] as string;
            }
        }

        /// <summary>
        /// Clearing the cache makes the next GetDispatcher call read the main window's queue again.
        /// </summary>
        public static void ResetDispatcher() { lock (L) _dispatcherQueue = null; }
        public static void ResetResources() { lock (L) _resources = null; }

        /// <summary>
        /// If AppInitializer.MainWindow is null, the cache stays null and later calls try again, so
        /// callers must handle a null dispatcher.
        /// </summary>
        public static DispatcherQueue GetDispatcher()
        {
            lock (L)
            {
                return _dispatcherQueue
                    ??= AppInitializer.MainWindow?.DispatcherQueue;
            }
        }
        #endregion Location / Application

        #region Helpers in UI
        /// <summary>
        /// Runs coreMethod on the UI thread and stores its result in res. If the caller already has
        /// UI access the method runs inline. Otherwise the calling thread blocks, with no timeout,
        /// until the dispatcher has executed the method.
        /// </summary>
        private static void RunInUIImpl<T>(Func<T?> coreMethod, ref T? res)
        {
            DispatcherQueue dispatcher = GetDispatcher();
            if (null == dispatcher)
            {
                NullReferenceException ex = new(nameof(dispatcher));
                RunningLog.Instance.LogException(ex);
                res = default;
                return;
            }
            if (dispatcher.HasThreadAccess)
            {
                res = coreMethod();
                return;
            }
            else
            {
                // The value is set by the UI-thread callback and read only after sync completes,
                // so the read sees the finished result.
                T? @var = default;
                TaskCompletionSource<T?> sync = new();

                // Enqueuing from a pool task means the blocked caller does not own the await that
                // waits on the dispatcher.
                Task.Run(async () =>
                {
                    await dispatcher.EnqueueAsync(() =>
                    {
                        try
                        {
                            @var = coreMethod();
                            // Completing the source is what releases the Wait call below. An
                            // exception is stored instead, so Wait rethrows it wrapped in an
                            // AggregateException.
                            sync.SetResult(@var);
                        }
                        catch (Exception ex)
                        {
                            sync.SetException(ex);
                        }
                    });
                });
                sync.Task.Wait();
                res = @var;
            }
        }

        /// <summary>
        /// Non-blocking counterpart. When the dispatcher is missing, t is left unchanged, and both
        /// callers pass null in that case.
        /// </summary>
        private static void RunInUIImpl(DispatchedHandler coreMethod, ref Task? t)
        {
            DispatcherQueue dispatcher = GetDispatcher();
            if (null == dispatcher)
            {
                NullReferenceException ex = new(nameof(dispatcher));
                RunningLog.Instance.LogException(ex);
                return;
            }
            if (dispatcher.HasThreadAccess)
            {
                // Null signals that the handler ran inline and there is nothing to await.
                t = null;
                coreMethod();
            }
            else
            {
                t = dispatcher.EnqueueAsync(() =>
                {
                    coreMethod();
                });
            }
        }

        /// <summary>
        /// Bridges an async function to a CoreDispatcher and returns its real result.
        /// </summary>
        static async Task<T> RunTaskAsync<T>(this CoreDispatcher dispatcher, Func<Task<T>> func)
        {
            TaskCompletionSource<T> taskCompletionSource = new();
            // The handler passed to RunAsync returns void, so RunAsync can complete at the
            // handler's first await. The completion source carries the actual end of func.
            await dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                try
                {
                    T result = await func();
                    taskCompletionSource.SetResult(result);
                }
                catch (Exception ex)
                {
                    taskCompletionSource.SetException(ex);
                }
            });
            return await taskCompletionSource.Task;
        }

        // Replacement of the base ContentDialog.ShowAsync method to be sure that only one dialog is shown a the same time.
        // https://github.com/microsoft/microsoft-ui-xaml/issues/10220

        public static async Task<ContentDialogResult> ShowDialogAsync(Func<ContentDialog> f, DialogID? dialogID = null)
        {
            // When a recorded answer exists for this dialog ID, ConsumeDA supplies it and the
            // dialog is not shown at all.
            if (dialogID != null && ChangesCapture.Instance.ConsumeDA(dialogID.UniqueID, out var res, out _))
            {
                return res;
            }

            DispatcherQueue dispatcher = GetDispatcher();
            ContentDialogResult dialogResult;

            // Both branches take DialogLock before building the dialog, so a second request waits
            // until the first dialog has closed.
            if (dispatcher.HasThreadAccess)
            {
                // The flag is raised before the lock is taken, so it also covers the time spent
                // waiting behind another dialog.
                LockKeyboard = true;
                try
                {
                    using var l = await DialogLock.LockAsync();
                    ContentDialog dialog = f();
                    // A ContentDialog has to be attached to the main window's XamlRoot before
                    // ShowAsync can display it.
                    dialog.XamlRoot = AppInitializer.MainWindow.Content.XamlRoot;
                    // Extensions.Cvt maps the WinUI dialog result onto the ContentDialogResult
                    // type this method returns.
                    dialogResult = Extensions.Cvt(await dialog.ShowAsync());
                }
                finally
                {
                    LockKeyboard = false;
                }
            }
            else
            {
                // EnqueueAsync runs the show logic on the UI thread and completes only when the
                // dialog has closed, so Cvt receives the final button result.
                dialogResult = Extensions.Cvt(await dispatcher.EnqueueAsync(ShowAsyncThen));

                async Task<Microsoft.UI.Xaml.Controls.ContentDialogResult> ShowAsyncThen()
                {
                    LockKeyboard = true;
                    try
                    {
                        using var l = await DialogLock.LockAsync();
                        ContentDialog dialog = f();
                        dialog.XamlRoot = AppInitializer.MainWindow.Content.XamlRoot;
                        return await dialog.ShowAsync();
                    }
                    finally
                    {
                        LockKeyboard = false;
                    }
                }
            }

            // Records the answer with no payload, so a later run with the same ID can replay it
            // through ConsumeDA.
            if (dialogID != null)
            {
                ChangesCapture.Instance.AddDA(dialogID.UniqueID, dialogResult, null);
            }
            return dialogResult;
        }

        /// <summary>
        /// Uses the dialog itself as the object that ret reads the output from after it closes.
        /// </summary>
        public static Task<Tuple<TOut, ContentDialogResult>> ShowDialogReturnResultAsync<TIn, TOut>(
                Func<TIn> f, Func<TIn, TOut> ret, DialogID? dialogID) 
                where TIn: ContentDialog =>
            ShowDialogReturnResultAsync<TIn, TIn, TOut>(() => { TIn dialog = f(); return new Tuple<TIn, TIn>(dialog, dialog); }, ret, dialogID);

        // Replacement of the base ContentDialog.ShowAsync method to be sure that only one dialog is shown a the same time.
        // https://github.com/microsoft/microsoft-ui-xaml/issues/10220
        public static async Task<Tuple<TOut, ContentDialogResult>> ShowDialogReturnResultAsync<TIn, TMiddle, TOut>(
                Func<Tuple<TIn, TMiddle>> f, Func<TMiddle, TOut> ret, DialogID? dialogID) 
                where TIn: ContentDialog
        {
            // In replay mode, the recorded string is turned back into TOut with the codec that
            // LosslessStringification provides for that type, and the dialog is skipped.
            if (dialogID != null && ChangesCapture.Instance.ConsumeDA(dialogID.UniqueID, out var res, out var serialized))
            {
                var serializer = LosslessStringification.Instance.GetCodec<TOut>();

                var t = serializer.ConvertBack(serialized);
                return new(t, res);
            }

            DispatcherQueue dispatcher = GetDispatcher();
            TOut result;
            ContentDialogResult dialogResult;

            // f returns both the dialog to show and a separate object, and ret extracts the result
            // from that object only after the dialog has closed.
            if (dispatcher.HasThreadAccess)
            {
                LockKeyboard = true;
                try
                {
                    using var l = await DialogLock.LockAsync();
                    (TIn f_, TMiddle middle) = f();
                    f_.XamlRoot = AppInitializer.MainWindow.Content.XamlRoot;
                    dialogResult = Extensions.Cvt(await f_.ShowAsync());
                    // Runs after ShowAsync returns, so ret reads the state the user left when
                    // closing the dialog.
                    result = ret(middle);
                }
                finally
                {
                    LockKeyboard = false;
                }
            }
            else
            {
                (result, dialogResult) = await dispatcher.EnqueueAsync(ShowAsyncThen);
                // For unknown reasons, if we await RunTaskAsync instead, the show dialog does not appear ...

                async Task<(TOut, ContentDialogResult)> ShowAsyncThen()
                {
                    LockKeyboard = true;
                    try
                    {
                        using var l = await DialogLock.LockAsync();
                        (TIn f_, TMiddle middle) = f();
                        f_.XamlRoot = AppInitializer.MainWindow.Content.XamlRoot;
                        var shown = Extensions.Cvt(await f_.ShowAsync());
                        return (ret(middle), shown);
                    }
                    finally
                    {
                        LockKeyboard = false;
                    }
                }
            }

            if (dialogID != null)
            {
                var se = LosslessStringification.Instance.GetCodec<TOut>();
                // The output is recorded only when a codec exists for TOut. Without one, nothing
                // is stored, not even the button result.
                if (se is not null) ChangesCapture.Instance.AddDA(dialogID.UniqueID, dialogResult, se.Convert(result));
            }
            return new(result, dialogResult);
        }
        #endregion

        #region Timeout

        /// <summary>
        /// Fire-and-forget timer: after the delay it calls Cancel on the operation, whatever state
        /// the operation is in.
        /// </summary>
        static async void CancelAfterHelperNoWait(this IAsyncInfo info, TimeSpan delay)
        {
            await Task.Delay(delay);
            info.Cancel();
        }

        /// <summary>
        /// Schedules an <see cref="IAsyncAction"/> instance to automatically
        /// cancel itself after a given timeout.
        /// </summary>
        /// <param name="action">The <see cref="IAsyncAction"/> instance to cancel.</param>
        /// <param name="delay">The timeout period.</param>
        /// <remarks>This method returns the input <see cref="IAsyncAction"/> to allow method chaining.</remarks>
        public static IAsyncAction CancelAfter(this IAsyncAction action, TimeSpan delay)
        {
            // Returns immediately. The cancellation happens later on its own, so the caller can
            // keep awaiting or chaining the action.
            CancelAfterHelperNoWait(action, delay);

            return action;
        }

        /// <summary>
        /// Schedules an <see cref="IAsyncOperation{T}"/> instance to automatically
        /// cancel itself after a given timeout.
        /// </summary>
        /// <typeparam name="T">The result type of the operation.</typeparam>
        /// <param name="op">The <see cref="IAsyncOperation{T}"/> instance to cancel.</param>
        /// <param name="delay">The timeout period.</param>
        /// <remarks>This method returns the input <see cref="IAsyncOperation{T}"/> to allow method chaining.</remarks>
        public static IAsyncOperation<T> CancelAfter<T>(this IAsyncOperation<T> op, TimeSpan delay)
        {
            CancelAfterHelperNoWait(op, delay);

            return op;
        }
        #endregion

        #region Lock Technics
        /// <summary>
        /// Nito AsyncEx lock that serializes all dialog helpers. It is released when the handle
        /// from LockAsync is disposed at the end of the using scope.
        /// </summary>
        private static readonly AsyncLock DialogLock = new(); // AwaitableDisposable
        #endregion

        #region Mouse management

        /// <summary>
        /// Cursor cache keyed by cursor type and resource ID, so each distinct pair is created once
        /// and reused.
        /// </summary>
        private static readonly Dictionary<Tuple<ECursor, uint>, InputCursor> Cursors = new Dictionary<Tuple<ECursor, uint>, InputCursor>();
        /// <summary>
        /// ProtectedCursor is not public on UIElement, so it is set through reflection. If the
        /// lookup finds nothing, every SetValue call below is skipped.
        /// </summary>
        private static readonly PropertyInfo? Prop = typeof(Microsoft.UI.Xaml.UIElement).GetProperty("ProtectedCursor",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        /// <summary>
        /// Pointer sources that receive the same cursor as the main content. The list is locked
        /// because registration can come from any thread.
        /// </summary>
        private static readonly List<InputPointerSource> CustomInputs = new List<InputPointerSource>();

        /// <summary>
        /// Registers an input to the list of inputs to be set.
        /// </summary>
        /// <param name="input">The input to register.</param>
        public static void RegisterCustomInput(InputPointerSource input)
        {
            lock (CustomInputs)
            {
                CustomInputs.Add(input);
            }
        }

        /// <summary>
        /// Both public entry points route this method through the UI dispatcher, where it reads and
        /// fills the Cursors cache. Example: the first SetCursorNoWait(ECursor.Hand) misses the
        /// cache for (Hand, 1), creates a system hand cursor, stores it and applies it, and later
        /// calls for the same pair take the cache branch.
        /// </summary>
        private static void SetCursorCore(ECursor type, uint id = 1)
        {
            Tuple<ECursor, uint> key = new(type, id);
            UIElement ui = AppInitializer.MainWindow.Content;
            if (Cursors.ContainsKey(key))
            {
                InputCursor c2 = Cursors[key];
                Prop?.SetValue(ui, c2);
                lock (CustomInputs)
                {
                    foreach (InputPointerSource input in CustomInputs)
                    {
                        // Each pointer source is updated through its own DispatcherQueue, because
                        // it can belong to a different thread than the caller.
                        _ = input.DispatcherQueue.TryEnqueue(() => { input.Cursor = c2; });
                    }
                }
                return;
            }
            if (type == ECursor.Custom)
            {
                // Custom cursors are loaded from the named resource module, using id as the
                // resource identifier.
                InputCursor c2 = InputDesktopResourceCursor.CreateFromModule("AppResources.dll", id);
                Cursors.Add(key, c2);
                Prop?.SetValue(ui, c2);
                lock (CustomInputs)
                {
                    foreach (InputPointerSource input in CustomInputs)
                    {
                        _ = input.DispatcherQueue.TryEnqueue(() => { input.Cursor = c2; });
                    }
                }
                return;
            }
            // Any type not matched by the switch below falls back to the arrow shape.
            InputSystemCursorShape x = InputSystemCursorShape.Arrow;

            switch (type)
            {
                case ECursor.Cross:
                    x = InputSystemCursorShape.Cross;
                    break;
                case ECursor.Hand:
                    x = InputSystemCursorShape.Hand;
                    break;
                case ECursor.SizeAll:
                    x = InputSystemCursorShape.SizeAll;
                    break;
                case ECursor.SizeNorthSouth:
                    x = InputSystemCursorShape.SizeNorthSouth;
                    break;
                case ECursor.SizeWestEast:
                    x = InputSystemCursorShape.SizeWestEast;
                    break;
                case ECursor.Wait:
                    x = InputSystemCursorShape.Wait;
                    break;
            }

            {
                // The new system cursor is cached under the requested key and then applied to the
                // main content and to every registered input.
                InputSystemCursor c2 = InputSystemCursor.Create(x);
                Cursors.Add(key, c2);
                Prop?.SetValue(ui, c2);
                lock (CustomInputs)
                {
                    foreach (InputPointerSource input in CustomInputs)
                    {
                        _ = input.DispatcherQueue.TryEnqueue(() => { input.Cursor = c2; });
                    }
                }
            }
        }

        /// <summary>
        /// Sets the (mouse) cursor async.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public static Task SetCursorAsync(ECursor type, uint id = 1)
        {
            // The returned task is already complete when the caller is on the UI thread, and
            // otherwise completes after the cursor has been set.
            return RunInUIAsync(() => { SetCursorCore(type, id); });

        }

        public static void SetCursorNoWait(ECursor type, uint id = 1)
        {
            // Queues the cursor change without waiting. With no dispatcher available the request
            // is dropped.
            RunInUINoWait(() => { SetCursorCore(type, id); });
        }

        #endregion Mouse management

        /// <summary>
        /// Parameterless callback types accepted by the UI helpers. The generic form is covariant
        /// in its result.
        /// </summary>
        public delegate void SyncMethod();
        public delegate T SyncMethod<out T>();
    }
}
