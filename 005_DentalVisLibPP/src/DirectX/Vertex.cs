using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Vortice.DXGI;
using Vortice.Mathematics;
using Dental.Utils;

namespace Dental.VisLibPP.DirectX;

/// <summary>
/// Applied to Vertex fields to record the shader semantic, semantic index and DXGI format that each
/// field is bound to.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class VertexElementAttribute(string semantic, int semanticIndex, Format format) : Attribute {
    public string Semantic { get; private set; } = semantic;

    public int SemanticIndex { get; private set; } = semanticIndex;

    public Format Format { get; private set; } = format;
}

/// <summary>
/// Field order and sizes make up the GPU vertex layout, so reordering or resizing any field changes
/// what the shader reads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 16)]
public struct Vertex {
    /// <summary>
    /// The three flags are separate bits that share Flags, so any combination can be set at once;
    /// for example, flat and selected together give 3.
    /// </summary>
    public const uint FlatShadingFlag = 1;
    public const uint SelectedFlag = 2;
    public const uint HatchingFlag = 4;

    public const char Separator = ';';

    public static readonly Vector2 NoTexture = new (-1, -1);

    [VertexElement("SV_Position", 0, Format.R32G32B32A32_Float)]
    public readonly Vector3 Position;
    /// <summary>
    /// Pads the 12-byte Position to 16 bytes, matching the four-float R32G32B32A32 format declared
    /// for SV_Position.
    /// </summary>
    public int Dummy;

    [VertexElement("NORMAL", 0, Format.R32G32B32_Float)]
    public readonly Vector3 Normal;

    [VertexElement("TEXCOORD", 0, Format.R32_Float)]
    public float Value;

    [VertexElement("TEXCOORD", 1, Format.R32G32_Float)]
    public Vector2 UV;

    [VertexElement("COLOR", 0, Format.R32_UInt)]
    public uint MaterialID;

    [VertexElement("COLOR", 1, Format.R32_UInt)]
    public uint Flags;

    [VertexElement("COLOR", 2, Format.R8G8B8A8_UNorm)]
    public Color Color;    // This needs to be at the end

    public bool FlatShading {
        get => (Flags & FlatShadingFlag) != 0;
        set => Flags = value ? (Flags | FlatShadingFlag) : (Flags & ~FlatShadingFlag);
    }

    public bool Selected {
        get => (Flags & SelectedFlag) != 0;
        set => Flags = value ? (Flags | SelectedFlag) : (Flags & ~SelectedFlag);
    }

    public bool Hatching {
        get => (Flags & HatchingFlag) != 0;
        set => Flags = value ? (Flags | HatchingFlag) : (Flags & ~HatchingFlag);
    }

    public const float NoValue = -1;

    /// <summary>
    /// The inverse transpose keeps normals perpendicular to surfaces under non-uniform scaling,
    /// where transforming normals by mV itself would tilt them.
    /// </summary>
    public static Matrix4x4 GetNormalTransformation(Matrix4x4 mV) {
        return Matrix4x4.Transpose(mV.InvertM());
    }

    public static void GetNormalTransformation(ref Matrix4x4 mV, out Matrix4x4 mN) {
        mN = Matrix4x4.Transpose(mV.InvertM());
    }

    public Vertex Transform(ref Matrix4x4 mV, ref Matrix4x4 mN) {
        return new Vertex(Position.TransformCoordinate(ref mV),
            Normal.TransformNormal(ref mN).NormalizeVector(), Color, UV, MaterialID, Value, FlatShading, Selected, false);
    }

    /// <summary>
    /// For points with Y above zero, X and Z are scaled by yShrink before mV is applied. For
    /// example, with yShrink 0.5, (2,3,4) becomes (1,3,2). Points at or below zero keep their
    /// position.
    /// </summary>
    public Vertex Transform(ref Matrix4x4 mV, ref Matrix4x4 mN, float yShrink) {
        Vector3 position = Position;
        Vector3 normal = Normal.TransformNormal(ref mN).NormalizeVector();
        bool flatShading = FlatShading;

        // When yShrink is exactly 1, position and normal behave as in the two-matrix Transform.
        if (yShrink != 1f) {
            if (position.Y > 0f) {
                position *= new Vector3(yShrink, 1f, yShrink);
            }

            // A shrunk shape has no valid normals, so the normal is zeroed and the point is drawn
            // flat-shaded.
            normal = Vector3.Zero;
            flatShading = true;
        }

        return new Vertex(position.TransformCoordinate(ref mV), normal,
            Color, UV, MaterialID, Value, flatShading, Selected, false);
    }

