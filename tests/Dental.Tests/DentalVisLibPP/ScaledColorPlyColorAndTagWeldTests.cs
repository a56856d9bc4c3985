using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// A scaled style colour written and read back, PLY vertex colours without alpha, and welding
/// (position, tag) pairs whose tags hash far apart.
/// </summary>
public class ScaledColorPlyColorAndTagWeldTests
{
    [Fact]
    public void ScaledColorKeepsItsChannelsThroughWriteAndRead()
    {
        // CopyOf is left out: its empty value only logs on reading, and the log needs a package.
        var overrides = new XmlAttributeOverrides();
        overrides.Add(typeof(XMLColor), nameof(XMLColor.CopyOf), new XmlAttributes { XmlIgnore = true });
        var serializer = new XmlSerializer(typeof(XMLColor), overrides);
        var c = (XMLColor)serializer.Deserialize(new StringReader("<XMLColor R=\"0.8\" G=\"0.6\" B=\"0.2\" Scale=\"0.5\" />"))!;

        var sw = new StringWriter();
        serializer.Serialize(sw, c);
        var back = (XMLColor)serializer.Deserialize(new StringReader(sw.ToString()))!;

        Assert.Equal(0.4f, back.R, 4);
        Assert.Equal(0.3f, back.G, 4);
        Assert.Equal(0.1f, back.B, 4);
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
        Assert.Equal(new byte[] { 10, 20, 30, 255 }, new[] { c.R, c.G, c.B, c.A });
    }

    // Reads from bytes with a rooted path, so no storage folder is needed.
    private sealed class BytesPly : PLY
    {
        public Task<Geometry> Parse(string path, byte[] contents) => Read(path, contents, false);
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

        Assert.Equal(original, es.Select(i => vs[i]));
    }
}
