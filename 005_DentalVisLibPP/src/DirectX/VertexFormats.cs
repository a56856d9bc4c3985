/*
 * Defines the vertex and per-instance layouts used for drawing with Direct3D. Each struct is
 * sequential, and each field is tagged with a shader semantic, a semantic index and a DXGI format,
 * so the field order and sizes are the byte layout the shaders read. The per-vertex structs carry
 * positions and texture coordinates. The per-instance structs carry a 4x4 transformation split
 * into four row vectors, some add a second matrix for normals, and all add scalar extras such as
 * the y shrink. Matrices are stored row by row, M11..M14 first, and TransformedVertex.Transform
 * rebuilds them in that same order.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Vertex of the slicing passes: only the position, as a point (w = 1).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    public struct SlicingVertex
    {
        /// <summary>
        /// This single 16-byte float4 makes the struct 16 bytes long with no padding.
        /// </summary>
        [VertexElement("SV_Position", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 Position;

        public SlicingVertex(Vector3 position)
        {
            // With w = 1, a 4x4 transformation's translation applies to the point; for example,
            // (1, 2, 3) becomes (1, 2, 3, 1).
            Position = new Vector4(position, 1f);
        }

        public SlicingVertex(Vector4 position)
        {
            // The given w is kept as is; pass w = 1 for a point, as the Vector3 overload does.
            Position = position;
        }
    }

    /// <summary>
    /// Vertex of a screen-space quad that samples a volume: clip-space position and a 3D texture
    /// coordinate (w unused).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    public struct SliceVertex
    {
        [VertexElement("SV_Position", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 Position;

        /// <summary>
        /// Two float4 fields make the stride 32 bytes.
        /// </summary>
        [VertexElement("TEXCOORD", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 UV;

        public SliceVertex(Vector4 position, Vector4 uv)
        {
            Position = position;
            UV = uv;
        }
    }

    /// <summary>
    /// Vertex of a screen-space quad: clip-space position, texture coordinate and an opacity.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ScreenVertex
    {
        [VertexElement("SV_Position", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 Position;

        /// <summary>
        /// Position (16 bytes), UV (8) and Opacity (4) together come to 28 bytes.
        /// </summary>
        [VertexElement("TEXCOORD", 0, Format.R32G32_Float)]
        public readonly Vector2 UV;

        [VertexElement("TEXCOORD", 1, Format.R32_Float)]
        public readonly float Opacity;

        /// <summary>
        /// This field is never read; it takes the struct from 28 to 32 bytes, two whole 16-byte
        /// rows.
        /// </summary>
        private readonly float _dummy;

        public ScreenVertex(Vector4 position, Vector2 uv, float opacity)
        {
            Position = position;
            UV = uv;
            Opacity = opacity;
            // Sets the padding to zero so its bytes are defined.
            _dummy = 0;
        }
    }

    /// <summary>
    /// Per-instance data of the slicing passes: the rows of the instance's vertex transformation
    /// and its y shrink.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TransformedVertex
    {
        /// <summary>
        /// The four rows share the INSTANCE_V semantic and are told apart by index 0 to 3, in row
        /// order.
        /// </summary>
        [VertexElement("INSTANCE_V", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 V0;
        [VertexElement("INSTANCE_V", 1, Format.R32G32B32A32_Float)]
        public readonly Vector4 V1;
        [VertexElement("INSTANCE_V", 2, Format.R32G32B32A32_Float)]
        public readonly Vector4 V2;
        [VertexElement("INSTANCE_V", 3, Format.R32G32B32A32_Float)]
        public readonly Vector4 V3;
        /// <summary>
        /// With Pack = 4 the struct is 4 x 16 + 4 = 68 bytes, and nothing follows YShrink.
        /// </summary>
        [VertexElement("INSTANCE_Y", 0, Format.R32_Float)]
        public readonly float YShrink;

        /// <summary>
        /// The matrix is only read here; its rows are written out in M11..M44 order, the same order
        /// Transform reads them back.
        /// </summary>
        public TransformedVertex(ref Matrix4x4 mV, float yShrink)
        {
            V0 = new Vector4(mV.M11, mV.M12, mV.M13, mV.M14);
            V1 = new Vector4(mV.M21, mV.M22, mV.M23, mV.M24);
            V2 = new Vector4(mV.M31, mV.M32, mV.M33, mV.M34);
            V3 = new Vector4(mV.M41, mV.M42, mV.M43, mV.M44);
            YShrink = yShrink;
        }

        /// <summary>
        /// The same instance with m applied after its transformation.
        /// </summary>
        public TransformedVertex Transform(ref Matrix4x4 m)
        {
            // Rebuilds the matrix from V0..V3 row by row and multiplies it on the right. With
            // System.Numerics row vectors, a point p becomes (p * old) * m. With m = identity, the
            // result equals this instance.
            var mV = new Matrix4x4(V0.X, V0.Y, V0.Z, V0.W, V1.X, V1.Y, V1.Z, V1.W, V2.X, V2.Y, V2.Z, V2.W, V3.X, V3.Y, V3.Z, V3.W) * m;
            // The y shrink is carried over unchanged; only the matrix changes.
            return new TransformedVertex(ref mV, YShrink);
        }
    }

    /// <summary>
    /// Per-instance data of instanced drawing: the rows of the vertex and normal transformations
    /// and the y shrink.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TransformedInstance
    {
        [VertexElement("INSTANCE_V", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 V0;
        [VertexElement("INSTANCE_V", 1, Format.R32G32B32A32_Float)]
        public readonly Vector4 V1;
        [VertexElement("INSTANCE_V", 2, Format.R32G32B32A32_Float)]
        public readonly Vector4 V2;
        [VertexElement("INSTANCE_V", 3, Format.R32G32B32A32_Float)]
        public readonly Vector4 V3;
        /// <summary>
        /// The normal transformation follows the vertex one and is stored in the same row order.
        /// </summary>
        [VertexElement("INSTANCE_N", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 N0;
        [VertexElement("INSTANCE_N", 1, Format.R32G32B32A32_Float)]
        public readonly Vector4 N1;
        [VertexElement("INSTANCE_N", 2, Format.R32G32B32A32_Float)]
        public readonly Vector4 N2;
        [VertexElement("INSTANCE_N", 3, Format.R32G32B32A32_Float)]
        public readonly Vector4 N3;
        /// <summary>
        /// Layout: 8 x 16 + 4 = 132 bytes.
        /// </summary>
        [VertexElement("INSTANCE_Y", 0, Format.R32_Float)]
        public readonly float YShrink;

        /// <summary>
        /// Both matrices are only read; the caller supplies the normal matrix, and nothing here
        /// derives it from mV.
        /// </summary>
        public TransformedInstance(ref Matrix4x4 mV, ref Matrix4x4 mN, float yShrink)
        {
            V0 = new Vector4(mV.M11, mV.M12, mV.M13, mV.M14);
            V1 = new Vector4(mV.M21, mV.M22, mV.M23, mV.M24);
            V2 = new Vector4(mV.M31, mV.M32, mV.M33, mV.M34);
            V3 = new Vector4(mV.M41, mV.M42, mV.M43, mV.M44);
            N0 = new Vector4(mN.M11, mN.M12, mN.M13, mN.M14);
            N1 = new Vector4(mN.M21, mN.M22, mN.M23, mN.M24);
            N2 = new Vector4(mN.M31, mN.M32, mN.M33, mN.M34);
            N3 = new Vector4(mN.M41, mN.M42, mN.M43, mN.M44);
            YShrink = yShrink;
        }
    }

    /// <summary>
    /// Per-instance data of material-instanced drawing: the transformations, the instance's
    /// material and renderer IDs, its depth bias and y shrink.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MaterialTransformedInstance
    {
        [VertexElement("INSTANCE_V", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 V0;
        [VertexElement("INSTANCE_V", 1, Format.R32G32B32A32_Float)]
        public readonly Vector4 V1;
        [VertexElement("INSTANCE_V", 2, Format.R32G32B32A32_Float)]
        public readonly Vector4 V2;
        [VertexElement("INSTANCE_V", 3, Format.R32G32B32A32_Float)]
        public readonly Vector4 V3;
        [VertexElement("INSTANCE_N", 0, Format.R32G32B32A32_Float)]
        public readonly Vector4 N0;
        [VertexElement("INSTANCE_N", 1, Format.R32G32B32A32_Float)]
        public readonly Vector4 N1;
        [VertexElement("INSTANCE_N", 2, Format.R32G32B32A32_Float)]
        public readonly Vector4 N2;
        [VertexElement("INSTANCE_N", 3, Format.R32G32B32A32_Float)]
        public readonly Vector4 N3;
        /// <summary>
        /// The integer fields use R32_SInt, so they reach the shader as ints, not floats.
        /// </summary>
        [VertexElement("INSTANCE_M", 0, Format.R32_SInt)]
        public readonly int MaterialID;
        [VertexElement("INSTANCE_R", 0, Format.R32_SInt)]
        public readonly int RendererID;
        [VertexElement("INSTANCE_Z", 0, Format.R32_Float)]
        public readonly float ZBias;
        /// <summary>
        /// Layout: 128 bytes of matrices, then MaterialID, RendererID, ZBias and YShrink at 4 bytes
        /// each, 144 bytes in all.
        /// </summary>
        [VertexElement("INSTANCE_Y", 0, Format.R32_Float)]
        public readonly float YShrink;

        public MaterialTransformedInstance(ref Matrix4x4 mV, ref Matrix4x4 mN, int materialID, int rendererID, float zBias, float yShrink)
        {
            V0 = new Vector4(mV.M11, mV.M12, mV.M13, mV.M14);
            V1 = new Vector4(mV.M21, mV.M22, mV.M23, mV.M24);
            V2 = new Vector4(mV.M31, mV.M32, mV.M33, mV.M34);
            V3 = new Vector4(mV.M41, mV.M42, mV.M43, mV.M44);
            N0 = new Vector4(mN.M11, mN.M12, mN.M13, mN.M14);
            N1 = new Vector4(mN.M21, mN.M22, mN.M23, mN.M24);
            N2 = new Vector4(mN.M31, mN.M32, mN.M33, mN.M34);
            N3 = new Vector4(mN.M41, mN.M42, mN.M43, mN.M44);
            MaterialID = materialID;
            RendererID = rendererID;
            ZBias = zBias;
            YShrink = yShrink;
        }
    }
}
