using Dental.CAD.Core;
using Dental.CAD.Manager;
using Dental.CAD.Models;
using Dental.CAD.Pages;
using Dental.CAD.ViewModels;
using Dental.CAD.XMLUtils;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.External;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Project;
using Dental.Utils.ViewModels;
using Dental.VisLib.XMLUtils;
using Dental.VisLibPP.Application3D;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Windows.ApplicationModel.Activation;
using Windows.Globalization;
using Windows.Storage;
using Windows.System.Profile;
using WinRT.Interop;
using ELicense = Dental.Utils.License.ELicense;
using LicenseTools = Dental.Utils.License.LicenseTools;
using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.CAD
{
    using AppResources = Dental.Utils.Resources;
    /// <summary>
    /// The start of the program: reads the command line, opens the main window and leads through
    /// module, project and history selection into the steps of the chosen module. Every page it
    /// opens passes the navigation redirectors, which keep the licence check in force.
    /// </summary>
    public partial class App : Application, IWindowedApplication
    {
        #region Command line

        /// <summary>
        /// Switches are written "-name:value"; any other argument is a file to open.
        /// </summary>
        private const string ModeSwitch = "-mode:";
        private const string IDSwitch = "-id:";
        private const string SceneSwitch = "-scene:";

        /// <summary>
        /// The files the program was started with, in the order given.
        /// </summary>
        public static readonly List<LTSFile> Arguments = new();

        private EAppMode? _modeSwitch;
        private Guid? _idSwitch;
        private LTSFile _fileSwitch;
        private LTSFolder _sceneSwitch;

        #endregion

        #region Windows path limit

        private const int MaxPath = 260;

        #endregion

        private MainWindow _window;
        private string _projectName;
        private string _encodeProjectsPath;
        private readonly Dictionary<EAppMode, ELicense> _fetchedLicenses = new();

        public App()
        {
            InitializeComponent();
        }

        public static new App Current => (App)Application.Current;

        #region State of the session

        public D3DApp D3DMain { get; set; }

        public MainViewModel MainViewModel { get; internal set; }

        public readonly Property<ProjectFile> ProjectFile = new();

        public LTSFile StartFile { get; set; }

        public readonly Property<bool> ActivatedByFiles = new();

        public readonly Property<string> SceneName = new();

        /// <summary>
        /// Folder name of the opened history, below the history directory.
        /// </summary>
        public string HistoryVersion { get; set; }

        /// <summary>
        /// True when the start file set the language; the settings then do not offer a choice.
        /// </summary>
        public readonly Property<bool> IsLanguageFromDentalProjectFile = new();

        public XMLModule XMLModule { get; set; }

        public XMLModuleConfigurations ModuleConfiguration { get; private set; }

        /// <summary>
        /// Raised when a fetched licence differs from the one fetched before.
        /// </summary>
        public readonly AsyncEventHandler LicensesChangedAsync = new();

        /// <summary>
        /// Builds the step list of a module for the step sequence.
        /// </summary>
        public static readonly Lazy<WorkFlowBuilder> WorkFlow = new(() => new WorkFlowBuilder());

        public class WorkFlowBuilder
        {
            public List<Step> InitMainFlow(XMLModule module) => StepSequence.GetStepSequenceListFrom(module);
        }

        #endregion

        #region Launch

        protected override async void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            _window = new MainWindow();
            var activation = AppInstance.GetCurrent().GetActivatedEventArgs();
            // A second instance hands its activation to the running one and ends there.
            if (!WindowExtensions.IsMainInstance(_window, WindowHandle, activation))
                return;

            WindowExtensions.SetIcon(AppWindow);
            _window.Activate();
            // Closing the window asks the exit checks (e.g. unsaved work) before the program ends.
            AppLifetime.InstallClosingHook();

            await AppInitializer.Instance.InitAsync(EAppMode.NULL, async _ => await AfterInitAsync(activation), null, null);
        }

        /// <summary>
        /// Runs once the common start-up is done: the redirectors go in before the first page, then
        /// the command line is read and module selection opens. A mode switch makes module
        /// selection open that module at once.
        /// </summary>
        private async Task AfterInitAsync(AppActivationArguments activation)
        {
            Redirectors.Instance.Initialized = true;
            InitSteps.Instance.Initialized = true;

            await LoadModuleConfigurationFile();
            await ReadCommandLineAsync(activation);
            SetApplicationTitle();

            await ToModuleSelectionAsync();
        }

        private async Task ReadCommandLineAsync(AppActivationArguments activation)
        {
            var files = new List<LTSFile>();

            // Opened through a file association: the files come with the activation.
            if (activation?.Kind == ExtendedActivationKind.File && activation.Data is IFileActivatedEventArgs fileArgs)
            {
                foreach (var item in fileArgs.Files.OfType<StorageFile>())
                {
                    if (await LTSFile.FromUWPAsync(item) is { } f)
                        files.Add(f);
                }
            }

            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                if (arg.StartsWith(ModeSwitch, StringComparison.OrdinalIgnoreCase))
                    _modeSwitch = TranslateAppMode(arg.Substring(ModeSwitch.Length)) is var mode && mode != EAppMode.NULL ? mode : null;
                else if (arg.StartsWith(IDSwitch, StringComparison.OrdinalIgnoreCase))
                    _idSwitch = Guid.TryParse(arg.Substring(IDSwitch.Length), out var id) ? id : null;
                else if (arg.StartsWith(SceneSwitch, StringComparison.OrdinalIgnoreCase))
                    _sceneSwitch = await LTSFolder.TryGetFolderFromPathAsync(arg.Substring(SceneSwitch.Length));
                else if (await LTSFile.TryGetFileFromPathAsync(arg) is { } f)
                    files.Add(f);
            }

            Arguments.Clear();
            Arguments.AddRange(files);
            StartFile = files.FirstOrDefault();
            ActivatedByFiles.Set(files.Count > 0);

            if (StartFile != null)
                await ReadStartFileAsync(StartFile);
        }

        /// <summary>
        /// A start file is named after its module, e.g. "case.bds", and holds the working folder
        /// and the language. Its project is preselected and loaded.
        /// </summary>
        private async Task ReadStartFileAsync(LTSFile file)
        {
            var mode = TranslateAppMode(file.Extension.TrimStart('.'));
            if (mode == EAppMode.NULL)
                return;

            _modeSwitch ??= mode;
            _fileSwitch = file;

            AppInfo_V1 info = null;
            try
            {
                info = await DataStorage.DeserializeXMLData<AppInfo_V1>(file);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
            }

            if (!string.IsNullOrEmpty(info?.Language))
            {
                ApplicationLanguages.PrimaryLanguageOverride = info.Language;
                IsLanguageFromDentalProjectFile.Set(true);
            }

            var folder = !string.IsNullOrEmpty(info?.WorkDir)
                ? await LTSFolder.TryGetFolderFromPathAsync(info.WorkDir.TrimEnd('\\'))
                : await file.TryGetParentAsync();
            if (_idSwitch == null && folder != null)
                _idSwitch = (await ProjectUtils.LoadProject(folder))?.Id.Value;
        }

        public EAppMode? GetModeSwitch() => _modeSwitch;

        public Guid? GetIDSwitch() => _idSwitch;

        public LTSFile GetFileSwitch() => _fileSwitch;

        public LTSFolder GetSceneSwitch() => _sceneSwitch;

        /// <summary>
        /// The switches serve one opening of a scene.
        /// </summary>
        public void ResetSwitches()
        {
            _modeSwitch = null;
            _idSwitch = null;
            _fileSwitch = null;
            _sceneSwitch = null;
        }

        /// <summary>
        /// Module short names are the names of the app modes; an unknown name gives NULL.
        /// </summary>
        public static EAppMode TranslateAppMode(string shortcut)
            => Enum.GetValues<EAppMode>().FirstOrDefault(m => string.Equals(m.ToString(), shortcut, StringComparison.OrdinalIgnoreCase), EAppMode.NULL);

        #endregion

        #region Modules

        /// <summary>
        /// Reads the list of modules the program carries.
        /// </summary>
        public async Task LoadModuleConfigurationFile()
        {
            await Task.Run(() =>
            {
                var asm = GetType().GetTypeInfo().Assembly;
                using var stream = asm.GetManifestResourceStream("Dental.CAD.ModuleConfig.config.xml");
                if (stream == null)
                {
                    RunningLog.Instance.WriteLine("Module configuration was not found!");
                    ModuleConfiguration = new XMLModuleConfigurations { ModuleConfigurations = new List<XMLModuleConfiguration>() };
                    return;
                }
                ModuleConfiguration = (XMLModuleConfigurations)new XmlSerializer(typeof(XMLModuleConfigurations)).Deserialize(stream);
            });
        }

        /// <summary>
        /// Reads the steps of the module of the current mode, after checking its libraries.
        /// </summary>
        public async Task LoadModuleAsync()
        {
            var mode = AppResources.AppModeProperty.Value;
            var config = ModuleConfiguration?.ModuleConfigurations.FirstOrDefault(o => o.Shortcut == mode.ToString());
            await ModuleManager.VerifyRequiredLibraries(config);
            XMLModule = XMLModuleReader.LoadFromXml<List<XMLModule>>(mode);
            SetApplicationTitle();
        }

        /// <summary>
        /// Hides remote library packages that only other modules of this program use.
        /// </summary>
        public async Task FilterOutAsync()
        {
            var keep = new[] { AppResources.AppModeProperty.Value, AppResources.PluginModeProperty.Value };
            var others = (ModuleConfiguration?.ModuleConfigurations ?? new List<XMLModuleConfiguration>())
                .Select(o => TranslateAppMode(o.Shortcut))
                .Where(m => m != EAppMode.NULL && !keep.Contains(m))
                .Distinct()
                .ToList();
            await AsyncTasks.RunInUIAsync(() => LocalCacheViewModel.SetFilterOut(others));
        }

        /// <summary>
        /// Switches to another module, which opens the given project and scene.
        /// </summary>
        public async Task SwitchModeToAsync(EAppMode mode, ProjectFile project, LTSFolder scene)
        {
            _modeSwitch = mode;
            _idSwitch = project?.Id.Value;
            _fileSwitch = project?.LazyFile.Value;
            _sceneSwitch = scene;
            await ToModuleSelectionAsync();
        }

        #endregion

        #region Navigation

        public Task ToModuleSelectionAsync()
        {
            AppInitializer.Instance.SN.NavigateTo<ModuleSelectionPage>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The redirectors choose project, history or demo selection for the mode and licence.
        /// </summary>
        public static Task ToProjectSelectionAsync()
        {
            AppInitializer.Instance.SN.NavigateTo<ProjectSelectionPage>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Without the history feature the module starts at once, unless force asks for the
        /// selection page.
        /// </summary>
        public static async Task CheckAndShowHistorySelectionPage(bool force)
        {
            if (!force && !FeatureManager.HistoryFeature.Value)
            {
                await SetUpMainPage();
                return;
            }
            AppInitializer.Instance.SN.NavigateTo<HistorySelectionPage>();
        }

        /// <summary>
        /// Opens the main page; each opening builds the steps of the current module.
        /// </summary>
        public static async Task SetUpMainPage()
        {
            var app = Current;
            var vm = await AsyncTasks.RunInUIAsync(() =>
            {
                var page = MainPage.Instance;
                if (app.MainViewModel == null)
                {
                    app.MainViewModel = new MainViewModel();
                    page.TypedDataContext = app.MainViewModel;
                }
                AppInitializer.Instance.SN.NavigateTo(page);
                return app.MainViewModel;
            });
            await vm.PublicInitializeAsync();
        }

        public void GoBack() => AppInitializer.Instance.SN.NavigateBack();

        #endregion

        #region Projects

        /// <summary>
        /// Opens the project of a project file, or the latest project of a folder, in history
        /// selection.
        /// </summary>
        public async Task LoadProjectFiles(string path)
        {
            var folder = await LTSFolder.TryGetFolderFromPathAsync(path);
            ProjectFile project;
            if (folder != null)
            {
                var projects = new List<ProjectFile>();
                foreach (var f in await folder.GetFoldersAsync())
                {
                    if (await ProjectUtils.LoadProject(f) is { } p)
                        projects.Add(p);
                }
                project = projects.OrderByDescending(p => p.Modified.Value ?? p.Created.Value ?? DateTime.MinValue).FirstOrDefault();
            }
            else
            {
                var file = await LTSFile.TryGetFileFromPathAsync(path);
                var parent = file == null ? null : await file.TryGetParentAsync();
                project = parent == null ? null : await ProjectUtils.LoadProject(parent);
            }

            _idSwitch = project?.Id.Value;
            _fileSwitch = project?.LazyFile.Value;
            ProjectFile.Set(project);
            await CheckAndShowHistorySelectionPage(false);
        }

        /// <summary>
        /// The project's name goes into the window title.
        /// </summary>
        public static async Task ExtractAndPublishProjectName()
        {
            var app = Current;
            var name = app.ProjectFile.Value?.Name.Value;
            if (string.IsNullOrEmpty(name))
                name = await ProjectUtils.GetProjectNameSuggestionAsync(DataStorage.ProjectFolder.Value, app.StartFile?.DisplayName ?? string.Empty);
            app._projectName = name;
            app.SetApplicationTitle();
        }

        /// <summary>
        /// Reads the project of the project folder when none is selected, and the scanner's jaw
        /// information beside it.
        /// </summary>
        public async Task ReadProjectInfoAsync()
        {
            var folder = DataStorage.ProjectFolder.Value;
            if (folder == null)
                return;

            if (ProjectFile.Value == null)
                ProjectFile.Set(await ProjectUtils.LoadProject(folder));

            var hdpp = (await folder.GetFilesAsync()).FirstOrDefault(f => string.Equals(f.FileType, ".hdpp", StringComparison.OrdinalIgnoreCase));
            if (hdpp != null)
                SettingsManager.ExtractInformamtionFrom(await DataStorage.DeserializeXMLData<HyperDentXmlInfo>(hdpp));
        }

        /// <summary>
        /// Takes over the treatments of the project that the current module works on.
        /// </summary>
        public async Task ReadTreatmentsAsync()
        {
            var project = ProjectFile.Value;
            if (project == null)
                return;

            var sm = SettingsManager.Instance;
            switch (AppResources.AppModeProperty.Value)
            {
                case EAppMode.BDS:
                    await sm.ExtractTalritixRelatedInfo(project);
                    break;
                case EAppMode.GNA:
                    await sm.ExtractGnathometerRelatedInfo(project);
                    break;
                case EAppMode.CUT:
                    await sm.ExtractCustomTrayRelatedInfo(project);
                    break;
            }
            SettingsManager.ExtractJawHasWorktypeInfo(project);
        }

        /// <summary>
        /// The project folder below the root must stay within the Windows path limit.
        /// </summary>
        public static async Task<bool> CheckMaxPath(string projectFolder)
        {
            var root = await DataStorage.GetRootFolderAsync();
            return root != null && Legacy.CombinePaths(root.Path, projectFolder).Length < MaxPath;
        }

        #endregion

        #region Licences

        public ELicense GetLicenseOf(EAppMode mode)
            => LicenseDataService.Instance.GetModuleLicenseMapNoWait(mode.ToString()).Value.ActualLicense.Value;

        /// <summary>
        /// Asks the licence service for the licence of a mode; listeners hear of it only when it
        /// changed, so a listener may fetch again.
        /// </summary>
        public async Task FetchLicenseOfAsync(EAppMode mode)
        {
            var license = await LicenseDataService.Instance.CheckLicenseAsync(mode.ToString());
            var actual = license.ActualLicense.Value;
            bool changed;
            lock (_fetchedLicenses)
            {
                changed = !_fetchedLicenses.TryGetValue(mode, out var old) || old != actual;
                _fetchedLicenses[mode] = actual;
            }
            if (changed)
                await LicensesChangedAsync.InvokeAsync();
        }

        /// <summary>
        /// Sets the licence the program runs under, e.g. down to demo when the history can't be
        /// written.
        /// </summary>
        public async Task SetLicenseAsync(ELicense license)
        {
            AppResources.AppLicenseProperty.Value.ActualLicense.Set(license);
            AppResources.AppLicenseProperty.UpdateSelfAndDependent();
            await LicensesChangedAsync.InvokeAsync();
        }

        /// <summary>
        /// Checks the licence of the current mode at the licence service and offers a newer
        /// version; a mandatory update ends the program.
        /// </summary>
        public async Task CheckLicenseAndUpdates()
        {
            var license = await LicenseDataService.Instance.CheckLicenseAsync(AppResources.AppModeProperty.Value.ToString());
            AppResources.AppLicenseProperty.Set(license);
            await LicensesChangedAsync.InvokeAsync();

            if (await LicenseTools.CheckUpdate(license) && license.MinVersion.Value > AppResources.AppVersion)
            {
                Exit();
                return;
            }

            // Encode waits for its activation before it opens the projects it was given.
            if (_encodeProjectsPath is { } path && await IsEncodeActivated())
            {
                _encodeProjectsPath = null;
                await LoadProjectFiles(path);
            }
        }

        /// <summary>
        /// Encode runs for a signed-in user whose Encode licence is valid or in its grace period.
        /// </summary>
        public async Task<bool> IsEncodeActivated()
        {
            if (!UserAccount.Instance.IsLoggedIn.Value)
                return false;
            await FetchLicenseOfAsync(EAppMode.ENC);
            return GetLicenseOf(EAppMode.ENC) is ELicense.Valid or ELicense.GracePeriod;
        }

        /// <summary>
        /// In Encode mode, leads to sign-in or activation when Encode is not activated. Returns
        /// true when it opened one of them, so the caller stops. Without forceShow a user who is
        /// not signed in is left where he is.
        /// </summary>
        public async Task<bool> CheckEncodeActivation(string path = null, string email = null, bool allowExceptions = true, bool forceShow = true)
        {
            if (AppResources.AppModeProperty.Value != EAppMode.ENC)
                return false;
            try
            {
                if (await IsEncodeActivated())
                    return false;

                if (path != null)
                    _encodeProjectsPath = path;

                var sn = AppInitializer.Instance.SN;
                if (!UserAccount.Instance.IsLoggedIn.Value)
                {
                    if (!forceShow)
                        return false;
                    sn.NavigateTo<LoginPage>();
                    return true;
                }

                var vm = new ActivationPageViewModel();
                vm.IsActivationOnlyMode.Set(true);
                vm.Email.Set(email ?? UserAccount.Instance.User.Value?.EMail.Value);
                sn.NavigateTo<ActivationPage, ViewModelBase>(vm);
                return true;
            }
            catch (Exception ex) when (!allowExceptions)
            {
                RunningLog.Instance.LogException(ex);
                return false;
            }
        }

        #endregion

        #region Window

        /// <summary>
        /// The title names the project, the module and expert mode.
        /// </summary>
        public void SetApplicationTitle()
        {
            var module = XMLModule?.DisplayInformation is { Length: > 0 } d ? AppResources.GetStringOrDefault(d, d) : null;
            if (SettingsStoreCAD.ExpertMode)
                module = string.Join(" ", new[] { module, AppResources.GetStringOrDefault("TitleBar_ExpertMode", "Expert") }.Where(s => !string.IsNullOrEmpty(s)));

            var title = CustomTitleBarContent.Instance;
            title.SetTitle.Set(_projectName);
            title.AppSubTitle.Set(module);
            AsyncTasks.RunInUINoWait(() => SetTitle(title.CustomTitleBarText.Value));
        }

        public Window MainWindow => _window;

        public nint WindowHandle => _window == null ? IntPtr.Zero : WindowNative.GetWindowHandle(_window);

        public WindowId WindowId => Win32Interop.GetWindowIdFromWindow(WindowHandle);

        public AppWindow AppWindow => AppWindow.GetFromWindowId(WindowId);

        public void SetTitle(string t)
        {
            if (_window != null)
                _window.Title = t;
        }

        public HardwareToken HWToken { get; private set; }

        public void AcquireHWToken() => HWToken = HardwareIdentification.GetPackageSpecificToken(null);

        #endregion
    }
}
