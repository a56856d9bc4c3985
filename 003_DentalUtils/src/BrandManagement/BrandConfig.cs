/*
 * Loads brand settings from AppResources/Resources/BrandConfig.xml under the install folder into a
 * singleton that is created lazily. InitializeAsync finds the file and deserializes it into
 * XMLBrandConfig. InitFromData then flattens its data entries and machine type mappings into
 * BrandDictionary and keeps the structured sections as properties. AfterInit derives flags from
 * the filled dictionary. The static GetString and GetBrandConfigBooleanValue read Instance's
 * dictionary, so lookups made before initialization finishes find no keys.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Utils.Logic.BrandManagement;
using Dental.Utils.Core.Async;

namespace Dental.Utils.BrandManagement
{
    [Singleton]
    public class BrandConfig
    {
        /// <summary>
        /// Keys are compared with the default case-sensitive string comparer. When a name repeats,
        /// the entry read last wins.
        /// </summary>
        public readonly Dictionary<string, string> BrandDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Set to true only at the end of AfterInit, after the dictionary and
        /// TranslationModeEnabledProperty are filled.
        /// </summary>
        public readonly Property<bool> IsBrandConfigLoaded = new Property<bool>((PropertyCA<bool>)null);
        public readonly Property<bool> TranslationModeEnabledProperty = new Property<bool>((PropertyCA<bool>)null);

        /// <summary>
        /// These three properties stay null until InitFromData runs.
        /// ImplantLibraryManufactureOptions also stays null when the ImplantLibrary element is
        /// absent.
        /// </summary>
        public XMLMigration Migration { get; private set; }
        public List<XMLModelWorktypeMapping> ModelWorktypeMappings { get; private set; }
        public List<XMLPriorityManufacturer> ImplantLibraryManufactureOptions { get; private set; }

        /// <summary>
        /// Each call overwrites matching keys but removes none, so a second load merges into the
        /// first.
        /// </summary>
        void InitFromData(XMLBrandConfig config)
        {
            foreach (var configElement in config.ListOfConfigs)
            {
                this.BrandDictionary[configElement.Name] = configElement.Value;
            }

            // Convert default machine type mappings to brand dictionary
            foreach (var defaultMapping in config.DefaultMachineTypeMappings)
            {
                // Mapping entries are written after the data entries. A data element named
                // machineTypeConfig_X is therefore replaced by a mapping whose WorktypeFamilyName
                // is X.
                this.BrandDictionary["machineTypeConfig_" + defaultMapping.WorktypeFamilyName] =
                    defaultMapping.DefaultMachineType;
            }

            Migration = config.Migration;
            ModelWorktypeMappings = config.ModelWorktypeMappings;
            // The null-conditional stops a missing ImplantLibrary element from throwing; the
            // property is then null.
            ImplantLibraryManufactureOptions = config.ImplantLibrary?.ManufacturerPriorityList;

            // AfterInit must follow the dictionary fill because it reads its flags from
            // BrandDictionary.
            AfterInit();
        }

        void AfterInit()
        {
            // The static accessor reads Instance's dictionary, not necessarily this object's.
            TranslationModeEnabledProperty.Set(GetBrandConfigBooleanValue("TranslationMode"), enforce: true);
            // Set last, so anything reacting to the loaded flag already sees the translation mode.
            IsBrandConfigLoaded.Set(true, enforce: true);
            // The value is discarded; only the read of SettingsStoreBase.Theme happens here.
            var _ = SettingsStoreBase.Theme;
            // A missing key assigns false.
            SettingsStoreBase.AllowMultipleInstances = GetBrandConfigBooleanValue("AllowMultipleInstances");
        }

        /// <summary>
        /// Names of BrandConfig keys, for lookups that name the key through a constant.
        /// </summary>
        public static class ConfigEntries
        {
            /// <summary>
            /// nameof makes the value equal the identifier, so the key text is
            /// ShowImplantGeometryDisplayName.
            /// </summary>
            public const string ShowImplantGeometryDisplayName = nameof(ShowImplantGeometryDisplayName);
        }

        ///<summary>Returns the value of a specific BrandConfig key as a boolean</summary>
        public static bool GetBrandConfigBooleanValue(string tagName)
        {
            // The found/not-found result is ignored; a missing key yields an empty string.
            GetString(tagName, out string value);
            // Comparing with true makes every other result false, so only a value that AsBool
            // turns into true gives true.
            return value.AsBool() == true;
        }

        ///<summary>Gets the value of a specific BrandConfig key; returns false and an empty string if the key does not exist.</summary>
        public static bool GetString(string key, out string value)
        {
            // On first use this creates the singleton.
            var dict = Instance.BrandDictionary;
            // ContainsKey and then the indexer; a null key throws ArgumentNullException from
            // Dictionary.
            if (dict != null && dict.ContainsKey(key))
            {
                value = dict[key];
                return true;
            }
            // Callers get an empty string, not null, for a missing key.
            value = "";
            return false;
        }

        #region Initialization
        /// <summary>
        /// The explicit static constructor keeps the type from being marked beforefieldinit. The
        /// instance is therefore built when Instance is first read, and the runtime runs this
        /// initializer once.
        /// </summary>
        private class Nested
        {
            static Nested()
            {
            }
            internal static readonly BrandConfig SingletonInstance = new BrandConfig();
        }

        /// <summary>
        /// Every read returns the same object.
        /// </summary>
        public static BrandConfig Instance => Nested.SingletonInstance;

        /// <summary>
        /// Callers should await this before relying on brand values, because lookups made earlier
        /// find an empty dictionary.
        /// </summary>
        public async Task InitializeAsync()
        {
            LTSFolder installFolder = await DataStorage.InstalledLocation.GetLTSAsync();
            await InitializeAsync(installFolder);
        }

        /// <summary>
        /// Looks only at AppResources/Resources/BrandConfig.xml below the given folder.
        /// </summary>
        private async Task InitializeAsync(LTSFolder installationFolder)
        {
            string appResourcesDir = "AppResources";
            LTSFile brandConfigFile = null;
            // Any exception while finding the two folders or the file is swallowed, which leaves
            // brandConfigFile null.
            try
            {
                var appResourcesFolder = await installationFolder.GetFolderAsync(appResourcesDir);
                var resourcesDir = "Resources";
                brandConfigFile = await (await appResourcesFolder.GetFolderAsync(resourcesDir))
                    .GetFileAsync("BrandConfig.xml");
            }
            catch (Exception ex)
            {
            }
            // When the file is not found, the dictionary stays empty and IsBrandConfigLoaded is
            // never set.
            if (brandConfigFile != null)
            {
                // Deserialization is outside the try, so anything it throws propagates to the
                // caller.
                var brandConfigData = await DataStorage.DeserializeXMLData<XMLBrandConfig>(brandConfigFile);
                InitFromData(brandConfigData);
            }
        }
        #endregion
    }

    #region XML model classes
    /// <summary>
    /// The document's root element must be named Config for XmlSerializer to accept it.
    /// </summary>
    [XmlRoot("Config")]
    public class XMLBrandConfig
    {
        /// <summary>
        /// XmlElement on a list means the repeated data elements sit directly under Config, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("data")]
        public List<XMLData> ListOfConfigs { get; set; }

        [XmlElement("Migration")]
        public XMLMigration Migration { get; set; }

        /// <summary>
        /// XmlArray with XmlArrayItem expects a DefaultMachineTypeMappings wrapper holding
        /// MachineTypeMapping children.
        /// </summary>
        [XmlArray("DefaultMachineTypeMappings")]
        [XmlArrayItem("MachineTypeMapping")]
        public List<XMLMachineTypeMapping> DefaultMachineTypeMappings { get; set; }

        [XmlArray("ModelWorktypeMappingList")]
        [XmlArrayItem("ModelWorktypeMapping")]
        public List<XMLModelWorktypeMapping> ModelWorktypeMappings { get; set; }

        [XmlElement("ImplantLibrary")]
        public XMLImplantLibrary ImplantLibrary { get; set; }
    }

    /// <summary>
    /// This XmlRoot applies only when data is the document root. Inside Config, the XmlElement name
    /// on ListOfConfigs applies.
    /// </summary>
    [XmlRoot("data")]
    public class XMLData
    {
        /// <summary>
        /// The name attribute and the child value element together become one BrandDictionary
        /// entry.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Each list pairs old and new short names under its own wrapper element. BrandConfig passes
    /// this object on unchanged as Migration.
    /// </summary>
    public class XMLMigration
    {
        [XmlArray("Materials")]
        [XmlArrayItem("Material")]
        public List<XMLShortNamePair> Materials { get; set; }

        [XmlArray("MaterialProperties")]
        [XmlArrayItem("MaterialProperty")]
        public List<XMLShortNamePair> MaterialProperties { get; set; }

        [XmlArray("Worktypes")]
        [XmlArrayItem("Worktype")]
        public List<XMLShortNamePair> Worktypes { get; set; }

        [XmlArray("CAMTypes")]
        [XmlArrayItem("CAMType")]
        public List<XMLShortNamePair> CAMTypes { get; set; }

        [XmlArray("WorktypeDefinitions")]
        [XmlArrayItem("WorktypeDefinition")]
        public List<XMLShortNamePair> WorktypeDefinitions { get; set; }
    }

    public class XMLShortNamePair
    {
        [XmlElement("OldShortName")]
        public string OldShortName { get; set; }

        [XmlElement("NewShortName")]
        public string NewShortName { get; set; }
    }

    public class XMLModelWorktypeMapping
    {
        [XmlAttribute("UIName")]
        public string UIName { get; set; }

        /// <summary>
        /// An absent attribute leaves false. The text must be an XML boolean such as true, false, 1
        /// or 0.
        /// </summary>
        [XmlAttribute("OnlySingleTooth")]
        public bool OnlySingleTooth { get; set; }

        [XmlArray("ModelWorktypeList")]
        [XmlArrayItem("ModelWorktype")]
        public List<string> ModelWorktypeList { get; set; }
    }

    public class XMLImplantLibrary
    {
        [XmlArray("ManufacturerPriorityList")]
        [XmlArrayItem("PriorityManufacturer")]
        public List<XMLPriorityManufacturer> ManufacturerPriorityList { get; set; }
    }

    public class XMLPriorityManufacturer
    {
        [XmlAttribute("brandID")]
        public string BrandID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// An absent attribute leaves 0; text that is not an integer fails deserialization.
        /// </summary>
        [XmlAttribute("priority")]
        public int Priority { get; set; }
    }
    #endregion
}
