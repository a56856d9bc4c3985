/*
 * Turns raft profile data into geometry. Each data item is a 2D point with a 2D direction, two
 * heights and three offsets along that direction, and SubIndices pairs items into segments. On the
 * GPU each item becomes one RaftType6Vertex that the named vertex and geometry shaders expand,
 * while ToLists builds a segment mesh on the CPU in global space. Items load from 36-byte binary
 * records or from hex text that may carry its own pair list, and GetOutlines walks the same pairs
 * to chain segments into point lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// In the data tuple, xyzd packs the point (X,Y) and the direction (Z,W), xy holds two heights, and
/// f holds three offsets applied along the normalized direction.
/// </summary>
public class RaftType6Renderer : GeometryShaderRenderer<(Vector4 xyzd, Vector2 xy, Vector3 f), RaftType6Vertex>, IContourTraced
{
    private static readonly string[] GeometryShaders = { "RaftType6MeshA", "RaftType6MeshB" };

    public RaftType6Renderer(D3DApp target) : base(target)
    {
    }

    protected override RaftType6Vertex[] ToVertices((Vector4 xyzd, Vector2 xy, Vector3 f) data)
    {
        // No expansion happens here: the point, direction, heights and offsets pass unchanged into
        // the four vertex fields for the shaders.
        return new RaftType6Vertex[]
        {
            new(new Vector2(data.xyzd.X, data.xyzd.Y), new Vector2(data.xyzd.Z, data.xyzd.W), data.xy, data.f)
        };
    }

    protected override string GetVertexShader()
    {
        return "RaftType6Mesh";
    }

    protected override string[] GetGeometryShaders()
    {
        return GeometryShaders;
    }

    protected override bool UseTriangles()
    {
        return false;
    }

    protected override bool UsePoints()
    {
        return false;
    }

    /// <summary>
    /// Each index pair yields a 10-vertex band plus a 6-vertex cap, built in local space and then
    /// transformed by global; every vertex has a zero normal and a white color.
    /// </summary>
    public override void ToLists(List<Vertex> dstV, List<int> dstI, Matrix4x4 global)
    {
        var color = new Color(Colors.White);

        var data = Data;
        var subIndices = SubIndices;
        // Indices are read two at a time, so an odd trailing index is ignored; for SubIndices
        // [0,1,1,2] the segments are 0-1 and 1-2.
        for (var i = 0; i + 1 < subIndices.Length; i += 2)
        {
            var (start, startParams, startMidNormals) = data[subIndices[i + 0]];
            var (end, endParams, endMidNormals) = data[subIndices[i + 1]];

            var p1 = new Vector3(start.X, start.Y, 0);
            var p2 = new Vector3(end.X, end.Y, 0);

            // The direction gets z = 0, so every offset is horizontal before the transform. A
            // direction of (0,2) becomes (0,1); with point (1,0), height xy.X = 3 and f.X = 0.5,
            // v3 lands at (1,0.5,3).
            var n1 = new Vector3(start.Z, start.W, 0).PatchedNormalize();
            var n2 = new Vector3(end.Z, end.W, 0).PatchedNormalize();

            // Vertices come in start/end pairs that form five rows: height xy.X with no offset,
            // xy.X with offset f.X, xy.Y with f.Y, xy.Y with f.Z, and height 0 with f.Z.
            var v1 = new Vertex(Vector3.Transform(p1 + new Vector3(0, 0, startParams.X), global), Vector3.Zero, color,
                0, -1);
            var v2 = new Vertex(Vector3.Transform(p2 + new Vector3(0, 0, endParams.X), global), Vector3.Zero, color, 0,
                -1);
            var v3 = new Vertex(
                Vector3.Transform(p1 + new Vector3(0, 0, startParams.X) + n1 * startMidNormals.X, global),
                Vector3.Zero, color, 0, -1);
            var v4 = new Vertex(
                Vector3.Transform(p2 + new Vector3(0, 0, endParams.X) + n2 * endMidNormals.X, global), Vector3.Zero,
                color, 0, -1);
            var v5 = new Vertex(
                Vector3.Transform(p1 + new Vector3(0, 0, startParams.Y) + n1 * startMidNormals.Y, global),
                Vector3.Zero, color, 0, -1);
            var v6 = new Vertex(Vector3.Transform(p2 + new Vector3(0, 0, endParams.Y) + n2 * endMidNormals.Y, global),
                Vector3.Zero, color, 0, -1);
            var v7 = new Vertex(
                Vector3.Transform(p1 + new Vector3(0, 0, startParams.Y) + n1 * startMidNormals.Z, global),
                Vector3.Zero, color, 0, -1);
            var v8 = new Vertex(Vector3.Transform(p2 + new Vector3(0, 0, endParams.Y) + n2 * endMidNormals.Z, global),
                Vector3.Zero, color, 0, -1);
            var v9 = new Vertex(Vector3.Transform(p1 + n1 * startMidNormals.Z, global), Vector3.Zero, color, 0, -1);
            var v10 = new Vertex(Vector3.Transform(p2 + n2 * endMidNormals.Z, global), Vector3.Zero, color, 0, -1);

            // k is one below the first new vertex, so k + 1 through k + 10 address v1 through v10
            // whatever dstV already holds.
            var k = dstV.Count - 1;
            dstV.Add(v1);
            dstV.Add(v2);
            dstV.Add(v3);
            dstV.Add(v4);
            dstV.Add(v5);
            dstV.Add(v6);
            dstV.Add(v7);
            dstV.Add(v8);
            dstV.Add(v9);
            dstV.Add(v10);

            // Eight triangles, two per quad, join each row to the next, giving one continuous band
            // from v1/v2 to v9/v10.
            dstI.Add(k + 1);
            dstI.Add(k + 2);
            dstI.Add(k + 3);

            dstI.Add(k + 3);
            dstI.Add(k + 2);
            dstI.Add(k + 4);

            dstI.Add(k + 3);
            dstI.Add(k + 4);
            dstI.Add(k + 5);

            dstI.Add(k + 5);
            dstI.Add(k + 4);
            dstI.Add(k + 6);

            dstI.Add(k + 5);
            dstI.Add(k + 6);
            dstI.Add(k + 7);

            dstI.Add(k + 7);
            dstI.Add(k + 6);
            dstI.Add(k + 8);

            dstI.Add(k + 7);
            dstI.Add(k + 8);
            dstI.Add(k + 9);

            dstI.Add(k + 9);
            dstI.Add(k + 8);
            dstI.Add(k + 10);

            // Bottom cap
            v1 = new Vertex(Vector3.Transform(p1 + new Vector3(0, 0, startParams.X), global), Vector3.Zero, color, 0,
                -1);
            v2 = new Vertex(Vector3.Transform(p2 + new Vector3(0, 0, endParams.X), global), Vector3.Zero, color, 0,
                -1);
            // The cap reuses the segment's endpoints: one row at height xy.X without offset, and
            // two rows at height 0 offset by f.Y and f.Z.
            v3 = new Vertex(Vector3.Transform(p1 + n1 * startMidNormals.Y, global), Vector3.Zero, color, 0, -1);
            v4 = new Vertex(Vector3.Transform(p2 + n2 * endMidNormals.Y, global), Vector3.Zero, color, 0, -1);
            v5 = new Vertex(Vector3.Transform(p1 + n1 * startMidNormals.Z, global), Vector3.Zero, color, 0, -1);
            v6 = new Vertex(Vector3.Transform(p2 + n2 * endMidNormals.Z, global), Vector3.Zero, color, 0, -1);

            k = dstV.Count - 1;
            dstV.Add(v1);
            dstV.Add(v2);
            dstV.Add(v3);
            dstV.Add(v4);
            dstV.Add(v5);
            dstV.Add(v6);

            // The cap triangles list their second and third corners in swapped order compared with
            // the band (k+1, k+3, k+2 against k+1, k+2, k+3), which reverses their winding.
            dstI.Add(k + 1);
            dstI.Add(k + 3);
            dstI.Add(k + 2);

            dstI.Add(k + 2);
            dstI.Add(k + 3);
            dstI.Add(k + 4);

            dstI.Add(k + 3);
            dstI.Add(k + 5);
            dstI.Add(k + 4);

            dstI.Add(k + 4);
            dstI.Add(k + 5);
            dstI.Add(k + 6);
        }
    }

    public override int VerticesPerDataItem => 16;

    public override string GetTypeString()
    {
        return nameof(RaftType6Renderer);
    }

    public override int GetDataSize()
    {
        return 4 * 4 + 2 * 4 + 3 * 4;
    }

    /// <summary>
    /// Writes xyzd, then xy, then f through BitConverter, so the byte order is that of the running
    /// machine.
    /// </summary>
    public override void SerializeData((Vector4 xyzd, Vector2 xy, Vector3 f) data, List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.xyzd.X));
        bytes.AddRange(BitConverter.GetBytes(data.xyzd.Y));
        bytes.AddRange(BitConverter.GetBytes(data.xyzd.Z));
        bytes.AddRange(BitConverter.GetBytes(data.xyzd.W));
        bytes.AddRange(BitConverter.GetBytes(data.xy.X));
        bytes.AddRange(BitConverter.GetBytes(data.xy.Y));
        bytes.AddRange(BitConverter.GetBytes(data.f.X));
        bytes.AddRange(BitConverter.GetBytes(data.f.Y));
        bytes.AddRange(BitConverter.GetBytes(data.f.Z));
    }

    /// <summary>
    /// pos is a copy, so the caller must advance its own offset by GetDataSize; BitConverter throws
    /// if fewer than 4 bytes remain at any read.
    /// </summary>
    public override (Vector4 xyzd, Vector2 xy, Vector3 f) DeserializeData(byte[] bytes, int pos)
    {
        var x1 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var y1 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var x2 = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var y2 = BitConverter.ToSingle(bytes, pos);
        pos += 4;

        var x = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var y = BitConverter.ToSingle(bytes, pos);
        pos += 4;

        var x1F = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var y1F = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var z1F = BitConverter.ToSingle(bytes, pos);
        pos += 4;

        return (new Vector4(x1, y1, x2, y2), new Vector2(x, y), new Vector3(x1F, y1F, z1F));
    }

    /// <summary>
    /// The text is an optional V3; section of hex integer indices, then an optional V2; marker,
    /// then hex floats; the marker decides how many floats form one item.
    /// </summary>
    public override void DeserializeFromText(string s)
    {
        var split = false;

        int[] indices = null;
        // A V3; section must be followed by V2;, because that marker's position is where the index
        // text ends.
        if (s.StartsWith("V3;"))
        {
            s = s.Substring(3);
            var index = s.IndexOf("V2;", StringComparison.Ordinal);
            indices = s.Substring(0, index).SplitByIntoArray(8, i => new string(i).AsHexInt() ?? 0).ToArray();
            s = s.Substring(index);
        }

        if (s.StartsWith("V2;"))
        {
            split = true;
            s = s.Substring(3);
        }

        var floats = s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0);
        IEnumerable<(Vector4 xyzd, Vector2 xy, Vector3 f)> items;
        // With V2; each item takes 9 floats. Without it each item takes 12 floats: floats 6, 7 and
        // 11 are skipped, and floats 8 to 10 fill f.
        if (split)
            items = floats.SplitByIntoArray(9,
                p => (new Vector4(p[0], p[1], p[2], p[3]), new Vector2(p[4], p[5]), new Vector3(p[6], p[7], p[8])));
        else
            items = floats.SplitByIntoArray(12,
                p => (new Vector4(p[0], p[1], p[2], p[3]), new Vector2(p[4], p[5]), new Vector3(p[8], p[9], p[10])));
        SetInstances(items);

        // Without an explicit list, items pair in order. Five items give indices 0..4, which form
        // segments 0-1 and 2-3, and item 4 is left out.
        indices = indices ?? Enumerable.Range(0, Data.Count).ToArray();
        SubIndices = indices;
    }

    /// <summary>
    /// Returns one point list per chain of connected segments whose first index maps to srcO by
    /// reference in InstanceMap. A closed chain ends before repeating its first point; an open
    /// chain ends at its last point.
    /// </summary>
    public List<List<Vector2>> GetOutlines(object srcO)
    {
        var subIndices = SubIndices;
        var instanceMap = InstanceMap;

        var outlines = new List<List<Vector2>>();
        if (subIndices == null)
            return outlines;
        var cards = new List<Int2>();
        for (var i = 0; i + 1 < subIndices.Length; i += 2)
            if (instanceMap.ElementAtOrDefault(subIndices[i]) == srcO)
                cards.Add(new Int2(subIndices[i + 0], subIndices[i + 1]));
        while (cards.Any())
        {
            var current = cards.First();
            cards.RemoveAt(0);
            var list = new List<Vector2>();
            var firstIdx = current.X;
            list.Add(GetPoint(firstIdx));
            var nextIdx = current.Y;
            // Cards are matched at either end and then consumed. For cards (0,1), (2,1) and (2,0),
            // the walk adds points 0, 1 and 2 and stops when the next index returns to 0.
            while (nextIdx != firstIdx)
            {
                list.Add(GetPoint(nextIdx));
                var found = -1;
                for (var j = 0; j < cards.Count; j++)
                {
                    var card = cards[j];
                    if (card.X == nextIdx || card.Y == nextIdx)
                    {
                        found = j;
                        nextIdx = card.X == nextIdx ? card.Y : card.X;
                        cards.RemoveAt(j);
                        break;
                    }
                }

                // Chains grow only forward from the first card's end, so cards that touch only its
                // start stay behind for a later outline.
                if (found == -1)
                    break;
            }

            outlines.Add(list);
        }

        return outlines;
    }

    private Vector2 GetPoint(int idx)
    {
        return Data[idx].xyzd.XY();
    }
}

/// <summary>
/// With sequential layout and all-float fields the struct is 36 bytes with no padding, the same
/// size and order as one serialized item.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 16)]
public struct RaftType6Vertex
{
    [VertexElement("SV_Position", 0, Vortice.DXGI.Format.R32G32_Float)]
    public readonly Vector2 Position;

    [VertexElement("NORMAL", 0, Vortice.DXGI.Format.R32G32_Float)]
    public readonly Vector2 Normal;

    [VertexElement("TEXCOORD", 0, Vortice.DXGI.Format.R32G32_Float)]
    public readonly Vector2 Params1;

    [VertexElement("TEXCOORD", 1, Vortice.DXGI.Format.R32G32B32_Float)]
    public readonly Vector3 Params2;

    public RaftType6Vertex(Vector2 position, Vector2 normal, Vector2 params1, Vector3 params2)
    {
        Position = position;
        Normal = normal;
        Params1 = params1;
        Params2 = params2;
    }
}
