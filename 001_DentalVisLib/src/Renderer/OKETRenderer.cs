/*
 * Renders a flat white plate whose size comes from the Width, Depth and Height constants, with
 * SSAO and Fresnel transparency turned off. The plane is built before the base geometry step, and
 * the world transform is set after the base resource setup.
 */
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Utils;
using Vortice.Mathematics;
using System.Numerics;

namespace Dental.VisLib.Renderer;

public class OKETRenderer(eDentalObject handle, eDentalObject refHandel, D3DApp target)
    : DentalObjectRenderer(handle, refHandel, target)
{
    public const float Height = 86.7f, Width = 108.37f, Depth = 0.2f, Offset = -28.109764f;

    protected override void CreateDeviceDependentResources()
    {
        base.CreateDeviceDependentResources();
        // Row-vector order: the plate is first turned a quarter turn about Z, then moved by Offset
        // along X.
        World = Matrix4x4.CreateRotationZ(MathF.PI / 2) * Matrix4x4.CreateTranslation(Offset, 0, 0);
    }
    protected override void GenerateGeometry()
    {
        GeometricPrimitives.GeneratePlane(out Vertices, out Indices,
            Width, Depth, Height, Colors.White);
        base.GenerateGeometry();
    }
    protected override void DoRenderPossiblyTransparentParts()
    {
        SetMatrixConversion();
        DrawBuffers();
    }
    public override bool SupportSSAO(bool opaqueMode) => false;
    protected override bool ForbidFresnelTransparency => true;
}
