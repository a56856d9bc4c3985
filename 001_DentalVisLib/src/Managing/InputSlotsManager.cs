/*
 * Collects input slot sets keyed by ETools from XML files, guarded by a reader-writer lock. Each
 * load appends, and lookups read under the read lock.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLib.XMLUtils;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System;

namespace Dental.VisLib.Managing;

[Singleton]
public partial class InputSlotsManager
{
  readonly ReaderWriterLockSlim _lock = new();
  readonly List<XMLVMInputSlots> _slots = new();
  InputSlotsManager() { }

  public XMLVMInputSlots this[ETools index]
  {
    get
    {
      try
      {
        _lock.EnterReadLock();
        // If several loads added the same ID, the set loaded first is returned; returns null when
        // the ID is absent.
        return _slots.FirstOrDefault(s => s.ID == index);
      }
      finally { _lock.ExitReadLock(); }
    }
  }

  public ETools[] EnumerateVMs()
  {
    try
    {
      _lock.EnterReadLock();
      // Distinct removes IDs that repeat across loads.
      return _slots.Select(s => s.ID).Distinct().ToArray();
    }
    finally { _lock.ExitReadLock(); }
  }

  public async Task LoadAsync(LTSFile f)
  {
    if (f == null) return;

    var inf = await DataStorage.DeserializeXMLData<XMLInputSlotsList>(f);
    // A file without a slot list adds nothing.
    if (inf?.ListOfVMSlots == null) return;

    try
    {
      _lock.EnterWriteLock();

      foreach (var s in inf.ListOfVMSlots)
        _slots.Add(s);
    }
    finally { _lock.ExitWriteLock(); }
  }
}
