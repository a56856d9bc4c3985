/*
 * Brackets a change to the application's selected objects. The constructor snapshots
 * SelectedObjects, the caller changes that selection, and SyncAsync sends each difference to the
 * renderers, stores the result in SelectedRenderers and raises SelectionChangedAsync when anything
 * changed. SyncAsync must be awaited before Dispose, which otherwise throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D
{
    partial class D3DApp
    {
        private class SelectionManipulationRegion : IDisposable
        {
            private readonly D3DApp _target;
            private readonly HashSet<RendererBase> _before = new();
            private bool _synced;

            public SelectionManipulationRegion(D3DApp target)
            {
                _target = target;
                _before.UnionWith(target.SelectedObjects);
            }

            public void Dispose()
            {
                if (_synced) return;
                throw new ObjectDisposedException("One should sync first!", new Exception());
            }

            public async Task SyncAsync()
            {
                // Set before any awaited work, so Dispose does not throw even if a SelectAsync or
                // DeselectAsync call below fails.
                _synced = true;
                var after = _target.SelectedObjects.ToArray();
                // Keeps only renderers in exactly one of the two sets: with before {A,B} and after
                // {B,C}, A is deselected and C is selected.
                _before.SymmetricExceptWith(after);
                foreach (var r in _before)
                {
                    if (-1 == after.IndexOf(r))
                        await r.DeselectAsync();
                    else await r.SelectAsync();
                }
                _target.SelectedRenderers.Set(after);
                if (_before.Any())
                    await _target.SelectionChangedAsync.InvokeAsync(after);

                var constraint = _target.Constraints.Value;
                // Direct interaction restarts only when the active constraint is one of these
                // three modes.
                if (constraint == EConstraints.DirectInteractionRotation
                    || constraint == EConstraints.DirectInteractionScaling
                    || constraint == EConstraints.DirectInteractionTranslation)
                {
                    _target.StartDirectInteraction();
                }
            }
        }
    }
}
