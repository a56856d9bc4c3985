/*
 * Fills a view model from JSON and then reruns property callbacks so derived state matches the
 * loaded values. PopulateAsync calls the before hook with flag true, populates on the thread pool,
 * calls the after hook, then UpdateAfterDeserializationAsync. ResetAllPropertiesAsync instead
 * returns copyable properties to their defaults and empties compatible collections.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM {
  public class SerializedPropertyChangedBase : PropertyChangedBase {
    //---------------------------------------
    public async Task PopulateAsync(string content) {
      await BeforeDeserializingAsync(flag: true);
      // Blank content skips population, but the hooks and the callback rerun still happen.
      if(!string.IsNullOrWhiteSpace(content)) {
        await Task.Run(() => {
          JsonConvert.PopulateObject(content, this);
        });
      }
      await AfterDeserializingAsync();

      await UpdateAfterDeserializationAsync();
    }

    //---------------------------------------
    protected virtual Task BeforeUpdateAsync() {
      return Task.CompletedTask;
    }
    protected virtual Task AfterUpdateAsync() {
      return Task.CompletedTask;
    }

    //---------------------------------------
    public async Task UpdateAfterDeserializationAsync() {
      if(this is IAsyncInitializable dtci) {
        await dtci.InitializeAsync();
      }

      await BeforeUpdateAsync();
      // Nothing is enqueued after this, so the loop is one pass over these properties. Each is
      // inserted before the first already placed property found in its linked or dependent sets,
      // or else appended. With A then B, where B lists A, the order becomes B, A.
      var start = EnumerateAllProperties().Where(p => p.HasCustomCallback).ToArray();
      var queue = new Queue<IProperty>(start);
      var ordered = new List<IProperty>();
      var set = new HashSet<IProperty>();
      while(queue.TryDequeue(out var p)) {
        set.Clear();
        set.UnionWith(p.GetLinkedProperties());
        set.UnionWith(p.GetDependentProperties());
        var position = ordered.Count;

        for(var i = 0; i < ordered.Count; i++) {
          var c = ordered[i];
          if(set.Contains(c)) {
            position = i;
            break;
          }
        }

        ordered.Insert(position, p);
      }
      foreach(var p in ordered) {
        if(p is IAsyncProperty asyncProperty) {
          // Not enforced: reruns the callbacks to rebuild derived state after loading.
          await asyncProperty.GetAsyncCallback(false, true, true);
        } else {
          p.GetCallback(false, true, true);
        }
      }

      await AfterUpdateAsync();
    }

    //---------------------------------------
    public virtual Task BeforeDeserializingAsync(bool flag) {
      return Task.CompletedTask;
    }
    public virtual Task AfterDeserializingAsync() {
      return Task.CompletedTask;
    }
    //---------------------------------------
    public async Task ResetAllPropertiesAsync() {
      await BeforeDeserializingAsync(flag: false); // This must have flag==false due to ControllerStatsRecordVM.BeforeDeserializing self.TimeStart = null
      foreach(var p in EnumerateAllProperties()) {
        // Computed, uncopyable and key properties keep their values.
        if(p.AutoComputed || p.Uncopyable || p.Key) {
          continue;
        }
        p.ResetToDefaultValue();
      }
      // Compatible collections and lists are emptied by setting their count to zero.
      foreach(var kc in EnumerateCompatibleCollections()) {
        kc.SetCount(0);
      }
      foreach(var lc in EnumerateCompatibleLists()) {
        lc.SetCount(0);
      }
    }
  }
}
