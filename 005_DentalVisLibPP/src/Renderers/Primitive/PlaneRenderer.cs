/*
 * Renders a plane as a thin white cuboid, generated once and drawn with matrix conversion slot 0.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.XMLUtils;
using System.Numerics;
using Vortice.Mathematics;


namespace Dental.VisLibPP.Renderers.Primitive
{
    public class PlaneRenderer : RendererBase
    {
        public PlaneRenderer(D3DApp target) : base(target)
        {
        }
        protected override void GenerateGeometry()
        {
            // Fills the inherited Vertices and Indices with the cuboid before the base call, which
            // then works with them.
            GeometricPrimitives.GenerateCuboid(out Vertices, out Indices, 1, 0.05f, -1, Colors.White, true);
            base.GenerateGeometry();
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            // The matrices must be set before DrawBuffers issues the draw.
            SetMatrixConversion(0, true);
            DrawBuffers();
        }
    }
}
