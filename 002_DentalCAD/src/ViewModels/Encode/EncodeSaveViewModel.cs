/*
 * Runs the export step of the encode workflow. It enables the export buttons only when the
 * license, login and export-feature state allow it, runs an export through ExportEncode, and
 * reports the outcome through two button helpers and message boxes. Each time the step becomes
 * visible, the optional export items of the selected target CAD are copied into a local
 * collection. IsExportOptionSupported combines that collection's selections with the CAD's item
 * list to decide what is written. ExportAbutmentsAsync writes per-abutment files for one jaw and
 * can also merge marker or scan body meshes into a copy of the jaw, which it saves as an STL.
 */
using Dental.CAD.Export.Implementations;
using Dental.CAD.Manager;
using Dental.CAD.Models.Encode;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static Dental.VisLibPP.Application3D.D3DApp;
using static Dental.CAD.Logic.Encode.AbutmentCollection;
using System.Numerics;

namespace Dental.CAD.ViewModels.Encode
{
    /// <summary>
    /// Provides a render style per input slot and builds export commands whose enabled state is
    /// computed from license and feature properties.
    /// </summary>
    public class EncodeSaveViewModel : ToolViewModelBase
    {
        /// <summary>The input slots of the step: the jaws, the markers and the rest.</summary>
        private enum eSlot { PRIMARY, SECONDARY, TERTIARY }

        #region Commands

        /// <summary>
        /// Shared body of both export commands. `raw` picks which button helper shows progress. The
        /// outcome is read from `Exported` after the awaited export rather than from a return
        /// value, so a failure message appears whenever `Exported` is still false.
        /// </summary>
        private async Task ExportImplAsync(bool raw)
        {
            var helper = raw ? ExportRawButtonHelper : ExportCADButtonHelper;
            var unset = raw ? ExportCADButtonHelper : ExportRawButtonHelper;

            // Clears the other button's state so only the button just pressed shows a success or
            // error mark.
            unset.Reset();

            // The activation check runs before any helper state changes, so a refused export
            // leaves the pressed button untouched apart from the reset above.
            if (!await App.Current.IsEncodeActivated())
            {
                await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Error_LicenseNotActivated"));
                return;
            }

            helper.InProgress.Set(true);
            helper.Message.Set(string.Empty);
            helper.State.Set(EState.Undefined);

            // Reset-to-zero applies only to the CAD export. For example, with ResetToZero true and
            // raw true, the first argument is false.
            await new ExportEncode(this).ExportAsync(ResetToZero.Value && !raw, raw);

            helper.InProgress.Set(false);
            helper.Message.Set(string.Empty);
            helper.State.Set(Exported.Value ? EState.Success : EState.Error);

            if (!Exported.Value)
            {
                await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Error_ExportFailed"));
            }
        }

        private async Task OpenExportFolderImplAsync()
        {
            await ExportFolder.Value.OpenInExplorerAsync();
        }

        private async Task ChangeExportLocationImplAsync()
        {
            // A null result means no folder was picked, and the current export folder is kept.
            var destinationFolder = await DataStorage.PickFolderAsync(new(0));

            if (destinationFolder == null)
                return;

            ExportFolder.Set(destinationFolder);
        }

        #endregion Commands

        #region Variables

        /// <summary>
        /// Backing list for the optional export items. OptionalExportItems wraps each entry in an
        /// ExportCADInVM, and OptionalExportItemsCW watches the same list.
        /// </summary>
        readonly ObservableCollection<ExportItem> _optionalExportItems = [];

        public readonly Property<bool> Exported;
        public readonly UIPropertyC<string> ExportError;
        public readonly Property<LTSFolder> ExportFolder;
        public readonly UIPropertyC<string> ExportPath;
        public readonly UIPropertyS<bool> ResetToZero;
        public readonly Contexter<ExportItem, EncodeSaveViewModel, ExportCADInVM> OptionalExportItems;
        public readonly CollectionWatcher<ExportItem> OptionalExportItemsCW;
        public readonly UIPropertyC<string> ExportCADCaption;

