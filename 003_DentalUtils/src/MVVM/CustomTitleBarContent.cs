/*
 * Singleton view model for the main window's title bar: whether content extends into it, which
 * element serves as it, and the text shown. The title text is recomputed from SetTitle and
 * AppSubTitle, together with the package display name and the package version read once at
 * construction. Window changes are posted to the UI thread.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Windows.ApplicationModel;

namespace Dental.Utils.MVVM
{
    [Singleton]
    public partial class CustomTitleBarContent : ViewModelBase
    {
        public readonly UIProperty<string> CustomTitleBarText;
        public readonly Property<string?> SetTitle;

        public readonly Property<string?> AppSubTitle;
        public readonly UIPropertyS<bool> ShowCustomTitleBar;
        public readonly UIPropertyS<Boolean> TestAutomationConsoleAvailable;
        public readonly UIPropertyC<FrameworkElement?> ActualTitleBar;

        public static CustomTitleBarContent Instance => Nested.SingletonInstance;
        private CustomTitleBarContent()
        {
            var version = Package.Current.Id.Version;

            this.TestAutomationConsoleAvailable = new(UID(nameof(this.TestAutomationConsoleAvailable)), args: UIAutoCompute.Get(TestAutomation.ChangesCapture.Instance.Enabled));
            // The callback hands the property's current element to the main window as its title
            // bar, on the UI thread.
            this.ActualTitleBar = new(UID(nameof(ActualTitleBar)), dependencies: new((_, _, self) =>
            {
                AsyncTasks.RunInUINoWait(() =>
                {
                    Core.AppInitializer.MainWindow?.SetTitleBar(self.Value);
                });
            }));
            this.ShowCustomTitleBar = new(UID(nameof(ShowCustomTitleBar)), args: new((_, _, self) =>
            {
                AsyncTasks.RunInUINoWait(() =>
                {
                    Core.AppInitializer.MainWindow.ExtendsContentIntoTitleBar = self.Value;
                });
            }));

            // Null is stored as an empty string, so the composed text only needs empty checks.
            this.SetTitle = new(syncCtorArgs: new((String? value, PropertyBase<String?> _) => value ?? string.Empty));
            this.AppSubTitle = new(syncCtorArgs: new((String? value, PropertyBase<String?> _) => value ?? string.Empty));
            this.CustomTitleBarText = new(UID(nameof(CustomTitleBarText)), args: UIAutoCompute.Get(
                this.SetTitle, this.AppSubTitle, (String? t, String? subTitle) =>
            {
                var txt = Package.Current.DisplayName ?? "";

                if (!string.IsNullOrEmpty(subTitle))
                    txt += " " + subTitle;

                var value = $"{txt} - {Resources.GetStringOrDefault("TitleBar_Build", "Build")} {version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                if (!string.IsNullOrEmpty(t))
                    value = t + " - " + value;
                return value;
            }));
        }

        private class Nested
        {
            internal static readonly CustomTitleBarContent SingletonInstance = new CustomTitleBarContent();

            static Nested()
            {
            }
        }
    }
}
