/*
 * Holds indication rules and default presets merged from XML files under a reader-writer lock. It
 * answers two lookups: the indication for a type string or file name under optional flags, and the
 * default preset for an indication name. Each LoadAsync call appends to both lists, and nothing is
 * removed or deduplicated.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using System.Threading;
using Dental.VisLib.XMLUtils;
using System.Collections.Generic;

namespace Dental.VisLib.Managing;

[Singleton]
public partial class IndicationsManager
{
  readonly List<XMLIndication> _indications = new();
  readonly List<XMLDefaultPreset> _defaultPresets = new();
  readonly ReaderWriterLockSlim _lock = new();

  /// <summary>
  /// The constructor is private, so instances can only be created inside the class.
  /// </summary>
  IndicationsManager() { }

  public async Task LoadAsync(LTSFile f)
  {
    if (f == null) return;

    var xmlInf = await DataStorage.DeserializeXMLData<XMLIndications>(f);
    // If a file lacks either list, nothing is added from it, not even the list that is present.
    if (xmlInf?.Indications == null) return;
    if (xmlInf?.DefaultPresets == null) return;

    try
    {
      _lock.EnterWriteLock();

      foreach (var i in xmlInf.Indications)
        _indications.Add(i);

      foreach (var inf in xmlInf.DefaultPresets)
        _defaultPresets.Add(inf);
    }
    finally { _lock.ExitWriteLock(); }
  }

  /// <summary>
  /// Goes through the rules in load order. For each rule it tries the type rule first, then the
  /// file name rule, and returns the first match. A flag that is unset on either side counts as
  /// met; for example, a rule with IsSolid true passes when isSolid is null. Returns an empty
  /// string when no rule matches.
  /// </summary>
  public string Get(string types, string fileName, bool? isMultiTeeth, bool? isSolid, bool? isFullJaw)
  {
    _lock.EnterReadLock();

    try
    {
      foreach (var ind in _indications)
      {
        bool mtCriterionMet = !ind.IsMultiTeeth.HasValue || !isMultiTeeth.HasValue || ind.IsMultiTeeth.Value == isMultiTeeth.Value;
        bool solidCriterionMet = !ind.IsSolid.HasValue || !isSolid.HasValue || ind.IsSolid.Value == isSolid.Value;
        bool fullJawCriterionMet = !ind.IsFullJaw.HasValue || !isFullJaw.HasValue || ind.IsFullJaw.Value == isFullJaw.Value;

        var typesIndication = ind.TypesRuleCast;
        // A null or empty types value skips the type rule of every indication.
        if (typesIndication != null && !string.IsNullOrEmpty(types) && mtCriterionMet && solidCriterionMet && fullJawCriterionMet)
          if (typesIndication.IsMatch(types))
            return ind.Indication;

        var filenameIndication = ind.FileNameRuleCast;
        // A null or empty fileName skips the file name rule of every indication.
        if (filenameIndication != null && !string.IsNullOrEmpty(fileName) && mtCriterionMet && solidCriterionMet && fullJawCriterionMet)
          if (filenameIndication.IsMatch(fileName))
            return ind.Indication;

      }
      return string.Empty;
    }
    finally { _lock.ExitReadLock(); }
  }

  /// <summary>
  /// Compares names case-insensitively, and the first matching preset wins; returns null when none
  /// matches.
  /// </summary>
  public XMLDefaultPreset Get(string indication)
  {
    _lock.EnterReadLock();

    try
    {
      foreach (var ind in _defaultPresets)
        if (string.Equals(ind.Indication, indication, StringComparison.OrdinalIgnoreCase)) 
          return ind;
      return null;
    }
    finally { _lock.ExitReadLock(); }
  }
}
