/*
 * Draws a correction-area plane that the user turns about the Z axis by dragging one of two sphere
 * grab points, refusing turns that break limits set by neighbouring planes. LoadObjectAsync resets
 * the rotation state, creates both point renderers, loads the pivot from the core and places the
 * points. During a drag, MouseGrabStartAsync saves the point matrices and picks a point,
 * MouseGrabMoveAsync previews a partial rotation only when CheckConditions accepts it, and
 * MouseGrabReleasedAsync either restores the saved matrices or folds the rotation into _rotation
 * and _plane. Each release then sends the plane to the core and raises ChangedAsync.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;
using Windows.Foundation;

namespace Dental.VisLib.Renderer
{
    public class CorrectionAreaPlaneRenderer : RectanglePlaneRenderer
    {
        /// <summary>
        /// Static, so it is shared by every instance; it fires with the current dental object after
        /// each grab release, whether the turn was kept or reverted.
        /// </summary>
        public static readonly AsyncEventHandler<eDentalObject> ChangedAsync = new AsyncEventHandler<eDentalObject>();

        /// <summary>
        /// Committed rotation, accumulated over releases; reset to identity on each reload.
        /// </summary>
        private Matrix4x4 _rotation = Matrix4x4.Identity;
        private readonly Vector3 _rotationAxis = Vector3.UnitZ;
        /// <summary>
        /// Single-point pivot, loaded from the core; it keeps its earlier value (zero at first)
        /// when no point is returned.
        /// </summary>
        private Vector3 _rotationPoint;

        /// <summary>
        /// Rotation of the drag in progress; combined with _rotation for rendering and reset to
        /// identity on release.
        /// </summary>
        private Matrix4x4 _partialRotation = Matrix4x4.Identity;
        private Vector3 _startPoint;

        /// <summary>
        /// Set at grab start to the point farther from the click; BasePoint and RotationPoint read
        /// it in two-point mode.
        /// </summary>
        private RendererBase _grabbedRenderer;
        private DentalPointRenderer _grabObjRenderer1;
        private DentalPointRenderer _grabObjRenderer2;

        private bool _twoPointMode;

        /// <summary>
        /// Static, so a check on any plane removes the popup shown by another.
        /// </summary>
        private static int _popupID;

        public CorrectionAreaPlaneRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target)
            : base(handle, refHandle, target, EOrientation.Vertical)
        {
        }

        /// <summary>
        /// If both path flags are set, PARTIALUPPER wins because it is tested last; both points are
        /// linked to this renderer as children.
        /// </summary>
        private async Task CreateRenderersAsync()
        {
            var toolToSet = eToolObject.PLANE;

            if (CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_LOWER_PATH))
                toolToSet = eToolObject.PARTIALLOWER;
            if (CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_UPPER_PATH))
                toolToSet = eToolObject.PARTIALUPPER;

            var render = new DentalPointRenderer(eDentalObject.VALUE_NOTOBJECT, ReferenceDentalObject, Target, SphereRenderer.EType.Normal)
            {
                CurrentToolObject = toolToSet
            };
            _grabObjRenderer1 = await InitRendererAsync(render);
            await _grabObjRenderer1.RefreshToStyle(Style.GrabbableVisible, false);
            Link(this, render);

            var render2 = new DentalPointRenderer(eDentalObject.VALUE_NOTOBJECT, ReferenceDentalObject, Target, SphereRenderer.EType.Normal)
            {
                CurrentToolObject = toolToSet
            };
            _grabObjRenderer2 = await InitRendererAsync(render2);
            // The second point's style follows the current mode, so it stays hidden and
            // ungrabbable in single-point mode.
            await _grabObjRenderer2.RefreshToStyle(GetStyleFor2ndPoint, false);
            Link(this, render2);
        }

        /// <summary>
        /// Built anew on each read so it reflects _twoPointMode at that moment.
        /// </summary>
        private Style GetStyleFor2ndPoint => new Style(_twoPointMode)
        {
            CanGrab = _twoPointMode
        };

        /// <summary>
        /// Places the points at +width and -width on local X before applying WorldM, e.g. an X
        /// extent of 5 puts them at x=5 and x=-5 at opposite ends of the plane.
        /// </summary>
        private void CalculatePointPositions()
        {
            var width = CurrentOrientedBoundingBox.Extent.X;
            var xAxis = Vector3.UnitX;

            _grabObjRenderer1.WorldM = Matrix4x4.CreateTranslation(xAxis * width) * WorldM;
            _grabObjRenderer2.WorldM = Matrix4x4.CreateTranslation(xAxis * -width) * WorldM;
        }

        private async Task LoadRotationPointAsync()
        {
            var cov = eDentalObject.VALUE_NOTOBJECT;
            // Matches exact values, not flags; any other object leaves cov as VALUE_NOTOBJECT.
            switch (CurrentDentalObject)
            {
                case eDentalObject.PARTIAL_DISTO:
                case eDentalObject.PARTIAL_LINGUO:
                case eDentalObject.PARTIAL_MESIO:
                    cov = eDentalObject.ELEMENT_DISTO;
                    break;
                case eDentalObject.PARTIAL_TOP:
                case eDentalObject.PARTIAL_APICAL:
                case eDentalObject.PARTIAL_GINGIVA:
                    cov = eDentalObject.ELEMENT_VESTIBULO;
                    break;
                case eDentalObject.PARTIAL_UPPER_ANTERIOR:
                case eDentalObject.PARTIAL_UPPER_LATERAL_LEFT:
                case eDentalObject.PARTIAL_UPPER_LATERAL_RIGHT:
                    cov = eDentalObject.ELEMENT_LINGUO2;
                    break;
                case eDentalObject.PARTIAL_LOWER_ANTERIOR:
                case eDentalObject.PARTIAL_LOWER_LATERAL_LEFT:
                case eDentalObject.PARTIAL_LOWER_LATERAL_RIGHT:
                    cov = eDentalObject.ELEMENT_LINGUO1;
                    break;
            }

            var rot = await Tools.GetPoint(cov);
            if (rot != null) _rotationPoint = rot.Value;
        }

        private async Task SetPlaneToCoreAsync()
        {
            await Tools.SetPlane(CurrentDentalObject, ExtPlane, true).WaitUntilFinished();
        }

        public Vector3 BasePoint
        {
            get
            {
                // In single-point mode point 1 is the base; in two-point mode the base is the
                // point not held in _grabbedRenderer.
                if (!_twoPointMode)
                    return _grabObjRenderer1.WorldM.Translation;
                return _grabbedRenderer != _grabObjRenderer1
                    ? _grabObjRenderer1.WorldM.Translation
                    : _grabObjRenderer2.WorldM.Translation;
            }
        }

        public Vector3 RotationPoint
        {
            get
            {
                // In two-point mode the pivot is the point held in _grabbedRenderer, so the plane
                // turns about the point farther from the click.
                if (!_twoPointMode)
                    return _rotationPoint;
                return _grabbedRenderer != _grabObjRenderer1
                    ? _grabObjRenderer2.WorldM.Translation
                    : _grabObjRenderer1.WorldM.Translation;
            }
        }

        public bool TwoPointMode => _twoPointMode;

        public async Task SetTwoPointModeAsync(bool value)
        {
            _twoPointMode = value;
            // Positions are recomputed before restyling so the second point is placed correctly
            // once it becomes visible.
            CalculatePosition();
            await _grabObjRenderer2.RefreshToStyle(GetStyleFor2ndPoint, false);
        }

        /// <summary>
        /// GERBER_IN_OUT planes accept the non-negative side, others the non-positive side; a point
        /// lying on the plane passes either way.
        /// </summary>
        private bool CheckIfPointIsInHalfspace(Plane p, Vector3 pt)
        {
            if (CurrentDentalObject.HasFlag(eDentalObject.GERBER_IN_OUT))
                return Plane.DotCoordinate(p, pt) >= 0;
            return Plane.DotCoordinate(p, pt) <= 0;
        }

        /// <summary>
        /// Gives the halfspace result a point must have for the given limit; this plane's own path
        /// flags take precedence over the limit's, and true is the default.
        /// </summary>
        public bool GetRelationToLimit(eDentalObject limit)
        {
            if (CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_UPPER_PATH))
                return false;
            if (CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_LOWER_PATH))
                return true;
            if (limit.HasFlag(eDentalObject.PARTIAL_UPPER_PATH))
                return true;
            if (limit.HasFlag(eDentalObject.PARTIAL_LOWER_PATH))
                return false;
            return true;
        }

        public bool IsGerber { get; set; }

        /// <summary>
        /// Builds one combined flag value; a plane on a path yields it once, any other plane yields
        /// it with the upper path and, unless IsGerber, also with the lower path.
        /// </summary>
        public IEnumerable<eDentalObject> EnumerateLimits()
        {
            var big = CurrentDentalObject.HasFlag(eDentalObject.GERBER_IN_OUT);
            var low = CurrentDentalObject.HasFlag(eDentalObject.GERBER_OCCLUSION);
            var baseO = (big ? eDentalObject.GERBER_IN_OUT : eDentalObject.PARTIAL_CONTACT_DISTO) |
                    (low ? eDentalObject.GERBER_OCCLUSION : eDentalObject.PARTIAL_CONTACT_MESIO) |
                    eDentalObject.ELEMENT_DISTO_PEEK |
                    eDentalObject.ELEMENT_MESIO_PEEK;
            if (CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_LOWER_PATH))
            {
                yield return baseO;
            } else if(CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_UPPER_PATH))
            {
                yield return baseO;
            }
            else
            {
                yield return baseO | eDentalObject.PARTIAL_UPPER_PATH;
                if (!IsGerber)
                    yield return baseO | eDentalObject.PARTIAL_LOWER_PATH;
            }
                
        }

        public IEnumerable<eDentalObject> EnumerateAngleConstraints()
        {
            return EnumerateLimits();
        }

        /// <summary>
        /// Removes the previous popup first; limits whose renderer is not found are skipped, so
        /// with no neighbours the result is true.
        /// </summary>
        private bool CheckConditions(Matrix4x4 partialRot)
        {
            D3DApp.RemovePopup(ref _popupID);
            var result = true;

            foreach (var o in EnumerateLimits())
            {
                var render = Target.GetRenderer<CorrectionAreaPlaneRenderer>(o);
                if (render == null)
                    continue;

                var shouldBeLess = GetRelationToLimit(o);

                // Applies the tentative rotation to the matrices saved at grab start, not to the
                // moved ones, so each move is tested from the start pose.
                var first = (_grabObjRenderer1.PeekWorldM() * partialRot).Translation;
                var second = (_grabObjRenderer2.PeekWorldM() * partialRot).Translation;
                if (_twoPointMode)
                {
                    if (shouldBeLess != CheckIfPointIsInHalfspace(render.ExtPlane, first) ||
                        shouldBeLess != CheckIfPointIsInHalfspace(render.ExtPlane, second))
                        result = false;
                }
                else
                {
                    if (shouldBeLess != CheckIfPointIsInHalfspace(render.ExtPlane, first))
                        result = false;
                }
            }

            if (!result)
            {
                _popupID = D3DApp.AddPopup(Resources.GetString("Message_Plane_BoundByOtherPlanes"), 10000);
                return false;
            }

            foreach (var o in EnumerateAngleConstraints())
            {
                var render = Target.GetRenderer<CorrectionAreaPlaneRenderer>(o);
                if (render == null)
                    continue;

                // Example: normals (1,0,0) and (0.6,0.8,0) give dot 0.6 and acos about 0.93 rad,
                // above pi/4 (45 degrees), so the turn is refused; a NaN angle compares false and
                // is accepted.
                var normal = Plane.Transform(ExtPlane, partialRot).Normal.PatchedNormalize();
                var matching = render.ExtPlane.Normal.PatchedNormalize();

                var angle = Math.Acos(Vector3.Dot(normal, matching));
                if (angle > Math.PI / 4)
                    result = false;
            }

            if (!result)
            {
                _popupID = D3DApp.AddPopup(Resources.GetString("Message_Plane_BoundByAngle"), 10000);
                return false;
            }

            return result;
        }

        public override async Task<string> LoadObjectAsync()
        {
            // Returns an empty message without resetting anything when no update is needed.
            if (!ShouldUpdate())
                return string.Empty;

            _rotation = Matrix4x4.Identity;
            _partialRotation = Matrix4x4.Identity;
            _twoPointMode = false;

            var msg = await base.LoadObjectAsync();

            // Grab points are created and placed only when there is no reference object or its
            // mesh renderer exists.
            if (!ReferenceDentalObject.IsNull() &&
                Target.GetRenderer<DentalMeshRenderer>(ReferenceDentalObject) == null)
                return msg;

            // The point renderers must exist before CalculatePosition, which moves them.
            await CreateRenderersAsync();

            await LoadRotationPointAsync();
            CalculatePosition();

            return msg;
        }

        protected override void CalculatePosition()
        {
            // The base runs first so WorldM and the bounding box are current when the points are
            // placed.
            base.CalculatePosition();
            CalculatePointPositions();
        }

        /// <summary>
        /// Point 1 is tested first, then point 2, then the plane itself; point hits are projected
        /// onto this renderer and every hit is reported as geometry.
        /// </summary>
        public override HitTestResult HitTest()
        {
            if (!IsVisible || !CanGrab)
                return null;

            HitTestResult hit;

            hit = _grabObjRenderer1.HitTest();
            if (hit != null)
            {
                hit.ProjectTo(this);
                hit.HitMedium = EHitMedium.Geometry;
                return hit;
            }

            hit = _grabObjRenderer2.HitTest();
            if (hit != null)
            {
                hit.ProjectTo(this);
                hit.HitMedium = EHitMedium.Geometry;
                return hit;
            }

            hit = base.HitTest();
            if (hit != null) hit.HitMedium = EHitMedium.Geometry;
            return hit;
        }

        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            // Saves both matrices so a refused release can restore them.
            _grabObjRenderer1.PushWorldM();
            _grabObjRenderer2.PushWorldM();

            var r = HitTest();
            // With no hit the start point is the origin, which still decides the grabbed point by
            // distance.
            _startPoint = r?.PointInWorldSpace ?? Vector3.Zero;

            _grabbedRenderer =
                (_startPoint - _grabObjRenderer1.WorldM.Translation).Length() >
                (_startPoint - _grabObjRenderer2.WorldM.Translation).Length()
                    ? _grabObjRenderer1
                    : _grabObjRenderer2;

            return await base.MouseGrabStartAsync(source);
        }

        public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            // Only the last event of a source is handled; earlier ones return at once.
            if (!source.LastOne)
                return Task.FromResult(true);

            // Moves the pivot to the origin, rotates, and moves it back, so the points turn about
            // RotationPoint.
            var part = Matrix4x4.CreateTranslation(-RotationPoint) *
                       CaclulatePartialRoation(_rotationAxis, RotationPoint,
                           _startPoint, source.ClickPointRendering) *
                       Matrix4x4.CreateTranslation(RotationPoint);

            // A refused move keeps the last accepted partial rotation and point positions.
            if (!CheckConditions(part))
                return Task.FromResult(true);

            _partialRotation = part;
            _grabObjRenderer1.PeekModifyWorldM(m => m * part);
            _grabObjRenderer2.PeekModifyWorldM(m => m * part);

            return Task.FromResult(true);
        }

        public override async Task MouseGrabReleasedAsync(InteractionSource source)
        {
            // Checks again, since the last accepted preview may no longer pass once neighbouring
            // planes have changed.
            if (!CheckConditions(_partialRotation))
            {
                _grabObjRenderer1.PopWorldM();
                _grabObjRenderer2.PopWorldM();
            }
            else
            {
                var part = _partialRotation;
                _rotation *= part;
                // Run on the accumulated matrix after each release, so the repeated multiplication
                // stays well formed.
                Dental.VisLibPP.Extensions.Fix(ref _rotation);

                _grabObjRenderer1.PeekModifyWorldM(m => m * part);
                _grabObjRenderer2.PeekModifyWorldM(m => m * part);

                // The stored plane is turned with the points so neighbours test against the
                // committed orientation.
                _plane = Plane.Transform(_plane, part);
            }

            // Reset in both branches so rendering and the next drag start from the committed
            // rotation.
            _partialRotation = Matrix4x4.Identity;
            await SetPlaneToCoreAsync();
            await ChangedAsync.InvokeAsync(CurrentDentalObject);
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            // Committed rotation followed by the drag in progress, so the plane previews the turn
            // before release.
            PostWorld = _rotation * _partialRotation;
            base.DoRenderPossiblyTransparentParts();
        }

        protected override void DoRenderOpaqueParts()
        {
            // Points are drawn only while grabbable; the second only in two-point mode.
            if (!CanGrab)
                return;
            _grabObjRenderer1.RenderComplete();
            if (_twoPointMode)
                _grabObjRenderer2.RenderComplete();
        }

        protected override bool IntersectsPlane(Vector3 centerBoundingBox, Vector3 rayDir, out Ray centerRay, out Vector3 centerCircle)
        {
            // Upper-path planes intersect the ray with _plane directly instead of the base test.
            if (!CurrentDentalObject.HasFlag(eDentalObject.PARTIAL_UPPER_PATH))
                return base.IntersectsPlane(centerBoundingBox, rayDir, out centerRay, out centerCircle);
            centerRay = new Ray(centerBoundingBox, rayDir);
            centerCircle = default;
            return centerRay.Intersects(_plane, ref centerCircle);
        }

        public override Ray GetMouseRay(Point point)
        {
            // The pick ray uses the rotated world-view-projection, so picks follow the plane's
            // committed rotation.
            UpdatePosition();
            return Target.GetPickRay(_rotation * Target.GetWorldViewProjection(Position),
                new Int2((int) point.X, (int) point.Y));
        }

        /// <summary>
        /// Builds a help plane through the start point perpendicular to the axis, projects the
        /// pivot onto it along the axis in either direction to get the circle centre, and hits the
        /// mouse ray on that plane.
        /// </summary>
        internal Matrix4x4 CaclulatePartialRoation(Vector3 axis, Vector3 rotationPoint, Vector3 startPoint, Point point)
        {
            var center = startPoint;
            var rotPoint = Vector3.Zero;
            var circlePt = new Vector3();

            var finalAxis = axis.IsNormalized()
                ? axis
                : axis.PatchedNormalize();

            var helpPlane = center.ToPlane(finalAxis);
            // If the ray along the axis misses, the opposite direction is tried, since the pivot
            // may lie on either side of the help plane.
            if (!new Ray(rotationPoint, finalAxis).Intersects(helpPlane, ref circlePt))
            {
                var negAxis = -finalAxis;
                new Ray(rotationPoint, negAxis).Intersects(helpPlane, ref circlePt);
            }

            if (GetMouseRay(point).Intersects(helpPlane, ref rotPoint))
            {
                var v = (center - circlePt).PatchedNormalize();
                var w = (rotPoint - circlePt).PatchedNormalize();
                var m = (v.PatchedCross(w)).PatchedNormalize();

                // The sign comes from the cross product: with centre at the origin, v=(1,0,0) and
                // w=(0,1,0) give cross (0,0,1), f=1 and +90 degrees about Z; w=(0,-1,0) gives f=-1
                // and -90 degrees.
                var f = Vector3.Dot(finalAxis, m);
                var rotAngle = Math.Acos(Vector3.Dot(v, w));
                rotAngle *= f;
                // Degenerate vectors, such as the mouse hit on the circle centre, give NaN and
                // therefore no rotation.
                if (double.IsNaN(rotAngle) || double.IsInfinity(rotAngle))
                    return Matrix4x4.Identity;
                return Matrix4x4.CreateFromAxisAngle(finalAxis, (float) rotAngle);
            }
            // A mouse ray that misses the help plane gives no rotation.
            return Matrix4x4.Identity;
        }
    }
}
