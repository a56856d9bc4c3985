/*
 * Keeps the application's settings as static members backed by the local settings container of
 * ApplicationData, with a concurrent cache in front of it. Reads go through Get, which answers
 * from the cache or, on a miss, reads the container and caches what it found. Writes go through
 * Set or Add, which update the container and the cache together. Default scanner, model creator,
 * export and CAM choices are each stored as one key made of a prefix plus an id, and all keys with
 * that prefix are cleared before a new one is added. The static constructor runs Ctor first, then
 * builds the observable properties and seeds a default dental notation once the brand
 * configuration reports it is loaded.
 */
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.JSONUtils;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Windows.Storage;

namespace Dental.Utils
{
    public class SettingsStoreBase
    {
        public static Property<string> DentalNotationProperty;

        /// <summary>
        /// Stored as an int through GetInt and SetValue; when nothing is stored, reads return
        /// OVERTAKE_NOT_IN_EXTERNAL.
        /// </summary>
        public enum EExternalResourceConflictStrategy
        {
            Undefined = -1,
            OVERTAKE_ALL_INTERNAL = 0x00,
            OVERTAKE_NOT_IN_EXTERNAL = 0x01,
            IGNORE_ALL_INTERNAL = 0x02,
        }

        /// <summary>
        /// Brand default strings are mapped with AsEnum, and System is the fallback whenever that
        /// yields nothing.
        /// </summary>
        public enum EFormat
        {
            System,
            Point,
            Comma
        }
        #region Private Members

        public static readonly Property<bool> TranslationModeActiveProperty;


        /// <summary>
        /// Mirrors container entries read or written through this class, keyed by setting id. A
        /// null read is cached as well, so a later write made straight to SettingsContainer.Values
        /// is not seen by Get until Set, Add or Remove touches that id.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Cache = new();

        static SettingsStoreBase()
        {
            // Must run first, because the property initialisers below read stored values through
            // Get, which needs SettingsContainer.
            Ctor();

            // Starts from the stored TranslationModeActive value; the first argument is the
            // after-change callback, as in Ctor, and it signals the Translator.
            TranslationModeActiveProperty
                = new(new PropertyCA<bool>(() => Translator.Instance.Signal(), null, TranslationModeActive));

            // Starts from the stored notation, which can be null until the brand seeding below
            // writes one.
            DentalNotationProperty
                = new Property<string>(new PropertyCA<string>(null, DentalNotation));

            // The Property instance is not kept; it is created only so that the lambda receives
            // the brand-config loaded flag.
            _ = new Property<bool>(AutoCompute.Get(BrandConfig.Instance.IsBrandConfigLoaded, _loaded =>
            {
                if (_loaded)
                {
                    var _current = GetString(nameof(DentalNotation), null);

                    // Seeds only when no notation is stored and the brand dictionary has entries,
                    // so a choice the user already saved is never overwritten.
                    if (string.IsNullOrEmpty(_current) && BrandConfig.Instance.BrandDictionary.Any())
                    {
                        BrandConfig.GetString("DefaultDentalNotation", out var _defaultNotation);

                        // A missing or blank brand value gives "FDI"; any other brand string is
                        // stored as it is.
                        _current = string.IsNullOrWhiteSpace(_defaultNotation) ? "FDI" : _defaultNotation;
                        SetValue(nameof(DentalNotation), _current);
                        // Pushes the seeded value to the property the same way the DentalNotation
                        // setter does, so listeners see it.
                        DentalNotationProperty.Set(_current, false, true, true);
                    }
                }

                // Returns the flag unchanged.
                return _loaded;
            }));
        }

        #endregion
        #region init

