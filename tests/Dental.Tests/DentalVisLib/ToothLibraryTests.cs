/*
 * Deserializes tooth position and descriptor XML with XmlSerializer. It checks how the readers
 * split teeth into jaws, order them, merge duplicate names, and look up or overwrite descriptors
 * by side and tooth number.
 */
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

    /// <summary>
    /// Every tooth gets y = 2 and z = 3, so only the name and x differ from tooth to tooth.
    /// </summary>
    private static string Tooth(string name, float x) => $"<Tooth><x>{x}</x><y>2</y><z>3</z><Name>{name}</Name></Tooth>";

    [Fact]
    public void ToothPositionsAreReadPerJawFromLeftMolarToRightMolar()
    {
        var p = Read<ToothPositions>("<ToothPositions>" + Tooth("11", 1) + Tooth("21", 2) + Tooth("17", 3) + Tooth("27", 4)
                                     + Tooth("36", 5) + Tooth("41", 6) + "</ToothPositions>");

        // Upper teeth given as 11, 21, 17, 27 come back as 27, 21, 11, 17. Names 36 and 41 go to
        // the lower jaw.
        Assert.Equal(new[] { "27", "21", "11", "17" }, p.UpperJawToothPoints.Select(t => t.Name));
        Assert.Equal(new[] { "36", "41" }, p.LowerJawToothPoints.Select(t => t.Name));
        Assert.Equal(new Vector3(6, 2, 3), p.LowerJawToDictionary()["41"]);
        Assert.Equal(new[] { "27", "21", "11", "17" }, p.UpperJawToDictionary().Keys);
    }

    [Fact]
    public void ToothNamesAreTrimmedAndTheLastOfTwoWins()
    {
        // " 11 " and "11" become one tooth after trimming, and the later x of 9 is the one kept.
        var p = Read<ToothPositions>("<ToothPositions>" + Tooth(" 11 ", 1) + Tooth("11", 9) + "</ToothPositions>");

        var t = Assert.Single(p.UpperJawToothPoints);
        Assert.Equal(new[] { 9f, 2f, 3f }, t.ToArray());
        Assert.Empty(p.LowerJawToothPoints);
    }

    [Fact]
    public void TeethDescriptorsAreFoundBySideAndToothAndOverwrittenInPlace()
    {
        var d = Read<TeethDescriptors>("<TeethDescriptors><ToothDescriptor><_00>1</_00><_11>1</_11><_22>1</_22><_33>1</_33>"
                                       + "<_30>5</_30><Name>26</Name><FilePath>t26.stl</FilePath></ToothDescriptor></TeethDescriptors>");

        // Name 26 is found as side 2, tooth 6, and its _30 value of 5 appears as M41.
        var t26 = d.Query(2, 6);
        Assert.Equal("t26.stl", t26.FilePath);
        Assert.Equal(5f, t26.Matrix.M41);
        Assert.Null(d.Query(1, 6));

        d.Overwrite(2, 6, Matrix4x4.CreateTranslation(1, 2, 3), "new26.stl");
        d.Overwrite(1, 1, Matrix4x4.Identity, "t11.stl");
        // Overwriting an existing entry changes that same object, while an unknown side and tooth
        // is appended after it.
        Assert.Same(t26, d.Query(2, 6));
        Assert.Equal(new Vector3(1, 2, 3), t26.Matrix.Translation);
        Assert.Equal("new26.stl", t26.FilePath);
        Assert.Equal(new[] { "26", "11" }, d.List.Select(t => t.Name));

        Assert.Null(new TeethDescriptors().Query(2, 6));
    }
}
