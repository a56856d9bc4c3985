/*
 * Draws instanced spheres, each instance a Vector4 whose XYZ is the center and W the scale. It
 * uses the application's shared sphere mesh unless Tessellation is changed from 10, which builds
 * its own mesh. The remaining overrides turn an instance into matrices and convert it to and from
 * a 16-byte binary form and a hex text form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dental.Utils;
using Vortice.Mathematics;
using Color = System.Numerics.Vector4;
// ReSharper disable GrammarMistakeInComment

namespace Dental.VisLibPP.Renderers.Primitive;

public class SpheresRenderer : InstancedRenderer<System.Numerics.Vector4>
{
    int _tessellation;
    public SpheresRenderer(Application3D.D3DApp target) : base(target, target.SphereGeometry.Value)
    {
        _tessellation = 10;
    }

    public int Tessellation
    {
        get => _tessellation;
        set
        {
            // Skipping equal values avoids rebuilding the mesh on every redundant assignment.
            if(_tessellation == value) return;
            _tessellation = value;
            GenerateOverriddenBuffers();
        }
    }
    void GenerateOverriddenBuffers()
    {
        // At the default of 10, nulls are passed so no overriding buffers are set; any other value
        // generates a white sphere at that tessellation.
        if (_tessellation != 10)
        {
            DirectX.Utils.GeometricPrimitives.GenerateSphere(out var vertices, out var indices, Colors.White, 1, _tessellation);
            SetOverriddenBuffers(vertices, indices);
        }
        else
            SetOverriddenBuffers(null, null);
    }

    protected override void TransformInstance(ref System.Numerics.Vector4 i, out System.Numerics.Matrix4x4 mV, out System.Numerics.Matrix4x4 mN, out float yShrink)
    {
        // The scale comes first, so W sets the size around the origin before the sphere is moved
        // to XYZ.
        mV = System.Numerics.Matrix4x4.CreateScale(i.W) * System.Numerics.Matrix4x4.CreateTranslation(i.XYZ());
        DirectX.Vertex.GetNormalTransformation(ref mV, out mN);
        yShrink = 1;
    }

    public override int GetDataSize()
    {
        // Four 4-byte floats, matching the X, Y, Z, W order written by SerializeData and read by
        // DeserializeData.
        return 4 * 4;
    }
    public override void SerializeData(System.Numerics.Vector4 data, List<byte> bytes)
    {
        // BitConverter writes the platform's byte order, so data is readable only by a machine
        // with the same endianness.
        bytes.AddRange(BitConverter.GetBytes(data.X));
        bytes.AddRange(BitConverter.GetBytes(data.Y));
        bytes.AddRange(BitConverter.GetBytes(data.Z));
        bytes.AddRange(BitConverter.GetBytes(data.W));
    }
    public override System.Numerics.Vector4 DeserializeData(byte[] bytes, int pos)
    {
        var x = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var y = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var z = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        var w = BitConverter.ToSingle(bytes, pos);
        pos += 4;
        return new System.Numerics.Vector4(x, y, z, w);
    }

    /// <summary>
    /// Every 8 characters parse as one hex float, with unparsable chunks becoming 0, and each run
    /// of 4 floats forms one sphere, so one sphere takes 32 characters.
    /// </summary>
    protected override IEnumerable<System.Numerics.Vector4> InternalDeserializeFromText(string s) => s.SplitByIntoArray(8, i => new string(i).AsHexFloat().GetValueOrDefault()).
        SplitByIntoArray(4, p => p.ToVector4());

    protected override void TransformData(ref System.Numerics.Vector4 input, ref System.Numerics.Matrix4x4 mv, out System.Numerics.Vector4 output) =>
        input.TransformCoordinate3(ref mv, out output);

    public override string GetTypeString()
    {
        return "SpheresRenderer";
    }
}
