using System.Linq;
using System.Numerics;

namespace Dental.VisLibPP.Application3D
{
    public partial class HitTestResult
    {
        /// <summary>
        /// The mean object-space normal of the area hits around the pointer; the normal of the
        /// single hit when no area was tested.
        /// </summary>
        public Vector3 AverageObjectNormal =>
            HitsArea is { Count: > 0 } ? HitsArea.Aggregate(Vector3.Zero, (s, h) => s + h.NormalObjectSpace) / HitsArea.Count : NormalObjectSpace;

        /// <summary>
        /// The mean object-space point of the area hits around the pointer; Vector3.Zero when no
        /// area was tested.
        /// </summary>
        public Vector3 CenterObject =>
            HitsArea is { Count: > 0 } ? HitsArea.Aggregate(Vector3.Zero, (s, h) => s + h.PointObjectSpace) / HitsArea.Count : Vector3.Zero;
    }
}
