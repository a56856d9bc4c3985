/*
 * Lists the meshes of input slot 0 when the view is shown and exports the ones the user ticks,
 * either as one file or as a batch into a folder. OnVisibilityChanged fills ExportFiles on show
 * and clears it on hide, and the select commands only flip each entry's Export flag.
 * ExportAllCommand runs ExecuteExportAllImplAsync, which picks a destination, asks about
 * overwrites and conflicts, and reports through SetAllInProgress. The _inOperation counter
 * disables the command while an export runs. Each successful mesh raises ShowProgress, whose own
 * handler writes the vertex count into ExportHint.
 */
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using static Dental.CAD.Tools.Tools;
using eAppMode = Dental.Utils.Core.EAppMode;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels;

/// <summary>
/// Slot 0 supplies the listed meshes, and GetStyle gives that slot its own plain style.
/// </summary>
public class MeshEditorExportViewModel : LoadSaveViewModel
{
    /// <summary>
    /// One entry per mesh of slot 0; an entry is exported only while its Export flag is true.
    /// </summary>
    public readonly ObservableCollection<ExportFileListElement> ExportFiles = new();
    /// <summary>
    /// Counts running exports; it is changed with Interlocked and CanExportAll allows a new export
    /// only at zero.
    /// </summary>
    private int _inOperation;

    /// <summary>
    /// These three are always written together by SetAllInProgress.
    /// </summary>
    public readonly UIPropertyS<bool> ExportAllInProgress;
    public readonly UIPropertyS<EState> ExportAllState;
    public readonly UIPropertyC<string> ExportAllStateMessage;
    /// <summary>
    /// When true and ShowOverwrite is shown, the user confirms once and both the file picker and
    /// the later conflict dialog are skipped.
    /// </summary>
    public readonly UIPropertyS<bool> ReplaceInputData;

    /// <summary>
    /// The data gets stored on the ProjectFolder when available and this is checked
    /// </summary>
    public readonly UIPropertyS<bool> SaveToProjectFolder;

    /// <summary>
    /// Derived from the app mode: ShowOverwrite is true outside ExportDesign and
    /// ShowSaveToProjectFolder only inside it, so at most one of the two options is active.
    /// </summary>
    public readonly UIPropertyS<bool> ShowOverwrite;
    public readonly UIPropertyS<bool> ShowSaveToProjectFolder;
    public readonly UIPropertyC<string> ExportHint;

    /// <summary>
    /// Raised after each successful mesh export, carrying the source object and the vertex count of
    /// the written result.
    /// </summary>
    public event EventHandler<ObjectValueChanged<uint>> ShowProgress;

    public MeshEditorExportViewModel() : this(CtorArgs.Default) { }

