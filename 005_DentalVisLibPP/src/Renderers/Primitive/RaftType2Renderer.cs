/*
 * Draws raft pieces as instances of a shared mesh placed at a 2D point, and reads, writes and
 * outlines them. Each instance is one Vector4: X and Y give the position, W the scale on both X
 * and Y, and Z the scale on Z. TransformVertex feeds both drawing and GetOutlines, so each outline
 * follows the same placement as its mesh.
 */
using System;
using System.Linq;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;

namespace Dental.VisLibPP.Renderers.Primitive;

public class RaftType2Renderer(D3DApp target) : InstancedRenderer<Vector4>(target, target.RaftType2Geometry.Value), IContourTraced
{
    protected override void TransformInstance(ref Vector4 i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
    {
        TransformVertex(ref i, out mV);

        Vertex.GetNormalTransformation(ref mV, out mN);

        yShrink = 1;
    }

    /// <summary>
    /// Scale is applied before translation, and the mesh is placed at Z=0. Example: (3,1,5,0.5)
    /// scales by (0.5,0.5,5) and moves to (3,1,0).
    /// </summary>
    private static void TransformVertex(ref Vector4 i, out Matrix4x4 mV)
    {
        var p = new Vector3(i.XY(), 0);

        mV = Matrix4x4.CreateScale(i.W, i.W, i.Z)
             * Matrix4x4.CreateTranslation(p);
    }


    /// <summary>
    /// Four floats of four bytes each, matching SerializeData and DeserializeData.
    /// </summary>
    public override int GetDataSize()
    {
        return 16;
    }

    public override void SerializeData(Vector4 data, System.Collections.Generic.List<byte> bytes)
    {
        bytes.AddRange(BitConverter.GetBytes(data.X));
        bytes.AddRange(BitConverter.GetBytes(data.Y));
        bytes.AddRange(BitConverter.GetBytes(data.Z));
        bytes.AddRange(BitConverter.GetBytes(data.W));
    }

    /// <summary>
    /// Reads X, Y, Z, W from pos in the order SerializeData writes them. The array must hold 16
    /// bytes from pos, or BitConverter throws.
    /// </summary>
    public override Vector4 DeserializeData(byte[] bytes, int pos)
    {
        var x = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var y = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var z = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        var w = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);
        return new Vector4(x, y, z, w);
    }

    /// <summary>
    /// The string is cut into 8-character pieces read with AsHexFloat, with failed reads becoming
    /// 0. Every 4 floats form one instance.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<Vector4> InternalDeserializeFromText(string s)
    {
        var vals = s.SplitByIntoArray(8, i => new string(i).AsHexFloat().GetValueOrDefault());

        return vals.SplitByIntoArray(4, Extensions2.ToVector4);
    }

    protected override void TransformData(ref Vector4 input, ref Matrix4x4 mv, out Vector4 output)
    {
        input.TransformCoordinate2(ref mv, out output);
    }

    public override string GetTypeString()
    {
        return "RaftType2Renderer";
    }

    /// <summary>
    /// Outlines a circle of radius 2 in mesh space, so the result has radius 2·W around (X,Y); with
    /// W=0.5 that is radius 1. Points 0 and 24 coincide, which closes the ring. Only instances
    /// whose InstanceMap entry is the same reference as srcO are outlined, and if none match the
    /// list is empty.
    /// </summary>
    public System.Collections.Generic.List<System.Collections.Generic.List<Vector2>> GetOutlines(object srcO)
    {
        var omap = InstanceMap;
        var res = new System.Collections.Generic.List<System.Collections.Generic.List<Vector2>>();
        Vector2[] pts = new Vector2[25];
        for (int i = 0; i <= 24; i++)
        {
            float angle = 2.0f * (float)Math.PI * i / 24.0f;
            pts[i] = new Vector2(MathF.Cos(angle) * 2.0f, MathF.Sin(angle) * 2.0f);
        }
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
