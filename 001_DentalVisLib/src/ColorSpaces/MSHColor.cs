/*
 * Builds a diverging color map in a polar form of Lab, with magnitude M, angle s from the
 * lightness axis and hue h, and uploads it as a small texture. GetColorMap samples GetDivergingMap
 * across the texture width. GetDivergingMap passes two RGB end colors through RGBToLab and
 * LabToMsh, may insert a neutral midpoint and adjust the hue of an unsaturated end, then
 * interpolates linearly and returns through MshToLab and LabToRGB. The conversions here use their
 * own sRGB and white-point constants rather than the XYZColor class.
 */
using System.Numerics;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX._2D;
using Vortice.DXGI;
using Buffer = System.Buffer;

namespace Dental.VisLib.ColorSpaces;

public static class MSHColor 
{
    public static DX_Texture2D<int> GetColorMap(D3DApp target)
    {
        // A divergin colormap for perceptual edge detection and transparency rendering
        var texture = new DX_Texture2D<int>(
            target.ImmediateContext,
            Format.R8G8B8A8_UNorm,
            512,
            2,
            false);
        // The texture is 512 by 2 texels, and both rows receive the same gradient.
        var w = texture.W;
        var h = texture.H;

        var bgra = new int[w * h];

        var color1 = new Vector3(0.76f, 0.23f, 0.24f);
        var color2 = new Vector3(0.09f, 0.53f, 0.20f);

        for (var y = 0; y < h; y++)
        {
            for (var x = 0; x < w; x++)
            {
                // x / (w - 1) runs from 0 at the left column to exactly 1 at the right one.
                var rgb = GetDivergingMap(x / (float)(w - 1), color1, color2);
                // Packs alpha 255 into the top byte, followed by blue, green and red in the lower
                // bytes; on a little-endian machine these bytes sit in memory as R, G, B, A,
                // matching the R8G8B8A8 format. XYZtoRGB keeps each channel in [0, 1], so each
                // scaled value fits in a byte.
                bgra[x + y * w] =
                    unchecked((int) 0xFF000000) | 
                    (int)(rgb.Z * 255) << 16 | 
                    (int)(rgb.Y * 255) << 8 | (int)(rgb.X * 255);
            }
        }

        texture.Upload(bgra);

        return texture;
    }

    public static Vector3 GetDivergingMap(float s, Vector3 rgb1, Vector3 rgb2)
    {
        var lab1 = RGBToLab(rgb1);
        var lab2 = RGBToLab(rgb2);

        var msh1 = LabToMsh(lab1);
        var msh2 = LabToMsh(lab2);

        // When both ends are saturated and their hues are more than 0.33π apart, the ramp is split
        // in two through a neutral point whose M is at least 88. For s = 0.25 the second end
        // becomes neutral and s becomes 0.5; for s = 0.75 the first end becomes neutral and s also
        // becomes 0.5.
        if (msh1.Y > 0.05 && msh2.Y > 0.05 && Delta(msh1.Z, msh2.Z) > Math.PI * 0.33)
        {
            // Hue too small, put unsaturated point in middle
            var unsatM = Math.Max(msh1.X, msh2.X);
            unsatM = Math.Max(88, unsatM);
            if (s < 0.5)
            {
                msh2.X = unsatM;
                msh2.Y = 0.0f;
                msh2.Z = 0.0f;
                s = 2 * s;
            }
            else
            {
                msh1.X = unsatM;
                msh1.Y = 0.0f;
                msh1.Z = 0.0f;
                s = 2 * s - 1;
            }
        }

        // An unsaturated end, including the neutral point inserted above, takes a hue derived from
        // the saturated end instead of its own hue.
        if (msh1.Y < 0.05 && msh2.Y > 0.05)
        {
            msh1.Z = AdjustHue(msh2, msh1.X);
        }
        else if (msh2.Y < 0.05 && msh1.Y > 0.05)
        {
            msh2.Z = AdjustHue(msh1, msh2.X);
        }

        // Plain linear interpolation of M, s and h: s = 0 returns the first end and s = 1 the
        // second.
        return LabToRGB(
            MshToLab(
                new Vector3
                {
                    X = (1.0f - s) * msh1.X + s * msh2.X,
                    Y = (1.0f - s) * msh1.Y + s * msh2.Y,
                    Z = (1.0f - s) * msh1.Z + s * msh2.Z
                }));
    }

