namespace Dental.VisLib.ColorSpaces;

/// <summary>
/// Stores channels unchanged. The setters clamp to [0,1], but InternalSet copies its arguments
/// without clamping.
/// </summary>
public class RGBColor : ARGBConvertible
{
    private float _b;
    private float _g;
    private float _r;

    public float R
    {
        get => _r;
        set
        {
            // Clamped, not wrapped: 1.3 becomes 1 and -0.2 becomes 0.
            _r = value;
            //Range check
            if (_r < 0)
            {
                _r = 0;
            }

            if (_r > 1)
            {
                _r = 1;
            }
        }
    }

    public float G
    {
        get => _g;
        set
        {
            _g = value;

            //Range check
            if (_g < 0)
            {
                _g = 0;
            }

            if (_g > 1)
            {
                _g = 1;
            }
        }
    }

    public float B
    {
        get => _b;
        set
        {
            _b = value;
            //Range check
            if (_b < 0)
            {
                _b = 0;
            }

            if (_b > 1)
            {
                _b = 1;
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
        // Identity conversion: the stored channels are the RGB result.
        parR = _r;
        parG = _g;
        parB = _b;
    }

    /// <summary>
    ///     Converts the from AARRGGBB.
    /// </summary>
    /// <param name="parR">The red color.</param>
    /// <param name="parG">The green color.</param>
    /// <param name="parB">The blue color.</param>
    protected override void InternalSet(float parR, float parG, float parB)
    {
        _r = parR;
        _g = parG;
        _b = parB;
    }    
}
