/*
 * Renders a white cuboid of Width, Depth and Height with shared normals, drawn through the world
 * matrix set by SetMatrixConversion.
 */
using Dental.VisLibPP.Application3D;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
    public class CuboidRenderer : RendererBase
    {
        public CuboidRenderer(D3DApp target) : base(target)
        {
        }
        public float Width { get; set; }
        public float Depth { get; set; }
        public float Height { get; set; }

        /// <summary>
        /// The dimensions are read only here, so changing them has no visible effect until geometry
        /// is generated again.
        /// </summary>
        protected override void GenerateGeometry()
        {
            GeometricPrimitives.GenerateCuboid(out Vertices, out Indices,
                Width, Depth, Height,
                Colors.White, shareNormals: true);
            base.GenerateGeometry();
        }
        protected override void DoRenderPossiblyTransparentParts()
        {
            SetMatrixConversion();
            DrawBuffers();
        }
    }
}
