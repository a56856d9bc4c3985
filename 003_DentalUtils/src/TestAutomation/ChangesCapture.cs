/*
 * Records user actions into one concurrent queue, turns them into a '?'-separated script, and
 * replays such a script against the live application. The recorded actions are UI property edits,
 * relay command runs, key, wheel, scroll and pointer input, dialog answers, file picks,
 * drag-and-drop and value parameter changes. Components register under a unique ID, and the Add
 * methods enqueue an event only while both Enabled and Capture are true. ReplayAsync parses the
 * script, puts dialog answers, file/folder events and code contracts into side queues that callers
 * drain through the Consume methods, and runs the other events in order. GenerateAutomation drains
 * the capture queue, so saving or testing a recording empties it.
 */
using Dental.Utils.Keyboard;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.Utils.Popups;
using Windows.System;

namespace Dental.Utils.TestAutomation {

  /// <summary>
  /// Single process-wide recorder and replayer, reached through Instance; the constructor is
  /// private.
  /// </summary>
  [Singleton]
  public class ChangesCapture {

    private class Nested {
      // Explicit static constructor to tell C# compiler
      // not to mark type as beforefieldinit
      static Nested() {}
      /// <summary>
      /// Built on the first read of Instance, because the nested type's static constructor delays
      /// field initialization until Nested is first touched.
      /// </summary>
      internal static readonly ChangesCapture SingletonInstance = new();
    }

