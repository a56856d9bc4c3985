using Dental.CAD.HIDManager;
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Core;
using Dental.VisLib.Managing;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Mathematics;

namespace Dental.CAD.ViewModels
{
  /// <summary>
  /// Main view model for the main page.
  /// </summary>
  public partial class MainViewModel : PaneViewModelBase
  {
    #region Private methods

    protected override Task OnSuspendingAsync()
    {
      // The timer is paused while suspended and resumed on return.
      _timer.Enabled = false;
      return base.OnSuspendingAsync();
    }

    protected override Task OnResumingAsync()
    {
      _timer.Enabled = true;
      return base.OnResumingAsync();
    }

    protected override async Task InitializeAsync()
    {
      await base.InitializeAsync();

      // Need to load files, show errors and prevent module activation from a minimal debug mode
      // Get the configuration folder
      LTSFolder configFolder = await DataStorage.InstalledLocation.GetLTSAsync();
      // Get styles root folder
      LTSFolder stylesFolder = await OptionalPackages.GetResourcesRootFolderAsync();

      // Set this once
      VisLib.Extensions.EnableFullCoreSupport();

      // Load the styles XML file
      {
        // Styles are loaded before the theme resources and before the stylers are registered,
        // which read them.
        LTSFile configFile = await stylesFolder.GetFileAsync(@"AppResources\VisualInteractiveStyles.xml");
        await StyleManager.Instance.LoadStyleAsync(configFile);
      }

      await AsyncTasks.RunInUIAsync(() =>
      {
        App.Current.D3DMain!.LoadThemeResources();
      });

      // Load the input slots XML file for tooth slots mapping and slot lists
      {
        LTSFile configFile = await configFolder.GetFileAsync(@"ModuleConfig\InputSlots.xml");
        await InputSlotsManager.Instance.LoadAsync(configFile);
      }

      // Load the indications XML file
      {
        LTSFile configFile = await configFolder.GetFileAsync(@"ModuleConfig\Indications.xml");
        await IndicationsManager.Instance.LoadAsync(configFile);
      }

      ViewsWidget.Value.Initialize();

      // Styler
      Styler.Instance.RemoveAll();
      Styler.Instance.AddStyler(new Styler.StylerR(StylerR));
      Styler.Instance.AddStyler(new Styler.StylerT(StylerT));
      Styler.Instance.AddStyler(new Styler.StylerD(StylerD));
    }

    Style? StylerD(eDentalObject d)
    {
      // Null dental objects get no style, without asking any view model.
      if (d.IsNull())
        return null;
      // Styling asks the open optional tool first and falls back to the current step's main view
      // model. With neither, null is returned and no style applies.
      var vm = OptionalVM.Value ?? CurrentStep.Value?.MainVM;
      return vm?.GetStyle(d);
    }

    Style? StylerT(eToolObject t)
    {
      var vm = OptionalVM.Value ?? CurrentStep.Value?.MainVM;
      return vm?.GetStyle(t);
    }

    Style? StylerR(RendererBase r)
    {
      var vm = OptionalVM.Value ?? CurrentStep.Value?.MainVM;
      return vm?.GetStyle(r);
    }

