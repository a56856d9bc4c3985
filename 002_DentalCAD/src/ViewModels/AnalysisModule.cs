/*
 * Represents one kind of defect analysis: its colour, UI texts, visibility toggle, parameters and
 * the result of a background computation. ComputeAsync starts or reuses a parallel task that runs
 * the supplied processor, waits for it and stores the result only if that task is still the
 * current one. Discard drops both the task and the result, so a later ComputeAsync starts fresh
 * and a completion already in flight is ignored. _lock guards _runningTask and _result.
 * GetStandardHandler builds the parameter-change handler, which shows the module and discards old
 * results.
 */
using System.Collections.ObjectModel;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using OxyPlot.Series;
using Vortice.Mathematics;

namespace Dental.CAD.ViewModels;

public class AnalysisModule : PropertyChangedBase
{
    public readonly Color4 Color;
    private readonly AsyncUIPropertyBase<bool>.OnChangedAsync _stateChangedAsync;
    public readonly EDefectKind Kind;
    private readonly object _lock = new();
    /// <summary>
    /// Receives the task, the object handle as ulong and the face indices. Of the tuple it
    /// produces, Item1 becomes the affected indices, Item2 the linked indices and Item3 the number.
    /// </summary>
    private readonly Action<DispatchedParallelTaskC<Tuple<int[], int[][], uint>>, ulong, int[]> _processor;
    public readonly AsyncUIPropertyS<bool> Show;
    public readonly UIPropertyC<string> Title;
    public readonly UIPropertyC<string> Description;
    public readonly UIPropertyC<string> Fixture;
    public readonly string TitlePrefix;
    public readonly ObservableCollection<IValueParameter> Parameters = new();
    private ComputationResult? _result;
    private DispatchedParallelTaskC<Tuple<int[], int[][], uint>>? _runningTask;

    public AnalysisModule(EDefectKind kind,
        AsyncUIPropertyBase<bool>.OnChangedAsync stateChangedAsync,
        Action<DispatchedParallelTaskC<Tuple<int[], int[][], uint>>, ulong, int[]> processor,
        string titlePrefix)
    {
        // Looks up "System:Analysis:<kind>" in the style manager, with red passed as the default
        // to ParseColor.
        Color                   = (Color4)StyleManager.Instance["System:Analysis:" + kind.ToString()]
                                      .ParseColor(new Color(255, 0, 0));
        Kind                    = kind;
        _processor              = processor;
        TitlePrefix             = titlePrefix;
        Title                   = new UIPropertyC<string>(UID(nameof(Title)));
        Description             = new UIPropertyC<string>(UID(nameof(Description)));
        Fixture                 = new UIPropertyC<string>(UID(nameof(Fixture)));
        // Show and the standard handler share the same state-changed callback.
        Show                    = new AsyncUIPropertyS<bool>(UID(nameof(Show)),
                                      new AsyncUIPropertyCA<bool>(stateChangedAsync));
        _stateChangedAsync      = stateChangedAsync;
    }

    /// <summary>
    /// The kind's display colour as the defect list shows it.
    /// </summary>
    public Microsoft.UI.Xaml.Media.Brush AssociatedColor => new Microsoft.UI.Xaml.Media.SolidColorBrush(Color.ToColor().Cvt());

    /// <summary>
    /// Read under the lock so it never sees a half-finished update from ComputeAsync or Discard.
    /// </summary>
    public ComputationResult? Result
    {
        get
        {
            lock (_lock)
            {
                return _result;
            }
        }
    }

    public async Task ActivateAsync()
    {
        await Show.SetAsync(true);
    }

    public AsyncEventHandler<IValueParameter>.TargetDelegate GetStandardHandler(Func<bool, Task> call)
    {
        return async s =>
        {
            // Parameter changes flagged Hold are ignored.
            if (s.Hold) return;
            await ActivateAsync();
            if (Result is null)
            {
                Discard();
                return;
            }
            // Both branches discard, but only a previously existing result triggers the state
            // callback with false. If a result with Number 3 existed, for example, it is dropped
            // and the callback fires.
            Discard();
            await _stateChangedAsync(false, null);
        };
    }

    public void UpdateTitle()
    {
        var r = Result;
        // Without a result the neutral text is used; otherwise the found text is formatted with
        // the defect number.
        Title.Set(r is null
            ? Resources.GetString(TitlePrefix + "_Neutral")
            : Resources.GetString(TitlePrefix + "_Found", r.Number));
        // Line breaks become spaces, so description and fixture texts render on one line.
        Description.Set(Resources.GetString(TitlePrefix + "_Description")
                                  .Replace('\r', ' ').Replace('\n', ' '));
        Fixture.Set(Resources.GetString(TitlePrefix + "_Fixture")
                            .Replace('\r', ' ').Replace('\n', ' '));
    }

    public async Task ComputeAsync(eDentalObject handle, int[] faceIndices)
    {
        DispatchedParallelTaskC<Tuple<int[], int[][], uint>> task;
        lock (_lock)
        {
            // While a task is stored, later calls await that same task even with another handle or
            // other faces, until Discard clears it.
            task = _runningTask ??= new DispatchedParallelTaskC<Tuple<int[], int[][], uint>>(
                t => _processor(t, (ulong)handle, faceIndices), new[] { handle }
            );
        }
        var result = await task.WaitUntilFinishedAndGetResult();
        // A failed task leaves any earlier result untouched.
        if (task.Succeeded)
            lock (_lock)
            {
                // If Discard ran or a different task took over during the wait, this result is
                // thrown away.
                if (!ReferenceEquals(_runningTask, task)) return;
                // A null result becomes an empty set, Number 0 and no linked indices.
                _result = new ComputationResult(new HashSet<int>(result?.Item1 ?? new int[0]), result?.Item3 ?? 0,
                    result?.Item2);
            }
    }

    /// <summary>
    /// The task itself is not stopped; its eventual result is just no longer stored.
    /// </summary>
    public void Discard()
    {
        lock (_lock)
        {
            _runningTask = null;
            _result      = null;
        }
    }

    /// <summary>
    /// Immutable snapshot of one computation, built only by ComputeAsync.
    /// </summary>
    public class ComputationResult(HashSet<int> affectedIndices, uint number, int[][]? linkedIndices = null)
    {
        public readonly HashSet<int> AffectedIndices = affectedIndices;
        public readonly int[][]? LinkedIndices = linkedIndices;
        public readonly uint Number = number;
    }
}
