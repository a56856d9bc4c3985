using System.IO;
using System.Xml.Serialization;
using Dental.VisLibPP.XMLUtils;
using Xunit;

namespace Dental.Tests.DentalVisLibPP;

/// <summary>
/// Style colours as the style XML gives them: channels, then a blend toward white or black.
/// </summary>
public class StyleColorTests
{
    private static XMLColor Read(string xml) =>
        (XMLColor)new XmlSerializer(typeof(XMLColor)).Deserialize(new StringReader(xml))!;

    [Fact]
    public void BlendActsOnTheChannelsGivenBeforeIt()
    {
        var light = Read("<XMLColor R=\"0.4\" G=\"0.2\" B=\"1\" Blend=\"light\" />");
        Assert.Equal(0.7f, light.R, 4);
        Assert.Equal(0.6f, light.G, 4);
        Assert.Equal(1f, light.B, 4);

        var dark = Read("<XMLColor R=\"0.4\" G=\"0.2\" B=\"1\" Blend=\"dark\" />");
        Assert.Equal(0.2f, dark.R, 4);
        Assert.Equal(0.5f, dark.B, 4);
    }

    [Fact]
    public void ScaleScalesOnlyTheChannelsGivenBeforeIt()
    {
        var c = Read("<XMLColor R=\"0.8\" Scale=\"0.5\" G=\"0.8\" />");
        Assert.Equal(0.4f, c.R, 4);
        Assert.Equal(0.8f, c.G, 4);
    }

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
}
