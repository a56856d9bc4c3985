/*
 * Keeps a registry of resources guarded by a semaphore. Each resource is a T1 item carrying a
 * numeric ID, a data value, tags and an optional generator. IDs come from a fixed pool running
 * from 1 to the capacity and go back to the pool on delete. Most public methods take _semaphore
 * around a NoLock helper, and the synchronous wrappers block on the async versions. Subclasses do
 * the loading through LoadAsyncNoLock, and LoadOnceAsync serializes loads on a second semaphore so
 * a file is loaded only when no item is yet keyed to it.
 */
using System.Threading;
using Dental.Utils.Core;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Dental.Utils;
using System.Linq;

namespace Dental.VisLibPP.FileFormats;
public abstract class AsyncResourceRegister<T1, T2> where T1 : RegisterItem<T2>, new()
{
  /// <summary>
  /// Implemented by subclasses to load a file and register its resources; the returned flag tells
  /// LoadOnceAsync whether to report success or log a failure.
  /// </summary>
  protected abstract Task<bool> LoadAsyncNoLock(string fileName);
  /// <summary>
  /// Guards _resources and _availableIds. SemaphoreSlim is not reentrant, so code already holding
  /// it must call the NoLock helpers; a locking method called there would wait forever.
  /// </summary>
  private readonly SemaphoreSlim _semaphore = new(1, 1);
  /// <summary>
  /// Serializes LoadOnceAsync apart from _semaphore, so the existing-ID check and the load after it
  /// cannot interleave with another load while lookups still run.
  /// </summary>
  private readonly SemaphoreSlim _loadingSemaphore = new(1, 1);
  private readonly List<T1> _resources = [];
  /// <summary>
  /// Free IDs kept sorted, so the smallest free ID is handed out first and freed IDs are reused.
  /// </summary>
  private readonly SortedSet<uint> _availableIds = [];

  /// <summary>
  /// Capacity 3 gives the pool {1, 2, 3}; ID 0 is never issued, and deletion writes 0 back to the
  /// caller's variable to mark it empty.
  /// </summary>
  protected AsyncResourceRegister(uint capacity)
  {
    for (var i = (uint)1; i <= capacity; ++i)
    {
      _availableIds.Add(i);
    }
  }

  public async Task<uint[]> GetIdsFromFileAsync(string fileName)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return GetIdsFromFileNoLock(fileName);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  /// <summary>
  /// Runs the async version on the thread pool and blocks on it, so the awaited continuations do
  /// not need the caller's synchronization context; the other Task.Run wrappers work the same way.
  /// </summary>
  public uint[] GetIdsFromFile(string fileName) => Task.Run(async () => await GetIdsFromFileAsync(fileName)).GetAwaiter().GetResult();

  /// <summary>
  /// The caller must already hold _semaphore; an unknown file gives an empty array.
  /// </summary>
  public uint[] GetIdsFromFileNoLock(string fileName)
  {
    return _resources
      .Where(x => x.KeyMatches(fileName))
      .Select(x => x.Id)
      .ToArray();
  }

  public async Task<uint[]> GetIdsFromTagAsync(string tag)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return _resources.Where(x => x.Tags.Contains(tag))
        .Select(x => x.Id)
        .ToArray();
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public uint[] GetIdsFromTag(string tag) => Task.Run(async () => await GetIdsFromTagAsync(tag)).GetAwaiter().GetResult();

  /// <summary>
  /// Also empties the ID pool, so no later registration can obtain an ID.
  /// </summary>
  public async Task DisposeAsync()
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      _resources.ForEach(i => i.Dispose());
      _resources.Clear();
      _availableIds.Clear();
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public void Dispose() => Task.Run(async () => await DisposeAsync()).GetAwaiter().GetResult();

  public async Task AddTagAsync(uint id, string tag)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      AddTagNoLock(id, tag);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public void AddTag(uint id, string tag) => Task.Run(async () => await AddTagAsync(id, tag)).GetAwaiter().GetResult();

  /// <summary>
  /// The id must be registered, because an unknown or duplicated id makes GetItemNoLock return
  /// null.
  /// </summary>
  public void AddTagNoLock(uint id, string tag)
  {
    GetItemNoLock(id).Tags.Add(tag);
  }

  public async Task AddTagAsync(uint[] ids, string tag)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      AddTagNoLock(ids, tag);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public void AddTag(uint[] ids, string tag) => Task.Run(async () => await AddTagAsync(ids, tag)).GetAwaiter().GetResult();

  public void AddTagNoLock(uint[] ids, string tag)
  {
    ids.ToList().ForEach(id => AddTagNoLock(id, tag));
  }

