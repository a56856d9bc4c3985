using System.Numerics;
using System.Runtime.InteropServices;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// Constants of the slicing pass: the transformation into the raster's IJK space, the raster
    /// sizes (w, h, s, raster size), the raster strides and the slab range.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GPUSlicingArgs
    {
        public Matrix4x4 XYZ2IJK;
        public Vector4 Sizes;
        public Int4 Stride;
        public Int4 SlabRange;

        public GPUSlicingArgs(Matrix4x4 xyz2ijk, Vector4 sizes, Int4 stride, Int4 slabRange)
        {
            XYZ2IJK = xyz2ijk;
            Sizes = sizes;
            Stride = stride;
            SlabRange = slabRange;
        }
    }

    /// <summary>
    /// Constants of the flood-filling passes: raster sizes, strides, two argument vectors of the
    /// stage, the slab range and the strides of the 4-aligned raster.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GPUFloodFillingArgs
    {
        public Int4 Sizes;
        public Int4 Stride;
        public Int4 Args0;
        public Int4 Args1;
        public Int4 SlabRange;
        public Int4 StrideM4;

        public GPUFloodFillingArgs(Int4 sizes, Int4 stride, Int4 args0, Int4 args1, Int4 slabRange, Int4 strideM4)
        {
            Sizes = sizes;
            Stride = stride;
            Args0 = args0;
            Args1 = args1;
            SlabRange = slabRange;
            StrideM4 = strideM4;
        }
    }

    /// <summary>
    /// Constants of the carving pass: sizes (w, h, 0, item count) and the transformations between
    /// world (XYZ) and raster (IJK) space.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GPUCarvingArgs
    {
        public Int4 Sizes;
        public Matrix4x4 XYZ2IJK;
        public Matrix4x4 IJK2XYZ;

        public GPUCarvingArgs(Int4 sizes, Matrix4x4 xyz2ijk, Matrix4x4 ijk2xyz)
        {
            Sizes = sizes;
            XYZ2IJK = xyz2ijk;
            IJK2XYZ = ijk2xyz;
        }
    }

    /// <summary>
    /// Constants of the volume rendering pass: the inverse view projection, the camera position,
    /// the volume's three axes (scaled to its extent), the ray parameters (near, step, width,
    /// height), the volume sizes and strides. Each Vector3 is padded to a 16-byte register.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PerVolumeRendering
    {
        public Matrix4x4 InvViewProjection;
        public Vector3 CameraPosition;
        private readonly float _dummy0;
        public Vector3 AxisR;
        private readonly float _dummy1;
        public Vector3 AxisG;
        private readonly float _dummy2;
        public Vector3 AxisB;
        private readonly float _dummy3;
        public Vector4 Ray;
        public Int4 Sizes;
        public Int4 Stride;

        public PerVolumeRendering(Matrix4x4 invViewProjection, Vector3 cameraPosition, Vector3 axisR, Vector3 axisG, Vector3 axisB,
            Vector4 ray, Int4 sizes, Int4 stride)
        {
            InvViewProjection = invViewProjection;
            CameraPosition = cameraPosition;
            AxisR = axisR;
            AxisG = axisG;
            AxisB = axisB;
            Ray = ray;
            Sizes = sizes;
            Stride = stride;
            _dummy0 = _dummy1 = _dummy2 = _dummy3 = 0;
        }
    }
}
