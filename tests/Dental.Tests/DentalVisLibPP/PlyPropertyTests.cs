/*
 * Checks PLY property columns one value at a time: each ToBinary or ToText call writes the next
 * value, and each FromBinary or FromText call reads one while moving a shared byte or token index
 * forward. The round trips cover binary and text layouts, float text under a comma culture, list
 * counts that run past the data, and a truncated scalar. Two tests parse whole PLY files from
 * bytes through a subclass that calls the protected Read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Dental.VisLibPP.FileFormats;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// The PLY columns a mesh is read from and written to: vertex coordinates (scalar properties)
/// and faces (list properties).
/// </summary>
public class PlyPropertyTests
{
    [Fact]
    public void BinaryVerticesAndFacesRoundTrip()
    {
        var x = new Float32ScalarPlyProperty { Name = "x", ItemSize = 4 };
        x.Data.AddRange(new[] { 0f, 1.5f, -2.25f });
        // ItemSize is the bytes per value and IndexSize the bytes for a list's count, so a face of
        // n indices takes 1 + 4n bytes.
        var faces = new Int32ListPlyProperty { Name = "vertex_indices", ItemSize = 4, IndexSize = 1 };
        faces.Data.Add(new List<int> { 0, 1, 2 });
        faces.Data.Add(new List<int> { 2, 1, 0, 3 });

        var bytes = new List<byte>();
        for (var i = 0; i < 3; i++) x.ToBinary(bytes);
        for (var i = 0; i < 2; i++) faces.ToBinary(bytes);
        // Each call after the last value writes nothing.
        x.ToBinary(bytes);
        // Three floats take 12 bytes, the 3-index face takes 1 + 12 = 13, and the 4-index face
        // takes 1 + 16 = 17, for 42 bytes in all.
        Assert.Equal(3 * 4 + (1 + 3 * 4) + (1 + 4 * 4), bytes.Count);

        var array = bytes.ToArray();
        var idx = 0;
        var x2 = new Float32ScalarPlyProperty { Name = "x", ItemSize = 4 };
        for (var i = 0; i < 3; i++) x2.FromBinary(array, ref idx);
        var faces2 = new Int32ListPlyProperty { Name = "vertex_indices", ItemSize = 4, IndexSize = 1 };
        for (var i = 0; i < 2; i++) faces2.FromBinary(array, ref idx);

        // idx ends exactly at the array length, so reading used up exactly the bytes that writing
        // produced.
        Assert.Equal(array.Length, idx);
        Assert.Equal(x.Data, x2.Data);
        Assert.Equal(faces.Data, faces2.Data);
    }

    [Fact]
    public void TextFacesRoundTrip()
    {
        var faces = new Int32ListPlyProperty { Name = "vertex_indices" };
        var idx = 0;
        // Each call reads a count and then that many indices, carrying idx forward: 1 + 3 tokens,
        // then 1 + 4, ending at 9.
        faces.FromText("3 0 1 2 4 2 1 0 3".Split(' '), ref idx);
        faces.FromText("3 0 1 2 4 2 1 0 3".Split(' '), ref idx);
        Assert.Equal(9, idx);
        Assert.Equal(new[] { new List<int> { 0, 1, 2 }, new List<int> { 2, 1, 0, 3 } }, faces.Data);

        var sb = new StringBuilder();
        faces.ToText(sb);
        // One ToText call writes only the next unwritten face, so the output is the first face
        // alone.
        Assert.Equal("3 0 1 2", sb.ToString());
    }

    [Fact]
    public void TextFloatsAreWrittenWithAPointUnderACommaCulture()
    {
        var x = new Float32ScalarPlyProperty { Name = "x" };
        x.Data.Add(1.5f);
        var uv = new Float32ListPlyProperty { Name = "texcoord" };
        uv.Data.Add(new List<float> { 0.25f });

        var sb = new StringBuilder();
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes a comma as the decimal separator, yet the expected text has points; the
        // list property also writes its count 1 before 0.25.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            x.ToText(sb);
            sb.Append(' ');
            uv.ToText(sb);
        }
        finally
        {
            // The culture is restored in finally so that later tests on this thread do not run
            // under de-DE.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal("1.5 1 0.25", sb.ToString());
    }

    [Fact]
    public void FaceCountPastTheDataIsRejected()
    {
        var text = new Int32ListPlyProperty { Name = "vertex_indices" };
        var idx = 0;
        // The count says 4 but only three indices follow, so the face is rejected rather than read
        // short.
        Assert.Throws<InvalidDataException>(() => text.FromText(new[] { "4", "0", "1", "2" }, ref idx));

        var binary = new Int32ListPlyProperty { Name = "vertex_indices", ItemSize = 4, IndexSize = 1 };
        var bin = 0;
        // A count byte of 3 asks for 12 bytes of indices but only 4 remain; the exception comes
        // before any face is added.
        Assert.Throws<InvalidDataException>(() => binary.FromBinary(new byte[] { 3, 0, 0, 0, 0 }, ref bin));
        Assert.Empty(binary.Data);
    }

    [Fact]
    public void TruncatedScalarTailIsIgnored()
    {
        var y = new Float32ScalarPlyProperty { Name = "y", ItemSize = 4 };
        var idx = 2;
        // Reading starts at byte 2 of 5, leaving 3 bytes, fewer than ItemSize 4, so nothing is
        // read and idx stays at 2.
        y.FromBinary(new byte[5], ref idx);
        Assert.Equal(2, idx);
        Assert.Empty(y.Data);
    }

    [Fact]
    public async Task PlyVertexColoursWithoutAlphaAreRead()
    {
        var text =
            "ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\n" +
            "property uchar red\nproperty uchar green\nproperty uchar blue\n" +
            "element face 1\nproperty list uchar int vertex_indices\nend_header\n" +
            "0 0 0 255 0 0\n1 0 0 0 255 0\n0 2 1 10 20 30\n3 0 1 2\n";

        var g = await new BytesPly().Parse("/c.ply", Encoding.ASCII.GetBytes(text));

        var c = g.Vertices[2].Color;
        // Only red, green and blue are declared, and alpha comes out as 255.
        Assert.Equal(new byte[] { 10, 20, 30, 255 }, new[] { c.R, c.G, c.B, c.A });
    }

    [Fact]
    public async Task HeaderWithABareCommentLineIsRead()
    {
        // A comment line with nothing after the word must be skipped like any other comment.
        var text = "ply\nformat ascii 1.0\ncomment\nelement vertex 1\nproperty float x\nproperty float y\nproperty float z\nend_header\n1 2 3\n";

        var g = await new BytesPly().Parse("/c.ply", Encoding.ASCII.GetBytes(text));

        Assert.Single(g.Vertices);
    }

    // Reads from bytes with a rooted path, so no storage folder is needed.
    private sealed class BytesPly : PLY
    {
        /// <summary>
        /// Passes the path and bytes straight to PLY's protected Read, with false as its third
        /// argument.
        /// </summary>
        public Task<Geometry> Parse(string path, byte[] contents) => Read(path, contents, false);
    }
}