    protected override async Task OnReentranceAsync()
    {
      await base.OnReentranceAsync();
      var steps = App.Current.XMLModule!;
      // Reset per-module renderer centring and history listeners before the new module's steps are
      // built on the UI thread.
      App.Current.D3DMain!.ToCenterOverride = null;
      HistoryManager.ClearListeners();
      var currentModuleSteps = await AsyncTasks.RunInUIAsync(() => App.WorkFlow.Value.InitMainFlow(steps));
      StepSequence.Instance.SetSteps(currentModuleSteps);

      EnableCustomRedirectors();

      if (_historyManager == null)
      {
        await HistoryManager.CreateInstance(steps, currentModuleSteps);
        // A failed HistoryManager leaves _historyManager null, and that ends the application just
        // below. AddUndoRedoProvider only logs the null.
        _historyManager = HistoryManager.Instance.FailedInitialization ? null : HistoryManager.Instance;
        _historyManager?.EnableCustomHistoryProviders();
        AddUndoRedoProvider(_historyManager);
      }
      else
      {
        // On re-entry the existing manager is reused. Its providers are cleared and its steps
        // resynced before it is initialised again with the new step list.
        await _historyManager.ClearHistoryProvidersAsync();
        _historyManager.SyncSteps(currentModuleSteps);
        await _historyManager.InitAsync(steps, true);
        _historyManager.EnableCustomHistoryProviders();
      }
      if (_historyManager == null)
      {
        AppLifetime.EmergencyTermination();
      }

      AsyncTasks.RunInUINoWait(() => { });

      await StepSequence.Instance.InitAsync();
      var cs = StepSequence.Instance.CurrentStep;
      // Clear the current breadcrumb first, so the update below rebuilds it from the step instead
      // of keeping the previous module's one.
      Breadcrumbs.Value.CurrentBreadcrumb.Set(null);
      await Breadcrumbs.Value.UpdateAsync(cs);
      StepSequence.Instance.UpdateBreadCrumb(cs);

      if (SettingsStoreCAD.SpacemouseIsOn)
      {
        HIDManager = new();
        await this.HIDManager.InitializeAsync();
        this.HIDManager.ChangeDeviceSpeed(SettingsStoreCAD.TranslationSpeed, SettingsStoreCAD.RotationSpeed);
      }

      // Check grace period and notify using the subscription dates
      if (Resources.AppLicense == Dental.Utils.License.ELicense.GracePeriod && Resources.GracePeriodRemainingDays > 0)
      {
        // Fetch the subscription grace period from the DS to see if the configuration has changed
        await AllDataServices.Instance.RefreshDSsAsync(true, LicenseDataService.Instance);

        // If the grace period is still positive
        if (Resources.AppLicense == Dental.Utils.License.ELicense.GracePeriod && Resources.GracePeriodRemainingDays > 0)
        {
          // Encompass production mode uses its own wording for the same warning.
          var errorMsg = Resources.GetString(Resources.AppModeProperty.Value == EAppMode.ProductionEncompass ?
            "ENC_WarningGracePeriod" : "WarningGracePeriod", Resources.GracePeriodRemainingDays);
          _ = await MessageBox.ShowOkWithTitleAsync(errorMsg, new DialogID(0));
        }
      }

      // Update properties here because the initialization above is async and the Back / Next buttons are previously enabled
      BackButtonShown.UpdateSelfAndDependent();
      NextButtonShown.UpdateSelfAndDependent();
    }

    private static void EnableCustomRedirectors()
    {
      // Always remove the redirector if the package is not available
      AppInitializer.Instance.SN.RemoveRedirector(PrintStudioCore.Instance.RedirectIfMissingPackages);

      switch (Resources.AppModeProperty.Value)
      {
        case EAppMode.ProductionAllInOne:
        case EAppMode.ProductionPrintStudio:
        case EAppMode.ProductionPrintOnly:
          // In case of in multi-page mode, we always want to redirect regardless of the PrintStudio option
          AppInitializer.Instance.SN.AddRedirector(PrintStudioCore.Instance.RedirectIfMissingPackages);
          return;
      }
    }

    public HIDManager.HIDManager? HIDManager { get; set; }

    internal async Task InitializeStepAsync()
    {
      // On init, update the step sensitive to multi-page mode switch
      if (CurrentStep.Value is null) return;
      switch (DataStorage.Location.Value)
      {
        case DataStorage.ELocation.AppLocal:
        case DataStorage.ELocation.Shared:
          // Auto-load runs only for app-local or shared storage; other locations leave the step to
          // be loaded by the user.
          var tool = CurrentStep.Value?.IAutoLoad;
          if (tool is not null) await tool!.AutoLoadAsync();
          break;
      }
    }