    public MeshEditorExportViewModel(CtorArgs args) : base(args)
    {
        AffineAppMode = InAppModeOrDefault(eAppMode.ExportDesign, eAppMode.Customization);
        // The view model listens to its own event so every progress report also updates
        // ExportHint.
        ShowProgress += Tool_ShowProgress;
        ExportAllCommand = new AsyncRelayCommand(RCCA(), new AsyncRelayCommand.CA(CanExportAll), ExecuteExportAllImplAsync);
        SelectAllCommand = new RelayCommand(RCCA(), SelectAllImpl);
        SelectNoneCommand = new RelayCommand(RCCA(), SelectNoneImpl);
        SelectInvertCommand = new RelayCommand(RCCA(), SelectInvertImpl);
        ExportAllInProgress = new UIPropertyS<bool>(UID());
        // The validator returns the value unchanged, so any state is accepted.
        ExportAllState = new UIPropertyS<EState>(UID(), new UIPropertyCA<EState>(validator: (value, _) => value));
        ExportAllStateMessage = new UIPropertyC<string>(UID());
        ReplaceInputData = new UIPropertyS<bool>(UID());
        // Defaults to true, so in ExportDesign mode exports go to the project folder unless the
        // user unticks it.
        SaveToProjectFolder = new UIPropertyS<bool>(UID(), new UIPropertyCA<bool>(defaultValue: true));
        ShowOverwrite = new UIPropertyS<bool>(UID(), UIAutoCompute.Get(Resources.AppModeProperty, am => am != eAppMode.ExportDesign));
        ShowSaveToProjectFolder = new UIPropertyS<bool>(UID(), UIAutoCompute.Get(Resources.AppModeProperty, am => am == eAppMode.ExportDesign));
        ExportHint = new UIPropertyC<string>(UID());
    }

    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        if (show)
        {
            // One label is looked up once and shared by every entry.
            var decimationName = Resources.GetString("MeshDecimate_TargetVertexCount");
            var entries = ConvertInputSlotH(0, ETernary.Yes).Select(s => new FileListElement(s)).ToList();

            var add = new List<ExportFileListElement>();
            foreach (var item in entries)
            {
                // Uses the loaded renderer if there is one, otherwise fetches the object; if both
                // give null, MeshInfo stays empty.
                var r = App.Current.D3DMain.GetRenderer<VisLibPP.Renderers.RendererBase>(item.ObjectHandle) ??
                        await App.Current.D3DMain.FetchObjectAsync(item.ObjectHandle);
                var meshInfo = r == null ? string.Empty : Resources.GetString("MeshExport_MeshInfo", r.NumVertices, r.GetFileSizeInMB());

                var o = new ExportFileListElement(item.DisplayName.Value, item.FilePath, item.ObjectHandle)
                {
                    DecimationValueName = decimationName,
                    MeshInfo = meshInfo
                };
                add.Add(o);
            }

            // Lazy query, enumerated again by each Any below.
            var objectHandles = add.Select(o => o.ObjectHandle);
            // Runs only when all three kinds are present: a windows mesh, a drawing mesh, and an
            // active mesh with neither of those flags. Then every entry of those kinds is marked
            // registered, and other entries keep their default.
            if (objectHandles.Any(i1 => i1.HasFlag(eDentalObject.ActiveMesh_Windows)) &&
                objectHandles.Any(i2 => i2.HasFlag(eDentalObject.ActiveMesh_DrawingMesh)) &&
                objectHandles.Any(i3 => i3.HasFlag(eDentalObject.ActiveMesh) && !i3.HasFlag(eDentalObject.ActiveMesh_Windows) && !i3.HasFlag(eDentalObject.ActiveMesh_DrawingMesh))) //MeshOM case
            {
                var toChange = add.Where(o => o.ObjectHandle.HasFlag(eDentalObject.ActiveMesh_Windows) || o.ObjectHandle.HasFlag(eDentalObject.ActiveMesh_DrawingMesh) ||
                                              (o.ObjectHandle.HasFlag(eDentalObject.ActiveMesh) && !o.ObjectHandle.HasFlag(eDentalObject.ActiveMesh_Windows) && !o.ObjectHandle.HasFlag(eDentalObject.ActiveMesh_DrawingMesh)));
                foreach (var item in toChange)
                {
                    item.IsUnregistered = false;
                }
            }

            // All entries are added in one batch, after every renderer fetch has finished.
            ExportFiles.UIAddRange(add);
        }
        else
            ExportFiles.UIClear();
    }

    private void Tool_ShowProgress(object sender, ObjectValueChanged<uint> e)
    {
        // Example: a progress value of 12000 shows the object's display name followed by the
        // Vertices text formatted with 12000.
        ExportHint.Set($"{e.DentalObject.DisplayName()}: {Resources.GetString("Vertices", e.Value)}");
    }

    private bool CanExportAll()
    {
        return _inOperation == 0;
    }

    public IRelayCommand SelectAllCommand { get; }
    public IRelayCommand SelectNoneCommand { get; }
    public IRelayCommand SelectInvertCommand { get; }
    public IRelayCommand ExportAllCommand { get; private set; }

    private void SelectAllImpl()
    {
        foreach (var f in ExportFiles)
            f.Export.Value = true;
    }

    private void SelectNoneImpl()
    {
        foreach (var f in ExportFiles)
            f.Export.Value = false;
    }

    private void SelectInvertImpl()
    {
        foreach (var f in ExportFiles)
            f.Export.Value = !f.Export.Value;
    }

    private async Task ExecuteExportAllImplAsync()
    {
        // With nothing ticked the method returns before touching the counter or the UI state.
        if (!ExportFiles.Any(f => f.Export.Value))
            return;

        try
        {
            // Incremented inside try so the finally block decrements on every return below, and
            // raising CanExecuteChanged disables the command meanwhile.
            Interlocked.Increment(ref _inOperation);
            ExportAllCommand.RaiseCanExecuteChanged();

            var alreadyAsked = false;
            LTSFolder destinationFolder = null;
            // The project folder is preset only when the option is both ticked and shown;
            // otherwise destinationFolder stays null until a picker sets it.
            if (SaveToProjectFolder.Value && ShowSaveToProjectFolder.Value)
                destinationFolder = DataStorage.ProjectFolder.Value;

            // Exactly one ticked entry selects the single-file path; the null check keeps
            // singleSelection usable.
            var singleFile = ExportFiles.Count(f => f.Export.Value) == 1;
            var singleSelection = ExportFiles.FirstOrDefault(f => f.Export.Value);
            if (singleSelection == null)
                singleFile = false;

            // In overwrite mode no destination is picked here and alreadyAsked suppresses the
            // conflict dialog further on.
            if (ReplaceInputData.Value && ShowOverwrite.Value)
            {
                var ok = await MainViewModel.ConfirmationDialog(Resources.GetString("WarningExportOverwrite_Title"), Resources.GetString("WarningExportOverwrite"));
                if (!ok)
                    return;
                alreadyAsked = true;
            }
            else
            {
                if (singleFile)
                {
                    var destinationFileName = singleSelection.SaveFileNameLogic;
                    LTSFile destinationFile;
                    if (SaveToProjectFolder.Value && ShowSaveToProjectFolder.Value)
                    {
                        // In the project folder an existing file of that name needs confirmation,
                        // then is replaced by the newly created file.
                        if (await DataStorage.IsFilePresent(destinationFolder, destinationFileName))
                        {
                            var conflictedFiles = destinationFileName;
                            var ok = await MainViewModel.ConfirmationDialog(Resources.GetString("WarningExportConflict_Title"), Resources.GetString("WarningExportConflict", conflictedFiles));
                            if (!ok)
                            {
                                return;
                            }
                        }
                        destinationFile = await destinationFolder.CreateFileAsync(destinationFileName, CreationCollisionOption.ReplaceExisting);
                    }
                    else
                    {
                        // The save dialog offers every extension GeometryManager supports under
                        // one caption, with the entry's save name suggested.
                        var choices = new FileTypeChoice
                        {
                            Caption = Resources.GetString("FileType_STLFiles")
                        };
                        var filetypes = GeometryManager.EnumSupportedExtensions().ToArray();
                        foreach (var ext in filetypes)
                            choices.FileTypes.Add(ext);
                        var c = new[] { choices };
                        destinationFile = await DataStorage.PickSaveFileAsync(new DialogID(), c, destinationFileName);
                    }

                    // A cancelled picker ends the export before any progress state is set.
                    if (destinationFile == null)
                        return;

                    SetAllInProgress();
                    using var counter = new RegionByResource("MessageHistoryExportAbutment", false);
                    var helper = new ExportHelper
                    {
                        src = singleSelection.ObjectHandle,
                        decimatePct = singleSelection.DecimationValue.Value,
                        fileName = destinationFileName,
                        file = destinationFile
                    };

                    // The identity matrix writes the mesh untransformed; a null result is reported
                    // as an error.
                    var result = await ExportStl(new[] { helper }, Matrix4x4.Identity).WaitUntilFinishedAndGetResult();
                    if (result != null)
                    {
                        ShowProgress?.Invoke(this, new ObjectValueChanged<uint>
                        {
                            DentalObject = helper.src,
                            Value = helper.ResultVertices
                        });
                        SetAllInProgress(false, EState.Success, Resources.GetString("WizardContent_ExportFeedback"));
                    }
                    else
                        SetAllInProgress(false, EState.Error, Resources.GetString("WizardContent_ExportFeedback"));

                    // Returning here keeps the single file out of the batch export below.
                    return;
                }

                if (destinationFolder == null)
                {
                    // Batch export without a preset folder asks for one; cancelling ends the
                    // export.
                    destinationFolder = await DataStorage.PickFolderAsync(new DialogID());
                    if (destinationFolder == null)
                        return;
                }
            }

            SetAllInProgress();
            using var counter2 = new RegionByResource("MessageHistoryExportAbutment", false);
            // The whole list and the destination are passed, and any names returned lead to one
            // combined confirmation.
            var conflicted = await GetConflicts(ExportFiles, destinationFolder);
            if (conflicted.Any() && !alreadyAsked)
            {
                var conflictedFiles = string.Join(", ", conflicted);
                var ok = await MainViewModel.ConfirmationDialog(Resources.GetString("WarningExportConflict_Title"), Resources.GetString("WarningExportConflict", conflictedFiles));
                if (!ok)
                {
                    // Declining resets the in-progress flag, with state None and an empty message.
                    SetAllInProgress(false);
                    return;
                }
            }

            var failed = false;
            // The callback runs per mesh: a failure sets the error state and flags the run, a
            // success raises ShowProgress.
            await ExportAllMeshesAsync(ExportFiles, destinationFolder, (success, info) =>
            {
                if (!success)
                {
                    failed = true;
                    SetAllInProgress(false, EState.Error, Resources.GetString("WizardContent_ExportFeedback"));
                }
                else
                    ShowProgress?.Invoke(this, new ObjectValueChanged<uint>
                    {
                        DentalObject = info.src,
                        Value = info.ResultVertices
                    });
            });

            // In ExportDesign mode the construction info file is written to the folder even when a
            // mesh failed, since this runs before the failure check.
            if (Resources.AppModeProperty.Value == eAppMode.ExportDesign)
                await WriteConstructionInfoFileScanner(destinationFolder, ExportFiles.ToList());

            // A failed mesh keeps the failed state set by the callback.
            if (failed)
                return;
            // Success clears the hint so the last vertex count no longer shows.
            SetAllInProgress(false, EState.Success, Resources.GetString("WizardContent_ExportFeedback"));
            ExportHint.Set(null);
        }
        finally
        {
            Interlocked.Decrement(ref _inOperation);
            ExportAllCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Called with no arguments this marks the start of an export; the three values are set in this
    /// order each time.
    /// </summary>
    private void SetAllInProgress(bool inProgress = true, EState state = EState.None, string stateMessage = "")
    {
        ExportAllInProgress.Set(inProgress);
        ExportAllState.Set(state);
        ExportAllStateMessage.Set(stateMessage);
    }

    /// <summary>
    /// Slot 0 gets a new default Style instead of the base class style.
    /// </summary>
    public override Style GetStyle(int slot, eDentalObject o) => slot == 0 ? new Style() : base.GetStyle(slot, o);
}
