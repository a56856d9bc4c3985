/*
 * Keeps one process-wide, static list of loaded worktype configurations and answers lookups
 * against it by id, family name or default rules. InitAsync fills it in a fixed order. First come
 * the built-in configurations from the library picked by app mode; they are checked for
 * consistency and, in manager mode, may be hidden based on installed application versions. Then
 * the external-definitions folder is opened, and the external JSON files in it are added, each
 * replacing an earlier external entry with the same id. External definitions can also be picked by
 * the user, saved into that folder as id-named files, or deleted. A project's own folder is
 * searched when its definition id is not in the list.
 */
using Dental.Utils.BrandManagement;
using Dental.Utils.Caml;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library;
using Dental.Utils.Library.WorkTypes;
using Dental.Utils.Models;
using Dental.Utils.MVVM;
using Dental.Utils.Portal;
using Dental.Utils.Popups;
using Dental.Utils.WorkTypes.Json;
using Json = Dental.Utils.WorkTypes.Json;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

using ProjectFile = Dental.Utils.Core.ProjectFile;

namespace Dental.Utils.DataServices;
/// <summary>
/// All members are static, so the list, the folder and the cached app versions are shared by every
/// caller for the life of the process.
/// </summary>
public class WorktypeConfigDataService
{
	#region Properties
	/// <summary>
	/// Rebuilt by LoadWorktypeDefinitionsAsync, extended by the external loaders and
	/// SetExternalWorktypeDefinitionAsync, and handed out by reference from GetWorktypeDefinitions,
	/// so callers see later changes.
	/// </summary>
	private static List<LoadedWorktypeConfiguration> _worktypeDefinitions = new List<LoadedWorktypeConfiguration>();

	/// <summary>
	/// Used only by GetAppVersions to look up installed UWP packages.
	/// </summary>
	private static PackageManager _packageManager = new PackageManager();
	#endregion

	#region External Worktype Definition Load and Save

	/// <summary>
	/// Load external worktype definition
	/// </summary>
	public static async Task<PortalResult<LoadedWorktypeConfiguration>> LoadWorktypeDefinitionAsync(LTSFile file)
	{
		PortalResult<LoadedWorktypeConfiguration> result = new PortalResult<LoadedWorktypeConfiguration>();
		if (file == null)
		{
			result.ServerResult = EResult.ClientError;
			return result;
		}
		var loadedConfig = await Json.Configuration.LoadFromFileAsync(file);
		// A result whose Data is null or of another type ends in ClientError with no Data.
		var config = loadedConfig.Data as Json.Configuration;
		if (config == null)
		{
			result.ServerResult = EResult.ClientError;
			return result;
		}
		var lConfig = new LoadedWorktypeConfiguration(config);
		// The external flag is what lets SetExternalWorktypeDefinitionAsync persist this
		// configuration later.
		lConfig.IsExternal.Set(true);
		result.Data = lConfig;

		return result;
	}

	public static LoadedWorktypeConfiguration GetSavedWorktypeDefinitionByID(Guid id)
	{
		// Built-in entries are added before external ones during InitAsync, so when both carry the
		// same id the built-in one is returned.
		return _worktypeDefinitions.FirstOrDefault(o => o.Id.Value == id);
	}
	#endregion

