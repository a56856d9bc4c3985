/*
 * Writes and reads meshes through the STL, OFF and OBJ formats, and checks Geometry's box
 * appending and index rebuilding. File tests each work in a new relative folder and delete it at
 * the end. Input files are written by hand in text or binary to reach parser edge cases: a
 * truncated binary STL, a face index past the vertex count, a trailing comment and a CRLF binary
 * header. The OBJ, box and index tests work in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Vortice.Mathematics;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// Writing a mesh to a file and reading it back, and a malformed file's error path.
/// </summary>
public class MeshFileTests
{
    // A relative folder: the storage layer writes rooted paths the Windows way.
    private static string NewFolder() => Directory.CreateDirectory("mesh-" + Guid.NewGuid().ToString("N")).Name;

    /// <summary>
    /// Each vertex differs from the others in more than one coordinate, and the third is off the z
    /// = 0 plane, so a dropped or swapped coordinate changes the read positions.
    /// </summary>
    private static readonly Vector3[] Triangle = { new(0, 0, 0), new(1, 0, 0), new(0, 2, 1) };

    [Fact]
    public async Task StlWrittenIsReadBackAndTooShortBinaryFails()
    {
        var dir = NewFolder();
        var g = new Geometry("crown.stl");
        g.Vertices.AddRange(Triangle.Select(p => new Vertex(p, new Color(1f, 1f, 1f, 1f))));
        g.Indices.AddRange(new[] { 0, 1, 2 });

        // Write reports success with true; reading back must give the same three positions in the
        // same order.
        Assert.True(await new STL().Write(dir + "/crown.stl", g));
        var read = await new STL().Read(dir + "/crown.stl");
        Assert.Equal(Triangle, read!.Vertices.Select(v => v.Position));

        var bytes = File.ReadAllBytes(dir + "/crown.stl");
        // Cutting the last 10 bytes leaves the file shorter than its triangle count requires, and
        // the reader lets EndOfStreamException through.
        File.WriteAllBytes(dir + "/cut.stl", bytes[..^10]);
        await Assert.ThrowsAsync<EndOfStreamException>(() => new STL().Read(dir + "/cut.stl"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task TextStlAndOffAreReadAndAnOffFaceOutOfRangeFails()
    {
        var dir = NewFolder();
        File.WriteAllText(dir + "/a.stl", "solid a\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 2 1\nendloop\nendfacet\nendsolid a\n");
        File.WriteAllText(dir + "/a.off", "OFF\n3 1 0\n0 0 0\n1 0 0\n0 2 1\n3 0 1 2\n");
        // Here the face names vertex 3 while only 0 to 2 exist, which the reader must refuse with
        // InvalidDataException.
        File.WriteAllText(dir + "/bad.off", "OFF\n3 1 0\n0 0 0\n1 0 0\n0 2 1\n3 0 1 3\n");

        Assert.Equal(Triangle, (await new STL().Read(dir + "/a.stl"))!.Vertices.Select(v => v.Position));
        var off = await new OFF().Read(dir + "/a.off");
        // Positions are compared through the face indices, so both the vertex list and the face
        // must be read correctly.
        Assert.Equal(Triangle, off.Indices.Select(i => off.Vertices[i].Position));
        await Assert.ThrowsAsync<InvalidDataException>(() => new OFF().Read(dir + "/bad.off"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task OffLineWithATrailingCommentKeepsTheNextLine()
    {
        var dir = NewFolder();
        // The count line ends in a comment; reading three vertices and one intact face shows the
        // comment is cut only up to the end of its own line.
        File.WriteAllText(dir + "/c.off", "OFF\n3 1 0 # counts\n0 0 0\n1 0 0\n0 2 1\n3 0 1 2\n");

        var off = await new OFF().Read(dir + "/c.off");
        Assert.Equal(Triangle, off.Indices.Select(i => off.Vertices[i].Position));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task BinaryOffWithACrLfHeaderIsRead()
    {
        var dir = NewFolder();
        using (var w = new BinaryWriter(File.Create(dir + "/b.off")))
        {
            // The header text comes first, then vertex, face and edge counts as ints, float
            // coordinates, and a face as a short corner count followed by int indices.
            w.Write("OFF BINARY\r\n".ToCharArray());
            w.Write(3); w.Write(1); w.Write(0);
            foreach (var p in Triangle) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
            w.Write((short)3); w.Write(0); w.Write(1); w.Write(2);
        }

        var off = await new OFF().Read(dir + "/b.off");
        Assert.Equal(Triangle, off.Indices.Select(i => off.Vertices[i].Position));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ObjHoldsOneVertexNormalAndTexelPerVertexAndOneBasedFaces()
    {
        // Reading an OBJ roots its path at the install folder, which only Windows has.
        var g = new Geometry("crown.obj");
        g.Vertices.AddRange(Triangle.Select(p => new Vertex(p, Vector3.UnitZ, new Color(1f, 1f, 1f, 1f))));
        g.Indices.AddRange(new[] { 0, 1, 2 });

        // Lines are joined with CRLF, and dropping empty entries leaves exactly 10 lines to check
        // by position.
        var lines = OBJ.Serialize(g).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

        Assert.Equal(10, lines.Length);
        // Vertex colours are written as the 0 to 1 fractions the reader takes.
        Assert.Equal("v 0 2 1 1 1 1", lines[6]);
        Assert.Equal("vn 0 0 1", lines[7]);
        // Face indices are 1-based, so 0 1 2 become 1 2 3, with the same number used for position,
        // texel and normal at each corner.
        Assert.Equal("f 1/1/1 2/2/2 3/3/3", lines[9]);
    }

    [Fact]
    public void BoxAppendedAfterATriangleUsesItsOwnCorners()
    {
        var g = new Geometry("parts.stl");
        g.Vertices.AddRange(Triangle.Select(p => new Vertex(p, new Color(1f, 1f, 1f, 1f))));
        g.Indices.AddRange(new[] { 0, 1, 2 });

        // The box is centred at x = 10 with unit size, well away from the triangle, whose vertices
        // lie at x of 1 or less.
        g.AppendBox(new Vector3(10, 0, 0), Vector3.One);

        // Every index after the triangle's three must reach a vertex with x within 0.6 of 10, so
        // the box's faces use its own new corners.
        Assert.All(g.Indices.Skip(3), i => Assert.Equal(10, g.Vertices[i].Position.X, 0.6f));
    }

    [Fact]
    public void TagsHashingFarApartWeldToTheirOwnVertices()
    {
        // The differences of the outer tags overflow an int.
        object[] tags = { -2_000_000_000, -1_000_000_000, 0, 1_000_000_000, 2_000_000_000, 1_500_000_000 };
        var vs = tags.Select(t => (Vector4.One, t)).ToList();
        var original = vs.ToList();
        var es = new List<int>();

        Geometry.RecreateIndices(vs, es);

        // The tags are all different, so six separate vertices must remain, and following es
        // through the rebuilt vs must give back the original list in order.
        Assert.Equal(original, es.Select(i => vs[i]));
    }
}
