using Dental.VisLibPP.Application3D;
using System.Numerics;
using Dental.VisLibPP.DirectX.Utils;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
    /// <summary>
    /// A cone along its local +Y axis: base radius ObjectRadius at the origin, tip at Height. The
    /// arrow heads of the axis and rotation handles.
    /// </summary>
    public class ConeRenderer : RendererBase
    {
        public ConeRenderer(D3DApp target) : base(target)
        {
            ObjectRadius = MinArcRadius;
        }
        public float ObjectRadius { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// Places the base at p1 and points the tip towards p2; the drawn length stays Height.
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
            GeometricPrimitives.GenerateCone(out Vertices, out Indices,
                Height, 0, ObjectRadius, Colors.White);
            base.GenerateGeometry();
        }
        protected override void DoRenderPossiblyTransparentParts()
        {
            SetMatrixConversion();
            DrawBuffers();
        }
    }
}
