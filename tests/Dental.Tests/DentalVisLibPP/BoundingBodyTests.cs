using System.Numerics;
using System.Runtime.InteropServices;
using Dental.VisLibPP.Application3D;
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
}
