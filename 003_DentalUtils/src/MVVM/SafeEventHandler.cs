/*
 * Parameterless twin of the generic handler: a lock-guarded, lazily built set of callbacks that
 * Invoke calls from a snapshot taken under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.MVVM {
  public class SafeEventHandler {
    public delegate void TargetDelegate();
    private readonly Lazy<HashSet<TargetDelegate>> _targets = new(false);

    public void Invoke() {
      Action[] targets;
      lock(_targets) {
        // Before any Add the set does not exist, and Invoke, Remove, Reset and HasBindings return
        // without creating it.
        if(!_targets.IsValueCreated) {
          return;
        }
        targets = _targets.Value.ToArray().Select(t => (Action)(() => {
          t?.Invoke();
        })).ToArray();
      }
      foreach(var target in targets) {
        target();
      }
    }
    public void Add(TargetDelegate callback) {
      lock(_targets) {
        // A set holds equal delegates once, so adding the same callback twice still calls it once
        // per Invoke.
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
