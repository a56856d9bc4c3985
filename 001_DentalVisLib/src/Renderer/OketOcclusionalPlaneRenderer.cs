/*
 * Adds two marker spheres to the plate, placed at X = +55 and X = -55 with the same Y and Z. They
 * are drawn in the opaque pass only while ShowPoints is true, and opacity changes restyle both
 * spheres before the base class handles them. Initialize must run before an opacity change,
 * because that path dereferences both spheres without a null check.
 */
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

namespace Dental.VisLib.Renderer;

public class OketOcclusionalPlaneRenderer : OKETRenderer
{
    private SphereRenderer? _sphere1;
    private SphereRenderer? _sphere2;

    public readonly Property<bool> ShowPoints;
    public OketOcclusionalPlaneRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target)
        : base(handle, refHandle, target)
    {
        Property<int> PU = StateMachine.Instance.GetCountProperty(eDentalObject.PU), POS = StateMachine.Instance.GetCountProperty(eDentalObject.POSITION);
        // True only outside Oket mode and when both the PU and POSITION counts are above zero,
        // e.g. PU 2 and POSITION 0 gives false.
        ShowPoints = new(AutoCompute.Get(
            Resources.AppModeProperty, 
            PU, POS, 
            (am, l,u) => am != EAppMode.Oket && l > 0 && u > 0
            ));
    }
    protected override void DoRenderOpaqueParts()
    {
        if (!ShowPoints.Value) return;
        RenderPart(_sphere1);
        RenderPart(_sphere2);

        // The null check lets a render pass that comes before Initialize draw nothing.
        void RenderPart(SphereRenderer? part)
        {
            if (part == null) return;
            // The plate's WorldM is handed to the sphere before its matrices are set, so both
            // spheres follow the plate's placement.
            part.PostWorld = WorldM;
            part.SetMatrixConversion();
            part.RenderComplete();
        }
    }
    public override void Initialize()
    {
        base.Initialize();

        // First sphere
        _sphere1 = new(CurrentDentalObject, ReferenceDentalObject, Target, SphereRenderer.EType.Normal) { CurrentToolObject = global::Dental.Utils.eToolObject.OKETOcclusionalPlane };
        _sphere1.Initialize();
        // Y combines OKETConfig.YShift with the plate's Offset, and the mirrored sphere below uses
        // the same Y and Z.
        _sphere1.World = Matrix4x4.CreateTranslation(55, OKETConfig.YShift + Offset, OKETConfig.ZShift);
        Link(this, _sphere1);

        // Second sphere
        _sphere2 = new(CurrentDentalObject, ReferenceDentalObject, Target, SphereRenderer.EType.Normal) { CurrentToolObject = global::Dental.Utils.eToolObject.OKETOcclusionalPlane };
        _sphere2.Initialize();
        _sphere2.World = Matrix4x4.CreateTranslation(-55, OKETConfig.YShift + Offset, OKETConfig.ZShift);
        Link(this, _sphere2);
    }

    protected override async Task OnOpacityChangedAsync()
    {
        // Both spheres are restyled together, and each is visible only when the plate is visible
        // and ShowPoints is true.
        await Dental.Utils.Extensions.WhenAllNonNull([
            _sphere1!.RefreshToStyle(new Style(IsVisible && ShowPoints.Value), false), 
            _sphere2!.RefreshToStyle(new Style(IsVisible && ShowPoints.Value), false)
            ]);
        await base.OnOpacityChangedAsync();
    }
    protected override async Task InternalDisposeAsync(bool disposeManagedResources)
    {
        // The ?. calls give a null task for a sphere that was never created, so dispose also runs
        // without Initialize.
        await Dental.Utils.Extensions.WhenAllNonNull([_sphere1?.DisposeAsync(), _sphere2?.DisposeAsync()]);
        await base.InternalDisposeAsync(disposeManagedResources);
    }
}
