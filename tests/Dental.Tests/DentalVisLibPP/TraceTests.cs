/*
 * Traces a 5 by 5 mask with a lit 3 by 3 block in its middle. It checks that every outline ends on
 * its first point and has more than four points.
 */
using System.Linq;
using Dental.Utils.Graphics;
using Dental.VisLibPP;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// Tracing a mask image into closed outlines (marching squares at half brightness).
/// </summary>
public class TraceTests
{
    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 2)]
    public void LitBlockTracesToClosedOutlinesOneMoreForAHole(bool hole, int contours)
    {
        var data = new byte[5 * 5];
        for (var y = 1; y <= 3; y++)
            for (var x = 1; x <= 3; x++)
                data[x + 5 * y] = 255;
        // Clearing the centre pixel punches a hole, which adds a second outline.
        if (hole) data[2 + 5 * 2] = 0;

        var (traced, _) = new SoftwareImage1(data, 5, 5).Trace2D();

        Assert.Equal(contours, traced.Count);
        Assert.All(traced, c => Assert.Equal(c[0], c[^1]));
        Assert.All(traced, c => Assert.True(c.Count > 4));
    }
}
