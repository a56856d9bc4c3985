/*
 * Holds the session's shared state in two stores, both guarded by one lock: named boolean
 * condition flags, and string values keyed by EDataManagerDataType. Every write bumps a counter
 * property, ConditionFieldsState or DataFieldsState. The cached properties handed out by
 * GetConditionalProperty and GetDataProperty recompute from those counters, so bindings re-read
 * after any change. ResetToDefaults reloads the flag defaults and drops every value except the
 * project name; it runs at construction and on each app mode change. SaveState serializes both
 * stores as one JSON object that Restore reads back, and Restore also accepts a bare value
 * dictionary.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.Utils.Parameters;
using Newtonsoft.Json;
using static Dental.Utils.Resources;

namespace Dental.CAD.Manager
{
    [Singleton]
    public class DataManager
    {
        /// <summary>
        /// Reading this property creates the single instance on first use; the empty static
        /// constructor in Nested keeps the runtime from initializing it earlier.
        /// </summary>
        public static DataManager Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly DataManager SingletonInstance = new DataManager();

            static Nested() { }
        }

        /// <summary>
        /// These names go into the value store through ToString, and parsing matches only "TIF" and
        /// "Gerber", mapping any other text to BasicModelAnalysis.
        /// </summary>
        public enum eCorrectionAreaMethod
        {
            TIF,
            Gerber,
            BasicModelAnalysis
        }

        /// <summary>
        /// Counter incremented on every flag write; its value means nothing beyond signalling that
        /// flags changed.
        /// </summary>
        public readonly Property<int> ConditionFieldsState = new();

        /// <summary>
        /// Condition flags by name; ResetToDefaults refills it from _defaults, and a name not
        /// present reads as false.
        /// </summary>
        private readonly Dictionary<string, bool> _conditionFields = [];
        /// <summary>
        /// Cache of one computed property per lowercased flag name, so repeated calls return the
        /// same instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, Property<bool>> _conditionProperties = [];
        /// <summary>
        /// Values are kept as strings; numbers and booleans are written with the invariant culture,
        /// e.g. true becomes "True", the form Restore compares against.
        /// </summary>
        private readonly Dictionary<EDataManagerDataType, string> _appData = [];
        private readonly ConcurrentDictionary<EDataManagerDataType, Property<string>> _dataProperties = [];

        public readonly Property<int> DataFieldsState = new();

        /// <summary>
        /// Flag values loaded by ResetToDefaults; "advancedmodelanalysis" is set there from the
        /// settings store, and "dentureborder" has no default, so it reads false until set.
        /// </summary>
        private readonly Dictionary<string, bool> _defaults = new() { { "tif", false },
            { "showmodelanalysis", true },
            { "usesmilling", true },
            { "functionalimpression", true },
            { "antagonistlowerjaw", false },
            { "antagonistupperjaw", false },
            { "allinonescan", false },
            { "solbenorelection", false }};

        /// <summary>
        /// Guards both _conditionFields and _appData; the two property caches are concurrent
        /// dictionaries and do not take it.
        /// </summary>
        private readonly object _lock = new();

        private DataManager()
        {
            ResetToDefaults();

            // Hands GetConditionValue to HandleEx as its CheckCFHook, so that code reads the same
            // flags.
            HandleEx.CheckCFHook = GetConditionValue;

            // Each app mode change resets to defaults; the per-mode overrides of
            // SetModuleSpecificDefaults are not applied by this handler.
            ChangeAppModePropertyEvent.Add(() =>
            {
                ResetToDefaults();
                return Task.CompletedTask;
            });
        }

        public void SetModuleSpecificDefaults()
        {
            // Resets first, so overrides from a previous mode do not survive; Prescan and Edit
            // then turn milling off, while other modes keep the default true.
            ResetToDefaults();

            switch (AppModeProperty.Value)
            {
                case EAppMode.Prescan:
                case EAppMode.Edit:
                    SetConditionField("usesmilling", false);
                    break;
            }
        }

        public void AddData(EDataManagerDataType key, string data) => AddDataInternal(key, data);
        /// <summary>
        /// A null argument stays null rather than becoming text, and AddDataInternal then stores a
        /// null value under the key.
        /// </summary>
        public void AddData(EDataManagerDataType key, bool? data) => AddDataInternal(key, data?.ToString(CultureInfo.InvariantCulture));
        public void AddData(EDataManagerDataType key, int? data) => AddDataInternal(key, data?.ToString(CultureInfo.InvariantCulture));
        public void AddData(EDataManagerDataType key, double? data) => AddDataInternal(key, data?.ToString(CultureInfo.InvariantCulture));


        /// <summary>
        /// Marked as an error, so any call to this overload fails to compile.
        /// </summary>
        [Obsolete("The data of the parameter should be added, and not the parameter object itself!", true)]
        public void AddData(EDataManagerDataType key, IValueParameter data) => AddDataInternal(key, data.NeutralStringValue);

        /// <summary>
        /// Listeners are notified even when the key was not present.
        /// </summary>
        public void ClearData(EDataManagerDataType key)
        {
            lock (_lock)
            {
                if (_appData.ContainsKey(key))
                {
                    _ = _appData.Remove(key);
                }
            }

            TriggerDataFieldsStateUpdate();
        }

        /// <summary>
        /// Strings pass through unchanged, and other non-null values use their own ToString, which
        /// for culture-sensitive types follows the current culture. A null value is stored as null,
        /// so ContainsKey then reports the key and GetData returns null instead of an empty string.
        /// </summary>
        private void AddDataInternal<T>(EDataManagerDataType key, T data)
        {
            var strData = data as string;

            if (strData == null && data != null)
            {
                strData = data.ToString();
            }

            lock (_lock)
            {
                _appData[key] = strData;
            }

            TriggerDataFieldsStateUpdate();
        }

        /// <summary>
        /// Writes to the upper-jaw key, the lower-jaw key, or both, depending on what IsUpper and
        /// IsLower report for the object; a null object writes nothing and raises no update.
        /// </summary>
        public void AddDataInternal<T>(eDentalObject? conditional, EDataManagerDataType keyUpper,
            EDataManagerDataType keyLower, T data)
        {
            if (conditional?.IsUpper() == true)
            {
                AddDataInternal(keyUpper, data);
            }

            if (conditional?.IsLower() == true)
            {
                AddDataInternal(keyLower, data);
            }
        }

        public void AddData(eDentalObject? conditional, EDataManagerDataType keyUpper,
            EDataManagerDataType keyLower, float data)
        {
            // The float is formatted with the invariant culture here, so 1.5 is stored as "1.5"
            // rather than a culture-specific "1,5".
            AddDataInternal(conditional, keyUpper, keyLower, data.ToString(CultureInfo.InvariantCulture));
        }
        public void AddData(eDentalObject? conditional, EDataManagerDataType keyUpper,
            EDataManagerDataType keyLower, string data)
        {
            AddDataInternal(conditional, keyUpper, keyLower, data);
        }

        private void TriggerConditionFieldsStateUpdate()
        {
            // enforce with an incremented value makes sure listeners fire even when the same
            // flag is written twice.
            ConditionFieldsState.Set(ConditionFieldsState.Value + 1, enforce: true, callCallback: true);
        }

        /// <summary>
        /// Same counter bump as for flags, but for the value store, driving the properties from
        /// GetDataProperty.
        /// </summary>
        private void TriggerDataFieldsStateUpdate()
        {
            DataFieldsState.Set(DataFieldsState.Value + 1, enforce: true, callCallback: true);
        }

        /// <summary>
        /// Readers lowercase the name before lookup, so a flag must be written with a lowercase
        /// name to be found; every name used in this class is lowercase.
        /// </summary>
        public void SetConditionField(string field, bool value)
        {
            lock (_lock)
            {
                _conditionFields[field] = value;
            }

            TriggerConditionFieldsStateUpdate();
        }

        /// <summary>
        /// Removing a flag makes it read false, not its entry in _defaults; for example resetting
        /// "showmodelanalysis" turns ModelAnalysisStepsActive from true to false.
        /// </summary>
        public void ResetConditionField(string field)
        {
            lock (_lock)
            {
                if (_conditionFields.ContainsKey(field))
                {
                    _ = _conditionFields.Remove(field);
                }
            }
            TriggerConditionFieldsStateUpdate();
        }

        public void ResetToDefaults()
        {
            lock (_lock)
            {
                _conditionFields.Clear();

                foreach (var dflt in _defaults)
                {
                    _conditionFields.Add(dflt.Key, dflt.Value);
                }

                // Iterates a copy so entries can be removed inside the loop; ProjectName is the
                // only value kept across a reset.
                foreach (var item in _appData.ToArray())
                {
                    if (item.Key == EDataManagerDataType.ProjectName)
                        continue;

                    _ = _appData.Remove(item.Key);
                }

                // This setter takes _lock again and bumps the flag counter while the lock is still
                // held; the lock is reentrant for the same thread.
                UseAdvancedModelAnalysis = SettingsStoreCAD.AdvancedModelAnalysisIsOn;

                // Add cannot collide here because the loop above removed this key, so after every
                // reset the stored method is Gerber.
                _appData.Add(EDataManagerDataType.CorrectionAreaMethod, eCorrectionAreaMethod.Gerber.ToString());
            }

            TriggerConditionFieldsStateUpdate();
            TriggerDataFieldsStateUpdate();
        }

        public bool GetConditionValue(string field)
        {
            lock (_lock)
            {
                // Lookup uses the lowercased name and any unknown name yields false, so a misspelt
                // flag name reads as false rather than failing.
                if (!_conditionFields.TryGetValue(field.ToLower(), out var val))
                {
                    val = false;
                }

                return val;
            }
        }

        /// <summary>
        /// Each property recomputes GetConditionValue whenever ConditionFieldsState changes;
        /// GetOrAdd may run the factory more than once under contention, but only one property per
        /// name is kept.
        /// </summary>
        public Property<bool> GetConditionalProperty(string field) => _conditionProperties.GetOrAdd(field.ToLower(),
            f => new Property<bool>(AutoCompute.Get(ConditionFieldsState, _ => GetConditionValue(f))));

        /// <summary>
        /// Tells a flag stored as false apart from one never set, which GetConditionValue cannot
        /// do.
        /// </summary>
        public bool ConditionDefined(string field)
        {
            lock (_lock)
            {
                return _conditionFields.TryGetValue(field.ToLower(), out _);
            }
        }

        public bool ContainsKey(EDataManagerDataType key)
        {
            lock (_lock)
            {
                return _appData.ContainsKey(key);
            }
        }

        /// <summary>
        /// A missing key is logged and answered with an empty string; the log write happens outside
        /// the lock.
        /// </summary>
        public string GetData(EDataManagerDataType key)
        {
            lock (_lock)
            {
                if (_appData.ContainsKey(key))
                {
                    return _appData[key];
                }
            }

            RunningLog.Instance.WriteLine("Item not found in the data manager, returning empty string: " + key.ToString());
            return string.Empty;
        }

        /// <summary>
        /// Cached per key and recomputed from GetData on every DataFieldsState change.
        /// </summary>
        public Property<string> GetDataProperty(EDataManagerDataType key) => _dataProperties.GetOrAdd(key,
            f => new Property<string>(AutoCompute.Get(DataFieldsState, _ => GetData(f))));

        /// <summary>
        /// Returns false for null input or for any failure while parsing or applying. On failure
        /// the value store is left holding only the Gerber method, while the flags may already have
        /// been replaced.
        /// </summary>
        internal bool Restore(string? data)
        {
            if (data == null)
            {
                return false;
            }

            try

            {
                // The current contents are copied only to give DeserializeAnonymousType the shape
                // of the saved object; the copies are not written back.
                Dictionary<EDataManagerDataType, string> appData;
                Dictionary<string, bool> conditionFields;
                lock (_lock)
                {
                    // ReSharper disable once StyleCop.SA1117
                    appData =
                        _appData.ToDictionary(p => p.Key, p => p.Value);
                    conditionFields =
                        _conditionFields.ToDictionary(p => p.Key, p => p.Value);
                }

                var anon = new { AppData = appData,
                    ConditionFields = conditionFields };

                anon = JsonConvert.DeserializeAnonymousType(data, anon);
                // No AppData member means the text is the older format, a bare dictionary of
                // values. Its flags are then rebuilt from three values whose text is compared with
                // "True", the form AddData writes for booleans.
                if (anon.AppData == null)
                {
                    var oldDataManager = JsonConvert.DeserializeObject<Dictionary<EDataManagerDataType, string>>(data);
                    lock (_lock)
                    {
                        _appData.Clear();
                        _appData.Add(EDataManagerDataType.CorrectionAreaMethod, eCorrectionAreaMethod.Gerber.ToString());
                        foreach (var kvPair in oldDataManager)
                        {
                            _ = _appData.TryAdd(kvPair.Key, kvPair.Value);
                        }
                    }
                    TriggerDataFieldsStateUpdate();

                    if (oldDataManager.ContainsKey(EDataManagerDataType.FunctionalImpression))
                    {
                        FunctionalImpression = oldDataManager[EDataManagerDataType.FunctionalImpression] == "True";
                    }
                    if (oldDataManager.ContainsKey(EDataManagerDataType.ModelAnalysisStepsActive))
                    {
                        ModelAnalysisStepsActive = oldDataManager[EDataManagerDataType.ModelAnalysisStepsActive] == "True";
                    }
                    if (oldDataManager.ContainsKey(EDataManagerDataType.AllInOneScan))
                    {
                        AllInOneScan = oldDataManager[EDataManagerDataType.AllInOneScan] == "True";
                    }
                }
                else
                {
                    lock (_lock)
                    {
                        _appData.Clear();
                        _appData.Add(EDataManagerDataType.CorrectionAreaMethod, eCorrectionAreaMethod.Gerber.ToString());
                        foreach (var kvPair in anon.AppData)
                        {
                            _ = _appData.TryAdd(kvPair.Key, kvPair.Value);
                        }

                        // Flags are replaced wholesale, so defaults missing from the saved set
                        // read false afterwards.
                        _conditionFields.Clear();
                        foreach (var kvPair in anon.ConditionFields)
                        {
                            _conditionFields.Add(kvPair.Key, kvPair.Value);
                        }
                    }

                    TriggerConditionFieldsStateUpdate();
                    TriggerDataFieldsStateUpdate();
                }

                // An all-in-one scan implies a functional impression, so that flag is forced on.
                if (AllInOneScan)
                {
                    FunctionalImpression = true;
                }

                bool triExists;
                string tri;
                lock (_lock)
                {
                    triExists = _appData.ContainsKey(EDataManagerDataType.CorrectionAreaMethod);
                    tri = triExists ? _appData[EDataManagerDataType.CorrectionAreaMethod] : string.Empty;
                }
                if (triExists)
                {
                    // Writing through the setter re-derives the "tif" flag, true only for TIF with
                    // the advanced setting on, and rewrites the stored name; any text other than
                    // "TIF" or "Gerber" becomes BasicModelAnalysis.
                    CorrectionAreaMethod = tri switch
                    {
                        "TIF" => eCorrectionAreaMethod.TIF,
                        "Gerber" => eCorrectionAreaMethod.Gerber,
                        _ => eCorrectionAreaMethod.BasicModelAnalysis,
                    };
                }

                lock (_lock)
                {
                    // Jaws without a saved insertion direction get "0 0 0", so later reads of
                    // these keys do not hit the empty-string fallback of GetData.
                    if (!_appData.ContainsKey(EDataManagerDataType.InsertionDirection_UpperJaw))
                    {
                        _appData[EDataManagerDataType.InsertionDirection_UpperJaw] = "0 0 0";
                    }
                    if (!_appData.ContainsKey(EDataManagerDataType.InsertionDirection_LowerJaw))
                    {
                        _appData[EDataManagerDataType.InsertionDirection_LowerJaw] = "0 0 0";
                    }
                }

                TriggerDataFieldsStateUpdate();
            }
            catch
            {
                lock (_lock)
                {
                    _appData.Clear();
                    _appData.Add(EDataManagerDataType.CorrectionAreaMethod, eCorrectionAreaMethod.Gerber.ToString());
                }

                TriggerDataFieldsStateUpdate();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies both stores under the lock and serializes them as an object with AppData and
        /// ConditionFields members, the shape Restore checks for first.
        /// </summary>
        internal string SaveState()
        {
            Dictionary<EDataManagerDataType, string> appData;
            Dictionary<string, bool> conditionFields;
            lock (_lock)
            {
                // ReSharper disable once StyleCop.SA1117
                appData =
                    _appData.ToDictionary(p => p.Key, p => p.Value);
                conditionFields =
                    _conditionFields.ToDictionary(p => p.Key, p => p.Value);
            }

            var bundle = new { AppData = appData,
                ConditionFields = conditionFields };
            return JsonConvert.SerializeObject(bundle);
        }

        /// //////////// SPECIFIC VALUES ////////////
        public bool FunctionalImpression
        {
            // True when either flag is set, so setting this to false still reads true while
            // allinonescan is on.
            get => GetConditionValue("functionalimpression") || GetConditionValue("allinonescan");
            set => SetConditionField("functionalimpression", value);
        }

        public bool AllInOneScan
        {
            get => GetConditionValue("allinonescan");
            set => SetConditionField("allinonescan", value);
        }

        public bool ModelAnalysisStepsActive
        {
            get => GetConditionValue("showmodelanalysis");
            set => SetConditionField("showmodelanalysis", value);
        }

        public bool UseAdvancedModelAnalysis
        {
            // Filled from the settings store on every reset; CorrectionAreaMethod and AskShortFlow
            // consult the settings store directly rather than this flag.
            get => GetConditionValue("advancedmodelanalysis");
            set => SetConditionField("advancedmodelanalysis", value);
        }

        public bool DentureBorder
        {
            get => GetConditionValue("dentureborder");
            set => SetConditionField("dentureborder", value);
        }

        public eCorrectionAreaMethod CorrectionAreaMethod
        {
            // With the advanced setting off this is always BasicModelAnalysis, whatever is stored;
            // otherwise a missing entry gives Gerber and unrecognised text gives
            // BasicModelAnalysis.
            get
            {
                if (!SettingsStoreCAD.AdvancedModelAnalysisIsOn)
                    return eCorrectionAreaMethod.BasicModelAnalysis;

                if (ContainsKey(EDataManagerDataType.CorrectionAreaMethod))
                {

                    return GetData(EDataManagerDataType.CorrectionAreaMethod) switch
                    {
                        "TIF" => eCorrectionAreaMethod.TIF,
                        "Gerber" => eCorrectionAreaMethod.Gerber,
                        _ => eCorrectionAreaMethod.BasicModelAnalysis,
                    };
                }

                return eCorrectionAreaMethod.Gerber;
            }

            // For example, setting TIF while the advanced setting is off stores "TIF" but leaves
            // the "tif" flag false, and the getter still returns BasicModelAnalysis.
            set
            {
                SetConditionField("tif", value == eCorrectionAreaMethod.TIF && SettingsStoreCAD.AdvancedModelAnalysisIsOn);
                AddData(EDataManagerDataType.CorrectionAreaMethod, value.ToString());
            }
        }

        /// <summary>
        /// Returns -1 outside BDS mode; otherwise Gerber gives 0, TIF 1 and BasicModelAnalysis 2,
        /// as resolved by the getter above, so with the advanced setting off BDS always gets 2.
        /// </summary>
        public int CorrectionAreaMethodForCore()
        {
            if (AppModeProperty.Value != EAppMode.BDS)
                return -1;

            return CorrectionAreaMethod switch
            {
                eCorrectionAreaMethod.Gerber => 0,
                eCorrectionAreaMethod.TIF => 1,
                eCorrectionAreaMethod.BasicModelAnalysis => 2,
                _ => 0,
            };
        }

        /// <summary>
        /// Gives 0 when neither antagonist flag is set, 1 whenever the upper one is set, even if
        /// the lower one is too, and 2 for lower only; for example both true gives 1.
        /// </summary>
        public int AntagonistJawInfoForCore()
        {
            var alj = GetConditionValue("antagonistlowerjaw");
            var auj = GetConditionValue("antagonistupperjaw");

            return !alj && !auj ? 0
                : auj ? 1
                : 2;
        }

        public bool AskShortFlow
        {
            // Requires the advanced setting on; AllInOneScan is already covered by
            // FunctionalImpression, so DentureBorder is the only extra case this check adds.
            get => SettingsStoreCAD.AdvancedModelAnalysisIsOn && (FunctionalImpression || AllInOneScan || DentureBorder);
        }

        public bool HasSolbeNorelection
        {
            get => GetConditionValue("solbenorelection");
            set => SetConditionField("solbenorelection", value);
        }
    }
}
