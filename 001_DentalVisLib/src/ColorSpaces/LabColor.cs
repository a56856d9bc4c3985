/*
 * Converts between Lab and the space handled by XYZColor, using XYZColor.WhiteReference to
 * normalize. ToColorSpace runs XYZColor.ToColorSpace and then the Lab formulas; ToColor runs them
 * in reverse and finishes with XYZColor.ToColor.
 */
using System.Numerics;

namespace Dental.VisLib.ColorSpaces;

public static class LabColor
{
    internal static Vector3 ToColor(Vector3 item)
    {
        // Initialize LAB colors
        var varY = (item.X + 16.0f) / 116.0f;
        // Cubing undoes the cube root in PivotXyz; below the 0.008856 threshold the linear segment
        // is inverted instead.
        var varX = item.Y / 500.0f + varY;
        var varZ = varY - item.Z / 200.0f;

        // Initialize XYZ colors
        var wp = XYZColor.WhiteReference;
        var varX2 = varX * varX * varX;
        var varZ2 = varZ * varZ * varZ;
        // 7.999625 is 903.3 × 0.008856, the L at which the linear and cubic Y branches switch.
        return XYZColor.ToColor(new Vector3
        {
            X = wp.X * (varX2 > 0.008856f ? varX2 : (varX - 16.0f / 116) / 7.787f), 
            Y = wp.Y * (item.X > 7.999625f ? (float)Math.Pow((item.X + 16.0) / 116, 3) : item.X / 903.3f),
            Z = wp.Z * (varZ2 > 0.008856f ? varZ2 : (varZ - 16.0f / 116) / 7.787f)
        });
    }

    internal static Vector3 ToColorSpace(Vector3 color)
    {
        // Initialize XYZ colors
        var item = XYZColor.ToColorSpace(color);

        var wp = XYZColor.WhiteReference;

        // Initialize LAB colors
        var x = PivotXyz(item.X / wp.X);
        var y = PivotXyz(item.Y / wp.Y);
        var z = PivotXyz(item.Z / wp.Z);

        // L is floored at 0. An input equal to the white reference gives y = 1 and L = 100, and a
        // zero input gives L = 0.
        return new Vector3
        {
            X = Math.Max(0, 116 * y - 16), 
            Y = 500 * (x - y), 
            Z = 200 * (y - z)
        };
    }

    private static float CubicRoot(float n)
    {
        return (float)Math.Pow(n, 1.0 / 3.0);
    }

    private static float PivotXyz(float n)
    {
        // Small ratios use the linear segment; at n = 0 it returns 16/116, which the L formula
        // maps to 0.
        return n > 0.008856f ? CubicRoot(n) : (903.3f * n + 16) / 116;
    }
}
