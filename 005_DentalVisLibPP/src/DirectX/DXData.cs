/*
 * Defines value types whose memory layout mirrors GPU data: point cloud vertices, highlight
 * points, and list nodes whose fields are readonly. Sequential layout with 4-byte packing keeps
 * the field order and offsets fixed.
 */
using System.Runtime.InteropServices;
using System.Numerics;
using Dental.Utils;
using Vortice.DXGI;
using Vector4 = System.Numerics.Vector4;

namespace Dental.VisLibPP.DirectX
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PointCloud
    {
        [VertexElement("SV_Position", 0, Format.R32G32B32_Float)]
        public Vector3 Position;
        /// <summary>
        /// _dummy0 and _dummy1 pad Position and Normal to 16 bytes each, so the whole struct is 48
        /// bytes.
        /// </summary>
        private readonly float _dummy0;
        [VertexElement("NORMAL", 0, Format.R32G32B32_Float)]
        public Vector3 Normal;
        private readonly float _dummy1;
        /// <summary>
        /// R32G32_UInt carries the 64-bit id as two 32-bit unsigned parts.
        /// </summary>
        [VertexElement("COLOR", 0, Format.R32G32_UInt)]
        public ulong SnapshotID;
        [VertexElement("TEXCOORD", 0, Format.R32_Float)]
        public float Confidence;
        private readonly float _dummy2;
    }

    /// <summary>
    /// Two Vector4 fields make 32 bytes; a C# struct is laid out sequentially by default.
    /// </summary>
    public struct HighlightPoint
    {
        public Vector4 XYZR;
        public Vector4 Color;
    }

    /// <summary>
    /// Eight 4-byte fields make 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct OITListNode
    {
        public readonly int Color;
        public readonly int Color2;
        public readonly float Depth;
        public readonly uint Coverage;
        public readonly uint RendererID;
        public readonly uint Next;
        public readonly uint TriangleID;
        public readonly float dummy;
    }

    /// <summary>
    /// Fields of 4+4+4+4+12+4 bytes make 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HitTestListNode
    {
        public readonly uint InstanceID;
        public readonly float Depth;
        public readonly uint RendererID;
        public readonly int PrimitiveID;
        public readonly Vector3 Normal;
        public readonly uint Next;
    }
}
