/*
 * Keeps a set of callbacks taking one value and calls them all on Invoke. Every access is guarded
 * by a lock on the Lazy holder, and the set is built only on the first Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.MVVM {
  public class SafeEventHandler<T> {
    public delegate void TargetDelegate(T value);
    private readonly Lazy<HashSet<TargetDelegate>> _targets = new(false);

    public void Invoke(T value) {
      Action[] targets;
      lock(_targets) {
        if(!_targets.IsValueCreated) {
          return;
        }
        // Targets are copied under the lock and called outside it, so a callback may Add or Remove
        // without deadlock. An exception from one callback stops the rest.
        targets = _targets.Value.ToArray().Select(t => (Action)(() => {
          t?.Invoke(value);
        })).ToArray();
      }
      foreach(var target in targets) {
        target();
      }
    }
    public void Add(TargetDelegate callback) {
      lock(_targets) {
        _targets.Value.Add(callback);
      }
    }
    public void Remove(TargetDelegate callback) {
      lock(_targets) {
        if(!_targets.IsValueCreated) {
          return;
        }
        _targets.Value.Remove(callback);
      }
    }
    public void Reset() {
      lock(_targets) {
        if(!_targets.IsValueCreated) {
          return;
        }
        _targets.Value.Clear();
      }
    }
    public bool HasBindings() {
      lock(_targets) {
        if(!_targets.IsValueCreated) {
          return false;
        }
        return _targets.Value.Any();
      }
    }
  }
}