        #endregion Variables

        #region Constructors

        public EncodeSaveViewModel() : this(CtorArgs.Default)
        {
        }

        public EncodeSaveViewModel(CtorArgs args) : base(args)
        {
            ExportCADButtonHelper = new();
            ExportRawButtonHelper = new();

            // The license is read once at construction from the map fetched without waiting, so a
            // later license change does not affect the computed properties below.
            var _currentLicense = LicenseDataService.Instance.GetModuleLicenseMapNoWait(nameof(EAppMode.ENC)).Value.ActualLicense;

            // True when the ENC license is Undefined or Trial.
            Property<bool> modeLicensed = new(
                AutoCompute.Get(_currentLicense, l => l == ELicense.Undefined || l == ELicense.Trial));
            // Picks one error key in priority order: a missing export feature first, then the
            // license case above, then a missing login. For example, with the feature on, a Trial
            // license and the user logged in, the key is Export_2STL_Error_No_License. With the
            // feature on, a full license and the user logged in, it is null.
            UIPropertyC<string> exportError = new(UID(nameof(ExportError)), UIAutoCompute.Get(modeLicensed,
                                                                          UserAccount.Instance.IsLoggedIn,
                                                                          Manager.FeatureManager.ExportFeature,
                                                                          (a, b, c) => (!c) ? "Export_2STL_Error_No_Export_Feature" : (a) ? "Export_2STL_Error_No_License" : b ? null : "Export_2STL_Error_Not_Logged_In"));
            ExportError = exportError;
            // Both export commands are enabled only while no error key is computed.
            Property<bool> NoErrorOccured = new(AutoCompute.Get(exportError, string.IsNullOrEmpty));

            ExportCADCmd = new AsyncRelayCommand(RCCA(nameof(ExportCADCmd)), new(true, NoErrorOccured), () => ExportImplAsync(false));
            ExportRawCmd = new AsyncRelayCommand(RCCA(nameof(ExportRawCmd)), new(true, NoErrorOccured), () => ExportImplAsync(true));

            OpenExportFolderCommand = new AsyncRelayCommand(RCCA(nameof(OpenExportFolderCommand)), default, OpenExportFolderImplAsync);
            ChangeExportLocationCommand = new AsyncRelayCommand(RCCA(nameof(ChangeExportLocationCommand)), default, ChangeExportLocationImplAsync);

            Exported = new();
            // Registered as a condition of the tool; true when modeLicensed is true or an export
            // has succeeded.
            Property<bool> readyOrHasResult = new(AutoCompute.Get(modeLicensed, Exported, (a, b) => a || b));
            AddCondition(readyOrHasResult);

            ExportFolder = new();
            // The path is null while no folder is set.
            ExportPath = new(UID(nameof(ExportPath)), UIAutoCompute.Get(ExportFolder, f => f?.Path));

            OptionalExportItems = new(_optionalExportItems, this, (a, b) => new ExportCADInVM(a, b));

            OptionalExportItemsCW = new(_optionalExportItems);

            ResetToZero = new(UID(nameof(ResetToZero)));

            // The caption follows the selected target CAD and uses an empty display name when none
            // is selected.
            ExportCADCaption = new(UID(nameof(ExportCADCaption)), UIAutoCompute.Get(Logic.Encode.AbutmentCollection.Instance.SelectedTargetCAD,
                                                             (cad) => Resources.GetString("Export_Button_Export_CAD_Content", cad?.DisplayInformation ?? string.Empty)));
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            ExportCADButtonHelper.Reset();
            ExportRawButtonHelper.Reset();

            // Uses the stored project folder and falls back to asking Instance for it only when
            // that folder is null.
            ExportFolder.Set(DataStorage.ProjectFolder.Value ?? await Instance.GetProjectFolder());

            // The agreement message is shown on every initialization, after both buttons are
            // reset.
            await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Export_GentecAgreement"));
        }

