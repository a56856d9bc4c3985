namespace Dental.Tests.DentalCAD;

using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dental.CAD.Logic.PrSt;
using Xunit;

public class SolverTests
{
    /// <summary>Level 2 walks every cell of a 4×4 grid once, one cell per move, from the start.</summary>
    [Fact]
    public void HilbertCurveVisitsEveryCellOnce()
    {
        var points = HilbertCurve.Compute(2, 4f, Vector2.Zero);

        Assert.Equal(16, points.Count);
        Assert.Equal(Vector2.Zero, points[0]);
        Assert.Equal(16, points.Distinct().Count());
        Assert.All(points, p => Assert.True(p.X is >= 0 and <= 3 && p.Y is >= 0 and <= 3));
        for (var i = 1; i < points.Count; i++)
            Assert.Equal(1f, Vector2.Distance(points[i - 1], points[i]), 5);
        // The last point ends on the bottom row at the far side, opposite the start.
        Assert.Equal(new Vector2(3, 0), points[^1]);
    }

    /// <summary>Level 1 is one cup: up, right, down with edges of half the size.</summary>
    [Fact]
    public void HilbertCurveLevelOneIsOneCup()
    {
        var points = HilbertCurve.Compute(1, 4f, new Vector2(1, 1));

        Assert.Equal(new[] { new Vector2(1, 1), new Vector2(1, 3), new Vector2(3, 3), new Vector2(3, 1) }, points);
    }

    /// <summary>A square with its centre: four sides and four spokes, index pairs with the smaller first.</summary>
    [Fact]
    public void DelaunayTriangulatesSquareWithCentre()
    {
        var points = new List<Vector2> { new(0, 0), new(10, 0), new(10, 10), new(0, 10), new(5, 5) };

        var edges = DelaunayTriangulation.Compute(points);

        var expected = new HashSet<(int, int)> { (0, 1), (1, 2), (2, 3), (0, 3), (0, 4), (1, 4), (2, 4), (3, 4) };
        Assert.Equal(expected, edges.ToHashSet());
        Assert.Equal(edges.Count, edges.Distinct().Count());
    }

    [Fact]
    public void DelaunayRefusesDuplicateOrTooFewPoints()
    {
        Assert.Null(DelaunayTriangulation.Compute(new List<Vector2> { new(1, 1), new(1, 1), new(4, 0) }));
        Assert.Null(DelaunayTriangulation.Compute(new List<Vector2> { new(1, 1) }));
    }
}
