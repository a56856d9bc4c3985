/*
 * A tool view model for working on a teethmaster object. It offers four async commands (load,
 * save, read and shell-bounding recalculation) and a shell-object toggle that is forwarded to the
 * loaded teethmaster. Loading hides and closes what is open, opens a teethmaster from a "Solbenor"
 * subfolder of the project folder and then shows it. Hiding the tool switches the shell objects
 * off. Both property hooks leave the teethmaster's upper and lower jaws showing whatever the show
 * flag is.
 */
using System.Threading.Tasks;

using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Core.IO;
using Dental.VisLib.Renderer;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.ViewModels;

public class SolbeNoretupViewModel : EditableToothToolViewModelBase
{
    public readonly AsyncUIPropertyS<bool> ShowShellObjects;

    public SolbeNoretupViewModel() : this(CtorArgs.Default) { }
    public SolbeNoretupViewModel(CtorArgs args) : base(args)
    {
        // The change callback pushes the new value to the teethmaster only when one is loaded;
        // otherwise the value just stays in the property.
        ShowShellObjects = new AsyncUIPropertyS<bool>(UID(nameof(ShowShellObjects)), new AsyncUIPropertyCA<bool>(async (_, _) =>
        {
            if (Teethmaster.Value is not null)
            {
                await Teethmaster.Value.SetShowShellObjectsAsync(ShowShellObjects.Value);
            }
        }));
        
        LoadCommand = new AsyncRelayCommand(RCCA(nameof(LoadCommand)), null, LoadCmd);
        // Only SaveCommand is given a condition, built from IsSavingNecessary; the other three
        // commands pass null.
        SaveCommand = new AsyncRelayCommand(RCCA(nameof(SaveCommand)), new AsyncRelayCommand.CA(true, IsSavingNecessary), SaveCmd);
        ReadCommand = new AsyncRelayCommand(RCCA(nameof(ReadCommand)), null, ReadCmd);
        RecalculateShellBoundingCommand = new AsyncRelayCommand(RCCA(nameof(RecalculateShellBoundingCommand)), null, RecalculateShellBoundingCmd);
    }
    
    public override async Task OnVisibilityChanged(bool show)
    {
        await base.OnVisibilityChanged(show);
        
        if (show)
        {
            await App.Current.D3DMain.EditingMode.SetAsync(D3DApp.TranslationRotation);
        }
        else
        {
            // Resetting the property to false also runs its callback, so a loaded teethmaster
            // stops showing shell objects when the tool is hidden.
            await ShowShellObjects.SetAsync(false);
        }
    }
    
    public override void ResetToStandardView()
    {
        base.ResetToStandardView();

        PreferredView = D3DApp.EViewProjection.BackView;
    }
    
    /// <summary>
    /// Pointer presses are ignored by this tool.
    /// </summary>
    protected override Task PointerPressedImplAsync(string index) => Task.CompletedTask;
    
    protected override async Task SetTeethmasterPropertiesAsync(bool show)
    {
        if (Teethmaster.Value is null)
            return;
        
        await Teethmaster.Value.SetVisibleAsync(show);
        await Teethmaster.Value.SetOKEVisibleAsync(show);
        // Both jaws are forced visible; only overall and OKE visibility follow the show flag.
        await Teethmaster.Value.SetShowLJAsync(true);
        await Teethmaster.Value.SetShowUJAsync(true);
    }
    
    protected override async Task SetTeethPropertiesAsync(bool show)
    {
        if (EditableTeeth.Value is null)
            return;
        
        // The editable teeth are hidden in both jaws and all three ext modes are cleared. If
        // EditableTeeth is null, the method returns here and the teethmaster below is left
        // untouched.
        await EditableTeeth.Value.SetShowLJAsync(false);
        await EditableTeeth.Value.SetShowUJAsync(false);
        
        await EditableTeeth.Value.SetExtAssemblyModeAsync(false);
        await EditableTeeth.Value.SetExtEditModeAsync(false);
        await EditableTeeth.Value.SetExtOverviewModeAsync(false);

        
        if (Teethmaster.Value is null)
            return;

        await Teethmaster.Value.SetVisibleAsync(show);
        await Teethmaster.Value.SetOKEVisibleAsync(show);
        await Teethmaster.Value.SetShowLJAsync(true);
        await Teethmaster.Value.SetShowUJAsync(true);
    }

    public IRelayCommand SaveCommand { get; private set; }
    public IRelayCommand LoadCommand { get; private set; }
    public IRelayCommand ReadCommand { get; private set; }
    public IRelayCommand RecalculateShellBoundingCommand { get; private set; }

   
    /// <summary>
    /// Does nothing when no teethmaster is loaded.
    /// </summary>
    private async Task RecalculateShellBoundingCmd() 
    { 
        var teethmaster = Teethmaster.Value;
        if (teethmaster is null)
            return;

        await teethmaster.CalculateShellBoundingAsync();
    }

    private async Task SaveCmd()
    {
        // With no teethmaster, the null-conditional gives null instead of calling SaveAsync.
        await (Teethmaster.Value?.SaveAsync()).AwaitIfNonNull();
    }

    private async Task LoadCmd()
    {
        // The current teethmaster is hidden before the teeth are closed and it is replaced. The
        // replacement is shown at the end of this method.
        await SetTeethmasterPropertiesAsync(false);
        await AllEditableToothToolViewModelBases.CloseTeethAsync();

        var folder = DataStorage.ProjectFolder.Value;
        
        // Without a project folder, a null folder is passed to the open call; otherwise the
        // solbenor subfolder is created if it is missing.
        if (folder is not null)
        {
            folder = await DataStorage.CreateOrOpenExistingFolder(folder, "Solbenor");
        }
        
        // The teethmaster is replaced by whatever OpenTeethmaster returns for the folder, which
        // may be null.
        Teethmaster.Set(await AllEditableToothToolViewModelBases.OpenTeethmaster(folder));
        
        await SetTeethmasterPropertiesAsync(true);
    }

    private async Task ReadCmd()
    {
        await AllEditableToothToolViewModelBases.CloseTeethAsync();
        await AllEditableToothToolViewModelBases.CloseTeethmasterAsync();
        // The result is discarded; the call is only awaited before the file paths are
        // externalized.
        await VisLib.Renderer.Teeth.GetRootLibraryFolderAsync();

        // Runs only if EditableTeeth still holds a value after the close calls above.
        await (EditableTeeth.Value?.ExternalizeFilePathsAsync()).AwaitIfNonNull();
    }
}
