/*
 * Holds a color as lightness, chroma and hue in degrees and converts it to and from red, green and
 * blue floats by going through LabColor. ToColorSpace turns the Lab a and b axes into polar form,
 * with chroma as their length and hue as their angle, and ToColor reverses this. The InternalGet
 * and InternalSet overrides only pack and unpack these Vector3 values.
 */
using System.Numerics;

namespace Dental.VisLib.ColorSpaces;

public class LCHColor : ARGBConvertible
{
    private float _c;
    private float _h;
    private float _l;

    public float H
    {
        get => _h;
        set
        {
            // Hue wraps by 360 degrees, but only values below -360 are raised, so the stored range
            // is [-360, 360).
            _h = value;
            // Range checks
            while (_h < -360)
            {
                _h += 360;
            }

            while (_h >= 360)
            {
                _h -= 360;
            }
        }
    }

    public float C
    {
        get => _c;
        set
        {
            // The C and L setters clamp to [0, 1], while InternalSet stores the converted values
            // directly without these clamps.
            _c = value;
            // Range check
            if (_c < 0)
            {
                _c = 0;
            }

            if (_c > 1)
            {
                _c = 1;
            }
        }
    }

    public float L
    {
        get => _l;
        set
        {
            _l = value;
            // Range check
            if (_l < 0)
            {
                _l = 0;
            }

            if (_l > 1)
            {
                _l = 1;
            }
        }
    }

    /// <summary>
    ///     Converts the from ARGB.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalGet(out float parR, out float parG, out float parB)
    {
        var rgbColor = ToColor(new Vector3(_l, _c, _h));
        parR = rgbColor.X;
        parG = rgbColor.Y;
        parB = rgbColor.Z;
    }

    /// <summary>
    ///     Converts the from AARRGGBB.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalSet(float parR, float parG, float parB)
    {
        var lchColor = ToColorSpace(new Vector3(parR, parG, parB));
        _l = lchColor.X;
        _c = lchColor.Y;
        _h = lchColor.Z;
    }

    internal static Vector3 ToColor(Vector3 item)
    {
        // Converts degrees to radians; chroma then scales the cosine and sine to recover a and b.
        var h = (float)(item.Z * Math.PI / 180.0d);

        // Initialize LAB colors
        return LabColor.ToColor(new Vector3 { X = item.X, Y = (float)(Math.Cos(h) * item.Y), Z = (float)(Math.Sin(h) * item.Y) });
    }

    internal static Vector3 ToColorSpace(Vector3 color)
    {
        // Initialize LAB colors
        var item = LabColor.ToColorSpace(color);

        // Initialize LCH colors
        var h = (float)Math.Atan2(item.Z, item.Y);

        // Atan2 returns radians in (-π, π]. Positive angles convert straight to degrees, while
        // zero and negative angles are measured back from 360, so -π/2 becomes 270.
        if (h > 0)
        {
            h = (float)((h / Math.PI) * 180.0d);
        }
        else
        {
            h = (float)(360.0d - (Math.Abs(h) / Math.PI) * 180.0d);
        }

        // An angle of exactly zero maps to 360 above and is folded to 0 here.
        if (h < 0)
        {
            h += 360;
        }
        else if (h >= 360)
        {
            h -= 360;
        }

        // Chroma is the length of the (a, b) vector, so a = 3 and b = 4 give 5.
        return new Vector3 { X = item.X, Y = (float)Math.Sqrt(item.Y * item.Y + item.Z * item.Z), Z = h };
    }
}
