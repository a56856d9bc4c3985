/*
 * Prepares a mesh for collision queries as a cached computation. It optionally transforms and
 * offsets the input, then requests collideable meshes, and it releases them when the cache
 * destroys the result. The parameter tuple holds the transform, the offset, and two values passed
 * on to RequestCollideableMeshes.
 */
using Dental.Utils.Core;
using System.Numerics;
using Dental.VisLibPP.Core;
using System.Threading.Tasks;
using static System.Math;

namespace Dental.VisLib.Core
{
    using MCC_Params = System.Tuple<System.Numerics.Matrix4x4, float, float, float>;

    /// <summary>
    /// A singleton for computuing collisions 
    /// </summary>
    [Singleton]
    public class MeshCollisionsCC : CoreComputationCache<MCC_Params>
    {
        /// <summary>
        /// If requestFor offset is less than this value the offset procedure is omitted.
        /// </summary>
        public float OffsetTolerance = 0.00001f;
        /// <summary>
        /// Private construction.
        /// </summary>
        private MeshCollisionsCC()
        {
        }

        /// <summary>
        /// The steps run in order and the first failed step returns false. An identity matrix skips
        /// the transform, and an offset within OffsetTolerance skips the offset: 0.000005 is
        /// skipped under the default of 0.00001.
        /// </summary>
        protected override async Task<bool> ComputeResultAsync(eDentalObject input, MCC_Params param)
        {
            var m = param.Item1;
            if (!m.IsIdentity)
            {
                var s = Tools.Transform(m, new[] { input }, true);
                if (!await s.WaitUntilFinishedAndReportStatusEx())
                    return false;
            }

            var off = param.Item2;
            if (Abs(off) > OffsetTolerance)
            {
                var s2 = Tools.Offset(input, off);
                if (!await s2.WaitUntilFinishedAndReportStatusEx())
                    return false;
            }

            return await Tools.RequestCollideableMeshes(new[] { input }, param.Item3, param.Item4).WaitUntilFinishedAndReportStatusEx();
        }

        protected override Task<bool> DestroyResultAsync(eDentalObject result)
        {
            return Tools.ReleaseCollideableMeshes(new[] { result }).WaitUntilFinishedAndReportStatusEx();
        }

        /// <summary>
        /// Singleton implementation.
        /// </summary>
        public static MeshCollisionsCC Instance => Nested.SingletonInstance;

        /// <summary>
        /// The instance is created by this nested class's static constructor on the first access to
        /// Instance.
        /// </summary>
        private class Nested
        {
            internal static readonly MeshCollisionsCC SingletonInstance;

            static Nested()
            {
                SingletonInstance = new MeshCollisionsCC();
            }
        }
    }
}
