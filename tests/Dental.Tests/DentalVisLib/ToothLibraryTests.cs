using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;
using Dental.VisLib.LibraryReaders.Items;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class ToothLibraryTests
{
    private static T Read<T>(string xml) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));

    private static string Tooth(string name, float x) => $"<Tooth><x>{x}</x><y>2</y><z>3</z><Name>{name}</Name></Tooth>";

    [Fact]
    public void ToothPositionsAreReadPerJawFromLeftMolarToRightMolar()
    {
        var p = Read<ToothPositions>("<ToothPositions>" + Tooth("11", 1) + Tooth("21", 2) + Tooth("17", 3) + Tooth("27", 4)
                                     + Tooth("36", 5) + Tooth("41", 6) + "</ToothPositions>");

        Assert.Equal(new[] { "27", "21", "11", "17" }, p.UpperJawToothPoints.Select(t => t.Name));
        Assert.Equal(new[] { "36", "41" }, p.LowerJawToothPoints.Select(t => t.Name));
        Assert.Equal(new Vector3(6, 2, 3), p.LowerJawToDictionary()["41"]);
        Assert.Equal(new[] { "27", "21", "11", "17" }, p.UpperJawToDictionary().Keys);
    }

    [Fact]
    public void ToothNamesAreTrimmedAndTheLastOfTwoWins()
    {
        var p = Read<ToothPositions>("<ToothPositions>" + Tooth(" 11 ", 1) + Tooth("11", 9) + "</ToothPositions>");

        var t = Assert.Single(p.UpperJawToothPoints);
        Assert.Equal(new[] { 9f, 2f, 3f }, t.ToArray());
        Assert.Empty(p.LowerJawToothPoints);
    }
}
