/*
 * Keeps a process-wide registry of relay commands so that global lock-state changes can refresh
 * every live command's CanExecute. Commands are held through weak references, grouped by their
 * owner's unique ID, or kept in a separate set when they have no owner. The static constructor
 * subscribes to busy-message, soft-lock and PATD events. Each of these runs
 * RaiseCanExecuteChanged, which takes a snapshot under the lock and then raises the events on the
 * UI thread. The PATD handler also tracks a busy flag and an awaitable gate that async code can
 * wait on while PATD is active.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Core.Async;
using Nito.AsyncEx;

namespace Dental.Utils.MVVM.RelayCommands
{
    public static class AllRelayCommands
    {
        public static long IDCounter = 0;

        static readonly object Global = new();
        /// <summary>
        /// Keyed by the owner's unique ID, so OnOwnerDisposed can drop all of one owner's commands
        /// at once.
        /// </summary>
        static readonly Dictionary<long, HashSet<WeakReference<IRelayCommand>>> AllCommands = new();
        static readonly HashSet<WeakReference<IRelayCommand>> NullCommands = new();

        public static void Register(IRelayCommand cmd)
        {
            var owner = cmd.Rcca?.UniqueID?.Owner;
            lock (Global)
            {
                if (owner == null)
                {
                    NullCommands.Add(new WeakReference<IRelayCommand>(cmd));
                }
                else
                {
                    var id = owner.GetUniqueID();
                    if (!AllCommands.ContainsKey(id))
                        AllCommands.Add(id, []);
                    AllCommands[id].Add(new WeakReference<IRelayCommand>(cmd));
                }
            }
        }

        /// <summary>
        /// Only ownerless commands are removed one by one here. Commands that have an owner stay
        /// registered until OnOwnerDisposed removes their whole group.
        /// </summary>
        public static void Unregister(IRelayCommand cmd)
        {
            var owner = cmd.Rcca?.UniqueID?.Owner;
            if (owner != null)
                return;
            lock (Global)
            {
                _ = NullCommands.RemoveWhere(p => p.TryGetTarget(out var c) && c == cmd);
            }
        }

        public static void OnOwnerDisposed(IPropertyChanged owner)
        {
            lock (Global)
            {
                if (AllCommands.Remove(owner.GetUniqueID(), out var removed))
                    removed.Clear();
            }
        }

        public static bool PATDBusy => _patdBusy;

        static bool _patdBusy = false;
        static readonly object _patdLock = new();
        /// <summary>
        /// Starts signalled (not busy). It is reset while PATD is busy, so awaiting it blocks until
        /// PATD ends.
        /// </summary>
        public static readonly AsyncManualResetEvent PATDLock = new(true);

        static AllRelayCommands()
        {
            BusyMessage.IsShownChanged += BusyMessage_IsShownChanged;
            BusyMessage.SoftLockScreenChanged += BusyMessage_SoftLockScreenChanged;
            PATD2RelayCommand.PATDStateChanged += PATD2RelayCommand_OnPATDStateChanged;
        }

        private static void BusyMessage_SoftLockScreenChanged(object? sender, EventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        private static void BusyMessage_IsShownChanged(object? sender, EventArgs e)
        {
            RaiseCanExecuteChanged();
        }

        private static void PATD2RelayCommand_OnPATDStateChanged(object? sender, bool state)
        {
            // The flag and the event change together under one lock, so the gate only flips on a
            // real transition. Repeating true leaves an already reset event alone.
            lock (_patdLock)
            {
                bool prev = _patdBusy;
                _patdBusy = state;
                if (prev != state)
                {
                    if (state)
                    {
                        PATDLock.Reset();
                    }
                    else
                    {
                        PATDLock.Set();
                    }
                }
            }
            RaiseCanExecuteChanged();
        }

        private static void RaiseCanExecuteChanged()
        {
            List<IRelayCommand> cpy;
            lock (Global)
            {
                // Live targets are copied out under the lock so that the UI-thread callbacks run
                // without holding Global. Dead weak references are skipped but stay in the sets.
                cpy = new(NullCommands.Count + AllCommands.Sum(x => x.Value.Count));
                foreach (var cmd in NullCommands)
                {
                    if (cmd.TryGetTarget(out var value))
                        cpy.Add(value);
                }
                foreach (var cmd in AllCommands.SelectMany(c => c.Value))
                {
                    if (cmd.TryGetTarget(out var value))
                        cpy.Add(value);
                }
            }
            AsyncTasks.RunInUINoWait(() =>
            {
                foreach (var cmd in cpy)
                {
                    cmd.CoreRaiseCanExecuteChanged();
                }
            });
        }
    }
}
