/*
 * Drives the print export panel: it picks a destination file, keeps track of whether the
 * configured network printer answers an FTP test, and passes the chosen options to an exporter.
 * The constructor wires derived flags such as CanExport, HORNET_CanUse, ShowMeshExport and
 * ShowLanExport so they recompute from their sources. OnShowAsync resets the selection, starts the
 * login test, checks licenses and subscribes to license changes, and OnHide drops that
 * subscription. The export commands first run SetUSBFileAsync, which fills SelectedExportPrint and
 * SelectedPrintFile, and ExportAsync then reads both properties to build the exporter parameters.
 */
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Logic.PrSt.FileFormats;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.Regions;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.LazyEvents;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dental.Utils.Popups;
using Dental.CAD.Models;
using Dental.Utils.BrandManagement;

namespace Dental.CAD.ViewModels
{
	public class PSExportSubVM : ViewModelBase
	{

		#region Methods

		/// <summary>
		/// Disposes the internet-availability subscription before the base disposal, so
		/// connectivity changes no longer re-arm the login event once this instance is gone.
		/// </summary>
		protected override void DisposeManaged()
        {
			_response.Dispose(); 
			base.DisposeManaged();
        }

		/// <summary>
		/// Subscription to internet availability; each change calls NotifyStateChange on the login
		/// event.
		/// </summary>
		private readonly ChangeResponse<bool> _response;

		#endregion

		#region Da Lazy

		/// <summary>
		/// The constructor gives this event a Delay of 2000; it is re-armed from OnShowAsync, from
		/// printer setting changes and from connectivity changes.
		/// </summary>
		protected readonly LazyAsyncEvent HORNETLoginEvent;

		/// <summary>
		/// Any exception, including cancellation through ct, counts as a failed login. The finally
		/// block clears LoggingIn and publishes the result, so the logging-in state always ends,
		/// whatever the outcome.
		/// </summary>
		private async Task HORNETLoginEventAsync(CancellationToken ct)
		{
			bool result = false;

            // These flags hold the transient login state only; nothing of it is persisted.
            HORNET_LoggingIn.Set(true);

			try
			{				
				result = await PrintStudioTasks.TestFTPAsync(SettingsStoreCAD.HORNET_Printer, ct);
            }
			catch
			{
				result = false;
			}
			finally
			{
				HORNET_LoggingIn.Set(false);

				// HORNET_LoggedIn feeds HORNET_CanUse, so a failed test also turns that flag off.
				HORNET_LoggedIn.Set(result);
			}
		}

        #endregion

        #region Props

        public readonly IPSExportRoot Root;

		#region Dependance

		public readonly Property<bool> CanExportMesh;

		public readonly Property<bool> IsMeshExportAvailable;

		public readonly Property<bool> IsLanExportAvailable;

		public readonly Property<string> HORNET_Printer;

		public readonly Property<bool> IsExportLocked;

        #endregion

        #region Export

        public readonly UIPropertyS<bool> HORNET_LoggingIn;
		public readonly UIPropertyS<bool> CanExport;
		public readonly UIPropertyS<bool> HORNET_LoggedIn;

		public readonly UIPropertyS<bool> ExportMesh;

		public readonly UIPropertyC<LTSFile> SelectedPrintFile;

		public readonly UIPropertyS<PrintStudioCore.EExportTarget> SelectedExportPrint;

		public readonly UIPropertyS<bool> WithSupports;

        #endregion

        #region UX Visibility

        public readonly UIPropertyS<bool> ShowMeshExport;

		public readonly UIPropertyS<bool> ShowLanExport;

		public readonly UIPropertyS<bool> ShowHornetWarning;

		public readonly UIPropertyS<bool> HORNET_CanUse;

        #endregion

        #endregion

        #region Commands

        public IRelayCommand TransferPrint2USBCmd { get; }
        public IRelayCommand ExportUSBCmd { get; }
        public IRelayCommand ExportNetworkCmd { get; }

		#endregion

		#region Ctor

