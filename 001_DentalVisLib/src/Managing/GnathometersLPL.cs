/*
 * Singleton gnathometer library loaded from the Dental.Libraries.Gnathometers package.
 */
using Dental.Utils.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using System;
using System.Linq;

namespace Dental.VisLib.Managing;

[Singleton]
public class GnathometersLPL : BaseItemsLPL<Gnathometers, Gnathometer>
{
  public static GnathometersLPL Instance { get; } = new();

  protected override string GetPackageName() => "Dental.Libraries.Gnathometers";
  protected override string GetLibraryName() => "Gnathometers";

  /// <summary>
  /// Keeps only items that have a folder, then picks the highest version for each GlobalID, using
  /// baseVersion for items with no version.
  /// </summary>
  protected override Gnathometer[] GetItems(Gnathometers items, Version baseVersion)
  {
    return items.AllItems.Where(o => o.LibraryFolder != null)
      .GroupBy(o => o.GlobalID)
      .Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();
  }
}
