/*
 * Drives the final export step of a print workflow. The constructor builds reactive properties
 * that recompute from the app mode, each platform's setup state, the chosen press program and
 * cloud login state, then registers one combined condition that gates the export action.
 * OnVisibilityChanged resets every selection and platform setup each time the overlay is shown,
 * starts a background login and re-checks demo consistency. ExecuteCoreAsync hands the selected
 * press file to ExportVM and only continues to the base step if that export succeeds.
 * InitializeAsync and UninitializeAsync add and remove the core's undo/redo provider as a pair.
 */
using Dental.CAD.History;
using Dental.CAD.Logic.PrSt;
using Dental.CAD.Models;
using Dental.CAD.UserControls.PrSt;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Dental.CAD.Logic.PrSt.PrintStudioCore;
using static Dental.CAD.Manager.FeatureManager;

namespace Dental.CAD.ViewModels.PrSt
{
	public class PSFinalVM : OverlayViewModelBase<PSFinalControl>, IPSExportRoot
	{
		public readonly UIPropertyS<EPressProgram> SelectedPressProgram;
		public readonly UIPropertyS<bool> PressProgramSelected;

		public readonly UIPropertyS<bool> EditingEnabled;

		public readonly UIPropertyS<bool> RALTAREN_LoggingIn;
		public readonly UIPropertyS<bool> RALTAREN_LoggedIn;
		public readonly Property<string> RALTAREN_User;
		public readonly Property<string> RALTAREN_Pswd;
		public readonly ObservableCollection<PrintStudioPlatform> Platforms;

		public readonly UIPropertyS<EExportTarget> SelectedExportPress;
		public readonly UIPropertyC<LTSFile> SelectedPressFile;

		public Property<bool> ConsistencyCheck { get; }
		public Property<bool> IsTrix4All { get; }

		public readonly UIPropertyS<bool> ShowPlatformSettings;
		public readonly UIPropertyS<bool> ShowPressSettings;
		public readonly UIPropertyS<bool> ShowCircleSettings;
		public readonly UIPropertyS<bool> ShowAdditionalImage;
		public readonly UIPropertyS<bool> ShowCircleLogin;
		public readonly UIPropertyS<bool> ShowTransferPressLabel;
		public readonly UIPropertyS<bool> ShowExportUsbLabel;
		public readonly UIPropertyS<bool> ShowEditSettings;
		public UIPropertyS<bool> ShowPrintSettings { get; }


		protected readonly LazyAsyncEvent RALTARENLoginEvent;
		private readonly ChangeResponse<bool> _response;

		public IRelayCommand TransferPress2USBCmd { get; }

		public readonly PSExportSubVM ExportVM;