        /// <summary>
        /// These attributes tell the compiler that the three statics are assigned inside this
        /// method, which the static constructor relies on.
        /// </summary>
        [MemberNotNull(nameof(SettingsContainer))]
        [MemberNotNull(nameof(ExportFormatSetting))]
        [MemberNotNull(nameof(OpenPrintSetting))]
        private static void Ctor()
        {

            EFormat GetExportFormatSetting()
            {
                // Reads the container directly, bypassing Get and the cache. A stored value is the
                // int written by AfterExportFormatSettingChanged and is cast back to the enum.
                var _current = SettingsContainer.Values[nameof(ExportFormatSetting)];
                if (_current != null)
                    return (EFormat)_current;

                // Without a brand value the empty string is used, so the ?? below falls back to
                // System.
                if (!BrandConfig.GetString("Settings_DefaultFormat", out var _defaultFormat))
                    _defaultFormat = string.Empty;

                return _defaultFormat.AsEnum<EFormat>() ?? EFormat.System;
            }

            void AfterExportFormatSettingChanged(bool enforce, bool fromCode, Property<EFormat> self)
            {
                // Persisted as an int so that GetExportFormatSetting can cast it back.
                SetValue(nameof(ExportFormatSetting), (int)self.Value);
            }

            bool GetOpenPrintSetting()
            {
                var _current = SettingsContainer.Values[nameof(OpenPrintSetting)];
                // A missing value reads as true, so opening the print output is on by default.
                return (_current == null) || (bool)_current;
            }

            void AfterOpenPrintSettingChanged(bool enforce, bool fromCode, Property<bool> self)
            {
                SetValue(nameof(OpenPrintSetting), self.Value);
            }

            // Assigned before the two properties below because their initial-value functions read
            // this container.
            SettingsContainer = ApplicationData.Current.LocalSettings;

            // Initial values are read once here; after that each property holds its value, and its
            // callback writes every change back through SetValue.
            ExportFormatSetting = new Property<EFormat>(new PropertyCA<EFormat>(AfterExportFormatSettingChanged, null, GetExportFormatSetting()));
            OpenPrintSetting = new Property<bool>(new PropertyCA<bool>(AfterOpenPrintSettingChanged, null, GetOpenPrintSetting()));
        }

        #endregion
        #region Implementation

        protected static void AddSetting(string id, object o) => Add(id, o);
        protected static void RemoveSetting(string id) => Remove(id);


        /// <summary>
        /// Callers in this class first remove every key with the same prefix, so the key added here
        /// is new.
        /// </summary>
        private static void Add(string id, object o)
        {
            SettingsContainer.Values.Add(id, o);
            // The cache is updated after the container so both hold the same object.
            Cache.AddOrUpdate(id, _ => o, (_, _) => o);
        }

        private static void Remove(string id)
        {
            SettingsContainer.Values.Remove(id);
            // TryRemove tolerates an id that was never cached.
            Cache.TryRemove(id, out _);
        }

        /// <summary>
        /// A cache hit returns without touching the container; a miss reads the container and
        /// caches the result, including null.
        /// </summary>
        private static void Get(string id, ref object? o)
        {
            if (Cache.TryGetValue(id, out var cached))
            {
                o = cached;
                return;
            }

            o = SettingsContainer.Values[id];
            // Copied to a local because a ref parameter cannot be captured by a lambda.
            var localO = o;
            Cache.AddOrUpdate(id, _ => localO, (_, _) => localO);
        }

        private static void Set(string id, object o)
        {
            SettingsContainer.Values[id] = o;
            Cache.AddOrUpdate(id, _ => o, (_, _) => o);
        }

        private static void Where(string key, List<string> ret)
        {
            var _values = SettingsContainer.Values.Keys;

            ret.AddRange(
                _values
                .Where(x => x.StartsWith(key))
                );
        }

        /// <summary>
        /// Returns a separate list, so the Remove* loops can delete keys while iterating without
        /// changing the collection they enumerate.
        /// </summary>
        private static List<string> Where(string key)
        {
            var _values = SettingsContainer.Values.Keys;

            List<string> _ret = new();
                _ret.AddRange(
                _values
                .Where(x => x.StartsWith(key))
                );

            return _ret;
        }

        /// <summary>
        /// Returns the first key with the prefix, in the container's key order, or null when there
        /// is none.
        /// </summary>
        private static string FirstOrDefault(string key)
        {
            List<string> _ret = new();
            Where(key, _ret);

            return _ret.FirstOrDefault();
        }

        /// <summary>
        /// Null gives default(T), for example Guid.Empty or a null bool?. Otherwise a direct cast
        /// is used, which throws if the stored type differs from T.
        /// </summary>
        protected static T? Get<T>(string id)
        {
            object? _ret = null;
            Get(id, ref _ret);

            if (_ret is null)
                return default;

            return (T)_ret;
        }

        /// <summary>
        /// Stored as a JSON string; an empty dictionary is returned when nothing is stored or the
        /// text does not parse.
        /// </summary>
        public static Dictionary<string, string>? SortableDataGridConfiguration
        {
            get
            {
                return GetSerialized(nameof(SortableDataGridConfiguration), new Dictionary<string, string>());
            }
            set
            {
                SetSerialized(nameof(SortableDataGridConfiguration), value);
            }
        }

