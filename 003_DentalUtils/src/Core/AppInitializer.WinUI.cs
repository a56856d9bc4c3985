/*
 * Holds the lazily created application singleton and its startup sequence. The private constructor
 * registers the language, country, license and cache data services, creates the main
 * SmartNavigator and installs the closing hook. InitAsync then runs a fixed order of steps: frame
 * and brand config, then theme, language, resources and window size, then login-time services and
 * the caller's afterInit callback. IsInitialized is set only after the whole sequence, so later
 * InitAsync calls skip it unless forced, and a run that throws leaves it false.
 */
using Dental.Utils.Keyboard;
using Dental.Utils.BrandManagement;
using Dental.Utils.Controls;
using Dental.Utils.ErrorHandling;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.ViewManagement;
using WinRT;
using Dental.Utils.Core.IO;
using Dental.Utils.Core.DataServices;
using Dental.Utils.DataServices;
using Windows.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Dispatching;
using Dental.Utils.Core.Async;
using Dental.Utils.Managing;
using Dental.Utils.LibraryReaders;
using Dental.Utils.Portal;

namespace Dental.Utils.Core
{
    public partial class AppInitializer
    {
        #region class constructor

        public readonly SmartNavigator SN;

        #endregion

        #region singleton

        /// <summary>
        /// The explicit static constructor makes the runtime create the instance on first access to
        /// Instance, once, under the type-initialization lock.
        /// </summary>
        private class Nested
        {
            internal static readonly AppInitializer SingletonInstance;

            static Nested()
            {
                SingletonInstance = new AppInitializer();
            }
        }

        public static AppInitializer Instance => Nested.SingletonInstance;

        #endregion

        #region instance variables

        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Null until InitializeTransferQueueAsync runs, which InitInternalAsync calls only outside
        /// WorkTypeEditor mode.
        /// </summary>
        public DataTransferQueue Queue { get; private set; }

        private Func<AppInitializer, Task> _afterInit;

        #endregion

        #region data services

        /// <summary>
        /// Services refreshed together by RefreshDSsAsync during init; OrderFlowDataService is
        /// appended in MGR mode before that refresh.
        /// </summary>
        public readonly System.Collections.Generic.List<IDataService> InitDSs = new();

        #endregion

        #region private initiatization methods

        private AppInitializer()
        {
            // page Initializator
            InitDSs.Add(LanguageDataService.Instance);
            InitDSs.Add(CountryDataService.Instance);

            // check licences for current app
            InitDSs.Add(LicenseDataService.Instance);

            // caches
            InitDSs.Add(LocalCacheDataService.Instance);
            InitDSs.Add(RemoteCacheDataService.Instance);

            // creater smart navigator
            SN = new SmartNavigator(null)
            {
                IsMainInstance = true
            };

            // install closing hook
            AppLifetime.InstallClosingHook();
        }

        #endregion

        #region initialize method

        /// <summary>
        /// force only clears IsInitialized so the sequence runs again; without it, a call after a
        /// successful run returns without doing anything.
        /// </summary>
        public async Task InitAsync(EAppMode appMode, Func<AppInitializer, Task> afterInit, Action onErrorAction, Action beforeLoginAction, bool force = false)
        {
            IsInitialized = force ? false : IsInitialized;
            await InitInternalAsync(appMode, afterInit, onErrorAction, beforeLoginAction);
        }

