/*
 * Two owner-bound collections of renderers that keep the owning D3DApp in step with their
 * contents. Each add or removal that changes a collection calls RequestUpdate on the owner and
 * raises the lazy Updated event, built from a snapshot of the contents. RenderDictionary skips
 * that event for renderers whose dental object is marked DoNotSave. Items also drop out on their
 * own: RenderSet listens to OnDisposingAsync and RenderDictionary to DeletedAsync, and removal
 * disposes the item.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.MVVM.LazyEvents;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D
{
    partial class D3DApp
    {
        public class RenderSet<T> where T : class, Dental.Utils.Core.IAsyncDisposable
        {
            private readonly D3DApp _owner;
            private readonly HashSet<T> _set = new();
            private readonly object _lock = new();

            public readonly LazyUIEvent<T[]> Updated;

            public RenderSet(D3DApp owner)
            {
                _owner = owner;
                Updated = new(ToArray);
            }

            public void Add(T r)
            {
                if (r is null) return;
                bool added;
                // Only a first insertion subscribes and notifies; adding the same item again
                // changes nothing, so the handler is never attached twice.
                lock (_lock) added = _set.Add(r);
                if (added)
                {
                    r.OnDisposingAsync.Add(RendererVDeletedAsync);
                    _owner.RequestUpdate();
                    Updated.NotifyStateChange();
                }
            }

            private async Task RendererVDeletedAsync(object r)
            {
                await RemoveAsync(r as T);
            }

            public async Task RemoveAsync(T r)
            {
                if (r is null) return;
                bool removed;
                lock (_lock) removed = _set.Remove(r);
                if (removed)
                {
                    // Detached before DisposeAsync, so the item's own disposing event does not
                    // call back into this set during disposal.
                    r.OnDisposingAsync.Remove(RendererVDeletedAsync);
                    await r.DisposeAsync();
                    _owner.RequestUpdate();
                    Updated.NotifyStateChange();
                }
            }

            public T[] ToArray() { lock (_lock) return _set.ToArray(); }
        }

        public class RenderDictionary<T>
        {
            private readonly D3DApp _owner;
            private readonly ConcurrentDictionary<T, RendererBase> _dict = new();

            public readonly LazyUIEvent<IReadOnlyCollection<RendererBase>> Updated;

            public RenderDictionary(D3DApp owner)
            {
                _owner = owner;
                Updated = new(GetValues);
            }

            public void Add(T k, RendererBase r)
            {
                if (r == null) return;
                RendererBase? oldValue = null;
                // oldValue stays null for a new key and receives the replaced renderer otherwise.
                // Re-adding the same renderer under the same key returns early, with no second
                // subscription or notification.
                _dict.AddOrUpdate(k, r, (key, oldVal) => { oldValue = oldVal; return r; });
                if (oldValue == r) return;
                r.DeletedAsync.Add(OnRendererRemovedAsync);
                _owner.RequestUpdate();
                // The owner is redrawn regardless, but Updated is not raised for DoNotSave
                // renderers.
                if (DoNotSaveRenderer(r)) return;
                Updated.NotifyStateChange();
            }

            private async Task OnRendererRemovedAsync(RendererBase r)
            {
                if (r is null) return;
                // One renderer may be stored under several keys, so every key pointing to it is
                // removed.
                foreach (var c in (from item in _dict
                                   where item.Value == r
                                   select item.Key).ToArray())
                    _dict.TryRemove(c, out _);
                r.DeletedAsync.Remove(OnRendererRemovedAsync);
                await r.DisposeAsync();
                _owner.RequestUpdate();
                if (DoNotSaveRenderer(r)) return;
                Updated.NotifyStateChange();
            }

            public async Task RemoveAsync(T k)
            {
                // An unknown key or a null value does nothing; otherwise the renderer is removed
                // from all its keys and disposed.
                if (!_dict.TryRemove(k, out var r) || r is null) return;
                foreach (var c in (from item in _dict
                                   where item.Value == r
                                   select item.Key).ToArray())
                    _dict.TryRemove(c, out _);
                r.DeletedAsync.Remove(OnRendererRemovedAsync);
                await r.DisposeAsync();
                _owner.RequestUpdate();
                if (DoNotSaveRenderer(r)) return;
                Updated.NotifyStateChange();
            }

            /// <summary>
            /// Both return immutable snapshots, so later changes to the dictionary do not appear in
            /// a returned collection.
            /// </summary>
            public IReadOnlyCollection<T> GetKeys() => _dict.Keys.ToImmutableList();

            public IReadOnlyCollection<RendererBase> GetValues() => _dict.Values.ToImmutableList();

            public KeyValuePair<T, RendererBase>[] ToArray() => _dict.ToArray();

            public T1? GetRenderer<T1>(T k) where T1 : class, IRendererBase
            {
                // Returns null both when the key is missing and when the stored renderer is not a
                // T1.
                if (!_dict.TryGetValue(k, out var r)) return null;
                return r as T1;
            }

            private static bool DoNotSaveRenderer(RendererBase r)
            {
                var dentalObj = r.CurrentDentalObject;
                // A renderer with no dental object counts as savable.
                return !dentalObj.IsNull() && DoNotSave(dentalObj);
            }
        }
    }
}