        public static string? Language
        {
            get => GetString(nameof(Language), null);
            set => SetValue(nameof(Language), value);
        }

        /// <summary>
        /// Stored as the raw object and read back by a direct cast, unlike Language, which is read
        /// through ToString.
        /// </summary>
        public static string? ReportSendingPreferredHandling
        {
            get => Get<string>(nameof(ReportSendingPreferredHandling));
            set => Set(nameof(ReportSendingPreferredHandling), value);
        }

        public static int MSAA
        {
            get => GetInt(nameof(MSAA), 2);
            set => SetValue(nameof(MSAA), value);
        }

        public static bool SSAO
        {
            get => GetBoolean(nameof(SSAO), true);
            set => SetValue(nameof(SSAO), value);
        }

        public static bool OIT
        {
            get => GetBoolean(nameof(OIT), false);
            set => SetValue(nameof(OIT), value);
        }

        public static int GPUMemoryMB
        {
            get => GetInt(nameof(GPUMemoryMB), 512);
            set => SetValue(nameof(GPUMemoryMB), value);
        }

        /// <summary>
        /// The setter both persists the value and pushes it to DentalNotationProperty.
        /// </summary>
        public static string? DentalNotation
        {
            get => GetString(nameof(DentalNotation), null);
            set
            {
                SetValue(nameof(DentalNotation), value);
                DentalNotationProperty.Set(value, false, true, true);
            }
        }

        public static bool TAFEnabled
        {
            get => GetBoolean(nameof(TAFEnabled), false);
            set => SetValue(nameof(TAFEnabled), value);
        }

        public static bool AllowMultipleInstances
        { 
            get => GetBoolean(nameof(AllowMultipleInstances), false);
            set => SetValue(nameof(AllowMultipleInstances), value);
        }

        /// <summary>
        /// This setter only persists the value and does not update TranslationModeActiveProperty.
        /// </summary>
        public static bool TranslationModeActive
        {
            get => GetBoolean(nameof(TranslationModeActive), false);
            set => SetValue(nameof(TranslationModeActive), value);
        }

        /// <summary>
        /// Leaves at most one scanner-prefixed key: the prefix followed by the Guid's text, holding
        /// the Guid itself.
        /// </summary>
        public static void SetDefaultScanner(Guid scannerId)
        {
            RemoveDefaultScanner();
            Add(GetScannerKey(scannerId), scannerId);
        }

        public static void RemoveDefaultScanner()
        {
            foreach (var _key in Where(Constants.KEY_SCANNER_PREFIX))
                Remove(_key);
        }

        private static string GetScannerKey(Guid scannerId)
            => Constants.KEY_SCANNER_PREFIX + scannerId;

        public static void SetDefaultModelCreator(Guid modelCreatorId)
        {
            RemoveDefaultModelCreator();
            Add(GetModelCreatorKey(modelCreatorId), modelCreatorId);
        }
        public static void RemoveDefaultModelCreator()
        {
            foreach (var _key in Where(Constants.KEY_MODELCREATOR_PREFIX))
                Remove(_key);
        }
        private static string GetModelCreatorKey(Guid modelCreatorId)
            => Constants.KEY_MODELCREATOR_PREFIX + modelCreatorId;


        /// <summary>
        /// Reads the single prefixed key's stored Guid; Guid.Empty means no default has been set.
        /// </summary>
        public static Guid GetDefaultScannerId()
        {
            var _defaultScanner = FirstOrDefault(Constants.KEY_SCANNER_PREFIX);

            if (string.IsNullOrEmpty(_defaultScanner))
                return Guid.Empty;

            return Get<Guid>(_defaultScanner);
        }
        public static Guid GetDefaultModelCreatorId()
        {
            var _defaultModelCreator = FirstOrDefault(Constants.KEY_MODELCREATOR_PREFIX);

            if (string.IsNullOrEmpty(_defaultModelCreator))
                return Guid.Empty;

            return Get<Guid>(_defaultModelCreator);
        }

        private static string GetExportKey(Guid export) => Constants.KEY_EXPORT_PREFIX + export;

        public static void SetDefaultExport(Guid export)
        {
            RemoveDefaultExport();
            Add(GetExportKey(export), export);
        }

        public static void RemoveDefaultExport()
        {
            foreach (var _key in Where(Constants.KEY_EXPORT_PREFIX))
                Remove(_key);
        }

