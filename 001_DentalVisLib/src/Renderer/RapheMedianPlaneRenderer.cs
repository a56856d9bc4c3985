/*
 * Draws a plane through a jaw scan as a thin cylinder and lets the user turn it about a vertical
 * axis through a front landmark by dragging an attached rotation arrow. Loading reads the front,
 * left and right landmarks for the current raphe object and takes a stored plane or builds one. It
 * then places the geometry where a ray from the scan's box centre meets the plane and records a
 * signed offset range between the left and right points. A drag builds a temporary partial
 * rotation, clamped to that range; release folds it into the committed rotation and writes the
 * transformed plane back through Tools. Changes are broadcast through the shared static
 * ChangedAsync event.
 */
using Dental.Utils.Core.Async;
using Dental.VisLib.Messages;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Mathematics;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Windows.Foundation;
using Colors = Vortice.Mathematics.Colors;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLib.Renderer;
public class RapheMedianPlaneRenderer : DentalObjectRenderer
{
    /// <summary>
    /// Static, so every instance publishes to the same handler; subscribers tell senders apart by
    /// the renderer and object carried in each message.
    /// </summary>
    public static readonly AsyncEventHandler<RapheMedianPlaneMessage> ChangedAsync = new AsyncEventHandler<RapheMedianPlaneMessage>();
    /// <summary>
    /// Signed distance from the left/right midpoint to where the right-to-left line crosses the
    /// plane, positive toward the right point. Example: left (10,0,0), right (-10,0,0), crossing at
    /// (4,0,0) gives -4.
    /// </summary>
    private float _actualCenterPlane;
    private Vector3 _centerCircle;
    private Vector3 _centerPosition;
    private Matrix4x4 _initialArrowRotation = Matrix4x4.Identity;
    private RotationArrowRenderer _grabArrow;
    private Vector3 _grabPositon;
    private Vector3 _initialIntersectionPoint;
    private Vector3 _leftPoint;
    private float _maxCenterPlane;
    private float _minCenterPlane;
    private Vector3 _OffsetArrowProjectToCenterPoint = Vector3.Zero;
    /// <summary>
    /// In-progress drag rotation about _rotationPoint; _rotation holds the committed one, and
    /// rendering applies _rotation first, then this.
    /// </summary>
    private Matrix4x4 _partialRotation = Matrix4x4.Identity;
    private Vector3 _startPoint;
    private Plane _plane;
    private QuickBoundingBox _planeBoundingbox;
    private Matrix4x4 _rotation = Matrix4x4.Identity;
    private Vector3 _radiusBoundingBox;
    private Vector3 _rotationPoint = Vector3.Zero;
    private Vector3 _rightPoint;

    public RapheMedianPlaneRenderer(eDentalObject handle, eDentalObject refHandel, D3DApp target) : base(handle, refHandel, target)
    {
        _plane = default;
        _planeBoundingbox = default;
    }

    protected override async Task OnOpacityChangedAsync()
    {
        await base.OnOpacityChangedAsync();
        await SetGrabArrowOpacity();
    }

    protected override async Task OnCanGrabChangedAsync()
    {
        await base.OnCanGrabChangedAsync();
        await SetGrabArrowOpacity();
    }

    /// <summary>
    /// The arrow's style follows CanGrab; before the arrow exists this completes immediately.
    /// </summary>
    private Task SetGrabArrowOpacity()
        => _grabArrow?.RefreshToStyle(new Style(CanGrab)) ?? Task.CompletedTask;


    protected override void DoRenderOpaqueParts()
    {
        _grabArrow?.RenderComplete();
    }

    protected override void DoRenderPossiblyTransparentParts()
    {
        lock (GPULock)
        {
            if (VertexBuffer == null || IndexBuffer == null)
                return;
        }

        // Combines the committed and in-progress rotations on every draw, so a drag shows live
        // without touching World.
        PostWorld = _rotation * _partialRotation; ;
        SetMatrixConversion(0);
        DrawBuffers();
    }