    internal async Task UpdateAsync() // called on regular if the next is clicked and is not allowed and by MainWindow.OnAfterActivationAsync
    {
      // Update breadcrumb avoiding the event on current value because the main page always gets here as a reaction to the change
      var st = CurrentStep.Value;
      var br = Breadcrumbs.Value;
      if (br != null) await br.UpdateAsync(st);

      // Some validity maybe has changed. No UpdateChildren because a page switch doesn't change anything
      await MainVM.UpdateSelfAndDependentAsync();
      await OptionalVM.UpdateSelfAndDependentAsync();

      BreadcrumbSubstepVisible.UpdateSelfAndDependent();

      // The last step shows Finish. A missing sequence counts as having no next step.
      _nextButtonCodeCaption.Set(Resources.GetString(StepSequence.Instance?.HasNextStep ?? false ? "Next" : "Finish"));

      // With no current step the optional tools are synced to an empty list, which closes them
      // all.
      await OptionalVMs.SyncCollectionAsync(st?.ActiveOptionalVMs ?? new List<ToolViewModelBase>());
    }

    public async Task InvokeMeshEditorAsync(eDentalObject o)
    {
      // This throws when no mesh editor is among the active optional tools, so callers must only
      // invoke it while that tool is available.
      var vm = OptionalVMs.OfType<MeshEditorEditViewModel>().FirstOrDefault() ?? throw new Exception("The mesh editor is not available at this time.");
      await vm.UpdateSlotMatchesAsync(true, true);
      await ToggleOptionalToolAsync(vm);
    }

    public async Task DisplayObjectsOfCurrentVM(ToolViewModelBase t)
    {
      List<eDentalObject> dentalObjects = new(t.DentalObjectsToRender);
      var refO = t.GetReference().GetValueOrDefault();
      var outs = t.Outputs;

      // Has to be serial to avoid a race condition in the renderer with the handles rendering region
      foreach (var o in dentalObjects)
      {
        // An output with no handle in the state machine keeps its current renderer and is not
        // restyled. Every other object reuses its renderer, or gets one from the factory, which
        // may return none.
        if (outs.Contains(o) && StateMachine.Instance.GetHandleExOfNoBlock(o) is null)
        {
          // Keep the output object as renderable if tracking is running
        }
        else if (App.Current.D3DMain!.GetRenderer<RendererBase>(o) is RendererBase r || (r = await RendererFactory.GetDentalRendererForAsync(App.Current.D3DMain!, o, refO)) is not null)
        {
          await r!.RefreshToStyle();
        }
      }

      await App.Current.D3DMain!.RefreshStylesOfAsync(t.ToolObjectsToRender);
    }

    #endregion

    #region MessageBoxi

    private void LoadModulePage()
    {
      AppInitializer.Instance.SN.NavigateTo<ModuleSelectionPage>();
    }

    public static async Task<bool> ConfirmationDialog(string title, string message, DialogID dialogID = null)
    {
      EDialogResult dlgResult = await MessageBox.ShowYesNoAsync(title, message,
        ContentDialogButton.Primary /* Just like IDYES is the default button of MessageBox on Windows */, dialogID);
      return dlgResult == EDialogResult.Yes;
    }

    public static Task InformationDialog(string title, string message, DialogID dialogID = null) =>
      MessageBox.ShowOkAsync(title, message, dialogID);

    public static void InformationDialogNoWait(string title, string message, DialogID dialogID = null)
    {
      AsyncTasks.FireAndForget(MessageBox.ShowOkAsync(title, message, dialogID));
    }

    public static Task InformationDialogByResource(string titleResource, string message, DialogID dialogID = null) =>
      InformationDialog(Resources.GetString(titleResource), message, dialogID);

    public static Task InformationDialogByResources(string titleResource, string messageResource, DialogID dialogID = null) =>
      InformationDialog(Resources.GetString(titleResource), Resources.GetString(messageResource), dialogID);

    public static void InformationDialogByResourcesNoWait(string titleResource, string messageResource, DialogID dialogID = null)
    {
      AsyncTasks.FireAndForget(InformationDialog(Resources.GetString(titleResource), Resources.GetString(messageResource), dialogID));
    }
    #endregion

    #region Public commands

    public IRelayCommand CloseMessageCommand { get; }