    public Vertex Move(Vector3 v) {
        return new Vertex(Position + v, Normal, Color, UV, MaterialID, Value, FlatShading, Selected, false);
    }

    public Vertex Scale(float s) {
        return new Vertex(Position * s, Normal, Color, UV, MaterialID, Value, FlatShading, Selected, false);
    }

    public Vertex(Vector3 position, Color color, uint materialID = 0, float value = NoValue)
        : this(position, Vector3.Zero, color, NoTexture, materialID, value, true, false, false) {
    }

    public Vertex(Vector3 position, Color color, Vector2 uv, uint materialID = 0, float value = NoValue)
        : this(position, Vector3.Zero, color, uv, materialID, value, true, false, false) {
    }

    public Vertex(Vector3 position, Vector3 normal, Color color, uint materialID = 0,
        float value = NoValue, bool flatShading = false, bool selected = false)
        : this(position, normal, color, NoTexture, materialID, value, flatShading, selected, false) {
    }

    /// <summary>
    /// Builds vertices from the engine's flat xyz arrays (and uv pairs when given). A false colour,
    /// where one is given, replaces the base colour; hasTransparent tells whether any colour has
    /// alpha below 255.
    /// </summary>
    public static Vertex[] FromFloatArray(out bool hasTransparent, float[] positions, float[] normals, Color baseColor,
        uint[] falseColors, float[] values, bool flatShading, uint materialID, float[] texCoords = null) {
        var result = new Vertex[(positions?.Length ?? 0) / 3];
        hasTransparent = false;
        for (int i = 0; i < result.Length; i++) {
            var color = falseColors != null && i < falseColors.Length ? new Color(falseColors[i]) : baseColor;
            hasTransparent |= color.A < 255;
            var normal = normals != null && normals.Length >= 3 * i + 3
                ? new Vector3(normals[3 * i], normals[3 * i + 1], normals[3 * i + 2]) : Vector3.Zero;
            var uv = texCoords != null && texCoords.Length >= 2 * i + 2 ? new Vector2(texCoords[2 * i], texCoords[2 * i + 1]) : NoTexture;
            result[i] = new Vertex(new Vector3(positions[3 * i], positions[3 * i + 1], positions[3 * i + 2]), normal, color, uv,
                materialID, values != null && i < values.Length ? values[i] : NoValue, flatShading);
        }
        return result;
    }

    public Vertex(Vector3 position, Vector3 normal, Color color, Vector2 uv, uint materialID = 0,
        float value = NoValue, bool flatShading = false, bool selected = false, bool hatching = false) {
        // A zero normal cannot be lit, so flat shading is forced whatever the caller passed.
        if (normal.IsZero()) {
            flatShading = true;
        }

        Position = position;
        Normal = normal;
        Color = color;
        UV = uv;
        Value = value;
        MaterialID = materialID;

        // The flag setters OR into and mask out of Flags, so Flags must start at zero before they
        // run.
        Flags = 0;
        Dummy = 0;

        FlatShading = flatShading;
        Selected = selected;
        Hatching = hatching;
    }

    /// <summary>
    /// Equality looks only at the exact position components. Normal, colour, UV and flags are
    /// ignored.
    /// </summary>
    public override bool Equals(object obj) {
        if (!(obj is Vertex)) {
            return false;
        }

        Vertex x = (Vertex)obj;
        return (x.Position.X == Position.X) && (x.Position.Y == Position.Y) && (x.Position.Z == Position.Z);
    }

    /// <summary>
    /// Writes 12 four-byte fields, 48 bytes in all, in an order that the byte-array Deserialize
    /// reads back field for field. Flags are written as one word.
    /// </summary>
    public void SerializeTo(List<byte> sb) {
        sb.AddRange(BitConverter.GetBytes(Position.X));
        sb.AddRange(BitConverter.GetBytes(Position.Y));
        sb.AddRange(BitConverter.GetBytes(Position.Z));
        sb.AddRange(BitConverter.GetBytes(Normal.X));
        sb.AddRange(BitConverter.GetBytes(Normal.Y));
        sb.AddRange(BitConverter.GetBytes(Normal.Z));
        sb.AddRange(BitConverter.GetBytes(Value));
        sb.AddRange(BitConverter.GetBytes(Color.ToRgba()));
        sb.AddRange(BitConverter.GetBytes(UV.X));
        sb.AddRange(BitConverter.GetBytes(UV.Y));
        sb.AddRange(BitConverter.GetBytes(MaterialID));
        sb.AddRange(BitConverter.GetBytes(Flags));
    }

