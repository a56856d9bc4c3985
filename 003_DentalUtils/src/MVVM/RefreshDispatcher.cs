/*
 * Runs a periodic and on-demand global refresh. A timer calls the private RefreshAsync, which
 * works under an async lock: it syncs IO watchers, refreshes data services, file-existence checks
 * and the store activator, then calls every registered IRefresh and IRefreshAsync object. Objects
 * join through Add and leave through Clear. Enable and Disable set the requested timer state, Stop
 * and Start save and restore it around app suspension, and each pass pauses the timer and puts
 * that requested state back when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Nito.AsyncEx;

using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM {
  [Singleton]
  public class RefreshDispatcher {
    //---------------------------------------------------
    public static RefreshDispatcher Instance {
      get {
        return Nested.SingletonInstance;
      }
    }
    //---------------------------------------------
    private class Nested {
      internal static readonly RefreshDispatcher SingletonInstance = new RefreshDispatcher();
    }
    //---------------------------------------------
    private readonly AsyncTaskTimer _repeater;
    /// <summary>
    /// State saved by Stop and restored by Start. It starts false, so Start before any Stop leaves
    /// the timer disabled.
    /// </summary>
    private bool _beforeSuspension;
    /// <summary>
    /// Requested timer state, kept apart from _repeater.Enabled because each pass forces the timer
    /// off and writes this value back in its finally block.
    /// </summary>
    private bool _enabledState;
    /// <summary>
    /// When true, a pass opens no busy message region.
    /// </summary>
    public readonly Property<bool> SilentMode = new();

    //--------------------------------------------
    private readonly HashSet<IRefresh>      _refreshable      = new();
    private readonly HashSet<IRefreshAsync> _refreshableAsync = new();

    private readonly AsyncLock _locker = new();

    public readonly Property<int> RefreshCounter = new();

    //---------------------------------------------
    public RefreshDispatcher() {
      _repeater = new AsyncTaskTimer(
        async () => await RefreshAsync(true),
        Constants.SERVER_POLL_INTERVALL_MSEC / 1000d
      );
      _enabledState = _repeater.Enabled;

      PlatformDependentCtor();
    }
    //--------------------------------------------
    private void PlatformDependentCtor() {
      // Timer ticks return early while the busy message or soft lock is up, so the timer is reset
      // as soon as either one clears.
      BusyMessage.IsShownChanged += (sender, args) => {
        if(!BusyMessage.IsShown) {
          _repeater.Reset();
        }
      };
      BusyMessage.SoftLockScreenChanged += (sender, args) => {
        if(!BusyMessage.SoftLockScreen) {
          _repeater.Reset();
        }
      };
      // Suspending and resuming map to Stop and Start, so the enabled state from before suspension
      // survives it.
      AppLifetime.Suspending.Add(() => {
        Stop();
        return Task.CompletedTask;
      });
      AppLifetime.Resuming.Add(() => {
        Start();
        return Task.CompletedTask;
      });
    }
    //--------------------------------------------
    public void Enable() {
      _enabledState = true;
      _repeater.Enabled = true;
    }
    //--------------------------------------------
    public void Disable() {
      _enabledState = false;
      _repeater.Enabled = false;
    }
    //--------------------------------------------
    public void Start() {
      _enabledState = _beforeSuspension;
      _repeater.Enabled = _beforeSuspension;
    }
    //--------------------------------------------
    public void Stop() {
      _beforeSuspension = _enabledState;
      _enabledState = false;
      _repeater.Enabled = false;
    }
    //--------------------------------------------
    public void Reset() {
      _repeater.Reset();
    }

    //--------------------------------------------
    public Task RefreshAsync() => RefreshAsync(false);

    //--------------------------------------------
    private void CheckIRefresh(IRefresh r, ref bool skip) {
      if(
        r is InSidebarViewModelBase iSidebarViewModel
        && !iSidebarViewModel.IsVisible
      ) {
        skip = true;
      } else {
        skip = false;
      }
    }
    //--------------------------------------------
    private void CheckIRefresh(IRefreshAsync r, ref bool skip) {
      if(
        r is InSidebarViewModelBase iSidebarViewModel
        && !iSidebarViewModel.IsVisible
      ) {
        skip = true;
      } else {
        skip = false;
      }
    }
    //--------------------------------------------
    private async Task RefreshAsync(bool repeater) {
      if(repeater) {
        // Only timer ticks are skipped while busy; the public RefreshAsync() runs anyway.
        if(BusyMessage.IsShown || BusyMessage.SoftLockScreen) {
          return;
        }
      }
      // Default wrappers are read before waiting for the lock, and any object among them is left
      // out of both per-object loops.
      var defaults = AllWrappers.Instance.EnumerateDefaults();
      using(await _locker.LockAsync()) {
        // The timer is paused during the pass and restored to its requested state in the finally
        // block, so a slow pass never triggers another tick behind it.
        try {
          _repeater.Enabled = false;
          IRefresh[] refreshable;
          // The snapshots let Add and Clear run during a pass without touching the loops; objects
          // added now wait for the next pass.
          lock(_refreshable) {
            refreshable = _refreshable.ToArray();
          }
          IRefreshAsync[] refreshableAsync;
          lock(_refreshableAsync) {
            refreshableAsync = _refreshableAsync.ToArray();
          }
          // A using statement accepts null, so in silent mode no region is opened.
          using(SilentMode.Value ? null : new BusyMessage.RegionByResource("Manager_RefreshGlobal")) {
            // These shared steps run in this order before any registered object. An exception here
            // skips the object loops but still reaches the finally block.
            await IOWatchersState.Instance.SyncIOWatchersAsync();

            await AllDataServices.Instance.RefreshAllAsync(true, repeater);

            FSObjectExists.UpdateAllNoWait();

            await StoreActivator.Instance.RefreshAsync();

            foreach(var r in refreshable) {
              if(MatchAsDefault(defaults, r)) {
                continue;
              }
              var skip = false;
              CheckIRefresh(r, ref skip);
              if(skip) {
                continue;
              }
              try {
                // Synchronous refreshes run one at a time on the thread pool; a failing object is
                // logged and the loop goes on.
                await Task.Run(() => {
                  r.Refresh();
                });
              } catch(Exception e) {
                RunningLog.Instance.LogException(e, $"Refreshing {r.GetType()}");
              }
            }
            foreach(var r in refreshableAsync) {
              if(MatchAsDefault(defaults, r)) {
                continue;
              }
              var skip = false;
              CheckIRefresh(r, ref skip);
              if(skip) {
                continue;
              }
              try {
                await r.RefreshAsync();
              } catch(Exception e) {
                RunningLog.Instance.LogException(e, $"Refreshing {r.GetType()}");
              }
            }

            return;
          }
        } finally {
          // The counter rises even when the pass threw.
          RefreshCounter.Set(RefreshCounter.Value + 1, enforce: true);
          _repeater.Enabled = _enabledState;
        }
      }
    }
    //--------------------------------------------
    static private bool MatchAsDefault(List<WeakReference<object>> defaults, object r) {
      var result = false;
      foreach(var d in defaults) {
        if(d.TryGetTarget(out var target)) {
          if(target == r) {
            result = true;
            break;
          }
        }
      }
      return result;
    }
    //--------------------------------------------
    public void Clear() {
      lock(_refreshable) {
        // Only objects whose IsRetained() is false are removed; retained ones stay registered.
        _refreshable.RemoveWhere(r => !r.IsRetained());
      }
      lock(_refreshableAsync) {
        _refreshableAsync.RemoveWhere(r => !r.IsRetained());
      }
    }
    //--------------------------------------------
    public void Add(object r) {
      // Null, or an object implementing neither interface, is ignored. An object implementing both
      // goes into both sets and is refreshed once by each loop. The sets keep one entry per
      // instance.
      if(r==null) {
        return;
      }
      var isRefresh = r as IRefresh;
      var isRefreshAsync = r as IRefreshAsync;
      if(isRefresh == null && isRefreshAsync == null) {
        return;
      }
      if(isRefresh != null) {
        lock(_refreshable) {
          _refreshable.Add(isRefresh);
        }
      }
      if(isRefreshAsync != null) {
        lock(_refreshableAsync) {
          _refreshableAsync.Add(isRefreshAsync);
        }
      }
    }
  }
}