		public PSExportSubVM(IPSExportRoot root)
		{
			Root = root;

			var core = PrintStudioCore.Instance;

			// Combines the export feature flag and the root's consistency check with a bitwise OR,
			// so the result is true when either source is true; all three commands use it as their
			// can-execute source.
			CanExport = new(UID(nameof(CanExport)), UIAutoCompute.Get(FeatureManager.ExportFeature, root.ConsistencyCheck, (a, b) => a | b));

			CanExportMesh = new();

            IsMeshExportAvailable = new();

            IsLanExportAvailable = new();

			HORNET_LoggingIn = new(UID(nameof(HORNET_LoggingIn)), new UIPropertyCA<bool>(null, true, null, null));

			HORNET_LoggedIn = new(UID(nameof(HORNET_LoggedIn)));

			// True only when the last FTP test succeeded and CanExport is true.
			HORNET_CanUse = new(UID(nameof(HORNET_CanUse)), UIAutoCompute.Get(HORNET_LoggedIn, CanExport, (a, b) => a & b));

			// Every change in internet availability re-arms the login event, so the FTP test runs
			// again after the connection drops or returns.
			HORNETLoginEvent = new(HORNETLoginEventAsync) { Delay = 2000 }; _response = new(Dental.Utils.Core.InternetAvailability.Instance.IsAvailable, _ => { HORNETLoginEvent.NotifyStateChange(); });

			// The compute lambda runs on each change of the printer setting: it marks the state as
			// logging in, re-arms the test and then passes the address through unchanged.
			HORNET_Printer = new(AutoCompute.Get(SettingsStoreCAD.HORNET_PrinterProperty, a => { HORNET_LoggedIn.Set(false); HORNET_LoggingIn.Set(true); HORNETLoginEvent.NotifyStateChange(); return a; }));

			ExportMesh = new(UID(nameof(ExportMesh)));

			IsExportLocked = new();

			SelectedPrintFile = new(UID(nameof(SelectedPrintFile)));
			SelectedExportPrint = new(UID(nameof(SelectedExportPrint)));

			WithSupports = new(UID(nameof(WithSupports)));

			// This command only selects the target file and does not export; the other two
			// commands export as well.
			TransferPrint2USBCmd = new AsyncRelayCommand(RCCA(nameof(TransferPrint2USBCmd), false, false, false, false), new AsyncRelayCommand.CA(true, CanExport), () => SetUSBFileAsync(SelectedExportPrint, SelectedPrintFile, core.PrintOutputExtension));

			ExportUSBCmd = new AsyncRelayCommand(RCCA(nameof(ExportUSBCmd), false, false, false, false), new AsyncRelayCommand.CA(true, CanExport), () => ExportUSBImpl());

			ExportNetworkCmd = new AsyncRelayCommand(RCCA(nameof(ExportNetworkCmd), false, false, false, false), new AsyncRelayCommand.CA(true, CanExport), () => ExportNetworkImpl());

			// Mesh export is shown only when it is licensed (CanExportMesh, set in
			// LicenseCheckAsync) and the format supports it (IsMeshExportAvailable, set in
			// UpdateUIOptions).
			ShowMeshExport = new(UID(nameof(ShowMeshExport)), UIAutoCompute.Get(CanExportMesh, IsMeshExportAvailable, (a,b) => a & b));

			ShowLanExport = new(UID(nameof(ShowLanExport)), UIAutoCompute.Get(root.ShowPrintSettings, IsLanExportAvailable, (a, b) => a & b));

			ShowHornetWarning = new(UID(nameof(ShowHornetWarning)), UIAutoCompute.Get(root.ShowPrintSettings, IsLanExportAvailable, (a, b) => a & b));
		}

        #endregion

        #region Operations