    /// <summary>
    /// Writes only the position, 12 bytes. The byte-array Deserialize reads this form back when
    /// shortSerialization is true.
    /// </summary>
    public void SerializeToShort(List<byte> sb) {
        sb.AddRange(BitConverter.GetBytes(Position.X));
        sb.AddRange(BitConverter.GetBytes(Position.Y));
        sb.AddRange(BitConverter.GetBytes(Position.Z));
    }

    /// <summary>
    /// Reads a ';'-separated line of hex fields. Three fields give a position only. Thirteen give
    /// position, normal, value, colour, u, v, material, then flat shading and selected as separate
    /// fields. Any other count yields default. Hatching is not part of this form.
    /// </summary>
    public static bool Deserialize(ReadOnlySpan<char> span, out Vertex vertex) {
        const char delimiter = ';';

        var positionX = 0f;
        var positionY = 0f;
        var positionZ = 0f;
        var normalX = 0f;
        var normalY = 0f;
        var normalZ = 0f;
        var value = 0f;
        var rgba = 0;
        var u = 0f;
        var v = 0f;
        uint materialID = 0;
        var flatShading = false;
        var selected = false;

        // Fields that are empty or cannot be parsed become 0, and fields after the thirteenth are
        // ignored.
        var length = span.SplitSpan(delimiter, (pos, s) => {
            if (pos == 0) {
                positionX = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 1) {
                positionY = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 2) {
                positionZ = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 3) {
                normalX = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 4) {
                normalY = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 5) {
                normalZ = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 6) {
                value = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 7) {
                rgba = s.AsHexInt().GetValueOrDefault();
                return;
            }

            if (pos == 8) {
                u = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 9) {
                v = s.AsHexFloat().GetValueOrDefault();
                return;
            }

            if (pos == 10) {
                materialID = s.AsHexUInt().GetValueOrDefault();
                return;
            }

            if (pos == 11) {
                flatShading = s.AsHexUInt().GetValueOrDefault() != 0;
                return;
            }

            if (pos == 12) {
                selected = s.AsHexUInt().GetValueOrDefault() != 0;
                return;
            }
        });

        switch (length) {
            case 3: {
                var position = new Vector3(positionX, positionY, positionZ);
                var normal = Vector3.Zero;
                var uv = NoTexture;

                // Position-only points get white, no normal and no texture, and so end up
                // flat-shaded.
                Color4 white = Colors.White;
                Vertex result = new (position, normal, new Color((Vector4)white), uv);

                vertex = result;
                return true;
            }
            case 13: {
                var position = new Vector3(positionX, positionY, positionZ);
                var normal = new Vector3(normalX, normalY, normalZ);
                var color = new Color(rgba);
                var uv = new Vector2(u, v);

                vertex = new Vertex(position, normal, color, uv,
                    materialID, value, flatShading, selected, false);
                return false;
            }
            default:
                vertex = default;
                return false;
        }
    }

    /// <summary>
    /// pos is advanced past the bytes consumed, 12 in short form and 48 in full form, so
    /// consecutive vertices can be read from one buffer.
    /// </summary>
    public static Vertex Deserialize(byte[] span, bool shortSerialization, ref int pos) {
        var positionX = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var positionY = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var positionZ = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        if (shortSerialization == true) {
            var position = new Vector3(positionX, positionY, positionZ);
            var normal = Vector3.Zero;
            var uv = NoTexture;

            Color4 white = Colors.White;
            Vertex result = new (position, normal, new Color((Vector4)white), uv);

            return result;
        }

        var normalX = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var normalY = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var normalZ = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var value = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var rgba = BitConverter.ToInt32(span, pos);
        pos += sizeof(int);
        var u = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var v = BitConverter.ToSingle(span, pos);
        pos += sizeof(float);
        var materialID = BitConverter.ToUInt32(span, pos);
        pos += sizeof(uint);
        var flags = BitConverter.ToUInt32(span, pos);
        pos += sizeof(uint);

        {                
            var position = new Vector3(positionX, positionY, positionZ);
            var normal = new Vector3(normalX, normalY, normalZ);
            var color = new Color(rgba);
            var uv = new Vector2(u, v);
            // The flag bits are unpacked so that the constructor's zero-normal rule is applied
            // again.
            var flatShading = (flags & FlatShadingFlag) != 0;
            var selected = (flags & SelectedFlag) != 0;
            var hatching = (flags & HatchingFlag) != 0;

            return new Vertex(position, normal, color, uv, materialID, value, flatShading, selected, hatching);
        }
    }
}