    public override async Task<string> LoadObjectAsync()
    {
        // Without a mesh renderer for the reference object nothing is reset or rebuilt; an empty
        // string is returned either way.
        if (Target.GetRenderer<DentalMeshRenderer>(ReferenceDentalObject) is not { } refObj)
            return string.Empty;

        // Reset so a reload starts from the unrotated plane rather than stacking on an earlier
        // drag.
        _rotation = Matrix4x4.Identity;
        _partialRotation = Matrix4x4.Identity;
        _initialArrowRotation = Matrix4x4.Identity;

        await CalculatePositionAsync(refObj);
        GenerateGeometry();
        await RefreshToStyle();

        return string.Empty;
    }

    private async Task CalculatePositionAsync(DentalMeshRenderer refObj)
    {
        eDentalObject front = GetCurrentFrontPoint();
        eDentalObject left = GetCurrentLeftPoint();
        eDentalObject right = GetCurrentRightPoint();
        if (front.IsNull() || left.IsNull() || right.IsNull())
            return;

        Vector3[] points = await Tools.GetPoints([front, left, right]);
        // A null point array leaves all three landmarks at the origin.
        _rotationPoint = points?[0] ?? Vector3.Zero;
        _leftPoint = points?[1] ?? Vector3.Zero;
        _rightPoint = points?[2] ?? Vector3.Zero;
        // Midpoint of the left and right landmarks, e.g. left (10,2,0) and right (-10,2,0) give
        // (0,2,0).
        _centerPosition = ((_leftPoint - _rightPoint) / 2) + _rightPoint;

        // Fallback plane: vertical and containing the front point, with a normal perpendicular to
        // the front-to-midpoint line. Example: front (0,30,0), midpoint (0,2,0) give direction
        // (0,-1,0), normal Z×dir = (1,0,0), d = 0, so the plane is x = 0.
        Vector3 Up = new(0, 0, 1);
        Vector3 Direction = (_centerPosition - _rotationPoint).PatchedNormalize();
        Vector3 Normal = Up.PatchedCross(Direction).PatchedNormalize();
        var d = Vector3.Dot(Normal, _rotationPoint);

        // A plane already stored for the current object takes precedence over the one derived
        // above.
        Plane? refPlane = await Tools.GetPlane(CurrentDentalObject);
        if (refPlane != null)
        {
            _plane = refPlane.Value;
        }
        else
        {
            // D is -d so that Normal·p + D is zero at the front point.
            _plane = new(Normal, -d);
        }

        Vector3 Center = refObj.OrientedBoundingBox.Center;

        Vector3 Right = Vector3.UnitY;
        Ray ray = new(Center, Right);
        // Casts from the scan's centre along +Y to find where the plane crosses. If that misses,
        // the ray is flipped to -Y for the orientation below and the crossing is taken from that
        // direction.
        if (!ray.Intersects(_plane, ref _centerCircle))
        {
            Right = -Vector3.UnitY;
            ray = new(Center, Right);
            ray.Intersects(_plane, ref _centerCircle);
        }

        // Rotation taking the ray's ±Y direction onto the plane normal, followed by a move to the
        // crossing point.
        World = RotateFromTo(ray.Direction, _plane.Normal) * Matrix4x4.CreateTranslation(_centerCircle);

        QuickBoundingBox radiusBoundingBox = refObj.OrientedBoundingBox;
        // A third of the reference box extent per axis; X sizes the cylinder and the vector's
        // length places the arrow.
        _radiusBoundingBox = (radiusBoundingBox.Max - radiusBoundingBox.Min) / 3;

        Vector3 RayDirection = (_leftPoint - _rightPoint).PatchedNormalize();

        Ray planeRayLeftPoint = new(_rightPoint, RayDirection);
        // Crossing of the right-to-left landmark line with the plane, found whether it lies ahead
        // of or behind the right point; drags and CalculateRotationAsync measure their angles from
        // it.
        _initialIntersectionPoint = planeRayLeftPoint.IntersectsOnAnySide(_plane);

        // The arrow sits beyond that crossing, away from the front point, at the box-third length
        // minus 14; with a length of 50 it lands 36 units out.
        Vector3 Offset = (_initialIntersectionPoint - _rotationPoint).PatchedNormalize() * (_radiusBoundingBox.Length() - 14);
        _grabPositon = _initialIntersectionPoint + Offset;

        _grabArrow = await InitRendererAsync(new RotationArrowRenderer(Target, false));
        // Called again now that the arrow exists, so it picks up the current opacity and grab
        // style.
        await OnOpacityChangedAsync();
        Link(this, _grabArrow);
        _initialArrowRotation = RotateFromTo(Vector3.UnitY, Normal)
                                    * RotateFromTo(ray.Direction, _plane.Normal);

        _grabArrow!.World = _initialArrowRotation * Matrix4x4.CreateTranslation(_grabPositon);

        // The range is ± half the left/right distance, e.g. landmarks 20 apart give -10 to 10.
        _minCenterPlane = ((_leftPoint - _rightPoint) / 2).Length() * -1;
        _maxCenterPlane = ((_leftPoint - _rightPoint) / 2).Length();

        Vector3 v1 = (_initialIntersectionPoint - _centerPosition);
        var centerPlaneToIntersection = v1.Length();
        v1 = v1.PatchedNormalize();
        Vector3 v2 = (_leftPoint - _rightPoint).PatchedNormalize();
        // Flips the sign when the crossing lies on the left side of the midpoint, matching the
        // convention of _actualCenterPlane.
        if (Vector3.Dot(v1, v2) > 0)
            centerPlaneToIntersection = centerPlaneToIntersection * -1;

        _actualCenterPlane = centerPlaneToIntersection;

        await RaiseChangedAsync();
    }