    public static ChangesCapture Instance {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => Nested.SingletonInstance;
    }
    /// <summary>
    /// Wires the observable state, registers a Uri codec and builds the prototype list that replay
    /// parsing depends on.
    /// </summary>
    ChangesCapture() {
      Testing = new() { IsTestAutomationFramework = true };
      Visible = new() { IsTestAutomationFramework = true };
      // Enabled is backed by the TAFEnabled settings entry, so recording and registration follow
      // that stored setting.
      Enabled = new(new PropertyCA<bool>(null, SettingsStoreBase.TAFEnabled)) { IsTestAutomationFramework = true };
      Capture = new() { IsTestAutomationFramework = true };
      // Collect is derived, not set: it is true only while both Enabled and Capture are true and
      // follows their changes.
      Collect = new(AutoCompute.Get(Enabled, Capture, static (a, b) => a && b)) { IsTestAutomationFramework = true };
      Trace = new() { IsTestAutomationFramework = true };
      // NumEvents reads the live queue count; each method that changes _events calls
      // UpdateSelfAndDependent so bound views see the new count.
      NumEvents = new(AutoCompute.Get(() => _events.Count)) { IsTestAutomationFramework = true };
      ReplayLog = new() { IsTestAutomationFramework = true };
      Progress = new() { IsTestAutomationFramework = true };

      LosslessStringification lsa = LosslessStringification.Instance;
      LosslessCodecString stringCodec = lsa.StringCodec;
      // Uri values are stringified by passing their text through the shared string codec, and
      // rebuilt with new Uri on the way back.
      lsa.RegisterCodec(
        new LosslessCodecC<Uri>((Uri a) => stringCodec.Convert(a.ToString()),
          (s) => new Uri(stringCodec.ConvertBack(s)))
      );

      // Prototype instances with empty payloads, used only for their Deserialize method;
      // ReplayAsync tries them in this order and takes the first match, so the order decides which
      // type claims an ambiguous token.
      _eventTypes = new IAutomationEvent[] {
        new UIPropertyChange(string.Empty, string.Empty),
        new RelayCommandActivation(string.Empty, string.Empty),
        new KeyboardEvent(string.Empty, false, default, false, false, false),
        new MouseWheelEvent(string.Empty, default, false, false, false),
        new DialogAnswer(string.Empty, ContentDialogResult.None, string.Empty),
        new DragNDropEvent([]),
        new FileFolderEvent(string.Empty, [], false, false, false),
        new CodeContracts(string.Empty, string.Empty),
        new ValueParameterChange(string.Empty, string.Empty),
        new InteractionEvent(0, 0, false, false, false, false, false, false, false, 0, EInteractionType.Nothing, ERendererPosition.Global),
        new MouseScrollEvent(0, 0, default, false, false, false)
      };
    }
    public delegate Task<bool> DragNDropProcAsync(string[] paths);
    public delegate void InteractProc(InteractionEvent ie);
    public delegate Task WaitInteractionProcAsync();
    /// <summary>
    /// Placeholder that ShrinkPaths writes in place of the raw root folder prefix and ExpandPaths
    /// turns back into that folder.
    /// </summary>
    public const string RootVar = "%ROOT%";
    /// <summary>
    /// Placeholder that ShrinkPaths writes in place of the project folder prefix, so recorded paths
    /// stay valid when the project moves.
    /// </summary>
    public const string ProjectVar = "%PRJT%";
    public readonly Property<bool> Visible;
    public readonly Property<bool> Enabled;
    public readonly Property<bool> Capture;
    public readonly Property<bool> Collect;
    public readonly Property<bool> Trace;
    public readonly Property<int> NumEvents;
    public readonly Property<string> ReplayLog;
    public readonly Property<float?> Progress;
    /// <summary>
    /// True while ReplayAsync runs; AddIE checks it so interactions injected during replay are not
    /// recorded again.
    /// </summary>
    public readonly Property<bool> Testing;
    private readonly IAutomationEvent[] _eventTypes;
    /// <summary>
    /// Set by ReplayAsync when parsing or execution logged an error, when side-queue entries went
    /// unconsumed, or when errors or warnings were reported; info lines alone leave it false.
    /// </summary>
    public readonly Property<bool> HasErrorOrWarning = new();
    /// <summary>
    /// Registered UI properties keyed by UniqueID, which is the ID UIPropertyChange events carry
    /// and replay looks up.
    /// </summary>
    private readonly NamedObjectWeakSafeList<IUIProperty> _uis = new((ui) => ui.UniqueID);
    private readonly NamedObjectWeakSafeList<IRelayCommand> _rcs = new((rc) => rc.UniqueID);
    /// <summary>
    /// Callbacks whose tasks are all awaited after each replayed event; guarded by locking the list
    /// itself.
    /// </summary>
    private readonly List<Func<Task>> _awaitables = [];
    /// <summary>
    /// Dialog answers from the script, consumed in script order by ConsumeDA while replay runs.
    /// </summary>
    private readonly ConcurrentQueue<DialogAnswer> _das = [];
    private readonly ConcurrentQueue<FileFolderEvent> _ffes = [];
    private readonly ConcurrentQueue<CodeContracts> _ccs = [];
    private readonly NamedObjectWeakConcurrentDictionary<IValueParameter> _vps = new((vp) => vp.Name);
    /// <summary>
    /// Messages from ReportError, ReportWarning and ReportInfo, emptied when a replay starts and
    /// written into the replay log when it ends.
    /// </summary>
    private readonly ConcurrentQueue<string> _externalErrors = [];
    private readonly ConcurrentQueue<string> _externalWarnings = [];
    private readonly ConcurrentQueue<string> _externalInfos = [];
    /// <summary>
    /// Capture queue of recorded events in arrival order; drained by GenerateAutomation and emptied
    /// by Clear.
    /// </summary>
    private readonly ConcurrentQueue<IAutomationEvent> _events = [];