        public override async Task OnVisibilityChanged(bool show)
        {
            await base.OnVisibilityChanged(show);

            if (show)
            {
                // The displayed items are cleared before the backing list is synced. When no
                // target CAD is selected, the sync gets an empty sequence and the list ends up
                // empty.
                await OptionalExportItems.Output.UIClearAsync();

                await _optionalExportItems.SyncCollectionAsync(Logic.Encode.AbutmentCollection.Instance.SelectedTargetCAD.Value?.ExportItems.Where(o => o.Optional) ?? []);

                // Marker visibility in the secondary slot depends on the optional items just
                // loaded, so its style is recomputed here.
                await RefreshStyleOnSlotAsync((int)eSlot.SECONDARY);
            }
        }

        #endregion Constructors

        #region ToolViewModelBase Overrides

        /// <inheritdoc/>
        public override void ResetToStandardView()
        {
            base.ResetToStandardView();
            PreferredView = EViewProjection.FrontView;
        }

        /// <inheritdoc/>
        public override Style GetStyle(int slot, eDentalObject o)
        {
            // Primary and tertiary styles are fixed. The secondary slot only styles marker
            // objects, and anything else falls through to the base style.
            switch (slot)
            {
                case (int)eSlot.PRIMARY:
                    // Jaws are shown but cannot be grabbed and do not identify abutments.
                    return new(true)
                    {
                        CanGrab = false,
                        IdentifyAbutment = false
                    };
                case (int)eSlot.SECONDARY:
                    var instance = Logic.Encode.AbutmentCollection.Instance;

                    // IntegrateMarker is passed as `force`, so a CAD that integrates markers
                    // counts as supporting them even if its item list lacks the marker entry. With
                    // no CAD selected, the result is false.
                    var isMarkerSupportedByCAD = IsExportOptionSupported(Constants.ENCODE_EXPORT_MARKER,
                                                                 instance.SelectedTargetCAD.Value?.IntegrateMarker ?? default);
                    var marker = instance.GetMarkerItem(o);
                    if (marker != null)
                    {
                        // A marker is drawn only when both the CAD option and the marker's own
                        // visibility allow it, placed by the transformation stored for its marker
                        // ID.
                        return new(isMarkerSupportedByCAD && marker.Visibility)
                        {
                            Reference = eDentalObject.Null,
                            World = instance.GetTransformation(marker.MarkerData.ID, true),
                        };
                    }
                    break;
                case (int)eSlot.TERTIARY:
                    // Every object in the tertiary slot is hidden.
                    return Style.Invisible;
            }

            return base.GetStyle(slot, o);
        }

        #endregion ToolViewModelBase Overrides

        #region Properties

        public AsyncButtonHelper ExportCADButtonHelper { get; set; }
        public AsyncButtonHelper ExportRawButtonHelper { get; set; }

        public IRelayCommand ExportCADCmd { get; }
        public IRelayCommand ExportRawCmd { get; }
        public IRelayCommand OpenExportFolderCommand { get; }
        public IRelayCommand ChangeExportLocationCommand { get; }