        private async Task InitInternalAsync(EAppMode appMode, Func<AppInitializer, Task> afterInit, Action onErrorAction, Action beforeLoginAction)
        {
            if (!IsInitialized)
            {
                RunningLog.Instance.WriteLine(@"Initializing root frame...");
                // Stored before any awaited step and invoked last, after the data service refresh.
                _afterInit = afterInit;
                InitRootFrame();

                RunningLog.Instance.WriteLine(@"Entering brand config initialization...");
                await BrandConfig.Instance.InitializeAsync();

                RunningLog.Instance.WriteLine(@"Entering app mode...");
                Resources.AppModeProperty.Set(appMode);

                // Read back from the property after Set, so this MGR branch and the WorkTypeEditor
                // check below both use the stored mode.
                if (Resources.AppModeProperty.Value == EAppMode.MGR)
                {
                    // initialize order flow data source
                    InitDSs.Add(OrderFlowDataService.Instance);
                }

                RunningLog.Instance.WriteLine(@"Initializing crash log...");
                await CrashErrorLog.Current.Initialize();

                // check errors
                CrashErrorLog.Current.OnErrorLogFound = onErrorAction;

                RunningLog.Instance.WriteLine(@"Reading theme customization file...");
                // load theme customization
                try
                {
                    var f = await (await OptionalPackages.GetResourcesRootFolderAsync()).TryGetFileAsync(@"AppResources\ThemeCustomization.xml");
                    await ThemeManager.Instance.LoadCustomizationAsync(f);
                }
                catch (Exception ex)
                {
                    RunningLog.Instance.LogException(ex);
                }

                RunningLog.Instance.WriteLine(@"Getting UI dispatcher...");
                AsyncTasks.GetDispatcher();

                RunningLog.Instance.WriteLine(@"Getting HW token...");
                // The token is acquired on the UI thread through RunInUIAsync, started from a pool
                // thread, and awaited before the theme steps continue.
                await Task.Run(() => AsyncTasks.RunInUIAsync(() =>
                {
                    (Application.Current as IWindowedApplication)?.AcquireHWToken();
                }));

                RunningLog.Instance.WriteLine(@"Setting theme...");
                StateIconConverter12.SetTheme();
                StateIconConverter22.SetTheme();

                RunningLog.Instance.WriteLine(@"Initializing default language...");
                InitDefaultLanguage();

                RunningLog.Instance.WriteLine(@"Initializing default language...");
                await Dental.Utils.LibraryReaders.LibraryReader.ReadLanguagesAsync();

                RunningLog.Instance.WriteLine(@"Initializing resources...");
                InitResources();

                RunningLog.Instance.WriteLine(@"Setting the title...");
                CustomTitleBarContent.Instance.ShowCustomTitleBar.Set(BrandConfig.GetBrandConfigBooleanValue(@"ShowVersionInTitleBar"));

                RunningLog.Instance.WriteLine(@"Checking broad file system access...");

                RunningLog.Instance.WriteLine(@"Initializing theme resources...");
                // Called with defaults, so the image cache and the worktype view cache are both
                // rebuilt.
                await InitThemeResourcesAsync();

                RunningLog.Instance.WriteLine(@"Setting preferred window size...");
                SetPreferredWindowSize();

                RunningLog.Instance.WriteLine(@"Getting the root folder...");
                await DataStorage.GetRootFolderAsync();

                // WorkTypeEditor mode skips the login action, user token, transfer queue and
                // data-service refresh, so Queue is not created there.
                if (Resources.AppModeProperty.Value != EAppMode.WorkTypeEditor)
                {
                    RunningLog.Instance.WriteLine(@"Executing actions before login...");
                    beforeLoginAction?.Invoke();

                    RunningLog.Instance.WriteLine(@"Getting user token...");
                    await UserAccount.Instance.UserTokenCache.GetAsync();

                    RunningLog.Instance.WriteLine(@"Initializing transfer queue...");
                    await InitializeTransferQueueAsync();

                    RunningLog.Instance.WriteLine(@"Refreshing language, country and license DSs...");
                    await AllDataServices.Instance.RefreshDSsAsync(false, InitDSs);
                }

                RunningLog.Instance.WriteLine(@"Invoking after-init steps...");
                // afterInit may be null or may return null; both cases skip the await.
                Task afterInitTask = _afterInit?.Invoke(this);
                if (afterInitTask != null)
                {
                    await afterInitTask;
                }

                IsInitialized = true;
            }
        }

        public async Task InitializeTransferQueueAsync()
        {
            Queue = await DataTransferQueue.InitializeAsync(@"_Queue_.bin");
        }

