/*
 * Drives the print-setup step: the user picks a printer, material and profile, and the step
 * decides whether it can be skipped or completed. The constructor wires derived properties that
 * combine the shared PrintStudioCore state with the selections in SetupControl. Initialization
 * loads a print-request start file into the core, and then computes the skip state. Showing the
 * step resets the core layout and syncs the control. Executing it applies the selections, records
 * a history item and, outside rectangular mode, moves stored files into the watched folder.
 */
using Dental.Utils.JSONUtils;
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Logic.PrSt;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.XMLUtils;
using Dental.CAD.ViewModels.Expands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels.PrSt
{
    public class PSSetupVM : ToolViewModelBase
    {
        /// <summary>
        /// View + Presenter.
        /// </summary>
        public readonly PSSetupControl SetupControl;

        /// <summary>
        /// True if the printer supports more than one print process; this will result in a selection being presented in the UI.
        /// </summary>
        public readonly Property<bool> HaveChoices;

        /// <summary>
        /// Input to LocalSkipInteraction; set only by UpdateSkipStateAsync, from core.Rectangular
        /// and the watched-folder check.
        /// </summary>
        public readonly Property<bool> MustSetAtImport;

        /// <summary>
        /// True if a selection is set at import time, which can simplify the UI.
        /// </summary>
        public readonly Property<bool> LocalSkipInteraction;

        /// <summary>
        /// Vm holder for custom printer settings.
        /// </summary>
        public readonly CustomPrinterExpand CustomPrinterExpand;

        /// <summary>
        /// Vm holder for custom material settings.
        /// </summary>
        public readonly CustomMaterialExpand CustomMaterialExpand;

        /// <summary>
        /// True if the history holds steps after this one.
        /// </summary>
        private bool _hasFollowingSteps = false;

#pragma warning disable CS8618
        public PSSetupVM()
            : this(CtorArgs.Default)
        { }
#pragma warning restore CS8618

        /// <summary>
        /// Stays false until the first UpdateSkipStateAsync, which keeps LocalSkipInteraction false
        /// before analysis has run.
        /// </summary>
        private readonly Property<bool> _analyzed = new();

        public PSSetupVM(CtorArgs args)
             : base(args)
        {
            // The control calls back into this view model through the two response handlers when
            // the printer or the material changes.
            SetupControl = new(this, true, PrinterResponseAsync, MaterialResponseAsync);

            HaveChoices = new();
            MustSetAtImport = new();

            var core = PrintStudioCore.Instance;

            // Recomputes whenever an input changes: (MustSetAtImport or PreselectedEntities or not
            // Rectangular) and analyzed. For example, Rectangular false with analysis done gives
            // true; Rectangular true with nothing preselected and MustSetAtImport false gives
            // false.
            LocalSkipInteraction = new
            (
                AutoCompute.Get(
                    MustSetAtImport, 
                    core.PreselectedEntities,
                    core.Rectangular,
                    _analyzed,
                    (objsInQueue, autoFlow, isNotTrix, evaluated) => (objsInQueue || autoFlow || isNotTrix == false) && evaluated
                )
            );

            // Mirrors the computed skip flag into SkipExpertInteraction, and the preselection
            // state into CanReturn.
            _ = new PropertyOneWaySetter<bool>(LocalSkipInteraction, SkipExpertInteraction);
            _ = new PropertyOneWaySetter<bool>(core.PreselectedEntities, CanReturn);

            // Re-evaluated on each printer index change; true only when the selected printer has a
            // format and that format's SlicingOption is None, so a missing format gives false.
            Property<bool> allowNextButtonWhenNoSteps = new
            (
                AutoCompute.Get(SetupControl.SelectedPrinterIndex,
                    _ => SetupControl.GetSelectedPrintersFormat() is { } format && format.SlicingOption == ESlicingOption.None)
            );

            // Outside Additive mode, or with preselected entities, the result is always true.
            // Otherwise a material is required, plus one of: a hidden profile setup, a non-empty
            // profile name, or a printer without slicing. Example: Additive mode, material set,
            // profile "" and profile setup visible, on a slicing printer: false.
            Property<bool> canProceed = new
            (
                AutoCompute.Get(
                    Resources.AppModeProperty, core.PreselectedEntities, SetupControl.SelectedMaterial, SetupControl.HideProfileSetup, SetupControl.SelectedProfile, allowNextButtonWhenNoSteps, 
                    (mode, preselected, mat, hideProfile, profSel, noSl)
                        => (mode != EAppMode.Additive || preselected || mat != null && ((hideProfile || !string.IsNullOrEmpty(profSel)) || noSl))

                )
            );

            AddCondition(canProceed);

            // Both expands wrap the same SetupControl, so they read and change the selections
            // shown by the main control.
            CustomPrinterExpand = new(SetupControl);
            Expands.Add(CustomPrinterExpand);

            CustomMaterialExpand = new(SetupControl);
            Expands.Add(CustomMaterialExpand);
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            _ = App.Current.D3DMain.HideArrows.Set(show);
            var core = PrintStudioCore.Instance;
            _ = core.ShowConnectors.Set(show);

            if (show)
            {
                // Cleared on every show; ValidateAsync reads it again from the history before
                // execution.
                _hasFollowingSteps = false;

                // Each step is awaited in turn, so the control is shown only after the core
                // layout, resources, version and configuration are refreshed.
                await core.ResetLayoutAsync();
                await core.ReleaseRenewableResourcesAsync();
                await core.SetVersionAsync();
                await core.SyncConfigurationAsync(true);
                await SetupControl.ShowAsync();

                if (core.PreselectedEntities.Value is false)
                {
                    if (Resources.AppModeProperty.Value == EAppMode.Additive)
                    {
                        // Without preselected entities in Additive mode, the material index is
                        // cleared, so canProceed stays false until a material is chosen.
                        await SetupControl.SelectedMaterialIndex.SetAsync(-1);
                    }
                }
                else
                {
                    // With preselected entities, the control takes its selections from the core
                    // instead.
                    await SetupControl.SyncFromCoreAsync();
                }

                await core.RefreshToStyleAsync(true);

                var preference = core.Rectangular.Value ? D3DApp.EViewProjection.TopView : D3DApp.EViewProjection.FrontView;
                PreferredView = preference;
                App.Current.D3DMain.SetViewProjection(preference);
                if (core.Rectangular.Value)
                {
                    // Zoom scales inversely with the build width: XSizeMM 160 gives 80 / 160 =
                    // 0.5. Front view keeps the current zoom.
                    PreferredZoom = 80.0f / (float)core.XSizeMM.Value;
                    App.Current.D3DMain.SetZoomFactor(PreferredZoom.Value);
                }

                await UpdateSkipStateAsync();
            }
            else
            {
                // Hiding first drops focus from both expands, then removes only those two from the
                // visible list; the predicate ignores its other arguments.
                await CustomPrinterExpand.Focused.SetAsync(false);
                await CustomMaterialExpand.Focused.SetAsync(false);

                await VisibleExpands.UIRemoveAllAsync((e, _, _) => e == CustomPrinterExpand || e == CustomMaterialExpand);
                await SetupControl.HideAsync();
            }
        }

        public override async Task UpdateSkipStateAsync()
        {
            var core = PrintStudioCore.Instance;
            _ = HaveChoices.Set(SetupControl.UpdateHaveChoices());

            var mustSetAtImport = core.Rectangular.Value;

            if (mustSetAtImport)
            {
                // Lists the watched folder's top level, filtered to the geometry extensions the
                // GeometryManager supports.
                var geos = GeometryManager.EnumSupportedExtensions();
                var folder = await PrintStudioStatics.GetWatchedFolderAsync();
                var files = await folder.GetFilesAsync(FolderDepth.Shallow, geos.ToArray());
                mustSetAtImport = false;
            }

            _ = MustSetAtImport.Set(mustSetAtImport);
            // Setting this last lets LocalSkipInteraction turn true only after MustSetAtImport
            // holds its value for this pass.
            _ = _analyzed.Set(true);
        }

        public override Style GetStyle(eToolObject o)
            => PrintStudioCore.Instance.GetStyle(o);

        public override Style GetStyle(RendererBase o)
            => PrintStudioCore.Instance.GetStyle(o);

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // The core must be initialized before the control and the start file use it.
            // Start-file loading can set Rectangular, so the skip state is computed after it.
            await PrintStudioCore.Instance.InitializeAsync();
            await SetupControl.InitAsync();
            await AnalyzeStartFileAsync();

            await UpdateSkipStateAsync();
        }

        protected override Task<bool> ValidateAsync()
        {
            // Captured at validation so ExecuteCoreAsync knows whether later history steps exist.
            _hasFollowingSteps = HistoryManager.Instance.HasFutureSteps();
            return base.ValidateAsync();
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            var core = PrintStudioCore.Instance;

            // The selections are applied when later steps exist or nothing is preselected. Pending
            // custom-material edits are applied first, so the control executes with them.
            if (_hasFollowingSteps || !core.PreselectedEntities.Value)
            {
                if (CustomMaterialExpand.Focused.Value)
                {
                    await CustomMaterialExpand.ApplyChangesAsync();
                }

                await SetupControl.ExecuteAsync();
            }

            // The history item key includes the view model prefix; its parameters come from the
            // control, the same way SaveMostRecentStateAsync gets them.
            await HistoryManager.AddHistoryItemAsync(this, $"HistoryItem_{GetVMPrefix()}_Finish", CollectParameters());

            if (core.Rectangular.Value is false) // move files to the watched folder if in print station and not printer invocation mode
            {
                try
                {
                    var from = await PrintStudioStatics.GetStorageFolderAsync();
                    var to = await PrintStudioStatics.GetWatchedFolderAsync();

                    // Paths are compared case-insensitively, so a storage folder that is also the
                    // watched folder is not moved into itself.
                    if (from != null && to != null && !string.Equals(from.Path, to.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        var files = await from.GetFilesAsync();
                        foreach (var file in files)
                        {
                            await file.MoveAsync(to);
                        }
                    }
                }
                catch (Exception e) { RunningLog.Instance.LogException(e); }
            }

            return await base.ExecuteCoreAsync();
        }

        protected override void DisposeManaged()
        {
            SetupControl.Dispose();
            base.DisposeManaged();
        }

        /// <summary>
        /// The control fills the dictionary; it is the state recorded in history.
        /// </summary>
        private Dictionary<string, object> CollectParameters()
        {
            Dictionary<string, object> parameters = [];

            SetupControl.CollectParameters(parameters);

            return parameters;
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            // The control is restored before the base class handles the message.
            await SetupControl.RestoreAsync(e);
            await base.RestoreToolStateAsync(e);
        }

        public override Task SaveMostRecentStateAsync(string evt)
            => HistoryManager.AddHistoryItemAsync(this, evt, CollectParameters());

        /// <summary>
        /// Reads an XML or JSON print request named by the app's start file, loads its geometry
        /// files into the core, and reports the paths that failed. Either format deletes the start
        /// file and clears App.Current.StartFile after it is read, even when parsing returned null.
        /// </summary>
        private async Task AnalyzeStartFileAsync()
        {
            var core = PrintStudioCore.Instance;

            List<IFile> filesToLoad = [];

            if (App.Current.StartFile is { } startFile)
            {
                if (startFile.Path.EndsWith(Constants.XML_PRINT_REQUEST_EXTENSION_CAM, StringComparison.OrdinalIgnoreCase) ||
                    startFile.Path.EndsWith(Constants.XML_PRINT_REQUEST_EXTENSION_CAD, StringComparison.OrdinalIgnoreCase))
                {
                    var xml = await DataStorage.ReadTextFileAsync(startFile);

                    PrintRequestXML? pr = xml.FromXMLString<PrintRequestXML>();

                    if (pr is not null)
                    {
                        var files = pr.ReadOnlyFiles;

                        if (core.Rectangular.Value)
                        {
                            // In rectangular mode the first material in the request, and the first
                            // color, become the preferred values; null becomes an empty string.
                            SetupControl.PreferredMaterial.Set(files.Select(f => f.Material).Distinct().FirstOrDefault() ?? string.Empty);
                            SetupControl.PreferredMaterialColor.Set(files.Select(f => f.MaterialColor).Distinct().FirstOrDefault() ?? string.Empty);
                        }

                        filesToLoad.AddRange(files);
                    }

                    await DataStorage.TryDeleteAsync(startFile, StorageDeleteOption.PermanentDelete);
                    App.Current.StartFile = null;
                }

                // Tested against the captured startFile, so the earlier clearing of
                // App.Current.StartFile does not affect this check.
                if (startFile.Path.EndsWith(Constants.JSON_PRINT_REQUEST_EXTENSION_CAM, StringComparison.OrdinalIgnoreCase) ||
                    startFile.Path.EndsWith(Constants.JSON_PRINT_REQUEST_EXTENSION_CAD, StringComparison.OrdinalIgnoreCase))
                {
                    var pr = await DataStorage.DeserializeJsonAsync<PrintRequestJSON>(startFile);

                    if (pr is not null)
                    {
                        var files = pr.ReadOnlyFiles;

                        if (core.Rectangular.Value)
                        {
                            SetupControl.PreferredMaterial.Set(files.Select(f => f.Material).Distinct().FirstOrDefault() ?? string.Empty);
                            SetupControl.PreferredMaterialColor.Set(files.Select(f => f.MaterialColor).Distinct().FirstOrDefault() ?? string.Empty);
                        }

                        filesToLoad.AddRange(files);
                    }

                    await DataStorage.TryDeleteAsync(startFile, StorageDeleteOption.PermanentDelete);
                    App.Current.StartFile = null;
                }
            }

            if (filesToLoad.Any())
            {
                List<string> failures = [];

                List<LTSFile> files = [];
                List<Matrix4x4> matrices = [];
                List<string> materials = [];
                List<string> materialColors = [];

                // The files, matrices, materials and materialColors lists grow together only for
                // files that load, so index i in each refers to the same file. A path that fails
                // to load is added only to failures.
                foreach (var f in filesToLoad)
                {
                    var file = await LTSFile.TryGetFileFromPathAsync(f.Path);

                    if (file == null)
                    {
                        failures.Add(f.Path);
                        continue;
                    }

                    files.Add(file);
                    matrices.Add(f.M.NumCvt().Cvt());

                    // A material counts as valid when ValidateMaterial returns a non-empty string;
                    // otherwise empty strings take its place, for both the material and the color.
                    if (string.IsNullOrEmpty(core.ValidateMaterial(f.Material)) == false)
                    {
                        materials.Add(f.Material);
                        materialColors.Add(f.MaterialColor);
                    }
                    else
                    {
                        materials.Add(string.Empty);
                        materialColors.Add(string.Empty);
                    }
                }

                // Loading from a print request switches the core to rectangular mode before the
                // files are added; both callbacks do nothing.
                _ = core.Rectangular.Set(true);

                await core.AddFilesAsync(files, _ => Task.CompletedTask, _ => Task.CompletedTask,
                    matrices, materials, materialColors);

                if (failures.Any())
                {
                    // Lists every path that failed to load, separated by commas, in one dialog.
                    await MainViewModel.InformationDialog(Resources.GetString("PrintStudio_ImportFailed_Title"),
                        Resources.GetString("PrintStudio_ImportFailed_Text", string.Join(", ", failures)));
                }
            }
        }

        public override async Task OnReactivatingAfterSettingsAsync()
        {
            await base.OnReactivatingAfterSettingsAsync();

            await SetupControl.OnReactivatingAfterSettingsAsync();
        }

        private Task PrinterResponseAsync(PSSetupControl src)
        {
            if (Resources.AppModeProperty.Value is not EAppMode.Additive)
            {
                return Task.CompletedTask;
            }

            // Only in Additive mode: the default slider zoom is 8000 / XSizeMM, so a width of 200
            // mm gives 40. The handler then passes the change to the custom printer expand.
            App.Current.MainViewModel.ViewsWidget.Value!.DefaultSliderZoom!
                .Set(8000.0 / (float)PrintStudioCore.Instance.XSizeMM.Value);

            return CustomPrinterExpand.ResponseAsync(src, this);
        }

        private Task MaterialResponseAsync(PSSetupControl src)
        {
            // Material changes reach the custom material expand only in Additive mode; otherwise
            // the handler returns a completed task.
            return Resources.AppModeProperty.Value is EAppMode.Additive
                ? CustomMaterialExpand.ResponseAsync(src, this) : Task.CompletedTask;
        }
    }
}
