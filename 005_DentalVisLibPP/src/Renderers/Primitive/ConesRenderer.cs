/*
 * Draws many cone instances in one instanced pass, each described by two Vector4s: the XYZ of u
 * and v are the two end points, u.W sets the radius at the start, and the ratio v.W / u.W is
 * passed on as yShrink. TransformVertex turns that pair into a matrix for a unit cylinder mesh,
 * and both the per-instance render transform and GetOutlines build on it. Each instance is stored
 * as 32 bytes, and can be read back from binary or from text made of 8-character hex floats. The
 * Tessellation setter swaps the target's shared cylinder mesh for a generated one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive;

public class ConesRenderer : InstancedRenderer<(Vector4 u, Vector4 v)>, IContourTraced
{
    public ConesRenderer(D3DApp target) : base(target, target.CylinderGeometry.Value)
    {
        // Assigns the field directly, so no buffers are generated; 32 is the value at which
        // GenerateOverriddenBuffers falls back to the target's shared cylinder geometry.
        _tessellation = 32;
    }

    private int _tessellation;

    public int Tessellation
    {
        get => _tessellation;
        set
        {
            // The early return keeps repeated assignments of the same value from rebuilding the
            // mesh.
            if (_tessellation == value)
            {
                return;
            }
            _tessellation = value;
            GenerateOverriddenBuffers();
        }
    }

    private void GenerateOverriddenBuffers()
    {
        // Any other value builds a private white cylinder mesh with that many segments; going back
        // to 32 clears the override by passing nulls.
        if (_tessellation != 32)
        {
            GeometricPrimitives.GenerateCylinder(out var verts, out var indices, 1, 1, Colors.White,
                _tessellation);

            SetOverriddenBuffers(verts, indices);
        }
        else
        {
            SetOverriddenBuffers(null, null);
        }
    }

    protected override void TransformInstance(
        ref (Vector4 u, Vector4 v) i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
    {
        TransformVertex(ref i, out mV);
        Vertex.GetNormalTransformation(ref mV, out mN);

        // For example, u.W = 2 and v.W = 1 give 0.5.
        yShrink = i.v.W / i.u.W;
    }

    private static void TransformVertex(
        ref (Vector4 u, Vector4 v) i, out Matrix4x4 mV)
    {
        var i1 = i.u.XYZ();
        var i2 = i.v.XYZ() - i1;
        // Example: u = (1,0,0,2) and v = (1,5,0,1) give i2 = (0,5,0), so the scale is (2,5,2),
        // then comes the rotation from UnitY towards i2, then the translation by (1,0,0).
        // System.Numerics uses row vectors, so the leftmost matrix acts first.
        mV = Matrix4x4.CreateScale(i.u.W, i2.Length(), i.u.W) *
             RotateFromTo(Vector3.UnitY, i2) *
             Matrix4x4.CreateTranslation(i1);
    }

    public override int GetDataSize()
    {
        // This must equal the byte count that SerializeData writes and DeserializeData reads.
        return
            sizeof(float) * 4 + // object start
            sizeof(float) * 4; // object end
    }

    public override void SerializeData((Vector4 u, Vector4 v) data, List<byte> bytes)
    {
        // The order is u.X, u.Y, u.Z, u.W, then v.X, v.Y, v.Z, v.W, in BitConverter's host byte
        // order; DeserializeData reads the same order.
        bytes.AddRange(BitConverter.GetBytes(data.u.X));
        bytes.AddRange(BitConverter.GetBytes(data.u.Y));
        bytes.AddRange(BitConverter.GetBytes(data.u.Z));
        bytes.AddRange(BitConverter.GetBytes(data.u.W));

        bytes.AddRange(BitConverter.GetBytes(data.v.X));
        bytes.AddRange(BitConverter.GetBytes(data.v.Y));
        bytes.AddRange(BitConverter.GetBytes(data.v.Z));
        bytes.AddRange(BitConverter.GetBytes(data.v.W));
    }

    public override (Vector4 u, Vector4 v) DeserializeData(byte[] bytes, int pos)
    {

        // The position advances 4 bytes per float, so 32 bytes must be available from pos or
        // BitConverter throws.
        float xu = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float yu = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float zu = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float wu = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float xv = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float yv = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float zv = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        float wv = BitConverter.ToSingle(bytes, pos);
        pos += sizeof(float);

        return (new Vector4(xu, yu, zu, wu),
            new Vector4(xv, yv, zv, wv));
    }

    protected override IEnumerable<(Vector4 u, Vector4 v)>
        InternalDeserializeFromText(string s)
    {
        // The text is cut into 8-character hex floats, with unparseable chunks becoming 0, and
        // then grouped eight floats per instance; for example, 128 characters yield two instances.
        return s.SplitByIntoArray(8, i => new string(i).AsHexFloat() ?? 0).SplitByIntoArray(8,
            p => (new Vector4(p[0], p[1], p[2], p[3]),
                new Vector4(p[4], p[5], p[6], p[7]))).ToArray();
    }

    protected override void TransformData(ref (Vector4 u, Vector4 v) input, ref Matrix4x4 mv,
        out (Vector4 u, Vector4 v) output)
    {
        // Assigning default first makes output fully assigned before u and v are transformed
        // through mv.
        output = default;
        input.u.TransformCoordinate3(ref mv, out output.u);
        input.v.TransformCoordinate3(ref mv, out output.v);
    }

    public override string GetTypeString()
    {
        return "ConesRenderer";
    }

    public List<List<Vector2>> GetOutlines(object srcO)
    {
        var objectMap = InstanceMap;

        var r = new List<List<Vector2>>();

        // This holds tessellation + 1 points so the last one repeats the first and closes the
        // loop; tessellation 4 gives angles of 0, 90, 180, 270 and 360 degrees.
        var az = new Vector3[_tessellation + 1];
        {
            for (int i = 0; i <= _tessellation; i++)
            {
                float angle = 2f * MathF.PI * i / _tessellation;
                az[i] = new Vector3(
                    MathF.Cos(angle) * 1f,
                    0,
                    MathF.Sin(angle) * 1f);
            }
        }

        for (int i = 0, count = objectMap.Count; i < count; ++i)
        {
            // Comparison of object operands is by reference, so only instances mapped to this
            // exact source object contribute outlines.
            if (objectMap[i] == srcO)
            {
                (Vector4 u, Vector4 v) d = Data[i];
                TransformVertex(ref d, out var m);
                // The unit circle at y = 0 maps to a circle of radius u.W around the start point;
                // XY then drops the Z coordinate.
                r.Add(new List<Vector2>(az.Select(pt => Vector3.Transform(pt, m).XY())));
            }
        }

        return r;
    }
}
