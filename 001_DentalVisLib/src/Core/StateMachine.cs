/*
 * Keeps the application's record of which unique dental objects exist, which tasks currently hold
 * them for reading, writing or creation, and which global attributes are set. A task is first
 * tested with CheckConditions, then bracketed by Lock and Release. Release clears the task's
 * claims and applies its outputs, deletions, save flags, source data and granted attributes to the
 * HandleEx list. One ReaderWriterLockSlim guards the handle list, the existence set, the reader
 * counters, the write set, the attributes and the family locks, while a concurrent mirror gives
 * lock-free handle lookups. Serialize and DeserializeAsync turn the whole record into a delimited
 * string and back, and observable properties and the StateChanged event report changes outside the
 * lock.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Grammar;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dental.VisLib.Core
{
    [Singleton]
    public partial class StateMachine : Alphabet<HandleEx>
    {
        /// <summary>
        /// Lowercase attribute names that are copied onto every valid handle rather than kept only
        /// as a global flag; AddAttribute, RemoveAttribute and AddState check membership here.
        /// </summary>
        public readonly static HashSet<string> PerHandleAttributes = new HashSet<string> { "occlpos", "frommesheditor" };
        /// <summary>
        /// Global attributes starting with any of these prefixes, compared case-insensitively, are
        /// copied onto each handle that AddState creates.
        /// </summary>
        public readonly static HashSet<string> PerHandleAttributePrefixes = new HashSet<string> { "nolicense" };

        /// <summary>
        /// Separates the header from each serialized handle; it is the outermost split in
        /// DeserializeAsync.
        /// </summary>
        private const char Delimiter = '\x0001';
        /// <summary>
        /// Separates the class name, each attribute and each override entry inside the header part.
        /// </summary>
        private const char AttrDelimiter = '\x0000';
        /// <summary>
        /// Separates the attribute list from the time counter in the header, for example
        /// "StateMachine", SubDelimiter, "0" as produced by GetEmpty.
        /// </summary>
        private const char SubDelimiter = '\x0002';
        /// <summary>
        /// Prefix put on a source string set through SetSourceOfHandleNoBlock.
        /// </summary>
        public const string CustomSource = "#CUSTOM:";
        /// <summary>
        /// Marks a header entry as a class override in the form prefix, class, '=', path, rather
        /// than as a plain attribute.
        /// </summary>
        public const string Override = "#OVERRIDE:";

        /// <summary>
        /// Per-object data supplied by tasks through Release and merged by AddRuntimeInformation,
        /// kept in a store separate from the handles.
        /// </summary>
        public class RuntimeInformation
        {
            public LTSFile Source;
            public bool ExReading;

            /// <summary>
            /// Merges two records field by field, with the newer record n taking precedence and o
            /// filling in when n is null.
            /// </summary>
            public static RuntimeInformation Combine(RuntimeInformation n, RuntimeInformation o)
            {
                RuntimeInformation r = new RuntimeInformation();
                // The source comes from n when n has a non-null Source, otherwise from o,
                // otherwise it is null.
                r.Source = n?.Source ?? o?.Source;
                // ExReading is a plain bool, so whenever n is non-null its value wins even when it
                // is false; o's value is used only when n itself is null, and false when both are
                // null.
                r.ExReading = n?.ExReading ?? o?.ExReading ?? false;
                return r;
            }
        }

        /// <summary>
        /// Raised after the state changes; its payload is the snapshot that EnumerateTerms returns.
        /// </summary>
        public readonly LazyUIEvent<IReadOnlyCollection<HandleEx>> StateChanged;
        /// <summary>
        /// When true, Clean also removes handles marked DoNotSave, which it otherwise keeps.
        /// </summary>
        public bool OperationChangesCoreState = false;

        /// <summary>
        /// Logical clock, incremented once per Release and stamped on the handles a task touches;
        /// Clean resets it to 0 and DeserializeAsync restores it from the header.
        /// </summary>
        private long _time = 0;

        /// <summary>
        /// Observable existence flag per object, kept current by SetExistenceProperty.
        /// </summary>
        private readonly OnceDictionary<eDentalObject, Property<bool>> _objectExistences;
        /// <summary>
        /// Observable per-object, per-attribute flags: true or false while the object exists and
        /// null once it is gone.
        /// </summary>
        internal readonly OnceDictionary<eDentalObject, OnceDictionary<string, Property<bool?>>> ObjectAttributeExistences;
        /// <summary>
        /// Observable count for each flag value, holding the number of existing objects that carry
        /// all of that value's bits.
        /// </summary>
        private readonly OnceDictionary<eDentalObject, Property<int>> _groupExistences;
        /// <summary>
        /// Observable hash of each object's last modification time, set by ActionsOnModification.
        /// </summary>
        internal readonly OnceDictionary<eDentalObject, Property<int>> ObjectHashCodes;

        public void DebugTrace(eDentalObject o, bool exists, DispatchedParallelTask task = null) { }
        public void DebugTrace(string a, bool exists) { }

        private readonly HashSet<eDentalObject> _track = new HashSet<eDentalObject>();
        private readonly HashSet<string> _trackA = new HashSet<string>();

        /// <summary>
        /// The set of objects that currently exist, kept alongside the handles in _state for fast
        /// Contains and flag queries.
        /// </summary>
        private readonly HashSet<eDentalObject> _localState = new HashSet<eDentalObject>();
        /// <summary>
        /// Family lock names held by running tasks; a task whose FamilyLock is in this set cannot
        /// run.
        /// </summary>
        private readonly HashSet<string> _familiesState = new HashSet<string>();

        /// <summary>
        /// Guards every collection below except _nonBlocking and _infos.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Number of running tasks reading each object; an object can be written or recreated only
        /// while its count is 0.
        /// </summary>
        private readonly Dictionary<eDentalObject, int> _readState = new Dictionary<eDentalObject, int>();

        /// <summary>
        /// Every HandleEx record, looked up by linear search on Handle.
        /// </summary>
        private readonly List<HandleEx> _state = new List<HandleEx>();
        /// <summary>
        /// Objects currently claimed for read-write access or creation by a running task.
        /// </summary>
        private readonly HashSet<eDentalObject> _writeState = new HashSet<eDentalObject>();
        /// <summary>
        /// Global attributes, stored lowercase when added through AddAttribute.
        /// </summary>
        private readonly HashSet<string> _attributes = new HashSet<string>();

        /// <summary>
        /// Lock-free mirror from object to handle, updated wherever _state is, so the NoBlock
        /// methods can read it while another thread holds _lock.
        /// </summary>
        private readonly ConcurrentDictionary<eDentalObject, HandleEx> _nonBlocking = new ConcurrentDictionary<eDentalObject, HandleEx>();

        /// <summary>
        /// Change counter that TriggerStateUpdate bumps after each notified change.
        /// </summary>
        public readonly Property<int> AttributesState = new Property<int>(null);
        /// <summary>
        /// Attributes that Release grants to every object touched by a successful task; Clean
        /// clears the set.
        /// </summary>
        private readonly HashSet<string> _grantOnModification = new HashSet<string>();

        /// <summary>
        /// Runtime information per object, guarded by _infoLock. Release and Clean take _infoLock
        /// while they already hold _lock, so the lock order is _lock first, then _infoLock.
        /// </summary>
        private readonly Dictionary<eDentalObject, RuntimeInformation> _infos = new Dictionary<eDentalObject, RuntimeInformation>();
        private readonly System.Threading.ReaderWriterLockSlim _infoLock = new ReaderWriterLockSlim();

        /// <summary>
        /// The instance is created by the nested class's static constructor, so it is built on
        /// first access and only once.
        /// </summary>
        public static StateMachine Instance => Nested.SingletonInstance;

        private class Nested
        {
            internal static readonly StateMachine SingletonInstance;

            static Nested()
            {
                SingletonInstance = new StateMachine();
            }
        }

        /// <summary>
        /// Connects each observable dictionary to the factory method that computes an initial value
        /// from the current state.
        /// </summary>
        private StateMachine()
        {
            _objectExistences = new OnceDictionary<eDentalObject, Property<bool>>(GetObjectExistence);
            ObjectHashCodes = new OnceDictionary<eDentalObject, Property<int>>(GetObjectHashCode);
            ObjectAttributeExistences = new OnceDictionary<eDentalObject, OnceDictionary<string, Property<bool?>>>(GetObjectAttributeExistence);
            _groupExistences = new OnceDictionary<eDentalObject, Property<int>>(GetGroupCount);
            // StateChanged pulls its payload from EnumerateTerms, which returns a copy of the
            // handle list.
            StateChanged = new LazyUIEvent<IReadOnlyCollection<HandleEx>>(EnumerateTerms);
        }

        /// <summary>
        /// Observers of AttributesState see each change as a new value. The counter is read and
        /// written in two steps, so it is not incremented atomically.
        /// </summary>
        private void TriggerStateUpdate()
        {
            AttributesState.Set(AttributesState.Value + 1);
        }

        /// <summary>
        /// Drops all removable state under the write lock, then notifies only after the lock is
        /// released, so listeners that read the state do not run under the write lock.
        /// </summary>
        public void Reset()
        {
            _lock.EnterWriteLock();
            try
            {
                Clean();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
            StateChanged.NotifyStateChange();
            TriggerStateUpdate();
        }

        /// <summary>
        /// Callers must already hold the write lock. It removes every handle that is not Fixed and
        /// is either saveable or subject to OperationChangesCoreState, and clears attributes,
        /// family locks, granted attributes and the clock.
        /// </summary>
        private void Clean(bool disposeResources = true)
        {
            // Guards against being called without the lock, since all the collections below are
            // changed without further locking.
            if (!_lock.IsWriteLockHeld)
                throw new Exception("Lock was not acquired prior to the Clean method");
            // The flag is read once so the whole filter uses a single value.
            bool operationChangesCoreState = this.OperationChangesCoreState;
            // For example, with OperationChangesCoreState false, a DoNotSave handle survives and a
            // normal handle is removed; a Fixed handle survives in every case.
            HandleEx[] toRemove = _state.Where(h => (!h.DoNotSave || operationChangesCoreState) && !h.Fixed).ToArray();
            eDentalObject[] toDestroy = toRemove.Select(h => h.Handle).ToArray();
            if (disposeResources)
            {
                foreach (HandleEx h in toRemove)
                {
                    DestroyRuntimeInformation(h.Handle);
                    DebugTrace(h.Handle, false);
                    h.Dispose();
                }
                foreach (string a in _attributes)
                    DebugTrace(a, false);
            }
            // Granted attributes are cleared whether or not resources are disposed.
            _grantOnModification.Clear();
            foreach (HandleEx h in toRemove)
            {
                _state.Remove(h);
                _nonBlocking.TryRemove(h.Handle, out _);
            }
            // Setting each existence to false also refreshes the attribute and group-count
            // properties; this runs under the held write lock through the Internal variants.
            RemoveFromLocalState(toDestroy);
            foreach (eDentalObject d in toDestroy)
                _readState.Remove(d);
            _writeState.ExceptWith(toDestroy);

            _attributes.Clear();
            _familiesState.Clear();

            // The clock starts again at 0 after a clean.
            Interlocked.Exchange(ref _time, 0);
            Renderer.RendererFactory.RemoveMappings();
        }

        /// <summary>
        /// Marks a task's claims before it runs: read-write and created inputs go into the write
        /// set, read inputs raise their reader counts, and the family lock is recorded. Release
        /// undoes exactly these steps.
        /// </summary>
        public void Lock(DispatchedParallelTask task)
        {
            try
            {
                _lock.EnterWriteLock();
                // Created inputs are claimed like writes, so no other task can read or recreate
                // them until Release.
                _writeState.UnionWith(task.InputsRW);
                _writeState.UnionWith(task.InputsC);
                // The indexer expects a counter entry that AddState or DeserializeAsync created.
                foreach (eDentalObject e in task.InputsR)
                    _readState[e]++;
                // An empty or null FamilyLock takes no family lock.
                if(!string.IsNullOrEmpty(task.FamilyLock))
                    _familiesState.Add(task.FamilyLock); ;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Releases the task's claims and, only if the task succeeded, records its effects: new
        /// timestamps, created and deleted handles, save flags, runtime and source information, and
        /// granted attributes. StateChanged fires only when a change that listeners care about
        /// occurred.
        /// </summary>
        public void Release(DispatchedParallelTask task)
        {
            // The new time is taken before the lock, so each Release gets its own increasing stamp
            // even when several Release calls wait on the lock.
            long time = Interlocked.Increment(ref _time);
            bool sendEvent = false;
            try
            {
                _lock.EnterWriteLock();
                // These claims are cleared even for a failed task, so failure never leaves objects
                // locked.
                _writeState.ExceptWith(task.InputsRW);
                _writeState.ExceptWith(task.InputsC);
                foreach (eDentalObject e in task.InputsR)
                    _readState[e]--;
                if(!string.IsNullOrEmpty(task.FamilyLock))
                    _familiesState.Remove(task.FamilyLock);
                // A failed task returns here; the finally block still releases the lock, and
                // sendEvent stays false, so no event fires.
                if (!task.SucceededEx) return;

                // A read-write input gets a new time stamp and hash when the task uses standard
                // tracing, reports it as modified, or has no handle for it.
                foreach (eDentalObject o in task.InputsRW)
                {
                    HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                    // When h is null the hash is still updated, but SetTime is skipped because
                    // there is no handle.
                    if (task.UseStandardTracing || task.ModifiedOrCreated.Contains(o) || h == null)
                    {
                        h?.SetTime(time);
                        ActionsOnModification(o, time.GetHashCode());
                    }
                }
                // Created inputs, outputs and modified-or-created objects all pass through
                // AddState, which creates a handle only if none exists.
                HashSet<string> attrToAdd = null;
                foreach (eDentalObject o in task.InputsC.Union(task.Outputs).Union(task.ModifiedOrCreated))
                {
                    HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                    // Because && binds tighter than ||, this is true for FILE itself, or for a
                    // value not defined in the enum that has both bit 57 and bit 56 set.
                    bool isFile = !Enum.IsDefined(typeof(eDentalObject), o) &&
                        (o.HasFlag((eDentalObject)(1L << 57))) && (o.HasFlag((eDentalObject)(1L << 56))) ||
                        o == eDentalObject.FILE;
                    // Creating a new non-file handle raises the event unless the object is a
                    // DoNotSave object of this task and the task does not ask for DoNotSave
                    // updates.
                    if (h == null && !isFile)
                        if (task.TriggerDoNotSaveUpdates || !task.DoNotSaves.Contains(o))
                            sendEvent = true;
                    // AddState can return null, in which case the time stamp is skipped but the
                    // hash is still updated.
                    if (task.UseStandardTracing || task.ModifiedOrCreated.Contains(o) || h == null)
                    {
                        AddState(task, o)?.SetTime(time);
                        ActionsOnModification(o, time.GetHashCode());
                    }
                }
                // Objects in both Deletes and Deleted are removed once, because Union drops
                // duplicates.
                foreach (eDentalObject o in task.Deletes.Union(task.Deleted))
                {
                    HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                    // Deleting a handle whose lifetime is managed elsewhere does not raise the
                    // event on its own.
                    if (h != null && !h.CustomLifetimeManagement)
                        sendEvent = true;
                    RemoveState(task, o);
                    // A deleted object's hash is set to 0, the same value HashCodeImpl returns for
                    // an object with no handle.
                    ActionsOnModification(o, 0);
                }
                // DoSaves runs before DoNotSaves, so an object listed in both ends up with
                // DoNotSave set to true.
                foreach (eDentalObject o in task.DoSaves)
                {
                    HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                    if (h == null)
                        DebugTrace(o, false, task);
                    else
                    {
                        sendEvent |= task.TriggerDoNotSaveUpdates;
                        h.DoNotSave = false;
                    }
                }
                // Save-flag changes raise the event only when the task asks for DoNotSave updates.
                foreach (eDentalObject o in task.DoNotSaves)
                {
                    HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                    if (h == null)
                        DebugTrace(o, false, task);
                    else
                    {
                        sendEvent |= task.TriggerDoNotSaveUpdates;
                        h.DoNotSave = true;
                    }
                }
                // Each record is merged into the runtime store and its file path becomes the
                // handle's source; any entry here raises the event.
                foreach (Tuple<eDentalObject, RuntimeInformation> ri in task.RuntimeInformation)
                {
                    AddRuntimeInformation(ri.Item1, ri.Item2);
                    _state.FirstOrDefault(s => s.Handle == ri.Item1)?.SetSource(ri.Item2.Source?.Path);
                    sendEvent = true;
                }

                // Sources given directly as strings are stored without the CustomSource prefix.
                foreach (var si in task.SourceInformation)
                {
                    _state.FirstOrDefault(s => s.Handle == si.Item1)?.SetSource(si.Item2);
                    sendEvent = true;
                }
                // Each granted attribute is made global and copied onto every touched object that
                // has a handle; nothing happens when the task touched no objects.
                if (_grantOnModification.Count > 0)
                {
                    // Deleted objects are not in this list, so they receive no granted attributes.
                    eDentalObject[] objs = task.InputsRW.Union(task.InputsC).Union(task.Outputs).Union(task.ModifiedOrCreated).ToArray();
                    if (objs.Any())
                    {
                        foreach (string attr in _grantOnModification)
                        {
                            AddAttribute(attr);
                            foreach (eDentalObject o in objs)
                            {
                                _state.FirstOrDefault(s => s.Handle == o)?.AddAttribute(attr);
                            }
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
            if (sendEvent)
            {
                StateChanged.NotifyStateChange();
                TriggerStateUpdate();
            }
        }

        /// <summary>
        /// Runs after any change to an object: a DENTALSTRING object has its vertex selection
        /// dropped, and the object's hash property is updated if it has already been created.
        /// </summary>
        private void ActionsOnModification(eDentalObject o, int hashCode)
        {
            if (o.HasFlag(eDentalObject.DENTALSTRING))
                D3DApp.ForgetVertexSelection(o);
            // The hash is the stamp's GetHashCode, or 0 when the object is deleted.
            ObjectHashCodes.SetIfExists(o, p => p.Set(hashCode));
        }

        /// <summary>
        /// Returns the handle for o, creating and registering it when it is missing; it takes the
        /// write lock itself unless the caller already holds it. Created inputs also record
        /// dependencies on the task's surviving inputs.
        /// </summary>
        private HandleEx AddState(DispatchedParallelTask task, eDentalObject o)
        {
            HandleEx h;
            // Only objects with every ALLUNIQUE bit set can be tracked, because handles are keyed
            // by object value.
            if (!o.HasFlag(eDentalObject.ALLUNIQUE))
                throw new ArgumentException("State Machine cannot operate with non-unique objects!");
            // Release calls this with the lock held; taking the write lock again would fail, so
            // the lock is taken only when it is not already held.
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                h = _state.FirstOrDefault(s => s.Handle == o);
                if (h == null)
                {
                    DebugTrace(o, true, task);
                    // The handle is fixed when the task lists o in Fixes, and Clean never removes
                    // a fixed handle.
                    h = new HandleEx(o, task.Fixes.Contains(o));
                    _state.Add(h);

                    // Keeps the lock-free mirror in step with _state.
                    _nonBlocking.AddOrUpdate(o, h, (d, e) => h);
                    // A new handle inherits the global attributes that are per-handle, such as
                    // "occlpos" if it is set.
                    foreach (string attr in _attributes.Intersect(PerHandleAttributes))
                    {
                        h.AddAttribute(attr);
                    }
                    // It also inherits prefix-matched attributes; for example, a global attribute
                    // starting with "nolicense" in any case is copied.
                    foreach (string attr in _attributes.Where(a => PerHandleAttributePrefixes.Any(p => a.StartsWith(p, StringComparison.OrdinalIgnoreCase))))
                    {
                        h.AddAttribute(attr);
                    }
                }
                // Dependencies are recorded even when the handle already existed, but read or
                // read-write inputs that the same task deletes are skipped.
                if (task.InputsC.Contains(o))
                {
                    foreach (eDentalObject c in task.InputsR.Union(task.InputsRW).Except(task.Deletes).Except(task.Deleted))
                        h.AddDependencyOn(c);
                }
                // Also refreshes the existence, attribute and group-count properties for o.
                AddToLocalState(o);
                // A reader counter already in place is kept, so running readers are not reset to
                // 0.
                if (!_readState.ContainsKey(o))
                    _readState.Add(o, 0);
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
            return h;
        }

        /// <summary>
        /// Adds a lowercase global attribute. A per-handle attribute is also copied onto every
        /// valid handle and returns early, which skips the notification below. The notification
        /// fires only when this call took the lock, because a caller holding it notifies on its
        /// own.
        /// </summary>
        public void AddAttribute(string a)
        {
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                // Attributes are lowercased, so "OcclPos" and "occlpos" are the same attribute.
                a = a.ToLowerInvariant();
                if (_attributes.Add(a))
                {
                    DebugTrace(a, true);
                }
                // Invalid handles are skipped.
                if (PerHandleAttributes.Contains(a))
                {
                    foreach (HandleEx h in _state)
                    {
                        if (!h.Invalid)
                            h.AddAttribute(a);
                    }
                    // Returning here still runs the finally block, but it bypasses StateChanged
                    // and TriggerStateUpdate.
                    return;
                }
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
            // A caller that already held the lock, such as Release or HistoryTrick, sends the
            // notifications itself after releasing it.
            if (shouldWriteLock)
            {
                StateChanged.NotifyStateChange();
                TriggerStateUpdate();
            }
        }

        /// <summary>
        /// Removes o's handle, counters, write claim, runtime information and mirror entry, then
        /// marks it as non-existent. Removing a polyline also invalidates every existing object
        /// whose polyline is o.
        /// </summary>
        private void RemoveState(DispatchedParallelTask task, eDentalObject o)
        {
            if (!o.HasFlag(eDentalObject.ALLUNIQUE))
                throw new ArgumentException("State Machine cannot operate with non-unique objects!");
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                HandleEx h = _state.FirstOrDefault(s => s.Handle == o);
                if (h != null)
                {
                    DestroyRuntimeInformation(o);
                    DebugTrace(o, false, task);
                    _state.Remove(h);
                    _readState.Remove(o);
                    _writeState.Remove(o);
                    _nonBlocking.TryRemove(o, out _);
                    h.Dispose();
                }
                RemoveFromLocalState(o);
                // o was already removed from _localState, so the loop visits only other objects;
                // their handles are invalidated but not removed.
                if (o.HasFlag(eDentalObject.Polyline))
                {
                    foreach (eDentalObject subO in _localState)
                    {
                        if (subO.GetPolylineOf() == o)
                            _state.FirstOrDefault(s => s.Handle == subO)?.Invalidate();
                    }
                }
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The mirror of AddAttribute: it lowercases, removes the attribute globally, strips a
        /// per-handle attribute from every valid handle, and notifies only when this call took the
        /// lock and the attribute is not per-handle.
        /// </summary>
        public void RemoveAttribute(string a)
        {
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                a = a.ToLowerInvariant();
                if (_attributes.Remove(a))
                {
                    DebugTrace(a, false);
                }
                // As in AddAttribute, this early return skips the notification.
                if (PerHandleAttributes.Contains(a))
                {
                    foreach (HandleEx h in _state)
                    {
                        if (!h.Invalid)
                            h.RemoveAttribute(a);
                    }
                    return;
                }
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
            // Listeners are notified only after the lock has been released.
            if (shouldWriteLock)
            {
                StateChanged.NotifyStateChange();
                TriggerStateUpdate();
            }
        }

        /// <summary>
        /// Decides under the read lock whether a task may start now. Read inputs must exist and not
        /// be written; read-write inputs must exist, not be written, and have no readers; created
        /// inputs must not be written or read; and the family lock must be free.
        /// </summary>
        public void CheckConditions(DispatchedParallelTask task, out bool canRunTask, HashSet<eDentalObject> missing)
        {
            try
            {
                _lock.EnterReadLock();
                // Evaluation short-circuits per object, so the _readState indexer for a read-write
                // input is reached only after _localState contains that object. For example, an RW
                // input with one active reader makes canRunTask false.
                canRunTask = (
                    (!task.InputsR.Any() || task.InputsR.All(condition => _localState.Contains(condition) && !_writeState.Contains(condition))) &&
                    (!task.InputsRW.Any() || task.InputsRW.All(condition => _localState.Contains(condition) && !_writeState.Contains(condition) && _readState[condition] == 0))
                    && (!task.InputsC.Any() || task.InputsC.All(condition => !_writeState.Contains(condition) && (!_readState.ContainsKey(condition) || _readState[condition] == 0)))
                    && (!string.IsNullOrEmpty(task.FamilyLock) ? !_familiesState.Contains(task.FamilyLock) : true)
                    );
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The name is lowercased before lookup, so the test ignores case.
        /// </summary>
        public bool TestAttribute(string a)
        {
            bool shouldReadSafe = !_lock.IsReadLockHeld;
            try
            {
                if (shouldReadSafe)
                    _lock.EnterReadLock();
                return _attributes.Contains(a.ToLowerInvariant());
            }
            finally
            {
                if (shouldReadSafe)
                    _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null for non-unique objects or unknown objects, and takes the read lock only
        /// when no lock is already held.
        /// </summary>
        public HandleEx GetHandleExOf(eDentalObject o)
        {
            if (!o.HasFlag(eDentalObject.ALLUNIQUE)) return null;
            // The write lock already blocks other writers, so the read lock is skipped when either
            // lock is held.
            bool shouldReadSafe = !_lock.IsReadLockHeld && !_lock.IsWriteLockHeld;
            try
            {
                if (shouldReadSafe)
                    _lock.EnterReadLock();
                return _state.FirstOrDefault(s => s.Handle == o);
            }
            finally
            {
                if (shouldReadSafe)
                    _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reads only the concurrent mirror and never waits on _lock, so the result can lag behind
        /// a Release that is still in progress.
        /// </summary>
        public HandleEx GetHandleExOfNoBlock(eDentalObject o)
        {
            if (!o.HasFlag(eDentalObject.ALLUNIQUE)) return null;
            if (_nonBlocking.TryGetValue(o, out HandleEx h))
                return h;
            return null;
        }

        /// <summary>
        /// Sets a prefixed source on a handle found in the mirror without taking _lock, and raises
        /// StateChanged; nothing happens if the handle is not found.
        /// </summary>
        public void SetSourceOfHandleNoBlock(eDentalObject o, string source)
        {
            if (!o.HasFlag(eDentalObject.ALLUNIQUE)) return;
            if (_nonBlocking.TryGetValue(o, out HandleEx h))
            {
                // For example, the source "x" is stored as "#CUSTOM:x".
                h.SetSource(CustomSource + source);
                StateChanged.NotifyStateChange();
            }
        }

        /// <summary>
        /// The header for a state with no attributes and time 0, in the same format that Serialize
        /// writes.
        /// </summary>
        public string GetEmpty()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(nameof(StateMachine)).Append(SubDelimiter).Append(0);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the header from the class name, the attributes, the class overrides and the time,
        /// followed by each persistable handle after its own Delimiter.
        /// </summary>
        public string Serialize()
        {
            // The overrides are fetched before the read lock is taken.
            List<KeyValuePair<string, string>> overrides = ClassOverrides.Instance.GetOverrides();
            StringBuilder sb = new StringBuilder();
            try
            {
                _lock.EnterReadLock();
                //Serialize Attributes
                sb.Append(nameof(StateMachine));
                // Each attribute is written as AttrDelimiter followed by the name, for example
                // "StateMachine", AttrDelimiter, "occlpos".
                foreach (string a in this._attributes)
                {
                    sb.Append(AttrDelimiter).Append(a);
                    DebugTrace(a, true);
                }
                // Overrides share the attribute list and are told apart by the "#OVERRIDE:" prefix
                // when they are read back.
                foreach (var overrideInfo in overrides)
                {
                    (string @class, string path) = overrideInfo;
                    sb.Append(AttrDelimiter).Append(Override).Append(@class).Append('=').Append(path);
                }
                sb.Append(SubDelimiter).Append(Interlocked.Read(ref _time));
                //Serialize Handles
                foreach (HandleEx h in _state)
                {
                    // Handles with custom lifetime management and invalid handles are not written.
                    if (!h.CustomLifetimeManagement && !h.Invalid)
                    {
                        sb.Append(Delimiter);
                        DebugTrace(h.Handle, true);
                        sb.Append(h.Serialize());
                    }
                }
            }
            finally { _lock.ExitReadLock(); }
            return sb.ToSafeString();
        }

        /// <summary>
        /// Replaces the current state with a serialized one after all dispatched tasks have
        /// finished. Empty content either rebuilds state from the ANGLE group (allowHistoryTrick
        /// true) or changes nothing and returns false. Overrides are applied last, after the
        /// notifications.
        /// </summary>
        public async Task<bool> DeserializeAsync(string content, bool allowHistoryTrick = false, bool postponeCheck = false)
        {
            // Waiting first means no running task still holds claims in the collections that Clean
            // is about to change.
            await ParallelAsyncTaskDispatcher.Instance.WaitUntilCompletedAsync();
            ClassOverrides.Instance.ClearOverrides();
            List<KeyValuePair<string, string>> overrides = new List<KeyValuePair<string, string>>();
            // Existing overrides are already cleared at this point, even when the content is
            // empty.
            if (string.IsNullOrEmpty(content))
            {
                if (allowHistoryTrick) HistoryTrick();
                return allowHistoryTrick;
            }
            string[] serialized = content.Split(new char[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries);
            string attr = serialized[0];
            long time = 0;
            // Splitting the header on SubDelimiter gives ["StateMachine\0occlpos", "5"], so time
            // becomes 5. Without a time part, the whole header is kept and time stays 0.
            if (!string.IsNullOrEmpty(attr))
            {
                string[] ss = attr.Split(new char[] { SubDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length > 1)
                {
                    attr = ss[0];
                    long? ltime = ss[1].AsLong();
                    if (ltime != null)
                        time = ltime.Value;
                }
            }
            // Clean requires the write lock, and it is held through the whole rebuild.
            _lock.EnterWriteLock();
            try
            {
                // State that survives Clean, such as fixed handles, remains alongside the loaded
                // handles.
                Clean();
                Interlocked.Exchange(ref _time, time);
                if (!string.IsNullOrEmpty(attr))
                {
                    string[] attrs = attr.Split(new[] { AttrDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                    // Index 0 is the class name "StateMachine", so parsing starts at 1.
                    for (int a = 1; a < attrs.Length; ++a)
                    {
                        string actualAttr = attrs[a];
                        // For example, "#OVERRIDE:A=b" becomes the pair (A, b); an entry without
                        // exactly one non-empty part on each side of '=' is ignored.
                        if (actualAttr.StartsWith(Override, StringComparison.OrdinalIgnoreCase))
                        {
                            actualAttr = actualAttr.Replace(Override, string.Empty, StringComparison.OrdinalIgnoreCase);
                            string[] split = actualAttr.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                            if (split.Length == 2)
                                overrides.Add(new KeyValuePair<string, string>(split[0], split[1]));
                        }
                        else
                        {
                            DebugTrace(actualAttr, true);
                            _attributes.Add(actualAttr);
                        }
                    }
                }
                // Entries from index 1 on are serialized handles.
                if (serialized != null)
                {
                    for (int s = 1; s < serialized.Length; ++s)
                    {
                        // A loaded handle whose object already has a custom-lifetime handle is
                        // discarded, and the existing one is kept.
                        HandleEx h = new HandleEx(serialized[s]);
                        // Custom-lifetime handles are never written by Serialize, so this match
                        // only finds handles still held in memory.
                        if (_state.Any(x => x.Handle == h.Handle && x.CustomLifetimeManagement))
                            h.Dispose();
                        else
                        {
                            DebugTrace(h.Handle, true);
                            _state.Add(h);
                            AddToLocalState(h.Handle);
                            _readState.Add(h.Handle, 0);
                            _nonBlocking.AddOrUpdate(h.Handle, h, (d, e) => h);
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            StateChanged.NotifyStateChange();
            TriggerStateUpdate();

            // Overrides are applied after the lock is released and after the notifications.
            foreach (KeyValuePair<string, string> @override in overrides)
            {
                (string @class, string path) = @override;
                ClassOverrides.Instance.AddOverride(@class, path);
            }
            return true;
        }
        /// <summary>
        /// Returns true when any tracked non-custom-lifetime object has a count of 0 in the native
        /// 3D API, and logs the names of those objects; false means all tracked objects were found.
        /// </summary>
        public bool CheckForSynchronicity()
        {
            List<eDentalObject> missing = new List<eDentalObject>();
            try
            {
                _lock.EnterReadLock();
                foreach (HandleEx term in _state)
                {
                    if (!term.CustomLifetimeManagement)
                    {
                        eDentalObject o = term.Handle;
                        // The object value is passed to the native API as its unsigned 64-bit
                        // form.
                        if (Core3D_WinRT.API.getCount((ulong)o) == 0u)
                            missing.Add(o);
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }
            if (missing.Any())
                RunningLog.Instance.WriteLine("{0} *** Sync check reports the following objects missing: {1}", 
                    nameof(StateMachine), 
                    missing.Aggregate(string.Empty, (s, o) => s + ", " + o.FriendlyNameOf()));
            // A true result means the two are out of sync, not that they are in sync.
            return missing.Any();
        }

        /// <summary>
        /// Public callers always take the read lock. The Internal variants below detect a lock
        /// already held, because they run inside property factories that may be called while
        /// Release or Clean holds the write lock.
        /// </summary>
        public bool Exists(eDentalObject o)
        {
            return ExistsImpl(o, false);
        }

        private bool InternalExists(eDentalObject o)
        {
            return ExistsImpl(o, _lock.IsReadLockHeld || _lock.IsWriteLockHeld || _lock.IsUpgradeableReadLockHeld);
        }

        /// <summary>
        /// Checks only _localState; the handle list is not consulted.
        /// </summary>
        private bool ExistsImpl(eDentalObject o, bool hasLock)
        {
            if (!hasLock) _lock.EnterReadLock();
            try
            {
                return _localState.Contains(o);
            }
            finally
            {
                if (!hasLock)
                    _lock.ExitReadLock();
            }
        }

        public int HashCode(eDentalObject o)
        {
            return HashCodeImpl(o, false);
        }

        private int InternalHashCode(eDentalObject o)
        {
            return HashCodeImpl(o, _lock.IsReadLockHeld || _lock.IsWriteLockHeld || _lock.IsUpgradeableReadLockHeld);
        }

        /// <summary>
        /// Returns the hash of the handle's time stamp, or 0 when there is no handle, which matches
        /// the values ActionsOnModification sets.
        /// </summary>
        private int HashCodeImpl(eDentalObject o, bool hasLock)
        {
            if (!hasLock) _lock.EnterReadLock();
            try
            {
                var h = _state.FirstOrDefault(s => s.Handle == o);
                return h == null ? 0 : h.Time.GetHashCode();
            }
            finally
            {
                if (!hasLock)
                    _lock.ExitReadLock();
            }
        }

        private HandleEx InternalGet(eDentalObject o)
        {
            return GetImpl(o, _lock.IsReadLockHeld || _lock.IsWriteLockHeld || _lock.IsUpgradeableReadLockHeld);
        }

        /// <summary>
        /// The null object maps to HandleEx.Null. For any other object, First throws when no handle
        /// matches, so this expects the object to exist.
        /// </summary>
        private HandleEx GetImpl(eDentalObject o, bool hasLock)
        {
            if (o.IsNull())
                return HandleEx.Null;
            if (!hasLock) _lock.EnterReadLock();
            try
            {
                // Callers that need a missing object to give null must check existence first.
                return _state.First(a => a.Handle == o);
            }
            finally
            {
                if (!hasLock)
                    _lock.ExitReadLock();
            }
        }

        private int InternalCount(eDentalObject o)
        {
            return CountImpl(o, _lock.IsReadLockHeld || _lock.IsWriteLockHeld || _lock.IsUpgradeableReadLockHeld);
        }

        /// <summary>
        /// Counts existing objects that contain every bit of o, following the HasFlag rule (value
        /// &amp; o) == o.
        /// </summary>
        private int CountImpl(eDentalObject o, bool hasLock)
        {
            if (!hasLock) _lock.EnterReadLock();
            try
            {
                // A group value with several bits set counts only objects that have all of those
                // bits.
                return _localState.Count(a => a.HasFlag(o));
            }
            finally
            {
                if (!hasLock)
                    _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a snapshot array, so the result stays stable after the lock is released.
        /// </summary>
        public eDentalObject[] HasFlagOf(eDentalObject flag)
        {
            try
            {
                _lock.EnterReadLock();
                return _localState.Where(o => o.HasFlag(flag)).ToArray();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Writes every handle name to the log, sorted by object value, under the read lock.
        /// </summary>
        public void EnumObjects()
        {
            try
            {
                _lock.EnterReadLock();
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} enumeration ({1} objects):\r\n", nameof(StateMachine), _state.Count);
                foreach (HandleEx o in _state.OrderBy(o => o.Handle).ToArray())
                    sb.AppendFormat("{0}, ", o.Handle.FriendlyNameOf());
                RunningLog.Instance.WriteLine("{0}", sb.ToSafeString());
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a copy of the handle list, so callers can enumerate it without the lock.
        /// </summary>
        public override IReadOnlyCollection<HandleEx> EnumerateTerms()
        {
            try
            {
                _lock.EnterReadLock();
                return _state.ToArray();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public override HandleEx NullT => HandleEx.Null;

        /// <summary>
        /// The attribute is stored lowercase; it takes effect from the next successful Release and
        /// lasts until removed or until Clean.
        /// </summary>
        public void AddGrantOnModification(string attr)
        {
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                _grantOnModification.Add(attr.ToLowerInvariant());
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
        }

        public void RemoveGrantOnModification(string attr)
        {
            bool shouldWriteLock = !_lock.IsWriteLockHeld;
            try
            {
                if (shouldWriteLock)
                    _lock.EnterWriteLock();
                _grantOnModification.Remove(attr.ToLowerInvariant());
            }
            finally
            {
                if (shouldWriteLock)
                    _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The returned property belongs to the object and is updated in place when the object is
        /// added or removed.
        /// </summary>
        public Property<bool> GetExistenceProperty(eDentalObject o)
        {
            return _objectExistences.Get(o);
        }

        public Property<bool?> GetExistenceProperty(eDentalObject o, string a)
        {
            // The attribute key is lowercased by the inner dictionary, so lookups ignore case.
            return ObjectAttributeExistences.Get(o).Get(a);
        }

        /// <summary>
        /// The property starts from the current existence, read through the lock-aware variant.
        /// </summary>
        private Property<bool> GetObjectExistence(eDentalObject o)
        {
            return new Property<bool>(new PropertyCA<bool>(null, InternalExists(o)));
        }

        private Property<int> GetGroupCount(eDentalObject o)
        {
            return new Property<int>(new PropertyCA<int>(null, InternalCount(o)));
        }

        /// <summary>
        /// Builds the per-attribute dictionary for one object. Each property starts from the
        /// handle's TestAttribute, and the lowercasing lambda matches how attribute names are
        /// stored.
        /// </summary>
        private OnceDictionary<string, Property<bool?>> GetObjectAttributeExistence(eDentalObject o)
        {
            return new OnceDictionary<string, Property<bool?>>(
                a => new Property<bool?>(new PropertyCA<bool?>(null, InternalGet(o)?.TestAttribute(a))), 
                null, 
                null, 
                k => k?.ToLowerInvariant());
        }

        /// <summary>
        /// Updates the properties for o after it is added or removed. When it exists, every
        /// attribute property is re-read from its handle; when it is gone, they become null. Every
        /// group count is then recomputed.
        /// </summary>
        private void SetExistenceProperty(eDentalObject o, bool state)
        {
            _objectExistences.SetIfExists(o, p => p.Set(state));
            // If the object exists but its handle is not yet in _state, the attribute flags are
            // set to null, as if the object were gone.
            HandleEx h = state ? _state.FirstOrDefault(a => a.Handle == o) : null;
            if (h != null)
                ObjectAttributeExistences.SetIfExists(o, d => d.SetAll((k, p) => p.Set(h.TestAttribute(k))));
            else
                ObjectAttributeExistences.SetIfExists(o, d => d.SetAll((k, p) => p.Set(null)));
            // All groups are recomputed, because adding or removing one object can change the
            // count of any group whose bits it carries.
            _groupExistences.SetAll((g, p) => p.Set(InternalCount(g)));
        }

        public Property<int> GetCountProperty(eDentalObject o)
        {
            return _groupExistences.Get(o);
        }

        public Property<int> GetHashCodeProperty(eDentalObject o)
        {
            return ObjectHashCodes.Get(o);
        }

        private Property<int> GetObjectHashCode(eDentalObject o)
        {
            return new Property<int>(new PropertyCA<int>(null, InternalHashCode(o)));
        }

        /// <summary>
        /// This and the overloads below are always paired with a property update, so existence
        /// observers stay consistent with _localState.
        /// </summary>
        private void AddToLocalState(eDentalObject o)
        {
            _localState.Add(o);
            SetExistenceProperty(o, true);
        }

        private void RemoveFromLocalState(eDentalObject o)
        {
            _localState.Remove(o);
            SetExistenceProperty(o, false);
        }

        /// <summary>
        /// Removes the objects in one pass, then reports each one as no longer existing.
        /// </summary>
        private void RemoveFromLocalState(IList<eDentalObject> os)
        {
            _localState.ExceptWith(os);
            foreach (eDentalObject o in os)
            {
                SetExistenceProperty(o, false);
            }
        }

        //this method is executed on simulated objects from old files that don't use the current State.cs
        private void HistoryTrick(bool disposeResources = true)
        {
            _lock.EnterWriteLock();
            try
            {
                Clean(disposeResources);//have to, otherwise the next code would be removed in Clean()
                // After Clean, every object in the native ANGLE group gets a new, non-fixed handle
                // marked with "occlpos"; an empty or null group leaves no handles.
                eDentalObject[] angles = Core3D_WinRT.API.getGroup((ulong)eDentalObject.ANGLE)?.Select(e => e.Cast()).ToArray() ?? new eDentalObject[0];
                //simulate occlusal line change to force selection
                AddAttribute("occlpos");
                // The write lock is held, so AddAttribute above neither takes the lock nor
                // notifies; the notifications run after the lock is released.
                foreach (var o in angles)
                {
                    DebugTrace(o, true);
                    HandleEx h = new HandleEx(o, false);
                    _state.Add(h);
                    AddToLocalState(o);
                    // A surviving non-zero reader count is only logged, and then it is reset to 0.
                    if (_readState.ContainsKey(o) && _readState[o] != 0)
                        RunningLog.Instance.WriteLine("Error in restoring the history state.");
                    _readState.AddOrReplace(o, 0);
                    _nonBlocking.AddOrUpdate(o, h, (d, e) => h);
                    h.AddAttribute("occlpos");
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            StateChanged.NotifyStateChange();
            TriggerStateUpdate();
        }


        /// <summary>
        /// Merges into an existing record so that fields the new record leaves null keep their old
        /// values.
        /// </summary>
        private void AddRuntimeInformation(eDentalObject o, RuntimeInformation ri)
        {
            try
            {
                _infoLock.EnterWriteLock();
                // Runs under _infoLock alone, so it needs no _lock of its own, although Release
                // calls it while holding _lock.
                if (_infos.ContainsKey(o))
                    _infos[o] = RuntimeInformation.Combine(ri, _infos[o]);
                else
                    _infos[o] = ri;
            }
            finally
            {
                _infoLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removing an object that has no record does nothing.
        /// </summary>
        private void DestroyRuntimeInformation(eDentalObject o)
        {
            try
            {
                _infoLock.EnterWriteLock();
                _infos.Remove(o);
            }
            finally
            {
                _infoLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the stored record, or a new empty record that is not stored.
        /// </summary>
        public RuntimeInformation GetRuntimeInformationOf(eDentalObject o)
        {
            try
            {
                _infoLock.EnterReadLock();
                // The returned record is the same instance held in the store.
                return _infos.ContainsKey(o) ? _infos[o] : new RuntimeInformation();
            }
            finally
            {
                _infoLock.ExitReadLock();
            }
        }
    }
}