  public async Task RemoveTagAsync(uint[] ids, string tag)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      foreach (var id in ids)
        GetItemNoLock(id).Tags.Remove(tag);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public async Task RemoveAllTagsAsync(uint[] ids)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      foreach (var id in ids)
        GetItemNoLock(id).Tags.Clear();
    }
    finally
    {
      _semaphore.Release();
    }
  }

  /// <summary>
  /// Returns true only when this call loaded the file; it returns false when IDs for the file
  /// already exist or when the load failed, which is logged.
  /// </summary>
  public async Task<bool> LoadOnceAsync(string fileName)
  {
    await _loadingSemaphore.WaitAsync().ConfigureAwait(false);

    try
    {
      var ids = GetIdsFromFile(fileName);
      if (ids.Length != 0) return false;
      if (await LoadAsyncNoLock(fileName)) return true;
      RunningLog.Instance.WriteLine("{0} *** could not load any resources", nameof(LoadOnceAndGetAsync));
      return false;
    }
    finally
    {
      _loadingSemaphore.Release();
    }
  }

  /// <summary>
  /// Returns the file's IDs whether they were loaded by this call or earlier.
  /// </summary>
  public async Task<uint[]> LoadOnceAndGetAsync(string fileName)
  {
    await LoadOnceAsync(fileName);
    return await GetIdsFromFileAsync(fileName);
  }

  /// <summary>
  /// A null resource is replaced by a new T1. The ID is assigned before initialization runs, so the
  /// initializer sees the final ID, and the item joins the list only afterwards.
  /// </summary>
  uint RegisterNoLock(Action<T1> initialization, T1 resource = null)
  {
    resource ??= new T1();
    resource.Id = GetNextIdNoLock();
    initialization(resource);
    _resources.Add(resource);

    return resource.Id;
  }

  public async Task<uint> RegisterAsync(T1 resource)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return RegisterNoLock(resource);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  protected uint RegisterNoLock(T1 resource) =>
    RegisterNoLock(i => resource.GenerateIfRequired(), resource);

  public async Task<uint> RegisterAsync(T2 data)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return RegisterNoLock(i => i.Data = data);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public async Task<uint> RegisterAsync(RegisterItem<T2>.GeneratorFunc generator)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return RegisterNoLock(i =>
      {
        i.Generator = generator;
        i.GenerateIfRequired();
      });
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public uint Register(RegisterItem<T2>.GeneratorFunc generator) => Task.Run(async () => await RegisterAsync(generator)).GetAwaiter().GetResult();

  /// <summary>
  /// Hook for subclasses to flag stale items; the default passes every item, so GetUpdatedAsync
  /// then returns items unchanged.
  /// </summary>
  protected virtual bool IsValidNoLock(T1 resource) => true;

  public async Task<bool> HasAsync(uint id)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return HasNoLock(id);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public bool Has(uint id) => Task.Run(async () => await HasAsync(id)).GetAwaiter().GetResult();

  /// <summary>
  /// Only exactly one match counts as present; a duplicated ID is logged and treated as absent.
  /// </summary>
  bool HasNoLock(uint id)
  {
    var cnt = _resources.Count(i => i.Id == id);

    if (cnt > 1)
    {
      RunningLog.Instance.WriteLine("The resource ID {0} is used more than once", id);
    }
    return cnt == 1;
  }

  /// <summary>
  /// A valid item is returned as is. Otherwise the item is regenerated, then reloaded from its file
  /// when it has a file name. Without a file name it is removed, its ID is freed, it is disposed,
  /// and null is returned.
  /// </summary>
  public async Task<T1> GetUpdatedAsync(uint id)
  {
    var instance = await GetItemAsync(id);

    if (IsValidNoLock(instance))
    {
      return instance;
    }
    else
    {
      instance.GenerateIfRequired();
      var fileName = instance.FileName;

      if (!string.IsNullOrEmpty(fileName))
      {
        await UpdateFromFileAsync(id, fileName);
        return await GetItemAsync(id);
      }
      else
      {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
          // Only an item still in the list gets its ID freed and is disposed, so an item deleted
          // meanwhile is not disposed again.
          if (_resources.Remove(instance))
          {
            _availableIds.Add(instance.Id);
            instance.Dispose();
          }
        }
        finally
        {
          _semaphore.Release();
        }
        return null;
      }
    }
  }

  public async Task<T1> GetItemAsync(uint id)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return GetItemNoLock(id);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public bool GetItem(uint id, out T1 resource)
  {
    resource = Task.Run(async () => await GetItemAsync(id)).GetAwaiter().GetResult();
    return resource is not null;
  }

  public async Task<T1> GetItemIfValidAsync(uint id)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      T1 ret = GetItemNoLock(id);

      // Same lookup as GetItemAsync, but IsValidNoLock can reject the item and turn the result
      // into null.
      return !IsValidNoLock(ret) ? null : ret;
    }
    finally
    {
      _semaphore.Release();
    }
  }

  T2 GetValueNoLock(uint id)
  {
    // Returns default(T2) for an unknown ID.
    return GetItemNoLock(id) == null ? default : GetItemNoLock(id).Data;
  }

  public async Task<T2> GetValueAsync(uint id)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      return GetValueNoLock(id);
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public T2 GetValue(uint id) => Task.Run(async () => await GetValueAsync(id)).GetAwaiter().GetResult();

  private T1 GetItemNoLock(uint id)
  {
    if (!HasNoLock(id)) return null;
    return _resources.First(i => i.Id == id);    
  }

  bool GetItemNoLock(uint id, out T1 resource)
  {
    resource = GetItemNoLock(id);
    return resource is not null;
  }

  /// <summary>
  /// Gives -1 and false for an unknown ID; otherwise the item's list position, used for in-place
  /// replacement.
  /// </summary>
  bool ItemIndexNoLock(uint id, out int index)
  {
    index = -1;
    if (!HasNoLock(id)) return false;

    index = _resources.IndexOf(_resources.First(i => i.Id == id));
    return true;
  }

  /// <summary>
  /// Reloads the file and moves the fresh data under the existing ID. Exactly two IDs are expected
  /// afterwards: with id 5 and a new 9, the items swap IDs, the old item, now under 9, is deleted
  /// and disposed, and 5 holds the new data. Any other count deletes every ID of the file except id
  /// and returns default.
  /// </summary>
  protected async Task<T2> UpdateFromFileAsync(uint id, string fileName)
  {
    if (!await HasAsync(id))
    {
      return default;
    }

    var item = await GetItemAsync(id);

    var oldId = item.Id;
    await LoadAsyncNoLock(fileName);

    var ids = await GetIdsFromFileAsync(fileName);

    if (ids.Length != 2)
    {
      for (var i = 0; i < ids.Length; i++)
      {
        if (ids[i] != id)
        {
          ids[i] = await DeleteAndDisposeAsync(ids[i]);
        }
      }

      return default;
    }

    uint newId = ids[0] == id ? ids[1] : ids[0];
    var newItem = await GetItemAsync(newId);
    (item.Id, newItem.Id) = (newItem.Id, oldId);

    await DeleteAndDisposeAsync(newId);

    return (await GetItemAsync(id)).Data;
  }

  protected T1 UpdateInstance(uint id)
  {
    if (!GetItem(id, out T1 target)) return null;

    target.GenerateIfRequired();
    return target;
  }

  public async Task<T2[]> GetResourcesAsync()
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      // The array is indexed by ID, so its length is the largest ID plus one. IDs 1 and 3 give
      // length 4, with slots 0 and 2 left default; an empty register gives one default slot.
      var maxId = _resources.Count == 0 ? 0 : _resources.Max(r => r.Id);
      var ret = new T2[maxId + 1];
      foreach (var i in _resources)
      {
        ret[i.Id] = i.Data;
      }

      return ret;
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public async Task GetResourcesAsync(T2[] dst)
  {
    if (dst is null) return;

    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      // Items whose ID does not fit in dst are skipped.
      foreach (var i in _resources.Where(r => r.Id < dst.Length))
      {
        dst[i.Id] = i.Data;
      }
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public void GetResources(T2[] dst) => Task.Run(async () => await GetResourcesAsync(dst)).GetAwaiter().GetResult();

  public async Task OverwriteAsync(uint id, T1 resource)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      if (!ItemIndexNoLock(id, out var index)) return;

      // Items backed by a generator are refused and logged; an unknown ID returns silently.
      if (_resources[index].Generator is not null)
      {
        RunningLog.Instance.WriteLine("{0} *** Cannot overwrite generated entity '{1}'", nameof(AsyncResourceRegister<T1, T2>), id);
        return;
      }

      _resources[index] = resource;
    }
    finally
    {
      _semaphore.Release();
    }
  }

  /// <summary>
  /// Removes the item and frees its ID without disposing it, so the resource stays with the caller.
  /// </summary>
  public async Task<uint> DeleteAsync(uint id)
  {
    return await DeleteAndDisposeAsync(id, false).ConfigureAwait(false);
  }

  public void Delete(ref uint id) => id = DeleteAsync(id).GetAwaiter().GetResult();


  public async Task<uint> DeleteAndDisposeAsync(uint id, bool dispose = true)
  {
    await _semaphore.WaitAsync().ConfigureAwait(false);
    try
    {
      var ret = id;
      DeleteAndDisposeNoLock(ref ret, dispose);
      return ret;
    }
    finally
    {
      _semaphore.Release();
    }
  }

  public void DeleteAndDispose(ref uint id, bool dispose = true) => id = DeleteAndDisposeAsync(id, dispose).GetAwaiter().GetResult();
  
  /// <summary>
  /// The ID is cleared before the lookup, so the result is 0 even for an unknown ID. A found item's
  /// ID returns to the pool before the item is disposed and removed.
  /// </summary>
  void DeleteAndDisposeNoLock(ref uint id, bool dispose = true)
  {
    var thisId = id;
    id = 0;
    if (!GetItemNoLock(thisId, out var resource)) return;

    _availableIds.Add(thisId);
    if (dispose) resource.Dispose();
    _resources.Remove(resource);
  }

  /// <summary>
  /// Takes and removes the smallest free ID; with the pool empty, the message is logged and First
  /// then throws InvalidOperationException.
  /// </summary>
  uint GetNextIdNoLock()
  {
    if (!_availableIds.Any()) RunningLog.Instance.WriteLine("No more slots are available at this GPU resource manager. Consider increasing its capacity or using resource slots more efficiently.");
    var result = _availableIds.First();
    _availableIds.Remove(result);

    return result;
  }
}
