/*
 * The view model behind the settings pages. Its constructor builds a large set of observable UI
 * properties, most either computed from the current app mode and brand configuration or wired with
 * change callbacks that write straight into the settings store. Graphics options and a preset
 * index stay in step in both directions: picking a preset copies its four values, and each change
 * to a single value recomputes which preset, if any, still matches. InitializeAsync loads
 * language, theme, dental notation and the data root path. SaveSettings writes the remaining
 * values back and reports whether the theme changed. NavigateBackAsync and the static GoBackAsync
 * save first and then invoke a replaceable back-navigation delegate.
 */
using Dental.Manager.ViewModels;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.ErrorHandling;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.LibraryReaders;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.TestAutomation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.ApplicationModel;
using Windows.Globalization;

namespace Dental.Utils.ViewModels;



/// <summary>
/// Base class whose constructor does all the wiring. Subclasses supply the two login handlers and
/// can override SaveSettings, OnStartPageChange and OnLicenseChanged.
/// </summary>
public class SettingsViewModelBase : AsyncInitViewModelWithHelp
{


    /// <summary>
    /// Preset values in constructor order (oit, ssao, msaaIndex, gpuMemoryMb). HighQuality, Default
    /// and HighPerformance correspond to GraphicsProfileIndex 0, 1 and 2. SetProfileIndex uses 3
    /// when the current values match none of them.
    /// </summary>
    public static readonly GraphicsProfile HighQuality = new GraphicsProfile(true, true, 3, 1024);
    public static readonly GraphicsProfile Default = new GraphicsProfile(false, true, 1, 512);
    public static readonly GraphicsProfile HighPerformance = new GraphicsProfile(false, false, 0, 256);

    /// <summary>
    /// SSAO, OIT, MSAAIndex and GPUMemoryMB each call SetProfileIndex on change, so
    /// GraphicsProfileIndex follows them.
    /// </summary>
    public readonly UIPropertyS<bool> SSAO;
    public readonly UIPropertyS<bool> OIT;
    public readonly UIPropertyS<int> MSAAIndex;
    public readonly UIPropertyS<float> GPUMemoryMB;
    /// <summary>
    /// Valid values are 0 to 2 for the presets above and 3 for a custom mix.
    /// </summary>
    public readonly UIPropertyS<int> GraphicsProfileIndex;

    /// <summary>
    /// True only in MGR mode. ShowLibrarySettings, IsMigrateItemVisible, ShowInHouseMillingSettings
    /// and ShowCAMList are computed from it.
    /// </summary>
    public readonly UIPropertyS<bool> IsManager;

    public readonly UIPropertyS<bool> ShowLibrarySettings;
    public readonly UIPropertyS<bool> IsMigrateItemVisible;

    public readonly UIPropertyS<bool> HasLocalCache;

    public readonly UIPropertyS<bool> IsHelpDeskBrandDefined;

    public readonly UIPropertyS<bool> IsInHouseMillingBrandDefined;
    public readonly UIPropertyS<bool> ShowInHouseMillingSettings;

    public readonly UIPropertyS<bool> IsCAD;
    public readonly UIPropertyS<bool> IsRALTAREN;
    public readonly UIPropertyS<bool> IsExperted;
    public readonly UIPropertyS<bool> IsPrinter;
    public readonly UIPropertyS<bool> ShowExportOptions;
    public readonly UIPropertyS<bool> IsPrinterExpert;
    public readonly UIPropertyS<bool> IsTrix4All;
    public readonly UIPropertyS<bool> IsENC;
    public readonly UIPropertyS<bool> IsBaltic;
    /// <summary>
    /// In expert mode, a value of 2 or more set with the second callback flag cleared asks for
    /// confirmation, and Cancel sets it back to 1.
    /// </summary>
    public readonly UIPropertyS<int> Slicing_MSAAIndex;

    public readonly UIPropertyS<bool> ShowAdvancedGPUSettings;
    public readonly UIPropertyS<bool> ShowAdvancedSlicingSettings;

    /// <summary>
    /// TAFEnabled is a two-way chain onto ChangesCapture.Instance.Enabled, so toggling it in the UI
    /// changes the capture flag directly. SaveSettings also copies it to the store.
    /// </summary>
    public readonly UIProperty<bool> TAFEnabled;
    public readonly UIProperty<bool> TAFVisible;

    public readonly UIPropertyC<string> AppNameVersion;
    public readonly UIPropertyC<string> DevelopedBy;
    public readonly UIPropertyS<bool> ShowDevelopedBy;
    public readonly UIPropertyC<string> Copyright;

    public readonly UIProperty<bool> TranslationModeEnabled;
    public readonly UIProperty<bool> TranslationModeVisible;

    public readonly UIPropertyS<bool> ShowLicensePage;

    public readonly UIPropertyC<string> SelectedLanguage;

    public readonly UIPropertyS<int> ThemeIndex;

    /// <summary>
    /// The index is cast straight to SettingsStoreBase.EFormat, so the three entries of
    /// ExportFormatSettings are laid out in the same order as those enum values.
    /// </summary>
    public readonly UIPropertyS<int> ExportFormatSettingIndex;
    /// <summary>
    /// Computed separator: the Windows separator captured in the constructor for System, ',' for
    /// Comma, and '.' for anything else.
    /// </summary>
    public readonly Property<char> ExportFormatSettingChar;

    public readonly ObservableCollection<string> ExportFormatSettings;

    /// <summary>
    /// Indexed by the display string itself against _dentalNotations, which stays empty until
    /// InitializeAsync fills it.
    /// </summary>
    public readonly UIPropertyC<string> SelectedDentalNotationIndexed;

    public readonly UIPropertyS<bool> ShowLanguageSettings;
    public readonly UIPropertyS<bool> ShowDentalNotationSettings;

    /// <summary>
    /// Backing fields for TranslationSpeed and RotationSpeed, whose setters raise a change only
    /// when the value differs.
    /// </summary>
    private int _translationSpeed;
    private int _rotationSpeed;

    #region TOP7018

    public AsyncUIPropertyS<bool> SpaceMouse;

    public Property<bool> IsAMAEnabled;  // Feature flag
    public UIPropertyS<bool> IsAMASwitchVisible; // Can only be enabled/visible in the baltic version
    public UIPropertyS<bool> AMAToggleState;
    public readonly UIPropertyS<bool> ExpertMode;
    public readonly UIPropertyS<bool> MergeExportedMeshes;

    #endregion TOP7018

    /// <summary>
    /// Filled once in the constructor from LibraryReader.Languages as key/value pairs.
    /// </summary>
    public readonly ObservableCollection<KeyValuePair<string, string>> Languages = new ObservableCollection<KeyValuePair<string, string>>();
    private readonly ObservableCollection<string> _dentalNotations = new ObservableCollection<string>();

