/*
 * Builds slicer zips with SkiaSharp and exports them with the encrypted CTB and Photon Ultra
 * writers. It then reads the written zip back to check the layer count and the settings JSON. Each
 * test works in its own temporary folder, which Dispose deletes with everything in it. The last
 * test covers Config falling back to a default when a value does not convert.
 */
namespace Dental.Tests.FenneMex;

using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using global::FenneMex;
using SkiaSharp;
using Xunit;

public class ExportTests : System.IDisposable
{

    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own folder.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory();

    public void Dispose() => _dir.Delete(true);

    /// <summary>A slicer zip: the settings file, both previews (unless left out) and three layer PNGs.</summary>
    private FileInfo MakeSlicerZip(string settingsName, string settings, bool previews = true)
    {
        // Each test builds at most one zip in its own folder, so a fixed name is enough.
        var path = Path.Combine(_dir.FullName, "slicer.zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            // Writes an all-white PNG of the given size as a new zip entry.
            void AddPng(string name, int width, int height)
            {
                using var bitmap = new SKBitmap(width, height);
                bitmap.Erase(SKColors.White);
                using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                using var stream = zip.CreateEntry(name).Open();
                data.SaveTo(stream);
            }
            using (var writer = new StreamWriter(zip.CreateEntry(settingsName).Open())) writer.Write(settings);
            if (previews)
            {
                AddPng(ZipArchiveConstants.SmallPreview, 4, 3);
                AddPng(ZipArchiveConstants.LargePreview, 8, 6);
            }
            // Three layer images named 0 to 2, which the exports must turn into three layers.
            for (var i = 0; i < 3; i++) AddPng($"{i}.png", 8, 6);
        }
        return new FileInfo(path);
    }

    /// <summary>The layer count and the settings.json of a file written by the UVtools.Core stand-in.</summary>
    private static (int Layers, JsonElement Settings) ReadOutput(FileInfo output)
    {
        using var zip = ZipFile.OpenRead(output.FullName);
        using var json = JsonDocument.Parse(zip.GetEntry("settings.json")!.Open());
        // Counts the entries under layers/ and clones the root element so it outlives the disposed
        // document.
        return (zip.Entries.Count(e => e.FullName.StartsWith("layers/")), json.RootElement.Clone());
    }

    private FileInfo TempOutput() => new(Path.Combine(_dir.FullName, "output"));

    [Fact]
    public void EncryptedCtbExportsLayersAndSettings()
    {
        // Settings are key:value lines. The export must carry layerHeight, normalExposureTime and
        // machineType into LayerHeight, ExposureTime and MachineName.
        var zip = MakeSlicerZip(ZipArchiveConstants.ConfigFile,
            "layerHeight:0.05\nnormalExposureTime:2.5\nresolutionX:8\nresolutionY:6\nmachineType:Test\n");
        var output = TempOutput();

        Assert.True(EncryptedCtb.ExportUsingConfigFile(zip, output));

        var (layers, json) = ReadOutput(output);
        var settings = json.GetProperty("Settings");
        Assert.Equal(3, layers);
        Assert.Equal(3u, settings.GetProperty("LayerCount").GetUInt32());
        Assert.Equal(0.05f, settings.GetProperty("LayerHeight").GetSingle());
        Assert.Equal(2.5f, settings.GetProperty("ExposureTime").GetSingle());
        Assert.Equal("Test", settings.GetProperty("MachineName").GetString());
    }

    [Fact]
    public void PhotonUltraExportsLayersAndSettings()
    {
        // A ModelThickness of 50 must come out as a LayerHeight of 0.05, a factor of 1000.
        var zip = MakeSlicerZip(ZipArchiveConstants.WorkTypeFile,
            "ModelThickness:50\nnormalExposureTime:3\nXResolutionPX:6\nYResolutionPX:8\n");
        var output = TempOutput();

        Assert.True(PhotonUltra.ExportUsingConfigFile(zip, output));

        var (layers, json) = ReadOutput(output);
        var header = json.GetProperty("HeaderSettings");
        Assert.Equal(3, layers);
        Assert.Equal(0.05f, header.GetProperty("LayerHeight").GetSingle());
        Assert.Equal(3f, header.GetProperty("ExposureTime").GetSingle());
    }

    [Fact]
    public void ZipWithoutPreviewGivesFalse()
    {
        // Without the two preview images the export returns false rather than throwing.
        var zip = MakeSlicerZip(ZipArchiveConstants.ConfigFile, "layerHeight:0.05\n", previews: false);

        Assert.False(EncryptedCtb.ExportUsingConfigFile(zip, TempOutput()));
    }

    [Fact]
    public void ConfigValueThatFailsToConvertGivesDefault()
    {
        // "x" is not a number and "-1" does not fit an unsigned value, so both give the passed
        // default, while "0.5" converts.
        var config = new Config(new Dictionary<string, string> { ["a"] = "x", ["b"] = "-1", ["c"] = "0.5" });

        Assert.Equal(7f, config.GetFloatParam("a", 7));
        Assert.Equal(3u, config.GetUIntParam("b", 3));
        Assert.Equal(0.5f, config.GetFloatParam("c", 7));
    }

}
