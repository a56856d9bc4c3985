/*
 * Builds Teethmaster-style library XML in memory and reads it as custom trays, gnathometers or
 * Solbenor libraries. It checks name matching, jaw file and jaw information lookup, and global
 * ids. It covers merging a sub-library with its version and module name, editing jaw files,
 * rejecting an unknown file type, and pairing upper and lower entries into combinations.
 */
using System;
using Dental.Utils;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using System.Linq;
using Xunit;

namespace Dental.Tests.DentalVisLib;

public class LibraryReadersTests
{
    /// <summary>
    /// Each entry lists an upper teethmaster file "u.stl" and a lower gingiva file "lg.stl", and
    /// jawXml can append jaw information elements.
    /// </summary>
    private static string Entry(string name, string jawXml) =>
        $"<Teethmaster><DisplayInformation>{name}</DisplayInformation><FamilyName>Fam</FamilyName><TeethShape>Oval</TeethShape>" +
        "<Files><File><Jaw>upper</Jaw><Type>teethmaster</Type><Name>u.stl</Name></File>" +
        "<File><Jaw>lower</Jaw><Type>gingiva</Type><Name>lg.stl</Name></File></Files>" + jawXml + "</Teethmaster>";

    private static string Library(params string[] entries) =>
        "<TeethmasterLibraryEntry><DisplayInformation>Lib</DisplayInformation>" + string.Concat(entries) + "</TeethmasterLibraryEntry>";

    [Fact]
    public void CustomTraysAreReadWithTheirFilesAndLabels()
    {
        var lib = Library(Entry("Tray A", "<InformationUpperJaw><LabelPosition>1,2,3</LabelPosition></InformationUpperJaw>"))
            .FromXMLString<CustomTrays>();

        // Matching ignores case, and a plain item is returned as both halves of the pair.
        var (all, concrete) = lib.Match("TRAY a");
        Assert.Same(lib.AllItems[0], all);
        Assert.Same(all, concrete);
        Assert.Equal("u.stl", all.UpperJawFilename);
        Assert.Equal("lg.stl", all.LowerGingivaFilename);
        Assert.Null(all.LowerJawFilename);
        // U returns the upper jaw information, which here reads as a CUTInformationJaw holding the
        // label text as written.
        Assert.Equal("1,2,3", ((CUTInformationJaw)all.U()).LabelPosition);
        Assert.Null(all.L());
        // The global id is the display name, family name and teeth shape, lower-cased and joined
        // by colons.
        Assert.Equal("tray a:fam:oval", all.GlobalID);
        // A name that matches nothing gives a pair of nulls.
        Assert.Equal((null, null), lib.Match("Tray B"));
    }

    [Fact]
    public void GnathometerFilesOfSubfoldersAreMergedWithTheirVersion()
    {
        var lib = Library(Entry("G1", "")).FromXMLString<Gnathometers>();
        var sub = Library(Entry("G2", "")).FromXMLString<Gnathometers>();
        // The sub-library's Version and LicensedModuleName are copied to its items on merge, while
        // the items already present keep a null version.
        sub.Version = new Version(2, 1);
        sub.LicensedModuleName = "GNA";

        lib.AddLibraryEntries(sub);

        Assert.Equal(new[] { "G1", "G2" }, lib.AllItems.ConvertAll(i => i.DisplayName));
        Assert.Equal(new Version(2, 1), lib.AllItems[1].Version);
        Assert.Equal("GNA", lib.AllItems[1].LicensedModuleName);
        Assert.Null(lib.AllItems[0].Version);
        // A library of a different type cannot be merged in.
        Assert.Throws<NotSupportedException>(() => lib.AddLibraryEntries(new CustomTrays()));
    }

    [Fact]
    public void SettingAJawFileRenamesAddsOrRemovesItsEntry()
    {
        var item = new Gnathometer();

        item.UpperOcclusalFilename = "o.stl";
        // A second assignment renames the existing upper occlusal entry instead of adding another.
        item.UpperOcclusalFilename = "o2.stl";
        Assert.Single(item.Files);
        Assert.Equal("o2.stl", item.UpperOcclusalFilename);

        // An empty name removes the entry, and the getter then returns null.
        item.UpperOcclusalFilename = "";
        Assert.Empty(item.Files);
        Assert.Null(item.UpperOcclusalFilename);
    }

    [Fact]
    public void AFileOfAnUnknownTypeFailsTheRead()
    {
        // The file type is matched with case taken into account, so "Gingiva" is unknown.
        // XmlSerializer reports the failure as an InvalidOperationException.
        var xml = Library(Entry("G1", "")).Replace("<Type>gingiva</Type>", "<Type>Gingiva</Type>");
        Assert.Throws<InvalidOperationException>(() => xml.FromXMLString<Gnathometers>());
    }

    [Fact]
    public async System.Threading.Tasks.Task ATeethmasterWithoutTeethDescriptorsHasEmptyGingivaLines()
    {
        var tm = new Teethmaster { InformationUpperJaw = new BDSInformationJaw(), InformationLowerJaw = new BDSInformationJaw() };
        // Jaw information without teeth descriptors yields empty gingiva line lists rather than an
        // exception.
        Assert.Empty((await tm.GetUpperGingivaLinesAsync()).Item1);
        Assert.Empty((await tm.GetLowerGingivaLinesAsync()).Item1);
    }

    [Fact]
    public void TeethmasterCombinationsPairAnUpperAndALowerEntry()
    {
        var combination = "<Combination><DisplayInformation>Pair</DisplayInformation><FamilyName>F</FamilyName><TeethShape>S</TeethShape>" +
            "<UpperJawDisplayInformation>TU</UpperJawDisplayInformation><LowerJawDisplayInformation>TL</LowerJawDisplayInformation></Combination>";
        var broken = combination.Replace("Pair", "Broken").Replace(">TL<", ">Missing<");
        var lib = Library(Entry("TU", ""), Entry("TL", ""), combination, broken).FromXMLString<Solbenor>();

        // The combination "Pair" resolves to its upper entry TU and its lower entry TL, which are
        // items 0 and 1.
        var (u, l) = lib.Match("pair");
        Assert.Same(lib.AllItems[0], u);
        Assert.Same(lib.AllItems[1], l);
        // A plain entry name returns the same item twice.
        var (single, same) = lib.Match("TL");
        Assert.Same(single, same);
        // A combination whose lower entry is missing is not listed.
        Assert.Equal(new[] { "Pair" }, lib.Enumerate().Select(e => e.Memory).ToArray());
    }
}
