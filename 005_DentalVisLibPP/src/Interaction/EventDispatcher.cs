/*
 * Turns pointer input into InteractionSource items and hands them one at a time to the D3DApp on a
 * single background worker. The public AddEvent calls scale positions to rendering pixels, stamp
 * them with a time and queue them. The worker merges events of the same kind that arrive close
 * together, and tracks button transitions to spot presses and right taps. It then runs the
 * matching D3DApp handler and records a copy for ChangesCapture that does not depend on window
 * size. When the queue is empty the worker runs queued callbacks once the user has been inactive
 * long enough, and new input interrupts that wait; Replay feeds recorded events back through the
 * same queue.
 */
using Nito.AsyncEx;
using System.Collections.Concurrent;

using Microsoft.UI.Input;

using Vortice.Mathematics;

using Windows.Foundation;
using Windows.System;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.Interaction;
using Dental.Utils.TestAutomation;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using System.Numerics;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Interaction;

public class EventDispatcher : SynchronizedBase
{
    /// <summary>
    /// Set first in DisposeResources; the worker stops when it sees it, and the add methods throw.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Holds the token of the inactivity wait in WaitOrExitAsync, so InternalAddEvent can cancel
    /// that wait when input arrives; null when no wait is pending.
    /// </summary>
    private CancellationTokenSource _canceller;
    /// <summary>
    /// Every live dispatcher, added in the constructor and removed on dispose; access is guarded by
    /// locking the list itself.
    /// </summary>
    static readonly List<EventDispatcher> Dispatchers = [];
    /// <summary>
    /// Set whenever an event or callback is queued; the worker resets it at the top of each pass
    /// and awaits it when idle.
    /// </summary>
    private readonly AsyncManualResetEvent _event = new();
    /// <summary>
    /// Starts set so WaitUntilFinishedAsync completes at once before any input; each enqueue resets
    /// it, and it is set again when the worker runs dry or on dispose.
    /// </summary>
    private readonly AsyncManualResetEvent _finished = new(set: true);
    /// <summary>
    /// Merge window in milliseconds: a queued item replaces the current one only if it is less than
    /// this much later than the first item of the run.
    /// </summary>
    private const long MaxDelayBetweenTasks = 100;

    public MouseCursorProc MouseCursor;
    public MouseCursorWidgetProc MouseCursorWidget;
    public TapHandlerProc TapHandler;

    public readonly AsyncEventHandler<HitTestResult> HitTestResultChangedAsync = new();
    public readonly LazyUIEvent<HitTestResult> HitTestResultChangedLazy;
    /// <summary>
    /// Latest non-null hit result from a pointer press; the lazy event reads it through its getter.
    /// </summary>
    private HitTestResult _lastHitTestResult;

    private readonly D3DApp _d3DApp;
    private bool _objectMoved;
    private readonly ConcurrentQueue<InteractionSource> _queue = new();
    private Task _task;
    private bool _noInteraction;
    private readonly DateTime _start;
    /// <summary>
    /// All times are milliseconds since construction, so InteractionSource.Time and
    /// _lastActiveMilliseconds share one clock.
    /// </summary>
    private long ElapsedMilliseconds => (long)(DateTime.Now - _start).TotalMilliseconds;
    /// <summary>
    /// Newest event received while NoInteraction is true; earlier ones are overwritten, and this
    /// one is queued when interaction is turned back on.
    /// </summary>
    private InteractionSource _lastInteraction;
    private CancellationTokenSource _tokenSource = new();

    /// <summary>
    /// Default wait in milliseconds after the last button activity before a callback with DelayTime
    /// -1 may run.
    /// </summary>
    private const long InactivityInterval = 200 /*ms*/;
    private long _lastActiveMilliseconds;
    private readonly ConcurrentQueue<Callback> _callbacks = new();

    /// <summary>
    /// Static, so all dispatchers share the last processed point; MouseCursor handling compares
    /// against it to reuse the previous hit.
    /// </summary>
    private static Point _lastTestedPoint;
    /// <summary>
    /// Button states of the last processed item and of the one before it, used to detect presses
    /// and right taps.
    /// </summary>
    private bool _leftState;
    private bool _rightState;
    private bool _middleState;
    private bool _leftPrevState;
    private bool _rightPrevState;
    private bool _middlePrevState;
    private bool _movedWithButtons; // indicates that at some point the pointer was moved with a button pressed

