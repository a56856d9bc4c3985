/*
 * Draws the carved cells of a checkerboard carving pattern in two ways. ToVertices turns each (M,
 * D) item into one point vertex carrying its centre and size, for the geometry-shader path.
 * ToLists instead builds two triangles per cell into shared CPU-side lists. GetDataSize,
 * SerializeData and DeserializeData agree on a five-float binary record, and DeserializeFromText
 * reads the same five floats from hex text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// Carved cells of a carving pattern (checkerboard): each item is a rectangle in the XY plane,
/// centred on M, D.X wide along X and D.Y along Y.
/// </summary>
public class CarvingType1Renderer : GeometryShaderRenderer<(Vector3 M, Vector2 D), CarvingType1Vertex>
{
    private static readonly string[] GeometryShaders = {"CarvingType1Mesh"};

    public CarvingType1Renderer(D3DApp target) : base(target)
    {
    }

    /// <summary>
    /// One vertex per item, so the centre and size travel to the GPU unexpanded.
    /// </summary>
    protected override CarvingType1Vertex[] ToVertices((Vector3 M, Vector2 D) data) => [new CarvingType1Vertex(data.M, data.D)];

    protected override string GetVertexShader() => "CarvingType1Mesh";

    protected override string[] GetGeometryShaders() => GeometryShaders;

    protected override bool UseTriangles() => false;

    protected override bool UsePoints() => true;

    /// <summary>
    /// Each cell is two triangles, wound so the face points along +Z.
    /// </summary>
    public override void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global)
    {
        var color = new Color(Colors.White);
        // One normal serves every cell, since all cells lie in the XY plane; normalizing after
        // TransformNormal keeps it unit length even when global scales.
        var normal = Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, global));
        foreach (var (m, d) in Data)
        {
            // These are half extents. For D = (2, 1), h = (1, 0.5), and the corners around M are
            // (-1, -0.5), (1, -0.5), (1, 0.5) and (-1, 0.5).
            var h = new Vector3(d.X * 0.5f, d.Y * 0.5f, 0);
            // Indices are offsets into the whole list, which may already hold other geometry, so
            // the base is read before this cell's corners are added.
            var k = dstV.Count;
            dstV.Add(new Vertex(Vector3.Transform(m + new Vector3(-h.X, -h.Y, 0), global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(m + new Vector3(h.X, -h.Y, 0), global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(m + new Vector3(h.X, h.Y, 0), global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(m + new Vector3(-h.X, h.Y, 0), global), normal, color, 0, -1));
            dstI.AddRange([k, k + 1, k + 2, k, k + 2, k + 3]);
        }
    }

    public override int VerticesPerDataItem => 4;

    public override string GetTypeString() => nameof(CarvingType1Renderer);

    /// <summary>
    /// 20 bytes: M.X, M.Y, M.Z, D.X, D.Y, in the order SerializeData writes them and
    /// DeserializeData reads them.
    /// </summary>
    public override int GetDataSize() => 5 * 4;

    public override void SerializeData((Vector3 M, Vector2 D) data, List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.M.X));
        bytes.AddRange(BitConverter.GetBytes(data.M.Y));
        bytes.AddRange(BitConverter.GetBytes(data.M.Z));
        bytes.AddRange(BitConverter.GetBytes(data.D.X));
        bytes.AddRange(BitConverter.GetBytes(data.D.Y));
    }

    public override (Vector3 M, Vector2 D) DeserializeData(byte[] bytes, int pos)
    {
        var f = new float[5];
        // pos advances 4 bytes per float, so 20 bytes must remain from pos or ToSingle throws.
        for (int i = 0; i < f.Length; i++, pos += 4)
            f[i] = BitConverter.ToSingle(bytes, pos);
        return (new Vector3(f[0], f[1], f[2]), new Vector2(f[3], f[4]));
    }

    /// <summary>
    /// "V2;" and then 8 hex characters per float, 5 floats per cell.
    /// </summary>
    public override void DeserializeFromText(string s)
    {
        if (s.StartsWith("V2;"))
            s = s.Substring(3);
        // A chunk that AsHexFloat cannot read becomes 0 instead of stopping the parse.
        var floats = s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0);
        SetInstances(floats.SplitByIntoArray(5, p => (new Vector3(p[0], p[1], p[2]), new Vector2(p[3], p[4]))));
    }
}

/// <summary>
/// Point vertex of the GPU path: 12 bytes of position and 8 of size, 20 bytes per vertex.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct CarvingType1Vertex
{
    [VertexElement("POSITION", 0, Vortice.DXGI.Format.R32G32B32_Float)]
    public readonly Vector3 Position;

    [VertexElement("TEXCOORD", 0, Vortice.DXGI.Format.R32G32_Float)]
    public readonly Vector2 Size;

    public CarvingType1Vertex(Vector3 position, Vector2 size)
    {
        Position = position;
        Size = size;
    }
}
