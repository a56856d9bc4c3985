/*
 * Checks the diverging colour map at its two ends and its middle. Parameter 0 must give the first
 * colour and 1 the second, each within a distance of 0.01, and 0.5 must give a grey whose channels
 * differ by at most 0.02.
 */
using System.Numerics;
using Dental.VisLib.ColorSpaces;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class MSHColorTests
{
    [Fact]
    public void DivergingMapRunsFromFirstColourThroughLightGreyToSecond()
    {
        var red = new Vector3(0.76f, 0.23f, 0.24f);
        var green = new Vector3(0.09f, 0.53f, 0.20f);

        var start = MSHColor.GetDivergingMap(0f, red, green);
        var end = MSHColor.GetDivergingMap(1f, red, green);
        var mid = MSHColor.GetDivergingMap(0.5f, red, green);

        Assert.True(Vector3.Distance(start, red) < 0.01f, $"start {start}");
        Assert.True(Vector3.Distance(end, green) < 0.01f, $"end {end}");
        // Hues far apart: the middle is the unsaturated point, a light grey.
        Assert.InRange(mid.X - mid.Y, -0.02f, 0.02f);
        Assert.InRange(mid.Y - mid.Z, -0.02f, 0.02f);
        // The grey must also be light: red above 0.7.
        Assert.True(mid.X > 0.7f, $"mid {mid}");
    }
}
