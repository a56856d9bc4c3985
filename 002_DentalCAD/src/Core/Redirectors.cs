/*
 * Holds the navigator's redirectors. Each one looks at the page type being navigated to and
 * returns null to let navigation proceed, or a Redirect naming another page, optionally with a
 * view model and a follow-up step. The singleton constructor registers them with the navigator in
 * a fixed order. Each redirector reads shared application state: licence, app mode, login status,
 * the start file and the data root folder.
 */
using Dental.CAD.Logic.ModulesPlugins;
using Dental.CAD.Manager;
using Dental.CAD.Pages;
using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.License;
using Dental.Utils.Pages;
using Dental.VisLibPP.FileFormats;
using System;
using System.Linq;
using System.Text;
using Windows.Graphics.Printing3D;
using Dental.Utils.MVVM;
using Dental.Utils.ViewModels;
using static Dental.Utils.MVVM.SmartNavigator;

namespace Dental.CAD.Core
{
    [Singleton]
    public class Redirectors
    {
        public bool Initialized { get; set; }

        public static Redirectors Instance => Nested.SingletonInstance;
        private class Nested
        {
            public Nested() { }

            static internal readonly Redirectors SingletonInstance = new Redirectors();
        }

        /// <summary>
        /// Start file extensions, compared case-insensitively, that let the application run without
        /// a data root folder. For example, a start file ending in .pmp matches .PMP, so no
        /// redirect to the demo page happens.
        /// </summary>
        public string[] AllowedProjectExtensions = { ".BDS", ".FCT", ".PMP", ".EDT", ".PRS", ".TRX", ".ZFXENC", ".dentalProject", ".GNA", ".CUT" };
        

        /// <summary>
        /// Registered in this order: settings view model, licence, login in Encoding mode, data folder, then project
        /// selection.
        /// </summary>
        private Redirectors()
        {
            AppInitializer.Instance.SN.AddRedirector(RedirectSettingsToOwnViewModel);
            AppInitializer.Instance.SN.AddRedirector(RedirectIfNoLicense);
            AppInitializer.Instance.SN.AddRedirector(RedirectEncodeIfNotLoggedIn);
            AppInitializer.Instance.SN.AddRedirector(RedirectIfNoRootFolder);
            AppInitializer.Instance.SN.AddRedirector(RedirectToProjectSelection);
        }

        /// <summary>
        /// The shared settings page has no view model of its own; this program's settings page
        /// makes a SettingsViewModel and holds the shared page.
        /// </summary>
        private Redirect? RedirectSettingsToOwnViewModel(Type? t)
            => t == typeof(Dental.Utils.Pages.SettingsPage) ? new Redirect(true, new Navigation(typeof(Dental.CAD.Pages.SettingsPage), null)) : null;

        /// <summary>
        /// Sends the user to the login page only when the app mode is ENC and no user is logged in.
        /// Module selection, password reset, registration and activation are exempt, so those pages
        /// stay reachable without a login.
        /// </summary>
        private Redirect? RedirectEncodeIfNotLoggedIn(Type? t)
        {
            if (t == typeof(ModuleSelectionPage) || t == typeof(ResetPasswordPage) || t == typeof(Dental.CAD.Pages.RegistrationPage) || t == typeof(Dental.CAD.Pages.ActivationPage)) return null;
            if (Dental.Utils.Resources.AppModeProperty.Value != EAppMode.ENC) return null;
            if (UserAccount.Instance.IsLoggedIn.Value) return null;
            return new Redirect(true, new Navigation(typeof(LoginPage), null));
        }

        /// <summary>
        /// Only Valid and GracePeriod pass. Any other licence, such as Trial, opens
        /// settings at the activation page unless OperateWithoutLicense is set. Module selection is
        /// always exempt.
        /// </summary>
        private Redirect? RedirectIfNoLicense(Type? t)
        {
            if (t == typeof(ModuleSelectionPage)) return null;
            if (Resources.OperateWithoutLicense.Value) return null;

            switch (Resources.AppLicense)
            {
                case ELicense.Valid:
                case ELicense.GracePeriod:
                    return null;
            }

            return new Redirect(true, new Navigation(typeof(Dental.CAD.Pages.SettingsPage), null), Dental.Utils.Pages.SettingsPage.NavigateTo<Dental.Utils.Pages.ActivationPage>);
        }