	public static async Task<PortalResult<LoadedWorktypeConfiguration>> LoadWorktypeDefinitionFromFolderAsync(LTSFolder folder, Guid configID)
	{
		if (folder == null)
		{
			return new PortalResult<LoadedWorktypeConfiguration>()
			{
				Data = null,
				ServerResult = EResult.ClientError
			};
		}

		PortalResult<LoadedWorktypeConfiguration> result = new PortalResult<LoadedWorktypeConfiguration>() { ServerResult = EResult.Success };
		// Only top-level files with the worktype definition extension are scanned.
		List<LTSFile> files = await folder.GetFilesAsync(FolderDepth.Shallow, Constants.WORKTYPE_DEFINITION_EXTENSION);
		LoadedWorktypeConfiguration? worktypeDef = null;
		foreach (LTSFile file in files)
		{
			// Files are parsed one by one until an id matches. For example, with files A (id1) and
			// B (id2) and configID id2, the loop stops at B.
			worktypeDef = (await WorktypeConfigDataService.LoadWorktypeDefinitionAsync(file))?.Data;
			if (worktypeDef != null && worktypeDef.Id.Value == configID)
				break;
			// Reset after each non-match so that, when no file matches, Data ends as null rather
			// than holding the last parsed file.
			worktypeDef = null;
		}
		result.Data = worktypeDef;

		// Replaces the Success preset when the search found nothing.
		result.ServerResult = worktypeDef == null ? EResult.ClientError : EResult.Success;
		return result;
	}
	public static async Task<LoadedWorktypeConfiguration?> GetWorktypeDefinitionByProjectFileAsync(ProjectFile pFile)
	{
		if (pFile == null)
		{
			return null;
		}
		// The cached list is tried first. A definition found in the project folder is not added to
		// the list, so each such call scans the folder again.
		var savedConfig = GetSavedWorktypeDefinitionByID(pFile.WorkTypeDefinition.Value);
		if (savedConfig != null)
		{
			return savedConfig;
		}
		return (await LoadWorktypeDefinitionFromFolderAsync(pFile.LazyFolder.Value, pFile.WorkTypeDefinition.Value))?.Data;
	}

	#region ExternalWorktypeDefinitions

	public static string MigrateWTDDisplayNameToShortName(string displayName)
	{
		// The brand migration table maps old short names to new ones; without a match the display
		// name comes back unchanged.
		return BrandConfig.Instance.Migration.WorktypeDefinitions.FirstOrDefault(o => o.OldShortName == displayName)?.NewShortName ?? displayName;
	}

	public static string ComputeFamilyName(string displayName, string shortName)
	{
		// A short name that is empty or only whitespace counts as missing.
		if (!string.IsNullOrWhiteSpace(shortName))
			return shortName;
		return MigrateWTDDisplayNameToShortName(displayName);
	}

	public static List<LoadedWorktypeConfiguration> GetWorktypeDefinitions()
	{
		return _worktypeDefinitions;
	}

	private static LTSFolder _externalWorktypeDefinitions;

