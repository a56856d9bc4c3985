/*
 * Singleton custom tray library loaded from the Dental.Libraries.CustomTrays package.
 */
using Dental.Utils.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using System;
using System.Linq;

namespace Dental.VisLib.Managing;

[Singleton]
public class CustomTraysLPL : BaseItemsLPL<CustomTrays, CustomTray>
{
  public static CustomTraysLPL Instance { get; } = new();

  protected override string GetPackageName() => "Dental.Libraries.CustomTrays";
  protected override string GetLibraryName() => "CustomTrays";

  /// <summary>
  /// Keeps only items that have a folder, then picks the highest version for each GlobalID, using
  /// baseVersion for items with no version. For example, versions 1.0, none and 2.0 with base 1.5
  /// pick 2.0.
  /// </summary>
  protected override CustomTray[] GetItems(CustomTrays items, Version baseVersion)
  {
    return items.AllItems.Where(o => o.LibraryFolder != null)
      .GroupBy(o => o.GlobalID)
      .Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();
  }
}
