namespace Dental.Tests.DentalCAD;

using System.Collections.Generic;
using System.Numerics;
using Dental.CAD.Logic.PrSt;
using Dental.VisLibPP;
using Xunit;

public class PlacementTests
{
    static QuickBoundingBox Box(float x0, float y0, float x1, float y1) => new(new Vector3(x0, y0, 0), new Vector3(x1, y1, 5));

    /// <summary>A part goes into the first empty projection field; one that fits no field, nor two joined, goes one unit past the platform.</summary>
    [Fact]
    public void PartIsPlacedInAFreeFieldOrInFrontOfThePlatform()
    {
        var fields = new List<QuickBoundingBox> { Box(0, 0, 50, 40), Box(50, 0, 100, 40) };

        var small = Box(5, 5, 15, 15);
        Assert.Equal(new Vector2(-5, -5), Placement.BestAddTranslation(small, new QuickBoundingBox[0], 0, fields, new List<Vector2>(), center: false));

        var large = Box(0, 0, 60, 50);
        Assert.Single(Placement.ComputeJoinedRegions(fields));
        Assert.Equal(new Vector2(101, 1), Placement.BestAddTranslation(large, new QuickBoundingBox[0], 0, fields, new List<Vector2>()));
    }
}