    private static float AdjustHue(Vector3 msh, float unsatM)
    {
        var m = msh.X;
        var s = msh.Y;
        var h = msh.Z;

        // Returns early when the saturated end's M is within 0.1 of the neutral M. Past this check
        // unsatM exceeds m, so the square root below is real.
        if (m >= unsatM - 0.1)
        {
            // Returning unmodified hue
            return h;
        }

        var hSpin = (float)(s * Math.Sqrt(unsatM * unsatM - m * m) / (m * Math.Sin(s)));

        // The direction of the spin depends on whether h lies above -0.3π.
        if (h > -0.3 * Math.PI)
        {
            return h + hSpin;
        }
        return h - hSpin;
    }

    private static float Delta(float a1, float a2)
    {
        var vec1 = new Vector2((float)Math.Cos(a1), (float)Math.Sin(a1));
        var vec2 = new Vector2((float)Math.Cos(a2), (float)Math.Sin(a2));
        // Returns the angle between two hues in [0, π] from the dot product of their unit vectors;
        // hues 0 and 3π/2 give π/2.
        return (float)Math.Acos(Vector2.Dot(vec1, vec2));
    }

    private static Vector3 LabToMsh(Vector3 lab)
    {
        var L = lab.X;
        var A = lab.Y;
        var B = lab.Z;

        // M is the length of the Lab vector, s is its angle from the L axis, and h is the angle of
        // (a, b).
        var m = (float)Math.Sqrt(L * L + A * A + B * B);
        var s = (float)(Math.Acos(L / m) * (m > 0.001 ? 1 : 0));
        // h is forced to 0 when s is at most 0.001.
        var h = (float)(Math.Atan2(B, A) * (s > 0.001 ? 1 : 0));

        return new Vector3(m, s, h);
    }

    private static Vector3 LabToRGB(Vector3 lab)
    {
        var xyz = LabToXYZ(lab);
        return XYZtoRGB(xyz);
    }

    private static Vector3 LabToXYZ(Vector3 lab)
    {
        var L = lab.X;
        var A = lab.Y;
        var B = lab.Z;

        var Y = (L + 16.0f) / 116.0f;
        var X = A / 500.0f + Y;
        var Z = Y - B / 200.0f;

        // This is the same inverse as LabColor.ToColor, except that every axis, Y included, uses
        // the cubed threshold, and the white point is hard-coded in the return.
        if (Y * Y * Y > 0.008856)
        {
            Y = Y * Y * Y;
        }
        else
        {
            Y = (Y - 16.0f / 116.0f) / 7.787f;
        }

        if (X * X * X > 0.008856)
        {
            X = X * X * X;
        }
        else
        {
            X = (X - 16.0f / 116.0f) / 7.787f;
        }

        if (Z * Z * Z > 0.008856)
        {
            Z = Z * Z * Z;
        }
        else
        {
            Z = (Z - 16.0f / 116.0f) / 7.787f;
        }

        return new Vector3(0.9505f * X, 1.0000f * Y, 1.0890f * Z);
    }

    private static Vector3 MshToLab(Vector3 msh)
    {
        var m = msh.X;
        var s = msh.Y;
        var h = msh.Z;

        // Reverses LabToMsh, turning spherical coordinates back into L, a and b.
        var L = (float)(m * Math.Cos(s));
        var A = (float)(m * Math.Sin(s) * Math.Cos(h));
        var B = (float)(m * Math.Sin(s) * Math.Sin(h));

        return new Vector3(L, A, B);
    }

    private static Vector3 RGBToLab(Vector3 rgb)
    {
        var xyz = RGBtoXYZ(rgb);
        return XYZToLab(xyz);
    }

