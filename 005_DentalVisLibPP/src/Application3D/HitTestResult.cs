using System.Collections.Generic;
using System.Numerics;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// One pointer hit: the renderer hit, where (in screen and object space), on what medium, and
    /// how far from the viewer. A new result with no hit lies at float.MaxValue, so it loses every
    /// ordering by Distance against a real hit.
    /// </summary>
    public partial class HitTestResult
    {
        public HitTestResult()
        {
        }

        /// <summary>
        /// A result from a GPU ray hit; its distance is the hit's screen-space depth.
        /// </summary>
        public HitTestResult(RayHit hit)
        {
            PointScreenSpace = hit.PointScreenSpace;
            PointObjectSpace = hit.PointObjectSpace;
            NormalObjectSpace = hit.NormalObjectSpace;
            PrimitiveID = hit.PrimitiveID;
            RendererID = hit.RendererID;
            InstanceID = hit.InstanceID;
            Distance = hit.PointScreenSpace.Z;
        }

        public RendererBase Renderer { get; set; }

        /// <summary>
        /// The renderer really hit, when the hit was handed on to another renderer by ProjectTo.
        /// </summary>
        public RendererBase OriginalProjection { get; set; }

        public InteractionSource Source { get; set; }

        public EHitMedium HitMedium { get; set; }

        public float Distance { get; set; } = float.MaxValue;

        /// <summary>
        /// Hit on a screen-space (overlay) object rather than on the model.
        /// </summary>
        public bool IsScreenSpace { get; set; }

        public bool CanGrab { get; set; }

        /// <summary>
        /// Whether a delete tap may remove the object hit; the renderer still decides in its own
        /// deletion check.
        /// </summary>
        public bool CanDelete { get; set; } = true;

        /// <summary>
        /// Every hit of the area around the pointer, when an area was tested.
        /// </summary>
        public List<RayHit> HitsArea { get; set; }

        public Vector3 PointScreenSpace { get; set; }

        public Vector3 PointObjectSpace { get; set; }

        public Vector3 NormalObjectSpace { get; set; }

        public int PrimitiveID { get; set; } = -1;

        public uint RendererID { get; set; }

        public uint InstanceID { get; set; }

        /// <summary>
        /// The hit point in world space.
        /// </summary>
        public Vector3 PointInWorldSpace =>
            Renderer == null ? PointObjectSpace : Vector3.Transform(PointObjectSpace, Renderer.WorldM);

        /// <summary>
        /// The hit point where it is seen, i.e. under the renderer's visible world matrix.
        /// </summary>
        public Vector3 PointInVisibleWorldSpace =>
            Renderer == null ? PointObjectSpace : Vector3.Transform(PointObjectSpace, Renderer.VisibleWorld);

        /// <summary>
        /// The visible hit point in the rotation space of the renderer's view.
        /// </summary>
        public Vector3 PointInRotationSpace =>
            Renderer == null ? PointObjectSpace : Vector3.Transform(PointInVisibleWorldSpace, Renderer.Target.GetRotationSpace(Renderer.Position));

        /// <summary>
        /// Normal of the face hit, in world space (unit length).
        /// </summary>
        public Vector3 FaceNormalInWorldSpace =>
            Renderer == null ? NormalObjectSpace : Vector3.Normalize(Vector3.TransformNormal(NormalObjectSpace, Renderer.WorldM));

        /// <summary>
        /// Index of the vertex of the hit triangle that lies closest to the hit point, or -1 when
        /// there is no such vertex.
        /// </summary>
        public int GetVertexClosestToHit()
        {
            var vertices = Renderer?.ExtVertices;
            if (vertices == null || PrimitiveID < 0)
                return -1;
            var indices = Renderer.ExtIndices;
            int best = -1;
            float bestDistance = float.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                int corner = 3 * PrimitiveID + k;
                int i = indices == null ? corner : corner < indices.Length ? indices[corner] : -1;
                if (i < 0 || i >= vertices.Length)
                    continue;
                var distance = Vector3.DistanceSquared(vertices[i].Position, PointObjectSpace);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Hands the hit on to another renderer (for instance the owner of a grab handle); the
        /// renderer really hit is kept in OriginalProjection.
        /// </summary>
        public void ProjectTo(RendererBase renderer)
        {
            OriginalProjection ??= Renderer;
            Renderer = renderer;
        }

        /// <summary>
        /// Merges a model-space hit of the same object into this one: the nearer hit's position and
        /// distance are kept, the kind of hit (screen space or not) stays this one's.
        /// </summary>
        public void MergeWith(HitTestResult other)
        {
            if (other == null)
                return;
            CanGrab |= other.CanGrab;
            HitsArea ??= other.HitsArea;
            if (other.Distance >= Distance)
                return;
            Distance = other.Distance;
            PointScreenSpace = other.PointScreenSpace;
            PointObjectSpace = other.PointObjectSpace;
            NormalObjectSpace = other.NormalObjectSpace;
            PrimitiveID = other.PrimitiveID;
            RendererID = other.RendererID;
            InstanceID = other.InstanceID;
        }
    }
}
