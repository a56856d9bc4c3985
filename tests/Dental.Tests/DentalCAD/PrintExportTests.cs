namespace Dental.Tests.DentalCAD;

using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.Utils.Core.IO;
using Xunit;

/// <summary>
/// The print studio's export paths that run without the engine: the parameters an stl/obj export
/// is handed, and the welvirel G-code copied to a file before the upload.
/// </summary>
public class PrintExportTests
{
    /// <summary>The export view model hands every exporter IncludeMesh, IncludeSupports, Press, Print and PrintFileName.</summary>
    [Fact]
    public void StlExportTakesThePrintStudioParameters()
    {
        var print = new PrintStudioCore.ExportHelper(PrintStudioCore.EExportTarget.USB, null, null, null, null);
        var parameters = new ExporterParameters();
        parameters.Set("IncludeMesh", false);
        parameters.Set("IncludeSupports", true);
        parameters.Set("Press", new PrintStudioCore.ExportHelper(PrintStudioCore.EExportTarget.Default, null, null, null, string.Empty));
        parameters.Set("Print", print);
        parameters.Set("PrintFileName", "case.stl");

        // ExportAsync goes on to the print studio's core, which needs the running program.
        var convert = typeof(MeshExporter).GetMethod("ConvertParameters", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.True((bool)convert.Invoke(new MeshExporter(MeshExporter.FormatVariant.Stl, null, null, null, true), [parameters])!);
    }

    /// <summary>The G-code goes to the chosen file and stays in the slicer's folder, where the upload to the printer reads it.</summary>
    [Fact]
    public async Task WelvirelExportToFileLeavesTheGcodeForTheUpload()
    {
        // Relative folders: the storage layer writes rooted paths the Windows way.
        var sliced = Directory.CreateDirectory("welvirel-" + Guid.NewGuid().ToString("N")).Name;
        var target = Directory.CreateDirectory("target-" + Guid.NewGuid().ToString("N")).Name;
        File.WriteAllText(Path.Combine(sliced, "PrintJob.gcode"), "G28");
        var slicer = new WelvirelSlicingService(false);
        // SliceAsync sets the slicer's folder after running the slicer program, which is not here.
        typeof(WelvirelSlicingService).GetField("_outputFolder", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(slicer, await LTSFolder.GetFolderFromPathAsync(sliced));

        Assert.True(await slicer.ExportAsync(Path.Combine(target, "case.gcode")));
        Assert.Equal("G28", File.ReadAllText(Path.Combine(target, "case.gcode")));
        Assert.Equal("G28", File.ReadAllText(Path.Combine(slicer.TemporalExportDirectory, "PrintJob.gcode")));
        Directory.Delete(sliced, true);
        Directory.Delete(target, true);
    }
}
