using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// Undo and redo of object transformations in the 3D view. While an interaction runs, each
    /// renderer reports its world matrix from before the change (AddLocalTransformation); the end
    /// of the interaction (AddGlobalTransformation) makes one undo step of the reported changes.
    /// Undoing a step puts the old matrices back and keeps the replaced ones for redo.
    /// </summary>
    public class D3DAppUndoRedoProvider
    {
        private sealed class Step
        {
            public readonly List<(RendererBase Renderer, Matrix4x4 World)> Changes = new();
            public DateTime TimestampUTC = DateTime.UtcNow;
        }

        private readonly object _lock = new();
        private readonly Dictionary<RendererBase, Matrix4x4> _pending = new();
        private readonly List<Step> _undo = new();
        private readonly List<Step> _redo = new();

        public static D3DAppUndoRedoProvider Instance { get; } = new();

        private D3DAppUndoRedoProvider()
        {
            Track = new Property<bool>(new PropertyCA<bool>(null, true));
            NoHistoryEvents = new Property<bool>(new PropertyCA<bool>(null, false));
            CanUndo = new Property<bool>();
            CanRedo = new Property<bool>();
            UndoCaption = new Property<string>(new PropertyCA<string>(null, string.Empty));
            RedoCaption = new Property<string>(new PropertyCA<string>(null, string.Empty));
        }

        /// <summary>
        /// Whether transformations are tracked for undo at all.
        /// </summary>
        public Property<bool> Track { get; }

        /// <summary>
        /// While set, changes are not taken into the history.
        /// </summary>
        public Property<bool> NoHistoryEvents { get; }

        public Property<bool> CanUndo { get; }
        public Property<bool> CanRedo { get; }
        public Property<string> UndoCaption { get; }
        public Property<string> RedoCaption { get; }

        public bool IsHistoryAware => true;

        private bool Recording => Track.Value && !NoHistoryEvents.Value;

        /// <summary>
        /// Records the world matrix a renderer had before a change; null reports the renderer
        /// unchanged. The first report of a renderer within one interaction counts. Returns whether
        /// the change was taken.
        /// </summary>
        public bool AddLocalTransformation(RendererBase renderer, LocalTransformation? transformation)
        {
            if (renderer == null || transformation == null || !Recording)
                return false;
            lock (_lock)
            {
                return _pending.TryAdd(renderer, transformation.Value.World);
            }
        }

        /// <summary>
        /// Ends an interaction on the given renderers: their recorded changes become one undo step
        /// and the redo history is dropped.
        /// </summary>
        public void AddGlobalTransformation(IEnumerable<RendererBase> renderers)
        {
            lock (_lock)
            {
                var step = new Step();
                foreach (var r in renderers ?? Enumerable.Empty<RendererBase>())
                {
                    if (_pending.Remove(r, out var world) && world != r.WorldM)
                        step.Changes.Add((r, world));
                }
                if (step.Changes.Count == 0 || !Recording)
                    return;
                _undo.Add(step);
                _redo.Clear();
            }
            UpdateState();
        }

        /// <summary>
        /// Puts back the matrices of the last step; returns the renderers changed.
        /// </summary>
        public Task<RendererBase[]> UndoImplAsync() => Task.FromResult(Move(_undo, _redo));

        /// <summary>
        /// Applies again the last undone step; returns the renderers changed.
        /// </summary>
        public Task<RendererBase[]> RedoImplAsync() => Task.FromResult(Move(_redo, _undo));

        private RendererBase[] Move(List<Step> from, List<Step> to)
        {
            Step step;
            lock (_lock)
            {
                if (from.Count == 0)
                    return Array.Empty<RendererBase>();
                step = from[^1];
                from.RemoveAt(from.Count - 1);
                var back = new Step { TimestampUTC = step.TimestampUTC };
                foreach (var (r, world) in step.Changes)
                {
                    back.Changes.Add((r, r.WorldM));
                    r.WorldM = world;
                }
                to.Add(back);
            }
            UpdateState();
            return step.Changes.Select(c => c.Renderer).Distinct().ToArray();
        }

        public void CleanHistory()
        {
            lock (_lock)
            {
                _pending.Clear();
                _undo.Clear();
                _redo.Clear();
            }
            UpdateState();
        }

        public void CleanRedo()
        {
            lock (_lock)
            {
                _redo.Clear();
            }
            UpdateState();
        }

        /// <summary>
        /// Joins the undo steps taken within the time window (UTC) into one step, so they are
        /// undone together.
        /// </summary>
        public void BalanceByTimeUTC(DateTime start, DateTime end)
        {
            lock (_lock)
            {
                var inWindow = _undo.Where(s => s.TimestampUTC >= start && s.TimestampUTC <= end).ToList();
                if (inWindow.Count < 2)
                    return;
                var joined = new Step { TimestampUTC = inWindow[^1].TimestampUTC };
                // Undo walks the changes in order, so the oldest matrix of a renderer is applied last.
                foreach (var s in Enumerable.Reverse(inWindow))
                    joined.Changes.AddRange(s.Changes);
                var index = _undo.IndexOf(inWindow[0]);
                _undo.RemoveAll(inWindow.Contains);
                _undo.Insert(index, joined);
            }
            UpdateState();
        }

        public DateTime UndoTimestampUTC()
        {
            lock (_lock)
            {
                return _undo.Count == 0 ? DateTime.MinValue : _undo[^1].TimestampUTC;
            }
        }

        public DateTime RedoTimestampUTC()
        {
            lock (_lock)
            {
                return _redo.Count == 0 ? DateTime.MinValue : _redo[^1].TimestampUTC;
            }
        }

        /// <summary>
        /// Whether a step was taken after the given time (UTC), e.g. after the last save.
        /// </summary>
        public bool HasUnsavedHistory(DateTime stampUtc) => UndoTimestampUTC() > stampUtc;

        /// <summary>
        /// Forgets every change of a renderer that goes away; steps left empty are dropped.
        /// </summary>
        public void DeleteInformationOf(RendererBase renderer)
        {
            lock (_lock)
            {
                _pending.Remove(renderer);
                foreach (var s in _undo.Concat(_redo))
                    s.Changes.RemoveAll(c => c.Renderer == renderer);
                _undo.RemoveAll(s => s.Changes.Count == 0);
                _redo.RemoveAll(s => s.Changes.Count == 0);
            }
            UpdateState();
        }

        private void UpdateState()
        {
            bool canUndo, canRedo;
            lock (_lock)
            {
                canUndo = _undo.Count > 0;
                canRedo = _redo.Count > 0;
            }
            CanUndo.Set(canUndo);
            CanRedo.Set(canRedo);
        }
    }
}
