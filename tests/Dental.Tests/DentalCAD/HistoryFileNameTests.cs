using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dental.CAD.History;
using Xunit;

namespace Dental.Tests.DentalCAD;

/// <summary>
/// The history is written under names taken from the shipped string resources (007_Dental's .resw
/// files). Resources.GetString reads them through WinUI's ResourceLoader, which does not run here,
/// so the maps are read as files in the order Resources.Init loads and GetString searches them.
/// </summary>
public class HistoryFileNameTests
{
    static readonly string[] Maps = ["Custom_Strings", "Strings", "StringsCAD", "StringsMGR", "StringsBOTH", "StringsWTE"];

    static string GetString(string id, params object[] values)
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "007_Dental")))
            dir = Path.GetDirectoryName(dir)!;
        var folder = Path.Combine(dir, "007_Dental", "src", "AppResources", "Strings", "en-US");
        var text = Maps
            .SelectMany(m => XDocument.Load(Path.Combine(folder, m + ".resw")).Root!.Elements("data"))
            .FirstOrDefault(d => (string)d.Attribute("name") == id)?.Element("value")?.Value;
        return string.Format(text ?? "Missing: " + id, values);
    }

    static void AssertWindowsFileName(string name)
    {
        Assert.False(string.IsNullOrWhiteSpace(name));
        Assert.True(name.IndexOfAny(['<', '>', ':', '"', '/', '\\', '|', '?', '*']) < 0, name);
        Assert.False(name.EndsWith('.') || name.EndsWith(' '), name);
    }

    [Fact]
    public void HistoryFileNamesAreValidWindowsFileNames()
    {
        AssertWindowsFileName(GetString("HistoryDataFileName"));
        AssertWindowsFileName(GetString("HistoryStepSequenceXmlFile"));
        // As HistoryManager.GetHistoryFileName names the state files and their dirty markers.
        foreach (var suffix in new[] { HistoryManager.CoreSuffix, HistoryManager.ToolSuffix, "DirtyState" })
            AssertWindowsFileName(GetString($"UndoFileFormat_{suffix}", 7));
        // As HistoryMigrator names the history list of the first format.
        Assert.Equal("BDS.History..undo", GetString("UndoFileFormat", "BDS", "History", ""));
    }
}
