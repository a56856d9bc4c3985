/*
 * Drives the teeth-positioning step. Hiding the view closes the teeth and then the teethmaster.
 * Finishing saves the teeth before the base step runs. A command exports both gingiva scans as STL
 * files, moved by the matrices stored beside the jaw scans.
 */
using Dental.CAD.Logic.LibEd;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using System.Numerics;

namespace Dental.CAD.ViewModels.LibEd;

public class TeethPositioningVM : TeethmasterAssemblerViewModel
{
    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        // Runs only on hide and after the base handler, closing the teeth before the teethmaster.
        if (show == false)
        {
            await AllEditableToothToolViewModelBases.CloseTeethAsync();
            await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
        }
    }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        // When no full save is needed, the teeth are saved at overview; if EditableTeeth holds
        // null, an already completed task is awaited, so nothing is saved.
        if (IsSavingNecessary.Value == true)
        {
            await SaveImplAsync();
        }
        else
        {
            await (((Teeth?)EditableTeeth.Value)?.SaveAtOverviewAsync() ?? Task.CompletedTask);
        }
        return await base.ExecuteCoreAsync();

    }

    public TeethPositioningVM(CtorArgs ctorArgs) : base(ctorArgs)
    {
        DumpTFMCmd = new AsyncRelayCommand(RCCA(nameof(DumpTFMCmd)), null, DumpTFMImplAsync);
    }

    public IRelayCommand DumpTFMCmd { get; }

    /// <summary>
    /// The output folder is the project subfolder named by TeethProjectPath; if that is missing,
    /// the user picks one. Cancelling any of the three pickers ends the export without writing.
    /// </summary>
    protected async Task DumpTFMImplAsync()
    {
        LTSFolder? f = await DataStorage.GetProjectsFolder();

        LibraryEditorCore core = LibraryEditorCore.Instance;
        string subPath = core.TeethProjectPath.Value;
        // An empty TeethProjectPath discards the projects folder so that the picker is shown.
        if (string.IsNullOrEmpty(subPath))
            f = null;
        else
            f = await f.TryGetFolderAsync(subPath);
        if (f == null)
            f = await DataStorage.PickFolderAsync(new DialogID(1));
        if (f == null)
            return;



        LTSFile? fU = await DataStorage.PickFileAsync(new DialogID(2), Resources.GetString("Tool_Message_UpperGingivaFile"),
            GeometryManager.EnumSupportedExtensions().ToArray());
        if (fU == null)
            return;

        LTSFile? fL = await DataStorage.PickFileAsync(new DialogID(3), Resources.GetString("Tool_Message_LowerGingivaFile"),
            GeometryManager.EnumSupportedExtensions().ToArray());
        if (fL == null)
            return;

        LTSFolder dstFolder = DataStorage.ProjectFolder.Value;
        // A missing or unreadable .tfm falls back to Identity, so that scan is written unmoved.
        Matrix4x4 mU = await TFM.ReadAsync(dstFolder, "UpperJawScan.tfm") ?? Matrix4x4.Identity;
        Matrix4x4 mL = await TFM.ReadAsync(dstFolder, "LowerJawScan.tfm") ?? Matrix4x4.Identity;

        D3DApp target = App.Current.D3DMain;
        Geometry gU = await target.GeometryManager.GetGeometryAsync(fU.Path, target, false, true);
        // The transform changes gU in place before it is written.
        gU.Transform(mU);
        await target.GeometryManager.Write(Legacy.CombinePaths(f, "UpperGingiva.stl"), gU);


        Geometry gL = await target.GeometryManager.GetGeometryAsync(fL.Path, target, false, true);
        gL.Transform(mL);
        await target.GeometryManager.Write(Legacy.CombinePaths(f, "LowerGingiva.stl"), gL);

        // The transforms are saved into the same folder as both STL files.
        await SaveTFMAsync(f);
    }
}
