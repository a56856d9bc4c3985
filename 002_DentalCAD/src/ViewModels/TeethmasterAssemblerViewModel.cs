/*
 * An assembly tool for editable teeth. It sets up a 32-entry tooth list, save and align commands,
 * and a jaw selection that drives both the view projection and which jaws are shown. Executing the
 * tool closes and clears any open teeth and teethmaster before the base execution runs. Showing
 * the tool switches to translation-rotation editing, selects both jaws and uses Axial|WorldXZ
 * constraints; hiding it restores Axial|WorldXY. Clicking a tooth in the schema adds the matching
 * editable tooth to the 3D selection.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.ViewModels;

public class TeethmasterAssemblerViewModel : EditableToothToolViewModelBase
{
    /// <summary>
    /// The numeric values start at -1 for Undefined; Both, Upper and Lower take 0, 1 and 2.
    /// </summary>
    public enum EJaw
    {
        Undefined = -1,
        Both = 0,
        Upper = 1,
        Lower = 2
    }
    
    public readonly AsyncUIPropertyS<EJaw> JawsSelection;

    public TeethmasterAssemblerViewModel() : this(CtorArgs.Default) { }
    public TeethmasterAssemblerViewModel(CtorArgs args) : base(args)
    {
        // Entries with indices 0 to 31 are created white. Their index is set without firing its
        // callback.
        for (uint i = 0; i < 32; i++)
        {
            var te = new ToothSchemaBase.ToothListElement
            {
                Color = 0xffffffff
            };
            te.Index.Set(i, callCallback: false);
            ToothList.Add(te);
        }
        SaveCommand = new AsyncRelayCommand(RCCA(nameof(SaveCommand)), new AsyncRelayCommand.CA(true, IsSavingNecessary), SaveImplAsync);
        AlignCommand = new AsyncRelayCommand(RCCA(nameof(AlignCommand)), null, AlignImplAsync);
        // Any change to the jaw selection re-runs UpdateVisibilityAsync.
        JawsSelection = new(UID(nameof(JawsSelection)), new((_, _) => UpdateVisibilityAsync()));
    }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        // Teeth and teethmaster are closed, and their properties nulled, before the base execution
        // starts.
        await AllEditableToothToolViewModelBases.CloseTeethAsync();
        EditingModes.UIClear();
        EditableTeeth.Set(null);
        await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
        Teethmaster.Set(null);
        return await base.ExecuteCoreAsync();
    }

    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);

        var target = App.Current.D3DMain;
        if (show)
        {
            await target.EditingMode.SetAsync(D3DApp.TranslationRotation);
            await JawsSelection.SetAsync(EJaw.Both);
            await UpdateVisibilityAsync();
        }

        // Runs on both show and hide. Only the constraint plane differs: XZ while shown, XY while
        // hidden.
        await target.SetGlobalCSAsync(false);
        target.Constraints.Set(show ? D3DApp.EConstraints.Axial | D3DApp.EConstraints.WorldXZ : D3DApp.EConstraints.Axial | D3DApp.EConstraints.WorldXY);
    }

    public override void ResetToStandardView()
    {
        base.ResetToStandardView();

        PreferredView = D3DApp.EViewProjection.FromLingual;
        PreferredZoom = 1.0f;
    }
    
    public override Style GetStyle(RendererBase r)
    {
        var teeth = EditableTeeth.Value;
        // Object renderers take their style from the editable teeth when they exist. Otherwise
        // editable mesh renderers are always Visible.
        if (r.CurrentToolObject == eToolObject.Object && teeth is not null)
            return teeth.GetStyle(r);

        return r is EditableMeshRenderer ? Style.Visible : base.GetStyle(r);
    }
    
    protected override async Task SetTeethPropertiesAsync(bool show)
    {
        var et = EditableTeeth.Value;
        if (et is null) return;
        
        await et.SetExtEditModeAsync(false);
        await et.SetExtOverviewModeAsync(false);
        // Assembly mode follows the show flag, while edit and overview modes are always switched
        // off.
        await et.SetExtAssemblyModeAsync(show);
    }
    
    public IRelayCommand SaveCommand { get; }
    public IRelayCommand AlignCommand { get; }
    
    protected override async Task PointerPressedImplAsync(string selectedTooth)
    {
        // An identifier that is not numeric falls back to index 0.
        _currentToothIndex = selectedTooth.AsInt() ?? 0;
        await SelectCurrentToothAsync();

        if (ToothList.At(_currentToothIndex) is not { } selected)
            return;

        selected.Handled.Set(ToothSchemaBase.EHandled.NotHandled, false, callCallback: false);
        // EditableTeeth is indexed by the tooth's Number value, not by its position in the list.
        var i = (int)selected.Number.Value;

        if (EditableTeeth.Value is not null)
        {
            await App.Current.D3DMain.AddToSelectionAsync(EditableTeeth.Value[i]);
        }
        
        // The schema selection is cleared after the tooth has been added to the 3D selection.
        await ClearToothSelectionAsync();
    }
    
    protected Task SaveImplAsync() => (EditableTeeth.Value?.SaveAtAssemblyAsync()).AwaitIfNonNull();
    /// <summary>
    /// Fine alignment uses a snapshot list of the editable mesh renderers selected at the time of
    /// the call.
    /// </summary>
    private Task AlignImplAsync() => (EditableTeeth.Value?.FineAlignAsync(App.Current.D3DMain.SelectedObjects.OfType<EditableMeshRenderer>().ToList())).AwaitIfNonNull();
    
    protected Task SaveTFMAsync(Utils.Core.IO.LTSFolder f) => (EditableTeeth.Value?.SaveTFMAsync(f)).AwaitIfNonNull();
    
    private async Task UpdateVisibilityAsync()
    {
        var target = App.Current.D3DMain;
        var jaws = JawsSelection.Value;
        // Undefined and Both both fall through to the lingual view.
        switch (jaws)
        {
            case EJaw.Upper: target.SetViewProjection(D3DApp.EViewProjection.TopView); break;
            case EJaw.Lower: target.SetViewProjection(D3DApp.EViewProjection.BottomView); break;
            default: target.SetViewProjection(D3DApp.EViewProjection.FromLingual); break;
        }

        var et = EditableTeeth.Value;
        if (et is null) return;
        
        // Example: Upper shows only the upper jaw, Lower only the lower jaw, and Undefined shows
        // neither.
        await et.SetShowUJAsync(jaws == EJaw.Both || jaws == EJaw.Upper);
        await et.SetShowLJAsync(jaws == EJaw.Both || jaws == EJaw.Lower);
        await et.SetIsOKETVisibleAsync(true);
    }
}