		public PSFinalVM() : this(CtorArgs.Default) { }
		public PSFinalVM(CtorArgs args) : base(args)
		{
			Platforms = PrintStudioCore.Instance.Platforms.Source;

			ConsistencyCheck = new();
			IsTrix4All = new(AutoCompute.Get<bool, EAppMode>(Resources.AppModeProperty, a => a == EAppMode.T4A));

			var core = PrintStudioCore.Instance;
			var appMode = Resources.AppModeProperty;

			ShowPlatformSettings = new(UID(nameof(ShowPlatformSettings)), UIAutoCompute.Get<bool, EAppMode>(appMode, a => a == EAppMode.T4A || a == EAppMode.Dentalmodell));

			var areItemsReady = new Property<bool>();
			// areItemsReady is recomputed from every platform's ActualSetup and is true only when
			// none is Default or Undefined; if the callback gets an empty list, All yields true.
			_ = new CollectionPropertyWatcher<PrintStudioPlatform>(
				core.Platforms.Source,
				[new CollectionPropertyWatcherBase<PrintStudioPlatform>.Binder<PrintStudioPlatform.ESetup>(pla => pla.ActualSetup, list => areItemsReady.Set(list.All(l => l is not PrintStudioPlatform.ESetup.Default and not PrintStudioPlatform.ESetup.Undefined)))]
			);

			ShowPressSettings = new(UID(nameof(ShowPressSettings)), UIAutoCompute.Get<bool, EAppMode, bool>(appMode, areItemsReady, (a, b) => b && (a == EAppMode.T4A || a == EAppMode.Dentalmodell)));
			// The change handler sets each platform's conservative flag to true only for
			// Conservative; Default, Optimized and Undefined all set it to false.
			SelectedPressProgram = new(UID(nameof(SelectedPressProgram)), new(new UIPropertyBase<EPressProgram>.OnChangedEx((enforce, code, self) =>
			{
				var conservative = self.Value == EPressProgram.Conservative;
				foreach (var pla in core.Platforms)
				{
					pla.IsPressProgramConservative.Set(conservative);
				}
			})));
			// a is > 0 holds for Conservative (1) and Optimized (2) but not Default (0) or
			// Undefined (-1), so a program counts as chosen only when press settings are also
			// showing.
			PressProgramSelected = new(UID(nameof(PressProgramSelected)), UIAutoCompute.Get<bool, EPressProgram, bool>(SelectedPressProgram, ShowPressSettings, (a, b) => (a is > 0) & b));

			ShowEditSettings = new(UID(nameof(ShowEditSettings)), UIAutoCompute.Get<bool, bool, bool>(PressProgramSelected, IsTrix4All, (a, b) => a && !b));
			// In PRS mode print settings show regardless of the press program; other modes need a
			// chosen program.
			ShowPrintSettings = new(UID(nameof(ShowPrintSettings)), UIAutoCompute.Get<bool, EAppMode, bool>(appMode, PressProgramSelected, (a, b) => a == EAppMode.PRS | b));
			// The two labels split on Trix4All, so when print settings show, exactly one of the
			// transfer and USB labels is visible.
			ShowTransferPressLabel = new(UID(nameof(ShowTransferPressLabel)), UIAutoCompute.Get<bool, bool, bool>(ShowPrintSettings, IsTrix4All, (a, b) => a && !b));
			ShowExportUsbLabel = new(UID(nameof(ShowExportUsbLabel)), UIAutoCompute.Get<bool, bool, bool>(ShowPrintSettings, IsTrix4All, (a, b) => a & b));

			ExportVM = new(this);

			// Starting at true shows a pending login until the first login attempt finishes.
			RALTAREN_LoggingIn = new(UID(nameof(RALTAREN_LoggingIn)), new(defaultValue: true));
			RALTAREN_LoggedIn = new(UID(nameof(RALTAREN_LoggedIn)));

			RALTARENLoginEvent = new(RALTARENLoginEventAsync) { Delay = 2000 };

			// A change in internet availability retriggers the login event; this subscription is
			// disposed in DisposeManaged.
			_response = new(InternetAvailability.Instance.IsAvailable, _ => { RALTARENLoginEvent.NotifyStateChange(); });

			SelectedPressFile = new(UID(nameof(SelectedPressFile)));

			CustomNextCaption.Set(Resources.GetString("PrintStudio_Button_Export"));
			EditingEnabled = new(UID(nameof(EditingEnabled)));
			// The callback passes the stored value through unchanged, but as a side effect marks
			// the user logged out and pending and requests a new login whenever the stored name
			// changes; the password below does the same.
			RALTAREN_User = new(AutoCompute.Get<string, string>(SettingsStoreCAD.RALTAREN_UserProperty, a => {
				RALTAREN_LoggedIn.Set(false);
				RALTAREN_LoggingIn.Set(true);
				RALTARENLoginEvent.NotifyStateChange();
				return a;
			}));
			RALTAREN_Pswd = new(AutoCompute.Get<string, string>(SettingsStoreCAD.RALTAREN_PswdProperty, a => {
				RALTAREN_LoggedIn.Set(false);
				RALTAREN_LoggingIn.Set(true);
				RALTARENLoginEvent.NotifyStateChange();
				return a;
			}));

			SelectedExportPress = new(UID(nameof(SelectedExportPress)));

			TransferPress2USBCmd = new AsyncRelayCommand(
				RCCA(nameof(TransferPress2USBCmd), false),
				null,
				() => ExportVM.SetUSBFileAsync(SelectedExportPress, SelectedPressFile, core.PressOutputExtension, "trix")
			);

			ShowCircleSettings = new(UID(nameof(ShowCircleSettings)), UIAutoCompute.Get<bool, EAppMode>(appMode, static a => a switch
			{
				EAppMode.T4A or EAppMode.Dentalmodell or EAppMode.PRS => BrandConfig.GetBrandConfigBooleanValue("PrintCloudService"),
				_ => false
			}));
			ShowAdditionalImage = new(UID(nameof(ShowAdditionalImage)), UIAutoCompute.Get<bool, EAppMode>(appMode, a => a == EAppMode.PRS));
			// Example: with the cloud service enabled, a rectangular core shows the login even
			// before a press program is chosen; with it disabled, nothing shows.
			ShowCircleLogin = new(UID(nameof(ShowCircleLogin)), UIAutoCompute.Get<bool, bool, bool, bool>(core.Rectangular, PressProgramSelected, ShowCircleSettings, (a, b, c) => (a | b) & c));

			var c = new Property<bool>(AutoCompute.Get<bool, EExportTarget, EExportTarget, bool, bool, bool, bool>(
				SelectedExportPress,
				ExportVM.SelectedExportPrint,
				core.Rectangular,
				ExportFeature, ConsistencyCheck, ExportVM.IsExportLocked,
				static (selectedExportPress, selectedExportPrint, coreRectangular, canExport, consistency, isExportLocked) => {
					// Export needs either the export feature or a failed demo consistency check,
					// and no export lock; otherwise it is blocked before targets are looked at.
					if (!(canExport | consistency) | isExportLocked) return false;

					var pressActive = selectedExportPress is not EExportTarget.Undefined and not EExportTarget.Default;
					var printActive = selectedExportPrint is not EExportTarget.Undefined and not EExportTarget.Default;
					// Example: press target set, print target Default gives true normally but
					// false on a rectangular core, where only the print target counts.
					return coreRectangular ? printActive : pressActive | printActive;
				}
			));
			AddCondition(c);
		}

