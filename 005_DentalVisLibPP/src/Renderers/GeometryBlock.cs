using System;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;

namespace Dental.VisLibPP.Renderers
{
    /// <summary>
    /// A mesh shared by many renderers (the arrow, ring and box shapes of the handles): its
    /// vertices and indices and their GPU buffers, made once.
    /// </summary>
    public class GeometryBlock : IDisposable
    {
        public GeometryBlock(DX_Context context, Vertex[] vertices, int[] indices)
        {
            Vertices = vertices;
            Indices = indices;
            VertexBuffer = new DX_Buffer_Vertex<Vertex>(context, vertices);
            IndexBuffer = new DX_Buffer_Index(context, indices);
        }

        public Vertex[] Vertices { get; }

        public int[] Indices { get; }

        public DX_Buffer_Vertex<Vertex> VertexBuffer { get; }

        public DX_Buffer_Index IndexBuffer { get; }

        public void Dispose()
        {
            VertexBuffer?.Dispose();
            IndexBuffer?.Dispose();
        }
    }
}