        /// <summary>
        /// Same lookup as the scanner, applied to the export prefix.
        /// </summary>
        public static Guid GetDefaultExportId()
        {
            var _defaultModelCreator = FirstOrDefault(Constants.KEY_EXPORT_PREFIX);

            if (string.IsNullOrEmpty(_defaultModelCreator))
                return Guid.Empty;

            return Get<Guid>(_defaultModelCreator);
        }

        /// <summary>
        /// The stored value is turned into text and parsed with AsBool. When nothing is stored, the
        /// default's own text is parsed; when AsBool yields null, the default is returned.
        /// </summary>
        protected static bool GetBoolean(string tag, bool defaultValue)
        {
            object? _current = null;
            Get(tag, ref _current);
            return (_current?.ToString() ?? defaultValue.ToString()).AsBool() ?? defaultValue;
        }

        /// <summary>
        /// The (int)(object) unboxing requires T to have int as its underlying type; other enum
        /// sizes would fail the cast.
        /// </summary>
        protected static T GetEnum<T>(string tag, T defaultValue) where T : struct, Enum
        {
            return (T)(object)GetInt(tag, (int)(object)defaultValue);
        }

        /// <summary>
        /// Example: a stored 4 becomes "4" and parses to 4; a value AsInt cannot read gives
        /// defaultValue.
        /// </summary>
        protected static int GetInt(string tag, int defaultValue)
        {
            object? _current = null;
            Get(tag, ref _current);
            return (_current?.ToString() ?? defaultValue.ToString()).AsInt() ?? defaultValue;
        }

        /// <summary>
        /// Any stored type is returned through ToString, so a stored Guid comes back as its text
        /// form.
        /// </summary>
        protected static string? GetString(string tag, string? defaultValue)
        {
            object? _current = null;
            Get(tag, ref _current);
            return _current?.ToString() ?? defaultValue;
        }

        protected static void SetValue<T>(string tag, T value)
        {
            Set(tag, value);
        }

        /// <summary>
        /// VersionConverter lets System.Version values round-trip as strings. Text that fails to
        /// deserialize falls through to defaultValue.
        /// </summary>
        protected static T? GetSerialized<T>(string tag, T defaultValue)
        {
            var _current = GetString(tag, null);

            if (_current == null)
                return defaultValue;

            try
            {
                return JsonConvert.DeserializeObject<T>(_current, new VersionConverter());
            }
            catch
            {
                //ignore invalid data
            }

            return defaultValue;
        }

        /// <summary>
        /// If serialization throws, null is stored in place of the old value.
        /// </summary>
        protected static void SetSerialized<T>(string tag, T value)
        {
            string? _newValue = null;
            try
            {
                _newValue = JsonConvert.SerializeObject(value);
            }
            catch
            {
                //ignore invalid data
            }

            SetValue(tag, _newValue);
        }

        /// <summary>
        /// Reading as bool? lets a missing value become null and then false.
        /// </summary>
        public static bool UseInHouseMilling
        {
            get => Get<bool?>(nameof(UseInHouseMilling)) ?? false;
            set => Set(nameof(UseInHouseMilling), value);
        }

        public static bool AutoReplaceTreatments
        {
            get => Get<bool?>(nameof(AutoReplaceTreatments)) ?? false;
            set => Set(nameof(AutoReplaceTreatments), value);
        }

        public static string? ExternalResourcePath
        {
            get => GetString(nameof(ExternalResourcePath), null);
            set => SetValue(nameof(ExternalResourcePath), value);
        }

        /// <summary>
        /// True only when the stored flag (default true) is set and ExternalResourcePath is not
        /// null. For example, if neither has ever been written, the result is false.
        /// </summary>
        public static bool SaveUsingExternalResources
        {
            get => GetBoolean(nameof(SaveUsingExternalResources), true) && (ExternalResourcePath != null);
            set => SetValue(nameof(SaveUsingExternalResources), value);
        }

        public static EExternalResourceConflictStrategy ExternalResourceConflictStrategy
        {
            get => (EExternalResourceConflictStrategy)GetInt(nameof(ExternalResourceConflictStrategy), (int)EExternalResourceConflictStrategy.OVERTAKE_NOT_IN_EXTERNAL);
            set => SetValue(nameof(ExternalResourceConflictStrategy), (int)value);
        }

        public static bool UploadTranslations
        {
            get => GetBoolean(nameof(UploadTranslations), false);
            set => SetValue(nameof(UploadTranslations), value);
        }