    //Scene normalization
    private ERendererPosition _normalizationPosition;
    private Vector3 _normalizationCenter;

    public delegate void MouseCursorProc(InteractionSource source, HitTestResult hit);
    public delegate void MouseCursorWidgetProc(InteractionSource source);
    public delegate bool TapHandlerProc(InteractionSource s);

    public EventDispatcher(D3DApp d3DApp)
    {
        _d3DApp = d3DApp;
        _start = DateTime.Now;

        HitTestResultChangedLazy = new LazyUIEvent<HitTestResult>(() => _lastHitTestResult) { Delay = 0 };

        lock (Dispatchers) Dispatchers.Add(this);
    }

    public bool NoInteraction
    {
        get => _noInteraction;
        set
        {
            // Repeated sets are ignored, so the change event fires only on a real change.
            if (value == _noInteraction) return;
            _noInteraction = value;
            OnNoInteractionChanged();
            // Turning interaction back on queues the event held back meanwhile; InternalAddEvent
            // skips the enqueue when it is null.
            if (_noInteraction) return;
            InternalAddEvent(_lastInteraction);
            _lastInteraction = null;
        }
    }

    public Property<string> ToolTipText { get; set; }

    protected override void DisposeResources()
    {
        // Cancelling the worker token and setting both events wakes a worker waiting on _event,
        // which then sees _disposed and returns; it also releases any WaitUntilFinishedAsync
        // caller.
        _disposed = true;
        lock (Dispatchers)
            Dispatchers.Remove(this);
        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;
        _task = null;
        _event.Set();
        _finished.Set();
        base.DisposeResources();
    }

    public InteractionSource AddEvent(EInteractionType interactionType, Microsoft.UI.Input.PointerPoint p, VirtualKeyModifiers keyModifiers, bool apply = true)
        => AddEvent(interactionType, p.Position, p.Properties.IsLeftButtonPressed, p.Properties.IsRightButtonPressed, p.Properties.IsMiddleButtonPressed, keyModifiers, apply);

    public InteractionSource AddEvent(EInteractionType interactionType, Point position, bool left, bool right, bool middle, VirtualKeyModifiers keyModifiers, bool apply = true)
    {
        // Positions arrive in interface units, and multiplying by DPIScale gives rendering pixels;
        // for example (100, 50) at scale 1.5 becomes (150, 75).
        float dpiScale = _d3DApp.DPIScale;

        var interactionSource = new InteractionSource(_d3DApp, new Point(position.X * dpiScale, position.Y * dpiScale), keyModifiers, apply)
        {
            InteractionType = interactionType,
            IsLeftMouseButtonClicked = left,
            IsRightMouseButtonClicked = right,
            IsMiddleMouseButtonClicked = middle,
            Time = ElapsedMilliseconds
        };

        AddEvent(interactionSource);
        return interactionSource;
    }

    private void AddEvent(InteractionSource interactionSource)
    {
        // While interaction is off, only the newest event is kept and nothing is queued; the
        // worker is still started so pending callbacks can run.
        if (_noInteraction)
        {
            _lastInteraction = interactionSource;
            RestartThreadIfNecessary();
            return;
        }

        InternalAddEvent(interactionSource);
    }

