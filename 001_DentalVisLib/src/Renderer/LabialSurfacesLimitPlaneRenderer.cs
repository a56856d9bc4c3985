/*
 * Draws a limit plane for a jaw that the user can drag only along its normal, within a range taken
 * from an optional parameter. The offset is measured as a signed distance from the jaw's reference
 * point to the plane. Movement during a drag is held in a partial translation that is drawn at
 * once. On release it is folded into the committed translation and sent to the core. A child arrow
 * renderer acts as the grab handle, positioned from the plane's world matrix and both
 * translations. The parameter's value is updated on every drag step and is held while the drag
 * lasts.
 */
using Dental.Utils;
using Dental.Utils.Parameters;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Mathematics;

namespace Dental.VisLib.Renderer;

public class LabialSurfacesLimitPlaneRenderer : RectanglePlaneRenderer
{
    /// <summary>
    /// Static and shared by all instances: each handle keeps the ID it received when first
    /// constructed, and the arrow offset is computed from that ID.
    /// </summary>
    private static Dictionary<eDentalObject, int> _instanceID = [];
    private RotationArrowRenderer? _grabArrow = null;
    private Matrix4x4 _partialTranslationMatrix;
    private Matrix4x4 _translationMatrix;
    private Vector3 _initialOffset = Vector3.Zero;
    private Vector3 _startPoint;
    private Vector3 _zeroPoint = Vector3.Zero;

    private readonly eDentalObject _zeroPointDentalHandle;

    /// <summary>
    /// Adds the proposed step to the committed offset, takes its signed length along the normal and
    /// clamps it. It then returns the step that reaches the clamped position. Example: range 0 to
    /// 10, committed offset 4, step +8 gives 12, which is clamped to 10, so the method returns a
    /// step of 6 along the normal.
    /// </summary>
    private Vector3 BoundTranslation(Vector3 newOffset)
    {
        // Offset of new position
        var currentOffset = _initialOffset + _translationMatrix.Translation;
        var offset = newOffset + currentOffset;
        var newLength = offset.Length();
        if (Plane.DotNormal(_plane, offset) < 0)
            newLength *= -1;

        // Limit to allowed range
        newLength = Math.Clamp(newLength, MinValue, MaxValue);

        return Vector3.Normalize(_plane.Normal) * newLength - currentOffset;
    }

    public float MaxValue => Parameter is not null && !float.IsNaN(Parameter.Max) ? Parameter.Max : 10f;
    public float MinValue => Parameter is not null && !float.IsNaN(Parameter.Min) ? Parameter.Min : 0f;

    public SingleRangeParameter Parameter { get; set; }

    public async Task SetPaneOffsetAsync(float offset)
    {
        // Reset matrices
        _partialTranslationMatrix = Matrix4x4.Identity;
        // Chosen so that _initialOffset plus this translation equals normal times offset, placing
        // the plane at the requested distance from the zero point.
        _translationMatrix = Matrix4x4.CreateTranslation(_plane.Normal * offset - _initialOffset);

        // Set plane
        await SetPlaneInCoreAsync();

        // Refresh
        CalculateArrowPosition();
    }

    public float GetPaneOffset()
    {
        // Get rounded current position
        var offset = _initialOffset + _translationMatrix.Translation + _partialTranslationMatrix.Translation;
        var newLength = offset.Length();
        if (Plane.DotNormal(_plane, offset) < 0)
            newLength *= -1;

        // Rounds to one decimal, with halves going away from zero. Example: 3.25 becomes 3.3 and
        // -3.25 becomes -3.3.
        return (float)Math.Round(newLength, 1, MidpointRounding.AwayFromZero);
    }

    public LabialSurfacesLimitPlaneRenderer(
        eDentalObject handle,
        eDentalObject refHandle,
        D3DApp target)
        : base(handle, refHandle, target, EOrientation.Vertical)
    {
        // Determined dentalHandle for zero point
        if (handle.IsUpper()) _zeroPointDentalHandle = eDentalObject.UpperJawReference;
        // A handle that is neither upper nor lower leaves the zero-point handle at its default
        // value.
        if (handle.IsLower()) _zeroPointDentalHandle = eDentalObject.LowerJawReference;

        _translationMatrix = Matrix4x4.Identity;
        _partialTranslationMatrix = Matrix4x4.Identity;
        _instanceID.TryAdd(handle, _instanceID.Count);
    }

    private Vector3 UnprojectPoint(InteractionSource source)
    {
        // Get raw location
        var wp = new Vector3((float)source.ClickPointRendering.X + 0.5f, (float)source.ClickPointRendering.Y + 0.5f, 0.0f);

        // Get matrices
        var view = Target.GetViewOf(Position);
        var wvpInv = (Target.GetWorld(Position) * view.ViewMatrix * Matrix4x4.CreateScale(view.Scale) * view.ProjectionMatrix);

        // Unproject
        return Target.Unproject(wvpInv, wp);
    }

    protected override void CalculatePosition()
    {
        base.CalculatePosition();
        CalculateArrowPosition();
    }

    public override HitTestResult? HitTest()
    {
        // The arrow is dereferenced without a check, so CreatePlaneAsync must have created it
        // first.
        if (!IsVisible || !_grabArrow!.IsVisible || !CanGrab) return null;

        var ht = _grabArrow.HitTest();
        if (ht is not null)
        {
            // A hit on the arrow is projected onto this renderer, so grabbing the arrow drags the
            // plane.
            ht.ProjectTo(this);
            return ht;
        }

        ht = base.HitTest();
        if (ht is not null)
        {
            ht.HitMedium = EHitMedium.Stopper;
        }
        return ht;
    }