		protected override void DisposeManaged()
		{
			_response.Dispose();

			ExportVM.Dispose();

			base.DisposeManaged();
		}

		protected override async Task InitializeAsync()
		{
			var core = PrintStudioCore.Instance;
			await base.InitializeAsync();
			// Paired with the removal in UninitializeAsync so the provider is registered only
			// while the step is initialized.
			App.Current.MainViewModel.AddUndoRedoProvider(core.UndoRedo3);
		}

		public override async Task UninitializeAsync(bool cleanupVisualization)
		{
			var core = PrintStudioCore.Instance;
			App.Current.MainViewModel.RemoveUndoRedoProvider(core.UndoRedo3);
			await base.UninitializeAsync(cleanupVisualization);
		}

		public override async Task OnVisibilityChanged(bool show)
		{
			await base.OnVisibilityChanged(show);

			var app = App.Current;
			var d3DMain = app.D3DMain;

			// Arrows are hidden while the overlay shows and restored when it hides.
			d3DMain.HideArrows.Set(show);

			var core = PrintStudioCore.Instance;

			await core.RefreshToStyleAsync(false);

			if (show)
			{
				// Each show starts from a blank state, so earlier choices never carry into a new
				// export.
				SelectedPressProgram.Set(EPressProgram.Default);
				SelectedExportPress.Set(EExportTarget.Default);
				SelectedPressFile.Set(null);

				foreach (var pla in core.Platforms)
				{
					// Setting ActualSetup to Default makes areItemsReady false at this point,
					// which hides press settings until a platform's setup changes.
					pla.ActualSetup.Set(PrintStudioPlatform.ESetup.Default);
					pla.SetConfiguration();
					pla.SetPressProgram();
				}

				RALTAREN_LoggedIn.Set(false);
				RALTAREN_LoggingIn.Set(true);
				RALTARENLoginEvent.NotifyStateChange();
				await ExportVM.OnShowAsync();

				if (core.SupportPlatform)
				{
					// The flag is cleared before the dialog, so the migration notice is shown only
					// once.
					core.SupportPlatform = false;

					await MainViewModel.InformationDialog(
						Resources.GetString("PrintStudio_Dialog_SupportPlatformMigration_Title"),
						Resources.GetString("PrintStudio_Dialog_SupportPlatformMigration"),
						new DialogID()
					);
				}
			}
			else
			{
				ExportVM.OnHide();
			}

			if (show)
			{
				// ConsistencyCheck is the negation of the demo check, so a failed check (false)
				// sets it true and it stands in for the export feature in the export condition.
				ConsistencyCheck.Set(!await PrintStudioCore.Instance.CheckDemoConsistencyAsync());
			}
			else
			{
				ConsistencyCheck.Set(false);
			}
		}

		protected override async Task<bool> ExecuteCoreAsync()
		{
			var fl = SelectedPressFile.Value;
			LTSFolder? fld = null;
			if (fl != null)
			{
				// The parent folder is only fetched when a file is selected; with no file, both
				// file and folder go to ExportHelper as null.
				fld = await fl.GetParentAsync();
			}
			var press = new ExportHelper(SelectedExportPress.Value, fl, default, fld, string.Empty);
			// A failed or refused export returns false and skips the base step, keeping the user
			// on this step.
			if (!await ExportVM.ExportAsync(press, true, default, default)) return false;

			return await base.ExecuteCoreAsync();
		}

		/// <summary>
		/// The history item key is built from the view model prefix and carries an empty parameter
		/// dictionary.
		/// </summary>
		public Task GenerateHistoryAsync() => HistoryManager.AddHistoryItemAsync(this, $"HistoryItem_{GetVMPrefix()}_Finish", new Dictionary<string, object>());

		private async Task RALTARENLoginEventAsync(CancellationToken ct)
		{
			bool result = false;
			RALTAREN_LoggingIn.Set(true);

			try
			{
				// Credentials are read from the settings store at run time, not from RALTAREN_User
				// or RALTAREN_Pswd, so the latest stored values are used.
				var name = SettingsStoreCAD.RALTAREN_User;
				var pswd = SettingsStoreCAD.RALTAREN_Pswd;
				// Any exception, including cancellation through ct, is logged and counted as a
				// failed login.
				result = await CircleAccess.LoginAsync(name, pswd, ct);
			}
			catch (Exception e)
			{
				RunningLog.Instance.LogException(e);
				result = false;
			}
			finally
			{
				// Runs on every path, so the pending flag always clears and LoggedIn reflects the
				// actual result.
				RALTAREN_LoggingIn.Set(false);
				RALTAREN_LoggedIn.Set(result);
			}
		}

		public enum EPressProgram
		{
			/// <summary>
			/// Undefined and Default both fall below the &gt; 0 test, so neither counts as a chosen
			/// press program.
			/// </summary>
			Undefined = -1,
			Default,
			Conservative,
			Optimized,
		}
	}
}