    private static Vector3 RGBtoXYZ(Vector3 rgb)
    {
        var R = rgb.X;
        var G = rgb.Y;
        var B = rgb.Z;

        // Applies sRGB decoding to linear light, then a fixed matrix to reach XYZ.
        if (R > 0.04045)
        {
            R = (float)Math.Pow((R + 0.055) / 1.055, 2.4);
        }
        else
        {
            R = R / 12.92f;
        }

        if (G > 0.04045)
        {
            G = (float)Math.Pow((G + 0.055) / 1.055, 2.4);
        }
        else
        {
            G = G / 12.92f;
        }

        if (B > 0.04045)
        {
            B = (float)Math.Pow((B + 0.055) / 1.055, 2.4);
        }
        else
        {
            B = B / 12.92f;
        }

        var X = R * 0.4124f + G * 0.3576f + B * 0.1805f;
        var Y = R * 0.2126f + G * 0.7152f + B * 0.0722f;
        var Z = R * 0.0193f + G * 0.1192f + B * 0.9505f;

        return new Vector3(X, Y, Z);
    }

    private static Vector3 XYZToLab(Vector3 xyz)
    {
        var X = xyz.X / 0.9505f;
        var Y = xyz.Y / 1.0000f;
        var Z = xyz.Z / 1.0890f;

        // Takes the cube root above 0.008856 and uses the linear segment below it, as in
        // LabColor.PivotXyz.
        if (X > 0.008856)
        {
            X = (float)Math.Pow(X, 1.0 / 3.0);
        }
        else
        {
            X = (7.787f * X) + (16.0f / 116.0f);
        }

        if (Y > 0.008856)
        {
            Y = (float)Math.Pow(Y, 1.0 / 3.0);
        }
        else
        {
            Y = (7.787f * Y) + (16.0f / 116.0f);
        }

        if (Z > 0.008856)
        {
            Z = (float)Math.Pow(Z, 1.0 / 3.0);
        }
        else
        {
            Z = (7.787f * Z) + (16.0f / 116.0f);
        }

        var L = (116.0f * Y) - 16.0f;
        var A = 500.0f * (X - Y);
        var B = 200.0f * (Y - Z);

        return new Vector3(L, A, B);
    }

    private static Vector3 XYZtoRGB(Vector3 xyz)
    {
        var X = xyz.X;
        var Y = xyz.Y;
        var Z = xyz.Z;

        var R = X * 3.2406f + Y * -1.5372f + Z * -0.4986f;
        var G = X * -0.9689f + Y * 1.8758f + Z * 0.0415f;
        var B = X * 0.0557f + Y * -0.2040f + Z * 1.0570f;

        // Applies sRGB encoding to the linear channels.
        if (R > 0.0031308)
        {
            R = 1.055f * (float)(Math.Pow(R, (1 / 2.4))) - 0.055f;
        }
        else
        {
            R = 12.92f * R;
        }

        if (G > 0.0031308)
        {
            G = 1.055f * (float)(Math.Pow(G, (1 / 2.4))) - 0.055f;
        }
        else
        {
            G = 12.92f * G;
        }

        if (B > 0.0031308)
        {
            B = 1.055f * (float)(Math.Pow(B, (1 / 2.4))) - 0.055f;
        }
        else
        {
            B = 12.92f * B;
        }

        var cmax = R;

        if (cmax < G)
        {
            cmax = G;
        }

        if (cmax < B)
        {
            cmax = B;
        }

        // Out-of-gamut values are scaled so the largest channel is 1, and negatives are clipped to
        // 0; for example, (1.2, 0.6, -0.1) becomes (1, 0.5, 0).
        if (cmax > 1)
        {
            R = R / cmax;
            G = G / cmax;
            B = B / cmax;
        }

        if (R < 0)
        {
            R = 0;
        }

        if (G < 0)
        {
            G = 0;
        }

        if (B < 0)
        {
            B = 0;
        }

        return new Vector3(R, G, B);
    }
}
