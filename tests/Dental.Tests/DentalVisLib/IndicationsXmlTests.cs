/*
 * Deserializes an indications document with XmlSerializer. It checks the regex rules, the optional
 * flags and the default presets built from it.
 */
using System.IO;
using System.Xml.Serialization;
using Dental.VisLib.XMLUtils;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class IndicationsXmlTests
{
    [Fact]
    public void IndicationRulesAndDefaultPresetsAreReadFromXml()
    {
        const string xml = @"<Indications>
  <Indication><Result>Crown</Result><Rule>^crown$</Rule><IsSolid>true</IsSolid></Indication>
  <Indication><Result>Bridge</Result><FileName>bridge_\d+</FileName></Indication>
  <DefaultPreset><Indication>Crown</Indication><Carvings>Name</Carvings></DefaultPreset>
</Indications>";
        var read = (XMLIndications)new XmlSerializer(typeof(XMLIndications)).Deserialize(new StringReader(xml));

        var crown = read.Indications[0];
        Assert.Equal("Crown", crown.Indication);
        // The rule "^crown$" matches "CROWN", so the regex ignores case.
        Assert.True(crown.TypesRuleCast.IsMatch("CROWN"));
        Assert.Null(crown.FileNameRuleCast);
        Assert.True(crown.IsSolid);
        // An IsMultiTeeth element that is absent reads as null, not false.
        Assert.Null(crown.IsMultiTeeth);

        var bridge = read.Indications[1];
        Assert.Null(bridge.TypesRuleCast);
        // "bridge_\d+" matches inside "Bridge_12.stl", so the file name rule ignores case and is
        // not anchored.
        Assert.True(bridge.FileNameRuleCast.IsMatch("Bridge_12.stl"));

        var preset = Assert.Single(read.DefaultPresets);
        Assert.Equal("Name", preset.Carvings);
        // A SupportStructures element that is absent reads as the empty string, not null.
        Assert.Equal(string.Empty, preset.SupportStructures);
    }
}