    private eDentalObject GetCurrentRightPoint()
    {
        // Only the two raphe objects map to landmarks; any other object yields Invalid.
        if (CurrentDentalObject == eDentalObject.MaxilliaryRaphe)
            return eDentalObject.MaxilliaryRaphe_MedianRightPoint;
        if (CurrentDentalObject == eDentalObject.MandibularRaphe)
            return eDentalObject.MandibularRaphe_MedianRightPoint;

        return eDentalObject.Invalid;
    }

    private eDentalObject GetCurrentLeftPoint()
    {
        if (CurrentDentalObject == eDentalObject.MaxilliaryRaphe)
            return eDentalObject.MaxilliaryRaphe_MedianLeftPoint;
        if (CurrentDentalObject == eDentalObject.MandibularRaphe)
            return eDentalObject.MandibularRaphe_MedianLeftPoint;

        return eDentalObject.Invalid;
    }


    private eDentalObject GetCurrentFrontPoint()
    {
        if (CurrentDentalObject == eDentalObject.MaxilliaryRaphe)
            return eDentalObject.MaxilliaryRaphe_MedianFrontPoint;
        if (CurrentDentalObject == eDentalObject.MandibularRaphe)
            return eDentalObject.MandibularRaphe_MedianFrontPoint;
        return eDentalObject.Invalid;
    }

    protected override void GenerateGeometry()
    {
        const float radius = 0.1f;

        // Thin black cylinder sized from the box-third X extent; its vertices are reused by Pick.
        GeometricPrimitives.GenerateCylinder(out Vertices, out Indices, radius, _radiusBoundingBox.X + 20, Colors.Black, 100, true);

        List<Vector3> positions = [];
        foreach (var item in Vertices)
        {
            positions.Add(item.Position);
        }

        // Object-space box used by Pick as a cheap reject before the per-triangle test.
        _planeBoundingbox = new QuickBoundingBox(positions);

        base.GenerateGeometry();
    }

    #region Events

    public override HitTestResult HitTest()
    {
        // A missing or hidden arrow makes the whole renderer unhittable, even when the plane
        // itself is visible.
        if (_grabArrow is not { IsVisible: true })
            return null;

        var ht = _grabArrow.HitTest();

        if (ht != null)
        {
            // Arrow hits are re-expressed in this renderer's space so drag code reads them like
            // its own hits.
            ht.ProjectTo(this);
            return ht;
        }

        if (!IsVisible)
            return null;

        ht = base.HitTest();
        if (ht != null)
        {
            // Plane hits are tagged so callers can tell them from arrow hits, which keep the
            // arrow's medium.
            ht.HitMedium = EHitMedium.RapheMedianPlane;
        }

        return ht;
    }


    public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
        // Pushed before the drag; each move later calls PeekModifyWorldM with the partial
        // rotation.
        _grabArrow?.PushWorldM();

        _startPoint = Vector3.Zero;
        _OffsetArrowProjectToCenterPoint = Vector3.Zero;

