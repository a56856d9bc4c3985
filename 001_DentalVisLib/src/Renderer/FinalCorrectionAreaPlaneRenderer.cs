/*
 * Builds and draws six rectangle-plane parts that mark the left and right final correction areas
 * between the jaws. LoadObjectAsync disposes the old parts and creates new ones through
 * RendererFactory, then initializes, styles and links them. It then copies rotation points, core
 * correction-area planes and end points from Tools into fields, which CombinePlanesAsync and
 * BiteIsCrossingAsync read afterwards. Every plane is sized by one box built from both jaw meshes.
 * Failures come back as a message string, not as an exception, and the fields must be filled
 * before the border planes are computed.
 */
namespace Dental.VisLib.Renderer {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Numerics;
    using System.Threading.Tasks;
    using VisLib.Core;
    using Utils;
    using Utils.Core;
    using Utils.MVVM.ManagedProperties;
    using VisLibPP;
    using VisLibPP.Application3D;
    using VisLibPP.Core;
    using VisLibPP.DirectX;
    using VisLibPP.DirectX.Controls;
    using VisLibPP.Renderers;

    public class FinalCorrectionAreaPlaneRenderer : DentalObjectRenderer
    {
        /// <summary>
        /// Core planes keyed by their handle, filled by LoadCorrectionAreaAsync during a load and
        /// looked up by CombinePlanesAsync; a missing key makes the combined plane default.
        /// </summary>
        private readonly Dictionary<eDentalObject, Plane> _correctionAreasFromCore;

        /// <summary>
        /// End points are projected onto the center plane in CombinePlanesAsync to get the
        /// horizontal axis for the angle test; they stay Zero when Tools returns no points.
        /// </summary>
        private Vector3 _endPointLeft = Vector3.Zero;

        private Vector3 _endPointRight = Vector3.Zero;

        private RectanglePlaneRenderer _leftCenterPlane;

        private RectanglePlaneRenderer _leftInnerPlane;

        private RectanglePlaneRenderer _leftOuterPlane;

        /// <summary>
        /// Union of the lower and upper jaw boxes, handed to SetBBAsync of every plane part so all
        /// six share one extent.
        /// </summary>
        private QuickBoundingBox _orientedBoundingBox;

        private RectanglePlaneRenderer _rightCenterPlane;

        private RectanglePlaneRenderer _rightInnerPlane;

        private RectanglePlaneRenderer _rightOuterPlane;

        private Vector3 _rotationAxis;

        /// <summary>
        /// Pivot p0 of the combined inner/outer planes on each side; Zero when the rotation points
        /// cannot be fetched.
        /// </summary>
        private Vector3 _rotationPointLeft = Vector3.Zero;

        private Vector3 _rotationPointRight = Vector3.Zero;

        public FinalCorrectionAreaPlaneRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle, refHandle, target)
        {
            this._rotationAxis = Vector3.Zero;
            this._correctionAreasFromCore = new Dictionary<eDentalObject, Plane>();
        }

        /// <summary>
        /// After the base handles opacity, a style built from the current visibility is reapplied
        /// to each part; null parts are skipped by the ?. and WhenAllNonNull.
        /// </summary>
        protected override async Task OnOpacityChangedAsync()
        {
            await base.OnOpacityChangedAsync();

            var visible = base.IsVisible;
            await (from part in this.Parts
                   select part?.RefreshToStyle(new VisLibPP.XMLUtils.Style(visible), false)).WhenAllNonNull();
        }

