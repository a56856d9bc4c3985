/*
 * Wraps one package header for a package list: it shows the package's name, version and type,
 * decides whether it can be installed, and installs it. The constructor builds computed
 * properties, so display strings, install permission and the problem text update when their source
 * values change. Install permission depends on free disk space, the module licence, and whether
 * the local cache may be modified. InstallCmd runs only while CanInstall is true. It marks the
 * cache as being modified, downloads into a new temporary folder with DownloadProgress as the
 * progress sink, then resets the progress state and deletes the folder in finally blocks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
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

namespace Dental.Utils.ViewModels;

public class LPLHeaderVM : PropertyChangedBase, IDirectSearchable
{
	public readonly UIPropertyC<string> DisplayName;

	public readonly UIPropertyC<string> MangledName;

	public readonly Property<string> Type;

	public readonly Property<Version> Version;

	public readonly UIPropertyC<string> SVersion;

	public readonly PropertyA<EAppMode> SupportedModes;

	public readonly UIPropertyS<bool> Progress;

	public readonly Property<string> DisplayType;

	public readonly UIPropertyN<float> DownloadProgress;

	public readonly UIPropertyS<double> CastProgress;

	public readonly Property<string> LicensedModuleName;

	public readonly UIPropertyS<bool> CanInstall;

	public readonly UIPropertyC<string> ProblemDescription;

	public readonly Property<long> ContentSize;

	private readonly Property<bool> _hasSpace;

	private readonly Property<bool> _hasLicense;

	public readonly UIPropertyS<bool> Legacy;

	public readonly LocalCacheViewModel Root;

	public IRelayCommand InstallCmd { get; }

	/// <summary>
	/// Chains to the root constructor, using the default instance held by Wrapper as the root.
	/// </summary>
	public LPLHeaderVM()
		: this(Wrapper<LocalCacheViewModel>.DefaultInstance)
	{
	}

	public LPLHeaderVM(LocalCacheViewModel root)
	{
		Root = root;
		Progress = new UIPropertyS<bool>(UID("Progress"));
		DownloadProgress = new UIPropertyN<float>(UID("DownloadProgress"));
		// Maps a null DownloadProgress to 0, so the bound value is never null: null gives 0.0 and
		// 0.5f gives 0.5.
		CastProgress = new UIPropertyS<double>(UID("CastProgress"), UIAutoCompute.Get<double, float?>((IPropertyByType<float?>)DownloadProgress, (Func<float?, double>)((float? dp) => dp.GetValueOrDefault())));
		DisplayName = new UIPropertyC<string>(UID("DisplayName"), null, javascriptUpdates: false);
		Type = new Property<string>();
		Version = new Property<Version>();
		// A null Version is shown as "0.0", the text of new Version().
		SVersion = new UIPropertyC<string>(UID("SVersion"), UIAutoCompute.Get<string, Version>((IPropertyByType<Version>)Version, (Func<Version, string>)((Version v) => (v ?? new Version()).ToString())), javascriptUpdates: false);
		SupportedModes = new PropertyA<EAppMode>();
		// Picks the resource key from the modes. [PRS, TRX] gives "DisplayType_{t}_PRS", because
		// PRS wins only when there is more than one mode. [TRXPlus] gives "DisplayType_{t}_TRX".
		// [PRS] alone or null modes give plain "DisplayType_{t}".
		DisplayType = new Property<string>(AutoCompute.Get<string, string, EAppMode[]>((IPropertyByType<string>)Type, (IPropertyByType<EAppMode[]>)SupportedModes, (Func<string, EAppMode[], string>)((string t, EAppMode[] ms) => (ms != null && ms.Length > 1 && ms.Contains(EAppMode.PRS)) ? Resources.GetString("DisplayType_" + t + "_" + EAppMode.PRS) : ((ms == null || !(ms.Contains(EAppMode.TRX) || ms.Contains(EAppMode.TRXPlus))) ? Resources.GetString("DisplayType_" + t) : Resources.GetString("DisplayType_" + t + "_" + EAppMode.TRX)))));
		MangledName = new UIPropertyC<string>(UID("MangledName"), UIAutoCompute.Get<string, string, EAppMode[]>((IPropertyByType<string>)DisplayName, (IPropertyByType<EAppMode[]>)SupportedModes, (Func<string, EAppMode[], string>)delegate(string name, EAppMode[] modes)
		{
			// The name is mangled only when the brand enables Feature_NameMangling and the modes
			// include PRS; otherwise it passes through unchanged.
			if (BrandConfig.GetBrandConfigBooleanValue("Feature_NameMangling") && modes != null && modes.Any((EAppMode mode) => mode == EAppMode.PRS))
			{
				name = RemoteCacheDataService.Instance.Mangle(name);
			}
			return name;
		}), javascriptUpdates: false);
		LicensedModuleName = new Property<string>();
		ContentSize = new Property<long>();
		// Needs free space of at least three times the content size, so 100 MB of content needs
		// 300 MB free. Unknown free space (null) counts as enough.
		_hasSpace = new Property<bool>(AutoCompute.Get<bool, long, long?>((IPropertyByType<long>)ContentSize, (IPropertyByType<long?>)DiskSpace.Instance.FreeDiskSpaceLC, (Func<long, long?, bool>)((long a, long? b) => !b.HasValue || b.Value >= a * 3)));
		_hasLicense = new Property<bool>(TypeSafeChain.Get<bool>((Func<ITypeSafeChain, bool>)delegate(ITypeSafeChain c)
		{
			string moduleName = ((IPropertyByType<string>)LicensedModuleName).ChainValue(c);
			// A package with no licensed module name needs no licence.
			if (string.IsNullOrEmpty(moduleName))
			{
				return true;
			}
			DataServices.License generic = ((IPropertyByType<DataServices.License>)LicenseDataService.Instance.GetModuleLicenseMapNoWait(moduleName)).ChainValue(c);
			// Undefined and Demo licences both count as not licensed.
			return generic.ActualLicense.Value != License.ELicense.Undefined && generic.ActualLicense.Value != License.ELicense.Demo;
		}));
		// Install is allowed only when space, licence and cache modifiability are all true.
		CanInstall = new UIPropertyS<bool>(UID("CanInstall"), UIAutoCompute.Get<bool, bool, bool, bool>((IPropertyByType<bool>)_hasSpace, (IPropertyByType<bool>)_hasLicense, (IPropertyByType<bool>)LocalCacheDataService.Instance.CanModify, (Func<bool, bool, bool, bool>)((bool a, bool b, bool c) => a && b && c)));
		// The licence problem takes precedence over the space problem. The space message gets the
		// required size in MiB: 100 MiB of content gives 104857600*3/1024/1024 = 300. The licence
		// message names the module parsed as EAppMode, falling back to the current app mode. When
		// both checks pass, the text is null.
		ProblemDescription = new UIPropertyC<string>(UID("ProblemDescription"), UIAutoCompute.Get<string, bool, string, bool, long, EAppMode>((IPropertyByType<bool>)_hasLicense, (IPropertyByType<string>)LicensedModuleName, (IPropertyByType<bool>)_hasSpace, (IPropertyByType<long>)ContentSize, Resources.AppModeProperty, (Func<bool, string, bool, long, EAppMode, string>)((bool a, string b, bool c, long d, EAppMode e) => a ? ((!c) ? Resources.GetString("Package_CannotInstall_NoSpace", d * 3 / 1024 / 1024) : null) : Resources.GetString("Package_CannotInstall_NoLicense", Extensions.GetDisplayName<EAppMode>(Conversions.AsEnum<EAppMode>(b) ?? e)))), javascriptUpdates: false);
		Legacy = new UIPropertyS<bool>(UID("Legacy"));
		InstallCmd = new AsyncRelayCommand(RCCA("InstallCmd"), new AsyncRelayCommand.CA(true, CanInstall), InstallImplAsync);
		AttachProperties(Type, DisplayType, Version, SupportedModes, LicensedModuleName, ContentSize, _hasSpace, _hasLicense);
	}

	/// <summary>
	/// Chaining first creates the computed properties, so setting the source values below updates
	/// the derived ones.
	/// </summary>
	public LPLHeaderVM(LocalCacheViewModel root, LPLHeader h)
		: this(root)
	{
		DisplayName.Set(h.DisplayName.Value);
		Type.Set(h.Type.Value);
		Version.Set(h.Version.Value);
		SupportedModes.Set(Conversions.AsEnums<EAppMode>(h.Modes.Value));
		LicensedModuleName.Set(h.LicensedModuleName.Value);
		ContentSize.Set(h.ContentSize.Value);
		Legacy.Set(h.Legacy.Value);
	}

	/// <summary>
	/// Matches on the mangled name, the version string or the display type, checking them in that
	/// order and stopping at the first hit.
	/// </summary>
	public bool MatchSearch(ISearchHost host)
	{
		if (!MangledName.MatchSearch(host) && !SVersion.MatchSearch(host))
		{
			return DisplayType.MatchSearch(host);
		}
		return true;
	}

	private async Task InstallImplAsync()
	{
		try
		{
			// Set before any folder work and cleared in the outer finally, even if getting or
			// creating the folder fails.
			LocalCacheDataService.Instance.Modifying.Set(value: true);
			LTSFolder tmp = await DataStorage.TemporaryFolder.GetLTSAsync();
			if (tmp != null)
			{
				// GenerateUniqueName gives a new folder rather than reusing one that already has
				// this name.
				tmp = await tmp.CreateFolderAsync("download-package", CreationCollisionOption.GenerateUniqueName);
				if (tmp != null)
				{
					try
					{
						Progress.Set(value: true);
						// The request header carries only name, type, version and licensed module;
						// modes, size and legacy flag are not copied.
						LPLHeader lPLHeader = new LPLHeader();
						lPLHeader.DisplayName.Set(DisplayName.Value);
						lPLHeader.Type.Set(Type.Value);
						lPLHeader.Version.Set(Version.Value);
						lPLHeader.LicensedModuleName.Set(LicensedModuleName.Value);
						await RemoteCacheDataService.Instance.InstallPackageAsync(lPLHeader, tmp, null, true, false, DownloadProgress);
					}
					finally
					{
						// Clearing DownloadProgress also brings CastProgress back to 0. The folder
						// is deleted whether or not the install succeeded.
						Progress.Set(value: false);
						DownloadProgress.Set(null);
						await tmp.DeleteAsync(StorageDeleteOption.PermanentDelete);
					}
				}
			}
		}
		finally
		{
			LocalCacheDataService.Instance.Modifying.Set(value: false);
		}
	}
}
