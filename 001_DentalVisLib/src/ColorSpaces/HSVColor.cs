/*
 * Holds a color as hue, saturation and value in 0..1 and converts it to and from red, green and
 * blue floats through the InternalGet and InternalSet overrides. InternalSet takes the value from
 * the largest channel and the saturation from the spread relative to it. InternalGet splits the
 * hue circle into six sectors and assembles the channels from the value and three derived levels,
 * p, q and t.
 */
namespace Dental.VisLib.ColorSpaces;

public class HSVColor : ARGBConvertible
{
    private float _h;
    private float _s;
    private float _v;

    public float H
    {
        get => _h;
        set
        {
            // Hue wraps by whole turns into [0, 1), while saturation and value below are clamped
            // to [0, 1].
            _h = value;
            // Range checks
            while (_h < 0)
            {
                _h += 1;
            }

            while (_h >= 1)
            {
                _h -= 1;
            }
        }
    }

    public float S
    {
        get => _s;
        set
        {
            _s = value;
            // Range check
            if (_s < 0)
            {
                _s = 0;
            }

            if (_s > 1)
            {
                _s = 1;
            }
        }
    }

    public float V
    {
        get => _v;
        set
        {
            _v = value;
            // Range check
            if (_v < 0)
            {
                _v = 0;
            }

            if (_v > 1)
            {
                _v = 1;
            }
        }
    }

    /// <summary>
    ///     Converts the from HSV.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalGet(out float parR, out float parG, out float parB)
    {
        // Zero saturation means gray: every channel equals the value and the hue is ignored.
        if (_s == 0.0f)
        {
            parR = parG = parB = _v;
            return;
        }

        // Each sixth of the hue circle is one sector; the default branch handles sector 5 and any
        // other number.
        var sectorPos = _h * 6;
        var sectorNumber = (int) Math.Floor((double)sectorPos);
        // Get the fractional part of the sector
        var fractionalSector = sectorPos - sectorNumber;

        // Calculate values for the three axes of the color.
        var p = _v * (1.0f - _s);
        // q falls and t rises across a sector. For example, H = 0.25, S = 1, V = 1 gives sector 1,
        // fraction 0.5, p = 0 and q = 0.5, producing red 0.5, green 1 and blue 0.
        var q = _v * (1.0f - _s * fractionalSector);
        var t = _v * (1.0f - _s * (1 - fractionalSector));

        switch (sectorNumber)
        {
            case 0:
                parR = _v;
                parG = t;
                parB = p;
                break;
            case 1:
                parR = q;
                parG = _v;
                parB = p;
                break;
            case 2:
                parR = p;
                parG = _v;
                parB = t;
                break;
            case 3:
                parR = p;
                parG = q;
                parB = _v;
                break;
            case 4:
                parR = t;
                parG = p;
                parB = _v;
                break;
            default:
                parR = _v;
                parG = p;
                parB = q;
                break;
        }
    }

    /// <summary>
    ///     Converts the from RGB.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalSet(float parR, float parG, float parB)
    {
        var min = Math.Min(parR, Math.Min(parG, parB));
        var max = Math.Max(parR, Math.Max(parG, parB));
        var delta = max - min;

        // Black (max 0) returns early with zero hue and saturation, which also keeps delta / max
        // from dividing by zero.
        _v = max;
        _h = 0;
        _s = 0;

        if (max != 0) _s = delta / max;
        else return;

        // Red wins ties, then green. For example, (0.5, 1, 0) gives V = 1, S = 1 and green as the
        // maximum, so H = (2 + (0 - 0.5)) / 6 = 0.25.
        if (parR == max)
            _h = (parG - parB) / delta;
        else if (parG == max)
            _h = 2 + (parB - parR) / delta;
        else
            _h = 4 + (parR - parG) / delta;

        // For a gray with a nonzero max, delta is zero and the red branch above computes 0 / 0,
        // which is NaN; resetting to 0 keeps the hue defined.
        if (delta == 0)
            _h = 0;

        _h /= 6;

        // The red sector can yield a negative hue, which one added turn brings into [0, 1).
        while (_h < 0)
            _h += 1;
        while (_h >= 1)
            _h -= 1;
    }
}
