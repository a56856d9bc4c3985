/*
 * Holds the implant library folder setting for one CAD program, identified by ProgramId and
 * LibraryKey. A change to RelativeLibraryPath is resolved to an absolute path and written to
 * DefaultLibraryPath. That property's callback checks the folder with LibraryValid, then either
 * adopts it as LibraryPath or switches to the internal library. A folder picked by the user
 * through SelectLibraryFolderCommand is checked the same way, and a partial match needs
 * confirmation. Edits set IsDirty, and only the JsonProperty members are serialized.
 */
using Newtonsoft.Json;

using Dental.Utils.Core.IO;
using Dental.Utils.Core;
using Dental.Utils.Popups;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.DataServices;
using Dental.Utils.LibraryReaders;

using System.Xml.Linq;
using Dental.Utils.MVVM;

namespace Dental.Utils.Models;

/// <summary>
/// FAQ: A library is considered full if all folders with valid configuration contain parts list with the given key.
/// </summary>
public class ExternalLibraryModel: PropertyChangedBase
	{
	public enum ELibraryValid { Invalid, Partial, Full }

	[JsonProperty]
	public Guid Id;
	[JsonProperty]
	public readonly UIPropertyC<String> DisplayName;
	[JsonProperty]
	public readonly UIPropertyC<String> LibraryPath;
	[JsonProperty]
	public readonly AsyncUIPropertyS<bool> UseInternalLibrary;
	[JsonIgnore]
	public UIPropertyS<Boolean> IsDirty;
	[JsonIgnore]
	public Guid ProgramId;
	[JsonIgnore]
	public IRelayCommand SelectLibraryFolderCommand { get; }
	[JsonIgnore]
	public readonly AsyncUIPropertyC<string> DefaultLibraryPath;
	[JsonIgnore]
	public String LibraryKey;
	[JsonIgnore]
	public readonly AsyncProperty<string> RelativeLibraryPath;
	[JsonIgnore]
	public IRelayCommand ResetToDefaultFolderCommand { get; }

	[JsonConstructor]
	public ExternalLibraryModel()
		{
		DisplayName = new UIPropertyC<String>(UID());
		// IsDirty is assigned later in this constructor; these callbacks read it only when they
		// run.
		LibraryPath = new UIPropertyC<String>(UID(),
			new UIPropertyCA<String>(callback: (enforce, self) =>
				IsDirty.Set(true, false, true, true)));
		UseInternalLibrary = new AsyncUIPropertyS<bool>(UID(),
			new AsyncUIPropertyCA<bool>(callback: async (enforce, self) =>
				{
				// If unselected override and no path set, ask for user input.
				if (!self.Value && String.IsNullOrWhiteSpace(LibraryPath.Value))
					await SelectLibraryFolderImplAsync();
				else
					{
					await ImplantsConfigReaderUtils.CleanImplantConfigCacheAsync();
					}
				IsDirty.Set(true, false, true, true);
				}));
		IsDirty = new(UID()) { Uncopyable = true };
		SelectLibraryFolderCommand = new AsyncRelayCommand(RCCA(), null, SelectLibraryFolderImplAsync);

		DefaultLibraryPath = new AsyncUIPropertyC<string>(UID(),
			new AsyncUIPropertyCA<string>(callback: async (enforce, self) =>
				{
				// Stopping at the first valid folder is enough here, because only the distinction
				// from Invalid is used.
				Boolean present = await LibraryValid(self.Value, true) != ELibraryValid.Invalid;
				LibraryPath.Set(present ? self.Value : null, false, false, true);
				// The internal library is used exactly when the default folder holds no matching
				// configuration.
				await UseInternalLibrary.SetAsync(!present, false, false, true);
				}));
		RelativeLibraryPath = new(
			new(AfterRelativeLibraryPathChanged));
		}

	/// <summary>
	/// A rooted value is used as is. A relative value is combined with the directory of the
	/// executable of the CAD program whose Id matches ProgramId, after expanding environment
	/// variables. When the value is empty or no executable path is found, null is passed on, which
	/// the DefaultLibraryPath callback treats as Invalid.
	/// </summary>
	private async Task AfterRelativeLibraryPathChanged()
		{
		String libraryPath = null;
		if (!String.IsNullOrWhiteSpace(RelativeLibraryPath.Value))
			{
			if (Legacy.IsPathRooted(RelativeLibraryPath.Value))
				{
				libraryPath = RelativeLibraryPath.Value;
				}
			else
				{
				var currentExePath = ExternalProgramsDataService.Instance.AvailableCADPrograms
					.FirstOrDefault(p => p.Id == this.ProgramId)?.ExecutablePath.Value;
				if (!String.IsNullOrWhiteSpace(currentExePath))
					{
					currentExePath = Environment.ExpandEnvironmentVariables(currentExePath);
					currentExePath = Legacy.GetDirectoryName(currentExePath);
					}
				if (!String.IsNullOrWhiteSpace(currentExePath))
					{
					libraryPath = Legacy.CombinePaths(currentExePath, RelativeLibraryPath.Value);
					libraryPath = Legacy.GetFullPath(libraryPath);
					}
				}
			}
		await DefaultLibraryPath.SetAsync(libraryPath);
		}

	private async Task SelectLibraryFolderImplAsync()
		{
		// A null folder means the picker was dismissed, and the path stays unchanged.
		LTSFolder folder = await DataStorage.PickFolderAsync(new DialogID());
		if (folder != null)
			{
			var validity = await LibraryValid(folder.Path);
			switch (validity)
				{
				case ELibraryValid.Partial:
					{
					// A partial library is applied only if the user answers Yes.
					if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("AskSetLibraryFolder"), ContentDialogButton.Primary) != EDialogResult.Yes)
						break;
					LibraryPath.Set(folder.Path);
					await ImplantsConfigReaderUtils.CleanImplantConfigCacheAsync();
					break;
					}
				case ELibraryValid.Full:
					{
					LibraryPath.Set(folder.Path);
					await ImplantsConfigReaderUtils.CleanImplantConfigCacheAsync();
					break;
					}

				case ELibraryValid.Invalid:
				default:
					{
					await MessageBox.ShowOkWithTitleAsync(Resources.GetString("InvalidLibraryFolder"));
					break;
					}
				}
			}
		// Runs after every outcome, so a cancelled or rejected pick with no existing path falls
		// back to the internal library.
		if (String.IsNullOrWhiteSpace(LibraryPath.Value))
			await UseInternalLibrary.SetAsync(true);
		}

	/// <summary>
	/// Only immediate subfolders that contain config.xml are counted. A folder is valid if its XML
	/// has an element named LibraryKey. With three such folders, two valid gives Partial, three
	/// gives Full and none gives Invalid. With stopOnFirstValid, a valid first folder yields 1 of
	/// 1, so Full.
	/// </summary>
	public async Task<ELibraryValid> LibraryValid(string path, Boolean stopOnFirstValid = false)
		{
		if (String.IsNullOrWhiteSpace(path) || String.IsNullOrWhiteSpace(LibraryKey))
			return ELibraryValid.Invalid;
		var folder = await LTSFolder.TryGetFolderFromPathAsync(path);
		if (folder == null)
			return ELibraryValid.Invalid;
		var folders = await folder.GetFoldersAsync();
		Int32 totalFolders = 0;
		Int32 validFolders = 0;
		foreach (var f in folders)
			{
			var xmlFile = await f.TryGetFileAsync("config.xml");
			if (xmlFile != null)
				{
				totalFolders++;
				try
					{
					// Unreadable or unparseable XML lands in the empty catch, so that folder
					// counts toward the total but is not valid.
					if (XDocument.Parse(await DataStorage.ReadTextFileAsync(xmlFile))?.Descendants(LibraryKey)?.Any() == true)
						{
						validFolders++;
						if (stopOnFirstValid == true)
							break;
						}
					}
				catch
					{ }
				}
			}
		return (validFolders > 0 ? totalFolders == validFolders ? ELibraryValid.Full : ELibraryValid.Partial : ELibraryValid.Invalid);
		}
	}
