/*
 * Renders one white cylinder of Height and ObjectRadius at tessellation 5, and SetWorld aims it
 * from one point toward another.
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
    public class CylinderRenderer : RendererBase
    {
        public CylinderRenderer(D3DApp target) : base(target)
        {
            ObjectRadius = MinArcRadius;
        }
        public float ObjectRadius { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// Rotates the cylinder's +Y axis, of length Height, onto p2−p1 and places it at p1; there
        /// is no scaling, so the drawn length stays Height whatever the distance to p2.
        /// </summary>
        public void SetWorld(Vector3 p1, Vector3 p2)
        {
            var pl = new Vector3(p1.X, p1.Y + Height, p1.Z) - p1;                      
            var pg = p2 - p1;
            var m = RotateFromTo(pl, pg) * Matrix4x4.CreateTranslation(p1);
            World = m;
        }
        protected override void GenerateGeometry()
        {
            GeometricPrimitives.GenerateCylinder(out Vertices, out Indices,
                Height, ObjectRadius, Colors.White, 5);
            base.GenerateGeometry();
        }
        protected override void DoRenderPossiblyTransparentParts()
        {
            SetMatrixConversion();
            DrawBuffers();
        }
    }
}
