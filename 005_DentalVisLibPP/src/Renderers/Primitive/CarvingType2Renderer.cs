/*
 * Draws carved grooves as strips between two points, each D wide. ToVertices passes A, B and the
 * width as one point vertex for the geometry-shader path. ToLists builds each strip on the CPU as
 * a quad whose long sides run parallel to A-B in the XY plane. The binary record is seven floats,
 * and text input carries the same seven floats as hex.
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
/// Carved grooves of a carving pattern (hatching, Hilbert curve): each item is a strip in the XY
/// plane from A to B, D wide.
/// </summary>
public class CarvingType2Renderer : GeometryShaderRenderer<(Vector3 A, Vector3 B, float D), CarvingType2Vertex>
{
    private static readonly string[] GeometryShaders = {"CarvingType2Mesh"};

    public CarvingType2Renderer(D3DApp target) : base(target)
    {
    }

    protected override CarvingType2Vertex[] ToVertices((Vector3 A, Vector3 B, float D) data) => [new CarvingType2Vertex(data.A, data.B, data.D)];

    protected override string GetVertexShader() => "CarvingType2Mesh";

    protected override string[] GetGeometryShaders() => GeometryShaders;

    protected override bool UseTriangles() => false;

    protected override bool UsePoints() => true;

    /// <summary>
    /// Each groove is two triangles; its sides run D/2 off the line A-B, across it in the XY
    /// plane. A groove of zero length has no sides and gives no triangles.
    /// </summary>
    public override void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global)
    {
        var color = new Color(Colors.White);
        var normal = Vector3.Normalize(Vector3.TransformNormal(Vector3.UnitZ, global));
        foreach (var (a, b, d) in Data)
        {
            // Only the XY direction counts here; the corners keep A's and B's own Z, but Z plays
            // no part in the width direction.
            var along = new Vector3(b.X - a.X, b.Y - a.Y, 0);
            // Normalizing a zero vector would give NaN corners.
            if (along.LengthSquared() == 0) continue;
            // Cross(UnitZ, along) is along turned 90 degrees to the left in XY. For A = (0, 0, 0),
            // B = (4, 0, 0) and D = 2: along = (4, 0, 0), side = (0, 1, 0), and the corners are
            // (0, -1), (4, -1), (4, 1), (0, 1), counterclockwise seen from +Z.
            var side = Vector3.Normalize(Vector3.Cross(Vector3.UnitZ, along)) * (d * 0.5f);
            // The base index is read before the corners are added, because the lists may hold
            // earlier geometry; a skipped groove adds neither vertices nor indices.
            var k = dstV.Count;
            dstV.Add(new Vertex(Vector3.Transform(a - side, global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(b - side, global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(b + side, global), normal, color, 0, -1));
            dstV.Add(new Vertex(Vector3.Transform(a + side, global), normal, color, 0, -1));
            dstI.AddRange([k, k + 1, k + 2, k, k + 2, k + 3]);
        }
    }

    public override int VerticesPerDataItem => 4;

    public override string GetTypeString() => nameof(CarvingType2Renderer);

    /// <summary>
    /// 28 bytes: A, B, then D, in SerializeData's order.
    /// </summary>
    public override int GetDataSize() => 7 * 4;

    public override void SerializeData((Vector3 A, Vector3 B, float D) data, List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.A.X));
        bytes.AddRange(BitConverter.GetBytes(data.A.Y));
        bytes.AddRange(BitConverter.GetBytes(data.A.Z));
        bytes.AddRange(BitConverter.GetBytes(data.B.X));
        bytes.AddRange(BitConverter.GetBytes(data.B.Y));
        bytes.AddRange(BitConverter.GetBytes(data.B.Z));
        bytes.AddRange(BitConverter.GetBytes(data.D));
    }

    public override (Vector3 A, Vector3 B, float D) DeserializeData(byte[] bytes, int pos)
    {
        var f = new float[7];
        for (int i = 0; i < f.Length; i++, pos += 4)
            f[i] = BitConverter.ToSingle(bytes, pos);
        return (new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]), f[6]);
    }

    /// <summary>
    /// "V2;" and then 8 hex characters per float, 7 floats per groove.
    /// </summary>
    public override void DeserializeFromText(string s)
    {
        if (s.StartsWith("V2;"))
            s = s.Substring(3);
        // An unreadable 8-character chunk turns into 0.
        var floats = s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0);
        // Each group of seven floats is A, B and the width.
        SetInstances(floats.SplitByIntoArray(7, p => (new Vector3(p[0], p[1], p[2]), new Vector3(p[3], p[4], p[5]), p[6])));
    }
}

/// <summary>
/// GPU point vertex: the two ends as POSITION 0 and 1 and the width as TEXCOORD 0, 28 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct CarvingType2Vertex
{
    [VertexElement("POSITION", 0, Vortice.DXGI.Format.R32G32B32_Float)]
    public readonly Vector3 A;

    [VertexElement("POSITION", 1, Vortice.DXGI.Format.R32G32B32_Float)]
    public readonly Vector3 B;

    [VertexElement("TEXCOORD", 0, Vortice.DXGI.Format.R32_Float)]
    public readonly float Width;

    public CarvingType2Vertex(Vector3 a, Vector3 b, float width)
    {
        A = a;
        B = b;
        Width = width;
    }
}
