/*
 * Holds a color as hue, saturation and lightness, each kept in 0..1, and converts it to and from
 * red, green and blue floats through the InternalGet and InternalSet overrides of the base class.
 * InternalSet derives the three values from the smallest and largest channel and the spread
 * between them. InternalGet rebuilds the channels from two levels that it passes to Hue2RGB at hue
 * offsets of plus and minus one third.
 */
namespace Dental.VisLib.ColorSpaces;

public class HSLColor : ARGBConvertible
{
    private float _h;
    private float _l;
    private float _s;

    public float H
    {
        get => _h;
        set
        {
            // Hue is circular, so out-of-range values wrap by whole turns into [0, 1): 1.25
            // becomes 0.25 and -0.25 becomes 0.75.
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
            // Saturation and lightness are clamped, not wrapped: -0.2 stores 0 and 1.3 stores 1.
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
        parR = _l; // default to gray
        parG = _l;
        parB = _l;
        // With zero saturation every channel equals the lightness, and the hue math is skipped.
        if (_s == 0.0f) return;

        float v1;
        float v2;
        float hue = _h;

        // v2 is the upper channel level and v1 = 2L - v2 the lower one, so their mean is L. For H
        // = 1/12, S = 1, L = 0.5 this gives v2 = 1 and v1 = 0, and Hue2RGB then yields red 1,
        // green 0.5 and blue 0.
        if (_l < 0.5f)
        {
            v2 = _l * (1 + _s);
        }
        else
        {
            v2 = _l + _s - _l * _s;
        }

        v1 = 2 * _l - v2;

        parR = Hue2RGB(hue + 1.0f / 3.0f, v1, v2);
        parG = Hue2RGB(hue + 0.0f, v1, v2);
        parB = Hue2RGB(hue - 1.0f / 3.0f, v1, v2);
    }

    /// <summary>
    ///     Converts the from AARRGGBB.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalSet(float parR, float parG, float parB)
    {
        var min = Math.Min(parR, Math.Min(parG, parB));
        var max = Math.Max(parR, Math.Max(parG, parB));
        var delta = max - min;

        // The fields are written directly, so the setters' clamping does not run here, and only
        // the hue is wrapped at the end. For example, (1, 0.5, 0) gives L = 0.5, S = 1 / (2 - 1) =
        // 1, red as the maximum, and H = 0.5 / 6 ≈ 0.083.
        _h = 0;
        _s = 0;
        _l = (max + min) / 2.0f;

        if (delta != 0.0f)
        {
            if (_l < 0.5f)
                _s = delta / (max + min);
            else
                _s = delta / (2 - max - min);

            // Red wins ties, then green.
            if (parR == max)
                _h = (parG - parB) / delta;
            else if (parG == max)
                _h = 2 + (parB - parR) / delta;
            else if (parB == max)
                _h = 4 + (parR - parG) / delta;
        }

        _h /= 6;

        while (_h < 0)
            _h += 1;
        while (_h >= 1)
            _h -= 1;
    }

    private static float Hue2RGB(float c, float t1, float t2)
    {
        // Wraps the offset hue once, which covers hue ± 1/3. It then picks the rising ramp, the
        // flat top t2, the falling ramp or the floor t1 according to which sixth of the circle the
        // hue falls in.
        if (c < 0) c += 1f;
        if (c > 1) c -= 1f;

        if (6.0f * c < 1) return t1 + (t2 - t1) * 6.0f * c;
        if (2.0f * c < 1) return t2;
        if (3.0f * c < 2) return t1 + (t2 - t1) * (2.0f / 3.0f - c) * 6.0f;
        return t1;
    }
}
