/*
 * Renders triangular prisms. Each data item is a point (X,Y,Z) with a height in W, and SubIndices
 * groups items three at a time. On the GPU each item becomes one RaftType7Vertex that carries all
 * four components to the shaders, while ToLists builds the closed prism mesh on the CPU in global
 * space. Items load from 16-byte binary records or from hex text that may include an index list.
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

public class RaftType7Renderer : GeometryShaderRenderer<Vector4, RaftType7Vertex>
{
    private static readonly string[] GeometryShaders = {"RaftType7Mesh"};

    public RaftType7Renderer(D3DApp target) : base(target)
    {
    }

    protected override RaftType7Vertex[] ToVertices(Vector4 data)
    {
        // The whole Vector4, including the height in W, goes to the vertex shader unchanged.
        var result = new RaftType7Vertex[1];
        result[0] = new RaftType7Vertex(data);
        return result;
    }

    protected override string GetVertexShader()
    {
        return "RaftType7Mesh";
    }

    protected override string[] GetGeometryShaders()
    {
        return GeometryShaders;
    }

    protected override bool UseTriangles()
    {
        return true;
    }

    protected override bool UsePoints()
    {
        return false;
    }

    /// <summary>
    /// For each triple, the base triangle sits at the points and the top triangle sits at each
    /// point raised by its own W along local Z; for A = (1,2,0,3) the top corner is (1,2,3) before
    /// the global transform.
    /// </summary>
    public override void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global)
    {
        var color = new Color(Colors.White);

        var data = Data;
        var subIndices = SubIndices;
        // One or two leftover indices after the last full triple are ignored.
        for (var i = 0; i + 2 < subIndices.Length; i += 3)
        {
            var centerA = data[subIndices[i + 0]];
            var centerB = data[subIndices[i + 1]];
            var centerC = data[subIndices[i + 2]];

            var v1 = new Vertex(Vector3.Transform(centerA.XYZ(), global), Vector3.Zero, color, 0, -1);
            var v2 = new Vertex(Vector3.Transform(centerB.XYZ(), global), Vector3.Zero, color, 0, -1);
            var v3 = new Vertex(Vector3.Transform(centerC.XYZ(), global), Vector3.Zero, color, 0, -1);

            var v4 = new Vertex(Vector3.Transform(centerA.XYZ() + new Vector3(0f, 0f, centerA.W), global), Vector3.Zero,
                color, 0, -1);
            var v5 = new Vertex(Vector3.Transform(centerB.XYZ() + new Vector3(0f, 0f, centerB.W), global), Vector3.Zero,
                color, 0, -1);
            var v6 = new Vertex(Vector3.Transform(centerC.XYZ() + new Vector3(0f, 0f, centerC.W), global), Vector3.Zero,
                color, 0, -1);


            // k + 1 to k + 3 are the base corners A, B and C, and k + 4 to k + 6 are the matching
            // top corners.
            var k = dstV.Count - 1;
            dstV.Add(v1);
            dstV.Add(v2);
            dstV.Add(v3);

            dstV.Add(v4);
            dstV.Add(v5);
            dstV.Add(v6);


            dstI.Add(k + 1);
            dstI.Add(k + 2);
            dstI.Add(k + 3);

            // The top lists its corners as 4, 6, 5, the reverse of the base's order. The six
            // triangles after it pair each base edge with its top edge to form a side quad.
            dstI.Add(k + 4);
            dstI.Add(k + 6);
            dstI.Add(k + 5);

            dstI.Add(k + 1);
            dstI.Add(k + 4);
            dstI.Add(k + 2);

            dstI.Add(k + 2);
            dstI.Add(k + 4);
            dstI.Add(k + 5);

            dstI.Add(k + 2);
            dstI.Add(k + 5);
            dstI.Add(k + 3);

            dstI.Add(k + 3);
            dstI.Add(k + 5);
            dstI.Add(k + 6);

            dstI.Add(k + 3);
            dstI.Add(k + 6);
            dstI.Add(k + 1);

            dstI.Add(k + 1);
            dstI.Add(k + 6);
            dstI.Add(k + 4);
        }
    }

    public override int VerticesPerDataItem => 6;

    public override string GetTypeString()
    {
        return nameof(RaftType7Renderer);
    }

    public override int GetDataSize()
    {
        return 4 * 4;
    }

    public override void SerializeData(Vector4 data, List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.X));
        bytes.AddRange(BitConverter.GetBytes(data.Y));
        bytes.AddRange(BitConverter.GetBytes(data.Z));
        bytes.AddRange(BitConverter.GetBytes(data.W));
    }

    /// <summary>
    /// Reads four floats from a copy of pos, so the caller must advance by GetDataSize, which is
    /// 16.
    /// </summary>
    public override Vector4 DeserializeData(byte[] bytes, int pos)
    {
        var v1 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var v2 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var v3 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var v4 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        return new Vector4(v1, v2, v3, v4);
    }

    /// <summary>
    /// Text starting with V2; holds hex indices up to a second V2;, which must then be present,
    /// followed by hex floats. Without the leading marker the whole text is floats.
    /// </summary>
    public override void DeserializeFromText(string s)
    {
        int[] indices = null;
        if (s.StartsWith("V2;"))
        {
            s = s.Substring(3);
            var index = s.IndexOf("V2;", StringComparison.Ordinal);
            indices = s.Substring(0, index).SplitByIntoArray(8, i => new string(i).AsHexInt() ?? 0).ToArray();
            s = s.Substring(index);
        }

        if (s.StartsWith("V2;"))
            s = s.Substring(3);
        var floats = s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0);
        // Every four floats make one item. Without an index list the triples are consecutive, so
        // six items make prisms 0-1-2 and 3-4-5.
        var items = floats.SplitByIntoArray(4, p => new Vector4(p[0], p[1], p[2], p[3]));
        SetInstances(items);
        indices = indices ?? Enumerable.Range(0, Data.Count).ToArray();
        SubIndices = indices;
    }
}

/// <summary>
/// One four-float position element of 16 bytes, matching one serialized item.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 16)]
public struct RaftType7Vertex
{
    [VertexElement("SV_Position", 0, Vortice.DXGI.Format.R32G32B32A32_Float)]
    public readonly Vector4 Position;

    public RaftType7Vertex(Vector4 position)
    {
        Position = position;
    }
}