		public async Task OnShowAsync()
		{
            var core = PrintStudioCore.Instance;

            var _printFileFormat = core.GetExportFormat();

			// Each showing starts with no destination, so ExportAsync falls back to a name built
			// from the project when no file is picked.
			SelectedPrintFile.Set(null);

            SelectedExportPrint.Set(PrintStudioCore.EExportTarget.Default);

			// Supports default on in Trix4All mode or when the format has no slicing option.
			WithSupports.Set(PrintStudioCore.Trix4AllMode() || _printFileFormat.SlicingOption == ESlicingOption.None);

            HORNET_LoggedIn.Set(false);

			HORNET_LoggingIn.Set(true);

            HORNETLoginEvent.NotifyStateChange();

            // Mesh export defaults on only outside Trix4All mode and for formats without a slicing
            // option.
            ExportMesh.Set(!PrintStudioCore.Trix4AllMode() && _printFileFormat.SlicingOption == ESlicingOption.None);

            UpdateUIOptions(_printFileFormat);

			// The first check runs before the handler is added. Later license changes run the same
			// check until OnHide removes it, so each OnShowAsync call should be paired with one
			// OnHide call.
			await LicenseCheckAsync();

			App.Current.LicensesChangedAsync.Add(LicenseCheckAsync);

            // Images are generated for the core first, then for each platform one at a time.
            await core.GenerateImageAsync();

            foreach (var pla in core.Platforms)
            {
                await pla.GenerateImageAsync();
            }
        }

		public void OnHide()
		{
			App.Current.LicensesChangedAsync.Remove(LicenseCheckAsync);
        }

		/// <summary>
		/// Fetches the PRS license and validates the root's object licenses before it decides mesh
		/// export, which is allowed only outside T4A mode and when ValidateLicenseOfMode(PRS)
		/// passes.
		/// </summary>
		private async Task LicenseCheckAsync()
		{
            await App.Current.FetchLicenseOfAsync(EAppMode.PRS);

            await Root.ValidateObjectLicensesAsync(EAppMode.PRS);

			CanExportMesh.Set(Resources.AppModeProperty.Value != EAppMode.T4A && ValidateLicenseOfMode(EAppMode.PRS));
        }

        #region ExportTo

		/// <summary>
		/// Returns false at the first failed check. The requested mode and the current app mode
		/// must both be licensed, and each dental object's handle must pass CheckLicense; with no
		/// objects the method goes straight to the final mode-wide check.
		/// </summary>
		public static bool ValidateLicenseOfMode(EAppMode appMode)
        {
            var core = PrintStudioCore.Instance;

            if (!ToolViewModelBase.HasLicenseOf(appMode)) return false;

			if (!ToolViewModelBase.HasLicenseOf(Resources.AppModeProperty.Value)) return false;

			foreach (var eno in core.EnumDentalObjects())
			{
				var handle = StateMachine.Instance.GetHandleExOfNoBlock(eno);

				if (!ToolViewModelBase.CheckLicense(appMode, handle)) return false;
			}

			return ToolViewModelBase.CheckLicense(appMode);
        }

		public async Task TransferPrint2UsbCmdImpl()
		{
			if (Root.IsTrix4All.Value)
			{
				await ExportMeshAsync();
            }
			else
			{
				await SetUSBFileAsync(SelectedExportPrint, SelectedPrintFile, PrintStudioCore.Instance.PrintOutputExtension);
            }	
		}

		private async Task ExportMeshAsync()
		{
			await Task.CompletedTask;
		}