	/// <summary>
	/// Load external worktype definitions
	/// </summary>
	public static async Task LoadExternalWorktypeDefinitionsAsync()
	{
		// Needs _externalWorktypeDefinitions, which LoadExternalWorktypeDefinitionFolderAsync sets
		// and InitAsync runs first.
		List<LTSFile> externFiles = await _externalWorktypeDefinitions.GetFilesAsync();
		foreach (LTSFile file in externFiles)
		{
			PortalResult<Json.Configuration> externalConfig = await Json.Configuration.LoadFromFileAsync(file);
			// A file that does not parse as a configuration is skipped by the loop.
			var parsedConfig = externalConfig.Data as Json.Configuration;
			if (parsedConfig == null)
			{
				continue;
			}
			LoadedWorktypeConfiguration config = new LoadedWorktypeConfiguration(parsedConfig);
			config.IsExternal.Set(true);
			// Only an external entry with the same id is replaced, so reloading the folder
			// refreshes external definitions while a built-in entry with that id stays.
			LoadedWorktypeConfiguration found = _worktypeDefinitions.FirstOrDefault(x => x.IsExternal.Value && x.Id.Value == config.Id.Value);
			if (found != null)
			{
				_worktypeDefinitions.Remove(found);
			}
			_worktypeDefinitions.Add(config);
			
		}
	}
	/// <summary>
	/// Load worktype definition from file system
	/// </summary>
	public static async Task<PortalResult<LoadedWorktypeConfiguration>> LoadWorktypeDefinitionFromFileSystemAsync()
	{
		PortalResult<LoadedWorktypeConfiguration> result = new PortalResult<LoadedWorktypeConfiguration>();
		LTSFile file = await DataStorage.PickFileAsync(new DialogID(), 
			exts: new string[] { ".wtd" });
		result.ServerResult = EResult.Success;
		// A null file means the picker returned nothing, for example when the user cancelled it.
		if (file == null)
		{
			result.ServerResult = EResult.ClientError;
			return result;
		}
		var loadResult = await LoadWorktypeDefinitionAsync(file);
		if (loadResult.Data == null)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("Warning"), string.Format(Resources.GetString("Error_WorktypeCannotBeLoaded", file.DisplayName)));
			result.ServerResult = EResult.ClientError;
			return result;
		}
		// A definition flagged hidden is refused with a warning, just like one that fails to load.
		if (loadResult.Data.HiddenFromUser.Value)
		{
			await MessageBox.ShowOkAsync(Resources.GetString("Warning"), string.Format(Resources.GetString("Error_WorktypeHidden", file.DisplayName)));
			result.ServerResult = EResult.ClientError;
			return result;
		}

		// The load result itself is returned, carrying the parsed configuration.
		loadResult.ServerResult = EResult.Success;

		return loadResult;
	}

	[CanBeNull]
	public static LoadedWorktypeConfiguration GetSavedWorktypeDefinitionByName([CanBeNull]string name)
	{
		// Exact, case-sensitive comparison on the family name; the first match in list order wins.
		return _worktypeDefinitions.FirstOrDefault(o => o.FamilyName.Value == name);
	}

	/// <summary>
	/// Store external worktype definition
	/// </summary>
	public static async Task SetExternalWorktypeDefinitionAsync(LoadedWorktypeConfiguration configuration)
	{
		// Configurations not flagged external are neither written nor added.
		if (configuration.IsExternal.Value)
		{
			// Same id-plus-extension naming as RemoveExternalWorktypeDefinitionAsync, so a saved
			// file can be found again by id.
			string fileName = configuration.Id.Value.ToString() + Resources.GetString("WorkTypeConfigExtension");
			// ReplaceExisting overwrites an earlier save of the same id.
			LTSFile file = await _externalWorktypeDefinitions.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
			await DataStorage.SerializeJsonDataAsync<Json.Configuration>(file, configuration.Configuration.Value, new JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			});
			// Appended as is, with no search for an entry that already has this id.
			_worktypeDefinitions.Add(configuration);
		}
	}
	/// <summary>
	/// Remove external worktype definition
	/// </summary>
	public static async Task<bool> RemoveExternalWorktypeDefinitionAsync(Guid configurationId, bool refreshProjects = false)
	{
		string fileName = configurationId.ToString() + Resources.GetString("WorkTypeConfigExtension");
		LTSFile file = await _externalWorktypeDefinitions.TryGetFileAsync(fileName);
		if (file != null)
		{
			await file.DeleteAsync();
			// Matches the first entry with this id, external or not.
			LoadedWorktypeConfiguration found = _worktypeDefinitions.FirstOrDefault(x => x.Id.Value == configurationId);
			if (found != null)
			{
				_worktypeDefinitions.Remove(found);

				// True only when the file was deleted and a list entry was removed.
				return true;
			}
		}

		// Reached only on the false path. The reload re-adds the folder's files but does not drop
		// list entries whose files are gone.
		if (refreshProjects)
		{
			await LoadExternalWorktypeDefinitionsAsync();
		}

		return false;
	}
	#endregion

	#region Default Worktype definition
	/// <summary>
	/// Get default worktype
	/// </summary>
	/// <param name="defaultWTDID">default WTDID</param>
	[CanBeNull]
	public static LoadedWorktypeConfiguration GetDefaultWorktypeDefinitionByID(Guid defaultWTDID)
	{
		Guid defaultWorktypeConfiguration = defaultWTDID;
		// An id that is unknown or belongs only to hidden entries falls back to Guid.Empty, as
		// does passing Guid.Empty directly.
		if (_worktypeDefinitions.Where(o=>!o.HiddenFromUser.Value).All(o => o.Id.Value != defaultWorktypeConfiguration))
		{
			defaultWorktypeConfiguration = Guid.Empty;
		}
		if (defaultWorktypeConfiguration == Guid.Empty)
		{
			// Picks the visible entry with the newest Created value; First throws
			// InvalidOperationException when no visible entry exists.
			return _worktypeDefinitions.Where(o => !o.HiddenFromUser.Value).OrderByDescending(o=>o.Created.Value).First();//set to the latest update
		}
		return GetSavedWorktypeDefinitionByID(defaultWorktypeConfiguration);
	}

	/// <summary>
	/// Fetch all WTDs from all available config files.
	/// </summary>
	[CanBeNull]
	public static List<WorkType> GetAllEnabledWorkTypes()
	{
		//create dictionary to make sure we don't have duplicates
		Dictionary<Guid, WorkType> jsonWorkTypes = new Dictionary<Guid, WorkType>();
		// Hidden configurations contribute no work types.
		foreach (LoadedWorktypeConfiguration config in _worktypeDefinitions.Where(a => !a.HiddenFromUser.Value))
		{
			foreach (WorkType wtd in config.Configuration.Value.WorkTypes)
			{
				// For a work type id present in several configurations, the first configuration in
				// list order wins.
				if (jsonWorkTypes.ContainsKey(wtd.Id) == false)
				{
					jsonWorkTypes.Add(wtd.Id, wtd);
				}
			}
		}

		// Sorted by DisplayNameMUL, then ShortName.
		return jsonWorkTypes.Values.OrderBy(o => o.DisplayNameMUL).ThenBy(o => o.ShortName).ToList();
	}
	#endregion

	#region Init methods

	public static async Task InitAsync()
	{
		// Clears the list and loads the built-ins first; the external steps below only add to it.
		await LoadWorktypeDefinitionsAsync();
		await LoadExternalWorktypeDefinitionFolderAsync();
		// Depends on the folder opened on the previous line.
		await LoadExternalWorktypeDefinitionsAsync();
	}

	private static async Task LoadWorktypeDefinitionsAsync()
	{
		// Manager mode uses WorkTypeLibrary; any other mode uses CADWorkTypeLibrary.
		var library = Resources.AppModeProperty.Value == EAppMode.MGR ? LibraryLoader.Current.WorkTypeLibrary : LibraryLoader.Current.CADWorkTypeLibrary;
		if(library == null)
		{
			return;
		}
		if (_worktypeDefinitions.Any())
		{
			_worktypeDefinitions.Clear();
		}
		foreach (Json.Configuration configuration in library?.LoadedConfigurations)
		{
			LoadedWorktypeConfiguration wt = new LoadedWorktypeConfiguration(configuration);
			// A configuration failing its consistency check is shown in a dialog and left out; the
			// dialog's answer does not change anything.
			var checkConsistency = wt.Configuration.Value.CheckConsistency(wt.FamilyName.Value);
			if (checkConsistency.Success)
			{
				_worktypeDefinitions.Add(wt);
			}
			else
			{
				await MessageBox.ShowOkCancelWithTitleAsync(checkConsistency.Message, ContentDialogButton.Primary);
			}
		}
		// Runs once all built-ins are in the list, since it looks entries up by family name.
		await PostprocessWTDListAsync();

	}

	private static async Task PostprocessWTDListAsync()
	{
		// In other modes no entry is hidden here.
		if (Resources.AppModeProperty.Value != EAppMode.MGR)
		{
			return;
		}
		var lib = LibraryLoader.Current.WorkTypeLibrary;
		foreach (WorkTypeConfiguration config in LibraryLoader.Current.WorkTypeLibrary.Configurations)
		{
			if (config.Application != null)
			{
				var appVersions = await GetAppVersions(config.Application.Application.Trim(), config.Application.IsUWP);
				// The library entry is linked to a loaded configuration by case-insensitive file
				// name, and that configuration's family name then selects the list entry; without
				// a link the entry is skipped.
				string familyName = lib.LoadedConfigurations.FirstOrDefault(o => o.File.Name.Equals(config.FileName.Trim(), StringComparison.OrdinalIgnoreCase))?.FamilyName.Value;
				var wtdConfig = _worktypeDefinitions.FirstOrDefault(o => familyName != null && o.FamilyName.Value.Equals(familyName, StringComparison.OrdinalIgnoreCase));
				if (wtdConfig != null)
				{
					// Installed means at least one version was found.
					bool appIsInstalled = appVersions != null && appVersions.Any();
					bool appIsMinimumVersionOrAbove = true;
					Version actualVersion = null;
					if (appIsInstalled)
					{
						actualVersion = appVersions.Max();
					}

					// If the app is not installed, both version checks stay true and only
					// "isinstalled" can hide the entry. For example, with min 2.0 and max 3.0, an
					// installed 2.1 passes both checks, while an installed 1.5 fails the minimum
					// check. An unparseable bound leaves its check true.
					if (Version.TryParse(config.Application.MinVersion, out var conditionMinVersion))
					{
						appIsMinimumVersionOrAbove = !appIsInstalled || actualVersion != null && actualVersion >= conditionMinVersion;
					}
					bool appIsMaximumVersionOrBelow = true;
					if (Version.TryParse(config.Application.MaxVersion, out var conditionMaxVersion))
					{
						appIsMaximumVersionOrBelow = !appIsInstalled || actualVersion != null && actualVersion <= conditionMaxVersion;
					}
					//Preset the DataManager for the Condition evaluation
					DataManager.Instance.Reset();
					DataManager.Instance.SetConditionField("isinstalled", appIsInstalled);
					DataManager.Instance.SetConditionField("isminversionorabove", appIsMinimumVersionOrAbove);
					DataManager.Instance.SetConditionField("ismaxversionorbelow", appIsMaximumVersionOrBelow);
					DataManager.Instance.SetConditionField("isuwp", config.Application.IsUWP);
					//Evaluate the conditions for hiding a worktype definition.
					var hidden = !CamlConditions.Evaluate(XElement.Load(config.Conditions.CreateNavigator().ReadSubtree()));

					wtdConfig.HiddenFromUser.Set(hidden);
				}
			}
		}
	}

	/// <summary>
	/// Caches the version list per application name for the life of the process. A null result is
	/// cached too, so that application is not looked up again.
	/// </summary>
	private static Dictionary<string, Version[]> AppVersions = new Dictionary<string, Version[]>();
	private static async Task<Version[]> GetAppVersions(string app, bool isUWP)
	{
		if (!AppVersions.ContainsKey(app))
		{
			if (isUWP)
			{
#pragma warning disable CS0618 // Type or member is obsolete
				// An empty user security id asks for packages of the current user; app is passed
				// as the package family name.
				var packages = _packageManager.FindPackagesForUser(string.Empty, app);
#pragma warning restore CS0618 // Type or member is obsolete
				AppVersions[app] = packages?
					.Where(p => p.Id != null)
					.Select(p => new Version((int)p.Id.Version.Major, (int)p.Id.Version.Minor, (int)p.Id.Version.Build, (int)p.Id.Version.Revision))
					.ToArray();
			}
			else
			{
				string[] versions = await IOFuncMapImplementation.Instance.FindAppVersionsAsync(app);
				// Version strings that do not parse are dropped.
				AppVersions[app] = versions?
					.Where(s => Version.TryParse(s, out _))
					.Select(Version.Parse)
					.ToArray();
			}
		}
		return AppVersions[app];
	}

	private static async Task LoadExternalWorktypeDefinitionFolderAsync()
	{
		LTSFolder rootFolder = await DataStorage.LocalFolder.GetLTSAsync();
		string path = Constants.PATH_TO_EXTERNAL_WORKTYPE_LIBRARIES;
		// OpenIfExists reuses the folder under local storage, creating it on first run.
		_externalWorktypeDefinitions = await rootFolder.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
	}

	#endregion

	#region CAD Worktype Definition

	public static LoadedWorktypeConfiguration GetDefaultCADWorktype(EAppMode mode)
	{
		// The key comes from the mode name, for example "MGR_DefaultWorktype" for EAppMode.MGR.
		string wtdName = Resources.GetString(mode.ToString() + "_DefaultWorktype");
		LoadedWorktypeConfiguration defaultWT = WorktypeConfigDataService.GetWorktypeDefinitions().FirstOrDefault(o => o.FamilyName.Value == wtdName);
		if (defaultWT == null)
		{
			// Falls back to a general CAD default; the result is null when neither family name is
			// in the list.
			wtdName = Resources.GetString("GeneralCADDefaultWorktype");
			defaultWT = WorktypeConfigDataService.GetWorktypeDefinitions().FirstOrDefault(o => o.FamilyName.Value == wtdName);
		}
		return defaultWT;
	}

	#endregion
}