    public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
    {
        // Store this as parent, look for intersections, etc.
        PushWorldM();

        // Unproject start point
        _startPoint = UnprojectPoint(source);

        return await base.MouseGrabStartAsync(source);
    }

    public override async Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
        // Check
        if (!source.LastOne) return true;

        // Process current point
        var point = UnprojectPoint(source);

        // Get normal
        var normal = _plane.Normal;

        // Calculate difference
        var diff = Vector3.Dot(point - _startPoint, normal) * normal;

        // Limit to allowed range
        diff = BoundTranslation(diff);

        // Add deviation into local matrix
        _partialTranslationMatrix = Matrix4x4.CreateTranslation(diff);

        // Reposition arrow
        CalculateArrowPosition();

        if (Parameter is not null)
        {
            Parameter.Hold = true;
            await Parameter.SetValueAsync(GetPaneOffset(), true);
        }

        return true;
    }

    public override async Task MouseGrabReleasedAsync(InteractionSource source)
    {
        // Add deviation
        _translationMatrix *= _partialTranslationMatrix;
        _partialTranslationMatrix = Matrix4x4.Identity;

        // Set plane
        await SetPlaneInCoreAsync();

        if (Parameter is not null)
        {
            Parameter.Hold = false;
            await Parameter.SetValueAsync(GetPaneOffset(), true);
        }
    }

    public override async Task<string> LoadObjectAsync()
    {
        // Reset all
        if (!ShouldUpdate()) return string.Empty;

        // Reset
        _translationMatrix = Matrix4x4.Identity;
        _partialTranslationMatrix = Matrix4x4.Identity;

        // Get point
        _zeroPoint = await Tools.GetPoint(_zeroPointDentalHandle) ?? Vector3.Zero;

        // Calculate initial offset
        if (await Tools.GetPlane(CurrentDentalObject) is { } pl)
        {
            _plane = pl;
            await RefreshToStyle();

            CalculatePosition();

            // The ray runs from the zero point against the normal. If it misses, it is cast along
            // the normal instead, so the offset can lie on either side of the plane.
            var ray = new Ray(in _zeroPoint, -_plane.Normal);
            if(!ray.Intersects(_plane, out Vector3 intersection))
            {
                // Lets try it from the other side
                ray = new(in ray.Position, _plane.Normal);
                ray.Intersects(_plane, out intersection);
            }
            _initialOffset = intersection - _zeroPoint;

            if (Parameter is not null)
            {
                Parameter.Hold = true;
                // Hold is set around the update and released immediately afterwards, so loading
                // reports the initial offset as one value.
                Parameter.MarkAsAuto();
                await Parameter.SetValueAsync(GetPaneOffset(), true);
                Parameter.Hold = false;
            }
        }

        return string.Empty;
    }

    public override async Task CreatePlaneAsync(float height)
    {
        // The base plane is always created with height 0.3, whatever value is passed in.
        await base.CreatePlaneAsync(0.3f);

        _grabArrow = await InitRendererAsync(new RotationArrowRenderer(Target, false));
        Link(this, _grabArrow);

        // Set attributes
        await OnOpacityChangedAsync();
    }

    protected override void DoRenderOpaqueParts()
    {
        _grabArrow?.RenderComplete();
    }

    protected override void DoRenderPossiblyTransparentParts()
    {
        // Apply transform
        PostWorld = _translationMatrix * _partialTranslationMatrix;

        SetMatrixConversion(0.0f, true);

        base.DoRenderPossiblyTransparentParts();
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

    protected override async Task InternalDisposeAsync(bool disposeManagedResources)
    {
        // Dispose attached renderers
        await CleanUpParts();

        await base.InternalDisposeAsync(disposeManagedResources);
    }

    private async Task CleanUpParts()
    {
        if (_grabArrow is not null)
        {
            await _grabArrow.DisposeAsync();
            _grabArrow = null;
        }
    }

    private Task SetGrabArrowOpacity() => _grabArrow?.RefreshToStyle(new(CanGrab)) ?? Task.CompletedTask;

    private float ComputeArrowShift() => _instanceID[CurrentDentalObject] * 1.5f;

    private void CalculateArrowPosition()
    {
        if (_grabArrow is null) return;

        // Get bounding box
        var bb = CurrentOrientedBoundingBox;

        // A quarter of the box diagonal minus 10. Example: a diagonal of 80 gives 10. For a
        // lower-jaw plane whose handle has ID 1, planeShift is 1.5, so the arrow moves by 1.5 in y
        // and 11.5 in z.
        var shift = ((bb.Max - bb.Min) / 4f).Length() - 10;
        var planeShift = ComputeArrowShift();

        // Use world matrix only
        _grabArrow.World = WorldM * _translationMatrix * _partialTranslationMatrix;
        _grabArrow.World *= Matrix4x4.CreateTranslation(0, planeShift, (CurrentDentalObject.IsLower() ? shift : -shift) + planeShift);
    }

    private Task SetPlaneInCoreAsync()
    {
        // Only the committed translation is applied; _plane itself keeps the plane as loaded.
        return Tools.SetPlane(CurrentDentalObject, Plane.Transform(_plane, _translationMatrix), true).WaitUntilFinished();
    }
}