        /// <summary>
        /// Decides an export option in this order: no selected CAD gives false, `force` gives true,
        /// an item missing from the CAD gives false, a mandatory item gives true. For an optional
        /// item, the user's checkbox decides, or the item's Default if no checkbox entry exists.
        /// For example, an optional item with Default false and no entry yields false.
        /// </summary>
        public bool IsExportOptionSupported(string key, bool force = false)
        {
            var item = Instance.SelectedTargetCAD.Value;
            if (item == null)
                return false;

            if (force)
                return true;

            // Matches the type name case-insensitively and takes only the first match.
            var target = item.ExportItems.FirstOrDefault(c => c.Type.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (target == null)
            {
                return false;
            }

            if (!target.Optional)
            {
                return true;
            }

            var optionalExportOption = OptionalExportItems.Output
                .FirstOrDefault(o => o.Data?.Type.Equals(key, StringComparison.OrdinalIgnoreCase) ?? false);
            return (optionalExportOption != null) ? optionalExportOption.IsSelected.Value : target.Default;
        }

        #endregion Properties

        #region Exports

        /// <summary>
        /// Returns false as soon as any write, copy, transform or merge fails. Files written before
        /// that point stay in the destination.
        /// </summary>
        public async Task<bool> ExportAbutmentsAsync(eDentalObject jawToSave, LTSFolder destination, Matrix4x4 globalT)
        {
            // Only abutments whose first item has a non-empty Component are exported. The second
            // tuple item is compared with the jaw, and the third is passed to the writers.
            var abutments = Logic.Encode.AbutmentCollection.Instance.EnumerateAbutments().Where(o => !string.IsNullOrEmpty(o.Item1?.Component));
            foreach (var (item1, item2, item3) in abutments)
            {
                if (item2 == jawToSave)
                {
                    if (item1 == null)
                        return false;

                    // For each abutment on this jaw, the marker file is written before the implant
                    // position file, and a failed marker write skips the rest.
                    if (IsExportOptionSupported(Constants.ENCODE_EXPORT_MARKER))
                    {
                        var result = await item1!.WriteMarkerFileAsync(destination, item3, globalT!);
                        if (!result)
                            return false;
                    }

                    if (IsExportOptionSupported(Constants.ENCODE_EXPORT_IMPLANTPOSITION))
                    {
                        var result = await item1!.WriteImplantPositionFileAsync(destination, item3, globalT!);
                        if (!result)
                            return false;
                    }
                }
            }

            // The stenciled scan is built only when the option is enabled and the CAD integrates
            // markers; otherwise the method ends with true.
            if (IsExportOptionSupported(Constants.ENCODE_EXPORT_STENCILEDSCAN) && Logic.Encode.AbutmentCollection.Instance.SelectedTargetCAD.Value?.IntegrateMarker == true)
            {
                var result = false;

                // Every mesh created here is recorded so the finally block can destroy it,
                // including on early returns.
                var createdObjects = new List<eDentalObject>();
                try
                {
                    var destObject = await VisLib.Core.Tools.CreateObjectAsync(eDentalObject.JAW_D3DAPP_AM);
                    createdObjects.Add(destObject);

                    if (!await VisLib.Core.Tools.Copy([jawToSave], [destObject]).WaitUntilFinishedAndReportStatusEx("ExportAbutmentsAsync *** Copying mesh to mesh failed"))
                    {
                        return false;
                    }

                    var transformation = await VisLib.Core.Tools.GetTotalTransformAsync(jawToSave);
                    if (transformation.HasValue)
                    {
                        // Applies the inverse of the jaw's total transform to the copy. When no
                        // transform is reported, the copy is left as it is.
                        if (!await VisLib.Core.Tools.Transform(transformation.Value.InvertM(), [destObject]).WaitUntilFinishedAndReportStatusEx("ExportAbutmentsAsync *** Transforming mesh failed"))
                        {
                            return false;
                        }
                    }

                    // Records whether any marker mesh was merged. If none was, no STL is written
                    // but the method still returns true.
                    var markerFileExists = false;

                    abutments = Logic.Encode.AbutmentCollection.Instance.EnumerateAbutments().Where(o => !string.IsNullOrEmpty(o.Item1?.Component));
                    foreach (var (item1, item2, item3) in abutments)
                    {
                        if (item2 == jawToSave)
                        {
                            if (item1 == null)
                            {
                                return false;
                            }

                            var customMarkerHandle = Logic.Encode.AbutmentCollection.Instance.GetMarker(item3);
                            var marker = customMarkerHandle?.CustomMarkerDentalObjectHandle ?? eDentalObject.Null;

                            // When the library has no scan body for this marker, a copy of the
                            // marker mesh itself is merged instead.
                            var scanBodyFile = await Logic.Encode.AbutmentCollection.GenerateMarkerPathFromXMLString(customMarkerHandle?.ScanBodyFor3ShapeExport);
                            eDentalObject markerDentalObjectHandle;
                            if (scanBodyFile == null)
                            {
                                RunningLog.Instance.WriteLine("ExportAbutmentsAsync *** Not exist scan body file in encode library for 3Shape export. Export marker instead.");
                                markerDentalObjectHandle = await VisLib.Core.Tools.CreateCopyAsync(eDentalObject.JAW_D3DAPP_AM, marker, false, true, false, "ExportAbutmentsAsync *** Copying mesh to mesh failed");
                            }
                            else
                            {
                                var loaded = await VisLib.Core.Tools.SetMeshEx(scanBodyFile, App.Current.D3DMain.GeometryManager, eDentalObject.Null, false, true, false)
                                    .WaitUntilFinishedAndGetResult($"{nameof(ExportAbutmentsAsync)} *** Error to load scan body for 3Shape export (file path: {scanBodyFile})");
                                // A failed load yields the default handle, which the IsNull check
                                // below rejects.
                                markerDentalObjectHandle = loaded.GetValueOrDefault();
                            }

                            if (markerDentalObjectHandle.IsNull())
                            {
                                return false;
                            }

                            // Recorded before it is transformed, so the mesh is destroyed even if
                            // a later step fails.
                            createdObjects.Add(markerDentalObjectHandle);

                            // The target object by itself starts at (0/0/0). But the scan body has an offset (it represents a complete dental implant)  
                            // Therefore we have to use the implant as offset for scan bodies
                            var tm = Logic.Encode.AbutmentCollection.Instance.GetTransformation(Logic.Encode.AbutmentCollection.Instance.GetAbutmentID(marker), false);
                            var transformResult = await VisLib.Core.Tools.Transform(tm, [markerDentalObjectHandle]).WaitUntilFinishedAndReportStatusEx("ExportAbutmentsAsync *** Transforming mesh failed");
                            if (!transformResult)
                            {
                                return false;
                            }

                            // Merges the positioned marker into the jaw copy, which is also the
                            // output, so markers accumulate over the loop.
                            var addResult = await Tools.Tools.AddMeshes(destObject, markerDentalObjectHandle, destObject).WaitUntilFinishedAndReportStatusEx("ExportAbutmentsAsync *** Adding mesh to mesh failed");
                            if (!addResult)
                            {
                                return false;
                            }

                            markerFileExists = true;
                        }
                    }

                    if (markerFileExists)
                    {
                        // The project name forms part of the STL name; without one, the export
                        // fails.
                        var implantName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
                        if (string.IsNullOrWhiteSpace(implantName))
                        {
                            return false;
                        }

                        // The file name comes from a resource template filled with the project
                        // name and the upper or lower jaw naming.
                        var outStlFileName = Resources.GetString("3ShapeMarkerFile",
                            implantName, jawToSave.IsUpper() ? Resources.GetString("UpperJawFileNaming") : Resources.GetString("LowerJawFileNaming"));
                        // The merged mesh is written with the same global matrix as the
                        // per-abutment files.
                        if (!await Tools.Tools.WriteStlToFileAsync(destObject, destination, outStlFileName, false, m: globalT))
                        {
                            return false;
                        }
                    }

                    // Reached only when every step succeeded. Early returns inside the try return
                    // false, and the cleanup below still runs.
                    result = true;
                }
                finally
                {
                    // Destroys all temporary meshes on every exit path from the try block.
                    await VisLib.Core.Tools.Destroy(createdObjects).WaitUntilFinishedAndReportStatusEx("ExportAbutmentsAsync *** Deleting meshes failed");
                }

                return result;
            }
            return true;
        }

        #endregion Exports
    }
}
