/*
 * Base for libraries read from XML that hold a typed item list. Merging stamps library data onto
 * the incoming items, and lookups compare display names case-insensitively.
 */
using Dental.Utils.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders;

public abstract class LibraryItems<T> : Library where T : LibraryItem
{
  [XmlIgnore]
  public abstract List<T> AllItems { get; set; }

  [XmlElement("DisplayInformation")]
  public string DisplayInformation { get; set; }

  public override void AddLibraryEntries(Library entriesToAdd)
  {
    // Only a library with the same item type can be merged; any other type throws.
    if (entriesToAdd is not LibraryItems<T> t)
      throw new NotSupportedException();

    foreach (var all in t.AllItems)
    {
      // An item keeps its own folder, and the source library's folder fills in only when the item
      // has none.
      all.LibraryFolder = all.LibraryFolder ?? entriesToAdd.LibraryFolder;
      // Version and licensed module are always overwritten with the source library's values.
      all.Version = t.Version;
      all.LicensedModuleName = t.LicensedModuleName;
    }

    AllItems.AddRange(t.AllItems);
  }

  /// <summary>
  /// Returns the same item twice, or two nulls when no display name matches.
  /// </summary>
  public virtual (T, T) Match(string key)
  {
    T all = null, mostConcreteOrAll = null;
    if (Get(key, out var item))
      mostConcreteOrAll = all = item;
    return new(all, mostConcreteOrAll);
  }

  protected bool Get(string key, out T res)
  {
    res = AllItems.FirstOrDefault(t => string.Equals(t.DisplayName, key, StringComparison.OrdinalIgnoreCase));

    return res != null;
  }

  public virtual IEnumerable<(string Memory, string Name, string PlainText, T Item, T ConcreteItem)> Enumerate()
  {
    // Yields nothing unless a subclass overrides it.
    yield break;
  }
}
