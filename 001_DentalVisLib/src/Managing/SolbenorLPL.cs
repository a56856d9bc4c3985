/*
 * Singleton Solbenor library of Teethmaster items loaded from the Dental.Libraries.Solbenor
 * package.
 */
using Dental.Utils.Core;
using Dental.VisLib.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using System;
using System.Linq;

namespace Dental.VisLib.Managing;

[Singleton]
public class SolbenorLPL : BaseItemsLPL<Solbenor, Teethmaster>
{
  public static SolbenorLPL Instance { get; } = new();

  protected override string GetPackageName() => "Dental.Libraries.Solbenor";
  protected override string GetLibraryName() => "Solbenor";

  /// <summary>
  /// Keeps items that have a folder and picks the highest version for each GlobalID, using
  /// baseVersion when an item has no version.
  /// </summary>
  protected override Teethmaster[] GetItems(Solbenor items, Version baseVersion)
  {
    return items.AllItems.Where(o => o.LibraryFolder != null)
      .GroupBy(o => o.GlobalID)
      .Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();
  }
}