    /// <summary>
    /// Hook for replaying drag-and-drop; when it is null, or returns false, the event is logged as
    /// a failure.
    /// </summary>
    public DragNDropProcAsync DragNDropAsync;
    /// <summary>
    /// Hook that performs a replayed InteractionEvent; when null the event is logged as a failure.
    /// </summary>
    public InteractProc Interact;
    /// <summary>
    /// Wait that runs after an interaction event, at the start of the next event or at the end of
    /// replay.
    /// </summary>
    public WaitInteractionProcAsync WaitInteractionAsync;
    /// <summary>
    /// Optional wait awaited before every replayed event.
    /// </summary>
    public WaitInteractionProcAsync WaitUntilInteractionIsPossibleAsync;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ReportError(string error) => _externalErrors.Enqueue(error);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ReportWarning(string error) => _externalWarnings.Enqueue(error);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ReportInfo(string error) => _externalInfos.Enqueue(error);
    /// <summary>
    /// Registration is skipped while Enabled is false, so objects created then cannot be targeted
    /// by a later replay.
    /// </summary>
    public void Register(IUIProperty p) {
      if (!Enabled.Value) {
        return;
      }
      _uis.Add(p);
    }
    public void Unregister(IUIProperty p) {
      // In fail-fast mode objects are never removed, so they stay registered for lookup.
      if (AppInitializer.Instance.FailFastMode) {
        return;
      }
      if (!Enabled.Value) {
        return;
      }
      _uis.Remove(p);
    }
    public void Register(IRelayCommand c) {
      if (!Enabled.Value) {
        return;
      }
      _rcs.Add(c);
    }
    public void Unregister(IRelayCommand c) {
      if (AppInitializer.Instance.FailFastMode) {
        return;
      }
      if (!Enabled.Value) {
        return;
      }
      _rcs.Remove(c);
    }
    public void Register(IValueParameter p) {
      if (!Enabled.Value) {
        return;
      }
      _vps.Add(p);
    }
    public void Unregister(IValueParameter p) {
      if (AppInitializer.Instance.FailFastMode) {
        return;
      }
      if (!Enabled.Value) {
        return;
      }
      _vps.Remove(p);
    }
    /// <summary>
    /// Not gated by Enabled; each callback is invoked anew after every replayed event, so it must
    /// return a fresh task each time.
    /// </summary>
    public void Register(Func<Task> a) {
      lock (_awaitables) {
        _awaitables.Add(a);
      }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddUIPropertyChangeEvent(string id, string s) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '{1}<={2}'", nameof(ChangesCapture), id, s);
      }
      _events.Enqueue(new UIPropertyChange(id, s));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddRCActivationEvent(string id, string s) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '{1}({2})'", nameof(ChangesCapture), id, s);
      }
      _events.Enqueue(new RelayCommandActivation(id, s));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddKE(bool upOrDown, VirtualKey key, bool ctrl, bool shift, bool alt, string uniqueID) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '{1}({2},{3},{4},{5})' for {6}", nameof(ChangesCapture), key, upOrDown, ctrl, shift, alt, uniqueID);
      }
      _events.Enqueue(new KeyboardEvent(uniqueID, upOrDown, key, ctrl, shift, alt));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddMWE(int delta, bool ctrl, bool shift, bool alt, string uniqueID) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '({1},{2},{3},{4})' for {5}", nameof(ChangesCapture), delta, ctrl, shift, alt, uniqueID);
      }
      _events.Enqueue(new MouseWheelEvent(uniqueID, delta, ctrl, shift, alt));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddMSE(double x, double y, int delta, bool ctrl, bool shift, bool alt) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '({1},{2},{3},{4},{5},{6})'", nameof(ChangesCapture), delta, ctrl, shift, alt, x, y);
      }
      _events.Enqueue(new MouseScrollEvent(x, y, delta, ctrl, shift, alt));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddDA(string uniqueID, ContentDialogResult answer, string payload) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '({1})' for {2}", nameof(ChangesCapture), answer, uniqueID);
      }
      _events.Enqueue(new DialogAnswer(uniqueID, answer, payload));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddDND(string[] paths) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      // Paths are stored with the project and root folders replaced by placeholders; replay
      // expands them against the folders current at that time.
      paths = ShrinkPaths(paths);
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged Drag-n-Drop of {1}", nameof(ChangesCapture), string.Join(", ", paths));
      }
      _events.Enqueue(new DragNDropEvent(paths));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddFFE(string uniqueID, string[] paths, bool isMultiple, bool isFolder, bool isWrite) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      // Null or empty entries are dropped before shrinking, so the recorded array may be shorter
      // than the one passed in.
      paths = [..paths.Where(static p => !string.IsNullOrEmpty(p))];
      paths = ShrinkPaths(paths);
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged File\\Folder-event of {1}", nameof(ChangesCapture), string.Join(", ", paths));
      }
      _events.Enqueue(new FileFolderEvent(uniqueID, paths, isMultiple, isFolder, isWrite));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void AddCC(string uniqueID, string payload) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '({1})' for {2}", nameof(ChangesCapture), payload, uniqueID);
      }
      _events.Enqueue(new CodeContracts(uniqueID, payload));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddVP(string id, string s) {
      if (!Enabled.Value || !Capture.Value) {
        return;
      }
      // Removes the first two characters, the V[ prefix per the inline note, then stores the
      // remainder in the string codec's encoded form; replay decodes it with ConvertBack.
      if (!string.IsNullOrEmpty(s)) {
        s = s[2..]; // Erase the V[ characters
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged '{1}<={2}'", nameof(ChangesCapture), id, s);
      }
      LosslessCodecString codecString = LosslessStringification.Instance.StringCodec;
      _events.Enqueue(new ValueParameterChange(id, codecString.Convert(s)));
      NumEvents.UpdateSelfAndDependent();
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void AddIE(double x, double y, bool alt, bool ctrl, bool shift, bool left, bool middle, bool right, bool forceApply, long time, EInteractionType type, ERendererPosition position) {
      // Also skipped during replay, so injected interactions do not feed back into the capture.
      if (Testing.Value || !Enabled.Value || !Capture.Value) {
        return;
      }
      if (Trace.Value) {
        RunningLog.Instance.WriteLine("{0} *** Logged Interaction({1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})", nameof(ChangesCapture), x, y, alt, ctrl, shift, left, middle, right, forceApply, time, position);
      }
      _events.Enqueue(new InteractionEvent(x, y, alt, ctrl, shift, left, middle, right, forceApply, time, type, position));
      NumEvents.UpdateSelfAndDependent();
    }
    /// <summary>
    /// Drains every queued event into one string, with ArgumentSeparator after each and the last
    /// one trimmed; two events A and B give "A?B", and an empty queue gives an empty string.
    /// </summary>
    public string GenerateAutomation() {
      StringBuilder sb = new();
      // TryDequeue consumes events, so a second call returns only events added since the first.
      while (_events.TryDequeue(out IAutomationEvent ev)) {
        ev.Serialize(sb);
        _ = sb.Append(ArgumentSeparator);
      }
      if (sb.Length > 0) {
        sb.Length--; // Remove last argument space
      }
      NumEvents.UpdateSelfAndDependent();
      return sb.ToString();
    }
    /// <summary>
    /// Parses a script, runs it against registered objects and hooks, and publishes the resulting
    /// log; Testing is true for the whole run and reset in finally, even when an exception escapes.
    /// </summary>
    public async Task ReplayAsync(string s) {
      const string errorPrefix = "ERROR:";

      try {

        bool errorOrWarning = false;
        Testing.Set(true);
        // Side queues and reported messages from an earlier run are cleared so that only this
        // run's leftovers are reported.
        _das.Clear();
        _ffes.Clear();
        _ccs.Clear();
        _externalErrors.Clear();
        _externalWarnings.Clear();
        _externalInfos.Clear();
        HasErrorOrWarning.Set(errorOrWarning);

        StringBuilder replayLog = new();

        string[] split = s.Split(ArgumentSeparator);
        Queue<IAutomationEvent> executionSq = new();
        // Deserialize takes i by reference so one event can consume several tokens and move i past
        // them; the loop's own increment then moves to the next event's first token.
        for (int i = 0; i < split.Length; i++) {
          IAutomationEvent child = null;
          foreach (IAutomationEvent o in _eventTypes) {
            IAutomationEvent result = o.Deserialize(split, ref i);
            if (result != null) {
              child = result;
              break;
            }
          }
          if (child == null) {
            // An unknown token is logged and skipped one token at a time, and parsing goes on with
            // the next token.
            replayLog.AppendFormat(errorPrefix + "Unrecognized token here '{0}'\r\n", split[i]);
            errorOrWarning = true;
          }
          else {
            // Dialog answers, file/folder events and code contracts are not executed here; they
            // wait in side queues until the code showing the dialog or picker takes them with
            // ConsumeDA, ConsumeFFE or ConsumeCC.
            switch (child) {
              case DialogAnswer da:
                _das.Enqueue(da);
                break;
              case FileFolderEvent ffe:
                _ffes.Enqueue(ffe);
                break;
              case CodeContracts cc:
                _ccs.Enqueue(cc);
                break;
              default:
                executionSq.Enqueue(child);
                break;
            }
          }
        }

        int executed = 0;
        WaitInteractionProcAsync iEvtWaitAsync = null;
        while (executionSq.TryDequeue(out IAutomationEvent evt)) {
          // Total is executed plus what is still queued after this dequeue; with four events,
          // progress reads 0, 1/3, 2/3, then 3/3. A script with one event leaves Progress null,
          // because the total is zero on its only pass.
          int numEvents = executed + executionSq.Count;
          if (numEvents == 0) {
            Progress.Set(null);
          }
          else {
            Progress.Set(executed * 1f / numEvents);
          }
          // Awaits an empty UI-thread action before each event, ahead of the optional
          // WaitUntilInteractionIsPossibleAsync hook.
          await AsyncTasks.RunInUIAsync(() => { });
          if (WaitUntilInteractionIsPossibleAsync != null) {
            await WaitUntilInteractionIsPossibleAsync();
          }
          switch (evt) {
            case UIPropertyChange uiPropertyChangeEvt: {
              // Each non-interaction case first runs any wait left pending by a preceding
              // interaction event.
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              if (_uis.TryGetValue(uiPropertyChangeEvt.UniqueID, out IUIProperty result)) {
                string targetValue = uiPropertyChangeEvt.ValueAfterChange;
                // Both checks are independent, so a property implementing the sync and async
                // interfaces is set through both.
                if (result is ISyncUIProperty castSync) {
                  castSync.SetFromAutomation(targetValue);
                }
                if (result is IAsyncUIProperty castAsync) {
                  await castAsync.SetFromAutomationAsync(targetValue);
                }
              }
              else {
                replayLog.AppendFormat(errorPrefix + "Unrecognized target property here '{0}'\r\n", uiPropertyChangeEvt.UniqueID);
                errorOrWarning = true;
              }
              break;
            }
            case RelayCommandActivation rcActivationEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              if (_rcs.TryGetValue(rcActivationEvt.UniqueID, out IRelayCommand targetRelayCommand)) {
                string targetValue = rcActivationEvt.ActivationParameter;
                if (targetRelayCommand is ISyncRelayCommand castSync) {
                  // The command waits for the screen locks that its RCCA flags do not bypass; when
                  // SkipTAFAction is set, the wait still happens but activation is skipped.
                  await WaitForRelayCommandAsync(castSync.Rcca);
                  if (!castSync.Rcca.SkipTAFAction) {
                    castSync.ActivateFromAutomation(targetValue);
                  }
                }
                if (targetRelayCommand is IAsyncRelayCommand castAsync) {
                  await WaitForRelayCommandAsync(castAsync.Rcca);
                  if (!castAsync.Rcca.SkipTAFAction) {
                    await castAsync.ActivateFromAutomationAsync(targetValue);
                  }
                }
              }
              else {
                replayLog.AppendFormat(errorPrefix + "Unrecognized target relay command here '{0}'\r\n", rcActivationEvt.UniqueID);
                errorOrWarning = true;
              }
              break;
            }
            case KeyboardEvent keEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              KeyboardController.Instance.InjectEvent(keEvt);
              break;
            }
            case MouseWheelEvent mweEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              KeyboardController.Instance.InjectEvent(mweEvt);
              break;
            }
            case DragNDropEvent dndEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              bool done = false;
              string[] paths = dndEvt.Paths;
              // Placeholders are expanded before the hook runs, but the failure message shows the
              // paths as recorded.
              paths = ExpandPaths(paths);
              if (DragNDropAsync != null) {
                done = await DragNDropAsync(paths);
              }
              if (!done) {
                replayLog.AppendFormat(errorPrefix + "Target drag-n-drop failed to be activated to '{0}'\r\n", string.Join(", ", dndEvt.Paths));
                errorOrWarning = true;
              }
              break;
            }
            case ValueParameterChange vpcEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              LosslessCodecString stringCodec = LosslessStringification.Instance.StringCodec;
              string s1 = stringCodec.ConvertBack(vpcEvt.ValueAfterChange);
              if (_vps.TryGetValue(vpcEvt.UniqueID, out IValueParameter result)) {
                // An empty decoded value resets the parameter to its default; any other value is
                // restored from the string.
                if (string.IsNullOrEmpty(s1)) {
                  await result.ResetToDefaultAsync(true);
                }
                else {
                  await result.RestoreAsync(s1);
                }
              }
              else {
                replayLog.AppendFormat(errorPrefix + "Target value parameter '{0}' failed to be changed to '{1}'\r\n", vpcEvt.UniqueID, s1);
                errorOrWarning = true;
              }
              break;
            }
            case InteractionEvent ieEvt: {
              bool done = false;
              InteractProc ip = Interact;
              // The interaction's wait is stored, not awaited, so the next event or the end of
              // replay runs it; two interaction events in a row keep only the second wait.
              iEvtWaitAsync = WaitInteractionAsync; // Delay waiting until next event
              if (ip != null) {
                ip(ieEvt);
                done = true;
              }
              if (!done) {
                replayLog.AppendFormat(errorPrefix + "Target interaction failed to be activated ({0},{1},{2})\r\n", ieEvt.X, ieEvt.Y, ieEvt.Type);
                errorOrWarning = true;
              }
              break;
            }
            case MouseScrollEvent mseEvt: {
              await WaitForIEvtAsync(ref iEvtWaitAsync);
              KeyboardController.Instance.InjectEvent(mseEvt);
              break;
            }
          }

          List<Task> taskList = [];
          // Each callback is started while the list is locked, and the tasks are awaited after the
          // lock is released.
          lock (_awaitables) {
            taskList.AddRange(_awaitables.Select(fa => fa()));
          }
          await Task.WhenAll(taskList);
          executed++;
        }

        // Runs a wait left pending by a final interaction event before leftovers are counted.
        await WaitForIEvtAsync(ref iEvtWaitAsync);
        // Entries still in a side queue were never asked for by the matching dialog or picker, so
        // each becomes an error.
        while (_das.TryDequeue(out DialogAnswer da)) {
          replayLog.AppendFormat(errorPrefix + "Target dialog answer '{0}' failed to be consumed with '{1}' and '{2}'\r\n", da.UniqueID, da.Answer, da.Payload);
          errorOrWarning = true;
        }
        while (_ffes.TryDequeue(out FileFolderEvent ffe)) {
          replayLog.AppendFormat(errorPrefix + "Target file\\folder event '{0}' failed to be consumed with '{1}','{2}','{3}','{4}'\r\n", ffe.UniqueID, ffe.Paths, ffe.IsMultiple, ffe.IsFolder, ffe.IsWrite);
          errorOrWarning = true;
        }
        while (_ccs.TryDequeue(out CodeContracts cc)) {
          replayLog.AppendFormat(errorPrefix + "Target control clause '{0}' failed to be consumed with '{1}'\r\n", cc.UniqueID, cc.Payload);
          errorOrWarning = true;
        }
        while (_externalErrors.TryDequeue(out string ex)) {
          replayLog.AppendLine(errorPrefix + ex);
          errorOrWarning = true;
        }
        while (_externalWarnings.TryDequeue(out string ex)) {
          replayLog.AppendLine("Warning:" + ex);
          errorOrWarning = true;
        }
        // Info lines go into the log but, unlike errors and warnings, do not set errorOrWarning.
        while (_externalInfos.TryDequeue(out string ex)) {
          replayLog.AppendLine("info:" + ex);
        }

        string log = replayLog.ToString();
        ReplayLog.Set(log);
        HasErrorOrWarning.Set(errorOrWarning);

        // Dump the test log
        if (!string.IsNullOrEmpty(log)) {
          // Written to the running log only when the replay log has content.
          RunningLog.Instance.WriteLine("{0} *** The replay log:\r\n{1}", nameof(ChangesCapture), log);
        }

        // Elaborate LTS file
        LTSFile ltsResultFile = await DataStorage.CreateUniqueZeroFileAsync(await DataStorage.LocalCacheFolder.GetLTSAsync(), DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + ".tat");

        await DataStorage.WriteFileAsync(ltsResultFile, log, UnicodeEncoding.Utf8);
      }
      finally {
        Progress.Set(null);
        Testing.Set(false);
      }
    }
    /// <summary>
    /// Not async, because async methods cannot take ref parameters; the pending wait is started and
    /// cleared at once, so it runs only once, and the caller awaits the returned task.
    /// </summary>
    private Task WaitForIEvtAsync(ref WaitInteractionProcAsync iEvtWaitAsync) {
      if (iEvtWaitAsync != null) { // Consume in next events
        Task ret = iEvtWaitAsync();
        iEvtWaitAsync = null;
        return ret;
      }
      return Task.CompletedTask;
    }
    /// <summary>
    /// Only the head of the queue is checked, so answers must be asked for in the recorded order;
    /// on a mismatch the answer stays queued and false is returned with a None result.
    /// </summary>
    internal bool ConsumeDA(string uniqueID, out ContentDialogResult result, out string payload) {
      if (!_das.TryPeek(out DialogAnswer da)) {
        result = ContentDialogResult.None;
        payload = null;
        return false;
      }
      if (da.UniqueID != uniqueID) {
        result = ContentDialogResult.None;
        payload = null;
        return false;
      }
      // The peeked answer is dequeued and its values returned.
      _ = _das.TryDequeue(out _);
      result = da.Answer;
      payload = da.Payload;
      return true;
    }
    internal bool ConsumeFFE(string uniqueID, bool isMultiple, bool isFolder, bool isWrite, out string[] paths) {
      if (!_ffes.TryPeek(out FileFolderEvent ffe)) {
        paths = null;
        return false;
      }
      // A file/folder event matches only when the ID and all three mode flags are equal; a match
      // returns its paths with placeholders expanded.
      if (!(ffe.UniqueID == uniqueID && ffe.IsMultiple == isMultiple && ffe.IsFolder == isFolder && ffe.IsWrite == isWrite)) {
        paths = null;
        return false;
      }
      _ = _ffes.TryDequeue(out _);
      paths = ffe.Paths;
      paths = ExpandPaths(paths);
      return true;
    }
    internal bool ConsumeCC(string uniqueID, out string payload) {
      // Same head-only matching as ConsumeDA; the local is named ffe but holds a code contract.
      if (!_ccs.TryPeek(out CodeContracts ffe)) {
        payload = null;
        return false;
      }
      if (ffe.UniqueID != uniqueID) {
        payload = null;
        return false;
      }
      _ = _ccs.TryDequeue(out _);
      payload = ffe.Payload;
      return true;
    }
    /// <summary>
    /// The project folder is replaced first, then the root folder, case-insensitively, each with a
    /// trailing separator; a project folder C:\P turns C:\P\a.stl into %PRJT%a.stl. A null or empty
    /// folder skips its step.
    /// </summary>
    private static string[] ShrinkPaths(string[] paths) {
      string rootPath = DataStorage.GetRawProjectFolder()?.Path;
      string appPath = DataStorage.GetRawRootFolder()?.Path;
      if (!string.IsNullOrEmpty(rootPath)) {
        if (!rootPath.EndsWith(Legacy.DirectorySeparatorChar)) {
          rootPath += Legacy.DirectorySeparatorChar;
        }
        paths = [.. paths.Select(p => p.Replace(rootPath, ProjectVar, StringComparison.OrdinalIgnoreCase))];
      }
      if (!string.IsNullOrEmpty(appPath)) {
        if (!appPath.EndsWith(Legacy.DirectorySeparatorChar)) {
          appPath += Legacy.DirectorySeparatorChar;
        }
        paths = [.. paths.Select(p => p.Replace(appPath, RootVar, StringComparison.OrdinalIgnoreCase))];
      }
      return paths;
    }
    /// <summary>
    /// Reverses ShrinkPaths with the folders current at replay time, adding a trailing separator
    /// before substitution so %PRJT%a.stl becomes C:\P\a.stl again.
    /// </summary>
    private static string[] ExpandPaths(string[] paths) {
      string rootPath = DataStorage.GetRawProjectFolder()?.Path;
      string appPath = DataStorage.GetRawRootFolder()?.Path;
      if (!string.IsNullOrEmpty(rootPath)) {
        if (!rootPath.EndsWith(Legacy.DirectorySeparatorChar)) {
          rootPath += Legacy.DirectorySeparatorChar;
        }
        paths = [.. paths.Select(p => p.Replace(ProjectVar, rootPath, StringComparison.OrdinalIgnoreCase))];
      }
      if (!string.IsNullOrEmpty(appPath)) {
        if (!appPath.EndsWith(Legacy.DirectorySeparatorChar)) {
          appPath += Legacy.DirectorySeparatorChar;
        }
        paths = [.. paths.Select(p => p.Replace(RootVar, appPath, StringComparison.OrdinalIgnoreCase))];
      }
      return paths;
    }
    /// <summary>
    /// Waits in order on the soft lock, the PATD lock and the full lock, skipping each group whose
    /// bypass flag is set on the RCCA.
    /// </summary>
    private static async Task WaitForRelayCommandAsync(RCCA rcca) {
      if (rcca.SkipTAFAction) {
        await AsyncTasks.RunInUIAsync(() => { });
      }
      if (!rcca.BypassSoftLockScreen) {
        await BusyMessage.SoftLockScreenLock.WaitAsync();
        await AllRelayCommands.PATDLock.WaitAsync();
      }
      if (!rcca.BypassFullLockScreen) {
        await BusyMessage.FullLockScreenLock.WaitAsync();
      }
    }
    /// <summary>
    /// Drains the capture, keeps a timestamped .taf copy in the local cache, then replays it at
    /// once; a failure to write the copy is only logged. An empty or whitespace-only capture
    /// returns without replay.
    /// </summary>
    public async Task TestAsync() {
      string s = GenerateAutomation();
      if (string.IsNullOrWhiteSpace(s)) {
        return;
      }
      try {
        // Elaborate LTS file
        LTSFile ltsResultFile = await DataStorage.CreateUniqueZeroFileAsync(await DataStorage.LocalCacheFolder.GetLTSAsync(), DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + ".taf");

        await DataStorage.WriteFileAsync(ltsResultFile, s, UnicodeEncoding.Utf8);
      }
      catch (Exception e) {
        RunningLog.Instance.LogException(e);
      }

      await ReplayAsync(s);
    }
    public async Task SaveAsync() {
      FileTypeChoice recordingFileType = new() {
        Caption = Resources.GetString("TAC_FileType_Caption")
      };
      recordingFileType.FileTypes.Add(".taf");
      FileTypeChoice[] fileTypes = [recordingFileType];

      // The picker comes first: if it is cancelled the capture is kept, otherwise it is drained
      // even when nothing ends up written.
      LTSFile lts = await DataStorage.PickSaveFileAsync(new DialogID(0), fileTypes, DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), PickerLocationId.DocumentsLibrary, nameof(ChangesCapture));
      if (lts == null) {
        return;
      }
      string s = GenerateAutomation();
      if (string.IsNullOrWhiteSpace(s)) {
        return;
      }
      await DataStorage.WriteFileAsync(lts, s, UnicodeEncoding.Utf8);
    }
    public async Task LoadAsync() {
      // Elaborate LTS file
      LTSFile ltsFile = await DataStorage.PickFileAsync(new DialogID(0), Resources.GetString("TAC_Load_Caption"), [".taf"], PickerViewMode.List, PickerLocationId.DocumentsLibrary, nameof(ChangesCapture), false);
      if (ltsFile == null) {
        return;
      }
      // The file is read and replayed as is; an empty file shows a message box instead of running.
      string s = await DataStorage.ReadTextFileAsync(ltsFile, false, true, UnicodeEncoding.Utf8);
      if (string.IsNullOrEmpty(s)) {
        _ = await MessageBox.ShowOkAsync(Resources.GetString("TAC_EmptyFile_Title"), Resources.GetString("TAC_EmptyFile_Text"));
        return;
      }
      await ReplayAsync(s);
    }
    /// <summary>
    /// Path of a script to run at startup through AutoLoadTestAsync.
    /// </summary>
    public string TAF2Load;
    /// <summary>
    /// Replays the script at TAF2Load and then ends the application; an empty path or unreadable
    /// file returns quietly without ending it.
    /// </summary>
    public async Task AutoLoadTestAsync() {
      if (string.IsNullOrEmpty(TAF2Load)) {
        return;
      }
      LTSFile ltsFile = await LTSFile.TryGetFileFromPathAsync(TAF2Load);
      if (ltsFile == null) {
        return;
      }
      string s = await DataStorage.ReadTextFileAsync(ltsFile, false, true, UnicodeEncoding.Utf8);
      if (string.IsNullOrEmpty(s)) {
        _ = await MessageBox.ShowOkAsync(Resources.GetString("TAC_EmptyFile_Title"), Resources.GetString("TAC_EmptyFile_Text"));
        return;
      }
      await ReplayAsync(s);
      await AppLifetime.GracefulTerminationAsync();
    }
    /// <summary>
    /// Drops all recorded events without serializing them.
    /// </summary>
    public void Clear() {
      _events.Clear();
      NumEvents.UpdateSelfAndDependent();
    }

    /// <summary>
    /// Joins serialized events in GenerateAutomation and splits the script in ReplayAsync.
    /// </summary>
    public const char ArgumentSeparator = '?';
  }
}
