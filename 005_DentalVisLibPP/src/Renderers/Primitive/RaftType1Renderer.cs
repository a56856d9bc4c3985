/*
 * Draws each raft piece as one instance of a shared mesh stretched between two endpoints, and
 * reads, writes and outlines those instances. An instance is a pair of Vector4: the XYZ parts give
 * the endpoints and the W parts give the cross-section sizes. TransformVertex builds the placement
 * matrix for both drawing (TransformInstance) and the 2D outlines, so the two stay consistent. The
 * binary and text readers must match SerializeData's field order: a then b, X to W.
 */
using System;
using System.Linq;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;

namespace Dental.VisLibPP.Renderers.Primitive;

public class RaftType1Renderer : InstancedRenderer<(Vector4 a, Vector4 b)>, IContourTraced
{
    public RaftType1Renderer(D3DApp target)
        : base(target, target.RaftType1Geometry.Value)
    {
    }

    /// <summary>
    /// The normal matrix is derived from the same placement matrix, and yShrink is fixed at 1 for
    /// this type.
    /// </summary>
    protected override void TransformInstance(ref (Vector4 a, Vector4 b) i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
    {
        TransformVertex(ref i, out mV);

        Vertex.GetNormalTransformation(ref mV, out mN);

        yShrink = 1;
    }

    /// <summary>
    /// The mesh is scaled by the segment length on X and by a.W and b.W on Y and Z. It is then
    /// rotated by RotateFromTo(Vector3.UnitX, d) and moved to the midpoint. System.Numerics
    /// multiplies row vectors, so the scale acts first. Example: a=(0,0,0,2) and b=(4,0,0,1) give
    /// scale (4,2,1) and translation (2,0,0).
    /// </summary>
    private static void TransformVertex(ref (Vector4 a, Vector4 b) i, out Matrix4x4 mV)
    {
        var a = i.a.XYZ();
        var b = i.b.XYZ();
        var d = b - a;

        mV = Matrix4x4.CreateScale(d.Length(), i.a.W, i.b.W)
             * RotateFromTo(Vector3.UnitX, d)
             * Matrix4x4.CreateTranslation((a + b) * 0.5f);
    }


    /// <summary>
    /// Eight floats of four bytes each, matching SerializeData.
    /// </summary>
    public override int GetDataSize()
    {
        return 32;
    }

    public override void SerializeData((Vector4 a, Vector4 b) data, System.Collections.Generic.List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.a.X));
        bytes.AddRange(BitConverter.GetBytes(data.a.Y));
        bytes.AddRange(BitConverter.GetBytes(data.a.Z));
        bytes.AddRange(BitConverter.GetBytes(data.a.W));
        bytes.AddRange(BitConverter.GetBytes(data.b.X));
        bytes.AddRange(BitConverter.GetBytes(data.b.Y));
        bytes.AddRange(BitConverter.GetBytes(data.b.Z));
        bytes.AddRange(BitConverter.GetBytes(data.b.W));
    }

    /// <summary>
    /// Reads the eight floats from pos in the order SerializeData writes them. The array must hold
    /// 32 bytes from pos, or BitConverter throws.
    /// </summary>
    public override (Vector4 a, Vector4 b) DeserializeData(byte[] bytes, int pos)
    {
        var x1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var y1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var z1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var w1 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var x2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var y2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var z2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var w2 = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        return (new Vector4(x1, y1, z1, w1),
            new Vector4(x2, y2, z2, w2));
    }

    /// <summary>
    /// The string is cut into 8-character pieces, each read with AsHexFloat, and a failed read
    /// becomes 0 through GetValueOrDefault. Every 8 floats form one pair.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<(Vector4 a, Vector4 b)> InternalDeserializeFromText(string s)
    {
        var vals = s.SplitByIntoArray(8, i => new string(i).AsHexFloat().GetValueOrDefault());

        var tuples = vals.SplitByIntoArray(8, p => (new Vector4(p[0], p[1], p[2], p[3]), new Vector4(p[4], p[5], p[6], p[7])));

        return tuples.ToArray();
    }

    protected override void TransformData(ref (Vector4 a, Vector4 b) input, ref Matrix4x4 mv, out (Vector4 a, Vector4 b) output)
    {
        // Gives the out tuple a value before its two fields are written in place.
        output = (Vector4.Zero, Vector4.Zero);
        input.a.TransformCoordinate3(ref mv, out output.a);
        input.b.TransformCoordinate3(ref mv, out output.b);
    }

    /// <summary>
    /// Returns the class name as a fixed string, so renaming the class does not change it.
    /// </summary>
    public override string GetTypeString()
    {
        return "RaftType1Renderer";
    }

    /// <summary>
    /// Returns one closed outline for each instance whose InstanceMap entry is the same object
    /// reference as srcO, or an empty list if none match. The corners of a unit square, with the
    /// first repeated to close it, go through the placement matrix. Vector2.Transform treats z as
    /// 0, so b.W, the Z scale, does not change the outline.
    /// </summary>
    public System.Collections.Generic.List<System.Collections.Generic.List<Vector2>> GetOutlines(object srcO)
    {
        var omap = InstanceMap;
        var res = new System.Collections.Generic.List<System.Collections.Generic.List<Vector2>>();
        var pts = new []
        {
            new Vector2(0.5f, 0.5f),
            new Vector2(0.5f, -0.5f),
            new Vector2(-0.5f, -0.5f),
            new Vector2(-0.5f, 0.5f),
            new Vector2(0.5f, 0.5f),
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