        /// <summary>
        /// Points SN at the window's root Frame, creating one when the content is not a Frame, then
        /// hooks keyboard handling and navigation failures and shows SplashScreen. MainWindow must
        /// be non-null, because its Content is read directly.
        /// </summary>
        public void InitRootFrame()
        {
            Window mainWindow = MainWindow;
            Frame rootFrame = mainWindow.Content as Frame;
            // Set even when the content is not a Frame, then overwritten below once a new frame
            // exists.
            SN.NavigationFrame = rootFrame;

            // Do not repeat app initialization when the Window already has content
            if (rootFrame != null)
            {
                KeyboardController.Instance.SwitchTo(rootFrame);
                rootFrame.NavigationFailed += OnNavigationFailed;

                rootFrame.Navigate(typeof(SplashScreen));

                return;
            }

            // Create a Frame to act as the navigation context and navigate to the first page
            rootFrame = new Frame();
            SN.NavigationFrame = rootFrame;

            // Place the frame in the current Window
            mainWindow.Content = rootFrame;

            KeyboardController.Instance.SwitchTo(rootFrame);

            rootFrame.NavigationFailed += OnNavigationFailed;

            rootFrame.Navigate(typeof(SplashScreen));
        }

        public static Window MainWindow => (Application.Current as IWindowedApplication)?.MainWindow;

        /// <summary>
        /// IntPtr.Zero when the application does not implement IWindowedApplication.
        /// </summary>
        public static IntPtr WindowHandle => (Application.Current as IWindowedApplication)?.WindowHandle ?? IntPtr.Zero;

        /// <summary>
        /// Turns a navigation failure into an exception naming the page type's full name.
        /// </summary>
        void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            throw new Exception(@"Failed to load Page " + e.SourcePageType.FullName);
        }

        #endregion

        #region initial language operations

        /// <summary>
        /// Acts only when no language is stored: English becomes the UI language override and is
        /// saved, so a stored choice on later launches is left alone.
        /// </summary>
        private void InitDefaultLanguage()
        {
            if (SettingsStoreBase.Language is null)
            {
                ApplicationLanguages.PrimaryLanguageOverride = @"en";
                SettingsStoreBase.Language = @"en";
            }
        }

        public void InitResources()
        {
            Resources.Init(Application.Current.Resources);
        }

        /// <summary>
        /// Merges the brand defaults, then the light or dark file, then the control styles, on the
        /// UI thread; in XAML lookup later merged dictionaries win on duplicate keys, so the theme
        /// file overrides the defaults. ElementTheme.Default merges nothing. Icon caches are
        /// rebuilt whatever the theme, and any exception is logged rather than raised.
        /// </summary>
        public async Task InitThemeResourcesAsync(bool isMGR = true, bool withIcons = true)
        {
            try
            {
                var themeMode = Themer.Instance.GetAppTheme();
                if (themeMode == ElementTheme.Light)
                {
                    await AsyncTasks.RunInUIAsync(() =>
                    {
                        MergeThemeDictionary(@"Theme/Default/Theme.xaml"); // default settings for the brand
                        MergeThemeDictionary(@"Theme/Light/Theme.xaml"); // light theme settings
                        MergeThemeDictionary(@"Theme/Default/ThemeControls.xaml"); // my controls
                    });
                }
                else if (themeMode == ElementTheme.Dark)
                {
                    await AsyncTasks.RunInUIAsync(() =>
                    {
                        MergeThemeDictionary(@"Theme/Default/Theme.xaml"); // default settings for the brand
                        MergeThemeDictionary(@"Theme/Dark/Theme.xaml"); // dark theme settings
                        MergeThemeDictionary(@"Theme/Default/ThemeControls.xaml"); // my controls
                    });
                }

                // refresh icons cache
                if (withIcons)
                {
                    await ImageLoader.InitCacheAsync();
                    if (isMGR)
                    {
                        await ToothWorktypeViewControl.InitCacheAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// On the first launch, judged by the launchedWithPrefSize setting, it records a 100x100
        /// preferred size and marks the setting; the windowing mode is then set to Auto on every
        /// call, the first included.
        /// </summary>
        private void SetPreferredWindowSize()
        {
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            if (localSettings.Values[@"launchedWithPrefSize"] == null)
            {
                // Add preferred launch view size to settings
                ApplicationView.PreferredLaunchViewSize = new Windows.Foundation.Size(100, 100);
                ApplicationView.PreferredLaunchWindowingMode = ApplicationViewWindowingMode.PreferredLaunchViewSize;
                localSettings.Values[@"launchedWithPrefSize"] = true;
            }
            ApplicationView.PreferredLaunchWindowingMode = ApplicationViewWindowingMode.Auto;
        }

        internal static void MergeThemeDictionary(string fName)
        {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(@"ms-appx:///AppResources/" + fName, UriKind.RelativeOrAbsolute) });
        }

        #endregion
    }
}
