/*
 * Loads a package library's XML and lets the subclass select its items. If none are selected, it
 * tries auto-installing packages once and reloads. It then drops items whose module license is
 * undefined or trial, and refills the caller's list. Subclasses supply the package name, the
 * library name and the selection, and the last loaded configuration stays in Config.
 */
using System.Linq;
using Dental.Utils;
using Dental.Utils.DataServices;
using Dental.Utils.Interfaces;
using Dental.Utils.License;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.Popups;
using Dental.Utils.Managing;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.VisLib.Managing;

public abstract class BaseItemsLPL<TItems, TItem> : LocalPackageLibrary<TItem>, IBaseItemsLPL<TItems, TItem>
  where TItems : LibraryItems<TItem>
  where TItem : LibraryItem
{
  protected abstract string GetPackageName();
  protected abstract string GetLibraryName();
  /// <summary>
  /// The installed package version is passed in so that subclasses can use it for items without a
  /// version.
  /// </summary>
  protected abstract TItem[] GetItems(TItems items, Version baseVersion);

  public TItems Config { get; private set; }

  protected override async Task LoadContentAsync(List<TItem> existingItems)
  {
    var type = GetLibraryName();

    var baseVersion = await OptionalPackages.GetInstalledVersionAsync(GetPackageName());

    Config = await LibraryReader.LoadFromXmlAsync<TItems>(type, GetPackageName());

    var after = GetItems(Config, baseVersion);
    // Auto-install runs only when the selection is empty and the configuration lists packages. The
    // reload and the dialog follow only if the install call returns true.
    if (after.Any() == false)
    {
      var autoInstallPackages = Config.PackagesToAutoInstall;
      if (autoInstallPackages.Any())
      {
        if (await RemoteCacheDataService.Instance.AutoInstallPackagesAsync(autoInstallPackages, type))
        {
          Config = await LibraryReader.LoadFromXmlAsync<TItems>(type, GetPackageName());
          after = GetItems(Config, baseVersion);
          await MessageBox.ShowOkWithTitleAsync(Resources.GetString("Dialog_AutoInstallationComplete", type),
            new DialogID());
        }
      }
    }

    var filtered = new List<TItem>();
    foreach (var libraryItem in after)
    {
      var licensedModuleName = libraryItem.LicensedModuleName;

      if (string.IsNullOrEmpty(licensedModuleName))
      {
        filtered.Add(libraryItem);
        continue;
      }

      // Licenses are checked one item at a time, each awaited in turn.
      var license = await LicenseDataService.Instance.CheckLicenseAsync(licensedModuleName);

      var val = license.ActualLicense.Value;

      // Undefined or trial hides the item; any other license value keeps it.
      if (new[] { ELicense.Undefined, ELicense.Trial }.Contains(val))
        continue;

      filtered.Add(libraryItem);
    }

    after = filtered.ToArray();

    // The old items are copied before the list is cleared so that existing instances can be
    // reused.
    var before = new List<TItem>(existingItems);

    existingItems.Clear();

    existingItems.AddRange(after.Select(b =>
    {
      // An old item with an equal version and the same folder path (case-insensitive, and two null
      // paths count as equal) replaces the new one. This keeps instances that are already loaded.
      // If several old items match, the first is used.
      var found = before.FirstOrDefault(a =>
        Equals(a.Version, b.Version) && string.Equals
        (a.LibraryFolder?.Path, b.LibraryFolder?.Path,
          StringComparison.OrdinalIgnoreCase));

      return found ?? b;
    }));
  }
}
