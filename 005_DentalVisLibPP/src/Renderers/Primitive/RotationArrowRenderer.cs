/*
 * Draws an arrow along local Y from a cylinder and one or two cones. The parts are created and
 * positioned in LoadObjectAsync, then drawn, hit-tested and faded as one object. Each part renders
 * with this renderer's transform and shares its opacity through OnOpacityChangedAsync.
 * CleanupParts disposes the parts before every reload and on dispose.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.XMLUtils;

namespace Dental.VisLibPP.Renderers.Primitive;

public class RotationArrowRenderer : RendererBase
{
    /// <summary>
    /// When set, the right cone is not created and the parts render with VisibleWorld instead of
    /// World.
    /// </summary>
    private readonly bool _oneSided;

    private ConeRenderer _coneLeftY;
    private ConeRenderer _coneRightY;
    private CylinderRenderer _cylinderY;

    public RotationArrowRenderer(D3DApp target, bool oneSided = false)
        : base(target)
    {
        _oneSided = oneSided;
    }

    /// <summary>
    /// A new array is built on each access, so it always reflects the current fields. Its entries
    /// are null before loading, after cleanup, and for the right cone when one-sided.
    /// </summary>
    private RendererBase[] Parts => new RendererBase[] {_cylinderY, _coneLeftY, _coneRightY};

    protected override async Task InternalDisposeAsync(bool disposeManagedResources)
    {
        await CleanupParts();
        await base.InternalDisposeAsync(disposeManagedResources);
    }

    private async Task CleanupParts()
    {
        await Parts.Select(part => part?.DisposeAsync()).WhenAllNonNull();
        _cylinderY = null;
        _coneLeftY = null;
        _coneRightY = null;
    }

    protected override void DoRenderPossiblyTransparentParts()
    {
        foreach (var part in Parts) RenderPart(part);
    }

    public override async Task<string> LoadObjectAsync()
    {
        await CleanupParts();
        // A zero tool object falls back to RecStart, and every part inherits the chosen value.
        var toolObject = CurrentToolObject == 0 ? eToolObject.RecStart : CurrentToolObject;

        _cylinderY = new CylinderRenderer(Target) {Height = 5, ObjectRadius = 0.25f, CurrentToolObject = toolObject};

        _coneLeftY = new ConeRenderer(Target) {Height = 2, ObjectRadius = 1, CurrentToolObject = toolObject};
        _coneRightY = _oneSided ? null : new ConeRenderer(Target) {Height = 2, ObjectRadius = 1, CurrentToolObject = toolObject};

        foreach (var part in Parts) part?.Initialize();

        // The cylinder spans y = -2.5 to 2.5, and the cones continue from its ends to y = 4.5 and
        // y = -4.5, so the two-sided arrow is 9 units long.
        _cylinderY.SetWorld(new Vector3(0, -5 * 0.5f, 0), new Vector3(0, 5 * 0.5f, 0));
        _coneLeftY.SetWorld(new Vector3(0,  5 * 0.5f, 0), new Vector3(0, 5 * 0.5f + 2, 0));
        _coneRightY?.SetWorld(new Vector3(0, -5 * 0.5f, 0), new Vector3(0, -5 * 0.5f - 2, 0));

        foreach (var part in Parts) Link(this, part);

        await OnOpacityChangedAsync();
        return await base.LoadObjectAsync();
    }

    protected override async Task OnOpacityChangedAsync()
    {
        await base.OnOpacityChangedAsync();
        var opacity = Opacity;
        await Parts.Select(part => part?.RefreshToStyle(new Style {Opacity = opacity})).WhenAllNonNull();
    }

    private void RenderPart(RendererBase part)
    {
        if (part == null) return;
        // Set before every draw so the parts follow this arrow's current transform.
        part.PostWorld = _oneSided ? VisibleWorld : World;
        part.SetMatrixConversion();
        part.RenderComplete(); // << DO NOT USE IsVisible HERE
    }

    /// <summary>
    /// Needs the parts created by LoadObjectAsync. The nearest hit wins: with the cylinder at
    /// distance 10 and the left cone at 7, the cone's result is returned. The result is passed
    /// through ProjectTo(this) and marked LeftRight whichever part was hit.
    /// </summary>
    public override HitTestResult HitTest()
    {
        if (!IsVisible) return null;
        HitTestResult result = null;
        var hitCylinder = _cylinderY.HitTest();
        if (hitCylinder != null)
        {
            result = hitCylinder;
            result.ProjectTo(this);
            result.HitMedium = EHitMedium.LeftRight;
        }

        var coneLeftYResult = _coneLeftY.HitTest();
        if (coneLeftYResult != null && (result == null || coneLeftYResult.Distance < result.Distance))
        {
            result = coneLeftYResult;
            result.ProjectTo(this);
            result.HitMedium = EHitMedium.LeftRight;
        }

        if (!_oneSided)
        {
            var coneRightYResult = _coneRightY.HitTest();
            if (coneRightYResult != null && (result == null || coneRightYResult.Distance < result.Distance))
            {
                result = coneRightYResult;
                result.ProjectTo(this);
                result.HitMedium = EHitMedium.LeftRight;
            }
        }

        return result;
    }
}
