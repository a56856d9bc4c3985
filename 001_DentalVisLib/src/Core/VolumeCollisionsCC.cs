/*
 * A singleton cache that turns a dental object into collision data. It places the mesh, voxelizes
 * it into a volume over its bounding box, optionally dilates the volume, and registers collideable
 * meshes built from it. Tuple parameters carry the placement matrix, the offset and an axial size.
 * DestroyResultAsync releases the meshes registered for an object.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Dental.VisLib.Core
{
    [Singleton]
    public partial class VolumeCollisionsCC : CoreComputationCache<Tuple<Matrix4x4, float, float, float>>
    {
        /// <summary>
        /// Offsets below this value are treated as exactly zero.
        /// </summary>
        public float OffsetTolerance = 0.00001f;
        VolumeCollisionsCC() { }

        async protected override Task<bool> ComputeResultAsync(eDentalObject input, Tuple<Matrix4x4, float, float, float> param)
        {
            var matrix = param.Item1;
            // An identity matrix skips the transform, and a failed transform aborts with false.
            if (!matrix.IsIdentity)
            {
                var applyPlacement = Tools.Transform(matrix, new[] { input });
                if (!await applyPlacement.WaitUntilFinishedAndReportStatusEx())
                {
                    return false;
                }
            }

            var meshData = await Tools.GetMesh(input).WaitUntilFinishedAndGetResultEx();
            if (null == meshData)
            {
                return false;
            }
            // Flat vertex floats are grouped in threes into Vector3 values.
            var v = meshData.Vertices.SplitByIntoArray(3, v_ => v_.ToVector3()).ToArray();
            var i = meshData.Faces.ToArray();

            var offsetD = param.Item2;
            if (offsetD < OffsetTolerance) offsetD = 0;

            var bb = new QuickBoundingBox(v);
            // The box is enlarged by the offset so that the dilated volume still fits inside the
            // slicing region.
            var ebb = bb.Enlarge(offsetD);

            // Item3 is quartered and scaled by 1000, then truncated, so 0.2 gives 50.
            var maxAxialD = (int)(param.Item3 * 0.25f * 1000f);
            var rq = new SlicingRequest(ebb, new(maxAxialD), null, null, false)
            {
                StorePlanes = false,
                StoreTriangles = false,
                StoreHeightMap = false,
                StoreVolume = true
            };

            // The dilation kernel is added only for a nonzero offset, using the same offset value
            // as the box enlargement.
            if (offsetD >= OffsetTolerance)
            {
                rq.MorphologyKernelsAfterFilling.Add(
                    new MorphologyKernel(
                        (decimal)offsetD,
                        EMorphologyResult.dilated,
                        EMorphologyResult.volumeKeeping));
            }

            rq.Vertices = v;
            rq.Indices = i;
            // Slicing runs on a thread-pool thread rather than the caller's context.
            var result = await Task.Run(() =>
            {
                return D3DApp.MainInstance.Slice(rq);
            });
            // The sliced volume and the offset decide the result, which is the success status of
            // the collideable-mesh request.
            return await Tools.RequestCollideableMeshes(input, result, offsetD, false).WaitUntilFinishedAndReportStatusEx();
        }

        async protected override Task<bool> DestroyResultAsync(eDentalObject result)
        {
            return await Tools.ReleaseCollideableMeshes(new eDentalObject[] { result }).WaitUntilFinishedAndReportStatusEx();
        }
    }
}
