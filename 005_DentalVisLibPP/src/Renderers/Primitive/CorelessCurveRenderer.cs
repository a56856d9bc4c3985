using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using static Dental.VisLibPP.Interaction.OnToothObject;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// A curve with no coil which is actually a set of points connected by curve fragments.
/// Useless originName, I know.
/// </summary>
public class CorelessCurveRenderer : RendererBase
{
    public const int MaxPoints = 200;

    private int? _addAtIndex;

    private readonly List<Vector3> _interpolationPoints = [];
    private int _selectedIndex = -1;

    private float _thickness = 1f;

    private readonly object _lock = new();

    private readonly List<HashSet<int>> _loops = [];

    private int? _loopID;

    private bool _isClosed;

    private readonly List<PointRenderer> _points = [];

    public CorelessCurveRenderer(D3DApp target) : base(target)
    {
        LineMode = true;
    }

    /// <summary>
    /// Might be optimized to locking only point updates.
    /// </summary>
    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _points.Count;
            }
        }
    }

    public PointRenderer? SelectedPoint { get; private set; }

    /// <summary>
    /// Note that >1px thickness triggers transparent rendering.
    /// </summary>
    public float Thickness
    {
        get => _thickness;
        set
        {
            if (_thickness == value)
                return;

            _thickness = value;
            // Thickness above 1 marks the renderer as transparent, so it is drawn in the
            // transparent pass.
            HasLocalTransparency = _thickness > 1;
            RequestUpdate();
        }
    }

    public int SelectedIndex => _selectedIndex;

    public readonly AsyncEventHandler SelectedIndexChanged = new();

    private Style GrabbableElementStyle => new(IsVisible)
    {
        CanGrab = true
    };

    /// <summary>
    /// A point's public setters were causing links, unlinks and updates as written in
    /// the constructor, even after initialization. This method performs the needed increment.
    /// Use after GRASSHOPPER SetPoints performed.
    /// </summary>
    private async Task ContinuePointInitializationAsync(PointRenderer newP, bool updateCurve = true)
    {
        newP.Initialize();
        Link(this, newP);

        lock (_lock)
        {
            if (_addAtIndex != null)
            {
                _points.Insert(_addAtIndex.Value, newP);
                _addAtIndex = null;
            }
            else
            {
                _points.Add(newP);
            }
        }

        if (updateCurve)
            await UpdateCurveAsync();

        // Subscribed after the first update, so any later move of this point rebuilds the whole
        // curve.
        newP.PositionChangedAsync.Add(UpdateCurveAsync);
    }

    /// <summary>
    /// Hints at change.
    /// </summary>
    private Task UpdateCurveAsync(Tuple<Vector3, Vector3> ptChange) => UpdateCurveAsync();

    /// <summary>
    /// Could be hinted at point, but the order can change, needs whole recalculation anyway.
    /// Locks only local points for the time interpolation collection. Has to be locked, other
    /// thread for sure causes exception.
    /// </summary>
    private Task UpdateCurveAsync()
    {
        lock (_lock)
        {
            // Clears the interpolation list before refilling it; without this each update appends
            // to the old positions and the curve gets its vertices doubled.
            CleanLockedPoints();

            // Vertices follow the order of _points, so inserting at _addAtIndex changes where the
            // line passes.
            _interpolationPoints.AddRange(_points.Select(p => p.SpherePosition));
            var c = new Color(Colors.White);
            var v = _interpolationPoints
                .Select(p => new Vertex(p, c, Vector2.Zero, 0, -1))
                .ToList();
            if (_isClosed && v.Any())
                v.Add(v[0]);
            Vertices = v.ToArray();

            FillBuffers();
        }

        return Task.CompletedTask;
    }

    protected override void DoRenderPossiblyTransparentParts()
    {
        var thickness = Thickness;
        var renderedByShader = PatchMaterialForThickLines(ref thickness);

        SetMatrixConversion(DefaultZBias * thickness, true);

        // The target's ThickLines flag is set only for this draw and restored afterwards.
        var patchF = Target.ThickLines;
        Target.ThickLines = renderedByShader;
        DrawBuffers();
        Target.ThickLines = patchF;
    }

    protected override void DoRenderOpaqueParts()
    {
        lock (_lock)
        {
            // From MaxPoints on, the point handles are no longer drawn, though the line still is.
            if (_points.Count >= MaxPoints)
                return;

            var patchThickness = Thickness;

            // During extended hit testing the bias is taken as if the line were 10 wide.
            if (Target.ExtHitTestMode)
                patchThickness = 10;

            // The depth bias grows with thickness and is undone after the points are drawn, so the
            // points render in front of the line and GlobalZBias returns to its prior value.
            Target.GlobalZBias += DefaultZBias * patchThickness;
            foreach (var p in _points)
            {
                p.PostWorld = World * PostWorld;
                p.RenderComplete();
            }

            Target.GlobalZBias -= DefaultZBias * patchThickness;
        }
    }

    /// <summary>
    /// Material properties related to thickness
    /// get re-calculated while drawing by <see cref="DoRenderPossiblyTransparentParts"/>.
    /// </summary>
    protected override async Task OnOpacityChangedAsync()
    {
        await base.OnOpacityChangedAsync();
        var changingTasks = new List<Task>();

        var visible = IsVisible;
        lock (_lock)
        {
            changingTasks.AddRange(_points.Select(p => p.RefreshToStyle(new Style(visible))));
        }

        await changingTasks.WhenAllNonNull();
    }

    protected override async Task InternalDisposeAsync(bool disposing)
    {
        await DisposeOldPointsAsync();

        await base.InternalDisposeAsync(disposing);
    }

    private async Task DisposeOldPointsAsync()
    {
        // Cleared before disposing so an insert position from an earlier hit cannot apply to the
        // new point set.
        _addAtIndex = null;

        PointRenderer[] oldPoints;
        lock (_lock)
        {
            oldPoints = _points.ToArray();
            _points.Clear();
        }

        foreach (var p in oldPoints)
        {
            // Unsubscribed before disposal so a moving point no longer rebuilds this curve.
            p.PositionChangedAsync.Remove(UpdateCurveAsync);
            await p.DisposeAsync();
        }
    }

    /// <summary>
    /// Clean the data structures before refreshing curve data.
    /// Has to be called from at least <see cref="SetPointsAsync(IEnumerable{System.Numerics.Vector3},bool)"/>,
    /// other variants handle themselves b/c of higher interaction with the points.
    /// There was a bug of interpolation points getting doubled.
    /// </summary>
    private void CleanLockedPoints()
    {
        _selectedIndex = -1;
        _loops.Clear();
        _loopID = null;
        _interpolationPoints.Clear();
    }

    public async Task SetPointsAsync(IEnumerable<Vector3> points, bool isClosed = false)
    {
        await DisposeOldPointsAsync();
        _isClosed = isClosed;

        lock (_lock)
        {
            // A curve that cannot be grabbed is drawn straight from the given positions, and no
            // point renderers are made.
            if (!CanGrab)
            {
                CleanLockedPoints();
                
                _interpolationPoints.AddRange(points);
                var c = new Color(Colors.White);
                var v = _interpolationPoints
                    .Select(v => new Vertex(v, c, Vector2.Zero, 0, -1))
                    .ToList();
                // Repeating the first vertex draws the closing segment; an empty list is left as
                // it is.
                if (isClosed && v.Any())
                    v.Add(v[0]);
                Vertices = v.ToArray();

                FillBuffers();

                return;
            }
        }

        // Points are added with updateCurve false so the vertex buffer is rebuilt once after the
        // loop rather than once per point.
        if (points != null)
            foreach (var p in points)
            {
                var newP = new PointRenderer(this, p, Target)
                {
                    CurrentToolObject = eToolObject.NegativeCurveCutter,
                    TooltipVisible = false
                };

                await newP.RefreshToStyle(GrabbableElementStyle);
                await ContinuePointInitializationAsync(newP, false);
            }

        await UpdateCurveAsync();
    }

    /// <summary>
    /// Somewhere around 400 is a fullscreen parabola, damn.
    /// 200 is very handable, pretty transparent. Can be expected.
    /// Should work for all-patches call.
    /// </summary>
    public async Task SetPointsAsync(IEnumerable<Vector3> points, int[][] indices)
    {
        if (indices != null)
        {
            // ReSharper disable once UseObjectOrCollectionInitializer
            var s = new Style
            {
                Opacity = null,
                CanGrab = false
            };

            // There is a possibility this can get called multiple times. It can then receive
            // some styles, go through GRASSHOPPER and mess through it b/c the old renderer isn't updated.
            await RefreshToStyle(s);
            await DisposeOldPointsAsync();
            
            lock (_lock)
            {
                CleanLockedPoints();
                _interpolationPoints.AddRange(points);

                var inds = new List<int>();

                foreach (var loop in indices)
                {
                    var lh = new HashSet<int>();
                    // A loop of one index adds a single entry, leaving the pair list odd in
                    // length.
                    for (var i = 0; i < loop.Length; i++)
                    {
                        var ind = loop[i];
                        inds.Add(ind);
                        // Inner indices are written twice so the list forms line segments
                        // (a,b),(b,c),(c,d). Example: a loop {4,5,6,7} gives 4,5,5,6,6,7, three
                        // segments.
                        if (i > 0 && i < loop.Length - 1)
                            inds.Add(ind);
                        lh.Add(ind);
                    }

                    _loops.Add(lh);
                }

                var c = new Color(Colors.White);
                Vertices = _interpolationPoints.Select(p => new Vertex(p, c, Vector2.Zero, 0, -1)).ToArray();
                Indices = inds.ToArray();
                FillBuffers();
            }
        }
    }

    public override HitTestResult? HitTest()
    {
        lock (_lock)
        {
            if (!CanGrab)
                return base.HitTest();

            // Point handles are tested first; a hit on a handle wins over a hit on the line and
            // never sets _addAtIndex.
            SelectedPoint = null;
            foreach (var p in _points)
            {
                var ht = p.GetFirstHit();
                if (ht == null)
                    continue;

                SelectedPoint = p;

                // "New point cut here" is weird.
                ht.HitMedium = EHitMedium.Point3D;

                ht.ProjectTo(this);
                return ht;
            }

            var hT = base.HitTest();
            if (hT == null || !CanGrab)
                return hT;

            TooltipVisible = false;
            // In curve-removal mode a line hit is reported as interaction with the model, not with
            // the curve.
            hT.HitMedium = Target.EditingModeKind.Value == EKind.RemoveCurves
                ? EHitMedium.Nothing
                : EHitMedium.Line3D;

            var ind = hT.PrimitiveID;
            // With an index list built as segment pairs, primitive ind starts at Indices[ind * 2],
            // which is the vertex index the loops store; with no index list the primitive number
            // is used as is.
            var ownerInd = Indices?[ind * 2] ?? ind;
            var realInd = 0;
            // This means that the point will be cut off AFTER the hit point, so the list for the coiless is:
            // 012--> 01.1222345
            for (var i = 0; i <= ownerInd; i++)
            {
                // Advances past every grab point whose position equals interpolation point i, for
                // each i up to the hit segment's first index; realInd ends as the insert position
                // just after those points. Example: ownerInd 1 with points at 0,1,2 gives realInd
                // 2, so the new point goes between points 1 and 2.
                while (realInd < _points.Count && _points[realInd].SpherePosition == _interpolationPoints[i])
                    realInd++;
            }

            // Consumed by the next point created through ContinuePointInitializationAsync, which
            // inserts there instead of appending and then clears it.
            _addAtIndex = realInd;
            return hT;
        }
    }

    /// <summary>
    /// Loss of hover.
    /// </summary>
    private void HideSelectedLoop()
    {
        _selectedIndex = -1;
        if (_loopID == null)
            return;

        foreach (var i in _loops[_loopID.Value])
        {
            // Vertices are structs, so each is copied, changed and written back; Value -1 is the
            // normal state set when vertices are built.
            var v = Vertices[i];
            v.Value = -1;
            Vertices[i] = v;
        }

        _loopID = null;
        UpdateVertexBufferShallow();
    }

    /// <summary>
    /// Caller is responsible for refreshing colors etc.
    /// </summary>
    private void ShowSelectedLoop()
    {
        if (_loopID == null)
            return;

        foreach (var i in _loops[_loopID.Value])
        {
            var v = Vertices[i];
            // Value +100 marks the vertices of the hovered loop; the buffer is sent again so the
            // change shows.
            v.Value = +100f;
            Vertices[i] = v;
        }

        UpdateVertexBufferShallow();
    }

    public HashSet<int>? GetSelectedLoop()
    {
        if (_loopID == null)
            return null;
        return _loops[_loopID.Value];
    }

    public override Task MouseMoveAsync(InteractionSource source)
    {
        if (CanGrab)
            return Task.CompletedTask;

        var hT = source.HitTestResult;

        int? newLoop = null;

        var ind = hT.PrimitiveID;
        var ownerInd = Indices?[ind * 2] ?? ind;
        // If an index is in several loops, the last matching loop wins.
        for (var i = 0; i < _loops.Count; i++)
        {
            var loop = _loops[i];
            if (loop.Contains(ownerInd))
                newLoop = i;
        }

        // The old loop's highlight is cleared only when hover moves to another loop or off all
        // loops.
        if (newLoop != _loopID)
        {
            HideSelectedLoop();
        }

        _loopID = newLoop;
        ShowSelectedLoop();

        // The selected index is the hit vertex, not the loop number, and is -1 when no loop is
        // hovered.
        _selectedIndex = _loopID != null ? ownerInd : -1;

        // SelectedIndexChanged fires only for the last interaction source.
        if (!source.LastOne)
            return Task.CompletedTask;

        return SelectedIndexChanged.InvokeAsync();
    }

    public override Task MouseHideAsync()
    {
        if (!CanGrab)
            HideSelectedLoop();

        return Task.CompletedTask;
    }

    public IEnumerable<Vector3> GetOriginalPoints()
    {
        lock (_lock)
        {
            // The positions are copied while the lock is held.
            return _points.Select(p => p.SpherePosition).ToList();
        }
    }

    public override bool SupportSSAO(bool opaqueMode)
    {
        return opaqueMode;
    }
}
