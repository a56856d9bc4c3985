/*
 * Represents one tooth tile in a library editor. It holds a source geometry path and derives
 * several values from it: an image path beside that file, a missing-data flag, an active state and
 * a display colour. CheckDataAsync reads the XML beside the source file, validates it against the
 * on-tooth objects that apply to this tooth number, and sets MissingData; Active and ColorHex
 * follow from that flag. AssignCmd deletes earlier files for this tooth from the project's jaw
 * folder, copies in the geometry, PNG and XML, and then stores the project name and path in the
 * editor core.
 */
using System.Linq;
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.FileFormats;
#pragma warning disable 1591

namespace Dental.CAD.Logic.LibEd;

public class ToothItem : TileItem
{
    public readonly Property<string> SourcePath;
    public readonly UIPropertyC<string> Type;
    public readonly UIPropertyC<string> Project;
    public readonly Property<string> ProjectPath;
    public readonly UIPropertyC<string> ImagePath;
    public readonly UIPropertyS<bool> MissingData;
    public readonly UIPropertyS<bool> Active;
    public readonly UIPropertyC<string> ColorHex;

    public readonly int ToothNumber;
    public readonly bool TwoSided;
    public readonly bool Upper;

    public ToothItem(int toothNumber, bool twoSided, bool upper)
    {
        ToothNumber = toothNumber;
        TwoSided = twoSided;
        Upper = upper;

        SourcePath = new Property<string>(null);

        Type = new UIPropertyC<string>(UID(nameof(Type)), null, false);

        Project = new UIPropertyC<string>(UID(nameof(Project)), null, false);

        // Swaps the source file's extension for .png; a null or empty source path gives a null
        // image path.
        ImagePath = new UIPropertyC<string>(UID(nameof(ImagePath)), UIAutoCompute.Get<string, string>(
            SourcePath, sp => string.IsNullOrEmpty(sp) ? null : Legacy.GetFilePathWithoutExtension(sp) + ".png"), false);

        MissingData = new UIPropertyS<bool>(UID(nameof(MissingData)), null);

        Active = new UIPropertyS<bool>(UID(nameof(Active)),
            UIAutoCompute.Get<bool, bool>(MissingData, md => !md));

        ProjectPath = new Property<string>(null);

        // The command is enabled only while this tile is active and the editor's selected-tooth
        // collection reports no items (a && !b).
        var c = new Property<bool>(AutoCompute.Get<bool, bool, bool>(Active,
            LibraryEditorCore.Instance.SelectedToothItems.CW.ContainsItems, (a, b) => a && !b));

        AssignCmd = new AsyncRelayCommand(RCCA(nameof(AssignCmd), false, false, false, false), new AsyncRelayCommand.CA(true, c), async () =>
        {
            await AssignImplAsync();
            // Refreshes the root view model after copying, if there is one; otherwise the
            // completed task is awaited instead.
            await (LibraryEditorCore.Instance.RootVM1.Value?.UpdateStateAsync() ?? Task.CompletedTask);
        });

        ColorHex = new UIPropertyC<string>(UID(nameof(ColorHex)),
            UIAutoCompute.Get<string, bool>(Active, a => a ? "#5DB53D" : "#AF444D"), false);

        AttachProperties(SourcePath, ProjectPath);
    }

    public async Task CheckDataAsync()
    {
        await OnToothObjects.Instance.LoadAsync();

        // Starts as "missing". Every early return (no path, no XML file, empty XML) and any
        // exception keeps it true, and the finally block still writes it to MissingData.
        bool result = true;
        try
        {
            string path = SourcePath.Value;
            if (string.IsNullOrEmpty(path)) return;
            string newPath = Legacy.GetFilePathWithoutExtension(path) + ".xml";
            var file = await LTSFile.TryGetFileFromPathAsync(newPath);
            if (file == null) return;
            string? xml = await DataStorage.ReadTextFileAsync(file);
            if (string.IsNullOrEmpty(xml)) return;

            // Keeps only named objects whose registered entry passes CheckConditions for this
            // tooth number and whose kind is neither None nor Path.
            var test = OnToothObjects.Instance.ToothObjects
                .Where(to => !string.IsNullOrEmpty(to?.Name) &&
                             (OnToothObjects.Instance.Get(to.Name)?.CheckConditions(ToothNumber) ?? false) &&
                             to.Kind is not Dental.VisLibPP.Interaction.OnToothObject.EKind.None and not Dental.VisLibPP.Interaction.OnToothObject.EKind.Path)
                .ToList();

            var content = System.Xml.Linq.XDocument.Parse(xml).Root;

            // MissingData is the inverse of validation, so a valid XML makes the tile active.
            result = !EditableMeshRenderer.ValidateXML(content, test);
        }
        catch
        {
            result = true;
        }
        finally
        {
            MissingData.Set(result, false, true);
        }
    }

    public async Task AssignImplAsync()
    {
        if (DataStorage.ProjectFolder.Value is not { } folder) return;

        folder = await folder.CreateFolderAsync(Upper ? "UpperJaw" : "LowerJaw", CreationCollisionOption.OpenIfExists);

        if (folder is null) return;

        // Uses only the last digit of the tooth number. For example, tooth 26 gives 6: a two-sided
        // upper tooth clears 16 and 26, a two-sided lower tooth clears 36 and 46, and a one-sided
        // tooth clears "6".
        int tNum = ToothNumber % 10;
        // Supported geometry extensions plus .xml and .png; Union drops duplicates. Every
        // extension is deleted for each name.
        string[] types = GeometryManager.EnumSupportedExtensions().Union(new[] { ".xml", ".png" }).ToArray();

        async Task DeleteAllAsync(string name)
        {
            foreach (var type in types)
            {
                await folder.DeleteFileAsync(name + type, StorageDeleteOption.PermanentDelete);
            }
        }

        if (TwoSided)
        {
            if (Upper)
            {
                await DeleteAllAsync((tNum + 10).ToString());
                await DeleteAllAsync((tNum + 20).ToString());
            }
            else
            {
                await DeleteAllAsync((tNum + 30).ToString());
                await DeleteAllAsync((tNum + 40).ToString());
            }
        }
        else
        {
            await DeleteAllAsync(tNum.ToString());
        }

        async Task CopyToFolderAsync(string path)
        {
            var file = await LTSFile.TryGetFileFromPathAsync(path);
            if (file is null) return;
            await file.CopyAsync(folder, NameCollisionOption.ReplaceExisting);
        }

        // Copied files keep their own names, and ReplaceExisting overwrites earlier copies. Files
        // that cannot be found are skipped by CopyToFolderAsync.
        string filePath1 = SourcePath.Value;
        string filePath2 = Legacy.GetFilePathWithoutExtension(filePath1) + ".png";
        string filePath3 = Legacy.GetFilePathWithoutExtension(filePath1) + ".xml";

        await CopyToFolderAsync(filePath1);
        await CopyToFolderAsync(filePath2);
        await CopyToFolderAsync(filePath3);

        var core = LibraryEditorCore.Instance;

        // The project name and path are recorded only after the copies finish; the early returns
        // above skip this.
        core.TeethsetName.Set(Project.Value);
        core.TeethProjectPath.Set(ProjectPath.Value);
    }

    public IRelayCommand AssignCmd { get; }
}
