/*
 * A derived model picks a constructor to choose its follow-up: either a pair of callbacks run
 * after activation or deactivation, or one async callback awaited after activation only.
 * ActivateCommand and DeactivateCommand hand the trimmed key and the current module to
 * LicenseDataService, judge the licence it returns, and write IsLicensed, IsError and Message
 * through Report. ShowDeactivate follows IsLicensed. StartScan and StopScan set IsScanning around
 * the derived hooks, so the key field is read-only for that span.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Utils.ViewModels
{
    /// <summary>
    /// Activates or deactivates a licence key for the running module on the licence server and
    /// reports the outcome. The key is typed or read by a scanner that derived models provide;
    /// the licence cache is refreshed after every change, so the licence checks see the server's
    /// answer.
    /// </summary>
    public abstract class ActivationViewModelBase : Dental.Manager.ViewModels.ViewModelWithHelp
    {
        /// <summary>
        /// Each field is null unless the matching constructor sets it; every use is guarded by ?.
        /// or a null check, so an unset field just skips that follow-up.
        /// </summary>
        private readonly Action _onActivated;
        private readonly Action _onDeactivated;
        private readonly Func<Task> _onSuccessAsync;

        protected ActivationViewModelBase()
        {
            ActivationCode = new UIPropertyC<string>(UID(nameof(ActivationCode)), new UIPropertyCA<string>(null, string.Empty));
            Message = new UIPropertyC<string>(UID(nameof(Message)));
            IsError = new UIPropertyS<bool>(UID(nameof(IsError)));
            IsLicensed = new UIPropertyS<bool>(UID(nameof(IsLicensed)));
            // Only a granted licence can be given back.
            ShowDeactivate = new UIPropertyS<bool>(UID(nameof(ShowDeactivate)), UIAutoCompute.Get(IsLicensed, l => l));
            ActivationCodeError = new UIPropertyC<string>(UID(nameof(ActivationCodeError)));
            CloseOpenProject = new UIPropertyS<bool>(UID(nameof(CloseOpenProject)));
            Target = new UIPropertyS<EActivationTarget>(UID(nameof(Target)));
            TargetName = new UIPropertyC<string>(UID(nameof(TargetName)));
            Title = new UIPropertyC<string>(UID(nameof(Title)));
            // The filter _ => true keeps every licence the data service holds.
            AllLicenses = new FilteredObservableCollection<DataServices.License>(new(_ => true), this, LicenseDataService.Instance);
            HasScanner = new UIPropertyS<bool>(UID(nameof(HasScanner)));
            IsScanning = new UIPropertyS<bool>(UID(nameof(IsScanning)));
            // A key cannot be edited while a scan may write it.
            ActivationCodeReadonly = new UIPropertyS<bool>(UID(nameof(ActivationCodeReadonly)), UIAutoCompute.Get(IsScanning, s => s));
            // The command can run only when the key has a non-whitespace character. "  " disables
            // it, while " AB12 " enables it and is sent as "AB12".
            ActivateCommand = new AsyncRelayCommand(RCCA(nameof(ActivateCommand)), new AsyncRelayCommand.CA(() => !string.IsNullOrWhiteSpace(ActivationCode.Value)), ActivateAsync);
            // DeactivateCommand has no can-execute condition, so it runs with whatever the key
            // field holds.
            DeactivateCommand = new AsyncRelayCommand(RCCA(nameof(DeactivateCommand)), null, DeactivateAsync);
            StartScanCommand = new RelayCommand(RCCA(nameof(StartScanCommand)), null, StartScan);
            StopScanCommand = new RelayCommand(RCCA(nameof(StopScanCommand)), null, StopScan);
        }

        /// <summary>
        /// The parameterless constructor runs first, so all properties and commands exist before
        /// the callbacks are stored; _onSuccessAsync stays null.
        /// </summary>
        protected ActivationViewModelBase(Action onActivated, Action onDeactivated) : this()
        {
            _onActivated = onActivated;
            _onDeactivated = onDeactivated;
        }

        /// <summary>
        /// With this constructor, _onActivated and _onDeactivated stay null, so a successful
        /// deactivation triggers no follow-up.
        /// </summary>
        protected ActivationViewModelBase(Func<Task> onSuccessAsync) : this()
        {
            _onSuccessAsync = onSuccessAsync;
        }

        public UIPropertyC<string> ActivationCode { get; }
        public UIPropertyS<bool> ActivationCodeReadonly { get; }
        public UIPropertyC<string> Message { get; }
        public UIPropertyS<bool> IsError { get; }
        public UIPropertyS<bool> IsLicensed { get; }
        public UIPropertyS<bool> HasScanner { get; }
        public UIPropertyS<bool> IsScanning { get; }
        public UIPropertyS<bool> ShowDeactivate { get; }
        public UIPropertyC<string> ActivationCodeError { get; }
        public UIPropertyS<bool> CloseOpenProject { get; }
        public UIPropertyS<EActivationTarget> Target { get; }
        public UIPropertyC<string> TargetName { get; }
        public UIPropertyC<string> Title { get; }
        public FilteredObservableCollection<DataServices.License> AllLicenses { get; }

        public IRelayCommand ActivateCommand { get; }
        public IRelayCommand DeactivateCommand { get; }
        public IRelayCommand StartScanCommand { get; }
        public IRelayCommand StopScanCommand { get; }

        public void StartScan()
        {
            // IsScanning is set first, so ActivationCodeReadonly is already true before the
            // scanner can write the key.
            IsScanning.Set(true);
            StartScanImpl();
        }

        public void StopScan()
        {
            // The key stays read-only until StopScanImpl has returned, because IsScanning is
            // cleared only afterwards.
            StopScanImpl();
            IsScanning.Set(false);
        }

        protected abstract void StartScanImpl();
        protected abstract void StopScanImpl();

        /// <summary>
        /// Sends the key to the licence server through the licence cache, which checks the signed
        /// answer; only a licence the server grants counts.
        /// </summary>
        private async Task ActivateAsync()
        {
            var license = await LicenseDataService.Instance.ActivateLicenseAsync(ActivationCode.Value?.Trim(), Module);
            var licensed = IsGranted(license);
            Report(licensed, !licensed, licensed ? "License_Activated" : "License_ActivationFailed");
            // On failure IsError is true and neither callback runs. On success _onActivated runs
            // first, then _onSuccessAsync is awaited, so the command finishes only after both.
            if (!licensed) return;

            _onActivated?.Invoke();
            if (_onSuccessAsync != null) await _onSuccessAsync();
        }

        private async Task DeactivateAsync()
        {
            var license = await LicenseDataService.Instance.DeactivateLicenseAsync(ActivationCode.Value?.Trim(), Module);
            // Success here only means the server accepted the call; IsGranted separately judges
            // whether a licence remains.
            var done = license.ServerResult.Value == Portal.EResult.Success;
            // For example, a Success answer whose ActualLicense is no longer one of the four
            // granted states gives IsLicensed false, IsError false and the deactivated message,
            // and this also turns ShowDeactivate off.
            Report(IsGranted(license), !done, done ? "License_Deactivated" : "License_DeactivationFailed");
            if (done) _onDeactivated?.Invoke();
        }

        /// <summary>
        /// Module is read on every call, so the next request sees any change of the app mode.
        /// </summary>
        private static string Module => Resources.AppModeProperty.Value.ToString();

        /// <summary>
        /// Both parts must hold. A Success answer with any other licence state counts as not
        /// licensed, and so does a granted state with a failed answer.
        /// </summary>
        private static bool IsGranted(DataServices.License license)
            => license.ServerResult.Value == Portal.EResult.Success
               && license.ActualLicense.Value is Dental.Utils.License.ELicense.Valid or Dental.Utils.License.ELicense.Trial or Dental.Utils.License.ELicense.PayPerUse or Dental.Utils.License.ELicense.GracePeriod;

        /// <summary>
        /// messageKey is a text key for Resources.GetString, not display text.
        /// </summary>
        private void Report(bool licensed, bool error, string messageKey)
        {
            IsLicensed.Set(licensed);
            IsError.Set(error);
            Message.Set(Resources.GetString(messageKey));
        }
    }
}
