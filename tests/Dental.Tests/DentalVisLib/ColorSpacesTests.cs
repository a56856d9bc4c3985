/*
 * Converts packed RGB integers into RGB, HSL, HSV and LCH colours and back. It checks hue,
 * saturation, lightness and value for known inputs, and how float channels are truncated into
 * bytes with alpha clamped.
 */
using Dental.VisLib.ColorSpaces;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class ColorSpacesTests
{
    private static void AssertSameRgb(int expected, int actual)
    {
        // The loop checks blue, green and red at shifts 0, 8 and 16, allowing one step of
        // rounding, and ignores the alpha byte.
        for (var shift = 0; shift <= 16; shift += 8)
            Assert.InRange(((actual >> shift) & 0xff) - ((expected >> shift) & 0xff), -1, 1);
    }

    [Fact]
    public void ArgbColourRoundTripsThroughEachColourSpace()
    {
        const int orange = 0xE08020;
        foreach (ARGBConvertible c in new ARGBConvertible[] { new RGBColor(), new HSLColor(), new HSVColor(), new LCHColor() })
        {
            c.A = 1;
            c.SetI(orange);
            AssertSameRgb(orange, c.GetI());
        }
    }

    [Fact]
    public void HsvAndHslReadHueSaturationAndLightness()
    {
        var hsv = new HSVColor();
        hsv.SetI(0xFF8000);
        // For 0xFF8000, red is 1, green is 128/255 and blue is 0. The hue is green over the range,
        // 128/255, divided by 6, because hue runs from 0 to 1.
        Assert.Equal(128f / 255f / 6f, hsv.H, 4);
        Assert.Equal(1f, hsv.S, 4);
        Assert.Equal(1f, hsv.V, 4);

        var hsl = new HSLColor();
        hsl.SetI(0x808080);
        Assert.Equal(0f, hsl.S);
        Assert.Equal(128f / 255f, hsl.L, 4);
    }

    [Fact]
    public void LchGivesLabLightnessAndHueInDegrees()
    {
        var lch = new LCHColor();
        lch.SetI(0xFFFFFF);
        Assert.Equal(100f, lch.L, 1);

        lch.SetI(0x0000FF);
        // Hue here is in degrees, with blue near 305 and red near 40.
        Assert.InRange(lch.H, 300f, 310f);
        lch.SetI(0xFF0000);
        Assert.InRange(lch.H, 35f, 45f);
    }

    [Fact]
    public void PackingTruncatesChannelsAndClampsAlpha()
    {
        var rgb = new RGBColor { R = 1f, G = 0.5f, B = 0f, A = 2f };
        Assert.Equal(1f, rgb.A);
        // R is 1, so 255 becomes 0xFF. G is 0.5, so 127.5 is truncated to 127, which is 0x7F. A of
        // 2 was clamped to 1, so it becomes 0xFF.
        Assert.Equal(unchecked((int)0xFFFF7F00), rgb.GetI());

        rgb.A = 0.25f;
        rgb.SetI(unchecked((int)0xFF00FF00));
        Assert.Equal(0.25f, rgb.A);
        // The 0xFF alpha of the input is ignored, and A stays 0.25, which gives 63.75 truncated to
        // 63, or 0x3F.
        Assert.Equal(0x3F00FF00, rgb.GetI());

        var hue = new HSVColor { H = 1.25f };
        // A hue of 1.25 wraps around to 0.25.
        Assert.Equal(0.25f, hue.H, 4);
    }
}