        /// <summary>
        /// Both properties are assigned in Ctor before any other static member runs.
        /// </summary>
        public static Property<EFormat> ExportFormatSetting { get; private set; }
        public static Property<bool> OpenPrintSetting { get; private set; }
        #endregion
        #region Themes
        public enum ETheme
        {
            System,
            Light,
            Dark
        }
        #endregion
        #region CAM
        static private string GetCAMKey(CAM cam) => Constants.KEY_CAM_PREFIX + cam.Id;
        /// <summary>
        /// Uses the same single-default pattern as the scanner, keyed by cam.Id.
        /// </summary>
        public static void SetDefaultCAM(CAM cam)
        {
            RemoveDefaultCAM();
            Add(GetCAMKey(cam), cam.Id);
        }
        public static string? DownloadRootPath
        {
            get => GetString(nameof(DownloadRootPath), null);
            set => SetValue(nameof(DownloadRootPath), value);
        }

        /// <summary>
        /// Reads Guid.Empty when nothing is stored.
        /// </summary>
        public static Guid CurrentImplantLibraryID
        {
            get => Get<Guid>(nameof(CurrentImplantLibraryID));
            set => SetValue(nameof(CurrentImplantLibraryID), value);
        }

        public static Guid ImplantLibraryOrigin
        {
            get => Get<Guid>(nameof(ImplantLibraryOrigin));
            set => SetValue(nameof(ImplantLibraryOrigin), value);
        }

        /// <summary>
        /// When nothing is stored, returns the text form of Guid.Empty, not null.
        /// </summary>
        public static string? LastUsedCarrierID
        {
            get => GetString(nameof(LastUsedCarrierID), Guid.Empty.ToString());
            set => SetValue(nameof(LastUsedCarrierID), value);
        }

        public static void RemoveDefaultCAM()
        {
            foreach (var _key in Where(Constants.KEY_CAM_PREFIX))
                Remove(_key);
        }

        public static Guid GetDefaultCAMId()
        {
            var _defaultCam = FirstOrDefault(Constants.KEY_CAM_PREFIX);
            if (string.IsNullOrEmpty(_defaultCam))
                return Guid.Empty;

            return Get<Guid>(_defaultCam);
        }
        #endregion
        /// <summary>
        /// Replacing the container does not clear Cache, so ids that are already cached keep
        /// answering from the old values.
        /// </summary>
        public static ApplicationDataContainer SettingsContainer { get; set; }

        /// <summary>
        /// Holds the last theme resolved or set through Theme; it stays System, the enum's zero
        /// value, until Theme is first read or written.
        /// </summary>
        public static ETheme InlinedTheme { get; private set; }
        /// <summary>
        /// A stored int is cast back to ETheme. Otherwise the brand's "Settings_DefaultTheme" is
        /// parsed, with System as the fallback; that fallback is returned but not stored.
        /// </summary>
        public static ETheme Theme
        {
            get
            {
                object? _current = null;
                Get(nameof(Theme), ref _current);
                if (_current != null)
                {
                    var _ret = (ETheme)_current;
                    InlinedTheme = _ret;
                    return _ret;
                }
                if (!BrandConfig.GetString("Settings_DefaultTheme", out var _defaultTheme))
                    _defaultTheme = string.Empty;

                {
                    var _ret = _defaultTheme.AsEnum<ETheme>() ?? ETheme.System;
                    InlinedTheme = _ret;
                    return _ret;
                }
            }
            set
            {
                InlinedTheme = value;
                SetValue(nameof(Theme), (int)value);
                // Runs after the new value is stored.
                Themer.Instance.Update();
            }
        }

        /// <summary>
        /// When no theme is stored, Theme supplies the brand default. System is resolved from the
        /// application's requested theme: Light maps to Light and anything else maps to Dark.
        /// </summary>
        public static ElementTheme ElementTheme
        {
            get
            {
                object? _current = null;
                Get(nameof(Theme), ref _current);
                ETheme _theme;
                if (_current != null)
                    _theme = (ETheme)_current;
                else
                    _theme = Theme;

                return _theme switch
                {
                    ETheme.Light => ElementTheme.Light,
                    ETheme.Dark => ElementTheme.Dark,
                    _ => Application.Current.RequestedTheme switch
                    {
                        ApplicationTheme.Light => ElementTheme.Light,
                        _ => ElementTheme.Dark,
                    },
                };
            }
        }
    }
}