        /// <summary>
        /// The target type is not consulted, so this check applies to every navigation. It
        /// redirects to the demo page when there is no raw root folder and either there is no start
        /// file or the start file's extension is in neither the allowed list nor the geometry
        /// manager's supported list and is not .zvw. Because &amp;&amp; binds tighter than ||, the
        /// .zvw test only applies when a start file exists.
        /// </summary>
        private Redirect? RedirectIfNoRootFolder(Type? t)
        {
            LTSFile f = App.Current.StartFile;
            return DataStorage.GetRawRootFolder() == null &&
                (f == null || (!AllowedProjectExtensions.Any(ext => string.Equals(f.Extension, ext, StringComparison.OrdinalIgnoreCase)) && 
                               !GeometryManager.EnumSupportedExtensions().Any(ext => string.Equals(f.Extension, ext, StringComparison.OrdinalIgnoreCase)))
                               && !string.Equals(f.Extension, ".zvw", StringComparison.OrdinalIgnoreCase)
                ) ?
                new Redirect(true, new Navigation(typeof(DemoPage), null)) : null;
        }

        /// <summary>
        /// Applies only to navigations toward one of the three selection pages, and replaces the
        /// target with the page that fits the licence and app mode. A Trial licence gets the demo
        /// selection page when the history feature is on. Without that feature it goes to
        /// activation, unless operating without a licence is set, in which case navigation proceeds
        /// unchanged. Any other licence gets project selection in the six modes listed and history
        /// selection in every other mode.
        /// </summary>
        private Redirect? RedirectToProjectSelection(Type? t)
        {
            if (t != typeof(HistorySelectionPage) && t != typeof(ProjectSelectionPage) && t != typeof(DemoSelectionPage)) return null;

            ELicense lic = Resources.AppLicenseProperty.Value.ActualLicense.Value;
            EAppMode m = Dental.Utils.Resources.AppModeProperty.Value;
            Type tt;
            if (lic == ELicense.Trial)
            {
                if (FeatureManager.HistoryFeature.Value) tt = typeof(DemoSelectionPage);
                else
                {
                    if (Resources.OperateWithoutLicense.Value) return null;
                    return new Redirect(true, new Navigation(typeof(Dental.CAD.Pages.SettingsPage), null), Dental.Utils.Pages.SettingsPage.NavigateTo<Dental.Utils.Pages.ActivationPage>);
                }

            }
            else switch (m)
            {
                case EAppMode.Designing:
                case EAppMode.Planning:
                case EAppMode.Evaluation:
                case EAppMode.DentalStudio:
                case EAppMode.StencilEditor:
                case EAppMode.PRS:
                    tt = typeof(ProjectSelectionPage);
                    break;
                default:
                    tt = typeof(HistorySelectionPage);
                    break;
            }

            // Example: with a Trial licence and history on, navigating to DemoSelectionPage
            // passes. Navigating to ProjectSelectionPage is redirected to DemoSelectionPage.
            if (tt == t) return null;

            // The view model repeats the licence and mode test so that it matches the chosen page.
            // In the Trial case, only the demo selection page can reach this point.
            AsyncInitViewModel avm = lic == ELicense.Trial ?
                new DemoSelectionViewModel() :
                (m == EAppMode.Designing || m == EAppMode.Planning || m == EAppMode.Evaluation || m == EAppMode.DentalStudio || m == EAppMode.StencilEditor || m == EAppMode.PRS) ?
                    new ProjectSelectionViewModel() : new HistorySelectionViewModel();
            return new Redirect(true, new Navigation(tt, avm));
        }
	}
}
