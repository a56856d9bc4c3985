/*
 * Bundles the GPU buffers, textures and size vectors that one slicing run passes between its
 * stages, along with its slab settings. Most members are fixed at construction. Clusters,
 * ProgressReporter, the NoFF buffers and the slab override can change afterwards. GetActualSlabs
 * and GetActualMaxSlice turn the request's slab settings into a slab count and a limit along Z.
 */
using System;
using Dental.Utils.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Buffers;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp
    {
        private class InternalSlicingParameters
        {
            public readonly DX_Buffer_Raw<uint> ReducedRasterBuffer;
            public readonly DX_Buffer_Raw<uint> MorphologyRasterBuffer;
            public readonly DX_Texture2D_GPU<Int2> MorphologyTexture1;
            public readonly DX_Texture2D_GPU<Int2> MorphologyTexture2;
            public readonly SlicingRequest SlicingRequest;
            public readonly Int4 RawSizes;
            public readonly Int3 DataSizes;
            public readonly Int4 Stride;
            public readonly Int4 StrideM4;
            public readonly int ReducedS;
            private readonly int _slabs;
            /// <summary>
            /// Set through SetActualSlabs; while it is null, the slab count comes from the request.
            /// </summary>
            private int? _actualSlabs;


            public readonly DX_Texture2D_DS<float> DM;
            public readonly DX_Texture2D_RT<uint> RT;

            public readonly DX_Buffer_Constant<GPUSlicingArgs> SlicingArgs;
            public readonly DX_Buffer_Constant<GPUFloodFillingArgs> FloodFillArgs;

            public readonly DX_Buffer_Vertex<SlicingVertex> VBuffer;
            public readonly DX_Buffer_Index IBuffer;

            public readonly int SlabSize;
            public readonly Int3 VolumeSizes;

            public int Clusters;
            public ProgressRegion ProgressReporter;

            /// <summary>
            /// The constructor does not set these, so they are null until assigned elsewhere.
            /// </summary>
            internal DX_Buffer_Structured<uint> NoFF_CountBuffer;
            internal DX_Buffer_Structured<uint> NoFF_IntersectionBuffer;

            public int GetActualSlabs()
            {
                // Without Unslab the count is always one, and both the override and the requested
                // count are ignored.
                if (!SlicingRequest.Unslab) return 1;
                var actualSlabs = _actualSlabs;
                if (actualSlabs is null) return _slabs;
                return actualSlabs.Value;
            }
            /// <summary>
            /// Caps slabs times slab size at the volume depth. With Z = 300 and SlabSize 64, four
            /// slabs give 256, and five give min(320, 300) = 300.
            /// </summary>
            public int GetActualMaxSlice() => Math.Min(VolumeSizes.Z, GetActualSlabs() * SlabSize);
            public void SetActualSlabs(int value) => _actualSlabs = value;


            public InternalSlicingParameters(Int4 rawSizes, Int4 stride,
                Int4 strideM4, int reducedS,
                SlicingRequest slicingRequest,
                DX_Buffer_Raw<uint> reducedRasterBuffer,
                DX_Buffer_Raw<uint> morphologyRasterBuffer,
                DX_Texture2D_GPU<Int2> morphologyTexture1,
                DX_Texture2D_GPU<Int2> morphologyTexture2,
                DX_Texture2D_DS<float> dm, DX_Texture2D_RT<uint> rt,
                DX_Buffer_Constant<GPUSlicingArgs> slicingArgs,
                DX_Buffer_Vertex<SlicingVertex> vBuffer,
                DX_Buffer_Index iBuffer,
                int slabSize,
                DX_Buffer_Constant<GPUFloodFillingArgs> floodFillArgs,
                Int3 volumeSizes)
            {
                RawSizes = rawSizes;
                Stride = stride;
                StrideM4 = strideM4;
                ReducedS = reducedS;
                SlicingRequest = slicingRequest;
                ReducedRasterBuffer = reducedRasterBuffer;
                MorphologyRasterBuffer = morphologyRasterBuffer;
                MorphologyTexture1 = morphologyTexture1;
                MorphologyTexture2 = morphologyTexture2;
                // Read once here, so the stored slab count does not follow later changes to the
                // request.
                _slabs = SlicingRequest.GetSlabs();
                DM = dm;
                RT = rt;
                SlicingArgs = slicingArgs;
                VBuffer = vBuffer;
                IBuffer = iBuffer;
                SlabSize = slabSize;
                FloodFillArgs = floodFillArgs;
                VolumeSizes = volumeSizes;
                // Each raw extent loses 4 and is integer-divided by the matching AA factor: a raw
                // X of 261 with AA.X 2 gives (261 - 4) / 2 = 128.
                DataSizes = new(
                    (rawSizes.X - 4) / slicingRequest.AA.X,
                    (rawSizes.Y - 4) / slicingRequest.AA.Y,
                    (rawSizes.Z - 4) / slicingRequest.AA.Z);
            }
        }
    }
}
