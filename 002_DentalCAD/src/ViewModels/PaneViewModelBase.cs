/*
 * Base for pane view models. It holds the command-pane open flag, two computed login-state flags
 * and four navigation commands. UserLoggedIn and UserLoggedOut recompute from the account's login
 * state and the app mode. In FabricationViewer, UpperJawViewer and
 * SingleModulationWireAnalysisViewer modes both are false, so neither state is shown. Logging out
 * asks for confirmation first, then calls the portal logout and clears
 * SettingsStoreCAD.EncodeContactValid.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.ViewModels;
using Dental.VisLib.Core;

namespace Dental.CAD.ViewModels
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // Class PaneViewModelBase
    // =======================

    #region Class PaneViewModelBase
    public abstract class PaneViewModelBase : AsyncInitViewModel
    {
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Construction/Destruction
        // ------------------------
        #region Construction/Destruction

        protected PaneViewModelBase()
        {
            IsCommandPaneOpen = new UIPropertyS<bool>(UID());
            // Outside the three viewer modes the two flags are exact opposites. For example, a
            // logged-in user in Tooth mode gives UserLoggedIn true and UserLoggedOut false.
            UserLoggedIn = new UIPropertyS<bool>(UID(),
                UIAutoCompute.Get(UserAccount.Instance.IsLoggedIn, Resources.AppModeProperty,
                (@in, appMode) => @in && appMode is not EAppMode.FabricationViewer and not EAppMode.UpperJawViewer and not EAppMode.SingleModulationWireAnalysisViewer));
            UserLoggedOut = new UIPropertyS<bool>(UID(),
                UIAutoCompute.Get(UserAccount.Instance.IsLoggedIn, Resources.AppModeProperty,
                (@in, appMode) => !@in && appMode is not EAppMode.FabricationViewer and not EAppMode.UpperJawViewer and not EAppMode.SingleModulationWireAnalysisViewer));

            // Create the commands
            PaneToggleCommand = new RelayCommand(RCCA(), () =>
            {
                // Reads the current value and sets its negation, so each execution flips the pane
                // between open and closed.
                IsCommandPaneOpen.Set(!IsCommandPaneOpen.Value);
            });

            SettingsPageCommand = new RelayCommand(RCCA(nameof(SettingsPageCommand), false), () =>
            {
                // Navigation goes through the app initializer's navigator; the settings and login
                // commands differ only in the target page type.
                AppInitializer.Instance.SN.NavigateTo<Dental.Utils.Pages.SettingsPage>();
            });


            LoginPageCommand = new RelayCommand(RCCA(nameof(LoginPageCommand), false), () =>
            {
                AppInitializer.Instance.SN.NavigateTo<Pages.LoginPage>();
            });
            
            LogoutPageCommand = new AsyncRelayCommand(RCCA(), Logoff);
        }
        private async Task Logoff()
        {
            // If the "Logout_Message" resource is missing, the body falls back to an empty string;
            // the title uses GetString.
            var result = await MessageBox.ShowYesNoAsync(Resources.GetString("Logout_MessageTitle"), Resources.GetStringOrDefault("Logout_Message", ""), ContentDialogButton.Primary);
            // Any result other than Yes leaves the session and the stored flag untouched.
            if (result == EDialogResult.Yes)
            {
                await PortalServices.Instance.Logout();
                // The flag is cleared only after the portal logout call has completed.
                SettingsStoreCAD.EncodeContactValid = false;
            }
        }
        #endregion Construction/Destruction
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Properties
        // ----------
        #region Properties

        public UIPropertyS<bool> IsCommandPaneOpen { get; }
        public readonly UIPropertyS<bool> UserLoggedIn;
        public readonly UIPropertyS<bool> UserLoggedOut;
        #endregion Properties
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // Commands
        // --------
        #region Commands
        public IRelayCommand PaneToggleCommand { get; }
        public IRelayCommand SettingsPageCommand { get; }
        public IRelayCommand LoginPageCommand { get; }
        public IRelayCommand LogoutPageCommand { get; }
        #endregion Commands
    }
    #endregion Class PaneViewModelBase
}