    /// <summary>
    /// Lists for the program detail editor. Each one uses a filter that accepts every item, and
    /// AvailableProgramsOrderAfter de-duplicates and sorts them.
    /// </summary>
    public readonly FilteredObservableCollection<ExternalProgramModel> AvailableCADPrograms;
    public readonly FilteredObservableCollection<ExternalProgramModel> AvailableScannerPrograms;
    public readonly FilteredObservableCollection<ExternalProgramModel> AvailableModelCreatorPrograms;
    public readonly UIPropertyC<ExternalProgramModel> SelectedProgram;
    public readonly UIPropertyC<ExternalProgramModel> SelectedCADProgram;
    public readonly UIPropertyC<ExternalProgramModel> SelectedScannerProgram;
    public readonly UIPropertyC<ExternalProgramModel> SelectedModelCreatorProgram;
    /// <summary>
    /// Single shared edit buffer. Selected or newly added programs are copied into it, and the
    /// sidebar works on this copy, never on the list item itself.
    /// </summary>
    protected readonly ExternalProgramModel _editProgram;
    public readonly UIPropertyS<bool> IsProgramDetailsViewOpen;

    public readonly UIPropertyS<bool> UseInHouseMilling;
    public readonly UIPropertyS<bool> ShowCAMList;

    public readonly ObservableCollection<KeyValuePair<string, string>> StartPages = new ObservableCollection<KeyValuePair<string, string>>();
    /// <summary>
    /// One entry per CAM, each paired with its stored folder. SaveSettings writes back only the
    /// entries whose IsDirty is set.
    /// </summary>
    public readonly ObservableCollection<CAMFolderSetting> CAMFolderSettings = new ObservableCollection<CAMFolderSetting>();

    /// <summary>
    /// Backing list that DefaultCAM is indexed on by Id.
    /// </summary>
    private readonly ObservableCollection<CAM> _availableCAMs = new ObservableCollection<CAM>();

    /// <summary>
    /// UI edits to user or password set RALTAREN_LoggingIn and notify the debounced
    /// RALTARENLoginEvent.
    /// </summary>
    public readonly UIPropertyC<string> RALTAREN_User;
    public readonly UIPropertyC<string> RALTAREN_Pswd;
    public readonly UIPropertyC<string> HORNET_Printer;
    /// <summary>
    /// The LoggingIn flags start as true.
    /// </summary>
    public readonly UIPropertyS<bool> RALTAREN_LoggingIn;
    public readonly UIPropertyS<bool> RALTAREN_LoggedIn;
    public readonly UIPropertyS<bool> HORNET_LoggingIn;
    public readonly UIPropertyS<bool> HORNET_LoggedIn;
    /// <summary>
    /// Each event calls the async handler passed to the constructor, with this instance as its
    /// argument.
    /// </summary>
    protected readonly LazyAsyncEvent<SettingsViewModelBase> RALTARENLoginEvent;
    protected readonly LazyAsyncEvent<SettingsViewModelBase> HORNETLoginEvent;

    public readonly UIPropertyC<string> SelectedStartPage;

    /// <summary>
    /// Kept apart from AvailableScannerPrograms. It backs the DefaultScanner index, and on every
    /// refresh it reselects the stored default scanner.
    /// </summary>
    private readonly FilteredObservableCollection<ExternalProgramModel> _availableScanners;

    public readonly UIPropertyC<ExternalProgramModel> DefaultScanner;

    /// <summary>
    /// True while a default scanner is set. It gates RemoveDefaultScannerCommand.
    /// </summary>
    public readonly Property<bool> CanRemoveDefaultScanner;

    private readonly FilteredObservableCollection<ExternalProgramModel> _availableModelCreators;

    public readonly UIPropertyC<ExternalProgramModel> DefaultModelCreator;

    public readonly Property<bool> CanRemoveDefaultModelCreator;

    public readonly UIPropertyC<CAM> DefaultCAM;
    public readonly Property<bool> CanRemoveDefaultCAM;

