/*
 * Singleton gingiva template library. After the shared load, it loads and caches a preview for
 * each kept item in parallel.
 */
using Dental.Utils.Core;
using Dental.VisLib.LibraryReaders.Items;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dental.VisLib.Managing;

[Singleton]
public class GingivaTemplatesLPL : BaseItemsLPL<GingivaTemplates, GingivaTemplate>
{
  public static GingivaTemplatesLPL Instance { get; } = new();

  /// <summary>
  /// Makes the protected library name readable from outside the class.
  /// </summary>
  public string LibraryName => GetLibraryName();

   protected override string GetPackageName() => "Dental.Libraries.GingivaTemplates";
  protected override string GetLibraryName() => "GingivaTemplates";

  protected override async Task LoadContentAsync(List<GingivaTemplate> existingItems)
  {
    await base.LoadContentAsync(existingItems);
    // Runs after the base load, so previews cover the final list, including old instances that
    // were reused.
    await Parallel.ForEachAsync(existingItems, async (item, _) => { await item.LoadAndCachePreviewAsync(); });
  }

  /// <summary>
  /// Keeps items that have a folder and picks the highest version for each GlobalID, using
  /// baseVersion when an item has no version.
  /// </summary>
  protected override GingivaTemplate[] GetItems(GingivaTemplates items, Version baseVersion)
  {
    return items.AllItems.Where(o => o.LibraryFolder != null)
      .GroupBy(o => o.GlobalID)
      .Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();
  }
}
