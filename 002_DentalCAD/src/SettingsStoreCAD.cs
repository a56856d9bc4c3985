/*
 * Static CAD settings kept by key in the base settings store, each read through a typed getter
 * with its own default for an unset key. Several settings also expose a Property object built once
 * during type initialization from the stored value. Their setters write the store first and then
 * push the new value into that Property, so both stay in step. One value is encrypted before
 * storage, and the export list is flattened into plain records for serialization.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.BrandManagement;
using Dental.CAD.ViewModels;

namespace Dental.CAD
{
    public class SettingsStoreCAD : SettingsStoreBase
    {

        /// <summary>
        /// Static field initializers run before this body, so the Property fields are already
        /// built. When the brand does not enable basic model analysis, advanced analysis is forced
        /// on, and the setter stores this on every type initialization.
        /// </summary>
        static SettingsStoreCAD()
        {
            if (!BrandConfig.GetBrandConfigBooleanValue("Feature_BasicModelAnalysis"))
                AdvancedModelAnalysisIsOn = true;
        }

        /// <summary>
        /// The dialog appears only while no target is stored. The selected helper's Id, or
        /// Guid.Empty when none is selected, is saved, so an empty choice lets the dialog appear
        /// again on the next call.
        /// </summary>
        public static async Task SetupEncodeExportTargetAsync()
        {
            if (EncodeTargetCAD != Guid.Empty)
                return;
            var selectedCAD = (await AsyncTasks.ShowDialogReturnResultAsync(() => new SettingsExportOptionsDialogControl(), d => d.SelectedCADHelper.GetValue()?.Id ?? Guid.Empty, null))
            .Item1;
            EncodeTargetCAD = selectedCAD;
        }

        public static Guid EncodeTargetCAD
        {
            // The target is stored as text; a missing or unparsable value falls back to
            // Guid.Empty.
            get => Conversions.AsGuid(GetString( nameof(EncodeTargetCAD), Guid.Empty.ToString())) ?? Guid.Empty;
            set => SetValue( nameof(SettingsStoreCAD.EncodeTargetCAD), value.ToString());
        }

        public static bool SpacemouseIsOn
        {
            get => GetBoolean(nameof(SpacemouseIsOn), false);
            set => SetValue( nameof(SettingsStoreCAD.SpacemouseIsOn), value);
        }

        public static bool AdvancedModelAnalysisIsOn
        {
            get => GetBoolean(nameof(AdvancedModelAnalysisIsOn), false);
            set => SetValue( nameof(SettingsStoreCAD.AdvancedModelAnalysisIsOn), value);
        }

		public static bool MergeExportedMeshesIsOn
		{
			get => GetBoolean(nameof(MergeExportedMeshesIsOn), true);
			set => SetValue(nameof(SettingsStoreCAD.MergeExportedMeshesIsOn), value);
		}

		public static int TranslationSpeed
		{
			get => GetInt(nameof(TranslationSpeed), 100);
			set => SetValue(nameof(SettingsStoreCAD.TranslationSpeed), value);
		}

		public static string? EncodeConversionHash
		{
			get => GetString(nameof(EncodeConversionHash), null);
			set => SetValue(nameof(SettingsStoreCAD.EncodeConversionHash), value);
		}

		public static bool EncodeContactValid
		{
			get => GetBoolean(nameof(EncodeContactValid), false);
			set => SetValue( nameof(SettingsStoreCAD.EncodeContactValid), value);
		}

        public static int RotationSpeed
        {
            get => GetInt(nameof(RotationSpeed), 100);
            set => SetValue(nameof(SettingsStoreCAD.RotationSpeed), value);
        }

        /// <summary>
        /// The key is the property name, so renaming the property changes the stored key and
        /// orphans any saved value.
        /// </summary>
        private const string ExpertModeTag = nameof(ExpertMode);
        public static bool ExpertMode
        {
            get => GetBoolean(ExpertModeTag, false);
            set
            {
                SetValue(ExpertModeTag, value);
                ExpertModeProperty.Set(value, false);
                // The application title depends on expert mode, so it is refreshed only after the
                // new value is stored and mirrored.
                App.Current.SetApplicationTitle();
            }
        }
		/// <summary>
		/// This is built from the stored value at type load; after that, only the setter above
		/// updates it.
		/// </summary>
		public static Property<bool> ExpertModeProperty = new(new PropertyCA<bool>(null, ExpertMode));

        private const string RALTAREN_UserTag = nameof(RALTAREN_User);
        public static string RALTAREN_User
        {
            get => GetString(RALTAREN_UserTag, string.Empty);
            set
            {
                SetValue(RALTAREN_UserTag, value);
                RALTAREN_UserProperty.Set(value, false);
            }
        }
		public static Property<string> RALTAREN_UserProperty = new(new PropertyCA<string>(null, RALTAREN_User));

		private const string RALTAREN_PswdTag = nameof(RALTAREN_Pswd);
		public static string RALTAREN_Pswd
		{
			// The store holds only encrypted text and each read decrypts it, while the Property
			// receives the unencrypted value.
			get => (CryptoEngine.Instance).Decrypt(GetString(RALTAREN_PswdTag, string.Empty));
			set
			{
				SetValue(RALTAREN_PswdTag, (CryptoEngine.Instance).Encrypt(value));
				RALTAREN_PswdProperty.Set(value, false);
			}
		}
		public static Property<string> RALTAREN_PswdProperty = new(new PropertyCA<string>(null, RALTAREN_Pswd));
		private const string HORNET_PrinterTag = nameof(HORNET_Printer);
        public static string HORNET_Printer
        {
            // When no printer is stored, the default name comes from the resource entry.
            get => GetString(HORNET_PrinterTag, Resources.GetStringOrDefault("Config_HORNET_DefaultPrinterName"));
            set
            {
                SetValue(HORNET_PrinterTag, value);
                HORNET_PrinterProperty.Set(value, false);
            }
        }

		public static Property<string> HORNET_PrinterProperty = new(new PropertyCA<string>(null, HORNET_Printer));

		private const string Slicing_MSAATag = nameof(Slicing_MSAA);
		public static int Slicing_MSAA
		{
			get => GetInt(Slicing_MSAATag, 2);
			set
			{
				SetValue(Slicing_MSAATag, value);
				Slicing_MSAAProperty.Set(value, false);
			}
		}
		public static Property<int> Slicing_MSAAProperty = new(new PropertyCA<int>(null, Slicing_MSAA));

		/// <summary>
		/// This setting has no accessor of its own: the store is read once at type load, and the
		/// Property is the only way the value is exposed.
		/// </summary>
		private const string PressTempDeltaTag = nameof(PressTempDelta);
		// How far the press temperature may go from the press program's default; 30 when unset.
		public static Property<int> PressTempDelta = new(new PropertyCA<int>(null, GetInt(PressTempDeltaTag, 30)));

		/// <summary>
		/// Serialization shape for one export entry. The view model's wrapped values are flattened
		/// into these plain fields on write and rebuilt into view models on read.
		/// </summary>
		private class PSExportData
		{
			public SettingsPSExportViewModel.EPSExportType ExportType { get; set; }
			public string? PrinterID { get; set; }
			public string? PrinterName { get; set; }
			public string? User { get; set; }
			public string? Pswd { get; set; }
			public string? Target { get; set; }
			public List<string> MaterialIDs { get; set; }
		}

		private const string HORNET_ExportTag = nameof(HORNET_Export);
        public static List<SettingsPSExportViewModel.PSExportViewModel> HORNET_Export
        {
            // Each read builds new view models from the stored records, so edits to the returned
            // list are saved only when the list is assigned back.
            get => SettingsStoreCAD.GetSerialized<List<PSExportData>>(HORNET_ExportTag, new List<PSExportData>())
                .Select(s => new SettingsPSExportViewModel.PSExportViewModel(s.ExportType, s.PrinterID, s.PrinterName, s.User, s.Pswd, s.Target, s.MaterialIDs))
                .ToList();
            set
            {
                // MaterialIDs is copied with ToList, so the stored record does not share the view
                // model's collection.
                SetSerialized(HORNET_ExportTag, value?.Select(s => new PSExportData { ExportType = s.ExportType, PrinterID = s.PrinterID, PrinterName = s.PrinterName.Value, User = s.User.Value, Pswd = s.Pswd.Value, Target = s.Target.Value, MaterialIDs = s.MaterialIDs.ToList() }));
                HORNET_ExportProperty.Set(value, false);
            }
		}
		/// <summary>
		/// This is the only readonly Property field here. It is initialized from the deserialized
		/// list at type load.
		/// </summary>
		public static readonly Property<List<SettingsPSExportViewModel.PSExportViewModel>> HORNET_ExportProperty = new(new PropertyCA<List<SettingsPSExportViewModel.PSExportViewModel>>(null, HORNET_Export));
    }
}