		/// <summary>
		/// IsExportLocked stays set while the save dialog is open, and the finally block clears it
		/// even if the dialog throws. A cancelled dialog or a rejected name resets the target to
		/// Default and the file to null.
		/// </summary>
		public async Task SetUSBFileAsync(ISyncPropertyByType<PrintStudioCore.EExportTarget> exporter, ISyncPropertyByType<LTSFile> dstFile, string extension, string suggestedName = null)
		{
			IsExportLocked.Set(true);

			try
			{
                exporter.Set(PrintStudioCore.EExportTarget.USB);

                // The dialog offers a single filter whose caption and type both come from
                // extension.
                var allType = new FileTypeChoice { Caption = $"*{extension}" }; allType.FileTypes.Add(extension);

                var selectTypes = new FileTypeChoice[] { allType };

                var startFile = App.Current.StartFile?.Name ?? string.Empty;

                var projFile = App.Current.ProjectFile.Value?.Name.Value ?? string.Empty;

                var sceneName = App.Current.SceneName.Value;

                // Name priority is scene name, then project file, then start file; for example, an
                // empty scene name with project "Case1" suggests "Case1". A non-null suggestedName
                // overrides all three.
                var bestFile = !string.IsNullOrEmpty(sceneName) ? sceneName : !string.IsNullOrEmpty(projFile) ? projFile : startFile;

                var targetName = suggestedName ?? bestFile;

                if (string.IsNullOrEmpty(targetName)) targetName = Constants.MANAGER_PROJECT_FILE_NAME;

                var sanitizedName = DataStorage.Sanitize(targetName);

                // With the PrintCloudService brand flag set, the suggestion has its extension
                // removed before it is shown.
                if (BrandConfig.GetBrandConfigBooleanValue("PrintCloudService"))
                {
                    sanitizedName = DDSProgramModel.AsNameWithoutExtension(sanitizedName);
                }

                if (await DataStorage.PickSaveFileAsync(new DialogID(1), selectTypes, sanitizedName) is LTSFile file)
                {
                    // The name is checked only when the caller gave no suggested name; an invalid
                    // name shows a message and clears the selection as a cancel would.
                    if (BrandConfig.GetBrandConfigBooleanValue("PrintCloudService") && !DDSProgramModel.IsValidName(file.Name) && suggestedName == null)
                    {
                        await MessageBox.ShowOkAsync(Resources.GetString("PrintStudio_FileNameTooLong_Title"), Resources.GetString("PrintStudio_FileNameTooLong"), new DialogID(2));

                        exporter.Set(PrintStudioCore.EExportTarget.Default);

                        dstFile.Set(null);
                    }
                    else
                    {
                        dstFile.Set(file);
                    }
                }
                else
                {
                    exporter.Set(PrintStudioCore.EExportTarget.Default);

                    dstFile.Set(null);
                }
            }
            finally
            {
                IsExportLocked.Set(false);
            }
		}

        /// <summary>
        /// Exports only if a file was picked, so cancelling the dialog ends without an export.
        /// </summary>
        public async Task ExportUSBImpl()
        {
            await SetUSBFileAsync(SelectedExportPrint, SelectedPrintFile, PrintStudioCore.Instance.PrintOutputExtension);

            if (SelectedPrintFile.HasValue)
            {
                var press = new PrintStudioCore.ExportHelper(PrintStudioCore.EExportTarget.Default, null, null, null, string.Empty);

                await this.ExportAsync(press, false);
            }
        }

        /// <summary>
        /// Sets the Network target but keeps whatever SelectedPrintFile holds; with no file,
        /// ExportAsync builds the name from the project.
        /// </summary>
        public async Task ExportNetworkImpl()
        {
            SelectedExportPrint.Set(PrintStudioCore.EExportTarget.Network);

            var press = new PrintStudioCore.ExportHelper(PrintStudioCore.EExportTarget.Default, null, null, null, string.Empty);

            await this.ExportAsync(press, false);
        }

        /// <summary>
        /// Mesh export needs the Dpf format, and LAN export also requires that Trix4All mode is
        /// off.
        /// </summary>
        private void UpdateUIOptions(PrintFileFormat _printFileFormat)
        {
            var format_supports_qd = _printFileFormat.Format == EPrintExportFormat.Dpf;

            IsMeshExportAvailable.Set(format_supports_qd);

            IsLanExportAvailable.Set(format_supports_qd && !PrintStudioCore.Trix4AllMode());
        }

