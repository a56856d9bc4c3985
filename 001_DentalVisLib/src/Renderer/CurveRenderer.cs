/*
 * Draws an editable curve made of draggable point sub-renderers plus a line refined by the native
 * core, optionally laid onto a mesh. Point edits are queued as operations and replayed against a
 * native polyline handle inside a dispatched parallel task, which then refines, simplifies and
 * optionally samples tick positions. The result replaces _interpolationPoints and is uploaded as
 * line vertices. One lock guards the point, interpolation and tick lists, and hit testing stores
 * an insertion index that the next added point uses. The indexed SetPointsAsync overloads switch
 * to a non-grabbable display whose index loops are highlighted on mouse move.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer;
using static Core3D_WinRT.API;

using System.Xml.Linq;
using System.Numerics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System;

using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Core.Algorithm;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using XMLUtils = Dental.VisLibPP.XMLUtils;
using EKind = Dental.VisLibPP.Interaction.OnToothObject.EKind;

public class CurveRenderer : RendererBase, IInfoRenderer
{
    #region Operations
    /// <summary>
    /// Each queued edit is replayed against the native polyline handle. A true result from Apply
    /// ends the replay loop in UpdateCurveAsync and skips refinement for that run.
    /// </summary>
    private interface IOperation
    {
        bool Apply(DispatchedParallelTask t, eDentalObject poly);
    }

    /// <summary>
    /// Appends one position through addPolylinePoint. It is queued only when a point is added
    /// without an immediate curve update while a handle already exists.
    /// </summary>
    private class AddPoint : IOperation
    {
        private readonly Vector3 _newPt;

        public AddPoint(Vector3 newPt)
        {
            _newPt = newPt;
        }

        public bool Apply(DispatchedParallelTask t, eDentalObject poly)
            => t.FailTaskIf(addPolylinePoint((ulong)poly, _newPt.ToArray(), out _), nameof(addPolylinePoint), poly);
    }

    /// <summary>
    /// Identifies the point to drop by its position, not by its index, so the stored position must
    /// match the one the native polyline holds.
    /// </summary>
    private class RemovePoint : IOperation
    {
        private readonly Vector3 _oldPt;
        public RemovePoint(Vector3 oldPt)
        {
            _oldPt = oldPt;
        }

        public bool Apply(DispatchedParallelTask t, eDentalObject poly)
            => t.FailTaskIf(removePolylinePoint((ulong)poly, _oldPt.ToArray()), nameof(removePolylinePoint), poly);
    }

    /// <summary>
    /// Carries the position before and after a drag, so the native side can find the vertex by its
    /// old position.
    /// </summary>
    private class MovePoint : IOperation
    {
        private readonly Vector3 _oldPt;
        private readonly Vector3 _newPt;

        public MovePoint(Vector3 oldPt, Vector3 newPt)
        {
            _oldPt = oldPt;
            _newPt = newPt;
        }

        public bool Apply(DispatchedParallelTask t, eDentalObject poly)
            => t.FailTaskIf(movePolylinePoint((ulong)poly, _oldPt.ToArray(), _newPt.ToArray()), nameof(movePolylinePoint), poly);
    }

    /// <summary>
    /// Replaces the native polyline with the given positions relative to the mesh object _do. The
    /// positions are flattened to x,y,z floats before the call.
    /// </summary>
    private class SetPoints : IOperation
    {
        private readonly Vector3[] _pts;
        private eDentalObject _do;

        public SetPoints(Vector3[] pts, eDentalObject @do)
        {
            _pts = pts;
            _do = @do;
        }

        public bool Apply(DispatchedParallelTask t, eDentalObject poly)
            => t.FailTaskIf(setPolyline((ulong)poly, (ulong)_do, _pts.CombineUniformIntoArray(pt => pt.ToArray())), nameof(setPolyline), poly);
    }


    /// <summary>
    /// Holds pending edits between curve updates. CreateHandleAsync clears it, because a freshly
    /// created handle is already seeded from _points.
    /// </summary>
    private readonly ConcurrentQueue<IOperation> _operations = new();

    #endregion

    #region Shared properties

    /// <summary>
    /// Passed to refinePolyline, SetRefinementAsync and both InjectPointIntoPolyline calls.
    /// </summary>
    public const float DefaultRefinement = 0.6f;
    /// <summary>
    /// Tolerance passed to getSimplifiedRefinedPolyline when the refined curve is read back.
    /// </summary>
    public const float SimplificationError = 0.01f;

    #endregion

    public readonly AsyncEventHandler SelectedIndexChanged = new();

    /// <summary>
    /// Holds one vertex-index set per subset passed to the two-level SetPointsAsync. _loopID
    /// indexes into it for the loop that is currently highlighted, or is null.
    /// </summary>
    private readonly List<HashSet<int>> _loops = [];
    private int? _loopID;
    private readonly object _lock = new();
    /// <summary>
    /// Control points in curve order. Reads and writes go through _lock, and callers snapshot the
    /// list with ToArray before any await.
    /// </summary>
    private readonly List<PointRenderer> _points = [];
    /// <summary>
    /// Holds -1 when no loop vertex is selected. Otherwise it holds the vertex index found by
    /// MouseMoveAsync.
    /// </summary>
    private int _selectedIndex = -1;
    /// <summary>
    /// Insertion position for the next point, set by HitTest or by
    /// ContinuePointInitializationAsync. It is reset to null once that point is inserted, and also
    /// by HasPoint.
    /// </summary>
    private int? _addAtIndex;
    /// <summary>
    /// Tick positions returned by getEquidistPolyline, drawn by CustomRendering.
    /// </summary>
    private readonly List<Vector3> _tickPoints = [];
    /// <summary>
    /// Vertices of the drawn line: either the refined curve or the raw positions when no refinement
    /// is possible.
    /// </summary>
    private readonly List<Vector3> _interpolationPoints = [];

    /// <summary>
    /// Native polyline object. It is eDentalObject.Null when nothing has been created or after
    /// release.
    /// </summary>
    private eDentalObject _handle;
    private PointRenderer _selectedPoint;

    private readonly SafeDisposedHandle<DX_Buffer_Vertex<TransformedInstance>> _instanceBuffer = new();

    public CurveRenderer(D3DApp target) : base(target)
    {
        Closed = new(new AsyncPropertyCA<bool>(SetClosedAsync));
        // A thickness above 1 marks the renderer as partly transparent, so its line is drawn in
        // the transparent pass.
        Thickness = new(new PropertyCA<float>(() =>
        {
            HasLocalTransparency = Thickness.Value > 1;
            RequestUpdate(); // Level.Geometry is sufficient and does not break editing
        }, defaultValue: 1f));
        LineMode = true;

        // A new mesh forces a new handle, so the native polyline is seeded and projected against
        // that mesh before the curve is refreshed.
        OnMeshAsync = new AsyncProperty<eDentalObject?>(new AsyncPropertyCA<eDentalObject?>(async () =>
        {
            await CreateHandleAsync(enforce: true);
            await UpdateCurveAsync();
            RequestUpdate(); // triggers BeginWrite() from render thread

        }));
        IsEditable = new AsyncProperty<bool>(new AsyncPropertyCA<bool>(async () =>
        {
            await UpdateCurveAsync();
            RequestUpdate(); // triggers BeginWrite() from render thread

        }, defaultValue: true));
        TickDistance = new AsyncProperty<float>(new AsyncPropertyCA<float>(async () =>
        {
            await UpdateCurveAsync();
            RequestUpdate(); // triggers BeginWrite() from render thread

        }, defaultValue: 0));
        // The info text goes to every point. The list is copied under the lock because an await
        // cannot run inside a lock statement.
        Info = new AsyncProperty<string>(new AsyncPropertyCA<string>(async () =>
        {
            string info = Info.Value;
            StyleManager.Instance.AddGroupInfoMapping(info);
            PointRenderer[] c;
            lock (_lock)
                c = _points.ToArray();
            foreach (var e in c)
                await e.Info.SetAsync(info, false, true, true);
            await RefreshToStyle();
        }));
    }

    public async Task InitializeAsync()
    {
        await CreateHandleAsync();
    }

    public int Count
    {
        get
        {
            lock (_lock)
                return _points.Count;
        }
    }

    public PointRenderer SelectedPoint => _selectedPoint;

    #region Settings

    public readonly AsyncProperty<eDentalObject?> OnMeshAsync;
    public readonly AsyncProperty<bool> IsEditable;
    public readonly AsyncProperty<float> TickDistance;
    public readonly AsyncProperty<bool> Closed;

    /// <summary>
    /// Closed selects the native object kind in CreateHandleAsync, so a change needs a new handle
    /// rather than an edit of the old one.
    /// </summary>
    private async Task SetClosedAsync()
    {
        await CreateHandleAsync(enforce: true);
        await UpdateCurveAsync();
        RequestUpdate(); // triggers BeginWrite() from render thread
    }
    public readonly Property<float> Thickness;

    public int SelectedIndex => _selectedIndex;

    #endregion

    /// <summary>
    /// Without enforce it does nothing while a handle exists. Otherwise it releases the old handle
    /// and leaves _handle Null when the renderer cannot be grabbed. If it can be grabbed, it
    /// creates a closed or open polyline, seeds it with the current point positions when a mesh is
    /// known, and applies DefaultRefinement.
    /// </summary>
    private async Task CreateHandleAsync(bool enforce = false)
    {
        if (!_handle.IsNull() && !enforce)
            return;

        await ReleaseCoreResourcesAsync();

        if (!CanGrab)
            return;

        _handle = await Tools.CreateObjectAsync(Closed.Value ? eDentalObject.Polyline : eDentalObject.OpenPolyLine, preventFetching: true);
        // Mesh lookup order, used throughout: the OnMeshAsync value, then the parent's current
        // object, then Null.
        var meshDo = OnMeshAsync.Value ?? Parent?.CurrentDentalObject ?? eDentalObject.Null;
        if (!meshDo.IsNull())
        {
            float[] points;
            lock (_lock)
                points = _points.CombineUniformIntoArray(p => p.SpherePosition.ToArray()).ToArray();

            await Tools.SetPolyline(_handle, points, meshDo, true).WaitUntilFinishedAndReportStatusEx(null);
            await Tools.SetRefinementAsync(_handle, DefaultRefinement);
        }

        // Pending operations are dropped because the new handle was built from _points directly;
        // replaying them would apply the same edits twice.
        _operations.Clear();
    }

    protected override async Task OnCanGrabChangedAsync()
    {
        await base.OnCanGrabChangedAsync();
        await CreateHandleAsync();
    }
    /// <summary>
    /// The field is set to Null before the awaited destroy, so code running during the await sees
    /// no handle rather than one being destroyed.
    /// </summary>
    private async Task ReleaseCoreResourcesAsync()
    {
        var handle = _handle;
        if (handle.IsNull())
            return;

        _handle = eDentalObject.Null;

        await Tools.Destroy([handle]).WaitUntilFinished(); // there is no point to queue for caching
    }

    /// <summary>
    /// Only hits on an EditableMeshRenderer create a point; any other hit returns null without
    /// changing the curve.
    /// </summary>
    public async Task<PointRenderer> AddPointAsync(HitTestResult h)
    {
        if (h.Renderer is EditableMeshRenderer)
        {
            //ID is already calculated during the HitTest routine of the renderer
            h.ProjectTo(this);

            var p = new PointRenderer(this, h, Target)
            {
                CurrentToolObject = eToolObject.VI_PolylinePoint
            };
            await SetupPointAsync(p);
            await ContinuePointInitializationAsync(p);
            return p;
        }
        return null;
    }

    /// <summary>
    /// Passing updateCurve false skips insertion search and refinement. GenerateAsync relies on
    /// this and then builds vertices once at the end.
    /// </summary>
    public async Task<PointRenderer> AddPointAsync(Vector3 pt, bool updateCurve = true)
    {
        var p = new PointRenderer(this, pt, Target)
        {
            CurrentToolObject = eToolObject.VI_PolylinePoint
        };
        await SetupPointAsync(p);
        await ContinuePointInitializationAsync(p, updateCurve);
        return p;
    }

    /// <summary>
    /// Points get the curve's style name with a "Point" suffix, e.g. "Foo" becomes "FooPoint". A
    /// null or empty name leaves the point without a custom style.
    /// </summary>
    private async Task SetupPointAsync(PointRenderer p)
    {
        var styleName = CustomStyleName;
        p.TooltipVisible = false;
        p.CustomStyleName = string.IsNullOrEmpty(styleName) ? null : $"{styleName}Point";
        p.ForcedDiffuseColor = ForcedDiffuseColor;

        string info = Info.Value;
        StyleManager.Instance.AddGroupInfoMapping(info);
        if (!string.IsNullOrEmpty(info))
            await p.Info.SetAsync(info, false, false, true);

        await p.RefreshToStyle(GrabbableElementStyle);
    }
    private XMLUtils.Style GrabbableElementStyle => new(IsVisible) { CanGrab = true };

    /// <summary>
    /// Elements that do not parse as a point renderer but hold a vector are stored refined vertices
    /// from GenerateXML, and are added straight to _interpolationPoints. Returns false only when
    /// neither form parses.
    /// </summary>
    private async Task<bool> AddPointAsync(XElement e)
    {
        var newP = await PointRenderer.ParseXMLAsync(this, Target, e);
        if (newP == null)
        {
            var center = Dental.VisLib.Extensions.ParseXML2Vector3(e);
            if (!center.HasValue)
                return false;
            lock (_lock)
            {
                _interpolationPoints.Add(center.Value);
            }
            return true;
        }
        await newP.RefreshToStyle(new XMLUtils.Style(IsVisible));
        newP.TooltipVisible = false;
        await ContinuePointInitializationAsync(newP, false);
        return true;
    }

    /// <summary>
    /// Finds where the new point belongs before adding it to _points. Without a handle it asks the
    /// core to inject the point and compares the returned vertices with the old ones: the first
    /// mismatch is the insertion index. For example, A,B,C becoming A,N,B,C gives 1, and no
    /// mismatch appends at the end. With a handle, the core returns the index directly.
    /// </summary>
    private async Task ContinuePointInitializationAsync(PointRenderer newP, bool updateCurve = true)
    {
        newP.Initialize();
        PointRenderer[] points;
        lock (_lock)
            points = _points.ToArray();
        var meshDo = OnMeshAsync.Value ?? Parent?.CurrentDentalObject ?? eDentalObject.Null;
        if (!meshDo.IsNull() && updateCurve)
        {
            if (_handle.IsNull())
            {
                var verticesAfter = await Tools.InjectPointIntoPolyline(meshDo, points.Select(p => p.SpherePosition).ToArray(), newP.SpherePosition, Closed.Value, DefaultRefinement).WaitUntilFinishedAndGetResultEx();
                // Only a result exactly one vertex longer is trusted; any other length leaves
                // _addAtIndex as it was, e.g. as set by HitTest.
                if (verticesAfter is not null && verticesAfter.Length == points.Length + 1)
                {
                    _addAtIndex = points.Length;
                    for (int i = 0; i < points.Length; ++i)
                        if (points[i].SpherePosition != verticesAfter[i])
                        {
                            _addAtIndex = i;
                            break;
                        }
                }
            }
            else
                _addAtIndex = await Tools.InjectPointIntoPolyline(meshDo, _handle, newP.SpherePosition, DefaultRefinement).WaitUntilFinishedAndGetResultEx();
        }
        else if (!updateCurve && !_handle.IsNull())
            _operations.Enqueue(new AddPoint(newP.SpherePosition));

        Link(this, newP);
        lock (_lock)
        {
            // The list is rebuilt from the snapshot taken before the awaits, then the new point is
            // inserted at the chosen index.
            if (_addAtIndex != null)
            {
                _points.Clear();
                _points.AddRange(points);
                _points.Insert(_addAtIndex.Value, newP);
                _addAtIndex = null;
            }
            else
                _points.Add(newP);
        }

        newP.ForcedDiffuseColor = ForcedDiffuseColor;

        if (updateCurve)
            await UpdateCurveAsync();

        // The handler is subscribed only after the point is in _points, so a move always finds it
        // in the list that the curve is rebuilt from.
        newP.PositionChangedAsync.Add(UpdateCurveAsync);
    }

    /// <summary>
    /// For a closed curve with more than two vertices, the first vertex is appended again so the
    /// line strip returns to its start. GetInterpolatedPoints drops that last entry.
    /// </summary>
    private void Close()
    {
        if (!Closed.Value || _interpolationPoints.Count <= 2)
            return;
        _interpolationPoints.Add(_interpolationPoints[0]);
    }

    /// <summary>
    /// Item1 is the old position and Item2 the new one; the move is queued before the full update
    /// replays it.
    /// </summary>
    private Task UpdateCurveAsync(Tuple<Vector3, Vector3> ptChange)
    {
        _operations.Enqueue(new MovePoint(ptChange.Item1, ptChange.Item2));
        return UpdateCurveAsync();
    }

    /// <summary>
    /// Under the lock, it first shows the raw control positions as the line. With fewer than two
    /// points or no mesh, that raw line stays. Otherwise it ensures a handle, replays the queued
    /// edits and reads back the refined curve. If that produces nothing, the raw positions are
    /// drawn again; otherwise the refined vertices and ticks replace them.
    /// </summary>
    private async Task UpdateCurveAsync()
    {
        var meshDo = OnMeshAsync.Value ?? Parent?.CurrentDentalObject ?? eDentalObject.Null;
        var colorWhite = Colors.White;
        var c = new Color(colorWhite);
        lock (_lock)
        {
            CleanLockedPoints();
            _interpolationPoints.AddRange(_points.Select(r => r.SpherePosition));
            Close();
            if (_points.Count < 2 || meshDo.IsNull())
            {
                Vertices = _interpolationPoints.Select(p => new Vertex(p, c)).ToArray();
                FillBuffers();
                return;
            }
        }

        await CreateHandleAsync();

        // read back the refined curve
        var polyHandle = _handle;
        var samplingRate = TickDistance.Value;
        Tuple<Vector3[], Vector3[]> refined = null;
        if (!polyHandle.IsNull())
        {
            var prc = new DispatchedParallelTaskC<Tuple<Vector3[], Vector3[]>>(t =>
            {
                // The task runs without fetching and standard tracing. Failed steps are reported
                // through FailTaskIf and end the task early.
                t.PreventFetching = true;
                t.UseStandardTracing = false;

                while (_operations.TryDequeue(out var o))
                    if (o.Apply(t, polyHandle))
                        return;

                float[] ticks = null;

                // The chain short-circuits, so a failing step skips the rest. Ticks are requested
                // only when TickDistance is above 0 and the curve is not editable, otherwise ticks
                // stays null.
                if (t.FailTaskIf(refinePolyline((ulong)polyHandle, DefaultRefinement), nameof(refinePolyline), polyHandle)
                    || t.FailTaskIf(getSimplifiedRefinedPolyline((ulong)polyHandle, out var qp, SimplificationError), nameof(getSimplifiedRefinedPolyline), polyHandle)
                    || (samplingRate > 0 && !IsEditable.Value && t.FailTaskIf(getEquidistPolyline((ulong)polyHandle, samplingRate, Vector3.UnitZ.ToArray(), out ticks), nameof(getEquidistPolyline), polyHandle)))
                {
                    return;
                }
                // The native calls return flat float arrays; each group of three becomes one
                // Vector3. A null tick array stays null in Item2.
                t.SetTaskResult(new(qp.SplitByIntoArray(3, p => p.ToVector3()).ToArray(), ticks?.SplitByIntoArray(3, p => p.ToVector3())?.ToArray()));
            }, inputsRW: [polyHandle]);
            refined = await prc.WaitUntilFinishedAndGetResult();
        }

        if (refined == null || refined.Item1 == null || refined.Item1.Length == 0)
        {
            lock (_lock)
            {
                Vertices = _interpolationPoints.Select(p => new Vertex(p, c)).ToArray();
                FillBuffers();
            }
            return;
        }

        lock (_lock)
        {
            _interpolationPoints.Clear();
            _interpolationPoints.AddRange(refined.Item1);
            Close();
            Vertices = _interpolationPoints.Select(pt => new Vertex(pt, c)).ToArray();
            FillBuffers();
            _tickPoints.Clear();
            if (refined.Item2 != null)
                _tickPoints.AddRange(refined.Item2);
        }
    }

    /// <summary>
    /// Uses interpolation points already present, such as those restored from XML, without asking
    /// the core. Only an empty list triggers a full curve update.
    /// </summary>
    private async Task ConvertToVerticesAsync()
    {
        if (_interpolationPoints.Count == 0)
        {
            await UpdateCurveAsync();
        }
        else
        {
            var colorWhite = Colors.White;
            var c = new Color(colorWhite);
            Vertices = new Vertex[_interpolationPoints.Count];
            for (var i = 0; i < _interpolationPoints.Count; ++i)
                Vertices[i] = new Vertex(_interpolationPoints[i], c);
            FillBuffers();
        }
    }

    /// <summary>
    /// The presence of line points is not yet known.
    /// </summary>
    public bool HasPoint(PointRenderer p)
    {
        lock (_lock)
        {
            _addAtIndex = null;
            return _points.Contains(p);
        }
    }

    /// <summary>
    /// The point is there. Optionally, the tangential position is known.
    /// </summary>
    public async Task<bool> RemovePointAsync(PointRenderer p)
    {
        lock (_lock)
            _points.Remove(p);
        _operations.Enqueue(new RemovePoint(p.SpherePosition));
        p.PositionChangedAsync.Remove(UpdateCurveAsync);
        await p.DisposeAsync();

        await UpdateCurveAsync();

        return true;
    }

    /// <summary>
    /// The line is offset by -0.0001 times its thickness, e.g. thickness 5 gives -0.0005.
    /// ThickLines is restored afterwards so later draws on the same target keep their setting.
    /// </summary>
    protected override void DoRenderPossiblyTransparentParts()
    {
        var thickness = Thickness.Value;
        var thickMode = PatchMaterialForThickLines(ref thickness);

        // draw the polyline
        SetMatrixConversion(-0.0001f * thickness);

        var oldThickLines = Target.ThickLines;
        Target.ThickLines = thickMode;
        DrawBuffers();
        Target.ThickLines = oldThickLines;
    }

    /// <summary>
    /// Points are drawn only while the curve is editable. The sphere instance renderer is created
    /// on first use and kept for later frames.
    /// </summary>
    protected override void DoRenderOpaqueParts()
    {
        if (!IsEditable.Value)
            return;

        var points = new List<MaterialInstancedRenderer<Vector4>.MaterialT>();
        var materials = new List<PerMaterial>();
        InstancePoints(points,materials);
        if (!points.Any())
            return;        

        // When instancing yields no points, no sphere renderer is created.
        MaterialSpheresRenderer pointsInstanceRenderer = _pointsInstanceRenderer ?? (new(Target));
        pointsInstanceRenderer.SetInstances(points);
        Target.SetMaterials(materials);
        pointsInstanceRenderer.InstancedRendering();

        this._pointsInstanceRenderer = pointsInstanceRenderer;
    }

    protected override async Task OnOpacityChangedAsync()
    {
        await base.OnOpacityChangedAsync();
        var tasks = new List<Task>();
        var isVisible = IsVisible;
        lock (_lock)
            tasks.AddRange(_points.Select(p => p.RefreshToStyle(new XMLUtils.Style(isVisible))));
        await tasks.WhenAllNonNull();
    }

    protected override Task OnContextChangedAsync()
    {
        var tasks = new List<Task>();
        var con = Context.Value;
        lock (_lock)
            tasks.AddRange(_points.Select(p => p.Context.SetAsync(con, false)));
        return tasks.WhenAllNonNull();
    }

    protected override async Task InternalDisposeAsync(bool disposing)
    {
        // The field is swapped to null first, so the instance renderer is disposed at most once.
        var pir = Interlocked.Exchange(ref _pointsInstanceRenderer, null);
        if (pir != null)
        {
            await pir.DisposeAsync();
        }

        await ReleaseCoreResourcesAsync();
        await DisposeOldPointsAsync();

        await base.InternalDisposeAsync(disposing);
    }

    /// <summary>
    /// The list is emptied under the lock and the points are disposed outside it. A removal
    /// operation is queued for each point so a surviving handle drops them too.
    /// </summary>
    private async Task DisposeOldPointsAsync()
    {
        // cleanup
        _addAtIndex = null;
        PointRenderer[] points;
        lock (_lock)
        {
            points = _points.ToArray();
            _points.Clear();
        }

        foreach (var p in points)
        {
            p.PositionChangedAsync.Remove(UpdateCurveAsync);
            await p.DisposeAsync();
            _operations.Enqueue(new RemovePoint(p.SpherePosition));
        }
    }

    /// <summary>
    /// Callers must hold _lock. It resets the loop selection and empties the line and tick lists
    /// before they are refilled.
    /// </summary>
    private void CleanLockedPoints()
    {
        _selectedIndex = -1;
        _loops.Clear();
        _loopID = null;

        _interpolationPoints.Clear();
        _tickPoints.Clear();
    }

    /// <summary>
    /// Add points without index information. The renderer will construct connections optionally between consequtive points
    /// </summary>
    public async Task SetPointsAsync(IEnumerable<Vector3> points)
    {
        await DisposeOldPointsAsync();

        lock (_lock)
        {
            if (!CanGrab)
            {
                CleanLockedPoints();
                _interpolationPoints.AddRange(points);
                Close();
                var colorWhite = Colors.White;
                var c = new Color(colorWhite);
                Vertices = _interpolationPoints.Select(v => new Vertex(v, c)).ToArray();
                FillBuffers();
                return;
            }
        }

        if (points is not null)
        {
            var pts = new List<Vector3>();
            foreach (var p in points)
            {
                var newP = new PointRenderer(this, p, Target)
                {
                    CurrentToolObject = eToolObject.VI_PolylinePoint
                };
                await SetupPointAsync(newP);
                await ContinuePointInitializationAsync(newP, false);

                pts.Add(p);
            }
            var editableMesh = OnMeshAsync.Value ?? Parent?.CurrentDentalObject ?? eDentalObject.Null;
            _operations.Enqueue(new SetPoints(pts.ToArray(), editableMesh));
        }

        await UpdateCurveAsync();
    }

    /// <summary>
    /// Add points with index information. The renderer will construct connections optionally between points with the same index
    /// </summary>
    public async Task SetPointsAsync(IEnumerable<Vector3> points, IEnumerable<int> indices)
    {
        await RefreshToStyle(new XMLUtils.Style() { Opacity = null, CanGrab = false });
        await DisposeOldPointsAsync();

        lock (_lock)
        {
            var c = new Color(Colors.White);
            CleanLockedPoints();
            _interpolationPoints.AddRange(points);
            Vertices = _interpolationPoints.Select(v => new Vertex(v, c)).ToArray();
            Indices = indices.ToArray();
            FillBuffers();
        }
    }

    /// <summary>
    /// Add points with two levels of indexing. The renderer will construct connections optionally between points with the same first index. The subspecification makes one connected line sub segment of that first index group.
    /// </summary>
    public async Task SetPointsAsync(IEnumerable<Vector3> points, int[][] indices)
    {
        if (indices is not null)
        {
            await RefreshToStyle(new XMLUtils.Style() { Opacity = null, CanGrab = false });
            await DisposeOldPointsAsync();

            lock (_lock)
            {
                var c = new Color(Colors.White);
                CleanLockedPoints();
                _interpolationPoints.AddRange(points);

                var fused = new List<int>();
                foreach (var subset in indices)
                {
                    var ptIDs = new HashSet<int>();
                    for (var i = 0; i < subset.Length; ++i)
                    {
                        int index = subset[i];
                        fused.Add(index);
                        if (i > 0 && i < subset.Length - 1)
                            fused.Add(index); // beautiful mesh indexing: 0 1 1 2 2 3 3 4
                        ptIDs.Add(index);
                    }
                    _loops.Add(ptIDs);
                }

                Vertices = _interpolationPoints.Select(v => new Vertex(v, c)).ToArray();
                Indices = fused.ToArray();
                FillBuffers();
            }
        }
    }

    /// <summary>
    /// In grabbable mode an editable curve first tests its points, and the nearest hit by distance
    /// wins as an appendage hit. Otherwise a line hit is returned, and the point index where a new
    /// point would be inserted is computed from the hit segment.
    /// </summary>
    public override HitTestResult HitTest()
    {
        lock (_lock)
        {
            // we assume the lock is still true from rendering
            if (!CanGrab)
                return base.HitTest();

            // we search all renderers in the order of the subcontrols as updated in the CurveRenderer routines before
            // we announce a first "hit"
            _selectedPoint = null;
            if (IsEditable.Value)
            {
                PointRenderer bestSub = null;
                HitTestResult bestHit = null;
                foreach (var sub in _points)
                {
                    var hit = sub.GetFirstHit();
                    if (hit != null)
                    {
                        if (bestSub == null || bestHit.Distance > hit.Distance)
                        {
                            bestSub = sub;
                            bestHit = hit;
                        }
                    }
                }

                if (bestSub != null)
                {
                    _selectedPoint = bestSub;
                    bestHit.HitMedium = EHitMedium.Appendage;
                    bestHit.ProjectTo(this);
                    return bestHit;
                }
            }

            var lineHit = base.HitTest();
            if (lineHit != null && CanGrab)
            {
                TooltipVisible = false;
                lineHit.HitMedium = Target.EditingModeKind.Value switch
                {
                    EKind.AnnotationRulerDistance => EHitMedium.DistanceRulerChild,
                    _ => EHitMedium.Enamel,
                };

                // the background points are invisble for picking. we estimate the insertion position by later occurences of the point
                var pID = lineHit.PrimitiveID;
                // The first vertex of the hit segment comes from the index buffer when one is set,
                // otherwise it equals the primitive ID.
                var pPT = Indices?[pID * 2] ?? pID;

                // For each line vertex up to the hit one, fixedPos moves past control points equal
                // to it, by exact equality. For example, with points A,B,C and line A,x,y,B,z,C, a
                // hit on x–y gives 1, so insertion lands between A and B.
                var fixedPos = 0;
                // search the position where it should go to on the LEFT side of the right point
                for (var i = 0; i <= pPT; ++i)
                    for (; fixedPos < _points.Count && _points[fixedPos].SpherePosition == _interpolationPoints[i]; ++fixedPos) ;

                _addAtIndex = fixedPos;
            }
            return lineHit;
        }
    }

    /// <summary>
    /// Resets the highlighted loop's vertices to -1 and re-uploads the vertex buffer;
    /// ShowSelectedLoop sets them to 100.
    /// </summary>
    private void HideSelectedLoop()
    {
        _selectedIndex = -1;
        if (!_loopID.HasValue) return;

        foreach (var pi in _loops[_loopID.Value])
        {
            var v = Vertices[pi];
            v.Value = -1f;
            Vertices[pi] = v;
        }
        _loopID = null;
        UpdateVertexBuffer();
    }
    private void ShowSelectedLoop()
    {
        if (!_loopID.HasValue) return;

        foreach (var pi in _loops[_loopID.Value])
        {
            var v = Vertices[pi];
            v.Value = 100f;
            Vertices[pi] = v;
        }
        UpdateVertexBuffer();
    }

    /// <summary>
    /// Returns the stored set itself, so callers see later changes and should not modify it.
    /// </summary>
    public HashSet<int> GetSelectedLoop()
    {
        var l = _loopID;
        return l == null ? null : _loops[l.Value];
    }

    /// <summary>
    /// Works only in the non-grabbable indexed mode. The last loop containing the hovered vertex
    /// wins, the old highlight is cleared when the loop changes, and the event fires only for the
    /// last interaction source.
    /// </summary>
    public override Task MouseMoveAsync(InteractionSource source)
    {
        if (CanGrab)
            return Task.CompletedTask;

        var hit = source.HitTestResult;

        int? loopID = null;
        var pInd = Indices?[hit.PrimitiveID * 2] ?? hit.PrimitiveID;
        for (var i = 0; i < _loops.Count; ++i)
            if (_loops[i].Contains(pInd))
                loopID = i;

        if (loopID != _loopID)
            HideSelectedLoop();

        _loopID = loopID;
        ShowSelectedLoop();

        _selectedIndex = _loopID.HasValue ? pInd : -1;
        return source.LastOne ? SelectedIndexChanged.InvokeAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// In the indexed mode, leaving the curve clears the loop highlight.
    /// </summary>
    public override Task MouseHideAsync()
    {
        if (!CanGrab)
            HideSelectedLoop();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each point is moved by m before the new post-world matrix is set, then the curve is rebuilt
    /// from the moved positions.
    /// </summary>
    public async Task LockWorldAsync(Matrix4x4 m, Matrix4x4 newPostWorld)
    {
        PointRenderer[] subs;
        lock (_lock)
            subs = _points.ToArray();
        foreach (var sub in subs)
        {
            await sub.SetSpherePositionAsync(Vector3.Transform(sub.SpherePosition, m));
        }

        PostWorld = newPostWorld;

        // rebuild the polyline
        await UpdateCurveAsync();
    }

    public List<Vector3> GetOriginalPoints()
    {
        lock (_lock)
            return _points.Select(p => p.SpherePosition).ToList();
    }

    /// <summary>
    /// Drops the last vertex, which is the repeated start of a closed curve. An empty list yields
    /// an empty result.
    /// </summary>
    public List<Vector3> GetInterpolatedPoints()
    {
        lock (_lock)
            return _interpolationPoints.Take(_interpolationPoints.Count - 1).ToList();
    }

    /// <summary>
    /// Returns null for an element not named Curve. Closed is applied before points are added, so
    /// the handle kind matches. Stored refined points are then drawn without recomputation.
    /// </summary>
    public static async Task<CurveRenderer> ParseXMLAsync(EditableMeshRenderer attachTo, D3DApp target, XElement e)
    {
        if (e.Name != XMLTitle) return null;

        var r = new CurveRenderer(target)
        {
            TooltipVisible = false,
            CurrentToolObject = eToolObject.VI_MeasurementsPX | eToolObject.VI_MeasurementsPolylineAngle | eToolObject.VI_MeasurementsPolylineArc | eToolObject.VI_MeasurementsPolylineLength
        };
        await r.RefreshToStyle(new XMLUtils.Style());
        await r.InitializeAsync();
        r.Initialize();
        Link(attachTo, r);

        var selElem = e.Element(ClosedElem);
        if (selElem != null)
            await r.Closed.SetAsync(selElem.Value.AsBool() ?? default);

        var nameElem = e.Element(NameElem);
        if (nameElem != null)
            r.Name = nameElem.Value;

        var points = e.Elements("Point");
        foreach (var point in points)
        {
            if (!await r.AddPointAsync(point))
                RunningLog.Instance.WriteLine("CurveRenderer: XML Parsing failed here:\r\n{0}", point);
        }
        await r.ConvertToVerticesAsync();

        return r;
    }

    /// <summary>
    /// Returns null for a wrong element, otherwise the stored name or an empty string.
    /// </summary>
    public static string ValidateXML(XElement e)
    {
        if (e.Name != XMLTitle) return null;

        var nameElem = e.Element(NameElem);
        return nameElem?.Value ?? string.Empty;
    }

    /// <summary>
    /// Points are added without per-point updates, then vertices are built once; since the
    /// interpolation list is empty, that triggers one full curve update.
    /// </summary>
    public static async Task<CurveRenderer> GenerateAsync(RendererBase attachTo, D3DApp target, IList<Vector3> pts, bool closed, string customStyleName, string info = null)
    {
        var r = new CurveRenderer(target)
        {
            TooltipVisible = false,
            CurrentToolObject = eToolObject.VI_MeasurementsPX | eToolObject.VI_MeasurementsPolylineAngle | eToolObject.VI_MeasurementsPolylineArc | eToolObject.VI_MeasurementsPolylineLength,
            CustomStyleName = customStyleName,
        };
        StyleManager.Instance.AddGroupInfoMapping(info);
        if (!string.IsNullOrEmpty(info))
            await r.Info.SetAsync(info, false, false, true);
        await r.RefreshToStyle(XMLUtils.Style.GrabbableVisible);
        await r.InitializeAsync();
        r.Initialize();
        Link(attachTo, r);

        await r.Closed.SetAsync(closed);
        r.Name = string.Empty;
        foreach (var pt in pts)
            await r.AddPointAsync(pt, false);
        await r.ConvertToVerticesAsync();

        return r;
    }

    /// <summary>
    /// Control points are written first and refined vertices after them. ParseXMLAsync tells the
    /// two apart by whether PointRenderer accepts the element.
    /// </summary>
    public XElement GenerateXML()
    {
        var rootElem = new XElement(XMLTitle);
        rootElem.SetElementValue(ClosedElem, Closed.Value);
        rootElem.SetElementValue(NameElem, Name);
        foreach (var point in _points)
        {
            rootElem.Add(point.GenerateXML());
        }
        foreach (var c in _interpolationPoints)
        {
            rootElem.Add(c.GenerateXML());
        }
        return rootElem;
    }
    public override bool SupportSSAO(bool opaqueMode) => opaqueMode;

    /// <summary>
    /// Only the name and control points feed the hash, so refined vertices and ticks do not change
    /// it.
    /// </summary>
    public int GetContentHash()
    {
        int hash = (Name ?? string.Empty).GetHashCode();
        lock (_lock)
        {
            foreach (var pt in _points)
                hash = hash.JoinHashCodes(pt.GetContentHash());
        }
        return hash;
    }

    /// <summary>
    /// Ticks are drawn only when the curve is not editable and not in extended hit-test mode, as
    /// spheres scaled to 0.25. The instance buffer is reallocated whenever the tick count changes.
    /// </summary>
    protected override void CustomRendering()
    {
        if (IsEditable.Value) return;
        if (_tickPoints.Count == 0 || Target.ExtHitTestMode) return;

        var tickLocs = _tickPoints.ToArray();
        var n = tickLocs.Length;

        var instanceBuffer = _instanceBuffer.Value;
        if (instanceBuffer is null || instanceBuffer.Count != n)
        {
            _instanceBuffer.Value = new DX_Buffer_Vertex<TransformedInstance>(Target.Device.IC, n * SizeOfUtils.SizeOf<TransformedInstance>());
        }

        var c = VisibleWorld;
        var instances = new TransformedInstance[n];
        var normal = default(Matrix4x4);
        for (int i = 0; i < n; ++i)
        {
            var world = Matrix4x4.CreateScale(0.25f) * Matrix4x4.CreateTranslation(tickLocs[i]) * c;
            Vertex.GetNormalTransformation(ref world, out normal);
            instances[i] = new(ref world, ref normal, 1f);
        }
        _instanceBuffer.Value.Upload(instances);
        Target.DrawInstancedGeometryBlock(Target.SphereGeometry.Value, _instanceBuffer.Value);
    }

    /// <summary>
    /// The tick instance buffer is released along with the base class's GPU objects.
    /// </summary>
    protected override void DisposeGPUObjects()
    {
        _instanceBuffer.Dispose();
        base.DisposeGPUObjects();
    }

    #region IInfoRenderer

    public IPropertyByType<string> InfoRO => Info;

    #endregion

    #region Subcontrol Rendering

    /// <summary>
    /// More than 199 points skip sphere instancing altogether. The z bias scales with thickness,
    /// fixed at 10 in extended hit-test mode, and is removed again after the points are instanced.
    /// </summary>
    public void InstancePoints(List<MaterialInstancedRenderer<Vector4>.MaterialT> points, List<PerMaterial> materials)
    {
        if (!IsEditable.Value) return;
        lock (_lock)
        {
            // 200 spheres are quite enough for meaningful interaction
            if (_points.Count >= 200) return;

            var thickness = Thickness.Value;
            if (Target.ExtHitTestMode)
                thickness = 10;

            Target.GlobalZBias += -0.0001f * thickness;
            foreach (var p in _points)
            {
                p.PostWorld = VisibleWorld;
                p.InstancePoints(points, materials);
            }
            Target.GlobalZBias -= -0.0001f * thickness;
        }
    }

    /// <summary>
    /// Draws the line after the points have been instanced, but only while the curve is visible.
    /// </summary>
    internal void InstancePointsAfter()
    {
        if (IsVisible)
        {
            RenderPossiblyTransparentParts();
        }
    }

    /// <summary>
    /// The color is forwarded to every point so the points match the line; SetupPointAsync and
    /// ContinuePointInitializationAsync apply it to new points.
    /// </summary>
    public override Color3? ForcedDiffuseColor
    {
        get => base.ForcedDiffuseColor;
        set
        {
            base.ForcedDiffuseColor = value;
            PointRenderer[] subs;
            lock (_lock)
                subs = _points.ToArray();
            foreach (var p in subs)
                p.ForcedDiffuseColor = value;
        }
    }

    #endregion

    #region XML Serialization
    /// <summary>
    /// Element names shared by GenerateXML, ParseXMLAsync and ValidateXML.
    /// </summary>
    public const string XMLTitle = "Curve";
    public const string NameElem = "Name";
    public const string ClosedElem = "Closed";
    #endregion


    #region Info
    public readonly AsyncProperty<string> Info;
    #endregion
    MaterialSpheresRenderer _pointsInstanceRenderer;



}
