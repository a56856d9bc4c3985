/*
 * Holds one histogram statistic of a mesh analysis view model, with its titles, a checked state
 * tied to the view model's selected statistics kind, and the latest computed result. ComputeAsync
 * starts or joins a single parallel task that runs the supplied processor for a mesh handle, then
 * turns the returned tuple into a HistogramResult under a shared lock. Discard clears both the
 * task and the result. The handler from GetStandardHandler calls Discard when a parameter changes
 * while not on hold, then reports the state as off.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using System.Collections.ObjectModel;

namespace Dental.CAD.ViewModels
{
    public class HistogramModule : Utils.MVVM.PropertyChangedBase
    {
        public string BlockName => "HistogramModule" + Kind.ToString();
        private readonly object _lock = new object();

        public readonly ObservableCollection<IValueParameter> Parameters = [];

        public HistogramModule(EStatisticsKind kind, AsyncUIPropertyBase<bool>.OnChangedAsync stateChangedAsync, Action<DispatchedParallelTaskC<Tuple<float, float, uint[], float[]>>, ulong> processor, string titlePrefix, AnalyzeMeshViewModel vm)
        {
            Kind = kind;
            _processor = processor;
            TitlePrefix = titlePrefix;
            _vm = vm;
            Title = new(UID(nameof(Title)));
            // Both titles are resource strings looked up from TitlePrefix plus a fixed suffix.
            Title.Set(Utils.Resources.GetString(TitlePrefix + "_Neutral"));
            HistogramTitle = new(UID(nameof(HistogramTitle)));
            HistogramTitle.Set(Utils.Resources.GetString(TitlePrefix + "_Detail"));
            _stateChangedAsync = stateChangedAsync;
            // Checked exactly while the view model's selected statistics kind equals this module's
            // kind.
            IsChecked = new(UID(nameof(IsChecked)), UIAutoCompute.Get(_vm.StatisticsKind, sk => sk == kind));
            // Only a true argument selects this kind; false or null completes without changing the
            // selection.
            ActivateCmd = new AsyncRelayCommand<bool?>(RCCA(), b => b == true ? _vm.StatisticsKind.SetAsync(kind) : Task.CompletedTask);
        }

        public readonly EStatisticsKind Kind;
        public readonly UIPropertyC<string> Title;
        public readonly UIPropertyC<string> HistogramTitle;
        public readonly string TitlePrefix;
        public IRelayCommand ActivateCmd { get; }

        public AsyncEventHandler<IValueParameter>.TargetDelegate GetStandardHandler(Func<bool, Task> call)
            => async s =>
            {
                if (!s.Hold)
                {
                    // With nothing computed or running, there is nothing to clear, so no state
                    // change is raised.
                    lock (_lock)
                        if (_result is null && _runningTask is null)
                            return;
                    Discard();
                    await _stateChangedAsync(false, null!);
                }
            };
        public class HistogramResult
        {
            public readonly uint[]? Counts;
            public readonly float Max;
            public readonly float Min;
            public readonly long Total;
            public readonly float[]? Map;
            /// <summary>
            /// When a map is given, the passed counts, min and max are ignored and recomputed as
            /// ten equal-width bins over the map's range.
            /// </summary>
            public HistogramResult(uint[]? counts, float min, float max, float[]? map)
            {
                Map = map;
                if (map != null)
                {
                    min = map.Min();
                    max = map.Max();
                    // diff acts as the upper bound; a range under 0.0001 widens it by 1 so the
                    // width is never zero, e.g. all values 3 give bounds 3 to 4 and every value
                    // lands in bin 0.
                    float diff = max;
                    if (max - min < 0.0001)
                        ++diff;
                    counts = new uint[10];
                    foreach (float val in map)
                    {
                        // Scales into 0 to 10; only the maximum reaches 10 and is moved into the
                        // last bin, e.g. map {0, 5, 10} puts 0 in bin 0, 5 in bin 5 and 10 in bin
                        // 9.
                        int i = (int)((val - min) / (diff - min) * 10);
                        if (i >= 10)
                            --i;
                        ++counts[i];
                    }
                }
                Min = min;
                Max = max;
                Counts = counts;
                // Total is the sum of all bins, or 0 when there are no counts.
                Total = counts is null ? 0 : counts.Sum<uint>(i => i);
            }
        }
        public HistogramResult? Result
        {
            // Read under the same lock that ComputeAsync and Discard use when replacing the
            // result.
            get { lock (_lock) return _result; }
        }
        public async Task ComputeAsync(eDentalObject handle)
        {
            DispatchedParallelTaskC<Tuple<float, float, uint[], float[]>?> task;
            // Callers arriving while a task is stored share it instead of starting another. The
            // task stays stored after finishing, so later calls await that same task again until
            // Discard clears it.
            lock (_lock)
                task = _runningTask ??= new DispatchedParallelTaskC<Tuple<float, float, uint[], float[]>?>(t => _processor(t, (ulong)handle), [handle], null, null, false, "AnalysisModule:" + Kind.ToString()); ;
            var r = await task.WaitUntilFinishedAndGetResult();
            // A failed run leaves the previous result in place. A run that returns null stores NaN
            // bounds and a total of 0. A run dropped by Discard meanwhile stores nothing.
            if (task.Succeeded)
                lock (_lock)
                    if (ReferenceEquals(_runningTask, task))
                        _result = new(r?.Item3, r is null ? float.NaN : r.Item1, r is null ? float.NaN : r.Item2, r is null ? null : r.Item4);
        }
        public void Discard()
        {
            lock (_lock)
            {
                // Clearing the task reference also makes an in-flight ComputeAsync skip storing
                // its result.
                _runningTask = null;
                _result = null;
            }
        }

        private readonly Action<DispatchedParallelTaskC<Tuple<float, float, uint[], float[]>>, ulong> _processor;
        private readonly AsyncUIPropertyBase<bool>.OnChangedAsync _stateChangedAsync;
        private HistogramResult? _result;
        private DispatchedParallelTaskC<Tuple<float, float, uint[], float[]>?>? _runningTask;
        private readonly AnalyzeMeshViewModel _vm;
        public readonly UIPropertyS<bool> IsChecked;
    }
}
