using System.Numerics;
using System.Runtime.InteropServices;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Renderers;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The bounding bodies hit tests and collision checks hand to the shaders.
/// </summary>
public class BoundingBodyTests
{
    [Fact]
    public void BodiesReachTheShadersIn64BytesWithTheirRadiiInW()
    {
        Assert.Equal(64, Marshal.SizeOf<BoundingBodyGPU>());

        var channel = new BoundingOutflowChannel
        {
            PointA = new Vector3(1, 2, 3), PointB = new Vector3(4, 5, 6), RadiusA = 0.5f, RadiusB = 0.25f,
            Op = BoundingBodyGPU.EOp.SUBTRACT,
        }.Convert();
        Assert.Equal(BoundingBodyGPU.EType.OutflowChannel, channel.Type);
        Assert.Equal(new Vector4(1, 2, 3, 0.5f), channel.A);
        Assert.Equal(new Vector4(4, 5, 6, 0.25f), channel.B);
        Assert.Equal(BoundingBodyGPU.EOp.SUBTRACT, channel.Op);

        var cylinder = new BoundingCylinder { PointA = Vector3.Zero, PointB = Vector3.UnitZ, Radius = 2 }.Convert();
        Assert.Equal(2, cylinder.A.W);
    }

    [Fact]
    public void CylinderHitIsTheNearestOneAheadOfTheRay()
    {
        // Enters through the top cap at t = 1.25 and leaves through the side, missing the bottom cap.
        var slanted = GeometricPrimitives.IntersectCylinder(new Vortice.Mathematics.Ray(new Vector3(0, 2, 0), new Vector3(0.6f, -0.8f, 0)), 1, 1, false, out _);
        Assert.Equal(1.25f, slanted!.Value, 4);
        // Points away along the axis: both caps lie behind the origin.
        Assert.Null(GeometricPrimitives.IntersectCylinder(new Vortice.Mathematics.Ray(new Vector3(0, 2, 0), Vector3.UnitY), 1, 1, false, out _));
    }

    [Fact]
    public void RingHitThroughTheTopFaceComesBeforeTheFarInnerWall()
    {
        // Enters the top face (z = 0.5) at x = 1 and leaves the hole through the inner wall at t = 2.
        var t = GeometricPrimitives.IntersectRing(new Vortice.Mathematics.Ray(new Vector3(1.5f, 0, 0.7f), new Vector3(-1, 0, -0.4f)), 1, 0.5f, 0.5f, false, out var pt);
        Assert.Equal(0.5f, t!.Value, 4);
        Assert.Equal(1, pt!.Value.X, 4);
    }

    [Fact]
    public void ZMiddleIsTheMiddleOfTheZRange()
    {
        Assert.Equal(6, RendererBase.ComputeZMiddle(new[] { new Vector3(0, 0, 2), new Vector3(1, 1, 10) }));
    }
}