    private void InternalAddEvent(InteractionSource interactionSource)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(EventDispatcher));

        if (interactionSource != null)
        {
            _queue.Enqueue(interactionSource);
            _event.Set();
            _finished.Reset();

            // Cancelling the pending inactivity wait makes the worker stop waiting to run a
            // callback and go straight to this item.
            Interlocked.Exchange(ref _canceller, null)?.Cancel();
        }

        RestartThreadIfNecessary();
    }
    
    private void RestartThreadIfNecessary()
    {
        // Starts the worker only when none exists; _task is cleared on dispose and when the worker
        // fails, so the next add starts a fresh one.
        if (_task is null)
            _task = Task.Factory.StartNew(ExecuteQueueAsync, _tokenSource.Token);
    }

    private async Task ExecuteQueueAsync()
    {
        try
        {
            while (true)
            {
                if (_disposed) return;
                // Reset before the queue is checked, so an item queued after this point sets the
                // event again and the wait below cannot miss it.
                _event.Reset();

                InteractionSource item;
                // With an empty queue the worker first tries a due callback. If one ran or its
                // wait was interrupted, it checks the queue again; otherwise it marks itself
                // finished and sleeps until _event is set.
                while (_queue.IsEmpty || !_queue.TryDequeue(out item))
                {
                    if (await InvokeCallbackIfInactiveAsync())
                        continue;

                    if (_disposed) return;

                    _finished.Set();

                    await _event.WaitAsync();
                }
                if (item is null) continue;

                // While the next queued item has the same context and lies within 100 ms of the
                // first, it replaces the current one and the older item is dropped. For example,
                // with moves at 0, 40, 90 and 130 and the same keys, 40 and then 90 are taken; 130
                // is 130 ms after 0, so the move at 90 is processed and the move at 130 stays
                // queued.
                var t0 = item.Time;
                while (!_queue.IsEmpty)
                {
                    if (_queue.TryPeek(out var item2) && item2 is not null && !ContextChanged(item, item2) && item2.Time - t0 < MaxDelayBetweenTasks)
                    {
                        _queue.TryDequeue(out item);
                    }
                    else break;
                }

                var cc = ChangesCapture.Instance;
                // LastOne tells handlers that no later move is waiting: it is true in testing, on
                // an empty queue, or when no queued item is a PointerMoved; a cursor item also
                // needs fewer than two cursor items still queued.
                item.LastOne = cc.Testing.Value || _queue.IsEmpty || _queue.All(t => t.InteractionType != EInteractionType.PointerMoved);
                if (item.LastOne && item.InteractionType == EInteractionType.MouseCursor)
                    item.LastOne &= _queue.ToArray().Count(t => t.InteractionType == item.InteractionType) < 2;

                // save data for capturing
                var scale = _d3DApp.DPIScale;
                // The input is copied before processing because ProcessItemAsync can rewrite
                // InteractionType to PointerPressed or Nothing; the capture keeps the type and
                // buttons as received.
                var vec = new Vector3(
                    (float)item.ClickPointInterface.X * scale,
                    (float)item.ClickPointInterface.Y * scale,
                    0);
                var captureIsLeft = item.IsLeftMouseButtonClicked;
                var captureIsMiddle = item.IsMiddleMouseButtonClicked;
                var captureIsRight = item.IsRightMouseButtonClicked;
                var capturedTime = item.Time;
                var capturedType = item.InteractionType;

                await ProcessItemAsync(item);

                if (cc.Testing.Value == false)
                {
                    var view = _normalizationPosition;
                    var center = _normalizationCenter;
                    // Only cursor and press items (after processing) move the normalization view
                    // to the renderer under the pointer, so the moves that follow a press are
                    // recorded against the view where it happened.
                    if (item.InteractionType == EInteractionType.MouseCursor ||
                         item.InteractionType == EInteractionType.PointerPressed)
                    {
                        _normalizationPosition = view = item.HitTestResult?.Renderer?.Position ?? default;
                        _normalizationCenter = center = GetCenterOfView(view);
                    }
                    // Points are stored relative to the view center and divided by the window
                    // height. For example, with height 600 and center (400, 300), the point (460,
                    // 300) is stored with x = 0.1.
                    vec -= center;
                    vec.Z = 0;
                    vec /= _d3DApp.Height;

                    cc.AddIE(
                        vec.X, vec.Y,
                        item.IsAltPressed, item.IsCtrlPressed, item.IsShiftPressed,
                        captureIsLeft, captureIsMiddle, captureIsRight, item.ForceApply,
                        capturedTime, capturedType, view);
                }
            }
        }
        catch
        {
            // Any exception ends the worker; clearing _task lets the next queued event or callback
            // start a new one.
            _task = null;
            // Ignore
        }
    }

    private Vector3 GetCenterOfView(ERendererPosition view)
    {
        // Maps the view's origin to pixels: NDC x and y are shifted by (1, -1), halved with y
        // flipped, and scaled by width and height. NDC (0, 0) becomes (W/2, H/2), e.g. (400, 300)
        // for 800 x 600, and Z is zeroed.
        var v2p = _d3DApp.GetRotationSpace(view).InvertM() *
                  _d3DApp.GetWorldViewProjection(view) *
                  System.Numerics.Matrix4x4.CreateTranslation(1, -1, 0) *
                  System.Numerics.Matrix4x4.CreateScale(.5f, -.5f, 0) *
                  System.Numerics.Matrix4x4.CreateScale(_d3DApp.Width, _d3DApp.Height, 0);

        var center = Vector3.Transform(Vector3.Zero, v2p);
        return center;
    }

    public void TreatAsActiveCallback() => _lastActiveMilliseconds = ElapsedMilliseconds;

    private async Task<bool> WaitOrExitAsync(long wait)
    {
        // A non-positive wait returns false at once. Otherwise the method waits with its token
        // exposed in _canceller, returning true when new input cancelled the wait and false when
        // the time ran out.
        if (wait <= 0) return false;

        var ret = false;
        using (var newToken = new CancellationTokenSource())
        {
            Interlocked.Exchange(ref _canceller, newToken);
            var src = newToken.Token;
            try
            {
                await Task.Delay((int)wait, src);
            }
            catch (OperationCanceledException)
            {
                ret = true;
            }
            Interlocked.Exchange(ref _canceller, null);
            ret |= src.IsCancellationRequested;
        }
        return ret;
    }

    private async Task<bool> InvokeCallbackIfInactiveAsync()
    {
        // Only the head callback is considered, so callbacks run in queue order, at most one per
        // call.
        if (_callbacks.IsEmpty) return false;

        if (!_callbacks.TryPeek(out var callback)) return false;
        if (callback is null) return false;

        var delay = callback.DelayTime;
        if (-1 == delay) delay = InactivityInterval;
        // Remaining wait = delay + last activity − now; for example, last activity at 1000 ms, now
        // at 1150 ms and the default 200 ms leave 50 ms. A negative result, or a cancelled
        // callback, skips the wait.
        var timeDelay = delay + _lastActiveMilliseconds - ElapsedMilliseconds;
        if (callback.IsCancelled) timeDelay = -1;

        // When new input interrupted the wait, returning true makes the worker recheck the queue
        // while the callback stays queued.
        if (await WaitOrExitAsync(timeDelay)) return true;

        if (!_callbacks.TryDequeue(out callback)) return false;
        if (callback is null) return false;

        if (!callback.IsCancelled)
            if (callback.Target is not null)
                await callback.Target.Invoke().AwaitIfNonNull();

        // Returns true even for a cancelled or empty callback, so the worker loops and tries the
        // next one.
        return true;
    }

    public class Callback
    {
        /// <summary>
        /// Set by the holder to skip the callback; it is still dequeued, without waiting.
        /// </summary>
        public bool IsCancelled;

        public CallbackDelegateAsync Target;
        /// <summary>
        /// -1 means InactivityInterval is used.
        /// </summary>
        public long DelayTime = -1;
    }

    public delegate Task CallbackDelegateAsync();
    
    private async Task ProcessItemAsync(InteractionSource item)
    {
        // Area size passed to the hit-test calls: 5 when the app needs area tests, otherwise 0.
        var regionSize = _d3DApp.NeedsAreaTests ? 5 : 0;
        var anyButton = item.IsLeftMouseButtonClicked || item.IsMiddleMouseButtonClicked || item.IsRightMouseButtonClicked;
        if (item.InteractionType == EInteractionType.PointerMoved & anyButton) _movedWithButtons = true;

        // A change in any button turns the item into a press while at least one button is down,
        // whatever type it arrived with, and starts a D3DApp interaction.
        if (ProcessButtonChanges(item)) // process manipulations with buttons
        {
            if (_leftState || _rightState || _middleState)
            {
                _d3DApp.StartInteraction();
                item.InteractionType = EInteractionType.PointerPressed; // Mouse down
            }

            // RMB
            if (!_leftState && !_rightState && !_middleState && !_leftPrevState && _rightPrevState && !_middlePrevState && !_movedWithButtons)
            {
                if (await _d3DApp.RightTapAsync(item, regionSize))
                {
                    item.InteractionType = EInteractionType.Nothing;

                    SetTooltip(item);
                    _lastTestedPoint = item.ClickPointInterface;
                    LastPointRendering = item.ClickPointRendering;
                }
            }
        }

        // Cleared only after the right-tap check, so the release that ends a right drag still sees
        // the drag.
        if (!anyButton) _movedWithButtons = false;

        // During test playback every non-cursor item waits until the app can accept interaction.
        if (item.InteractionType != EInteractionType.MouseCursor
            && ChangesCapture.Instance.Testing.Value)
            await D3DApp.WaitUntilInteractionIsPossibleAsync();

        switch (item.InteractionType)
        {
            case EInteractionType.PointerPressed: // Mouse down
                _objectMoved = false;
                var pressedResult=await _d3DApp.PointerPressedAsync(item, regionSize);

                SetTooltip(item);

                await OnHitTestResultChangedAsync(pressedResult);
                _lastTestedPoint = item.ClickPointInterface;
                LastPointRendering = item.ClickPointRendering;
                break;

            case EInteractionType.PointerMoved: //Mouse move
                var f = await _d3DApp.PointerMovedAsync(item);
                _objectMoved = f;
                SetTooltip(item);
                _lastTestedPoint = item.ClickPointInterface;
                LastPointRendering = item.ClickPointRendering;
                break;

            case EInteractionType.PointerReleased: //Mouse up
                await _d3DApp.PointerReleasedAsync(item, item.ForceApply || _objectMoved);
                SetTooltip(item);
                _lastTestedPoint = item.ClickPointInterface;
                LastPointRendering = item.ClickPointRendering;
                break;

            case EInteractionType.MouseCursor:
                _d3DApp.MouseCursor(item);

                // The previous hit is reused only when this point equals the last processed point
                // and the app's last hit was made at that same point; otherwise a new hit test
                // runs.
                bool same = item.ClickPointInterface == _lastTestedPoint;
                if (same)
                    if (_d3DApp.LastHit is not null)
                        same = _d3DApp.LastHit.Source.ClickPointInterface == item.ClickPointInterface;
                    else same = false;

                HitTestResult hitResult;
                if (same) hitResult = _d3DApp.LastHit;
                else hitResult = await _d3DApp.MouseCursorAsync(item, regionSize);

                if (same) item.HitTestResult ??= _d3DApp.LastHit;

                SetTooltip(item);

                _d3DApp.LastHoveredRendererPosition = item.HitTestResult?.Renderer?.Position ?? default;
                _d3DApp.LegendHitTest();

                if (_d3DApp.BrushSelectionEnabled && !same)
                    _d3DApp.RequestSlimUpdate();

                // Handlers are copied to locals and run on the UI thread without waiting, so the
                // worker never blocks on the UI.
                var mouseCursor = MouseCursor;
                if (mouseCursor is not null)
                    AsyncTasks.RunInUINoWait(() => mouseCursor(item, hitResult));

                _lastTestedPoint = item.ClickPointInterface;
                LastPointRendering = item.ClickPointRendering;
                break;
        }

        if (MouseCursorWidget is not null)
            AsyncTasks.RunInUINoWait(() => MouseCursorWidget(item));

        // A held left or right button, or any release, counts as activity and postpones inactivity
        // callbacks; a middle button alone does not.
        if (item.IsLeftMouseButtonClicked || item.IsRightMouseButtonClicked || item.InteractionType == EInteractionType.PointerReleased)
            _lastActiveMilliseconds = ElapsedMilliseconds;
        item.Completed = true;
    }

    /// <summary>
    /// Moves the current button states to the previous ones, stores the item's states and returns
    /// whether any of the three changed.
    /// </summary>
    private bool ProcessButtonChanges(InteractionSource s)
    {
        _leftPrevState = _leftState;
        _rightPrevState = _rightState;
        _middlePrevState = _middleState;

        bool ret = _leftState != s.IsLeftMouseButtonClicked
                   || _rightState != s.IsRightMouseButtonClicked
                   || _middleState != s.IsMiddleMouseButtonClicked;

        _leftState = s.IsLeftMouseButtonClicked;
        _rightState = s.IsRightMouseButtonClicked;
        _middleState = s.IsMiddleMouseButtonClicked;

        return ret;
    }

    private void SetTooltip(InteractionSource item)
    {
        // An empty message is cleared on the item; the text pushed is the item's message when not
        // null, otherwise the hit renderer's tooltip.
        var toolTip = item.ToolTipMessage;
        if (string.IsNullOrEmpty(toolTip))
            item.ToolTipMessage = null;

        ToolTipText?.Set(toolTip ?? item.HitTestResult?.Renderer?.TooltipText, callCallback: false);
    }

    private bool ContextChanged(InteractionSource item1, InteractionSource item2)
    {
        // Decides whether two items must stay separate: always in testing, never when the first is
        // a cursor item, otherwise when the type or key modifiers differ.
        if (ChangesCapture.Instance.Testing.Value) return true;
        if (item1.InteractionType == EInteractionType.MouseCursor) return false;
        
        return item1.InteractionType != item2.InteractionType || item1.KeyModifiers != item2.KeyModifiers;
    }

    public Callback AddCallback(CallbackDelegateAsync callback, bool recursive = false, long delayTime = -1)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(EventDispatcher));
        // A recursive request while interaction is off is refused with null. The returned Callback
        // lets the caller set IsCancelled, and a delayTime of -1 uses the default inactivity
        // delay.
        if (_noInteraction && recursive) return null;

        Callback ret = new()
        {
            Target = callback,
            IsCancelled = false,
            DelayTime = delayTime
        };

        _callbacks.Enqueue(ret);
        _event.Set();
        _finished.Reset();
        RestartThreadIfNecessary();
        return ret;
    }

    private async Task OnHitTestResultChangedAsync(HitTestResult hitTestResult)
    {
        // Null results are ignored; the lazy event is notified first, then the async handlers are
        // awaited.
        if (hitTestResult is null) return;
        _lastHitTestResult = hitTestResult;

        HitTestResultChangedLazy.NotifyStateChange();
        await HitTestResultChangedAsync.InvokeAsync(hitTestResult);
    }

    public event EventHandler NoInteractionChanged;
    private void OnNoInteractionChanged()
    {
        var handle = NoInteractionChanged;
        if (handle is null) return;

        AsyncTasks.RunInUINoWait(() => { handle(this, EventArgs.Empty); });
    }

    public Point LastPointRendering { get; private set; }
    
    public void Replay(InteractionEvent ie)
    {
        // Reverses the capture normalization by scaling with the current height and adding this
        // view's center; for example, x 0.1 with height 600 and center x 400 gives 460. The result
        // is already in rendering pixels, so it skips DPI scaling.
        var center = GetCenterOfView(ie.Position);
        var vec = new Vector3((float)ie.X, (float)ie.Y, 0);
        vec *= _d3DApp.Height;
        vec += center;
        vec.Z = 0;

        // Alt maps to the Menu modifier, matching IsAltPressed.
        var keyModifiers = (ie.Alt ? VirtualKeyModifiers.Menu : 0) | (ie.Ctrl ? VirtualKeyModifiers.Control : 0) | (ie.Shift ? VirtualKeyModifiers.Shift : 0);
        var interactionSource = new InteractionSource(_d3DApp, new Point(vec.X, vec.Y), keyModifiers, ie.ForceApply)
        {
            InteractionType = ie.Type,
            IsLeftMouseButtonClicked = ie.Left,
            IsRightMouseButtonClicked = ie.Right,
            IsMiddleMouseButtonClicked = ie.Middle,
            Time = ie.Time
        };

        AddEvent(interactionSource);
    }

    /// <summary>
    /// Completes when the worker finds nothing left to do, or on dispose.
    /// </summary>
    public Task WaitUntilFinishedAsync() => _finished.WaitAsync();
}