        /// <summary>
        /// Builds ExporterParameters from the selected file and the flags and runs either the
        /// STL-plus-Dpf path (Trix4All) or a factory-chosen exporter. Returns false only when the
        /// factory has no exporter.
        /// </summary>
        public async Task<bool> ExportAsync(PrintStudioCore.ExportHelper press, bool cleanResources, string ftpAddress = null, string password = null )
        {
            // The whole export runs inside this scope, which is disposed on the early returns as
            // well.
            using (new CriticalRegion())
            {
                // A stored printer address takes priority over the ftpAddress argument when each
                // ExportHelper is built.
                var raltarenAddress = SettingsStoreCAD.HORNET_Printer;

                var parameters = new ExporterParameters();

                var core = PrintStudioCore.Instance;

                var file = SelectedPrintFile.Value;

                LTSFolder folder = null;

                string fileName;

                if (file != null)
                {
                    folder = await file.GetParentAsync();

                    fileName = file.Name;
                }
                else
                {
                    // Without a picked file the folder stays null and the name is the sanitized
                    // project name, or the constant, plus the output extension.
                    fileName = DataStorage.Sanitize(App.Current.ProjectFile.Value?.Name.Value ?? Constants.MANAGER_PROJECT_FILE_NAME) + core.PrintOutputExtension;
                }

                if (Root.IsTrix4All.Value)
                {
                    var stlExporter = new MeshExporter(MeshExporter.FormatVariant.Stl, file, folder, null, false);

                    // For a Circle export with no picked file, a temporary file is created so the
                    // upload has something to send; the parameters carry this new file and folder.
                    if (SelectedExportPrint.Value == PrintStudioCore.EExportTarget.Circle && file == null)
                    {
                        folder = await DataStorage.TemporaryFolder.GetLTSAsync();

                        file = await folder.CreateFileAsync(DataStorage.Sanitize(App.Current.ProjectFile.Value.Name.Value) + core.PrintOutputExtension);

                        fileName = file.Name;
                    }

                    parameters.Set("FormatVariant", MeshExporter.FormatVariant.Stl);

                    parameters.Set("OutputFolder", folder);

                    parameters.Set("OutputFile", file);

                    parameters.Set("WithSupports", false);

                    parameters.Set("MergeMeshes", SettingsStoreCAD.MergeExportedMeshesIsOn);

                    await stlExporter.ExportAsync(parameters);

                    // The upload happens only after the STL export and only if the file is
                    // available.
                    if (SelectedExportPrint.Value == PrintStudioCore.EExportTarget.Circle && file != null && file.IsAvailable)
                    {
                        await DpfFormatExporter.UploadFileToCircleAsync(file, CircleAccess.TrixSTLPath);
                    }
                      
                    var print = new PrintStudioCore.ExportHelper(SelectedExportPrint.Value, file, null, folder, !string.IsNullOrEmpty(raltarenAddress) ? raltarenAddress : ftpAddress, password);

                    // The same mesh flag, CanExportMesh and ExportMesh, goes to the constructor
                    // and to IncludeMesh.
                    var pressExporter = new DpfFormatExporter(CanExportMesh.Value && ExportMesh.Value, WithSupports.Value, press, print);

                    parameters.Set("IncludeMesh", CanExportMesh.Value && ExportMesh.Value);

                    parameters.Set("IncludeSupports", WithSupports.Value);

                    parameters.Set("Press", press);
                    parameters.Set("Print", print);
                    parameters.Set("PrintFileName", fileName);

                    await pressExporter.ExportAsync(parameters);
                }
                else
                {
                    var print = new PrintStudioCore.ExportHelper(SelectedExportPrint.Value, file, null, folder, !string.IsNullOrEmpty(raltarenAddress) ? raltarenAddress : ftpAddress, password);

                    var exporter = await FormatFactory.Instance.GetExporterAsync(print, press, CanExportMesh.Value && ExportMesh.Value, WithSupports.Value);

                    // Nothing is exported when the factory returns no exporter for this
                    // combination.
                    if (exporter == null) return false;

                    parameters.Set("IncludeMesh", CanExportMesh.Value && ExportMesh.Value);

                    parameters.Set("IncludeSupports", WithSupports.Value);

                    parameters.Set("Press", press);
                    parameters.Set("Print", print);
                    parameters.Set("PrintFileName", fileName);

                    await exporter.ExportAsync(parameters);
                }

                // Both callers here pass false, so they return right after the export and skip
                // history and cleanup.
                if(cleanResources == false) return true;                

                // ClearAsync runs last, after the history has been generated and the usage
                // validated.
                await Root.GenerateHistoryAsync();

                await core.ValidateUsageAsync();

                await core.ClearAsync();
            }

            return true;
		}

		#endregion

        #endregion
    }
}
