/*
 * Draws raft pieces as instances of a shared mesh stretched between two endpoints, and reads,
 * writes and outlines them. An instance is a pair of Vector3: the endpoints taken through XY0 set
 * position and direction, and each endpoint's Z sets a cross-section size. The placement matrix
 * from TransformVertex serves both drawing and the 2D outlines. The binary and text forms hold six
 * floats, in the order a then b, X to Z.
 */
using System;
using System.Linq;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;

namespace Dental.VisLibPP.Renderers.Primitive;

public class RaftType3Renderer : InstancedRenderer<(Vector3 a, Vector3 b)>, IContourTraced
{
    public RaftType3Renderer(D3DApp target)
        : base(target, target.RaftType3Geometry.Value)
    {
    }

    /// <summary>
    /// The normal matrix comes from the same placement matrix, and yShrink stays 1.
    /// </summary>
    protected override void TransformInstance(ref (Vector3 a, Vector3 b) i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
    {
        TransformVertex(ref i, out mV);

        Vertex.GetNormalTransformation(ref mV, out mN);

        yShrink = 1;
    }

    /// <summary>
    /// The mesh is scaled by the length of d on X, by a.Z on Y and by b.Z on Z. It is then rotated
    /// by RotateFromTo(Vector3.UnitX, d) and translated to the midpoint; with row vectors the scale
    /// acts first. Example: a.Z=2, b.Z=1 and a segment of length 6 give scale (6,2,1).
    /// </summary>
    private static void TransformVertex(ref (Vector3 a, Vector3 b) i, out Matrix4x4 mV)
    {
        var a = i.a.XY0();
        var b = i.b.XY0();
        var d = b - a;

        mV = Matrix4x4.CreateScale(d.Length(), i.a.Z, i.b.Z)
             * RotateFromTo(Vector3.UnitX, d)
             * Matrix4x4.CreateTranslation((a + b) * 0.5f);
    }


    /// <summary>
    /// Six floats of four bytes each, matching SerializeData.
    /// </summary>
    public override int GetDataSize()
    {
        return 24;
    }

    public override void SerializeData((Vector3 a, Vector3 b) data, System.Collections.Generic.List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.a.X));
        bytes.AddRange(BitConverter.GetBytes(data.a.Y));
        bytes.AddRange(BitConverter.GetBytes(data.a.Z));
        bytes.AddRange(BitConverter.GetBytes(data.b.X));
        bytes.AddRange(BitConverter.GetBytes(data.b.Y));
        bytes.AddRange(BitConverter.GetBytes(data.b.Z));
    }

    /// <summary>
    /// Reads the six floats from pos in the order SerializeData writes them. The array must hold 24
    /// bytes from pos, or BitConverter throws.
    /// </summary>
    public override (Vector3 a, Vector3 b) DeserializeData(byte[] bytes, int pos)
    {
        var x1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var y1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var z1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var x2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var y2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var z2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        return (new Vector3(x1, y1, z1), new Vector3(x2, y2, z2));
    }

    /// <summary>
    /// The string is cut into 8-character pieces read with AsHexFloat, with failed reads becoming
    /// 0. Every 6 floats are grouped into one pair.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<(Vector3 a, Vector3 b)> InternalDeserializeFromText(string s)
    {
        var vals = s.SplitByIntoArray(8, i => new string(i).AsHexFloat().GetValueOrDefault());

        var tuples = vals.SplitByIntoArray(6, p => (new Vector3(p[0], p[1], p[2]), new Vector3(p[3], p[4], p[5])));

        return tuples.ToArray();
    }

    /// <summary>
    /// Gives the out tuple a value before its two fields are written in place. Both points use
    /// TransformCoordinate2.
    /// </summary>
    protected override void TransformData(ref (Vector3 a, Vector3 b) input, ref Matrix4x4 mv, out (Vector3 a, Vector3 b) output)
    {
        output = (Vector3.Zero, Vector3.Zero);
        input.a.TransformCoordinate2(ref mv, out output.a);
        input.b.TransformCoordinate2(ref mv, out output.b);
    }

    public override string GetTypeString()
    {
        return "RaftType3Renderer";
    }

    /// <summary>
    /// Outlines a unit square, closed by repeating its first corner, for each instance whose
    /// InstanceMap entry is the same reference as srcO. Before rotation the square is scaled by the
    /// segment length and by a.Z. b.Z, the Z scale, has no effect, because Vector2.Transform treats
    /// z as 0.
    /// </summary>
    public System.Collections.Generic.List<System.Collections.Generic.List<Vector2>> GetOutlines(object srcO)
    {
        var omap = InstanceMap;
        var res = new System.Collections.Generic.List<System.Collections.Generic.List<Vector2>>();
        Vector2[] pts = new Vector2[5]
        {
            new Vector2(0.5f, 0.5f),
            new Vector2(0.5f, -0.5f),
            new Vector2(-0.5f, -0.5f),
            new Vector2(-0.5f, 0.5f),
            new Vector2(0.5f, 0.5f)
        };
        for (int i = 0; i < omap.Count; i++)
        {
            if (omap[i] == srcO)
            {
                var d = Data[i];
                TransformVertex(ref d, out var mV);
                res.Add(new System.Collections.Generic.List<Vector2>(pts.Select(pt => Vector2.Transform(pt, mV))));
            }
        }
        return res;
    }
}
