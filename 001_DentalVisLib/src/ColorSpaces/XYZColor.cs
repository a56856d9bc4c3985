using System.Numerics;

namespace Dental.VisLib.ColorSpaces;

/// <summary>
/// CIE XYZ of an sRGB colour with channels in [0, 1], scaled so the D65 white reference has Y = 1.
/// </summary>
public static class XYZColor
{
    /// <summary>
    /// D65 white, the same factors MSHColor divides by.
    /// </summary>
    internal static readonly Vector3 WhiteReference = new(0.9505f, 1.0000f, 1.0890f);

    /// <summary>
    /// Inverse of ToColorSpace: linear matrix, then the sRGB transfer curve.
    /// </summary>
    internal static Vector3 ToColor(Vector3 item) => new(
        Compand(item.X * 3.2406f + item.Y * -1.5372f + item.Z * -0.4986f),
        Compand(item.X * -0.9689f + item.Y * 1.8758f + item.Z * 0.0415f),
        Compand(item.X * 0.0557f + item.Y * -0.2040f + item.Z * 1.0570f));

    internal static Vector3 ToColorSpace(Vector3 color)
    {
        var r = Linearize(color.X);
        var g = Linearize(color.Y);
        var b = Linearize(color.Z);
        return new Vector3(
            r * 0.4124f + g * 0.3576f + b * 0.1805f,
            r * 0.2126f + g * 0.7152f + b * 0.0722f,
            r * 0.0193f + g * 0.1192f + b * 0.9505f);
    }

    private static float Linearize(float c) => c > 0.04045f ? (float)Math.Pow((c + 0.055) / 1.055, 2.4) : c / 12.92f;

    private static float Compand(float c) => c > 0.0031308f ? 1.055f * (float)Math.Pow(c, 1 / 2.4) - 0.055f : 12.92f * c;
}
