/*
 * Runs an export and then any follow-up manufacturing step. It first spends credits or logs the
 * export, depending on the license. It then derives one export configuration per upper and lower
 * slot (1 to 3), optionally saves a shared target as the default, and exports through ExportAsync.
 * On success it picks a CAM from those configurations and either starts printing or prepares,
 * copies and launches a template file. Progress and failures are reported through the button
 * helper's State and Message. _lastContext keeps a successful context so that a later call skips
 * the export and reuses it.
 */
using Dental.CAD.Tools;
using Dental.CAD.UserControls;
using Dental.CAD.Views;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Regions;
using Dental.Utils.External;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.VisLibPP.Core;
using Microsoft.UI.Xaml;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Dental.Utils.BrandManagement;
using Microsoft.UI.Xaml.Controls;
using static Dental.CAD.Tools.Tools;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    public partial class BalticExportViewModel : ExportViewModelBase
    {
        #region Export

        private async Task ExportHandlerAsync(bool launchCAM)
        {
            // A pay-per-use license must spend credits before anything else. If UseCredits returns
            // false, the method returns with no export. Every other license only logs the export.
            if (Resources.AppLicenseProperty.Value.ActualLicense.Value == ELicense.PayPerUse)
            {
                if (!await UseCredits()) { return; }
            }
            else
            {
                await LogCadExport();
            }
            // The critical region lives until the method returns, so it also covers the printing
            // and CAM launch steps.
            using var criticalRegion = new CriticalRegion();

            AsyncButtonHelper exportButtonHelper = ExportButtonHelper;
            // A disabled slot contributes null, and an enabled slot contributes its selected
            // target.
            Guid? globalExportTargetU1 = !EnabledU1.Value ? null : SelectedExportTargetU1.Value;
            Guid? globalExportTargetL1 = !EnabledL1.Value ? null : SelectedExportTargetL1.Value;
            Guid? globalExportTargetU2 = !EnabledU2.Value ? null : SelectedExportTargetU2.Value;
            Guid? globalExportTargetL2 = !EnabledL2.Value ? null : SelectedExportTargetL2.Value;
            Guid? globalExportTargetU3 = !EnabledU3.Value ? null : SelectedExportTargetU3.Value;
            Guid? globalExportTargetL3 = !EnabledL3.Value ? null : SelectedExportTargetL3.Value;
            // The shared target starts as the first non-null slot target, and the checks below
            // clear it if any other non-null slot differs. For example, U1=A, L1=A and the rest
            // null keeps A, while U1=A, L1=B gives null.
            Guid? globalExportTarget = globalExportTargetU1 ?? globalExportTargetL1 ?? globalExportTargetU2 ?? globalExportTargetL2 ?? globalExportTargetU3 ?? globalExportTargetL3;
            if (globalExportTargetU1 != null && globalExportTarget != globalExportTargetU1) globalExportTarget = null;
            if (globalExportTargetL1 != null && globalExportTarget != globalExportTargetL1) globalExportTarget = null;
            if (globalExportTargetU2 != null && globalExportTarget != globalExportTargetU2) globalExportTarget = null;
            if (globalExportTargetL2 != null && globalExportTarget != globalExportTargetL2) globalExportTarget = null;
            if (globalExportTargetU3 != null && globalExportTarget != globalExportTargetU3) globalExportTarget = null;
            if (globalExportTargetL3 != null && globalExportTarget != globalExportTargetL3) globalExportTarget = null;
            // The default is saved only when every enabled slot agrees on one target and both
            // flags are set. It is written both to the settings store and to DefaultExportTarget.
            if (CanMakeDefault.Value && MakeDefault.Value && globalExportTarget.HasValue)
            {
                SettingsStoreBase.SetDefaultExport(globalExportTarget.Value);
                DefaultExportTarget.Set(globalExportTarget.Value);
            }
            // A stored context from an earlier successful export means this call skips ExportAsync
            // and reuses that context. dontLog is also passed on to printing.
            bool dontLog = _lastContext != null;
            ExportContext context = dontLog ? _lastContext : GetContext();
            // A null target becomes Guid.Empty. That value is stored in the context and later
            // dropped from the CAM lookup set.
            Guid confIdU1 = globalExportTargetU1 ?? Guid.Empty;
            Guid confIdL1 = globalExportTargetL1 ?? Guid.Empty;
            Guid confIdU2 = globalExportTargetU2 ?? Guid.Empty;
            Guid confIdL2 = globalExportTargetL2 ?? Guid.Empty;
            Guid confIdU3 = globalExportTargetU3 ?? Guid.Empty;
            Guid confIdL3 = globalExportTargetL3 ?? Guid.Empty;
            // Only a fresh context gets its per-jaw configurations and naming function filled in
            // before exporting. The outcome is then read from the helper's State rather than from
            // a return value.
            if (!dontLog)
            {
                context.U.ExportCfg1 = confIdU1;
                context.U.ExportCfg2 = confIdU2;
                context.U.ExportCfg3 = confIdU3;
                context.U.NF = DefaultNamingFunction;
                context.L.ExportCfg1 = confIdL1;
                context.L.ExportCfg2 = confIdL2;
                context.L.ExportCfg3 = confIdL3;
                context.L.NF = DefaultNamingFunction;
                await ExportAsync(context, exportButtonHelper);
            }
            // When the export was skipped, this tests the helper's state as it currently stands.
            if (exportButtonHelper.State.Value == EState.Success)
            {
                _lastContext = context;

                // The set collapses duplicate slot configurations. For example, U1=A, L1=A and the
                // rest empty gives {A, Empty}, which becomes {A} after the removals.
                var hashSet = new HashSet<Guid> { confIdU1, confIdL1, confIdU2, confIdL2, confIdU3, confIdL3 };
                hashSet.Remove(ToSkip);
                hashSet.Remove(Guid.Empty);
                hashSet.Remove(Guid.Empty);

                CAM cam = null;
                // cam is the first non-null GetCAM result in the set's enumeration order. HashSet
                // gives no ordering guarantee, so with several distinct IDs the chosen CAM is
                // unspecified.
                foreach (Guid id in hashSet)
                {
                    if (cam == null)
                        cam = GetCAM(id);
                }

                // Printing takes over when the CAM asks for internal printing or when
                // ToInternalPrinting was among the selected targets. The early return skips every
                // CAM launch step, and the conversion region stays open until it finishes.
                if (cam?.InternalPrinting == true || hashSet.Contains(ToInternalPrinting))
                {
                    using var bitmapconversion = new RegionByResource("PrintStudio_BDSConversion");
                    await StartPrintingAsync(context, exportButtonHelper, launchCAM, dontLog);
                    return;
                }
                if (cam != null)
                {
                    // Without launchCAM, a successful export ends here.
                    if (launchCAM)
                    {
                        var preparedFile = new LaunchResult();
                        LTSFile templateFile = null;
                        if (cam.HasTemplate)
                        {
                            // The template is prepared only for CAMs that declare one. On failure
                            // the state is set to Error but flow continues, and the launch below
                            // is then skipped.
                            preparedFile = await PrepareFileForCAMAsync(context);
                            if (!preparedFile.Success)
                            {
                                exportButtonHelper.State.Set(EState.Error);
                                exportButtonHelper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback2"));
                            }
                            else
                            {
                                templateFile = preparedFile.Content;
                            }
                        }

                        // In-house mode copies the project to the CAM's folder. A successful copy
                        // overwrites an Error state set above with Success.
                        if (BrandConfig.GetBrandConfigBooleanValue("InHouseManufacturingSettings"))
                        {
                            // The copy is given the project folder's display name, which may be
                            // null, and the export destination. A null result means the copy
                            // failed.
                            LTSFolder destination = await CAMUtils.CopyDataForInhouseCAM(cam, DataStorage.ProjectFolder.Value?.DisplayName,
                                context.DstFolder);
                            if (destination == null)
                            {
                                exportButtonHelper.State.Set(EState.Error);
                                exportButtonHelper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback4"));
                            }
                            else
                            {
                                exportButtonHelper.State.Set(EState.Success);
                                exportButtonHelper.Message.Set(Resources.GetString("ProjectCopySuccess"));

                                // If the copied folder holds a file with the template's name, that
                                // copy is launched instead of the original.
                                if (cam.HasTemplate && templateFile != null)
                                {
                                    LTSFile upTemplate = await destination.TryGetFileAsync(templateFile.Name);
                                    if (upTemplate != null)
                                    {
                                        templateFile = upTemplate;
                                    }
                                }
                            }
                        }

                        // templateFile stays null when the CAM has no template or preparation
                        // failed, so a launch only happens after a successful preparation.
                        if (preparedFile.Success && templateFile != null)
                        {

                            if (!await templateFile.LaunchAsync())
                            {
                                exportButtonHelper.State.Set(EState.Error);
                                exportButtonHelper.Message.Set(Resources.GetString("WizardContent_ExportBrokenFeedback3"));
                            }
                        }
                    }
                }
            }
            else
            {
                // Any non-success state calls ResetLastExport instead of storing the context.
                ResetLastExport();
            }
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// Returns true when the user abandons the export, either by choosing Cancel or by
        /// dismissing the folder picker. Returns false once a destination is settled and written to
        /// ctx.DstFolder. The dialog repeats while files already exist in the chosen folder and the
        /// user has not chosen Overwrite.
        /// </summary>
        private async Task<bool> SelectFolderAsync(ExportContext ctx)
        {
            LTSFolder destinationFolder = null;
            bool overwrite = false;
            do
            {
                var dialog = await AsyncTasks.ShowDialogReturnResultAsync(() => new ExportMessageDialog(), d => d.Result, new DialogID(1));
                // Only the dialog's result is used, and the second tuple element is ignored.
                var (result, _) = dialog;

                switch (result)
                {
                    case ExportMessageDialog.EResult.Overwrite:
                        overwrite = true;
                        break;
                    case ExportMessageDialog.EResult.SaveAs:
                        destinationFolder = await DataStorage.PickFolderAsync(new DialogID(2), PickerViewMode.List, PickerLocationId.DocumentsLibrary, "FolderPicker", false);
                        // Dismissing the picker is treated the same as Cancel.
                        if (destinationFolder == null) { return true; }
                        // The picked folder is registered with DataStorage's future access list
                        // before the existence check uses it.
                        await DataStorage.AddFolderToFutureAccessList(destinationFolder);
                        break;
                    case ExportMessageDialog.EResult.Cancel:
                        return true;
                }
            }
            while (!overwrite && await CheckIfFilesExistAsync(ConvertInputSlot(0, ETernary.No, false).Union(ConvertInputSlot(1, ETernary.No, false)).Union(ConvertInputSlot(2, ETernary.No, false)), ctx, destinationFolder));
            // Choosing Overwrite straight away leaves this null. Choosing Save As and then
            // Overwrite keeps the folder that was picked.
            ctx.DstFolder = destinationFolder;
            return false;
        }
        #endregion
    }
}
