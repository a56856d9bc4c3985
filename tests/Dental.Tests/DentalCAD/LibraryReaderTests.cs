using System;
using System.IO;
using System.Xml.Serialization;
using Dental.CAD.LibraryReaders;
using Xunit;

namespace Dental.Tests.DentalCAD;

public class LibraryReaderTests
{
    private static T Read<T>(string xml) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));

    private static CWPrograms Programs(params string[] names)
    {
        var xml = "<CuringWashingLibraryEntry><DisplayInformation>lib</DisplayInformation>";
        foreach (var n in names) xml += $"<CuringWashingProgram><DisplayInformation>{n}</DisplayInformation></CuringWashingProgram>";
        return Read<CWPrograms>(xml + "</CuringWashingLibraryEntry>");
    }

    /// <summary>Two curing-washing library files merge into one, and a program is found by its name in any case.</summary>
    [Fact]
    public void CuringWashingLibrariesMergeAndMatchProgramsByName()
    {
        var lib = Programs("Wash A");
        var added = Programs("Cure B");
        added.Version = new Version(2, 1);

        lib.AddLibraryEntries(added);

        Assert.Equal(2, lib.AllItems.Count);
        var (all, concrete) = lib.Match("cure b");
        Assert.Same(lib.AllItems[1], all);
        Assert.Same(all, concrete);
        Assert.Equal(new Version(2, 1), all.Version);
        Assert.Equal((null, null), lib.Match("Dry C"));
    }

    /// <summary>A brush library reads every brush; brush libraries can't be merged.</summary>
    [Fact]
    public void BrushLibraryReadsBrushesAndRefusesMerging()
    {
        var lib = Read<FreeFormingBrushes>("<FreeFormingBrushLibraryEntry><FreeFormingBrush><DisplayInformation>Soft</DisplayInformation>"
                                           + "<Filename>soft.xml</Filename></FreeFormingBrush><FreeFormingBrush><DisplayInformation>Hard</DisplayInformation>"
                                           + "</FreeFormingBrush></FreeFormingBrushLibraryEntry>");

        Assert.Equal(new[] { "Soft", "Hard" }, lib.BrushList.ConvertAll(b => b.DisplayInformation));
        Assert.Equal("soft.xml", lib.BrushList[0].Filename);
        Assert.Throws<NotImplementedException>(() => lib.AddLibraryEntries(lib));
    }
}
