/*
 * Lets the user bring meshes into the editor by picking several files in a dialog or by dropping
 * them, and both paths go through the inherited LoadGeometriesAsync. The Files list is filled from
 * input slot 0 when the view is shown. While the view is visible, each state-machine change
 * appends that change's mesh handles, and the selection moves to the last entry after each sync.
 * The StateChanged handler is attached on show and detached on hide, so it runs only while the
 * view is visible. Removing a file undoes the patch style on the selected entry's renderer and
 * then destroys that object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.LazyEvents;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using EViewProjection = Dental.VisLibPP.Application3D.D3DApp.EViewProjection;



namespace Dental.CAD.ViewModels;

public class MeshEditorImportViewModel : LoadMeshViewModel
{
    #region Properties

    /// <summary>
    /// Watches Files; its ContainsItems is the one condition this view registers.
    /// </summary>
    public readonly CollectionWatcher<FileListElement> FilesCW;
    
    public readonly ObservableCollection<FileListElement> Files = new();
    
    /// <summary>
    /// Bound to Files, so it tracks the collection; -1 means no entry is selected.
    /// </summary>
    public readonly UIPropertyS<int> SelectedIndex;

    #endregion

    #region Constructor

    /// <inheritdoc />
    public MeshEditorImportViewModel() : this(CtorArgs.Default)
    {
    }

    /// <inheritdoc />
    public MeshEditorImportViewModel(CtorArgs args) : base(args)
    {
        {
            PreferredView = EViewProjection.TopView;
            SupportDragNDrop.Set(true, false, true);
            DragNDropText.Set(Utils.Resources.GetString("PrintStudio_DND_Message"), false,true);
            DragNDropImageURI.Set("ms-appx:///Theme/Default/Images/Icons/DragDrop.png", false,true);
            
            AffineAppMode = InAppModeOrDefault(EAppMode.EDT, EAppMode.NULL);

            // The supported extensions are read once here and reused as the picker's filter on
            // every load.
            var formats = GeometryManager.EnumSupportedExtensions().ToArray();
            
            LoadFileCommand = new AsyncRelayCommand(RCCA(),
                                                 async () =>
                                                 {
                                                     var files = await
                                                         LoadSaveViewModel.PickMultipleFilesAsync(new DialogID(), string.Empty,formats);

                                                     await LoadGeometriesAsync(files);
                                                 });
        }
        
        
        RemoveFileCommand = new AsyncRelayCommand(RCCA(),
                                                  RemoveSTLImplAsync);

        SelectedIndex = new UIPropertyS<int>(UID(), Files.GetCA());

        // SelectedIndex must exist before it can be bound, so this follows its construction.
        Files.BindIndexAndCollection(SelectedIndex);
        
        FilesCW = new CollectionWatcher<FileListElement>(Files);

        // Clears the inherited conditions so that a non-empty file list is the only one left.
        ClearConditions();

        AddCondition(FilesCW.ContainsItems);
    }
    #endregion

    #region Helper

    private async Task RemoveSTLImplAsync()
    {
        var idx = SelectedIndex.Value;

        // With nothing selected, indexing Files would fail, so the removal is skipped.
        if (-1 == idx)
            return;
        
        var meshHandle = Files[idx].ObjectHandle;

        await DeleteFileOfAsync(meshHandle);
    }

    public async Task DeleteFileOfAsync(eDentalObject o)
    {
        // Before destroying the mesh, undo patch style here.
        var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
        // When no renderer is found, the undo step is skipped and the object is still destroyed.
        if (null != r)
            await r.UndoPatchStyleAsync();
        
        // Destroyed only after the undo, so the renderer is still there to restore its style.
        await App.Current.D3DMain.SafeDestroyObjectAsync(o);
    }
    
    #endregion

    #region Overrides

    /// <inheritdoc />
    public override bool SuppressOptionalVMs => true;

    /// <inheritdoc />
    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);
        
        if(show)
        {
            // Seeds the list with the handles already in input slot 0.
            SyncFiles(ConvertInputSlotH(0));

            StateMachine.Instance.StateChanged.Event += InstanceOnStateChanged;
        }
        else
        {
            StateMachine.Instance.StateChanged.Event -= InstanceOnStateChanged;
        }
    }

    /// <inheritdoc />
    public override void ResetToStandardView()
    {
        base.ResetToStandardView();
        
        PreferredView = EViewProjection.TopView;
    }

    #endregion

    #region Events

    private void InstanceOnStateChanged(object sender,IReadOnlyCollection<HandleEx> handles)
    {
        // Only handles whose flags include Mesh reach the list, and they are appended, not merged.
        SyncFiles(handles.Where(h => h.Handle.HasFlag(eDentalObject.Mesh)).ToArray());
    }

    #endregion

    private void SyncFiles(IEnumerable<HandleEx> handles)
    {
        Files.UIAddRange(handles.Select(h => new FileListElement(h)));
        // Runs on the UI thread after the entries are queued, so the count includes them; for
        // example, 3 entries give index 2, and an empty list gives -1.
        Dental.Utils.Core.Async.AsyncTasks.RunInUI(() =>
        {
            var c = Files.Count;
            SelectedIndex.Set(c-1);
        });
    }
    
    #region Commands

    public IRelayCommand LoadFileCommand { get; }
    
    public IRelayCommand RemoveFileCommand { get; }

    /// <summary>
    /// Dropped files use the same loader as the dialog.
    /// </summary>
    public override Task DragNDropAsync(List<LTSFile> files) => LoadGeometriesAsync(files);

    #endregion
}
