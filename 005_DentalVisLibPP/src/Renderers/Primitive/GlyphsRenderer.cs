/*
 * Draws the target's shared glyph geometry once per (From, To) pair, stretched and turned so that
 * it runs from From towards To. From.W sets the width along X and Z, and the distance between the
 * points sets the length along Y. Each item serializes as eight floats, 32 bytes in all, and the
 * text form is parsed into groups of eight floats.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// A utility renderer for rendering arrows from one point to another.
/// </summary>
public class GlyphsRenderer : InstancedRenderer<(Vector4 From, Vector4 To)>
{
    /// <summary>
    /// Reuses the target's GlyphGeometry block, including its existing vertex and index buffers.
    /// </summary>
    public GlyphsRenderer (D3DApp target) : base (target, target.GlyphGeometry.Value) { }
    protected override void TransformInstance (ref (Vector4 From, Vector4 To) i, out Matrix4x4 mV, out Matrix4x4 mN, out float yShrink)
    {
        var from = i.From.XYZ ();
        var dir = i.To.XYZ () - from;
        // The Y scale is the distance between the points, so a unit length along local Y becomes
        // that distance. For From = (0,0,0,0.1) and To = (0,2,0,w), the scale is (0.1, 2, 0.1).
        // To.W does not affect the transform.
        var to = dir.Length ();
        // System.Numerics uses row vectors, so the scale applies first, then the rotation, then
        // the translation to From.
        mV = Matrix4x4.CreateScale (i.From.W, to, i.From.W) // local: scale
             * RotateFromTo (Vector3.UnitY, dir) // local: rotate towards destination
             * Matrix4x4.CreateTranslation (from); // local: translate
        Vertex.GetNormalTransformation (ref mV, out mN);
        yShrink = 1f;
    }
    /// <summary>
    /// Eight 4-byte floats; this must match the byte counts written and read below.
    /// </summary>
    public override int GetDataSize () => 32;
    public override void SerializeData ((Vector4 From, Vector4 To) data, List<byte> bytes)
    {
        bytes.AddRange (System.BitConverter.GetBytes (data.From.X));
        bytes.AddRange (System.BitConverter.GetBytes (data.From.Y));
        bytes.AddRange (System.BitConverter.GetBytes (data.From.Z));
        bytes.AddRange (System.BitConverter.GetBytes (data.From.W));
        bytes.AddRange (System.BitConverter.GetBytes (data.To.X));
        bytes.AddRange (System.BitConverter.GetBytes (data.To.Y));
        bytes.AddRange (System.BitConverter.GetBytes (data.To.Z));
        bytes.AddRange (System.BitConverter.GetBytes (data.To.W));
    }
    public override (Vector4 From, Vector4 To) DeserializeData (byte[] bytes, int pos)
    {
        var a1 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var a2 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var a3 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var a4 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var b1 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var b2 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var b3 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        var b4 = System.BitConverter.ToSingle (bytes, pos);
        pos += 4;
        return (new Vector4 (a1, a2, a3, a4),
                new Vector4 (b1, b2, b3, b4));
    }
    protected override IEnumerable<(Vector4 From, Vector4 To)> InternalDeserializeFromText (string s)
    {
        // Each eight-character chunk becomes one float, with 0 when AsHexFloat returns null, and
        // each group of eight floats becomes one (From, To) pair.
        return s
               .SplitByIntoArray (8, i => new string (i).AsHexFloat () ?? 0)
               .SplitByIntoArray (8, (p) => (new Vector4 (p[0], p[1], p[2], p[3]), new Vector4 (p[4], p[5], p[6], p[7])))
               .ToArray ();
    }

    protected override void TransformData (
        ref (Vector4 From, Vector4 To) input,
        ref Matrix4x4 mv,
        out (Vector4 From, Vector4 To) output)
    {
        output = default;
        // Both endpoints are mapped through the same matrix.
        Extensions.TransformCoordinate3 (ref input.From, ref mv, out output.From);
        Extensions.TransformCoordinate3 (ref input.To, ref mv, out output.To);
    }

    public override string GetTypeString () => "GlyphsRenderer";
}
