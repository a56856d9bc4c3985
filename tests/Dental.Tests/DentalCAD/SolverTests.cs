namespace Dental.Tests.DentalCAD;

using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.Anneal;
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

    /// <summary>Two triangles far apart make the two boxes of level 1; both become 4 corners and 2 triangles.</summary>
    [Fact]
    public void SimplifyMeshKeepsEveryBoxOfTheLevel()
    {
        Vector2[] vertices = [new(0, 0), new(1, 0), new(0, 1), new(10, 0), new(11, 0), new(10, 1)];
        object?[] args = [vertices, new[] { 0, 1, 2, 3, 4, 5 }, 1, null, null];

        typeof(PrintStudioPlatform).GetMethod("SimplifyMesh", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);

        Assert.Equal(8, ((List<Vector2>)args[3]!).Count);
        Assert.Equal(12, ((List<int>)args[4]!).Count);
    }

    /// <summary>One number walked up by one per change; energy is its distance to 5, overlap below 0.</summary>
    private sealed class Walk : IPackingFunction, IState
    {
        public int X, Changes;
        public IState State() => this;
        public IState Copy() => new Walk { X = X };
        public float Energy() => System.Math.Abs(X - 5);
        public void Change() { X++; Changes++; }
        public void UndoLastChange() => X--;
        public bool ValidState() => X >= 0;
    }

    /// <summary>The solver hands back the best state it met, not the last one it moved to.</summary>
    [Fact]
    public void PackingSolverKeepsBestState()
    {
        var walk = new Walk();

        var best = (Walk)new PackingSolver(20, 3f, 0.001f).Solve(walk);

        Assert.Equal(5, best.X);
        Assert.Equal(20, walk.Changes);
    }

    [Fact]
    public void PackingSolverLeavesInvalidStartAlone()
    {
        var walk = new Walk { X = -3 };

        var best = (Walk)new PackingSolver(20, 3f, 0.001f).Solve(walk);

        Assert.Equal(-3, best.X);
        Assert.Equal(0, walk.Changes);
    }
}
