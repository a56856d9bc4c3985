using System;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.FileFormats;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The text files that place a mesh (TFM, a 4x4 matrix) and move it along a path (trajectory).
/// </summary>
public class TransformFileTests
{
    [Fact]
    public async Task WrittenTransformIsReadBackAndMissingOrShortFilesFail()
    {
        // A relative folder: the storage layer writes rooted paths the Windows way.
        var dir = Directory.CreateDirectory("tfm-" + Guid.NewGuid().ToString("N")).Name;
        var folder = await LTSFolder.GetFolderFromPathAsync(dir);
        var m = new Matrix4x4(1, 0.25f, 0, 0, 0, 2, 0, 0, 0, 0, 1, 0, 1.5f, -2, 3.25f, 1);

        await TFM.WriteAsync(folder, "crown.tfm", m);
        Assert.Equal("1 0 0 1.5", File.ReadAllLines(Path.Combine(dir, "crown.tfm"))[0]);
        Assert.Equal(m, await TFM.ReadAsync(folder, "crown.tfm"));

        Assert.Null(await TFM.ReadAsync(folder, "missing.tfm"));
        File.WriteAllText(Path.Combine(dir, "short.tfm"), "1 0 0 0\r\n0 1 0 0\r\n");
        await Assert.ThrowsAsync<IndexOutOfRangeException>(() => TFM.ReadAsync(folder, "short.tfm"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void TrajectoryReadsTriplesAndInterpolatesBetweenThem()
    {
        var trajectory = new Trajectory("0 0 0\n2 4 x\n4 8 0\n9");

        Assert.Equal(3, trajectory.Points.Length);
        Assert.Equal(new Vector3(2, 4, 0), trajectory.Points[1]);
        Assert.Equal(new Vector3(1, 2, 0), trajectory.Interpolate(0.25f));
        Assert.Equal(new Vector3(4, 8, 0), trajectory.Interpolate(2));
    }
}