        /// <summary>
        /// Returns an empty string on success, otherwise the jaw message from
        /// CalcualteOrientatedBoundingBox or the text of a caught exception.
        /// </summary>
        public override async Task<string> LoadObjectAsync()
        {
            var errorMsg = string.Empty;
            try
            {
                // Disposes and nulls the previous parts first, so a repeated load does not keep
                // the old renderers alive.
                await this.CleanupPartsAsync();
                this.CalculateRotationAxis();

                // The as cast leaves the field null when the factory returns a renderer of another
                // type.
                this._rightOuterPlane = await RendererFactory.GetToolRendererForAsync(
                                            Target,
                                            eToolObject.GUM_FINAL_CORRECTION_AREA_OUTER_BORDER_RIGHT_PLANE,
                                            ReferenceDentalObject) as RectanglePlaneRenderer;

                this._rightInnerPlane = await RendererFactory.GetToolRendererForAsync(
                                            Target,
                                            eToolObject.GUM_FINAL_CORRECTION_AREA_INNER_BORDER_RIGHT_PLANE,
                                            ReferenceDentalObject) as RectanglePlaneRenderer;

                this._rightCenterPlane = await RendererFactory.GetToolRendererForAsync(
                                             Target,
                                             eToolObject.GUM_FINAL_CORRECTION_AREA_CENTER_RIGHT_PLANE,
                                             ReferenceDentalObject) as RectanglePlaneRenderer;

                this._leftOuterPlane = await RendererFactory.GetToolRendererForAsync(
                                           Target,
                                           eToolObject.GUM_FINAL_CORRECTION_AREA_OUTER_BORDER_RIGHT_PLANE,
                                           ReferenceDentalObject) as RectanglePlaneRenderer;

                this._leftInnerPlane = await RendererFactory.GetToolRendererForAsync(
                                           Target,
                                           eToolObject.GUM_FINAL_CORRECTION_AREA_INNER_BORDER_RIGHT_PLANE,
                                           ReferenceDentalObject) as RectanglePlaneRenderer;

                this._leftCenterPlane = await RendererFactory.GetToolRendererForAsync(
                                            Target,
                                            eToolObject.GUM_FINAL_CORRECTION_AREA_CENTER_RIGHT_PLANE,
                                            ReferenceDentalObject) as RectanglePlaneRenderer;

                // Only parts that were actually created are initialized.
                foreach (var part in this.Parts.Where(part => part != null))
                {
                    part.Initialize();
                }
                // Styling runs after Initialize so each new part gets the current visibility.
                await OnOpacityChangedAsync();

                foreach (var part in this.Parts)
                {
                    RendererBase.Link(this, part);
                }

                // LoadCorrectionAreaAsync skips keys that already exist, so without this clear a
                // plane from an earlier load would be kept instead of the fresh one.
                this._correctionAreasFromCore.Clear();

                if (errorMsg == string.Empty)
                {
                    // Index 0 is the left point and index 1 the right, matching the order of the
                    // requested handles.
                    var rotatationPoints = await Tools.GetPoints(new[] { eDentalObject.LowerLeft_FirstPremolar_UPoint, eDentalObject.LowerRight_FirstPremolar_UPoint });
                    this._rotationPointLeft = rotatationPoints != null ? rotatationPoints[0] : Vector3.Zero;
                    this._rotationPointRight = rotatationPoints != null ? rotatationPoints[1] : Vector3.Zero;

                    // Lock planes calculated on core (areas)
                    await this.LoadCorrectionAreaAsync(eDentalObject.UpperLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.InnerUpperLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.OuterUpperLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.LowerLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.InnerLowerLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.OuterLowerLeft_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.UpperRight_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.InnerUpperRight_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.OuterUpperRight_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.LowerRight_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.InnerLowerRight_CorrectionArea_UPlane);
                    await this.LoadCorrectionAreaAsync(eDentalObject.OuterLowerRight_CorrectionArea_UPlane);

                    // Requested right first, so index 0 is the right end point and index 1 the
                    // left one.
                    var endpointPoints = await Tools.GetPoints(new[] { eDentalObject.Right_TrigonumRetromolaris_UPoint, eDentalObject.Left_TrigonumRetromolaris_UPoint });
                    this._endPointRight = endpointPoints != null ? endpointPoints[0] : Vector3.Zero;
                    this._endPointLeft = endpointPoints != null ? endpointPoints[1] : Vector3.Zero;

                    // The box must exist before the border planes and center planes hand it to
                    // SetBBAsync.
                    errorMsg = this.CalcualteOrientatedBoundingBox();
                }

                if (errorMsg == string.Empty)
                {
                    // Runs only when both jaw meshes were found.
                    errorMsg = await this.CalcualtionFinalCorrectionArreaPlanesAsync();
                }

                // The center planes take the core plane as is, with no combining, and are set even
                // when an earlier step produced an error message.
                var centerPlane = await Tools.GetPlane(
                                      eDentalObject.LowerRight_CorrectionArea_UPlane);
                if (centerPlane.HasValue)
                {
                    this._rightCenterPlane.SetPlane(centerPlane.Value);
                    await this._rightCenterPlane.SetBBAsync(this._orientedBoundingBox);
                }

                centerPlane = await Tools.GetPlane(
                                  eDentalObject.LowerLeft_CorrectionArea_UPlane);
                if (centerPlane.HasValue)
                {
                    this._leftCenterPlane.SetPlane(centerPlane.Value);
                    await this._leftCenterPlane.SetBBAsync(this._orientedBoundingBox);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and its message becomes the return value, so callers see
                // failures only through the string.
                RunningLog.Instance.LogException(ex);
                errorMsg = ex.Message;
            }

            return errorMsg;
        }

        /// <summary>
        /// Builds _orientedBoundingBox from the lower and upper jaw meshes. A missing jaw
        /// contributes an empty box and a line to the message; with both missing the two lines are
        /// joined by CRLF. The box is assigned in every case.
        /// </summary>
        private string CalcualteOrientatedBoundingBox()
        {
            var erroMsg = string.Empty;
            var upperBB = new QuickBoundingBox();
            var lowerBB = new QuickBoundingBox();

            var lowerMeshRenderer = this.Target.GetRenderer<DentalMeshRenderer>(
                eDentalObject.Lower_Jaw_UMesh);
            if (lowerMeshRenderer != null)
            {
                lowerBB = lowerMeshRenderer.OrientedBoundingBox;
            }
            else
            {
                erroMsg = "No lower jaw exists";
            }

            var upperMeshRenderer = this.Target.GetRenderer<DentalMeshRenderer>(
                eDentalObject.Upper_Jaw_UMesh);
            if (upperMeshRenderer != null)
            {
                upperBB = upperMeshRenderer.OrientedBoundingBox;
            }
            else
            {
                if (!string.IsNullOrEmpty(erroMsg))
                {
                    erroMsg += "\r\n";
                }

                erroMsg += "No upper jaw exists";
            }

            this._orientedBoundingBox = new QuickBoundingBox(lowerBB, upperBB);

            return erroMsg;
        }

        /// <summary>
        /// Computes the right outer, right inner, left inner and left outer planes from core lower
        /// and upper planes through CombinePlanesAsync. A missing center plane gives default
        /// planes. When the bite crosses, both border planes of that side collapse onto the center
        /// plane. The message is always empty.
        /// </summary>
        private async Task<string> CalcualtionFinalCorrectionArreaPlanesAsync()
        {
            string erroMsg = string.Empty;
            Plane? centerPlaneRight = await Tools.GetPlane(eDentalObject.LowerRight_CorrectionArea_UPlane);
            Plane innerPlaneRight = await this.CombinePlanesAsync(eDentalObject.InnerLowerRight_CorrectionArea_UPlane, centerPlaneRight);
            Plane outerPlaneRight = await this.CombinePlanesAsync(eDentalObject.OuterLowerRight_CorrectionArea_UPlane, centerPlaneRight);

            Plane? centerPlaneLeft = await Tools.GetPlane(eDentalObject.LowerLeft_CorrectionArea_UPlane);
            Plane innerPlaneLeft = await this.CombinePlanesAsync(eDentalObject.InnerLowerLeft_CorrectionArea_UPlane, centerPlaneLeft);
            Plane outerPlaneLeft = await this.CombinePlanesAsync(eDentalObject.OuterLowerLeft_CorrectionArea_UPlane, centerPlaneLeft);

            if (centerPlaneRight.HasValue)
            {
                if (await this.BiteIsCrossingAsync(innerPlaneRight, outerPlaneRight, centerPlaneRight.Value, false))
                {
                    innerPlaneRight = centerPlaneRight.Value;
                    outerPlaneRight = centerPlaneRight.Value;
                }
            }

            if (centerPlaneLeft.HasValue)
            {
                if (await this.BiteIsCrossingAsync(innerPlaneLeft, outerPlaneLeft, centerPlaneLeft.Value, true))
                {
                    innerPlaneLeft = centerPlaneLeft.Value;
                    outerPlaneLeft = centerPlaneLeft.Value;
                }
            }

            // Planes and renderers are paired by index, so both arrays must keep the same order.
            Plane[] planes = { outerPlaneRight, innerPlaneRight, innerPlaneLeft, outerPlaneLeft };
            RectanglePlaneRenderer[] planeRenderers = { this._rightOuterPlane, this._rightInnerPlane, this._leftInnerPlane, this._leftOuterPlane };

            for (int i = 0; i < 4; ++i)
            {
                planeRenderers[i].SetPlane(planes[i]);
                await planeRenderers[i].SetBBAsync(this._orientedBoundingBox);
            }

            return erroMsg;
        }


        /// <summary>
        /// Stores a core plane only when Tools returns one and the handle is not yet present, so
        /// the first value for a handle wins.
        /// </summary>
        private async Task LoadCorrectionAreaAsync(eDentalObject handleArea)
        {
            Plane? plane = await Tools.GetPlane(handleArea);
            if (plane.HasValue && !this._correctionAreasFromCore.ContainsKey(handleArea))
            {
                this._correctionAreasFromCore.Add(handleArea, plane.Value);
            }
        }

        private void CalculateRotationAxis()
        {
            // The axis is fixed to the world Z direction rather than derived from the scan.
            this._rotationAxis = Vector3.UnitZ;
        }

        /// <summary>
        /// Draws all six parts; RenderPart skips any that are null.
        /// </summary>
        protected override void DoRenderPossiblyTransparentParts()
        {
            this.RenderPart(this._rightOuterPlane);
            this.RenderPart(this._rightInnerPlane);
            this.RenderPart(this._rightCenterPlane);
            this.RenderPart(this._leftOuterPlane);
            this.RenderPart(this._leftInnerPlane);
            this.RenderPart(this._leftCenterPlane);
        }

        /// <summary>
        /// A new array is built on each access, so it always reflects the current fields, nulls
        /// included.
        /// </summary>
        private IEnumerable<RendererBase> Parts =>
            new[]
                {
                    this._rightOuterPlane, this._rightInnerPlane, this._rightCenterPlane, this._leftOuterPlane,
                    this._leftInnerPlane, this._leftCenterPlane
                };

        private void RenderPart(RectanglePlaneRenderer renderer)
        {
            renderer?.RenderComplete();
        }

        protected override async Task InternalDisposeAsync(bool disposeManagedResources)
        {                      
            // Parts are disposed before the base so they are gone while this renderer still
            // exists.
            await this.CleanupPartsAsync();
            await base.InternalDisposeAsync(disposeManagedResources);
        }

        private async Task CleanupPartsAsync()
        {
            // Every part is disposed and awaited before the fields are nulled, so rendering after
            // cleanup skips them.
            await (from part in this.Parts
                   select part?.DisposeAsync()).WhenAllNonNull();

            this._rightOuterPlane = null;
            this._rightInnerPlane = null;
            this._rightCenterPlane = null;
            this._leftOuterPlane = null;
            this._leftInnerPlane = null;
            this._leftCenterPlane = null;
        }

        /// <summary>
        /// Returns a plane through the side's rotation point whose normal is taken from either the
        /// upper or the lower core plane. The lower handle is mapped to its upper counterpart, and
        /// the side and inner flags are set. Any missing input returns default(Plane), and an
        /// unlisted handle leaves both flags false and the upper handle zero, so that lookup fails.
        /// </summary>
        private async Task<Plane> CombinePlanesAsync(eDentalObject plLJHandle, Plane? centerPlane)
        {
            if (!centerPlane.HasValue)
            {
                return default(Plane);
            }

            var isLeft = false;
            var isInner = false;

            var plMJHandle = (eDentalObject)0;
            if (plLJHandle == eDentalObject.OuterLowerRight_CorrectionArea_UPlane)
            {
                plMJHandle = eDentalObject.OuterUpperRight_CorrectionArea_UPlane;
            }
            else if (plLJHandle == eDentalObject.OuterLowerLeft_CorrectionArea_UPlane)
            {
                plMJHandle = eDentalObject.OuterUpperLeft_CorrectionArea_UPlane;
                isLeft = true;
            }
            else if (plLJHandle == eDentalObject.InnerLowerRight_CorrectionArea_UPlane)
            {
                plMJHandle = eDentalObject.InnerUpperRight_CorrectionArea_UPlane;
                isInner = true;
            }
            else if (plLJHandle == eDentalObject.InnerLowerLeft_CorrectionArea_UPlane)
            {
                plMJHandle = eDentalObject.InnerUpperLeft_CorrectionArea_UPlane;
                isLeft = true;
                isInner = true;
            }

            // The pivot is taken from the side chosen by the handle.
            Vector3 p0 = isLeft ? this._rotationPointLeft : this._rotationPointRight;

            if (!this._correctionAreasFromCore.TryGetValue(
                    plMJHandle,
                    out var upperPlane))
            {
                return default(Plane);
            }

            var center = await Tools.GetPoint(
                             (eDentalObject)(isLeft ? 0x0100046000080000 : 0x010004A000080000));
            if (!center.HasValue)
            {
                return default(Plane);
            }

            var p1Upper = center.Value;
            // Projects the point onto the upper plane by subtracting the normal scaled by its
            // signed distance; e.g. normal (0,0,1), D -2 and point (1,1,5) give distance 3 and
            // projection (1,1,2). This lands on the plane only when the normal has unit length.
            p1Upper = p1Upper - upperPlane.Normal * Plane.DotCoordinate(upperPlane, p1Upper);
            Vector3 dUpper = p1Upper - p0;

            if (!this._correctionAreasFromCore.TryGetValue(
                    plLJHandle,
                    out var lowerPlane))
            {
                return default(Plane);
            }

            center = await Tools.GetPoint(
                         (eDentalObject)(isLeft ? 0x0100045000070000 : 0x0100049000070000));
            if (!center.HasValue)
            {
                return default(Plane);
            }

            // The lower-side offset uses the signed distance of the queried center point to the
            // lower plane.
            var d = center.Value - lowerPlane.Normal * Plane.DotCoordinate(lowerPlane, center.Value) - p0;
            var p2 = isLeft ? this._endPointLeft : this._endPointRight;
            // The end point is projected onto the center plane, and Z is zeroed below, so the
            // first axis is the horizontal direction from the pivot toward the end point.
            p2 = p2 - centerPlane.Value.Normal * Plane.DotCoordinate(centerPlane.Value, p2);
            var v1 = p2 - p0;
            v1.Z = 0;
            Vector3 normal = centerPlane.Value.Normal;
            Vector3 firstAxis = VisLibPP.Extensions.NormalizeVector(v1);
            // +1 for left inner and right outer, -1 for right inner and left outer, so one
            // comparison serves all four planes.
            int directionFactor = isInner == isLeft ? 1 : -1;
            // Each angle is the direction of an offset in the frame spanned by the center normal
            // (x) and the horizontal axis (y), with the sign flipped by directionFactor.
            double angle1 = directionFactor * Math.Atan2(Vector3.Dot(firstAxis, d), Vector3.Dot(normal, d));
            double angle2 = directionFactor * Math.Atan2(Vector3.Dot(firstAxis, dUpper), Vector3.Dot(normal, dUpper));

            // The upper normal wins when its angle is smaller; e.g. factor 1 with a lower angle of
            // 0.3 and an upper angle of 0.1 picks the upper plane.
            var useUpper = angle2 < angle1;
            return Extensions2.ToPlane(p0, useUpper ? upperPlane.Normal : lowerPlane.Normal);
        }

        /// <summary>
        /// Projects a queried point onto the inner and outer planes and tests each projection
        /// against the center plane. On the left, crossing means the inner projection has a
        /// negative signed distance or the outer one a positive one; on the right the signs flip. A
        /// missing point counts as not crossing.
        /// </summary>
        private async Task<bool> BiteIsCrossingAsync(Plane innerPlane, Plane outerPlane, Plane centerPlane, bool isLeft)
        {
            var p02 = await Tools.GetPoint((eDentalObject)(isLeft ? 0x0100046000080000 : 0x010004A000080000));
            if (!p02.HasValue)
            {
                return false;
            }

            Vector3 p0 = p02.Value;
            Vector3 p1Inner = p0 - innerPlane.Normal * Plane.DotCoordinate(innerPlane, p0);
            int directionFactor = isLeft ? 1 : -1;
            if (directionFactor * Plane.DotCoordinate(centerPlane, p1Inner) < 0.0f)
            {
                return true;
            }

            Vector3 p1Outer = p0 - outerPlane.Normal * Plane.DotCoordinate(outerPlane, p0);
            if (directionFactor * Plane.DotCoordinate(centerPlane, p1Outer) > 0.0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// These planes opt out of SSAO in both opaque and transparent mode.
        /// </summary>
        public override bool SupportSSAO(bool opaqueMode)
        {
            return false;
        }
    }
}
