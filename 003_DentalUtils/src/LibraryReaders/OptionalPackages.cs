/*
 * Finds locally installed library packages and checks them against what a module requires and what
 * the portal reports. GetPackagesAsync scans the installed location for folders whose names start
 * with the library prefix, and ProcessFolderAsync turns each one into an OurPackage from the
 * identity in its Package.appxmanifest. FindPackageAsync resolves a name against that list, first
 * by exact name and then by dotted suffix, and the location, version and status helpers build on
 * it. VerifyRequiredLibraries combines the local status with up to three portal lookups and shows
 * a dialog that can open a download link or end the app.
 */
using System.Xml.Linq;

using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.Portal;
using Dental.Utils.XMLUtils;

namespace Dental.Utils.LibraryReaders
{
	public class OptionalPackages
	{
		/// <summary>
		/// Immutable record of one installed package: its identity name, optional flag, resolved
		/// folder and manifest version.
		/// </summary>
		public class OurPackage
		{
			public readonly string Name;
			public readonly bool IsOptional;
			public readonly LTSFolder InstalledLocation;
			public readonly Version Version;


			/// <summary>
			/// Matches on the part of n from its first dot onward. For example, "X.Foo.Bar" matches
			/// a package named "Dental.Libraries.Foo.Bar" because that name ends with ".Foo.Bar".
			/// The comparison is ordinal and case-sensitive, and when optional is given, IsOptional
			/// must also equal it.
			/// </summary>
			internal bool InexactMatchName(string n, bool? optional = null)
			{
				if (string.IsNullOrEmpty(n))
				{
					return false;
				}

				var searchName = n.Substring(n.IndexOf('.'));
				if (Name.EndsWith(searchName, StringComparison.Ordinal))
				{
					if (optional is not null)
					{
						return IsOptional == optional;
					}
					else
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Compares the full name ordinally and case-sensitively. A null optional skips the
			/// IsOptional check; otherwise IsOptional must match it.
			/// </summary>
			internal bool ExactMatchName(string n, bool? optional = null)
			{
				if (string.IsNullOrEmpty(n))
				{
					return false;
				}

				if (string.Equals(Name, n, StringComparison.Ordinal))
				{
					if (optional is not null)
					{
						return IsOptional == optional;
					}
					else
					{
						return true;
					}
				}

				return false;
			}

			public OurPackage(string name, bool isOptional, LTSFolder installedLocation, Version version)
			{
				this.Name = name;
				this.IsOptional = isOptional;
				this.InstalledLocation = installedLocation;
				this.Version = version;
			}
		}

		/// <summary>
		/// Lazily holds the package list built by GetPackagesAsync; only GetCachedPackagesAsync
		/// reads through it.
		/// </summary>
		private static readonly AsyncCache<IReadOnlyList<OurPackage>> Cacher = new(GetPackagesAsync);

		/// <summary>
		/// Exact matches win over suffix matches: the whole list is searched for an exact name
		/// before any inexact match is tried, and the first hit in folder order is returned. The
		/// list comes from a fresh GetPackagesAsync scan on each call rather than from Cacher.
		/// Returns null when nothing matches.
		/// </summary>
		public static async Task<OurPackage?> FindPackageAsync(string name, bool? optional = null)
		{
			var originalList = await GetPackagesAsync();

			var shortName = originalList.FirstOrDefault(
				p => p.ExactMatchName(name, optional));

			if (shortName is not null)
			{
				return shortName;
			}

			var shortNameInexact = originalList.FirstOrDefault(
				p => p.InexactMatchName(name, optional));

			return shortNameInexact;
		}

		/// <summary>
		/// Considers only folders whose names start with "Dental.Libraries." in any letter case.
		/// Folders for which ProcessFolderAsync returns null are left out.
		/// </summary>
		private static async Task<IReadOnlyList<OurPackage>> GetPackagesAsync()
		{
			List<OurPackage> results = [];

			var ltsFolder = await DataStorage.InstalledLocation.GetLTSAsync();
			var folders = await ltsFolder.GetFoldersAsync();

			foreach (var folder in folders)
			{
				if (folder.Name.StartsWith("Dental.Libraries.", StringComparison.OrdinalIgnoreCase))
				{
					var package = await ProcessFolderAsync(folder);
					if (package is not null)
					{
						results.Add(package);
					}
				}
			}

			return results;
		}

		private static async Task<OurPackage?> ProcessFolderAsync(LTSFolder folder)
		{
			var packageFolder = folder;
			// When a child folder has the same name as the package folder, descends into it, so
			// the manifest read and InstalledLocation both use that inner folder.
			var tryGet = await packageFolder.TryGetFolderAsync(packageFolder.Name);
			// For some reason Release packages have a MAIN folder that's never used
			if (tryGet is not null)
			{
				packageFolder = tryGet;
			}

			// Fallback values for when the manifest lacks an Identity Version or Name attribute,
			// or parsing fails: the version sentinel and the folder's own name.
			var vVersion = "999.999.999.999";
			var libName = packageFolder.Name;

			try
			{
				var manifest = await packageFolder.TryGetFileAsync("Package.appxmanifest");
				if (manifest is null)
				{
					// A folder without a manifest is not treated as a package.
					return null;
				}

				var str = await DataStorage.ReadTextFileAsync(manifest);
				var manifestXml = XDocument.Parse(str);

				// Reads only the attributes of top-level Identity elements, compared by local name
				// so any XML namespace is ignored.
				foreach (var topItem in manifestXml.Root.Elements())
				{
					if (topItem.Name.LocalName == "Identity")
					{
						foreach (var element in topItem.Attributes())
						{
							if (element.Name.LocalName == "Version")
							{
								vVersion = element.Value;
							}

							if (element.Name.LocalName == "Name")
							{
								libName = element.Value;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed. The package is still returned with whatever
				// values were read before the failure, or with the fallbacks.
				RunningLog.Instance.LogException(ex, $"Couldn't process package '{packageFolder.Name}'");
			}

			// Every scanned package is flagged optional, so lookups made with optional: true are
			// never rejected on that flag.
			return new OurPackage(libName, true, packageFolder, new Version(vVersion));
		}

		/// <summary>
		/// Null until GetSourceCodeRootFolderAsync has run, which sets it as a side effect.
		/// </summary>
		public static string SourceCodeRootFolder { get; private set; }

		public static Task<LTSFolder> GetResourcesRootFolderAsync()
		{
			return DataStorage.InstalledLocation.GetLTSAsync();
		}

		public static async Task<LTSFolder?> GetSourceCodeRootFolderAsync()
		{
			// Cuts the last six backslash-separated segments off the installed path; for example,
			// C:\r\src\a\b\c\d\e\f becomes C:\r\src. The result is stored in SourceCodeRootFolder
			// before the folder lookup.
			var installedLocation = (await DataStorage.InstalledLocation.GetLTSAsync()).Path;

			// Go up until we see "\src"

			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			installedLocation = installedLocation.Substring(0, installedLocation.LastIndexOf('\\'));
			SourceCodeRootFolder = installedLocation;

			return await LTSFolder.TryGetFolderFromPathAsync(installedLocation);
		}

		/// <summary>
		/// Goes through Cacher instead of rescanning the folders as FindPackageAsync does.
		/// </summary>
		public static Task<IReadOnlyList<OurPackage>> GetCachedPackagesAsync()
		{
			return Cacher.AccessAsync(false);
		}

		/// <summary>
		/// Returns null for an empty name or when no optional package matches, and logs the miss.
		/// </summary>
		public static async Task<LTSFolder?> GetInstalledLocationAsync(string packageName)
		{
			LTSFolder? packageLocation = null;

			if (string.IsNullOrEmpty(packageName))
			{
				return null;
			}

			var package = await FindPackageAsync(packageName, optional: true);
			if (package is not null)
			{
				packageLocation = package.InstalledLocation;
			}
			else
			{
				RunningLog.Instance.WriteLine($"Optional package {packageName} is not installed!!!");
			}

			return packageLocation;
		}

		/// <summary>
		/// Falls back to new Version(), that is 0.0, for an empty name or a missing package, so a
		/// missing package reads as version 0.0.
		/// </summary>
		public static async Task<Version> GetInstalledVersionAsync(string packageName)
		{
			Version packageVersion = new();

			if (string.IsNullOrEmpty(packageName))
			{
				return packageVersion;
			}

			var package = await FindPackageAsync(packageName, optional: true);
			if (package is not null)
			{
				packageVersion = package.Version;
			}
			else
			{
				RunningLog.Instance.WriteLine($"Optional package {packageName} is not installed!!!");
			}

			return packageVersion;
		}

		/// <summary>
		/// A null list yields the default status: success with version 0.0.0.0. Otherwise every
		/// library is looked up, and Version ends up as the oldest version among the packages
		/// found. It starts from the 9999.9999.9999.9999 sentinel, which stays when nothing is
		/// found, including for an empty list. Each package found is checked against its own
		/// MinVersion: with installed 1.5 and 2.1 and minimums 1.6 and 2.0, the oldest is 1.5 and
		/// the first package marks the status outdated.
		/// </summary>
		public static async Task<PackageStatus?> IsOptionalPackageContentPresentAsync(List<XMLRequiredLibrary> requiredLibraries)
		{
			if (requiredLibraries is null)
			{
				return new PackageStatus();
			}

			var packageMissing = false;
			var packageBelowMinVersion = false;
			var packageOldestVersion = new Version("9999.9999.9999.9999");

			foreach (var lib in requiredLibraries)
			{
				var package = await FindPackageAsync(lib.ID, optional: true);

				if (package is not null)
				{
					var pkgVersion = package.Version;
					var libVersion = new Version(lib.MinVersion);

					if (packageOldestVersion > pkgVersion)
					{
						packageOldestVersion = pkgVersion;
					}

					if (libVersion > pkgVersion)
					{
						RunningLog.Instance.WriteLine($"Package {lib.ID} is outdated!");
						packageBelowMinVersion = true;
					}
				}
				else
				{
					RunningLog.Instance.WriteLine($"Package {lib.ID} is not installed!");
					packageMissing = true;
				}
			}

			// Result is true only when nothing is missing and nothing is below its minimum.
			return new PackageStatus(
				!(packageMissing || packageBelowMinVersion),
				packageMissing,
				packageBelowMinVersion,
				packageOldestVersion);
		}

		/// <summary>
		/// Outcome of IsOptionalPackageContentPresentAsync, where Version is the oldest installed
		/// version among the required libraries.
		/// </summary>
		public class PackageStatus
		{
			public readonly bool Result, HasMissingPackage, HasOutdatedPackage;
			public readonly Version Version;

			/// <summary>
			/// Default status for a null requirement list: success, nothing missing or outdated,
			/// version 0.0.0.0.
			/// </summary>
			public PackageStatus() : this(true, false, false, new Version("0.0.0.0")) { }

			public PackageStatus(bool result, bool hasMissingPackage, bool hasOutdatedPackage, Version version)
			{
				Result = result;
				HasMissingPackage = hasMissingPackage;
				HasOutdatedPackage = hasOutdatedPackage;
				Version = version;
			}
		}

		/// <summary>
		/// Does nothing for a null or empty list. Otherwise the local status decides whether the
		/// app can go on, and the portal reply for selectedModuleShortcut adds server-side minimum
		/// and current versions, which are compared with the oldest installed required version.
		/// Missing or outdated libraries lead to a blocking dialog followed by
		/// EmergencyTermination; otherwise an available update leads to an optional dialog.
		/// </summary>
		public static async Task VerifyRequiredLibraries(List<XMLRequiredLibrary> reqLibraryList, string selectedModuleShortcut)
		{
			bool reqLibrariesExist = false;
			bool reqLibrariesMissing = false;
			// Overwritten from the package status below before it is read.
			bool reqLibrariesOutdated = true;
			bool reqLibrariesUpdateAvailable = false;
			Version reqVersion = null;

			// These must be well formed at each level because otherwise the Deserialization fails down the line
			if (reqLibraryList is null || reqLibraryList.Count == 0)
			{
				return;
			}

			var result = await IsOptionalPackageContentPresentAsync(reqLibraryList);
			reqLibrariesExist = result.Result;
			reqLibrariesMissing = result.HasMissingPackage;
			reqLibrariesOutdated = result.HasOutdatedPackage;
			reqVersion = result.Version;

			// Keep trying to get something from the server cause some of our users are REALLY slow
			int count = 0;
			const int limit = 3;
			// Starts as NoServer so the loop runs at least once. The loop stops on Success or
			// after three calls, and a null reply counts as a failure.
			PortalResult<App> onServerLibraryDetails = new PortalResult<App>() { ServerResult = EResult.NoServer };
			while ((onServerLibraryDetails is null || onServerLibraryDetails.ServerResult != EResult.Success) && count < limit)
			{
				onServerLibraryDetails = await PortalServices.Instance.GetAppInfo(selectedModuleShortcut);
				count++;
			}

			if (onServerLibraryDetails.ServerResult == EResult.Success)
			{

				var minVersion = onServerLibraryDetails.Data.LibraryMinVersion.Value;
				var curVersion = onServerLibraryDetails.Data.LibraryVersion.Value;

				// The server minimum can mark the libraries outdated even when every local
				// MinVersion was met. For example, oldest installed 1.5, server minimum 1.6 and
				// server current 1.8 give both outdated and update available.
				if (reqVersion < minVersion)
				{
					reqLibrariesOutdated = true;
				}

				if (reqVersion < curVersion)
				{
					reqLibrariesUpdateAvailable = true;
				}
			}

			if (!reqLibrariesExist || reqLibrariesOutdated)
			{
				string msg = string.Empty;
				// Missing takes precedence over outdated, so only one of the two lines is added to
				// the message.
				msg = (reqLibrariesMissing)
					? $"{msg}{Resources.GetString("Message_LibraryNotFound")}\n"
					: (reqLibrariesOutdated)
						? $"{msg}{Resources.GetString("Message_LibraryBelowMinVersion")}\n"
						: string.Empty;

				// The install hint needs a successful reply with a non-blank download URL.
				// Otherwise the user is told about the connection problem and that the app will
				// exit.
				if (onServerLibraryDetails is not null && onServerLibraryDetails.ServerResult == EResult.Success && !string.IsNullOrWhiteSpace(onServerLibraryDetails.Data.LibraryDownloadURL.Value))
				{
					msg = $"{msg}{Resources.GetString("Message_LibraryInstall")}\n";
				}
				else
				{
					msg = $"{msg}{Resources.GetString("Message_LibraryServerConnectionIssue")}\n";
					msg = $"{msg}\n{Resources.GetString("Message_ApplicationWillExit")}";
				}

				// Primary (open the download) is enabled only after a successful portal reply, and
				// secondary only after a failed one.
				ContentDialogResult primaryButtonClick = await AsyncTasks.ShowDialogAsync(() =>
					new()
				{
					Title = (Resources.GetString("Message_LibraryIssueTitle")),
					Content = (msg),
					PrimaryButtonText = (Resources.GetString("CheckUpdate_PrimaryButtonText")),
					SecondaryButtonText = Resources.GetString("CheckLibraryUpdate_SecondaryButtonText"),
					IsPrimaryButtonEnabled = onServerLibraryDetails.ServerResult == EResult.Success,
					IsSecondaryButtonEnabled = (onServerLibraryDetails.ServerResult != EResult.Success),
					RequestedTheme = Themer.Instance.GetAppTheme(),
					Background = Resources.GetResource<Microsoft.UI.Xaml.Media.Brush>("ApplicationPageBackgroundThemeBrush")
				}, new(1));

				switch (primaryButtonClick)
				{
					case ContentDialogResult.Primary:
						await new Uri(onServerLibraryDetails.Data?.LibraryDownloadURL.Value).LaunchURIAsync();
						break;
					case ContentDialogResult.Secondary:
						AppLifetime.EmergencyTermination();
						break;
				}

				// Called after the switch for every dialog result, including after the download
				// link has been launched.
				AppLifetime.EmergencyTermination();
			}

			// check if optional lib needs update, decoupled from how the app start relies on them
			else if (reqLibrariesUpdateAvailable && !string.IsNullOrWhiteSpace(onServerLibraryDetails.Data.LibraryDownloadURL.Value))
			{
				// Reached only when the libraries are present and not below their minimums.
				// reqLibrariesUpdateAvailable is set only after a successful portal reply, so Data
				// is read only in that case.
				string msg = string.Empty;
				msg = $"{msg}{Resources.GetString("Message_OptionalLibraryInstall")}\n";
				ContentDialogResult primaryButtonClick = await AsyncTasks.ShowDialogAsync(() =>
					new()
				{
					Title = (Resources.GetString("UpdateAvailable")),
					Content = (msg),
					PrimaryButtonText = (Resources.GetString("CheckUpdate_PrimaryButtonText")),
					SecondaryButtonText = Resources.GetString("CheckUpdate_SecondaryButtonText"),
					IsSecondaryButtonEnabled = true,
					RequestedTheme = Themer.Instance.GetAppTheme(),
					Background = Resources.GetResource<Microsoft.UI.Xaml.Media.Brush>("ApplicationPageBackgroundThemeBrush")
				}, new(2));

				// Only the primary choice is handled: it opens the download link and ends the app.
				// Any other result closes the dialog and the method returns.
				switch (primaryButtonClick)
				{
					case ContentDialogResult.Primary:
						await new Uri(onServerLibraryDetails.Data.LibraryDownloadURL.Value).LaunchURIAsync();

						// since this is an optional lib (that we can manage the failure of), if the user response yes...close this app to install otherwise shutdown the dialog
						AppLifetime.EmergencyTermination();
						break;
				}
			}
		}
	}
}
