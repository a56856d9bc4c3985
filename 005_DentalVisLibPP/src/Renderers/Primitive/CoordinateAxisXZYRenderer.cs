/*
 * Builds a three-axis marker out of child renderers: along each of X, Y and Z there is a thin
 * cylinder and a cone tip, and a small cuboid is added as well. Each part is tagged with an
 * eToolObject value for its axis or for the origin. The parts are created in CollectParts. Before
 * rendering, each part gets this renderer's VisibleWorld as its PostWorld, so the whole marker
 * follows one transform.
 */
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers.Primitive;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive;

public class CoordinateAxisXZYRenderer : RendererBase
{
    public CoordinateAxisXZYRenderer(D3DApp target) : base(target)
    {
    }

    private int _partIndex;

    protected override void CollectParts()
    {
        base.CollectParts();
        // The value is read after base.CollectParts has run.
        _partIndex = StartIndex;

        // Each shaft runs from the origin 10 units along its axis, with radius 0.5.
        var x = new CylinderRenderer(Target)
        {
            Height = 10,
            ObjectRadius = 0.5f,
            CurrentToolObject = eToolObject.AxisX
        };
        x.SetWorld(new Vector3(0,0,0), new Vector3(10, 0, 0));
        AddPart(x);

        var y = new CylinderRenderer(Target)
        {
            Height = 10,
            ObjectRadius = 0.5f,
            CurrentToolObject = eToolObject.AxisY
        };
        y.SetWorld(new Vector3(0,0,0), new Vector3(0, 10, 0));
        AddPart(y);

        var z = new CylinderRenderer(Target)
        {
            Height = 10,
            ObjectRadius = 0.5f,
            CurrentToolObject = eToolObject.AxisZ
        };
        z.SetWorld(new Vector3(0,0,0), new Vector3(0,0,10));
        AddPart(z);

        // Each tip starts where its shaft ends at 10 and reaches 14, with radius 2; it shares its
        // shaft's tool tag.
        var p = new ConeRenderer(Target)
        {
            Height = 4,
            ObjectRadius = 2f,
            CurrentToolObject = eToolObject.AxisX
        };
        p.SetWorld(new Vector3(10, 0, 0), new Vector3(14, 0, 0));
        AddPart(p);

        var p2 = new ConeRenderer(Target)
        {
            Height = 4,
            ObjectRadius = 2f,
            CurrentToolObject = eToolObject.AxisY
        };
        p2.SetWorld(new Vector3(0,10,0), new Vector3(0, 14, 0));
        AddPart(p2);

        var p3 = new ConeRenderer(Target)
        {
            Height = 4,
            ObjectRadius = 2f,
            CurrentToolObject = eToolObject.AxisZ
        };
        p3.SetWorld(new Vector3(0,0,10), new Vector3(0, 0, 14));
        AddPart(p3);


        // The cuboid is 3 units on each side and is tagged AxisO; unlike the other parts, it gets
        // no SetWorld call.
        var b = new CuboidRenderer(Target)
        {
            Height = 3,
            Depth = 3,
            Width = 3,
            CurrentToolObject = eToolObject.AxisO
        };
        AddPart(b);
    }

    protected override void PreparePartForRendering(RendererBase r)
    {
        base.PreparePartForRendering(r);
        // This is set after the base preparation, so it overrides whatever PostWorld the base step
        // leaves on the part.
        r.PostWorld = VisibleWorld;
    }
}
