/*
 * Tests for the library readers, fed XML through XmlSerializer. They check that curing-washing
 * libraries merge and find programs by name in any case, that brush libraries list their brushes
 * but refuse merging, and that a brush's asymmetric axis is turned into a rotation matrix.
 */
using System;
using System.IO;
using System.Numerics;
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
        // Each name becomes one program entry, in the order given; Programs("Wash A") yields a
        // library holding one program.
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

        // The merged library should end up with the added program at index 1, still carrying the
        // 2.1 version of the library it came from.
        lib.AddLibraryEntries(added);

        Assert.Equal(2, lib.AllItems.Count);
        // "cure b" finds "Cure B", so matching ignores case; here both parts of the result are the
        // same entry.
        var (all, concrete) = lib.Match("cure b");
        Assert.Same(lib.AllItems[1], all);
        Assert.Same(all, concrete);
        Assert.Equal(new Version(2, 1), all.Version);
        // A name no program carries gives null for both parts.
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
        // Merging throws even when a brush library is merged with itself.
        Assert.Throws<NotImplementedException>(() => lib.AddLibraryEntries(lib));
    }

    /// <summary>A brush's axis turns it: +Y a quarter about X, +Z not at all, -X minus a quarter about Y; any other axis is refused.</summary>
    [Fact]
    public void BrushAxisGivesItsRotation()
    {
        // Each case wraps the axis in one brush, so only AxisAsymmetric is set.
        Matrix4x4 Rotation(string axis) => LibraryReaderHelper.getRotationMatrixFrom(Read<FreeFormingBrushes>(
            $"<FreeFormingBrushLibraryEntry><FreeFormingBrush><AxisAsymmetric>{axis}</AxisAsymmetric></FreeFormingBrush></FreeFormingBrushLibraryEntry>").BrushList[0].AxisAsymmetric);

        Assert.Equal(Matrix4x4.CreateRotationX(MathF.PI / 2), Rotation("<x>0</x><y>1</y><z>0</z>"));
        Assert.Equal(Matrix4x4.Identity, Rotation("<x>0</x><y>0</y><z>1</z>"));
        Assert.Equal(Matrix4x4.CreateRotationY(-MathF.PI / 2), Rotation("<x>-1</x><y>0</y><z>0</z>"));
        // +X is refused even though -X has a rotation.
        Assert.Throws<NotImplementedException>(() => Rotation("<x>1</x><y>0</y><z>0</z>"));
    }
}
