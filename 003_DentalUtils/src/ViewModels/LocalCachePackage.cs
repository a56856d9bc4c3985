/*
 * View model for one locally cached package, backed by a folder, a file, or both. The constructor
 * links plain properties (type, version, supported modes, licensed module) to computed UI
 * properties: a display type chosen from the modes, a name mangled for PRS, a license-based
 * usability flag and a problem text. Uninstall runs through a command that holds the cache
 * service's Modifying flag, asks for confirmation, deletes the package from disk and then
 * refreshes the cache. Search matches on mangled name, version text or display type.
 */
using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.ManagedProperties.Chains.TypeSafe;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.SearchHost;
using Dental.Utils.Portal;
using Dental.Utils.Popups;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.ViewModels;

public class LocalCachePackage : PropertyChangedBase, IDirectSearchable, ILPLPackage
{
	public readonly LTSFolder Folder;

	public readonly LTSFile File;

	public readonly Property<string> Type;

	public UIPropertyC<string> DisplayName { get; }

	public readonly UIPropertyC<string> MangledName;

	public readonly Property<Version> Version;

	public readonly UIPropertyC<string> SVersion;

	public readonly Property<string> DisplayType;

	public readonly PropertyA<EAppMode> SupportedModes;

	public readonly Property<bool> PreInstalled;

	public readonly Property<string> LicensedModuleName;

	public readonly UIPropertyS<bool> CanUse;

	public readonly UIPropertyC<string> ProblemDescription;

	public IRelayCommand UninstallCmd { get; }

	public LocalCachePackage(LTSFolder folder, LTSFile file)
	{
		Folder = folder;
		File = file;
		Type = new Property<string>();
		DisplayName = new UIPropertyC<string>(UID("DisplayName"), null, javascriptUpdates: false);
		Version = new Property<Version>();
		// A null Version is shown as "0.0", the text of an empty Version.
		SVersion = new UIPropertyC<string>(UID("SVersion"), UIAutoCompute.Get(Version, (Version v) => (v ?? new Version()).ToString()), javascriptUpdates: false);
		UninstallCmd = new AsyncRelayCommand(RCCA("UninstallCmd"), new AsyncRelayCommand.CA(true, LocalCacheDataService.Instance.CanModify), UninstallImplAsync);
		SupportedModes = new PropertyA<EAppMode>();
		// Picks the resource key from the modes: the PRS suffix only if there is more than one
		// mode and PRS is among them, else the TRX suffix if TRX or TRX3D is present, else no
		// suffix. For t "A": {PRS, TRX} gives "DisplayType_A_PRS", {TRX3D} gives
		// "DisplayType_A_TRX", and {PRS} alone gives "DisplayType_A".
		DisplayType = new Property<string>(AutoCompute.Get(Type, SupportedModes, (string t, EAppMode[] ms) => (ms != null && ms.Length > 1 && ms.Contains(EAppMode.PRS)) ? Resources.GetString("DisplayType_" + t + "_" + EAppMode.PRS) : ((ms != null && (ms.Contains(EAppMode.TRX) || ms.Contains(EAppMode.TRX3D))) ? Resources.GetString("DisplayType_" + t + "_" + EAppMode.TRX) : Resources.GetString("DisplayType_" + t))));
		PreInstalled = new Property<bool>();
		LicensedModuleName = new Property<string>();
		CanUse = new UIPropertyS<bool>(UID("CanUse"), UITypeSafeChain.Get(delegate(ITypeSafeChain c)
		{
			string a = LicensedModuleName.ChainValue(c);
			// A package with no licensed module name is always usable.
			if (string.IsNullOrEmpty(a))
			{
				return true;
			}
			DataServices.License b = LicenseDataService.Instance.GetModuleLicenseMapNoWait(a).ChainValue(c);
			// Usable only if the module's actual license is set to a non-default value other than
			// Demo.
			return b.ActualLicense.Value != default && b.ActualLicense.Value != License.ELicense.Demo;
		}));
		MangledName = new UIPropertyC<string>(UID("MangledName"), UIAutoCompute.Get(DisplayName, SupportedModes, delegate(string name, EAppMode[] modes)
		{
			// Mangling applies only when the brand feature is on and PRS is among the supported
			// modes.
			if (BrandConfig.GetBrandConfigBooleanValue("Feature_NameMangling") && modes != null && modes.Any((EAppMode mode) => mode == EAppMode.PRS))
			{
				name = RemoteCacheDataService.Instance.Mangle(name);
			}
			return name;
		}), javascriptUpdates: false);
		// Null while usable. Otherwise the message names the app mode parsed from
		// LicensedModuleName, or the current app mode if that name does not parse.
		ProblemDescription = new UIPropertyC<string>(UID("ProblemDescription"), UIAutoCompute.Get(CanUse, LicensedModuleName, Resources.AppModeProperty, (bool a, string b, EAppMode c) => a ? null : Resources.GetString("Package_CannotUse", Extensions.GetDisplayName(Conversions.AsEnum<EAppMode>(b) ?? c))), javascriptUpdates: false);
		AttachProperties(Type, DisplayType, Version, SupportedModes, PreInstalled, LicensedModuleName);
	}

	private async Task UninstallImplAsync()
	{
		LocalCacheDataService local = LocalCacheDataService.Instance;
		try
		{
			// Set before the dialog, so the lock that UninstallCoreAsync needs covers the prompt
			// as well. The finally block clears it on No, on success or on an exception.
			local.Modifying.Set(value: true);
			if (await MessageBox.ShowYesNoWithTitleAsync(Resources.GetString("UninstallPackage_Dialog", DisplayType.Value, MangledName.Value, SVersion.Value)) == EDialogResult.No)
			{
				return;
			}
			await UninstallCoreAsync();
			// Refreshes the cache list after the files are gone.
			await local.TriggerUpdateAsync();
		}
		finally
		{
			local.Modifying.Set(value: false);
		}
	}

	/// <summary>
	/// Must be locked against modification while executing this method.
	/// </summary>
	public async Task UninstallCoreAsync()
	{
		// A folder package is removed as a whole. If both Folder and File are set, both branches
		// run.
		if (Folder != null)
		{
			await Folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
		}
		if (File != null)
		{
			LTSFolder parent = await File.GetParentAsync();
			string nameWithoutExtension = Legacy.GetFileNameWithoutExtension(File.Name);
			LTSFolder subFolder = await parent.TryGetFolderAsync(nameWithoutExtension);
			if (subFolder != null)
			{
				await subFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			LTSFile versionFile = await LTSFile.TryGetFileFromPathAsync(File.Path + ".version.json");
			if (versionFile != null)
			{
				await versionFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			// The shared Merge.wtu and its version file in the same folder are deleted for any
			// file package that is uninstalled.
			LTSFile mergeFile = await parent.TryGetFileAsync("Merge.wtu");
			if (mergeFile != null)
			{
				await mergeFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			LTSFile mergeVersionFile = await parent.TryGetFileAsync("Merge.wtu.version.json");
			if (mergeVersionFile != null)
			{
				await mergeVersionFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			// The package file itself is deleted last.
			await File.DeleteAsync(StorageDeleteOption.PermanentDelete);
		}
	}

	public bool MatchSearch(ISearchHost host)
	{
		// Stops at the first field that matches.
		if (!MangledName.MatchSearch(host) && !SVersion.MatchSearch(host))
		{
			return DisplayType.MatchSearch(host);
		}
		return true;
	}
}
