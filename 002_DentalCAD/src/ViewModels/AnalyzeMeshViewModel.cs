/*
 * Runs defect detectors and mesh statistics on the edited object's handle through native calls,
 * then paints the results onto the mesh and into an OxyPlot chart. The constructor builds six
 * defect modules and six histogram modules, each wrapping one native computation, and wires
 * parameter and toggle changes to RecomputeDefectsAsync or RecomputeHistogramAsync. Both recompute
 * methods share an entrance counter that drives InProcessing. They compute only modules that are
 * shown and have no result, or all shown ones when forced, and both end in
 * UpdateVisualizationAsync. That method either loads the selected histogram into HistogramData and
 * MinMaxSteps, which feed PlotModel, or gathers defect indices; it then rewrites vertex colours
 * and values under a lock and passes hole loops to the boundary display. Changing the edited
 * element discards all results, and showing the screen loads the colour-scheme texture and forces
 * a defect pass.
 */
using Core3D_WinRT;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Microsoft.UI.Xaml.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;
using static Dental.Utils.Core.IO.Legacy;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    /// <summary>
    /// Uses EditingElement, EditingMesh and the editing-index callback from SelectMeshViewModelBase
    /// as the source of every computation.
    /// </summary>
    public class AnalyzeMeshViewModel : SelectMeshViewModelBase
    {
        /// <summary>
        /// The parameterless form delegates to the main constructor with CtorArgs.Default.
        /// </summary>
        public AnalyzeMeshViewModel() : this(CtorArgs.Default)
        { }

        /// <summary>
        /// Bin count passed to every computeMeshHistogram call; UpdateVisualizationAsync spreads
        /// the X labels over the returned counts, so ten bins give nine equal steps between min and
        /// max.
        /// </summary>
        public const uint NBins = 10;
        /// <summary>
        /// Each detector's Show flag decides both whether it is computed and whether its indices
        /// are painted.
        /// </summary>
        public readonly ObservableCollection<AnalysisModule> AnalysisModules = new ObservableCollection<AnalysisModule>();
        /// <summary>
        /// Only the module whose Kind equals StatisticsKind is computed or displayed at a time.
        /// </summary>
        public readonly ObservableCollection<HistogramModule> HistogramModules = new ObservableCollection<HistogramModule>();
        public readonly AsyncUIPropertyS<bool> ShowTransparency;
        public readonly AsyncUIPropertyS<bool> ShowStatistics;
        public readonly AsyncUIPropertyS<EStatisticsKind> StatisticsKind;
        /// <summary>
        /// True while at least one recompute is running; its change callback opens or closes the
        /// busy region held in _computation.
        /// </summary>
        public readonly UIPropertyS<bool> InProcessing;

        public readonly UIPropertyS<bool> ShowHistogramParameters;
        /// <summary>
        /// Neighbourhood radius read by the Density and Irregularity modules at compute time; it is
        /// the only entry of HistogramParameters.
        /// </summary>
        private readonly SingleRangeParameter _neighborhoodSize;

        /// <summary>
        /// Bumped after each new histogram so that one of the plot's inputs always changes and the
        /// plot is rebuilt.
        /// </summary>
        public Property<int> DataVersion = new Property<int>();
        /// <summary>
        /// Y-axis layout for the chart packed as X = minimum, Y = tallest bin count, Z = major
        /// step.
        /// </summary>
        public Property<Vector3> MinMaxSteps = new Property<Vector3>();

        public readonly UIPropertyS<bool> ShowChart;
        public readonly UIPropertyC<ObservableCollection<HistogramPoint>> HistogramData;
        public UIPropertyC<PlotModel> PlotModel;
        public readonly UIPropertyC<string> HistogramTitle;

        public readonly ObservableCollection<IValueParameter> HistogramParameters = new ObservableCollection<IValueParameter>();

        public AnalyzeMeshViewModel(CtorArgs args) : base(args)
        {
            // The prefix is prepended to every parameter name created below.
            var pref = DefaultPrefix(args);
            var degree = Resources.GetString("Unit_DEG");
            var millimeter = Resources.GetString("Unit_MM");
            UseAdvancedRendererStyles = false;

            //************ Histogram:
            var neighborhoodDensity = _neighborhoodSize = new SingleRangeParameter(pref + "NeighborhoodSize", 0.1f, 1.5f, 0.5f, 0.1f);
            neighborhoodDensity.Unit = millimeter;

            ShowHistogramParameters = new UIPropertyS<bool>(UID(nameof(ShowHistogramParameters)), null);
            ShowChart = new UIPropertyS<bool>(UID(nameof(ShowChart)), null);
            HistogramData = new UIPropertyC<ObservableCollection<HistogramPoint>>(UID(nameof(HistogramData)),
                new UIPropertyCA<ObservableCollection<HistogramPoint>>(null, new ObservableCollection<HistogramPoint>(), null, null), false);
            HistogramTitle = new UIPropertyC<string>(UID(nameof(HistogramTitle)), null, false);

            // Each change disposes any open busy region first, so at most one exists, and opens a
            // new one only when the value turns true.
            InProcessing = new UIPropertyS<bool>(UID(nameof(InProcessing)), new UIPropertyCA<bool>((_, self) =>
            {
                _computation?.Dispose();
                _computation = null;
                if (self.Value)
                    _computation = new RegionByResource(nameof(Resources.MessageViewerComputation));
            }, null, false, null, null));

            // Registered as a condition that is false for as long as InProcessing is true.
            var processingComplete = new Property<bool>(AutoCompute.Get(InProcessing, processing => !processing));
            AddCondition(processingComplete);

            //************ Analysis:
            ShowTransparency = new AsyncUIPropertyS<bool>(UID(nameof(ShowTransparency)),
                new AsyncUIPropertyCA<bool>(RecomputeDefectsOnChangedAsync, null, true, null, false, null));
            // Toggling statistics or changing the kind both run RecomputeHistogramAsync with the
            // callback's first argument as the enforce flag; ShowTransparency is wired the same
            // way to RecomputeDefectsOnChangedAsync.
            ShowStatistics = new AsyncUIPropertyS<bool>(UID(nameof(ShowStatistics)),
                new AsyncUIPropertyCA<bool>((normalRender, self) => RecomputeHistogramAsync(normalRender), null, false, null, false, null));
            StatisticsKind = new AsyncUIPropertyS<EStatisticsKind>(UID(nameof(StatisticsKind)),
                new AsyncUIPropertyCA<EStatisticsKind>((normalRender, self) => RecomputeHistogramAsync(normalRender), null, EStatisticsKind.EdgeLength, null, false, null));

            // These thresholds are read only when a detector runs; each is added to its module's
            // Parameters, and its change handler is attached further down.
            var paramSharpEdgesThreshold = new SingleRangeParameter(pref + "SharpEdgesThreshold", 0, 90, 5, 1); paramSharpEdgesThreshold.Unit = degree;
            var paramCurvatureThreshold = new SingleRangeParameter(pref + "SpikesThreshold", 0, 0.5f, 0.05f, 0.01f); paramCurvatureThreshold.Unit = millimeter;
            var paramSmallCCsThreshold = new SingleRangeParameter(pref + "SmallCCThreshold", 1, 100, 20, 1);
            var paramHolesThreshold = new SingleRangeParameter(pref + "HolesThreshold", 0, 100, 30, 10);

            // Every detector reports through t: FailTaskIf ends the task when the native call
            // fails, otherwise the result is (affected indices, linked index lists or null, defect
            // count).
            var moduleSharpEdges = new AnalysisModule(EDefectKind.SharpEdges, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, _) =>
            {
                if (t.FailTaskIf(Core3D_WinRT.API.detectSharpMeshEdges(handle, paramSharpEdgesThreshold.Value, out int[] indices, out var count), "detectSharpMeshEdges", handle))
                    return;
                t.SetTaskResult(Tuple.Create(indices, (int[][])null, count));
            }, nameof(Resources.Viewer_SharpEdges));
            AnalysisModules.UIAdd(moduleSharpEdges);

            var moduleSpikes = new AnalysisModule(EDefectKind.Spikes, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, _) =>
            {
                if (t.FailTaskIf(API.detectHighMeshCurvatures(handle, paramCurvatureThreshold.Value, out int[] indices, out var count), "detectHighMeshCurvatures", handle))
                    return;
                t.SetTaskResult(Tuple.Create(indices, (int[][])null, count));
            }, nameof(Resources.Viewer_Spikes));
            AnalysisModules.UIAdd(moduleSpikes);

            var moduleSelfIntersect = new AnalysisModule(EDefectKind.SelfIntersections, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, _) =>
            {
                if (t.FailTaskIf(API.detectMeshSelfIntersections(handle, out int[] indices, out var count), "detectMeshSelfIntersections", handle))
                    return;
                t.SetTaskResult(Tuple.Create(indices, (int[][])null, count));
            }, nameof(Resources.Viewer_SelfIntersections));
            AnalysisModules.UIAdd(moduleSelfIntersect);

            var moduleNonManifolds = new AnalysisModule(EDefectKind.NonManifoldEdges, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, faceIndices) =>
            {
                // Unlike the others, this detector works on the face index array that
                // RecomputeDefectsAsync passes in rather than on the handle; its count is the
                // number of returned indices, 0 when null.
                if (t.FailTaskIf(API.detectMeshNonManifolds(faceIndices, out int[] indices), "detectMeshNonManifolds", handle))
                    return;
                t.SetTaskResult(Tuple.Create(indices, (int[][])null, (uint)(indices?.Length ?? 0)));
            }, nameof(Resources.Viewer_NonManifoldEdges));
            AnalysisModules.UIAdd(moduleNonManifolds);

            var moduleSmallCCs = new AnalysisModule(EDefectKind.SmallCCs, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, faceIndices) =>
            {
                var affectedFaces = new List<int>();
                uint numCCs = 0;
                // Each component no longer than the threshold is added. Example with threshold 20
                // and component sizes 500, 12, 20, 21: the 12 and 20 pieces are added and numCCs
                // is 2.
                var ccs = VisLib.Core.Tools.GetMeshComponentsCore((eDentalObject)(long)handle, t);
                foreach (var cc in ccs)
                {
                    if (cc.Length > paramSmallCCsThreshold.Value) continue; //not small enough regions
                    affectedFaces.AddRange(cc);
                    ++numCCs;
                }
                t.SetTaskResult(Tuple.Create(affectedFaces.ToArray(), (int[][])null, numCCs));
            }, nameof(Resources.Viewer_SmallCCs));
            AnalysisModules.UIAdd(moduleSmallCCs);

            var moduleHoles = new AnalysisModule(EDefectKind.Holes, ((_, self) => RecomputeDefectsAsync(_)), (t, handle, _) =>
            {
                // The threshold is clamped to at least 0.001, so a slider value of 0 still reaches
                // the native call as a positive number.
                if (t.FailTaskIf(API.getMeshBoundaries(handle, Math.Max(paramHolesThreshold.Value, 0.001f), out var affected, out var roll), "getMeshBoundaries", handle))
                    return;
                // Only this detector fills the linked lists, built from the roll array; they
                // become lineIndices for the boundary display. The count is the roll length, and a
                // null affected array becomes empty.
                var linked = affected.Roll(roll, true);
                t.SetTaskResult(Tuple.Create(affected ?? new int[0], linked, (uint)(roll?.Length ?? 0)));
            }, nameof(Resources.Viewer_Holes));
            AnalysisModules.UIAdd(moduleHoles);

            // Threshold changes reach RecomputeDefectsAsync through each module's standard
            // handler; self-intersection and non-manifold detection have no parameter.
            paramSharpEdgesThreshold.ValueChangedAsync.Add(moduleSharpEdges.GetStandardHandler(RecomputeDefectsAsync));
            moduleSharpEdges.Parameters.UIAdd(paramSharpEdgesThreshold);

            paramCurvatureThreshold.ValueChangedAsync.Add(moduleSpikes.GetStandardHandler(RecomputeDefectsAsync));
            moduleSpikes.Parameters.UIAdd(paramCurvatureThreshold);

            paramSmallCCsThreshold.ValueChangedAsync.Add(moduleSmallCCs.GetStandardHandler(RecomputeDefectsAsync));
            moduleSmallCCs.Parameters.UIAdd(paramSmallCCsThreshold);

            paramHolesThreshold.ValueChangedAsync.Add(moduleHoles.GetStandardHandler(RecomputeDefectsAsync));
            moduleHoles.Parameters.UIAdd(paramHolesThreshold);

            // Histogram delegates return (min, max, bin counts, per-vertex map); the four
            // bin-based modules differ only in the selector passed to computeMeshHistogram, and
            // all of them leave the map null.
            var moduleEdgeLength = new HistogramModule(EStatisticsKind.EdgeLength, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                if (t.FailTaskIf(API.computeMeshHistogram(handle, 0, NBins, out var minVal, out var maxVal, out var histo), "computeMeshHistogram", handle))
                    return;
                t.SetTaskResult(Tuple.Create(minVal, maxVal, histo, (float[])null));
            }, nameof(Resources.Viewer_EdgeLength), this);
            HistogramModules.UIAdd(moduleEdgeLength);

            var moduleTriangleAreas = new HistogramModule(EStatisticsKind.TriangleAreas, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                if (t.FailTaskIf(API.computeMeshHistogram(handle, 1, NBins, out var minVal, out var maxVal, out var histo), "computeMeshHistogram", handle))
                    return;
                t.SetTaskResult(Tuple.Create(minVal, maxVal, histo, (float[])null));
            }, nameof(Resources.Viewer_TriangleArea), this);
            HistogramModules.UIAdd(moduleTriangleAreas);

            var moduleValency = new HistogramModule(EStatisticsKind.Valency, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                if (t.FailTaskIf(API.computeMeshHistogram(handle, 2, NBins, out var minVal, out var maxVal, out var histo), "computeMeshHistogram", handle))
                    return;
                t.SetTaskResult(Tuple.Create(minVal, maxVal, histo, (float[])null));
            }, nameof(Resources.Viewer_Valency), this);
            HistogramModules.UIAdd(moduleValency);

            var moduleCurvature = new HistogramModule(EStatisticsKind.Curvature, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                if (t.FailTaskIf(API.computeMeshHistogram(handle, 3, NBins, out var minVal, out var maxVal, out var histo), "computeMeshHistogram", handle))
                    return;
                t.SetTaskResult(Tuple.Create(minVal, maxVal, histo, (float[])null));
            }, nameof(Resources.Viewer_Curvature), this);
            HistogramModules.UIAdd(moduleCurvature);

            var moduleDensity = new HistogramModule(EStatisticsKind.Density, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                // The local-property modules return NaN bounds and no counts, only a per-vertex
                // map; UpdateVisualizationAsync then hides the chart and uses the map to colour
                // the mesh.
                if (t.FailTaskIf(API.computeLocalMeshProperty(handle, 0, _neighborhoodSize.Value, out var outValues), "computeLocalMeshProperty", handle))
                    return;
                t.SetTaskResult(Tuple.Create(float.NaN, float.NaN, (uint[])null, outValues));
            }, nameof(Resources.Viewer_Density), this);
            HistogramModules.UIAdd(moduleDensity);

            var moduleIrregularity = new HistogramModule(EStatisticsKind.Irregularity, ((__, self) => RecomputeHistogramAsync(__)), (t, handle) =>
            {
                if (t.FailTaskIf(API.computeLocalMeshProperty(handle, 1, _neighborhoodSize.Value, out var outValues), "computeLocalMeshProperty", handle))
                    return;
                t.SetTaskResult(Tuple.Create(float.NaN, float.NaN, (uint[])null, outValues));
            }, nameof(Resources.Viewer_Irregularity), this);
            HistogramModules.UIAdd(moduleIrregularity);

            // Both neighbourhood-based modules register handlers on the same parameter.
            _neighborhoodSize.ValueChangedAsync.Add(moduleDensity.GetStandardHandler(RecomputeHistogramAsync));
            _neighborhoodSize.ValueChangedAsync.Add(moduleIrregularity.GetStandardHandler(RecomputeHistogramAsync));

            HistogramParameters.UIAdd(_neighborhoodSize);

            //************ PlotModel:        
            PlotModel = new UIPropertyC<PlotModel>(UID(nameof(PlotModel)), UIAutoCompute.Get(
                DataVersion, HistogramTitle, HistogramData, MinMaxSteps,
                (dataVersion, title, histogramData, minMaxSteps) =>
                {
                    // Labels on both axes show up to two decimals.
                    var format = "0.##";

                    // The axis is widened by half a point spacing on each side, so every bin gets
                    // a cell of width dist. Example: X values 0, 1, 2 give dist 1 and an axis from
                    // -0.5 to 2.5.
                    var hdx0 = histogramData.FirstOrDefault()?.X ?? 0;
                    var hdx1 = histogramData.LastOrDefault()?.X ?? 0;
                    var dist = histogramData.Count == 0 ? 0 : (hdx1 - hdx0) / (histogramData.Count - 1);
                    hdx0 -= dist * .5;
                    hdx1 += dist * .5;

                    // Builds a step outline: at each midpoint between neighbouring points it adds
                    // the left and then the right height, then the outer edges. For X 0, 1, 2 with
                    // Y 5, 7, 3 the trace is (-0.5,5), (0.5,5), (0.5,7), (1.5,7), (1.5,3),
                    // (2.5,3).
                    var traceData = new List<DataPoint>();
                    if (histogramData.Any())
                    {
                        for (var i = 1; i < histogramData.Count; i++)
                        {
                            double x0 = histogramData[i - 1].X;
                            double x1 = histogramData[i].X;
                            double x = (x0 + x1) * 0.5;

                            traceData.Add(new DataPoint(x, histogramData[i - 1].Y));
                            traceData.Add(new DataPoint(x, histogramData[i].Y));
                        }

                        traceData.Insert(0, new DataPoint(hdx0, histogramData[0].Y));
                        traceData.Add(new DataPoint(hdx1, histogramData[histogramData.Count - 1].Y));
                    }

                    // Theme colours come from OxyColor; the left axis ends 1% above the tallest
                    // bin, so a peak of 437 gives a maximum of 441.37.
                    return new PlotModel
                    {
                        Axes =
                        {
                            new LinearAxis()
                            {
                                Position = AxisPosition.Bottom,
                                Minimum = hdx0,
                                Maximum = hdx1,
                                MajorStep = dist,
                                Angle = 0,
                                LabelFormatter = (d1) => d1.ToString(format),
                                TicklineColor = OxyColor("TitleForeground"),
                                MinorTicklineColor = OxyColors.Transparent,
                                IsZoomEnabled = false,
                                IsPanEnabled = false,
                                MajorGridlineColor = OxyColors.Transparent,
                                MajorGridlineStyle = LineStyle.None,
                            },
                            new LinearAxis()
                            {
                                Position = AxisPosition.Left,
                                Minimum = minMaxSteps.X,
                                Maximum = minMaxSteps.Y + (minMaxSteps.Y - minMaxSteps.X) * 0.01,
                                MajorStep = minMaxSteps.Z,
                                MinorStep = minMaxSteps.Z * 0.1,
                                LabelFormatter = (d1) => d1.ToString(format),
                                TicklineColor = OxyColor("TitleForeground"),
                                MinorTicklineColor = OxyColor("TitleForeground"),
                                IsZoomEnabled = false,
                                IsPanEnabled = false,
                                MajorGridlineColor = OxyColor("TitleForeground"),
                                MajorGridlineStyle =  LineStyle.Dot,
                            },
                        },
                        Series =
                        {
                            new AreaSeries
                            {
                                Title = title,
                                ItemsSource = traceData,
                            }
                        },
                        DefaultColors = new List<OxyColor> { OxyColor("SystemAccentColor") },
                        Legends =
                        {
                            new Legend
                            {
                                LegendPlacement = LegendPlacement.Inside,
                                LegendPosition = LegendPosition.TopCenter,
                                LegendOrientation = LegendOrientation.Horizontal,
                                IsLegendVisible = false
                            }
                        },
                        Title = title,
                        IsLegendVisible = false,
                        DefaultFontSize = 15,
                        TextColor = OxyColor("TitleForeground"),
                        Background = OxyColors.Transparent,
                        PlotAreaBackground = OxyColors.Transparent,
                    };
                }), false);
        }

        /// <summary>
        /// After base initialisation, passes the mesh-analyze symbol key to GetNameAndIcon.
        /// </summary>
        public override void AfterInitialization()
        {
            base.AfterInitialization();
            GetNameAndIcon("SymbolImage_MeshAnalyze");
        }

        public override string HelpID => "VM_AnalyzeMesh";

        /// <summary>
        /// After Discard, both passes run with enforce false, so a module is recomputed only if it
        /// is selected and its Result is null.
        /// </summary>
        private async Task DiscardAllResultsAsync()
        {
            foreach (var module in AnalysisModules)
                module.Discard();
            foreach (var module in HistogramModules)
                module.Discard();
            await RecomputeDefectsAsync(false);
            await RecomputeHistogramAsync(false);
        }

        /// <summary>
        /// The spinner counter is shared with RecomputeHistogramAsync. Example: a defect pass
        /// starts (level 1, on), a histogram pass starts (2), the defect pass ends (1, still on),
        /// the histogram pass ends (0, off); Interlocked keeps overlapping updates from losing a
        /// count.
        /// </summary>
        private async Task RecomputeDefectsAsync(bool enforce)
        {
            InProcessing.Set(Interlocked.Increment(ref _entranceLevel) != 0); //Activate spinner.
            await App.Current.D3DMain.ShowBoundariesOfAsync(null, false);
            var entry = EditingElement;
            var mesh = EditingMesh;
            // Without both an element and a mesh nothing is computed, but the counter is still
            // released and the view still refreshed.
            if (entry != null && mesh != null)
            {
                var handle = entry.ObjectHandle;
                if (!handle.IsNull())
                {
                    var tasks = new List<Task>();
                    foreach (var module in AnalysisModules)
                    {
                        // A module runs when shown and either has no result yet or enforce is set;
                        // the selected modules run concurrently and are awaited together, each
                        // with its own copy of ExtIndices.
                        if (module.Show.Value && (module.Result == null || enforce))
                            tasks.Add(module.ComputeAsync(handle, mesh.ExtIndices.ToArray()));
                    }
                    await tasks.WhenAllNonNull();
                }
            }
            InProcessing.Set(Interlocked.Decrement(ref _entranceLevel) != 0); //Deactivate spinner.
            // Titles are refreshed for every module, computed or not, after the counter has
            // dropped.
            foreach (var module in AnalysisModules)
                module.UpdateTitle();
            await UpdateVisualizationAsync();
        }

        /// <summary>
        /// ShowHistogramParameters exposes the neighbourhood slider only for Density and
        /// Irregularity, the two kinds that read it.
        /// </summary>
        private async Task RecomputeHistogramAsync(bool enforce)
        {
            InProcessing.Set(Interlocked.Increment(ref _entranceLevel) != 0); //Activate spinner.
            ShowHistogramParameters.Set(StatisticsKind.Value == EStatisticsKind.Density || StatisticsKind.Value == EStatisticsKind.Irregularity);
            await App.Current.D3DMain.ShowBoundariesOfAsync(null, false);
            var entry = EditingElement;
            if (entry != null)
            {
                var handle = entry.ObjectHandle;
                if (!handle.IsNull())
                {
                    var tasks = new List<Task>();
                    foreach (var module in HistogramModules)
                    {
                        // Nothing is computed while ShowStatistics is off; otherwise only the
                        // module matching StatisticsKind runs, and only if it lacks a result or
                        // enforce is set.
                        if ((ShowStatistics.Value && (module.Result == null || enforce) && module.Kind == StatisticsKind.Value))
                            tasks.Add(module.ComputeAsync(handle));
                    }
                    await tasks.WhenAllNonNull();
                }
            }
            InProcessing.Set(Interlocked.Decrement(ref _entranceLevel) != 0); //Deactivate spinner.
            await UpdateVisualizationAsync();
        }

        /// <summary>
        /// Reads cached module results only and computes nothing itself.
        /// </summary>
        private async Task UpdateVisualizationAsync()
        {
            await (App.Current.D3DMain).ShowBoundariesOfAsync(null, false);

            // The six histogram kinds are distinct, so at most one module matches StatisticsKind;
            // in statistics mode the defect indices stay empty and no vertex is highlighted.
            float? minVal = null, maxVal = null;
            uint[] histogram = null;
            float[] histoMap = null;
            var affectedIndices = new HashSet<int>();
            var lineIndices = new List<int[]>();
            HistogramTitle.Set(string.Empty);
            if (ShowStatistics.Value)
            {
                foreach (var module in HistogramModules)
                {
                    if (module.Kind != StatisticsKind.Value)
                        continue;
                    histoMap = module.Result?.Map;
                    minVal = module.Result?.Min;
                    maxVal = module.Result?.Max;
                    histogram = module.Result?.Counts;
                    HistogramTitle.Set(module.HistogramTitle.Value);
                }
            }
            else
            {
                // With statistics off, the indices of every shown module that has a result are
                // merged, duplicates collapse in the HashSet, and hole loops are collected for
                // line drawing.
                foreach (var result in
                    from module in AnalysisModules
                    let result = module.Result
                    where module.Show.Value && result != null
                    select result)
                {
                    affectedIndices.UnionWith(result.AffectedIndices);
                    if (result.LinkedIndices != null)
                        lineIndices.AddRange(result.LinkedIndices);
                }
            }

            // Missing bounds or counts hide the chart; the map-only modules land here because
            // their counts are null.
            if (!minVal.HasValue || !maxVal.HasValue || histogram == null)
                ShowChart.Set(false);
            else
            {
                // X labels step evenly from min to max. Example: min 0.1, max 1.0 and 10 bins give
                // a step of 0.1 and labels 0.1 to 1.0, each rounded to two decimals.
                var diffVal = (maxVal.Value - minVal.Value) / (histogram.Length - 1);
                ShowChart.Set(true);
                var histogramData = new ObservableCollection<HistogramPoint>();
                var currentVal = minVal.Value;
                foreach (var bin in histogram)
                {
                    histogramData.Add(new HistogramPoint { X = Math.Round(currentVal, 2), Y = bin });
                    currentVal += diffVal;
                }

                // The Y step is about a tenth of the tallest bin, rounded to one significant
                // digit. Example: 437 gives 43.7, log10 1.64, roundPow 1, 10^0.64 = 4.37, rounded
                // to 4, times 10 = 40.
                float maxYaxis = (float)(double)histogram.Max();
                double mlt = (maxYaxis - 0) / 10d;
                double log = Math.Log10(mlt);
                var roundPow = (int)Math.Round(log, 0, MidpointRounding.AwayFromZero) - 1;
                log -= roundPow;
                mlt = Math.Pow(10, log);
                mlt = Math.Round(mlt, 0);
                mlt = mlt * Math.Pow(10, roundPow);

                // DataVersion is incremented last, after the data it describes has been set.
                MinMaxSteps.Set(new Vector3(0, maxYaxis, (float)mlt));
                HistogramData.Set(histogramData);
                DataVersion.Set(DataVersion.Value + 1);
            }

            // Without a mesh the legend is reset, and neither vertices nor boundaries are updated.
            var mesh = EditingMesh;
            if (mesh == null)
            {
                App.Current.D3DMain.LegendLog = null;
                App.Current.D3DMain.LegendReverse = false;
                App.Current.D3DMain.ColorLegendTextureID = 0;
                return;
            }

            // Irregularity uses log base 3 and a reversed legend; every other kind uses 10, not
            // reversed. The same pair goes to LegendNormalize and to the legend, so both scales
            // match.
            double? legendLog = 10;
            bool reverse = false;
            lock (_rendererLock)
            {
                if (StatisticsKind.Value == EStatisticsKind.Irregularity)
                {
                    legendLog = 3;
                    reverse = true;
                }
                // Fading to white with alpha 15 applies only when transparency is on and there are
                // defects, so highlighted vertices stand out against the rest.
                var transparent = ShowTransparency.Value && affectedIndices.Any();
                var baseColor = new Color(Colors.White);
                var exchange = mesh.ExtVertices;
                for (int k = 0; k < exchange.Length; k++)
                {
                    var vertex = exchange[k];
                    vertex.Color = transparent ? new Color(255, 255, 255, 15) : baseColor;
                    // Each vertex value is its map entry normalised into the -2..2 legend range,
                    // or -1 without a map; the map is indexed by vertex number and needs an entry
                    // for every vertex.
                    vertex.Value = histoMap != null ? D3DApp.LegendNormalize(histoMap[k], -2, 2, legendLog, reverse) : -1;
                    exchange[k] = vertex;
                }

                // Each highlighted vertex gets the mix of every shown module that flags it: the
                // RGBA values are summed and RGB is divided by the summed alpha. Opaque red and
                // blue sum to (1,0,1,2) and become (0.5,0,0.5) with alpha 1.
                var colorPerArea = new List<Tuple<HashSet<int>, Color4>>();
                foreach (var area in
                    from module in AnalysisModules
                    let result = module.Result
                    where module.Show.Value && result != null
                    select Tuple.Create(result.AffectedIndices, module.Color))
                    colorPerArea.Add(area);
                foreach (var index in affectedIndices)
                {
                    var vertex = exchange[index];
                    var color = new System.Numerics.Vector4(0f, 0f, 0f, 0);
                    foreach (var datum in colorPerArea)
                    {
                        if (datum.Item1.Contains(index))
                            color += datum.Item2.ToVector4();
                    }
                    color.X /= color.W;
                    color.Y /= color.W;
                    color.Z /= color.W;
                    color.W /= color.W;
                    vertex.Color = new Color(color.X, color.Y, color.Z, 1f);
                    exchange[index] = vertex;
                }

                // The colour-scheme texture is bound only when a per-vertex map exists; a 0 id
                // also switches the legend texture off and skips the legend setup below.
                mesh.LookupTextureID = (histoMap != null) ? _textureID : 0;
                App.Current.D3DMain.ColorLegendTextureID = mesh.LookupTextureID;
                mesh.GrayscaleOnTexture = true;

                if (mesh.LookupTextureID != 0)
                {
                    App.Current.D3DMain.LegendOrientation = D3DApp.ELegendOrientation.Horizontal;
                    App.Current.D3DMain.ColorLegendBounds = D3DApp.DefaultLegendBoundsH;
                    App.Current.D3DMain.LegendMin = -2;
                    App.Current.D3DMain.LegendMax = 2;
                    App.Current.D3DMain.LegendBias = 0;
                    App.Current.D3DMain.LegendScale = 1d;

                    App.Current.D3DMain.LegendLog = legendLog;
                    App.Current.D3DMain.LegendReverse = reverse;
                    App.Current.D3DMain.LegendTitle = HistogramTitle.Value;
                    App.Current.D3DMain.LegendUnit = Resources.GetString("Unit_InvMM2");
                }
                // The vertex edits reach the renderer through this buffer update, which runs
                // inside the lock.
                mesh.UpdateVertexBuffer();
            }

            // The collected hole loops go to the boundary display after the lock has been
            // released.
            await App.Current.D3DMain.ShowBoundariesOfAsync(mesh, false, -1, lineIndices.ToArray());
        }

        /// <summary>
        /// Looks up a theme resource first as a Color, then as a SolidColorBrush, and otherwise
        /// returns Automatic. Alpha is scaled by 254/255 with integer division, so 255 becomes 254
        /// and 128 becomes 127.
        /// </summary>
        internal static OxyColor OxyColor(string resource)
        {
            Windows.UI.Color? color = Resources.GetResourceOrNull<Windows.UI.Color>(resource);
            if (color.HasValue)
                return OxyPlot.OxyColor.FromArgb(
                    (byte)(color.Value.A * 254 / 255),
                    color.Value.R, color.Value.G, color.Value.B);
            var brush = Resources.GetResource<SolidColorBrush>(resource);
            if (brush == null)
                return OxyPlot.OxyColors.Automatic;
            return OxyPlot.OxyColor.FromArgb(
                (byte)(brush.Color.A * 254 / 255),
                brush.Color.R, brush.Color.G, brush.Color.B);
        }

        /// <summary>
        /// One chart point: X is the rounded bin position and Y is its count.
        /// </summary>
        public class HistogramPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
        }
        /// <summary>
        /// Open only while InProcessing is true; the InProcessing callback replaces or disposes it.
        /// </summary>
        private Dental.Utils.BusyMessage.IRegion _computation;
        /// <summary>
        /// Id of the colour-scheme texture, loaded when the screen is shown and released when
        /// hidden; 0 means none is bound.
        /// </summary>
        private uint _textureID = 0;

        /// <summary>
        /// Number of recomputes in progress, changed only through Interlocked.
        /// </summary>
        private int _entranceLevel = 0;

        /// <summary>
        /// Results were computed from the previous element's handle, so a change of editing index
        /// discards them all and recomputes.
        /// </summary>
        protected override async Task OnEditingIndexChangedAsync()
        {
            await base.OnEditingIndexChangedAsync();
            await DiscardAllResultsAsync();
        }

        /// <summary>
        /// Adapts RecomputeDefectsAsync to the change-callback signature and ignores the property
        /// argument.
        /// </summary>
        private Task RecomputeDefectsOnChangedAsync(bool enforce, AsyncUIPropertyBase<bool> self) => RecomputeDefectsAsync(enforce);

        /// <summary>
        /// Guards the vertex rewrite and buffer update in UpdateVisualizationAsync.
        /// </summary>
        private readonly object _rendererLock = new object();

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);
            // Showing the screen loads the colour-scheme texture and then forces a fresh defect pass.
            // Hiding it clears the legend and releases that texture, so _textureID is valid only
            // while visible.
            if (show)
            {
                uint[] buffer = await App.Current.D3DMain.TextureManager.LoadOnceAndGetAsync(@"AppResources\icons\ColorScheme.png".PrependIfNotRooted());
                _textureID = buffer.ToSingleId();

                // enforce true recomputes every shown detector, even one that already has a cached
                // result.
                await RecomputeDefectsAsync(true);
            }
            else
            {
                // The legend stops referencing the texture before the texture is deleted.
                App.Current.D3DMain.ColorLegendTextureID = 0;
                App.Current.D3DMain.TextureManager.DeleteAndDispose(ref _textureID);
            }
        }
    };
}
