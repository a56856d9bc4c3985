/*
 * Loads CAD and rendering settings from SettingsStoreCAD and SettingsStoreBase into the view
 * model's properties in InitializeAsync, and writes them back in SaveSettings after the base class
 * has saved its part. SaveSettings also pushes render options to the live Direct3D object, updates
 * the HID device speeds, starts a background RALTAREN login when the language or credentials
 * changed, and shows a restart notice when the save is dirty. The two static login handlers given
 * to the base constructor set the LoggingIn flag while they run and always end by storing the
 * outcome in LoggedIn, with any exception counted as a failure. License changes refresh the module
 * and license texts, and the space mouse toggle creates or disposes the main view model's
 * HIDManager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dental.CAD.Models;
using Dental.CAD.Logic.PrSt;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Controls;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.ViewModels;
using Dental.Utils.SuiteAPI;
using Dental.VisLibPP.DirectX.Controls;

namespace Dental.CAD.ViewModels
{
    public class SettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Language as loaded or last saved; SaveSettings compares the current selection against it
        /// to detect a language change, and it is set in InitializeAsync.
        /// </summary>
        private string _originalLanguage = null!;

        /// <summary>
        /// Holds the auto-computed link to AppLicenseProperty: on each license change the lambda
        /// refreshes AppModule and AppLicense, and the returned Undefined value is not read by this
        /// class.
        /// </summary>
        private readonly Property<ELicense> _licenseChanged;

        public readonly UIPropertyS<bool> ENCODE_ZALNOTORMarkersExport;
        public readonly UIPropertyS<bool> ENCODE_ExocadMarkersExport;

        public SettingsViewModel()
        :base(RALTARENLoginEventAsync, HORNETLoginEventAsync)
        {
            // The language choice is hidden when the dental project file already supplies the
            // language.
            ShowLanguageSettings.Set(!App.Current.IsLanguageFromDentalProjectFile.Value);

            HelpCommand = new AsyncRelayCommand<string>(base.HelpCommandRCCA, null, Help.HelpImplAsync)!;

            _licenseChanged = new Property<ELicense>(AutoCompute.Get<ELicense, Dental.Utils.DataServices.License>(Resources.AppLicenseProperty, l =>
            {
                UpdateLicenseInfo(l);
                return ELicense.Undefined;
            }));

            // Fills the license texts right away from the current license value.
            UpdateLicenseInfo(Resources.AppLicenseProperty.Value);

            // Changes to this toggle go through OnSpaceMouseChangedAsync, which creates or
            // disposes the HIDManager.
            SpaceMouse = new AsyncUIPropertyS<bool>(UID("SpaceMouse"), new AsyncUIPropertyCA<bool>(OnSpaceMouseChangedAsync));
        }

        /// <summary>
        /// Login handler for RALTAREN: reads user and password from the view model and logs any
        /// exception, including a cancellation through ct, as a failed login; the finally block
        /// clears LoggingIn and stores the result in every case.
        /// </summary>
        static async Task RALTARENLoginEventAsync(SettingsViewModelBase vm, CancellationToken ct)
        {
            bool result = false;
            vm.RALTAREN_LoggingIn.Set(true);
            try
            {
                var name = vm.RALTAREN_User.Value!;
                var pswd = vm.RALTAREN_Pswd.Value!;
                result = await Models.CircleAccess.LoginAsync(name, pswd, ct);
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
                result = false;
            }
            finally
            {
                vm.RALTAREN_LoggingIn.Set(false);
                vm.RALTAREN_LoggedIn.Set(result);
            }
        }
        /// <summary>
        /// Same pattern for HORNET, testing the configured printer through
        /// PrintStudioTasks.TestFTPAsync; here exceptions are turned into a failure without being
        /// logged.
        /// </summary>
        static async Task HORNETLoginEventAsync(SettingsViewModelBase vm, CancellationToken ct)
        {
            bool result = false;
            vm.HORNET_LoggingIn.Set(true);
            try 
            { 
                result = await PrintStudioTasks.TestFTPAsync(vm.HORNET_Printer.Value!, ct); 
            }
            catch
            {
                result = false;
            }
            finally
            {
                vm.HORNET_LoggingIn.Set(false);
                vm.HORNET_LoggedIn.Set(result);
            }
        }

        /// <summary>
        /// Integer base-2 logarithm found by counting right shifts until the value reaches zero: 8
        /// shifts to 4, 2, 1 with i counting 1, 2, 3, then to 0, giving 3; other values round down,
        /// so 6 gives 2. SaveSettings reverses it with 1 &lt;&lt; index.
        /// </summary>
        private int log2(int value)
        {
            if (value <= 0) return int.MaxValue;     // invalid input, return maximum value of integer
            int i = 0;
            while ((value >>= 1) != 0) i++;
            return i;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Remembered so SaveSettings can tell whether the language was changed in this dialog.
            _originalLanguage = SelectedLanguage.Value!;

            await SpaceMouse.SetAsync(SettingsStoreCAD.SpacemouseIsOn);

            // The toggle shows as on when AMA is not enabled; otherwise it reflects the stored
            // setting.
            AMAToggleState.Set(!IsAMAEnabled.Value || SettingsStoreCAD.AdvancedModelAnalysisIsOn);

            ExpertMode.Set(SettingsStoreCAD.ExpertMode);

            MergeExportedMeshes.Set(SettingsStoreCAD.MergeExportedMeshesIsOn);

            RALTAREN_User.Set(SettingsStoreCAD.RALTAREN_User);
            RALTAREN_Pswd.Set(SettingsStoreCAD.RALTAREN_Pswd);

            HORNET_Printer.Set(SettingsStoreCAD.HORNET_Printer);

            // User, password and printer are loaded now, so both login events are told their state
            // changed.
            RALTARENLoginEvent.NotifyStateChange();
            HORNETLoginEvent.NotifyStateChange();

            TranslationSpeed = SettingsStoreCAD.TranslationSpeed;
            RotationSpeed = SettingsStoreCAD.RotationSpeed;

            // MSAA is stored as a sample count but edited as an index, so 4 samples load as index
            // 2.
            MSAAIndex.Set(log2(SettingsStoreBase.MSAA));
            OIT.Set(SettingsStoreBase.OIT);
            SSAO.Set(SettingsStoreBase.SSAO);
            GPUMemoryMB.Set(SettingsStoreBase.GPUMemoryMB);

            SetProfileIndex();

            Slicing_MSAAIndex.Set(log2(SettingsStoreCAD.Slicing_MSAA));
        }

        protected override async Task<bool> SaveSettings()
        {
            bool mustSetRaltarenInfo = false;
            bool mustLogInRaltaren = false;
            // A language change only calls for a RALTAREN info update when a user name is either
            // stored or entered; _originalLanguage is updated after this check so the next save
            // compares against the new language.
            mustSetRaltarenInfo |= !String.Equals(_originalLanguage, SelectedLanguage.Value, StringComparison.Ordinal)
                                && (!String.IsNullOrEmpty(SettingsStoreCAD.RALTAREN_User) || !String.IsNullOrEmpty(RALTAREN_User.Value));
            _originalLanguage = SelectedLanguage.Value!;

            // The base save decides dirty first; below it can only be raised, by an AMA change,
            // and true leads to the restart notice.
            bool dirty = await base.SaveSettings();

            SettingsStoreCAD.SpacemouseIsOn = SpaceMouse.Value!;

            // Changing advanced model analysis marks the save dirty so the restart notice is
            // shown.
            if (SettingsStoreCAD.AdvancedModelAnalysisIsOn != AMAToggleState.Value)
            {
                dirty = true;
            }
            SettingsStoreCAD.AdvancedModelAnalysisIsOn = AMAToggleState.Value!;

            SettingsStoreCAD.TranslationSpeed = TranslationSpeed;
            SettingsStoreCAD.RotationSpeed = RotationSpeed;

            SettingsStoreCAD.ExpertMode = ExpertMode.Value;

            SettingsStoreCAD.MergeExportedMeshesIsOn = MergeExportedMeshes.Value;

            // Each stored credential is compared before it is overwritten; a changed user or
            // password starts a fresh login below.
            mustLogInRaltaren |= !String.Equals(SettingsStoreCAD.RALTAREN_User, RALTAREN_User.Value, StringComparison.Ordinal);
            SettingsStoreCAD.RALTAREN_User = RALTAREN_User.Value!;

            mustLogInRaltaren |= !String.Equals(SettingsStoreCAD.RALTAREN_Pswd, RALTAREN_Pswd.Value, StringComparison.Ordinal);
            SettingsStoreCAD.RALTAREN_Pswd = RALTAREN_Pswd.Value!;

            SettingsStoreCAD.HORNET_Printer = HORNET_Printer.Value!;

            // Index back to sample count: index 3 stores 8.
            SettingsStoreCAD.Slicing_MSAA = 1 << Slicing_MSAAIndex.Value;

            var main = App.Current.MainViewModel;
            // New speeds reach the HID manager only when a main view model and a manager exist.
            main?.HIDManager?.ChangeDeviceSpeed(TranslationSpeed, RotationSpeed);

            SettingsStoreBase.OIT = OIT.Value;
            SettingsStoreBase.MSAA = 1 << MSAAIndex.Value;
            SettingsStoreBase.SSAO = SSAO.Value;
            SettingsStoreBase.GPUMemoryMB = (int)GPUMemoryMB.Value!;

            // The Direct3D main object gets the new options only when it exists, after which the
            // device reapplies its limits.
            if (App.Current.D3DMain != null)
            {
                App.Current.D3DMain.OIT = SettingsStoreBase.OIT;
                App.Current.D3DMain.MSAA = SettingsStoreBase.MSAA;
                App.Current.D3DMain.SSAO = SettingsStoreBase.SSAO;
                App.Current.D3DMain.Device.SetLimits();
            }

            // Runs without being awaited: logs in with the just-saved credentials and passes the
            // user name to RALTAREN.SetInfoV1, or an empty name when the login failed or threw.
            if (mustSetRaltarenInfo || mustLogInRaltaren)
                _ = Task.Run(async () =>
                    {
                        string tryLogin = SettingsStoreCAD.RALTAREN_User;
                        string tryPswd = SettingsStoreCAD.RALTAREN_Pswd;
                        bool retV2 = false;
                        try { retV2 = await Models.CircleAccess.LoginAsync(tryLogin, tryPswd); }
                        catch { retV2 = false; }
                        if (retV2 == false) tryLogin = string.Empty;
                        await Dental.Utils.SuiteAPI.RALTAREN.SetInfoV1(tryLogin);
                    });

            // The restart notice is awaited before the main view model is updated.
            if (dirty)
            {
                await MainViewModel.InformationDialogByResources("MessageRestartRequiredTitle", "MessageRestartRequired");
            }
            if (main != null) await main.UpdateAsync();

            return dirty;
        }

        /// <summary>
        /// On a background task, shows the license-changed dialog and then ends the application
        /// through AppLifetime.EmergencyTermination.
        /// </summary>
        protected override void OnLicenseChanged()
        {
            Task.Run(async () =>
            {
                await MainViewModel.InformationDialogByResources("InfoLicenseDemoTitle", "LicenseChanged");
                AppLifetime.EmergencyTermination();
            });
        }

        private ELicense ComputeLicense(Dental.Utils.DataServices.License l)
        {
            UpdateLicenseInfo(l);
            return ELicense.Undefined;
        }

        /// <summary>
        /// Does nothing while there is no main view model. Turning on creates and initializes a
        /// HIDManager only if none exists, and turning off disposes it and clears the reference, so
        /// repeated toggles keep at most one manager.
        /// </summary>
        internal static async Task OnSpaceMouseChangedAsync(bool enforce, AsyncUIPropertyBase<bool> self)
        {
            if (App.Current.MainViewModel == null)
                return;
            if (self.Value)
            {
                if (App.Current.MainViewModel.HIDManager == null)
                {
                    var manager = new HIDManager.HIDManager();
                    App.Current.MainViewModel.HIDManager = manager;
                    await App.Current.MainViewModel.HIDManager.InitializeAsync();
                }
            }
            else
            {
                if (App.Current.MainViewModel.HIDManager != null)
                {
                    App.Current.MainViewModel.HIDManager.Dispose();
                    App.Current.MainViewModel.HIDManager = null;
                }
            }
        }

        /// <summary>
        /// An Undefined actual license clears both texts; otherwise the module name is shown and
        /// the license text comes from the resource key "License_" followed by
        /// Resources.AppLicense, formatted with the remaining grace-period days.
        /// </summary>
        private void UpdateLicenseInfo(Dental.Utils.DataServices.License l)
        {
            if (l.ActualLicense.Value == ELicense.Undefined || (l.ActualLicense.Value == ELicense.Undefined && Resources.AppModeProperty.Value == Utils.Core.EAppMode.Starter))
            {
                AppModule.Set(string.Empty);
                AppLicense.Set(string.Empty);
            }
            else
            {
                AppModule.Set(l.ModuleName.Value!);
                AppLicense.Set(Resources.GetString(string.Format("License_{0}", Resources.AppLicense), Resources.GracePeriodRemainingDays));
            }
        }
    }
}