        var hitTest = HitTest();

        if (hitTest != null)
        {
            _startPoint = hitTest.PointObjectSpace;
            if (hitTest.CenterObject != Vector3.Zero)
                _OffsetArrowProjectToCenterPoint = hitTest.CenterObject - hitTest.PointObjectSpace;
        }

        return await base.MouseGrabStartAsync(source);
    }

    public override async Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
        // Work happens only when LastOne is set; other moves return true with nothing changed.
        if (source.LastOne)
        {
            // Rotation about Z that carries the start point toward the mouse ray's hit on the
            // horizontal plane through it. The translations make it pivot at the front point
            // rather than the origin.
            CaclulatePartialRoation(Vector3.UnitZ, _rotationPoint, _startPoint, null, source.ClickPointRendering, out var rotation);
            rotation = Matrix4x4.CreateTranslation(-_rotationPoint) * rotation * Matrix4x4.CreateTranslation(_rotationPoint);
            // Uses only the grab, not the mouse, so a grab whose centre lies more than a quarter
            // turn from the midpoint direction turns every move into a no-op.
            double angle = CaclulatePartialRoation(Vector3.UnitZ, _rotationPoint, _centerPosition, _startPoint + _OffsetArrowProjectToCenterPoint, null, out var _);

            if (angle >= -MathF.PI / 2 && angle <= MathF.PI / 2)
            {
                Vector3 v1 = (_leftPoint - _rightPoint).PatchedNormalize();
                Ray planeRayLeftPoint = new(_rightPoint, v1);
                Plane partialPlane = Plane.Transform(_plane, _rotation * rotation);
                // Where the landmark line would cross the plane if this candidate rotation were
                // accepted.
                Vector3 mouse = planeRayLeftPoint.IntersectsOnAnySide(partialPlane);

                // Checks that the line actually meets the finite cylinder under the candidate
                // transform, trying the reverse direction when the forward one misses.
                Pick(planeRayLeftPoint, World * _rotation * rotation, out var pick);

                if (pick == Vector3.Zero)
                {
                    var reverseRay = new Ray(_rightPoint, -v1);
                    Pick(reverseRay, World * _rotation * rotation, out pick);
                }

                var intersect = pick != Vector3.Zero;

                v1 = (mouse - _centerPosition);
                var centerPlaneToIntersection = v1.Length();
                v1 = v1.PatchedNormalize();
                Vector3 v2 = (_leftPoint - _rightPoint).PatchedNormalize();
                if (Vector3.Dot(v1, v2) > 0)
                    centerPlaneToIntersection = centerPlaneToIntersection * -1;

                // An in-range value is accepted only with a geometry hit. An in-range value
                // without a hit changes nothing, and the previous partial rotation stays.
                if (intersect && centerPlaneToIntersection >= _minCenterPlane && centerPlaneToIntersection <= _maxCenterPlane)
                {
                    _partialRotation = rotation;
                    _actualCenterPlane = centerPlaneToIntersection;
                }
                else if (centerPlaneToIntersection < _minCenterPlane)
                {
                    // Below the range the plane is snapped by rotating the grabbed centre onto the
                    // left point; e.g. with range -10 to 10, -12 becomes -10.
                    CaclulatePartialRoation(Vector3.UnitZ, _rotationPoint, _startPoint + _OffsetArrowProjectToCenterPoint, _leftPoint, null, out var rot);
                    rot = Matrix4x4.CreateTranslation(-_rotationPoint) * rot * Matrix4x4.CreateTranslation(_rotationPoint);
                    _partialRotation = rot;
                    _actualCenterPlane = _minCenterPlane;
                }
                else if (centerPlaneToIntersection > _maxCenterPlane)
                {
                    CaclulatePartialRoation(Vector3.UnitZ, _rotationPoint, _startPoint + _OffsetArrowProjectToCenterPoint, _rightPoint, null, out var rot);
                    rot = Matrix4x4.CreateTranslation(-_rotationPoint) * rot * Matrix4x4.CreateTranslation(_rotationPoint);
                    _partialRotation = rot;
                    _actualCenterPlane = _maxCenterPlane;
                }

                _grabArrow?.PeekModifyWorldM((m) => m * _partialRotation);

                await RaiseChangedAsync(RapheMedianPlaneMessage.EAction.Moving);
            }
        }

        return true;
    }

    /// <summary>
    /// Moves the ray into object space with the inverse of world, rejects it early against the
    /// cylinder box, then tests every triangle. Hits are transformed back to world space;
    /// Vector3.Zero doubles as the "no hit" result.
    /// </summary>
    private void Pick(Ray pickRay, Matrix4x4 world, out Vector3 pickPoint)
    {
        Matrix4x4 invWorld = world.InvertM();

        const float thresholdDistance = float.MaxValue;

        Vector3 pickCenter = Vector3.Transform(pickRay.Position, invWorld);
        Vector3 pickDirection = Vector3.TransformNormal(pickRay.Direction, invWorld).PatchedNormalize();

        pickRay = new Ray(pickCenter, pickDirection);

        pickPoint = Vector3.Zero;


        if (!pickRay.Intersects(new Vortice.Mathematics.BoundingBox(_planeBoundingbox.Min, _planeBoundingbox.Max), out var distance))
            return;

        distance = thresholdDistance;
        if (Indices != null && Vertices != null)
        {
            for (int i = 0; i < Indices.Length / 3; i++)
            {
                Vector3 position1 = Vertices[Indices[(i * 3)]].Position;
                Vector3 position2 = Vertices[Indices[(i * 3) + 1]].Position;
                Vector3 position3 = Vertices[Indices[(i * 3) + 2]].Position;

                if (pickRay.Intersects(position1, position2, position3, out Vector3 hitPoint))
                {
                    float dist = Vector3.Dot(hitPoint - pickRay.Position, pickRay.Direction);
                    if (dist < distance || dist < 0)
                    {
                        distance = dist;
                        Vector3 transformResult = Vector3.Transform(hitPoint, world);
                        pickPoint = transformResult;
                    }
                }
            }
        }
    }

    public override async Task MouseGrabReleasedAsync(InteractionSource source)
    {
        // Folds the drag into the committed rotation and clears it, so the next drag and the
        // stored plane start from the new orientation.
        _rotation *= _partialRotation;
        _partialRotation = Matrix4x4.Identity;

        await SetPlaneToCoreAsync();
        await RaiseChangedAsync(RapheMedianPlaneMessage.EAction.EndMovement);
    }

    internal double CaclulatePartialRoation(Vector3 axis, Vector3 rotationPoint, Vector3 startPoint, Vector3? point, Point? mousePoint, out Matrix4x4 rotationMatrix)
        => CaclulatePartialRoation(axis, rotationPoint, startPoint, point, mousePoint, out rotationMatrix, out _);

    /// <summary>
    /// Builds the plane through startPoint perpendicular to the axis and projects the pivot onto
    /// it. The target comes from the mouse ray's hit, or else from point projected along the axis,
    /// and the signed angle between the pivot-to-start and pivot-to-target directions is returned.
    /// Example: axis Z, pivot origin, start (1,0,0), point (0,1,0) give +π/2. With no target, or a
    /// missed mouse ray, it returns 0 and identity.
    /// </summary>
    internal double CaclulatePartialRoation(Vector3 axis, Vector3 rotationPoint, Vector3 startPoint, Vector3? point, Point? mousePoint, out Matrix4x4 rotationMatrix, out Vector3 mousIntersectionPoint)
    {
        Matrix4x4 partial = Matrix4x4.Identity;
        Vector3 initialIntersectPoint = startPoint;
        Vector3 pointIntersectPoint = Vector3.Zero;
        double partialAngle = 0;

        Vector3 normAxis = axis.IsNormalized()
            ? axis
            : axis.PatchedNormalize();

        Plane planeStart = initialIntersectPoint.ToPlane(normAxis);
        Vector3 centerPositionIntersectPoint = new Ray(rotationPoint, normAxis).IntersectsOnAnySide(planeStart);

        bool intersect = false;

        if (mousePoint.HasValue)
        {
            var rayMouse = GetMouseRay(mousePoint.Value);
            intersect = rayMouse.Intersects(planeStart, ref pointIntersectPoint);
        }
        else if (point != null)
        {
            Vector3 rayPosition = point.Value;
            pointIntersectPoint = new Ray(rayPosition, normAxis).IntersectsOnAnySide(planeStart);
            intersect = true;
        }

        if (intersect)
        {
            var directionStart = (initialIntersectPoint - centerPositionIntersectPoint).PatchedNormalize();
            var directionPoint = (pointIntersectPoint - centerPositionIntersectPoint).PatchedNormalize();
            var rotAxis = directionStart.PatchedCross(directionPoint).PatchedNormalize();
            // The cross product's agreement with the axis gives the turn direction, since acos
            // alone yields only 0 to π.
            var sign = Vector3.Dot(normAxis, rotAxis);
            partialAngle = Math.Acos(Vector3.Dot(directionStart, directionPoint));
            partialAngle *= sign;
            partial = Matrix4x4.CreateFromQuaternion(Quaternion.CreateFromAxisAngle(normAxis, (float)partialAngle));
        }

        rotationMatrix = partial;
        mousIntersectionPoint = pointIntersectPoint;
        return partialAngle;
    }

    #endregion Events

    private async Task SetPlaneToCoreAsync()
    {
        // Only the committed rotation is written; any in-progress partial rotation is excluded.
        // The write is awaited until finished.
        await Tools.SetPlane(CurrentDentalObject, Plane.Transform(_plane, _rotation), true).WaitUntilFinished();
    }

    /// <summary>
    /// Inverse of a drag: from a signed offset it rebuilds _rotation outright, replacing the
    /// committed rotation and leaving _partialRotation as it is. Example: left (10,0,0), right
    /// (-10,0,0) and offset 4 put the target at (-4,0,0). The angle is measured from the initial
    /// crossing to that target around the front point.
    /// </summary>
    public async Task<Matrix4x4> CalculateRotationAsync(float actualCenterPlane, bool writeToCore)
    {
        _actualCenterPlane = actualCenterPlane;
        var direction = (_grabPositon - _rotationPoint).PatchedNormalize();
        var rotAxis = _plane.Normal.PatchedCross(direction);

        var WarpPlaneShift = Vector3.Multiply((_rightPoint - _leftPoint).PatchedNormalize(), _actualCenterPlane);

        var shiftedPoint = _centerPosition;

        if (WarpPlaneShift != Vector3.Zero)
            shiftedPoint += WarpPlaneShift;

        var directionEndPoint = (shiftedPoint - _rotationPoint).PatchedNormalize();
        var directionStart = (_initialIntersectionPoint - _rotationPoint).PatchedNormalize();

        var cosinus = Vector3.Dot(directionEndPoint, directionStart);

        // Float error can push the dot product just past ±1, where Math.Acos returns NaN.
        if (cosinus > 1)
        {
            cosinus = 1;
        }
        else if (cosinus < -1)
        {
            cosinus = -1;
        }

        var rotAngle = Math.Acos(cosinus);

        // A target farther from the right point than the initial crossing turns the other way.
        if ((shiftedPoint - _rightPoint).Length() - (_initialIntersectionPoint - _rightPoint).Length() > 0)
            rotAngle *= -1;

        _rotation = Matrix4x4.CreateTranslation(-_rotationPoint) * Matrix4x4.CreateFromAxisAngle(rotAxis.PatchedNormalize(), (float)rotAngle) * Matrix4x4.CreateTranslation(_rotationPoint);

        // Rebuilt from the initial placement rather than incremented, so repeated calls don't
        // accumulate.
        if (_grabArrow != null)
            _grabArrow.World = _initialArrowRotation
                                * Matrix4x4.CreateTranslation(_grabPositon)
                                * _rotation;

        if (writeToCore)
            await SetPlaneToCoreAsync();

        return _rotation;
    }

    /// <summary>
    /// Sends the current offset and its limits with the action; it defaults to Other.
    /// </summary>
    private Task RaiseChangedAsync(RapheMedianPlaneMessage.EAction action = RapheMedianPlaneMessage.EAction.Other)
        => ChangedAsync.InvokeAsync(new RapheMedianPlaneMessage(this, CurrentDentalObject) { ActualCenterPlane = _actualCenterPlane, MaxCenterPlane = _maxCenterPlane, MinCenterPlane = _minCenterPlane, Action = action });
}
