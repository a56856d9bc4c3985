namespace Dental.Tests.DentalCAD;

using System.Numerics;
using Dental.CAD.Logic.PrSt;
using Xunit;

/// <summary>The print-studio item's cache of precomputed data (import of construction files).</summary>
public class ItemCacheTests
{
    /// <summary>Every field survives Write and the reading constructor, in its position.</summary>
    [Fact]
    public void CacheRecordReadsBackWhatItWrote()
    {
        var data = new PrintStudioItem.CacheData
        {
            Volume = 12.5f, Material = "Zr", ToothColor = "A2", M = Matrix4x4.CreateTranslation(1, 2, 3),
            MultiTeeth = true, Indication = "Crown", V = Vector3.UnitY, CI_M = Matrix4x4.CreateScale(2),
        };
        data.PreparationLine.AddRange([new Vector3(1, 2, 3), new Vector3(-4, 5, 6)]);
        data.PreparationLineEx.Add(new Vector4(1, 2, 3, 4));
        data.ToothNumbers.AddRange([11, 47]);

        var read = new PrintStudioItem.CacheData(data.Write());

        Assert.True(read.IsSame(data));
        Assert.Equal(Matrix4x4.CreateScale(2), read.CI_M);
        Assert.Equal([11, 47], read.ToothNumbers);
    }

    /// <summary>A short record leaves the missing fields unset; a merge takes only present values.</summary>
    [Fact]
    public void ShortRecordKeepsDefaultsAndMergeNeverClears()
    {
        var ci = new PrintStudioItem.CacheData(";Zr;A2");
        Assert.Null(ci.Volume);
        Assert.Null(ci.M);
        Assert.Empty(ci.PreparationLine);

        var precomputed = new PrintStudioItem.CacheData { Volume = 3f, Material = " " };
        ci.Merge(precomputed);

        Assert.Equal(3f, ci.Volume);
        Assert.Equal("Zr", ci.Material);
        Assert.Equal("A2", ci.ToothColor);
        Assert.False(ci.IsSame(new PrintStudioItem.CacheData(";Zr;A2")));
    }
}
