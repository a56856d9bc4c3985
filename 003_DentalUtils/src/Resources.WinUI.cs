/*
 * Resolves localized strings, XAML resources and embedded assembly resources, with string lookups
 * depending on the current application mode. GetString and its variants go through
 * GetResellerString into GetResellerStringByRef, which tries BrandConfig, then each ResourceLoader
 * (first with a mode prefix, then with the bare id), and then expands macros. Init fills the
 * loaders, the XAML dictionary and the macros, and the lookups that read _resources need it to
 * have run first. The static constructor builds the mode and license properties, derives
 * GlobalModeProperty and OperateWithoutLicense from AppModeProperty, and registers a check for app
 * close.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Resources;
using Windows.UI;
using Windows.UI.Text;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Reflection;
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Regions;
using Dental.Utils.DataServices;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using System.ComponentModel.DataAnnotations;
using TextAlignment = Microsoft.UI.Xaml.TextAlignment;


namespace Dental.Utils
{
	public static partial class Resources
	{
		#region ResourceLoaders
		private static ResourceLoader _strings;
		private static ResourceLoader _stringsCAD;
		private static ResourceLoader _stringsMGR;
		private static ResourceLoader _stringsBOTH;
		private static ResourceLoader _stringsWTE;
		private static ResourceLoader _customStrings;

		/// <summary>
		/// Used only by GetResourceInUIThread. Entries are added for non-empty results and are
		/// never removed.
		/// </summary>
		private static readonly ConcurrentDictionary<string, string> _resourceCache = [];

		/// <summary>
		/// Loaded in Init from the embedded Macros.xml. It stays null if Init got no dictionary or
		/// the stream is missing, and then no macros are expanded.
		/// </summary>
		private static ResourceMacros _macros;

		private static ResourceDictionary _resources;
		private static ResourceLoader _sharedResources;
		#endregion

		/// <summary>
		/// Returns null when no source yields a non-empty string, and an empty string for a blank
		/// id.
		/// </summary>
		static string GetResellerString(string resource)
		{
			string result = null;
			GetResellerStringByRef(resource, ref result);
			return result;
		}

		static void GetResellerStringByRef(string id, ref string result)
		{
			// Changes r only while it is still empty, so the first loader that yields a value
			// wins. A null loader leaves r as it is. For example, in MGR mode with id "Title" it
			// tries "Manager_Title" and then "Title".
			string FetchStringFrom(ResourceLoader rl, string r, string str) {

				if (string.IsNullOrEmpty(r))
				{
					r = rl?.GetString(str + id);
				}
				if (string.IsNullOrEmpty(r))
				{
					r = rl?.GetString(id);
				}
				return r;
			}

			// A blank id gives an empty string rather than null, so GetString returns "" instead
			// of the "Missing:" text.
			if (string.IsNullOrWhiteSpace(id))
			{
				result = string.Empty;
				return;
			}

			string prefix;
			// Modes without a case get an empty prefix, so both lookups in FetchStringFrom use the
			// same key.
			switch (AppModeProperty.Value)
			{
				case EAppMode.MGR: prefix = "Manager_"; break;
				case EAppMode.ENC: prefix = "Encode_"; break;
				case EAppMode.DSP: prefix = "Scanner_"; break;
				case EAppMode.ToothEditor:
				case EAppMode.SetupEditor:
				case EAppMode.LibraryEditor: prefix = "LibraryEditor_"; break;
				case EAppMode.BDS:
				case EAppMode.TPS:
				case EAppMode.FCT:
				case EAppMode.CAD:
				case EAppMode.PMP: prefix = "CAD_"; break;
				case EAppMode.GNA: prefix = "GNA_"; break;
				case EAppMode.CUT: prefix = "CUT_"; break;
				case EAppMode.TRX: prefix = "TRX_"; break;
				case EAppMode.T4A: prefix = "T4A_"; break;
				case EAppMode.PRS: prefix = "PRS_"; break;
				default: prefix = ""; break;
			}
			
			// A BrandConfig value takes precedence over every loader, because FetchStringFrom
			// passes on any non-empty value unchanged.
			BrandConfig.GetString(id, out var r1);

			r1 = FetchStringFrom(_customStrings, r1, prefix);

			r1 = FetchStringFrom(_strings, r1, prefix);
			r1 = FetchStringFrom(_stringsCAD, r1, prefix);
			r1 = FetchStringFrom(_stringsMGR, r1, prefix);
			r1 = FetchStringFrom(_stringsBOTH, r1, prefix);
			r1 = FetchStringFrom(_stringsWTE, r1, prefix);
			// Macros are expanded for the selected language whichever source supplied the string,
			// BrandConfig included.
			if (_macros != null)
			{
				r1 = _macros.Unroll(r1, SettingsStoreBase.Language);
			}
			// Empty results are turned into null so callers can fall back with ??.
			result = string.IsNullOrEmpty(r1) ? null : r1;
		}

        #region Strings

        public static string GetString(string resource) {
			var resellerString = GetResellerString(resource);
			// An unresolved id shows up in the UI as "Missing: <id>" instead of being blank.
			return resellerString ?? "Missing: " + resource;
		}

		public static readonly AsyncEventHandler ChangeAppModePropertyEvent = new();

		public static bool HasString(string resource) {
			return !string.IsNullOrEmpty(GetResellerString(resource));
		}

		/// <summary>
		/// Because the Obsolete error flag is set, any call that binds to this overload fails to
		/// compile, so the body never runs.
		/// </summary>
		[Obsolete("You forgot to use .Value", true)]
		public static string GetString<T>(string resource, IPropertyByType<T> p) {

			return string.Empty;
		}

		/// <summary>
		/// Format errors come back as text, not exceptions. For example, a resource "{0} of {1}"
		/// given one value throws FormatException and the call returns "Format: &lt;id&gt;". The
		/// "Missing:" placeholder is formatted too.
		/// </summary>
		public static string GetString(string resource, params object[] values) {
			try {
				var resellerString = GetResellerString(resource);

				resellerString = resellerString ?? "Missing: " + resource;
				return string.Format(resellerString, values);
			}
			catch (ArgumentNullException) {
				return "ArgumentNull: " + resource;
			}
			catch (FormatException) {
				return "Format: " + resource;
			}
		}

		/// <summary>
		/// Null and empty results both give defaultString, and so does a blank id, because its
		/// lookup returns "".
		/// </summary>
		public static string GetStringOrDefault(string resource, string defaultString = "")
		{
		    var resellerString = GetResellerString(resource);
		    if (!string.IsNullOrEmpty(resellerString))
		    {
		        return resellerString;
		    }
		    else
		    {
		        return defaultString;
		    }
		}

        /// <summary>
        /// Given a resource name, returns an object that can also be cast into Type T
        /// </summary>
        /// <typeparam name="T">The type to cast to</typeparam>
        /// <param name="id">The id as specified in BrandConfig.xml</param>
        /// <returns>Returns the converted resource, or the default of T if it is missing or could not be converted</returns>
        public static T GetBrandConfigResource<T>(string id) {
			// Goes through the whole lookup chain, not only BrandConfig. For example, "42" asked
			// for as int gives 42, while "abc" throws inside ChangeType and gives default(T).
			var resellerString = GetResellerString(id);
			if (string.IsNullOrEmpty(resellerString)) return default(T);
			try {
				T result = (T)Convert.ChangeType(resellerString, typeof(T));
				return result;
			}
			catch {
				T result = default(T);
				return result;
			}
		}

		#endregion

		static Resources() {
			// The check passes at once when no critical region is active. Otherwise it passes only
			// if the user picks OK in the warning dialog.
			AppLifetime.AddCheck(async () => 
			       !CriticalRegion.Inside
			       || await MessageBox.ShowOkCancelAsync(GetString("Warning"), GetString("OnGoingCriticalActionOnApplicationClose"), ContentDialogButton.Primary) == EDialogResult.Ok
			);
			// Keeps NULL, MGR, DSP and WorkTypeEditor as they are and maps every other mode to
			// CAD, so GNA, for example, becomes CAD.
			EAppMode ComputeGlobalModeProperty(EAppMode appMode)
			{
				switch (appMode)
				{
					case EAppMode.NULL:
						return EAppMode.NULL;
					case EAppMode.MGR:
						return EAppMode.MGR;
					case EAppMode.DSP:
						return EAppMode.DSP;
					case EAppMode.WorkTypeEditor:
						return EAppMode.WorkTypeEditor;
					default:
						return EAppMode.CAD;
				}
			}
			PluginModeProperty = new Property<EAppMode>(new PropertyCA<EAppMode>(defaultValue: EAppMode.NULL));
			AppModeProperty = new Property<EAppMode>(new PropertyCA<EAppMode>(defaultValue: EAppMode.NULL));
			// GlobalModeProperty is computed from AppModeProperty through
			// ComputeGlobalModeProperty rather than set directly.
			GlobalModeProperty = new Property<EAppMode>(AutoCompute.Get(AppModeProperty, ComputeGlobalModeProperty));

			RootFolderSettingsLocked = new Property<bool>();

			// Matches on the lowercased enum name. TRX and T4A give false, PRS gives the brand
			// flag "EnablePRSDemoMode", and every other mode gives true.
			OperateWithoutLicense =
				new Property<bool>(
					AutoCompute.Get(AppModeProperty,
						(EAppMode am) =>
						{
							var amString = am.ToString().ToLowerInvariant();
							if (amString is "trx" or "t4a")
							{
								return false;
							}
							return amString is not "prs" || BrandConfig.GetBrandConfigBooleanValue($"Enable{EAppMode.PRS.ToString()}DemoMode");
						}));

			// The empty license is named after the value AppModeProperty holds at this point,
			// which is its default.
			AppLicenseProperty = new Property<DataServices.License>(new PropertyCA<DataServices.License>(defaultValue: DataServices.License.EmptyLicense(AppModeProperty.Value.ToString())));
		}
        public static bool IsLicenseServerOnline { get; set; } = false;
        /// <summary>
        /// The string loaders have to be assigned before any GetString call can find .resw text.
        /// Macros load only when a dictionary is passed, and a missing
        /// "&lt;assembly&gt;.Strings.Macros.xml" stream returns early, which leaves _macros null.
        /// </summary>
        public static void Init(ResourceDictionary resources) {
			//localized strings from .resw file
			_strings = ResourceLoader.GetForViewIndependentUse("AppResources/Strings");
			_stringsCAD = ResourceLoader.GetForViewIndependentUse("AppResources/StringsCAD");
			_stringsMGR = ResourceLoader.GetForViewIndependentUse("AppResources/StringsMGR");
			_stringsBOTH = ResourceLoader.GetForViewIndependentUse("AppResources/StringsBOTH");
			_stringsWTE = ResourceLoader.GetForViewIndependentUse("AppResources/StringsWTE");

			_resources = resources;
			_customStrings = ResourceLoader.GetForViewIndependentUse("AppResources/Custom_Strings");
			_sharedResources = ResourceLoader.GetForViewIndependentUse("AppResources/Resources");

			if (resources != null) {
				var assemblyResources = GetAssemblyResources();
				using (var stream = assemblyResources.GetManifestResourceStream(assemblyResources.GetName().Name + ".Strings.Macros.xml")) {
					if (stream == null)
					{
						return;
					}
					using var reader = new StreamReader(stream);
					_macros = reader.ReadToEnd().FromXMLString<ResourceMacros>();
				}
			}
		}

		public static bool HasResource(string id)
		{
			return !string.IsNullOrEmpty(GetResource(id));
		}
		
		/// <summary>
		/// Tries the cache off the UI thread first. On a miss it runs the same lookup as
		/// GetResource on the UI thread through RunInUI. Only non-empty results are cached, so a
		/// missing id is looked up again on every call.
		/// </summary>
		public static string GetResourceInUIThread(string id) {
			try {
				_resourceCache.TryGetValue(id, out var value);
				if (!string.IsNullOrEmpty(value)) {
					return value;
				}
			}
			catch { }

			return AsyncTasks.RunInUI<string>(() =>
			{
				var r = _resources.ContainsKey(id) ? _resources[id] as string : null;
				if (string.IsNullOrEmpty(r))
				{
					r = _sharedResources?.GetString(id);
				}

				if (!string.IsNullOrEmpty(r))
				{
					try {
						_resourceCache.TryAdd(id, r);
					}
					catch { }

				}

				if (!string.IsNullOrEmpty(r))
				{
					return r;
				}

				return null;
			});
		}
		/// <summary>
		/// A dictionary entry that is not a string becomes null through "as", and the shared loader
		/// is then tried. An empty result becomes null.
		/// </summary>
		public static string GetResource(string id) {
			var r = _resources.ContainsKey(id) ? _resources[id] as string : null;
			if (string.IsNullOrEmpty(r))
			{
				r = _sharedResources?.GetString(id);
			}

			if (!string.IsNullOrEmpty(r))
			{
				return r;
			}

			return null;
		}

		/// <summary>
		/// Reads Application.Current.Resources, not the dictionary stored by Init.
		/// </summary>
		public static T GetStaticResource<T>(string id) where T : class {
			ResourceDictionary resources = Application.Current.Resources;

			if (resources.ContainsKey(id)) {
				return resources[id] as T;
			}
			return null;
		}

		/// <summary>
		/// Returns null both when the key is absent and when the entry is not a T.
		/// </summary>
		public static T GetResource<T>(string id) where T : class {
			if (!_resources.ContainsKey(id)) {
				return null;
			}
			object res = _resources[id];
			return res as T;
		}


		/// <summary>
		/// Returns null unless the entry exists and is already a boxed T.
		/// </summary>
		public static T? GetResourceOrNull<T>(string id) where T : struct {
			if (!_resources.ContainsKey(id) || !(_resources[id] is T)) {
				return null;
			}
			return (T)Convert.ChangeType(_resources[id], typeof(T));
		}

		/// <summary>
		/// Loads the "AppResources" assembly once and keeps it in _assemblyResources for later
		/// calls.
		/// </summary>
		private static Assembly GetAssemblyResources() {
			if (_assemblyResources != null)
			{
				return _assemblyResources;
			}
			AssemblyName an = new AssemblyName { Name = "AppResources" };
			_assemblyResources = Assembly.Load(an);
			return _assemblyResources;
		}

		private static Assembly GetAssemblyUtils()
		{
			if (_assemblyUtils != null)
			{
				return _assemblyUtils;
			}
			var an = new AssemblyName { Name = "Dental.Utils" };
			_assemblyUtils = Assembly.Load(an);
			return _assemblyUtils;
		}
		private static Assembly _assemblyResources;
		private static Assembly _assemblyUtils;

		public static byte[] GetResourceAsBytes(string id)
		{
			// The id gets the "AppResources." prefix, so "Foo.xml" reads the manifest resource
			// "AppResources.Foo.xml". A missing resource returns null.
			using var stream = GetAssemblyResources().GetManifestResourceStream("AppResources." + id);
			if (stream == null)
			{
				return null;
			}
			var bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);//stream.ReadAsync(bytes, 0, bytes.Length) failed for MasterSettings.VersionInfo.xml on .net5.0
			return bytes;
		}

		public static byte[] GetUtilsAsBytes(string path)
		{
			// Unlike GetResourceAsBytes, the path is used exactly as given, with no prefix.
			using var stream = GetAssemblyUtils().GetManifestResourceStream( path);
			if (stream == null)
			{
				return null;
			}
			var bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);//stream.ReadAsync(bytes, 0, bytes.Length) failed for MasterSettings.VersionInfo.xml on .net5.0
			return bytes;
		}
		public static string AppModeDisplayName => AppModeProperty.Value.GetDisplayName();
		public static readonly Property<EAppMode> AppModeProperty;
		public static readonly Property<EAppMode> PluginModeProperty;
		public static readonly Property<EAppMode> GlobalModeProperty;
        #region Cheap and psu bullshittery for PRS and TRX / T4A

        [Obsolete("Hack to provide trixCA* trial licensing")]
		public static Property<bool> OperateWithoutLicense
		{
			get;
			private set;
		}
		public static Property<bool> RootFolderSettingsLocked { get; private set; }


		public static ELicense AppLicense
		{
			// Both accessors go through ActualLicense of the license object currently held in
			// AppLicenseProperty.
			get => AppLicenseProperty.Value.ActualLicense.Value;
			set => AppLicenseProperty.Value.ActualLicense.Set(value);
		}
		public static Property<DataServices.License> AppLicenseProperty { get; private set; }

		public static int GracePeriodRemainingDays { get; set; }

		public static Version AppVersion
		{
			get
			{
				// Returns null when the package chain gives no version. Otherwise the four
				// PackageVersion parts become a System.Version.
				var version = Package.Current?.Id?.Version;
				if (!version.HasValue)
				{
					return null;
				}
				return new Version(version.Value.Major, version.Value.Minor, version.Value.Build, version.Value.Revision);
			}
		}

		#endregion

		public static string HistoryDir => CustomHistoryDir(AppModeProperty.Value);

		/// <summary>
		/// The folder name is built from the enum name, so CAD gives "History.CAD". HistoryDir
		/// passes in the current mode.
		/// </summary>
		public static string CustomHistoryDir(EAppMode m) => $"History.{m}";

		public static readonly Property<string> CurrentHistoryDisplayName = new Property<string>();
    }
}
