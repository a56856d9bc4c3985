/*
 * Settings page that stores its latest instance statically so a static call can switch the
 * sub-page shown in its frame by type name.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.ViewModels;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Pages
{
    public sealed partial class SettingsPage : SettingsPageT
    {
        private static SettingsPage _staticInstance;
        public SettingsPage()
        {
            // Each new page replaces the stored instance, so NavigateTo targets the most recent
            // one.
            _staticInstance = this;
        }
        public static void NavigateTo<T>() where T : Page
        {
            // Runs on the UI thread and does nothing before any page exists; "Manager" and "CAD"
            // become "Utils", so Dental.CAD.Pages.X yields Dental.Utils.Pages.X.
            AsyncTasks.RunInUINoWait(() => { _staticInstance?.Data.Entity?.SubPage.Set(typeof(T).FullName?.Replace("Manager", "Utils", StringComparison.OrdinalIgnoreCase)?.Replace("CAD", "Utils", StringComparison.OrdinalIgnoreCase)); });
        }
        protected override void OnDataContextChanged(SettingsViewModelBase vm)
        {
            vm.Frame.Set(ContentFrame);
            // Each new view model starts on the project setup sub-page.
            vm.SubPage.Set("Dental.Utils.Pages.SettingsProjectSetupPage");
        }
        protected override void InitComponents()
        {
            this.InitializeComponent();
        }
    }
}