    /// <summary>
    /// Creation order matters for computed properties: sources such as IsManager, IsPrinter,
    /// ExpertMode and IsBaltic are built before the properties computed from them. Callbacks that
    /// use fields assigned later, such as the login events, read them only when they run, not when
    /// they are created.
    /// </summary>
    public SettingsViewModelBase(Func<SettingsViewModelBase, CancellationToken, Task> raltarenLoginEventAsync, Func<SettingsViewModelBase, CancellationToken, Task> hornetLoginEventAsync) : base()
    {
        // Every change is forwarded to the virtual OnStartPageChange, which does nothing in this
        // class.
        this.SelectedStartPage = new(UID("SelectedStartPage"), new UIPropertyCA<string>((_, __, _) => this.OnStartPageChange()));

        var appModeProperty = Resources.AppModeProperty;
        // Hidden in MGR and ENC modes, and whenever the app license is NoLicensing.
        this.ShowLicensePage = new(UID("ShowLicensePage"), UIAutoCompute.Get(appModeProperty, a => a != EAppMode.MGR && a != EAppMode.ENC && Resources.AppLicense != Utils.License.ELicense.NoLicensing));

        // The index lambda reads _availableScanners when it is called, so it can be declared
        // before that field is assigned further down.
        this.DefaultScanner = new(UID("DefaultScanner"), new UIPropertyCA<ExternalProgramModel>(DefaultScannerChanged, indexedOn: new IndexedOn<ExternalProgramModel, Guid>(() => _availableScanners, c => c.Id)));




        // Persists immediately. A null value removes the stored default, and SaveSettings writes
        // the same value again later.
        void DefaultScannerChanged(bool enforce, UIPropertyBase<ExternalProgramModel> self)
        {
            ExternalProgramModel newScanner = self.Value;
            if (newScanner is null)
            {
                SettingsStoreBase.RemoveDefaultScanner();
                return;
            }
            SettingsStoreBase.SetDefaultScanner(newScanner.Id);
        }


        // DefaultModelCreator and DefaultCAM have no change callback, so their choice reaches the
        // store only in SaveSettings.
        this.DefaultModelCreator = new(UID("DefaultModelCreator"), new UIPropertyCA<ExternalProgramModel>(indexedOn: new IndexedOn<ExternalProgramModel, Guid>(() => _availableModelCreators, c => c.Id)));
        this.DefaultCAM = new(UID("DefaultCAM"), new UIPropertyCA<CAM>(indexedOn: new IndexedOn<CAM, Guid>(() => _availableCAMs, c => c.Id)));

        // Writes the theme to the store at once, but only when it differs. It then sets
        // _themeDirty, because the store now equals the index and the comparison in SaveSettings
        // alone would no longer see a change.
        this.ThemeIndex = new(UID("ThemeIndex"), new UIPropertyCA<int>((enforce, code, self) =>
        {
            if ((int)SettingsStoreBase.Theme != this.ThemeIndex.Value)
            {
                SettingsStoreBase.Theme = (SettingsStoreBase.ETheme)this.ThemeIndex.Value;
                _themeDirty = true;
            }
        }));

        // Persists on every change. The starting index is the store's current format.
        this.ExportFormatSettingIndex = new(UID("ExportFormatSettingIndex"), new UIPropertyCA<int>((_, _, self) => SettingsStoreBase.ExportFormatSetting.Set((SettingsStoreBase.EFormat)this.ExportFormatSettingIndex.Value), defaultValue: (int)SettingsStoreBase.ExportFormatSetting.Value));
        // The separator is captured once here, so both the System label and
        // ExportFormatSettingChar keep this value for the life of the instance.
        var windowsDecimalSeparator = Convert.ToChar(CultureInfoHelper.GetCurrentCulture().NumberFormat.NumberDecimalSeparator);
        this.ExportFormatSettings = new();
        // The System entry shows the separator in quotes. On a culture that uses a comma, for
        // example, the label ends in (",").
        this.ExportFormatSettings.Add($"{Resources.GetString("ComboBoxItemSystem_Content")} (\"{windowsDecimalSeparator}\")");
        this.ExportFormatSettings.Add(".");
        this.ExportFormatSettings.Add(",");

        this.ExportFormatSettingChar = new(AutoCompute.Get(() => SettingsStoreBase.ExportFormatSetting.Value == SettingsStoreBase.EFormat.System ? windowsDecimalSeparator : (SettingsStoreBase.ExportFormatSetting.Value == SettingsStoreBase.EFormat.Comma ? ',' : '.')));

        // TranslationModeEnabled works the same way as TAFEnabled, against the store's
        // TranslationModeActiveProperty.
        this.TAFEnabled = new(UID("TAFEnabled"), UITwoWayTypeSafeChain.Get<bool>(c => ChangesCapture.Instance.Enabled.ChainValue(c)));
        this.TAFVisible = new(UID("TAFVisible"), UIAutoCompute.Get(ChangesCapture.Instance.Visible));

        this.TranslationModeEnabled = new(UID("TranslationModeEnabled"), UITwoWayTypeSafeChain.Get<bool>(c => SettingsStoreBase.TranslationModeActiveProperty.ChainValue(c)));
        this.TranslationModeVisible = new(UID("TranslationModeVisible"), UIAutoCompute.Get(BrandConfig.Instance.TranslationModeEnabledProperty));

        // The ForceTAF brand flag makes the TAF controls visible regardless of their previous
        // state.
        if (BrandConfig.GetBrandConfigBooleanValue("ForceTAF"))
        {
            ChangesCapture.Instance.Visible.Set(true);
        }

        var package = Package.Current.Id;
        var packageVersion = package.Version;
        var displayName = Package.Current.DisplayName;
        this.AppNameVersion = new(UID("AppNameVersion"), new UIPropertyCA<string>(defaultValue: $"{displayName ?? Resources.GetString("DisplayName")} - Build: {packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}"));

        // AppModule and AppLicense are created here without a value.
        this.AppModule = new(UID("AppModule"));
        this.AppLicense = new(UID("AppLicense"));

        this.DevelopedBy = new(UID("DevelopedBy"), new UIPropertyCA<string>(defaultValue: Resources.GetString("InfoPage_DevelopedBy", Resources.GetString("AuthorCompany"))));
        this.ShowDevelopedBy = new(UID("ShowDevelopedBy"), new UIPropertyCA<bool>(defaultValue: !BrandConfig.GetBrandConfigBooleanValue("HideDevelopedBy")));
        this.Copyright = new(UID("Copyright"), new UIPropertyCA<string>(defaultValue: Resources.GetString("InfoPage_Copyright", DateTime.Now.Year.ToString(), Resources.GetString("CopyrightCompany"))));


        // Returns early when the second flag is set, which is the flag named fromCode in the login
        // callbacks. Otherwise it applies the language as the primary override, stores it and
        // signals the translator.
        this.SelectedLanguage = new(UID("SelectedLanguage"), new UIPropertyCA<string>((enforce, code, self) =>
        {
            if (code) return;
            var language = self.ReadonlyValue;
            ApplicationLanguages.PrimaryLanguageOverride = language;
            SettingsStoreBase.Language = language;
            Translator.Instance.Signal();
            // In MGR mode the order-flow data is refreshed. The returned task is not awaited, so
            // the callback does not wait for the refresh.
            if (Resources.AppModeProperty.Value == EAppMode.MGR)
            {
                ((IRefreshableDataService)OrderFlowDataService.Instance).RefreshAsync(true);
            }
        }));

        this.SelectedDentalNotationIndexed = new(UID("SelectedDentalNotationIndexed"), new UIPropertyCA<string>(OnSelectedDentalNotationIndexedChanged, indexedOn: new IndexedOn<string, string>(() => _dentalNotations, n => n)));



        // The chosen notation string goes straight into the store.
        void OnSelectedDentalNotationIndexedChanged(bool force, UIPropertyBase<string> self)
        {
            SettingsStoreBase.DentalNotation = self.Value;
        }

        // The buffer gets CancelProgramSidebarImpl as its cancel action, so cancelling inside the
        // sidebar closes it.
        _editProgram = new ExternalProgramModel(this.CancelProgramSidebarImpl);

        this.IsInHouseMillingBrandDefined = new(UID("IsInHouseMillingBrandDefined"), new UIPropertyCA<bool>(defaultValue: BrandConfig.GetBrandConfigBooleanValue("InHouseManufacturingSettings")));

        this.IsManager = new(UID("IsManager"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.MGR));

        // Shown only in MGR mode and only when the brand does not set HideLibrarySettings.
        this.ShowLibrarySettings = new(UID("ShowLibrarySettings"), UIAutoCompute.Get(IsManager,
                (m) => m && !BrandConfig.GetBrandConfigBooleanValue("HideLibrarySettings")));

        // The brand flag is read once and captured by the compute lambda.
        var hideMigration = BrandConfig.GetBrandConfigBooleanValue("HideMigrationSettings");
        this.IsMigrateItemVisible = new(UID("IsMigrateItemVisible"), UIAutoCompute.Get(IsManager, a => a && !hideMigration));

        // Shown when the brand defines in-house manufacturing settings or the app runs as manager.
        this.ShowInHouseMillingSettings = new(UID("ShowInHouseMillingSettings"), UIAutoCompute.Get(IsInHouseMillingBrandDefined, IsManager,
                (a, b) => a || b));

        // Help desk items count as defined when either the HelpDesk name or the support address is
        // non-blank.
        BrandConfig.GetString("HelpDesk", out var helpDeskName);
        BrandConfig.GetString("SupportEmailAddress", out var supportEmailAddress);
        this.IsHelpDeskBrandDefined = new(UID("IsHelpDeskBrandDefined"), new UIPropertyCA<bool>(defaultValue: !string.IsNullOrWhiteSpace(helpDeskName) || !string.IsNullOrWhiteSpace(supportEmailAddress)));

        this.IsCAD = new(UID("IsCAD"), UIAutoCompute.Get(appModeProperty, ComputeIsCAD));

        // MGR and any mode not listed fall to the default and yield false.
        bool ComputeIsCAD(EAppMode appMode)
        {
            switch (appMode)
            {
                case EAppMode.BDS:
                case EAppMode.ENC:
                case EAppMode.CUT:
                case EAppMode.GNA:
                case EAppMode.FCT:
                case EAppMode.DSP:
                case EAppMode.CAD:
                case EAppMode.ToothEditor:
                case EAppMode.EDT:
                case EAppMode.SMA:
                case EAppMode.TRX:
                case EAppMode.PRS:
                case EAppMode.SetupEditor:
                case EAppMode.LibraryEditor:
                case EAppMode.PMP:
                case EAppMode.T4A:
                    return true;

                default: return false;
            }
        }

        // True only in TRX, T4A or PRS mode, and then only when the PrintCloudService brand flag
        // is set.
        this.IsRALTAREN = new(UID("IsRALTAREN"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.TRX ||
            a == EAppMode.T4A || a == EAppMode.PRS
            ? BrandConfig.GetBrandConfigBooleanValue("PrintCloudService")
            : false));

        // Only TRX and PRS count here. T4A is handled separately by IsTrix4All.
        this.IsPrinter = new(UID("IsPrinter"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.TRX || a == EAppMode.PRS));

        this.IsENC = new(UID("IsENC"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.ENC));

        this.IsBaltic = new(UID("IsBaltic"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.BDS));

        // Each of these four changes calls SetProfileIndex, so GraphicsProfileIndex always
        // reflects the current mix.
        this.MSAAIndex = new(UID("MSAAIndex"), new UIPropertyCA<int>((_, _) => SetProfileIndex(), defaultValue: 0));
        this.SSAO = new(UID("SSAO"), new UIPropertyCA<bool>((_, _) => SetProfileIndex()));
        this.OIT = new(UID("OIT"), new UIPropertyCA<bool>((_, _) => SetProfileIndex()));
        this.GPUMemoryMB = new(UID("GPUMemoryMB"), new UIPropertyCA<float>((_, _) => SetProfileIndex()));
        // A preset choice with the second flag cleared copies the preset values through
        // SetProfile. Going from HighQuality to Default gives this sequence: OIT false leaves no
        // match (index 3), MSAA 1 still leaves no match (3), and GPU 512 matches Default (1).
        // Index 3 has no case, so those intermediate sets do nothing.
        this.GraphicsProfileIndex = new(UID("GraphicsProfileIndex"), new UIPropertyCA<int>((_, c, self) =>
        {
            if (c) return;
            switch (self.ReadonlyValue)
            {
                case 0: SetProfile(HighQuality); break;
                case 1: SetProfile(Default); break;
                case 2: SetProfile(HighPerformance); break;
            }
        }, defaultValue: 0));
        // Plain flag. ShowAdvancedSlicingSettings combines it with IsPrinter.
        this.ShowAdvancedGPUSettings = new(UID("ShowAdvancedGPUSettings"));
        this.ShowLanguageSettings = new(UID("ShowLanguageSettings"), new UIPropertyCA<bool>(defaultValue: true));
        // Shown only in ENC mode and only when no notation override is active.
        this.ShowDentalNotationSettings = new(UID("ShowDentalNotationSettings"), UIAutoCompute.Get(IsENC, DentalNotationDataService.Instance.DentalNotationOverride, (a, b) =>
            a && b == null));

        // Back saves the settings first and then navigates. See NavigateBackAsync.
        this.BackCommand = new AsyncRelayCommand(RCCA("BackCommand", true, false, false, false), null, NavigateBackAsync);

        // Creates the root-folder properties, the folder commands, Frame and SubPage.
        CtorPartial();

        // Each Can... property is true while its default is set and enables the matching Remove
        // command.
        this.CanRemoveDefaultScanner = new(AutoCompute.Get(DefaultScanner, (p) => p is not null));
        this.RemoveDefaultScannerCommand = new RelayCommand(RCCA("RemoveDefaultScannerCommand", false, false, false, false), new RelayCommand.CA(true, CanRemoveDefaultScanner), RemoveDefaultScannerExecuted);

        this.CanRemoveDefaultModelCreator = new(AutoCompute.Get(DefaultModelCreator, (p) => p is not null));
        this.RemoveDefaultModelCreatorCommand = new RelayCommand(RCCA("RemoveDefaultModelCreatorCommand", false, false, false, false), new RelayCommand.CA(true, CanRemoveDefaultModelCreator), RemoveDefaultModelCreatorExecuted);

        this.CanRemoveDefaultCAM = new(AutoCompute.Get(DefaultCAM, (p) => p is not null));
        this.RemoveDefaultCAMCommand = new RelayCommand(RCCA("RemoveDefaultCAMCommand", false, false, false, false), new RelayCommand.CA(true, CanRemoveDefaultCAM), RemoveDefaultCAMExecuted);

        // The command parameter is a string that OpenAddProgramSidebarImpl converts to a program
        // category number.
        this.OpenAddProgramSidebarCommand = new RelayCommand<string>(RCCA("OpenAddProgramSidebarCommand", false, false, false, false), null, OpenAddProgramSidebarImpl);
        this.CancelProgramSidebarCommand = new RelayCommand(RCCA("CancelProgramSidebarCommand", false, false, false, false), null, CancelProgramSidebarImpl);

        this.Languages.UIAddRange(LibraryReader.Languages.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)));

        // The stored id is read once. Every later refresh reselects the program with this id, not
        // a value read again from the store.
        Guid scannerID = SettingsStoreBase.GetDefaultScannerId();
        Func<ExternalProgramModel, bool> scannerIDSegregatorFunc = (paramProgram) => {
            return true;
        };
        // On refresh, an id missing from the snapshot gives null. Setting DefaultScanner to null
        // runs DefaultScannerChanged, which removes the stored default.
        this._availableScanners = new(new FilteredObservableCollection<ExternalProgramModel>.CtorArgs(scannerIDSegregatorFunc, itemProperties: [(p) => p.DisplayName], orderAfter: AvailableProgramsOrderAfter),
            this,
            DataServices.ExternalProgramsDataService.Instance.AvailableScannerPrograms,
            onRefresh: (instance, snapshot) =>
            {
                this.DefaultScanner.Set(snapshot?.FirstOrDefault(x => x.Id == scannerID));
            });
        // Same pattern as the scanners. A missing id only clears the property, since
        // DefaultModelCreator has no callback, and the store follows at the next SaveSettings.
        Guid modelCreatorID = SettingsStoreBase.GetDefaultModelCreatorId();
        Func<ExternalProgramModel, bool> modelCreatorIDSegregatorFunc = (paramProgram) => {
            return true;
        };
        this._availableModelCreators = new(new FilteredObservableCollection<ExternalProgramModel>.CtorArgs(modelCreatorIDSegregatorFunc, itemProperties: [(p) => p.DisplayName], orderAfter: AvailableProgramsOrderAfter),
            this,
            DataServices.ExternalProgramsDataService.Instance.AvailableModelCreatorPrograms,
            onRefresh: (instance, snapshot) =>
            {
                this.DefaultModelCreator.Set(snapshot?.FirstOrDefault(x => x.Id == modelCreatorID));
            });

        // Either link in the chain may be null, in which case availableCAMs is null and DefaultCAM
        // is set to null.
        var availableCAMs = Dental.Utils.Library.LibraryLoader.Current?.CamLibrary?.Cams(true);

        _availableCAMs.UIAddRange(availableCAMs);
        Guid camID = SettingsStoreBase.GetDefaultCAMId();
        this.DefaultCAM.Set(availableCAMs?.FirstOrDefault(x => x.Id == camID));

        // Brand feature flag for model analysis. It is a plain property with no UI id.
        this.IsAMAEnabled = new(new PropertyCA<bool>(defaultValue: BrandConfig.GetBrandConfigBooleanValue("Feature_BasicModelAnalysis")));

        // The non-short-circuit & gives the same result as && here. The switch needs both BDS mode
        // and the feature flag.
        this.IsAMASwitchVisible = new(UID("IsAMASwitchVisible"), UIAutoCompute.Get(IsBaltic, IsAMAEnabled, (a, b) => a & b));
        this.AMAToggleState = new(UID("AMAToggleState"));

        this.ExpertMode = new(UID("ExpertMode"));
        this.MergeExportedMeshes = new(UID("MergeExportedMeshes"));

        // Returns early when the second flag is set or expert mode is off, and accepts values
        // below 2 silently.
        this.Slicing_MSAAIndex = new(UID("Slicing_MSAAIndex"), new UIPropertyCA<int>((_, c, _) =>
        {
            if (c) return;
            if (!this.ExpertMode.Value) return;
            if (this.Slicing_MSAAIndex.Value < 2) return;

            // The dialog runs on the thread pool and is not awaited, so the new value stays in
            // place until the user answers. Setting it back to 1 re-enters this callback and stops
            // at the below-2 check.
            _ = Task.Run(async () =>
            {
                if (await MessageBox.ShowOkCancelAsync(Resources.GetString("AdvancedGPURequired_Title"), Resources.GetString("AdvancedGPURequired_Text")) == EDialogResult.Cancel)
                {
                    this.Slicing_MSAAIndex.Set(1);
                }
            });
        }));

        // Read once. IsPrinterExpert needs printer mode, expert mode and this flag together.
        var areSlicingQualityOptionsEnabled = BrandConfig.GetBrandConfigBooleanValue("Feature_SlicingQualityExportOptions");
        this.IsPrinterExpert = new(UID("IsPrinterExpert"), UIAutoCompute.Get(IsPrinter, ExpertMode, (a, b) =>
            a && b && areSlicingQualityOptionsEnabled));
        this.IsTrix4All = new(UID("IsTrix4All"), UIAutoCompute.Get(appModeProperty, (a) => a == EAppMode.T4A ));
        // Export options show for expert printers or in T4A mode.
        this.ShowExportOptions = new(UID("ShowExportOptions"), UIAutoCompute.Get(IsPrinterExpert, IsTrix4All, (a, b) => a || b));

        // These filters accept every program, so the three lists mirror their data service
        // sources, only de-duplicated and sorted.
        Func<ExternalProgramModel, bool> cadSegregatorFunc = (paramProgram) => {
            return true;
        };
        this.AvailableCADPrograms = new(new FilteredObservableCollection<ExternalProgramModel>.CtorArgs(cadSegregatorFunc, itemProperties: [(p) => p.DisplayName], orderAfter: AvailableProgramsOrderAfter), this, DataServices.ExternalProgramsDataService.Instance.AvailableCADPrograms);
        Func<ExternalProgramModel, bool> scannerSegregatorFunc = (paramProgram) => {
            return true;
        };
        this.AvailableScannerPrograms = new(new FilteredObservableCollection<ExternalProgramModel>.CtorArgs(scannerSegregatorFunc, itemProperties: [(p) => p.DisplayName], orderAfter: AvailableProgramsOrderAfter), this, DataServices.ExternalProgramsDataService.Instance.AvailableScannerPrograms);
        Func<ExternalProgramModel, bool> modelCreatorSegregatorFunc = (paramProgram) => {
            return true;
        };
        this.AvailableModelCreatorPrograms = new(new FilteredObservableCollection<ExternalProgramModel>.CtorArgs(modelCreatorSegregatorFunc, itemProperties: [(p) => p.DisplayName], orderAfter: AvailableProgramsOrderAfter), this, DataServices.ExternalProgramsDataService.Instance.AvailableModelCreatorPrograms);

        this.SelectedProgram = new(UID("SelectedProgram"));
        // The three selections share one callback that opens the detail sidebar for the chosen
        // program.
        this.SelectedCADProgram = new(UID("SelectedCADProgram"), new UIPropertyCA<ExternalProgramModel>(AfterSelectedProgramChanged, indexedOn: new IndexedOn<ExternalProgramModel, Guid>(() => this.AvailableCADPrograms, m => m.Id)));
        this.SelectedScannerProgram = new(UID("SelectedScannerProgram"), new UIPropertyCA<ExternalProgramModel>(AfterSelectedProgramChanged, indexedOn: new IndexedOn<ExternalProgramModel, Guid>(() => this.AvailableScannerPrograms, m => m.Id)));
        this.SelectedModelCreatorProgram = new(UID("SelectedModelCreatorProgram"), new UIPropertyCA<ExternalProgramModel>(AfterSelectedProgramChanged, indexedOn: new IndexedOn<ExternalProgramModel, Guid>(() => this.AvailableModelCreatorPrograms, m => m.Id)));

        // Closing the sidebar clears all three selections. Picking the same program again is then
        // a change from null and reopens it.
        this.IsProgramDetailsViewOpen = new(UID("IsProgramDetailsViewOpen"), new UIPropertyCA<bool>((_, self) =>
        {
            if (!self.Value)
            {
                this.SelectedCADProgram.Set(null);
                this.SelectedScannerProgram.Set(null);
                this.SelectedModelCreatorProgram.Set(null);

            }
        }));

        // Removes programs that the name comparer treats as equal, keeping the first of each, then
        // sorts by display name ignoring case. The list is refilled in place, so "scan", "Alpha",
        // "beta" becomes "Alpha", "beta", "scan".
        void AvailableProgramsOrderAfter(List<ExternalProgramModel> list)
        {
            var c = list.Distinct(new ExternalProgramModel.NameEqualityComparer()).OrderBy(q => q.DisplayName.Value, StringComparer.OrdinalIgnoreCase).ToList();
            list.Clear();
            list.AddRange(c);
        }

        // Only programs whose IsExecutedByPath is true open the sidebar. The copy into
        // _editProgram keeps edits away from the listed item.
        void AfterSelectedProgramChanged(bool enforce, UIPropertyBase<ExternalProgramModel> self)
        {
            if (self.Value is not null && self.Value.IsExecutedByPath.Value)
            {
                self.Value.CopyTo(_editProgram);
                SelectedProgram.Set(_editProgram);
                IsProgramDetailsViewOpen.Set(true);
            }
        }


        // Advanced slicing settings show only when advanced GPU settings are on and the mode is a
        // printer mode.
        this.ShowAdvancedSlicingSettings = new(UID("ShowAdvancedSlicingSettings"), UIAutoCompute.Get(ShowAdvancedGPUSettings, IsPrinter, (a, b) =>
        a && b));
        // Starts from the stored value and is written back only in SaveSettings.
        this.UseInHouseMilling = new(UID("UseInHouseMilling"), new UIPropertyCA<bool>(defaultValue: SettingsStoreBase.UseInHouseMilling));
        // A temporary ExternalSoftwareViewModelBase is used here only to get its AvailableCAMs
        // list.
        var cam = new ExternalSoftwareViewModelBase();
        cam.MakeDefaultText.Set(Resources.GetString("MakeDefaultForUnassignedTreatments_Content"));
        // The expression reduces to !a || b: the list shows outside manager mode, and in manager
        // mode only when in-house milling is on.
        this.ShowCAMList = new(UID("ShowCAMList"), UIAutoCompute.Get(IsManager, UseInHouseMilling, (a, b) =>
            !a || (a && b)));
        this.CAMFolderSettings.UIAddRange(cam.AvailableCAMs.Select(st => new CAMFolderSetting(st, SettingsDataService.GetCAMFolderSetting(st))));

        #region Raltaren & HORNET
        // One callback is shared by user and password. Only changes with fromCode false start a
        // login attempt.
        var raltarenLoginCA = new UIPropertyCA<string>((_, fromCode, __) =>
        {
            if (!fromCode)
            {
                RALTAREN_LoggingIn.Set(true);
                RALTARENLoginEvent.NotifyStateChange();
            }
        });
        this.RALTAREN_User = new(UID("RALTAREN_User"), raltarenLoginCA, false);
        this.RALTAREN_Pswd = new(UID("RALTAREN_Pswd"), raltarenLoginCA, false);
        // The LoggingIn flags start as true, so the UI shows a login as in progress until a
        // handler sets them otherwise.
        this.RALTAREN_LoggingIn = new(UID("RALTAREN_LoggingIn"), new UIPropertyCA<bool>(defaultValue: true));
        this.RALTAREN_LoggedIn = new(UID("RALTAREN_LoggedIn"));

        // A printer change with fromCode false marks HORNET as logging in and notifies its
        // debounced event.
        this.HORNET_Printer = new(UID("HORNET_Printer"), new UIPropertyCA<string>((_, fromCode, _) =>
        {
            if (!fromCode)
            {
                HORNET_LoggingIn.Set(true);
                HORNETLoginEvent.NotifyStateChange();
            }
        }), false);
        this.HORNET_LoggingIn = new(UID("HORNET_LoggingIn"), new UIPropertyCA<bool>(defaultValue: true));
        this.HORNET_LoggedIn = new(UID("HORNET_LoggedIn"));



        // Debounced to prevent multiple registration attempts while the user scrolls through the list or types.
        RALTARENLoginEvent = new(raltarenLoginEventAsync, () => this) { Delay = 2000 };
        HORNETLoginEvent = new(hornetLoginEventAsync, () => this) { Delay = 2000 };
        #endregion

        // Hidden entirely when the brand sets HideAdditionalPackagesMenuItem. Otherwise it is
        // shown only in the listed modes.
        var hideAdditionalPackagesMenuItem = BrandConfig.GetBrandConfigBooleanValue("HideAdditionalPackagesMenuItem");
        this.HasLocalCache = new(UID("HasLocalCache"), UIAutoCompute.Get(appModeProperty, am => !hideAdditionalPackagesMenuItem && (am == EAppMode.BDS || am == EAppMode.CUT || am == EAppMode.GNA || am == EAppMode.TRX || am == EAppMode.T4A || am == EAppMode.PRS || am == EAppMode.MGR)));
            
        // Starts from the stored path. SelectDownloadFolderAsync updates both the store and this
        // property.
        this.DownloadRootPath = new(UID("DownloadRootPath"), new UIPropertyCA<string>(defaultValue: SettingsStoreBase.DownloadRootPath), false);

        // True only in DSP, ToothEditor, EDT and T4A modes.
        this.IsExperted = new(UID("IsExperted"), UIAutoCompute.Get(appModeProperty, am => am == EAppMode.DSP || am == EAppMode.ToothEditor || am == EAppMode.EDT || am == EAppMode.T4A));
    }


    /// <summary>
    /// Folder and navigation setup, run from the constructor before the Remove commands are
    /// created.
    /// </summary>
    private void CtorPartial()
    {
        // Root folder settings are hidden while the storage location is DemoPojects.
        this.ShowRootFolderSettings = new(UID("ShowRootFolderSettings"), UIAutoCompute.Get(DataStorage.Location, a => a != DataStorage.ELocation.DemoPojects));
        this.RootFolderSettingsLocked = new(UID("RootFolderSettingsLocked"), UIAutoCompute.Get(Resources.RootFolderSettingsLocked));

        this.SelectFolderCommand = new AsyncRelayCommand(RCCA("SelectFolderCommand", false, false, false, false), new AsyncRelayCommand.CA(false, RootFolderSettingsLocked), SelectFolderCmdAsync);
        this.SelectDownloadFolderCommand = new AsyncRelayCommand(RCCA("SelectDownloadFolderCommand", false, false, false, false), new AsyncRelayCommand.CA(false, RootFolderSettingsLocked), SelectDownloadFolderAsync);

        this.Frame = new(UID("Frame"));
        // On change, resolves the page type and navigates the frame when both the type and the
        // frame are set.
        this.SubPage = new(UID("SubPage"), new UIPropertyCA<string>((_, _, _) =>
        {
            System.Type navigateToPageType = GetSettingsPageType(this.SubPage.Value);
            Frame frame = this.Frame.Value;
            if (navigateToPageType != null)
            {
                frame?.Navigate(navigateToPageType);
            }
        }, (val, _) =>
        {
            // The coercion turns "undefined" into the current value, so that input leaves SubPage
            // unchanged.
            return string.Equals("undefined", val) ? this.SubPage.ReadonlyValue : val;
        }));
    }

    /// <summary>
    /// The base initialization runs first. Language, theme and notation are then set from the app
    /// and the store.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        this.SelectedLanguage.Set(ApplicationLanguages.PrimaryLanguageOverride);
        this.ThemeIndex.Set((int)SettingsStoreBase.Theme);

        List<string> dnD = DentalNotationDataService.Instance.DentalNotations.Select(o => o.DisplayInformation).ToList(); //Don't run it async, otherwise UI issue
        _dentalNotations.UIAddRange(dnD);
        // Falls back to the first notation when nothing is stored. With an empty list the value
        // becomes null.
        this.SelectedDentalNotationIndexed.Set(SettingsStoreBase.DentalNotation ?? dnD.FirstOrDefault());

        // InitializeRef hands back its task through the ref parameter, and awaiting it keeps
        // initialization pending until RootPath has loaded.
        Task t = Task.CompletedTask;
        InitializeRef(ref t);

        await t;
    }

    /// <summary>
    /// Loads the root path on the thread pool. RootPathDirty is cleared after the assignment
    /// because the RootPath setter marks it dirty.
    /// </summary>
    private void InitializeRef(ref Task t)
    {
        t = Task.Run(async () =>
        {
            if (DataStorage.Location.Value != DataStorage.ELocation.DemoPojects)
            {
                var root = await DataStorage.GetRootFolderAsync();
                this.RootPath = root?.Path;
            }
            else
            {
                // In demo-project mode the path is set to an empty string, with no storage lookup.
                this.RootPath = string.Empty;
            }
            this.RootPathDirty = false;
        });
    }

    /// <summary>
    /// Returns true when the theme changed since the last save. A user change updates the store in
    /// the callback and sets _themeDirty. The store and index then match, so only the flag carries
    /// the change, and it is reset so the next save returns false.
    /// </summary>
    protected virtual Task<bool> SaveSettings()
    {
        bool themeChange = false;

        SettingsStoreBase.TAFEnabled = this.TAFEnabled.Value;
        // Translation mode is stored as active only when the brand also makes it visible.
        SettingsStoreBase.TranslationModeActive = this.TranslationModeEnabled.Value && this.TranslationModeVisible.Value;
        _themeDirty |= (int)SettingsStoreBase.Theme != this.ThemeIndex.Value;
        themeChange |= _themeDirty;
        _themeDirty = false;
        SettingsStoreBase.Theme = (SettingsStoreBase.ETheme)this.ThemeIndex.Value;

        // The three defaults are written from their current values. Null removes them.
        if (DefaultScanner.Value is null)
            SettingsStoreBase.RemoveDefaultScanner();
        else
            SettingsStoreBase.SetDefaultScanner(DefaultScanner.Value.Id);

        if (DefaultModelCreator.Value is null)
            SettingsStoreBase.RemoveDefaultModelCreator();
        else
            SettingsStoreBase.SetDefaultModelCreator(DefaultModelCreator.Value.Id);

        if (DefaultCAM.Value is null)
            SettingsStoreBase.RemoveDefaultCAM();
        else
            SettingsStoreBase.SetDefaultCAM(DefaultCAM.Value);

        SettingsStoreBase.UseInHouseMilling = UseInHouseMilling.Value;

        // Save changed CAM folder settings
        foreach (var setting in CAMFolderSettings.Where(x => x.IsDirty))
        {
            if (!string.IsNullOrWhiteSpace(setting.CAMFolder.Value))
                SettingsDataService.AddCAMFolderSetting(setting.CAMID.Value, setting.CAMFolder.Value);
            else
                // remove setting if folder is empty (DEFAULT stays at default)
                SettingsDataService.RemoveCAMFolderSetting(setting.CAMID.Value);
        }

        // The work above is synchronous, so the result is wrapped in an already completed task.
        return Task.FromResult(themeChange);
    }
    /// <summary>
    /// The theme-change result is discarded here. Subclasses that need it must override
    /// SaveSettings.
    /// </summary>
    protected async Task NavigateBackAsync()
    {
        _ = await SaveSettings();
        //Delete feedbackFile if something goes wrong, so after finishing the settings view then navigate back we don't always have to have feedback window...
        if (await CrashErrorLog.Current.HasCrashedOnLastRun())
        {
            await CrashErrorLog.Current.DeleteErrorLogFile();
            await CrashErrorLog.Current.DeleteFeedbackFile();
        }
        // Navigation happens only if the static delegate is non-null.
        NavigateBackFuncValue?.Invoke();
    }

    /// <summary>
    /// Tries the name as given first. Type.GetType without an assembly name looks only in the
    /// calling assembly and the core library. On failure, the name is rewritten for the app's own
    /// assembly.
    /// </summary>
    public static Type GetSettingsPageType(string parameter)
    {
        Type staticType = Type.GetType(parameter);
        if (null == staticType)
        {

            string assemblyName = string.Empty;
            string namespaceName = string.Empty;
            switch (Resources.AppModeProperty.Value)
            {
                case EAppMode.MGR:
                    {
                        assemblyName = "Dental.Manager";
                        namespaceName = "Manager";

                        break;
                    }
                case EAppMode.DSP:
                    {
                        assemblyName = "Dental.Scanner";
                        namespaceName = "CAD";
                        break;
                    }
                case EAppMode.TRX:
                case EAppMode.T4A:
                case EAppMode.CUT:
                case EAppMode.EDT:
                case EAppMode.FCT:
                case EAppMode.BDS:
                case EAppMode.GNA:
                case EAppMode.CAD:
                case EAppMode.PRS:
                case EAppMode.SMA:
                case EAppMode.ToothEditor:
                case EAppMode.PMP:
                case EAppMode.LibraryEditor:
                case EAppMode.SetupEditor:
                case EAppMode.ENC:
                    {
                        assemblyName = "Dental.CAD";
                        namespaceName = "CAD";
                        break;
                    }
            }
            
            // Every "Utils" in the name is replaced. In MGR mode, "Dental.Utils.Views.XPage"
            // becomes "Dental.Manager.Views.XPage, Dental.Manager".
            parameter = parameter.Replace("Utils", namespaceName);
            staticType = Type.GetType(parameter + ", " + assemblyName);

        }
        return staticType;
    }


    public ICommand BackCommand { get; }
    public ICommand SelectFolderCommand { get; private set; }
    public ICommand SelectDownloadFolderCommand { get; private set; }

    public ActivationViewModelBase? LicenseModel { get; private set; }
    protected virtual void OnLicenseChanged()
    {
    }


    /// <summary>
    /// Called on every SelectedStartPage change.
    /// </summary>
    protected virtual void OnStartPageChange()
    {
    }

    public IRelayCommand OpenAddProgramSidebarCommand { get; }
    public IRelayCommand CancelProgramSidebarCommand { get; }

    public UIPropertyC<string> AppModule { get; }
    public UIPropertyC<string> AppLicense { get; }


    /// <summary>
    /// Both speed setters raise PropertyChanged only when the value actually changes.
    /// </summary>
    public int TranslationSpeed
    {
        get { return _translationSpeed; }
        set { if (_translationSpeed != value) { _translationSpeed = value; RaisePropertyChanged(); } }
    }
    public int RotationSpeed
    {
        get { return _rotationSpeed; }
        set { if (_rotationSpeed != value) { _rotationSpeed = value; RaisePropertyChanged(); } }
    }
    public delegate void NavigateBackFunc();
    /// <summary>
    /// Static, so one replacement affects every instance. By default it navigates back through
    /// AppInitializer.
    /// </summary>
    public static NavigateBackFunc NavigateBackFuncValue = NavigateBackFuncDefault;
    /// <summary>
    /// Saves each instance in Instances whose Loaded is true, one after another, then navigates
    /// back once.
    /// </summary>
    public static async Task GoBackAsync()
    {
        foreach (var item in Instances)
        {
            if (item.Key.Loaded.Value)
                _ = await item.Key.SaveSettings();
        }
        NavigateBackFuncValue?.Invoke();
    }

    /// <summary>
    /// Copying a fresh model with a new Guid resets the shared buffer before it is marked new. When
    /// the parameter converts to no number, category 0 is used.
    /// </summary>
    private void OpenAddProgramSidebarImpl(string parameter)
    {
        var em = new ExternalProgramModel(this.CancelProgramSidebarImpl) { Id = Guid.NewGuid() };
        em.CopyTo(_editProgram);
        this._editProgram.IsNewProgram.Set(true);
        this._editProgram.ProgramType.Set((EAppCategory)Conversions.AsInt(parameter).GetValueOrDefault());
        SelectedProgram.Set(_editProgram);
        IsProgramDetailsViewOpen.Set(true);
    }

    /// <summary>
    /// Setting the flag to false also clears the three program selections through its callback.
    /// </summary>
    private void CancelProgramSidebarImpl()
    {
        this.IsProgramDetailsViewOpen.Set(false);
    }
    private static void NavigateBackFuncDefault()
    {
        AppInitializer.Instance.SN.NavigateBack(true);
    }
    public IRelayCommand RemoveDefaultScannerCommand { get; }
    public IRelayCommand RemoveDefaultModelCreatorCommand { get; }
    public IRelayCommand RemoveDefaultCAMCommand { get; }

    /// <summary>
    /// Clearing the scanner updates the store at once through its callback. The model creator and
    /// CAM clears wait for SaveSettings.
    /// </summary>
    private void RemoveDefaultScannerExecuted()
    {
        this.DefaultScanner.Set(null);
    }

    private void RemoveDefaultModelCreatorExecuted()
    {
        this.DefaultModelCreator.Set(null);
    }

    private void RemoveDefaultCAMExecuted()
    {
        this.DefaultCAM.Set(null);
    }

    private string? _rootPath;
    public string? RootPath
    {
        get => this._rootPath;
        // Marks RootPathDirty only when Set reports an actual change.
        protected set
        {
            if (this.Set(ref this._rootPath, value))
            {
                RootPathDirty = true;
            }
        }
    }

    /// <summary>
    /// Set by the RootPath setter and cleared once InitializeRef has loaded the path.
    /// </summary>
    public bool RootPathDirty;

    public UIPropertyS<bool> ShowRootFolderSettings { get; private set; }
    public UIPropertyC<Frame> Frame { get; private set; }
    public UIPropertyC<string> SubPage { get; private set; }
    public UIPropertyS<bool> RootFolderSettingsLocked { get; private set; }

    /// <summary>
    /// After a successful selection, the path is read back from storage rather than taken from the
    /// picked folder.
    /// </summary>
    private async Task SelectFolderCmdAsync()
    {
        var root = await DataStorage.PickFolderAsync(new DialogID());
        if (await DataStorage.SelectRootFolder(root, true))
        {
            var root2 = await DataStorage.GetRootFolderAsync();
            this.RootPath = root2?.Path;
        }
    }

    /// <summary>
    /// A cancelled picker returns null, which leaves both the store and the property unchanged.
    /// </summary>
    private async Task SelectDownloadFolderAsync()
    {
        var folder = await DataStorage.PickFolderAsync(new DialogID());
        if (folder != null)
        {
            SettingsStoreBase.DownloadRootPath = folder.Path;
            this.DownloadRootPath.Set(folder.Path);
        }
    }

    /// <summary>
    /// Used as a set of instances. It is static, so GoBackAsync sees instances of every subclass.
    /// </summary>
    protected static readonly ConcurrentDictionary<SettingsViewModelBase, SettingsViewModelBase> Instances = new();

    /// <summary>
    /// Each of these Sets runs SetProfileIndex, which recomputes the index as the values change one
    /// by one.
    /// </summary>
    private void SetProfile(GraphicsProfile profile)
    {
        this.OIT.Set(profile.OIT);
        this.MSAAIndex.Set(profile.MSAAIndex);
        this.SSAO.Set(profile.SSAO);
        this.GPUMemoryMB.Set(profile.GPUMemoryMB);
    }

    /// <summary>
    /// Starts at 3, meaning custom. The three presets differ from each other, so at most one of
    /// these checks can match.
    /// </summary>
    protected void SetProfileIndex()
    {
        var profileIndex = 3;
        if (Match(HighQuality))
        {
            profileIndex = 0;
        }
        if (Match(Default))
        {
            profileIndex = 1;
        }
        if (Match(HighPerformance))
        {
            profileIndex = 2;
        }

        this.GraphicsProfileIndex.Set(profileIndex);
    }

    /// <summary>
    /// Exact comparison. GPUMemoryMB is a float compared against the int preset value, so 512.5
    /// matches no preset.
    /// </summary>
    private bool Match(GraphicsProfile profile)
    {
        return OIT.Value == profile.OIT && MSAAIndex.Value == profile.MSAAIndex && SSAO.Value == profile.SSAO && GPUMemoryMB.Value == profile.GPUMemoryMB;
    }

    /// <summary>
    /// Set by the ThemeIndex callback and cleared by SaveSettings.
    /// </summary>
    private bool _themeDirty;

    public UIPropertyC<string> DownloadRootPath;

    /// <summary>
    /// Immutable preset value used by SetProfile and Match.
    /// </summary>
    public struct GraphicsProfile
    {
        public readonly bool OIT;
        public readonly bool SSAO;
        public readonly int MSAAIndex;
        public readonly int GPUMemoryMB;

        public GraphicsProfile(bool oit, bool ssao, int msaaIndex, int gpuMemoryMb)
        {
            OIT = oit;
            SSAO = ssao;
            MSAAIndex = msaaIndex;
            GPUMemoryMB = gpuMemoryMb;
        }
    }
}