    /// <summary>
    /// This is a nesting counter. Every Enter needs a matching Leave, or the value never gets back
    /// to zero.
    /// </summary>
    public void EnterStaticActivation() { _inStaticActivation.Set(_inStaticActivation.Value + 1); }
    public void LeaveStaticActivation() { _inStaticActivation.Set(_inStaticActivation.Value - 1); }


    public async Task OpenWizardHelpImplAsync()
    {
      // The help topic comes from the visible wizard tool or the optional tool, and falls back to
      // the step's topic when that is blank.
      string? helpID = WizardVisible.Value ? ActiveVM.Value?.HelpID : OptionalVM.Value?.HelpID;
      if (string.IsNullOrWhiteSpace(helpID)) helpID = CurrentStep.Value?.HelpID;

      bool isResellerHelpSetupEnabled = BrandConfig.GetBrandConfigBooleanValue("ActivateResellerHelpSetup");
      bool shouldOpenHelp = true;

      // The reseller brand setting makes the user confirm first; declining opens no help.
      if (isResellerHelpSetupEnabled)
      {
        shouldOpenHelp = await MessageBox.ShowYesNoAsync(
            Resources.GetString("Message_ResellerHelpSetup_Title"),
            Resources.GetString("Message_ResellerHelpSetup_Message", helpID),
            ContentDialogButton.Primary,
            new DialogID(0)
        ) == EDialogResult.Yes;
      }

      if (shouldOpenHelp) await Help.OpenHelpAsync(helpID);
    }



    #endregion

    #region Private commands impl

    async Task GotoPreviousStepAsync()
    {
      await StepSequence.Instance.GoBackAsync();
    }

    internal async Task UndoChangeImplAsync() // Public version used when false checking the button
    {
      // Undo goes to the provider whose last change is newest. If providers hold undo stamps of
      // 10:00 and 10:05, the 10:05 one is chosen; if it cannot undo right now, the next newest
      // that can is used instead.
      var undo = _undoRedoProviders.OrderByDescending(h => h.UndoTimestampUTC()).FirstOrDefault(h => h.CanUndo.Value); // check CanUndo to pass focus to next valid candidate if current is not active
      if (undo != null)
      {
        await undo.UndoAsync();
        await AfterUndoRedoAsync.InvokeAsync();
      }
    }

    internal async Task RedoChangeImplAsync() // Public version used when false checking the button
    {
      // Redo runs the other way: the earliest redo stamp comes first, so redos replay in the order
      // the undos were made. Providers that cannot redo are skipped.
      var redo = _undoRedoProviders.OrderBy(h => h.RedoTimestampUTC()).FirstOrDefault(h => h.CanRedo.Value); // check CanRedo to pass focus to next valid candidate if current is not active
      if (redo != null)
      {
        await redo.RedoAsync();
        await AfterUndoRedoAsync.InvokeAsync();
      }
    }

    public void AddUndoRedoProvider(IUndoRedoProvider h)
    {
      if (h is null)
      {
        RunningLog.Instance.WriteLine("{0} *** Attempt to add null history provider", nameof(AddUndoRedoProvider));
      }
      else
      {
        // If a removed provider is added again, take it out of the clean buffer, or a later
        // CleanHistory would wipe its history while it is active.
        _providersToClean.Remove(h); // align to add because of the buffered clean call
        _undoRedoProviders.Add(h);
        if (_historyManager != null)
        { // do not balance by time when the provider is not part of the observable history collection
          // Balancing reads timestamps from the history manager, so it runs only once that manager
          // exists.
          BalanceByTimeUTC(h);
        }
      }
    }

    public void RemoveUndoRedoProvider(IUndoRedoProvider h)
    {
      if (h is null)
      {
        RunningLog.Instance.WriteLine("{0} *** Attempt to remove null history provider", nameof(RemoveUndoRedoProvider));
      }
      else
      {
        _undoRedoProviders.Remove(h);
        // Keep the removed provider so later clean calls still reach it. It stays buffered until
        // it is added again.
        _providersToClean.Add(h);  // buffer clean call because providers do not sense the removal
      }
    }

