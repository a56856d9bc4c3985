/*
 * Checks that the module configuration shipped inside the assembly fits the tool enums, the tool
 * factory and the input-slot and indication files in the ModuleConfig folder. The first test reads
 * the embedded config.xml list, loads each listed module from the same resources, and checks every
 * tool id, parameter short name and factory result. The other tests load InputSlots.xml and
 * Indications.xml into the managers' Instance singletons and match slot patterns against scenes
 * built from the Objects and NoObjects alphabets. Those managers are shared state, so each test
 * that matches slots loads InputSlots.xml itself before using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dental.CAD.Manager;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels;
using Dental.CAD.XMLUtils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLib.Managing;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Core;
using Xunit;

namespace Dental.Tests.DentalCAD;

/// <summary>
/// The module list and the files that the start reads ship with the program.
/// </summary>
public class ModuleConfigTests
{
    [Fact]
    public void EveryListedModuleIsEmbeddedAndNamesOnlyToolsTheFactoryMakes()
    {
        // Module files are manifest resources of the assembly holding ToolsFactory, named as the
        // "Dental.CAD.ModuleConfig." prefix followed by the file name.
        var asm = typeof(ToolsFactory).Assembly;
        using var config = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig.config.xml");
        var modules = (XMLModuleConfigurations)new XmlSerializer(typeof(XMLModuleConfigurations)).Deserialize(config!)!;
        Assert.NotEmpty(modules.ModuleConfigurations);

        foreach (var entry in modules.ModuleConfigurations)
        {
            // Each entry's shortcut has to be recognised as an app mode; EAppMode.NULL counts as a
            // failure.
            Assert.NotEqual(EAppMode.NULL, Dental.CAD.App.TranslateAppMode(entry.Shortcut));
            using var stream = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig." + entry.ModuleFilename);
            // The module file name is the assertion message, so a failure names the module that is
            // not embedded.
            Assert.True(stream != null, entry.ModuleFilename);
            // Tools are gathered over every breadcrumb and step, so a tool used in several steps
            // is checked once per use.
            var tools = XMLModuleReader.ReadModule(stream).Breadcrumbs.SelectMany(b => b.Steps).SelectMany(s => s.Tools).ToList();
            Assert.NotEmpty(tools);
            foreach (var tool in tools)
            {
                // The tool id and each numeric parameter's short name must parse as ETools and
                // ENumericParameterEnum members; the failing name is the message.
                Assert.True(Enum.TryParse<ETools>(tool.Id, out _), tool.Id);
                Assert.All(tool.XMLConfigurations, c => Assert.True(Enum.TryParse<ENumericParameterEnum>(c.ShortName, out _), c.ShortName));
                // An id without a factory case gives null; a view model that is built needs WinUI here.
                ToolViewModelBase? vm = null;
                // Record.Exception returns the thrown exception, or null when none is thrown. The
                // assertion below fails only when getTool returned null without throwing.
                var failure = Record.Exception(() => vm = new ToolsFactory().getTool(tool, null!));
                Assert.True(vm != null || failure != null, tool.Id);
            }
        }
    }

    [Fact]
    public async Task ShippedInputSlotsAndIndicationsLoadThroughTheirManagers()
    {
        // The relative path resolves against the test run's working directory.
        var folder = await LTSFolder.GetFolderFromPathAsync("ModuleConfig");

        await InputSlotsManager.Instance.LoadAsync(await folder.GetFileAsync("InputSlots.xml"));
        await IndicationsManager.Instance.LoadAsync(await folder.GetFileAsync("Indications.xml"));

        // A key with empty trailing comma fields still resolves to Bridge, and an empty file name
        // still resolves HollowModel.
        Assert.Equal("Bridge", IndicationsManager.Instance.Get("Bridge,,", "part.stl", true, null, null));
        Assert.Equal("HollowModel", IndicationsManager.Instance.Get("HollowModel", "", null, null, null));
        Assert.NotNull(IndicationsManager.Instance.Get("default"));

        // Each slot a tool reads is matched through its entry (MatchWithDefaults copies the Default into it).
        var asm = typeof(ToolsFactory).Assembly;
        using var config = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig.config.xml");
        var modules = (XMLModuleConfigurations)new XmlSerializer(typeof(XMLModuleConfigurations)).Deserialize(config!)!;
        foreach (var entry in modules.ModuleConfigurations)
        {
            using var stream = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig." + entry.ModuleFilename);
            // Only tools that declare input slots are checked, each against the manager entry for
            // its id parsed as ETools.
            foreach (var tool in XMLModuleReader.ReadModule(stream).Breadcrumbs.SelectMany(b => b.Steps).SelectMany(s => s.Tools).Where(t => t.InputSlots.Count > 0))
            {
                // The ?. with == true turns a missing manager entry into a failed assertion
                // carrying the tool id instead of a NullReferenceException; an entry counts only
                // if one of its matches has as many slots as the tool.
                Assert.True(InputSlotsManager.Instance[Enum.Parse<ETools>(tool.Id)]?.Matches.Any(m => m.InputSlots.Length == tool.InputSlots.Count) == true, tool.Id);
                Assert.All(tool.InputSlots, slot => Assert.NotNull(slot.Default));
            }
        }

        // The mesh editor lists its meshes from slot 0 before the first one is imported.
        var import = InputSlotsManager.Instance[ETools.MeshEditorImport].Matches[0].InputSlots;
        // NoObjects offers no terms, so the match succeeding with slot 0 left empty shows that
        // slot accepts zero meshes.
        Assert.True(Match<HandleEx>.MakeMatch(import, new NoObjects(), _ => true));
        Assert.Empty(import[0].Inputs);
    }

    [Fact]
    public async Task PerJawStepMatchesOnlyTheJawWhosePlanesEarlierStepsMade()
    {
        var folder = await LTSFolder.GetFolderFromPathAsync("ModuleConfig");
        await InputSlotsManager.Instance.LoadAsync(await folder.GetFileAsync("InputSlots.xml"));

        // BDS suggests the upper correction planes in CorrectionAreasUpperJaw, the lower ones a step later.
        var scene = new Objects(eDentalObject.Upper_Jaw_UMesh, eDentalObject.Lower_Jaw_UMesh, eDentalObject.UpperLeft_CorrectionArea_UPlane);
        // The scene holds both jaws but only an upper correction plane; exactly one
        // CorrectionAreas entry may match, and its slot 0 must take the upper jaw mesh.
        var matched = InputSlotsManager.Instance[ETools.CorrectionAreas]!.Matches
            .Where(m => Match<HandleEx>.MakeMatch(m.InputSlots, scene, _ => true)).ToList();

        Assert.Equal(eDentalObject.Upper_Jaw_UMesh, Assert.Single(matched).InputSlots[0].Inputs.Single().Handle);
    }

    [Fact]
    public async Task EncodeSaveSlotZeroHoldsTheJawMeshesThatTheExportWrites()
    {
        var folder = await LTSFolder.GetFolderFromPathAsync("ModuleConfig");
        await InputSlotsManager.Instance.LoadAsync(await folder.GetFileAsync("InputSlots.xml"));
        // Reads the ENC module from the embedded resources and takes its one tool with id
        // EncodeSave.
        var tool = Tool("ENC.xml", "EncodeSave");

        // As MatchWithDefaults: the module's slot gives its Default to each entry of the same length.
        var slot = Assert.Single(tool.InputSlots);
        // The entry with a single slot corresponds to the module's one slot.
        var match = InputSlotsManager.Instance[ETools.EncodeSave]!.Matches.Single(m => m.InputSlots.Length == 1);
        // This changes the entry held by the singleton manager, so later users of Instance see
        // this Default as well.
        match.InputSlots[0].Default = slot.Default;
        Assert.True(Match<HandleEx>.MakeMatch(match.InputSlots, new Objects(eDentalObject.Upper_Jaw_UMesh, eDentalObject.Lower_Jaw_UMesh), _ => true));
        // Both jaw meshes end up in slot 0, so that slot takes more than one object.
        Assert.Equal(2, match.InputSlots[0].Inputs.Count());
    }

    [Fact]
    public void BdsFreeFormingGivesTheTeethRemovalOffsetADefaultInItsRange()
    {
        // Single fails if the FreeForming tool lists this parameter zero times or more than once.
        var offset = Tool("BDS.xml", "FreeForming").XMLConfigurations.Single(c => c.ShortName == "FreeForming_TeethRemovalOffset");
        // InRange includes both ends, so a default equal to the minimum or maximum passes.
        Assert.InRange(offset.DefaultValue, offset.MinValue, offset.MaxValue);
    }

    /// <summary>
    /// Finds the one tool with the given id across all breadcrumbs and steps of an embedded module;
    /// Single throws when there is none or several.
    /// </summary>
    private static XMLTool Tool(string module, string id)
    {
        using var stream = typeof(ToolsFactory).Assembly.GetManifestResourceStream("Dental.CAD.ModuleConfig." + module);
        return XMLModuleReader.ReadModule(stream).Breadcrumbs.SelectMany(b => b.Steps).SelectMany(s => s.Tools).Single(t => t.Id == id);
    }

    /// <summary>
    /// Wraps each given object value in a HandleEx and offers them as the alphabet's terms, with
    /// HandleEx.Null as its null term.
    /// </summary>
    private sealed class Objects(params eDentalObject[] os) : Alphabet<HandleEx>
    {
        private readonly HandleEx[] _handles = os.Select(o => new HandleEx(o)).ToArray();
        public override IReadOnlyCollection<HandleEx> EnumerateTerms() => _handles;
        public override HandleEx NullT => HandleEx.Null;
    }

    /// <summary>
    /// An alphabet with no terms, standing for a scene with nothing in it.
    /// </summary>
    private sealed class NoObjects : Alphabet<HandleEx>
    {
        public override IReadOnlyCollection<HandleEx> EnumerateTerms() => Array.Empty<HandleEx>();
        public override HandleEx NullT => HandleEx.Null;
    }
}
