using System.Numerics;

namespace Dental.VisLibPP.Application3D
{
    public partial class HitTestResult
    {
        /// <summary>
        /// The viewing direction (into the screen) at the hit, in the object space of the renderer
        /// hit, unit length. Without a renderer it is the reverse of the hit normal.
        /// </summary>
        public Vector3 GetObjectSpaceRay()
        {
            if (Renderer == null || !Matrix4x4.Invert(Renderer.VisibleWorld * Renderer.Target.GetWorld(Renderer.Position), out var toObject))
                return -NormalObjectSpace;
            return Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, toObject));
        }
    }
}