    public void CleanHistory(bool historyEvent)
    {
      if (historyEvent)
      { // clean future history in case of a new modification
        foreach (var h in _undoRedoProviders)
        { // bug fix for partial push of a multiple action event 
          h.CleanRedo();
        }
        foreach (var h in _providersToClean)
        {
          h.CleanRedo();
        }
      }

      // Stop here when every provider is history-aware, or is neither aware nor holding anything
      // to undo or redo. In that case only the redo lists above are trimmed and the full histories
      // are kept.
      if (historyEvent && _undoRedoProviders.All(h => h.IsHistoryAware || !h.IsHistoryAware && !h.CanUndo.Value && !h.CanRedo.Value))
        return; // do not balance before fight and after leaving this view

      // Removed providers are still cleaned here, because they do not notice their own removal.
      foreach (var h in _undoRedoProviders)
      {
        h.CleanHistory();
      }
      foreach (var h in _providersToClean)
      {
        h.CleanHistory();
      }
    }

    public void CleanRedo() // Used by MainWindow when changing steps in the wizard like the smart sockets
    {
      foreach (var h in _undoRedoProviders)
      { // bug fix for partial push of a multiple action event 
        h.CleanRedo();
      }
    }

    public bool HasUnsavedHistory()
    {
      // With no current history item the time is now, so any change stamped before now counts as
      // unsaved.
      var stampUTC = _historyManager.CurrentHistoryItem.Value?.TimestampUTC.Value ?? DateTime.UtcNow;
      return _undoRedoProviders.Any(p => p.HasUnsavedHistory(stampUTC)) || _providersToClean.Any(p => p.HasUnsavedHistory(stampUTC));
    }

    public void BalanceByTimeUTC() // public version used by Tests
    {
      foreach (var h in _undoRedoProviders)
      {
        BalanceByTimeUTC(h);
      }
    }

    static void BalanceByTimeUTC(IUndoRedoProvider h)
    {
      // Undo stamp of the current history step, with the redo stamp one step ahead of it. Each
      // provider aligns its own stack to these bounds.
      var undoUTC = _historyManager.GetStepTimestampUTC(HistoryManager.EHistoryAction.Undo, 0); // returns MinTimestampUTC when empty
      var redoUTC = _historyManager.GetStepTimestampUTC(HistoryManager.EHistoryAction.Redo, 1); // compensate the current index offset
      // With history events suppressed, the provider is bounded by redo and undo stamps. Otherwise
      // both bounds are the undo stamp, so nothing past the current step survives.
      if (h.NoHistoryEvents.Value) // NoHistoryEvents is on inside AutoRestore
      {
        h.BalanceByTimeUTC(redoUTC, undoUTC); // traverse properly because the history manager is empty
      }
      else
      {
        h.BalanceByTimeUTC(undoUTC, undoUTC);
      }
    }

    public string? RemoveMissingIcons(string? s)
    {
      // Blank strings and the resource lookup's not-found marker both become null, so no icon is
      // shown.
      return !string.IsNullOrWhiteSpace(s) && !s.Equals("nopathFoundInResources", StringComparison.InvariantCultureIgnoreCase) ? s : default;
    }

    #endregion

    #region Drag and Drop


    async Task<bool> DragNDropAsync(string[] paths)
    {
      try
      {
        // Any failure while resolving a path or while the tool handles the drop ends in false, and
        // nothing is thrown to the view.
        if (!SupportDragNDrop.Value) return false;
        var files = new List<LTSFile>();
        foreach (string? path in paths)
        {
          files.Add(await LTSFile.GetFileFromPathAsync(path));
        }

        await DragAndDropAsync(files);
        return true;
      }
      catch { return false; }
    }

    public Task DragAndDropAsync(List<LTSFile> files)
    {
      ToolViewModelBase? vm = ActiveVM.Value;
      if (vm is null) return Task.CompletedTask;

      // A tool that does not accept drops ignores them silently, the same as when no tool is
      // active.
      if (!vm.SupportDragNDrop.Value) return Task.CompletedTask;

      return vm.DragNDropAsync(files);
    }
    #endregion

  }
}
