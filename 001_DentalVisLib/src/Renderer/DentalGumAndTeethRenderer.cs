using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.TestAutomation;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;
using Windows.Foundation;

namespace Dental.VisLib.Renderer
{
    /// <summary>
    /// This renderer encapsulates a dental gum and tooth renderer that allows
    /// for free forming edits via mouse interactions.
    /// Use this renderer instead of the normal gum and teeth renderers.
    /// </summary>
    /// <remarks>
    /// This renderer can freeform multiple teeth simultaneously. 
    /// Because free forming can split chunks of the mesh into multiple submeshes,
    /// you cannot exhibit your free formed surgery as is - you'll have to combine
    /// it first with its chunk peers, or simply use undo/redo history instead.
    /// </remarks>
    public class DentalGumAndTeethRenderer : DentalMeshRenderer, IFreeFormingRender
    {
        /// <summary>
        /// neighboring vertices have UVs that are this absolute distance away.
        /// Used to avoid over-tessellating small curves, where mouse coordinates
        /// move the brush across the mesh individually, yielding all sorts of
        /// jaggies in the resulting surface.
        /// </summary>
        const float MaxDistMorphing = 0.1f;

        /// <summary>
        /// smoothing should allow less uneven sampling
        /// </summary>
        const float MaxDistSmoothing = 0.5f;

        /// <summary>
        /// Maximum allowed subdivision
        /// </summary>
        const int MaxSubdivisions = 500;

        /// <summary>
        /// HitTests seem to be most accurate with 20 points per sent batch (21 also ok).
        /// Caveat: it's imperative for optimal hittests that the number of points matches
        /// the available number of resources in the GPU pipeline in order to balance by
        /// round-tripping times. 25 points worked fast on 217th gen i7 with integrated
        /// Intel graphics. It worked a little heavier with 30 or more however. It gets 
        /// frozen with 40.
        /// </summary>
        const int NumPointsBatchedInEdits = 20;

        /// <summary>
        /// Min. interaction time to start one callback
        /// </summary>
        const int TimerInterval = 100; // in ms.

        /// <summary>
        /// Morphing freeform edits are finalized in this interval
        /// </summary>
        const long MergeEventsDelayInMs = 20L;

        /// <summary>
        /// Morphing freeform edits are dispatched for execution this interval
        /// </summary>
        const long MinDelayInMs = 50L;

        /// <summary>
        /// Because brush strengths are more steep than smoothing and flatten, we need to scale them by a nice factor
        /// </summary>
        const float BrushToolStrengthScale = 0.03f;

        /// <summary>
        /// Maximum number of pending hit tests.
        /// </summary>
        const int MaxPendingQueue = 50;

        /// <summary>
        /// Interpolate between mouse angular distances between two distinct interaction points subdividing them by this amount
        /// </summary>
        const float MaxConnectingDist = 60.0f;

        /// <summary>
        /// Fires when a freeformed gum has been edited.
        /// Returns all information about the current FreeForming editing with messaging architecture in mind.
        /// </summary>
        public static readonly AsyncEventHandler<FreeFormingMessage> FinishedEditingMeshAsync = new AsyncEventHandler<FreeFormingMessage>();

        /// <summary>
        /// This is the minimal thickness, in mm, where free forming shouldn't build up
        /// </summary>
        public const float MinimalThickness = 1.0f; // we use about a mm. for our tooth enamel on gum surface.

        /// <summary>
        /// Enables or disables freeforming of clients that mix freeform and scripted edits.
        /// The caller has to add this renderer type to the list of pickable renderer in D3DApp.
        /// </summary>
        public readonly Property<bool> CanFreeform;

        /// <summary>
        /// Single queue per scene.
        /// This queue is cleared at each mesh update. It will be repopulated by subsequent client's 
        /// FreeForming commands. This way, we take the latest interaction points into account.
        /// </summary>
        readonly Queue<InteractionSource> _interactionQueue;
        int _inEditingMode;     // 0 if not in editing mode, 1 otherwise, per-scene variable

        uint _brushID;          // the current brush ID
        uint _currentToolID;    // 0 for morphing, 1 for flatteting, >= 2 for brushing

        float _freqAdjustedStrengthBefore;
        bool _mouseMovedBefore;

        float _radius;
        float _strength;
        EFreeFormingMode _freeFormingMode;

        EventDispatcher.Callback? _finishingCallback, _repeatedCallback;

        /// <summary>
        /// This is the current state of free forming updated through <see cref="SetModeAsync"/> before any interactions alter the states
        /// For comparison with a final state we'll publish the original tooth to the database in the end.
        /// </summary>
        FreeFormingMessage? _originalState;

        /// <summary>
        /// used for editing operations as well as undo and redos
        /// </summary>
        uint _editingID;

        /// <summary>
        /// Renderer list with a better access to planar visualization
        /// </summary>
        FreeFormingPlaneRenderer? _planeRenderer;
        public FreeFormingPlaneRenderer? PlaneRenderer
        {
            get
            {
                if (_planeRenderer != null)
                {
                    if (_planeRenderer.IsDisposed)
                    {
                        _planeRenderer = null;
                    }
                }
                return _planeRenderer ?? (PlaneRenderer = Target.GetRenderer<FreeFormingPlaneRenderer>(eToolObject.Plane));
            }
            set => _planeRenderer = value;
        }

        /// <summary>
        /// Free forming with a brush can queue up multiple hit tests.
        /// In case <see cref="SetModeAsync(EFreeFormingMode, uint, float, float, eDentalObject[])"/> gets frequently invoked, we need
        /// to perform multiple hit tests. This can be done in conjunction with the potential once per S&amp;K brush strokes and smoothing:
        /// Once per interaction processing and possibly automatically finalize the queue as soon as enough are accumulated.
        /// </summary>
        readonly List<InteractionSource> _pending;

        static int _popupID = 0;
        readonly Dictionary<int, float[]> _changes;
        eDentalObject[]? _colliders;

        /// <summary>
        /// Change the current free forming mode.
        /// This can clear queued up interactions or perform unfinished free formings.
        /// </summary>
        /// <param name="mode">EFreeFormingMode</param>
        /// <param name="brushID">used for <see cref="EFreeFormingMode.Add"/> and <see cref="EFreeFormingMode.Remove"/>.</param>
        /// <param name="brushSize">The radius of the brush in mm</param>
        /// <param name="strength">The strength of the brush in mm</param>
        /// <param name="colliders">These dental objects are also kept below (or even touching their wire in case of crowns)</param>
        /// <returns>True if state and brush settings are new, valid and accepted. False otherwise.</returns>
        public async Task<bool> SetModeAsync(EFreeFormingMode mode, uint brushID, float brushSize, float strength, eDentalObject[]? colliders)
        {
            // The colliders are set on every call, even when the method then returns false because
            // nothing else changed.
            if (colliders is null)
            {
                _colliders = new eDentalObject[0];
            }
            else
            {
                // Allowed types: only upper and lower gum & teeth are possible
                _colliders = colliders.Where(c => c.HasFlag(eDentalObject.IsUpperJaw) == CurrentDentalObject.HasFlag(eDentalObject.IsUpperJaw) &&
                                                  c.HasFlag(eDentalObject.IsLowerJaw) == CurrentDentalObject.HasFlag(eDentalObject.IsLowerJaw)).ToArray();
            }

            // Returns false only when mode, brush, radius and strength are all the same as before.
            if (_brushID == brushID && _radius == brushSize && _strength == strength && _freeFormingMode == mode)
            {
                // nothing new
                return false;
            }

            _brushID = brushID;
            _radius = brushSize;
            _strength = strength;
            // Pending edits are finished under the old mode, before the tool ID changes.
            if (_freeFormingMode != mode)
            {
                // we have to reinit the editable mesh
                // finalize out pending edits before we enter another free forming mode.
                await FinalizeOperationsAsync();
            }
            
            _freeFormingMode = mode;

            switch (_freeFormingMode)
            {
                // Smooth maps to tool 0 and Flatten to tool 1; every other mode uses the brush ID
                // as the tool.
                case EFreeFormingMode.Smooth:
                    _currentToolID = 0;
                    break;
                case EFreeFormingMode.Flatten:
                    _currentToolID = 1;
                    break;
                default:
                    _currentToolID = _brushID;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Immediately finishes a running editing, if any.
        /// </summary>
        public async Task FinalizeOperationsAsync()
        {
            if (_inEditingMode == 0)
            {
                return;
            }

            await FinishEditingAsync(false);
        }

        public override async Task<string> LoadObjectAsync()
        {
            // Stored edits belong to the mesh that was loaded, so they are cleared before loading
            // again.
            _changes.Clear(); // not yet supporting multiple loads for this class
            return await base.LoadObjectAsync();
        }

        public override bool NeedsAreaTests => true;

        /// <summary>
        /// For free formed submeshes (greater than 0), it'll decompress some vertex colors, stall matrices, etc. This would be a futile effort.
        /// </summary>
        public override bool RequireHeavyGPUComputations => CanGrab;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">the dental object</param>
        /// <param name="refHandle">the reference dental object</param>
        /// <param name="target">For surface changes 3D app</param>
        public DentalGumAndTeethRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle, refHandle, target)
        {
            _interactionQueue = new Queue<InteractionSource>();
            _freeFormingMode = EFreeFormingMode.Add;
            _pending = new List<InteractionSource>(MaxPendingQueue);
            _changes = new Dictionary<int, float[]>();
            CanFreeform = new Property<bool>(new PropertyCA<bool>(target.RequestUpdate, null, false));
            HasInteractiveEditing = true;
            NeedsHitTests = true;
        }

        /// <summary>
        /// Enters editing mode, prepares the editable mesh and starts the repeated editing callback.
        /// </summary>
        /// <param name="source">interaction source that started the editing</param>
        /// <returns>true if editing could be started</returns>
        private async Task<bool> StartEditingAsync(InteractionSource source)
        {
            _interactionQueue.Clear();

            var src = CurrentDentalObject;
            // The exchange lets only the first caller set up the editable mesh. A caller that
            // finds editing mode already on skips the GPU setup but still resets the stroke state
            // and queues its source.
            int original = Interlocked.Exchange(ref _inEditingMode, 1);
            if (original == 0)
            {
                // setup and prepare to edit
                //init our callback task in the shared gpu pipeline
                var currentToolID = _currentToolID;
                var task = new DispatchedParallelTask(t =>
                {
                    // disable editing in base renderer (preserving changes)
                    // set old geometry as unvisble, etc.
                    if (t.FailTaskIf(API.requestEditableMesh((ulong)src, currentToolID, _colliders?.Select(c => (ulong)c).ToArray(), 1.0f, out _editingID), nameof(API.requestEditableMesh), src))
                    {
                        return;
                    }
                    if (t.FailTaskIf(API.updateEditableMesh(_editingID), nameof(API.updateEditableMesh), src))
                    {
                        return;
                    }
                }, new[] { src });

                // ensure render thread has initialized necessary geometry and vertex buffers for animation
                // not just in theory! Sometimes the task seems to fail...
                if (!await task.WaitUntilFinishedAndReportStatus())
                {
                    // Leaves editing mode if the GPU setup failed, so the next grab tries again.
                    _inEditingMode = 0;
                    return false;
                }
            }
            _mouseMovedBefore = false;
            _freqAdjustedStrengthBefore = -1.0f;

            ComputeHit(source);

            _interactionQueue.Enqueue(source);

            // we want the callback to fire periodically as long as the mouse' buttons are down
            // this callback will terminate itself when no more updates on _interactionQueue occur.
            // But first let's kill the old one with a re-assignment and cancellation of all queued up callbacks.
            {
                // Registers the new repeating callback and cancels the one it replaces in one
                // atomic swap, so only one repeating loop stays alive.
                var saveCallback = Interlocked.Exchange(ref _repeatedCallback, Target.EventDispatcher.AddCallback(CallbackRepeatEditingAsync, false, MinDelayInMs));
                if (saveCallback != null)
                {   // if someone else has been quicker with cancelling, so be it.
                    saveCallback.IsCancelled = true;
                }
            }

            // also kill any pending finishing callback
            {
                // A finishing callback still waiting from an earlier release would close this new
                // stroke, so it is cancelled here.
                var saveFinishing = Interlocked.Exchange(ref _finishingCallback, null);
                if (saveFinishing != null)
                {
                    saveFinishing.IsCancelled = true;
                }
            }

            // Records the mode and brush at the start of the stroke. This is what
            // FinishedEditingMeshAsync reports once the stroke ends.
            _originalState = new FreeFormingMessage()
            {
                BrushID = _brushID,
                DentalObject = src,
                FreeFormingMode = _freeFormingMode
            };

            KeepOldGeometry();

            return true;
        }

        /// <summary>
        /// Do a hit test for the plane renderer as well as for the free forming pass
        /// </summary>
        /// <param name="source">ray</param>
        private void ComputeHit(InteractionSource source)
        {
            // avoid collecting all mouse moved events, because their processing takes
            // too long. HitTesting happens on GPU and is way faster, if requested in bulk.
            // however, we have to take care also of area renderings.
            if (!source.IsArea)
            {
                _pending.Add(source);

                // When the list reaches MaxPendingQueue, all pending sources are hit-tested in one
                // batch, so the list never grows past that size.
                if (_pending.Count >= MaxPendingQueue)
                {
                    FinalizePendingQueue();
                }
            }

            // a callback firing will process this queue in its FreeForming operations.

            UpdateDisc(source);
        }

        private void FinalizePendingQueue()
        {
            // it is assumed hit test results will be collected within the caller
            if (_pending.Count == 0)
            {
                return;
            }
            // Results are written into the sources themselves, so the disc update below can read
            // them.
            Target.MassiveHitTestOnGPU(_pending, this);

            // Inform the others that these sources have been picked
            InteractionSource first = _pending.Last();
            _pending.Clear();

            UpdateDisc(first);
        }

        private void UpdateDisc(InteractionSource source)
        {
            if (source.HitTestResult is not null)
            {
                var pl = PlaneRenderer;
                if (pl != null)
                {
                    pl.ReferenceDentalObject = CurrentDentalObject;
                }
                pl?.DirectMove(source.HitTestResult);
            }
        }

        /// <summary>
        /// callback will discharge the interaction queue and issue a freeform
        /// This method should be called only once per loop.
        /// This queue doesn't need to be sorted and we may collect other
        /// interactions later.
        /// </summary>
        /// <returns></returns>
        private async Task EditAsync()
        {
            // for animations we want to display a regular 60fps or faster.
            // because our PC should be able to handle this, despite the heavy computational task?

            // draw every 50 ms at most
            // calls to EditMesh() are going to be asynchronous

            FinalizePendingQueue();

            async Task doit()
            {
                if (_inEditingMode == 0)
                {
                    return;
                }

                // don't peek at the queue, yet! We need to call HitTestOnGPU on all queue
                // members in parallel to reduce the call overhead!
                List<InteractionSource> interactionsSources = new();
                while (_interactionQueue.TryDequeue(out var src))
                {
                    interactionsSources.Add(src);
                }

                {
                    // Only the last element will be hit tested (we set hit earlier already though)
                    var last = interactionsSources.LastOrDefault();
                    // Only the newest source is put back in the queue, and only if it has a hit,
                    // so the next cycle connects from where this one ended.
                    if (last?.HitTestResult is null)
                    {
                        last = null;
                    }
                    if (last != null)
                    {
                        _interactionQueue.Enqueue(last);

                        // all other ones have a later time. This way we skip over those which are apparently too early to be
                        // dispatched anyway.
                        last.Time = interactionsSources.Max(src => src?.HitTestResult is null ? 0 : src.Time);
                    }
                }

                // only test mouse moved events
                {
                    if (!ChangesCapture.Instance.Testing.Value && interactionsSources.Count > 0)
                    {
                        // move squence starts with mouse DOWN! There may be multiple
                        // mouse down events (down2up) and a mouse release.
                        var src = interactionsSources[0];
                        // Skips the first and the last source, so the mouse-down and the final
                        // release are always kept. Sources in between that come less than
                        // MergeEventsDelayInMs after the last kept one are dropped, and i-- makes
                        // the loop check the same index again after a removal.
                        for (int i = 1; i < interactionsSources.Count - 1; ++i)
                        {
                            if (interactionsSources[i].Time - src.Time < MergeEventsDelayInMs)
                            {
                                interactionsSources.RemoveAt(i--);
                                continue;
                            }
                            src = interactionsSources[i];
                        }
                    }
                }

                // collect all points based on two subsequent mouse coordinates
                List<InteractionSource> extendedList = new List<InteractionSource>();
                Vector3 lastPixelPos = Vector3.Zero;
                Vector3 lastModelPos = Vector3.Zero;

                // NOTICE:: 
                //1.)On Tool change "add - remove" the _currentToolID can no longer interpolate properly between both points - crashing between points.
                //2.)for "smoothing and flatten" _radius = Diameter(0xffffffff), scale of intensity: up to 0.033 means in fact 1.0 - use _currentToolID == 0.
                //
                HitTestResult? referenceHitTestResult = null;
                {
                    for (int i = 0; i < interactionsSources.Count; ++i)
                    {
                        var src = interactionsSources[i];
                        // Mark tells real pointer samples apart from the interpolated points added
                        // below. Only marked points advance the timing and close a batch.
                        src.Mark = true;
                        var hit = src.HitTestResult;

                        // if the ray misses the mesh, we skip these (HitTestResult == null)
                        // as soon as the ray hits the mesh again, we have to project  to the
                        // current point as the next one isn't necessarily nearby
                        // The frequency of the events is usually higher that we need them.
                        if (hit is not null)
                        {
                            referenceHitTestResult = hit;

                            if (i != 0)
                            {
                                // determine the Max. number we required.
                                float Shift = Math.Max(MaxDistMorphing, (_currentToolID == 0 ? MaxDistSmoothing : MaxDistMorphing) * _radius);
                                var delta = hit.PointScreenSpace - lastPixelPos;
                                var deltaModel = src.HitTestResult!.PointObjectSpace - lastModelPos;
                                // number of subdivisions to go.
                                var totalLength = deltaModel.Length();
                                // The number of segments between two hits is capped at
                                // MaxSubdivisions. When it rounds to 0, rm becomes infinity, but
                                // the inner loop then does not run, so nothing is added.
                                var numSubdivisions = (int)Math.Min(Math.Round(totalLength / Shift), MaxSubdivisions);
                                // A jump longer than MaxConnectingDist that cannot be split into
                                // at least two segments is dropped whole. lastPixelPos and
                                // lastModelPos are not updated, so the next hit still connects to
                                // the last accepted one.
                                if (totalLength > MaxConnectingDist && numSubdivisions < 2)
                                {
                                    // ignore this interaction as the mouse moved too far away
                                    continue;
                                }
                                float rm = 1.0f / numSubdivisions;
                                for (int j = 1; j < numSubdivisions; ++j)
                                {
                                    // Intermediate points are linear steps in screen space. They
                                    // start without a hit result and get one only from
                                    // HitTestBatch; those still missing one are removed in
                                    // UpdateBatch.
                                    CollectInteractions(lastPixelPos + j * delta * rm, extendedList);
                                }
                            }
                            lastPixelPos = hit.PointScreenSpace;
                            lastModelPos = hit.PointObjectSpace;
                            extendedList.Add(src);
                        }
                    }

                    // to reduce GPU Pipeline overhead, we execute all visible queries in one shot.
                    // We also collect the HitTestResults for all interaction sources for free forming in one shot.
                    if (extendedList.Any())
                    {
                        HitTestBatch(extendedList);
                    }
                }

                // free forming will always generated enclosing polygons for all points
                // read synchronously from queue, update mesh vertex buffer, issue mesh update
                // also with the asynchronous callbacks.

                // will stream uv coordinates for all hits till every interaction is processed
                List<float> outBatchedOrigins = new(extendedList.Count * 3);
                List<float> outBatchedDirections = new(extendedList.Count * 3);
                List<int> outBatchedIndices = new(extendedList.Count);

                if (extendedList.Any())
                {
                    UpdateBatch(extendedList, outBatchedOrigins, outBatchedDirections, outBatchedIndices);
                }

                // split batches into multiple F-Calls for better frequencies.
                List<Tuple<float[], float[], int[], float, float>> updateInfo = new();

                int tickCounter = 0;
                long previous = 0;
                for (int i = 0; i < extendedList.Count; ++i)
                {
                    var s = extendedList[i];
                    ++tickCounter;
                    if (s.Mark)
                    {
                        // elapsed time between two subsequent points
                        float et = i > 0 ? s.Time - previous : TimerInterval;
                        previous = s.Time;

                        // also we want the brush to be frame rate independent.
                        et = Math.Min(TimerInterval, et);
                        et *= (0.001f); // ms to seconds conversion!
                                        // tests showed that ms intervals of about 200-300 ms occured in about 2.2% cases. 
                                        // (but with History.ConsoleWriteLine() seen to cause these delays neglecting lasting
                                        // mouse messages.
                                        // For to achieve fairly uniform interpolation between a grid of points, we need to
                                        // adjust the time:

                        float f = _strength < 0 ? -1.0f : 1.0f;
                        // Attention! Mouse interaction hast to be scaled by 0.001f;
                        var brushStrength = Math.Abs(_strength);
                        if (_currentToolID == 1)
                        {
                            // for flattening strain down the intensity.
                            brushStrength *= 0.2f;
                        }

                        //  _radius is fine for smoothing and flatten
                        if (_currentToolID > 0) // if not smoothing, apply tooth strength for flattening
                        {
                            // Strength per point grows with the elapsed time and is divided among
                            // the points that share the same stretch. Example: strength 1, et 0.05
                            // s, tickCounter 1 gives 0.03 * 1 * 0.05 = 0.0015.
                            var strengthAdjusted = BrushToolStrengthScale * brushStrength * et / tickCounter;

                            // Additional interpolation for frequency adjustments with previous and coming points.
                            float merging = 0.0f;
                            // _freqAdjustedStrengthBefore is reset to -1 at the start of each
                            // stroke, so the first point takes its strength without any blending.
                            if (_freqAdjustedStrengthBefore >= 0)
                            {
                                // Noticed: For the 1st and last points of a sequence there are no neighbors. Where we use an interpolation with adjustments for
                                //          this case it does fit badly for lines. We omit the interpolation for this case, currently.
                                merging = _mouseMovedBefore ? tickCounter > 1 ? 0.995f : 0.975f : 0.9f;
                            }
                            float res = merging * _freqAdjustedStrengthBefore + (1 - merging) * strengthAdjusted;
                            _freqAdjustedStrengthBefore = res;
                            _mouseMovedBefore = tickCounter > 1;

                            brushStrength = f * res;
                        }

                        // A batch is cut only inside the Mark branch. Because UpdateBatch has
                        // already removed every source without a hit, each index here lines up
                        // with the flat origin, direction and index lists, which are 3, 3 and 1
                        // entries per point.
                        if (i % NumPointsBatchedInEdits == NumPointsBatchedInEdits - 1 || i == extendedList.Count - 1)
                        {
                            // the above batching uses this many F-Calls...
                            float[] batchedOrigins = new float[tickCounter * 3];
                            float[] batchedDirections = new float[tickCounter * 3];
                            int[] batchedIndices = new int[tickCounter];

                            // Batches end at every NumPointsBatchedInEdits-th index and at the
                            // last point, and tickCounter has counted every point since the
                            // previous batch end, so s0 is the first index of this slice. Example:
                            // with 20 per batch, the batch ending at i = 39 has tickCounter 20 and
                            // starts at s0 = 20.
                            int s0 = i + 1 - tickCounter;
                            outBatchedOrigins.CopyTo(s0 * 3, batchedOrigins, 0, tickCounter * 3);
                            outBatchedDirections.CopyTo(s0 * 3, batchedDirections, 0, tickCounter * 3);
                            outBatchedIndices.CopyTo(s0, batchedIndices, 0, tickCounter);

                            updateInfo.Add(new Tuple<float[], float[], int[], float, float>(batchedOrigins, batchedDirections, batchedIndices, _radius, brushStrength));
                            tickCounter = 0;
                        }
                    }
                }
                // we call in bulk now. This should be more than 10 times faster than
                // collating them individually.
                if (updateInfo.Any())
                {
                    var editTask = new DispatchedParallelTask(t =>
                    {
                        t.PreventFetching = true;
                        foreach (var pair in updateInfo)
                        {
                            if (t.FailTaskIf(API.editMesh(_editingID, pair.Item1, pair.Item2, pair.Item3, pair.Item4, pair.Item5), nameof(API.editMesh)))
                            {
                                return;
                            }
                        }
                    }, null, new[] { CurrentDentalObject }).WaitUntilFinished();

                    await editTask;
                }

                // for now, we can also assume that editing the mesh will yield a proper validated mesh, also containing the
                // normals needed.
                // Now query the result, update the renderer's mesh, vbo, issue the above stuff.
                if (referenceHitTestResult is not null)
                {
                    var task = new DispatchedParallelTaskC<Tuple<VertexData, eDentalObject[], int[]?>>(t =>
                    {
                        if (t.FailTaskIf(API.getMeshEditingResults(_editingID, out VertexData newData, out var objecsList, out var vertexList), nameof(API.getMeshEditingResults)))
                        {
                            return;
                        }

                        // byte effort on CoreObjectChanged: store all value per index from the moment, we generate a new vertex buffer
                        // I<:newPosition:newNormal:previousPosition:previousNormal.
                        t.SetTaskResult(new Tuple<VertexData, eDentalObject[], int[]?>(newData, objecsList?.Select(c => c.Cast()).ToArray(), vertexList));
                    });
                    var result = await task.WaitUntilFinishedAndGetResult();
                    VertexData vertexData = result.Item1;
                    eDentalObject[] chunkGeometriesWithPosChange = result.Item2 ?? new eDentalObject[0];
                    var vertexChanges = new HashSet<int>();
                    if (result.Item3 != null)
                    {
                        vertexChanges.UnionWith(result.Item3);
                    }

                    // Id'd assume the editing was the same mesh as on CPU with different chunks where changes have been applied to.
                    // if not, further usability tests need to be done to evolve to the described usecases.

                    // Because multiple HitTestResults got collected during MouseMove operations, some positions to alter the mesh thus may not have
                    // resulted in editing at all.
                    // We should limit updating our interal buffers to actual changes because updating a bounding box or applying new vertex data
                    // have been another 0.3ms running inside the render thread.
                    // We'd mark the vertices to get changed in this structure, parse it for varying list. The task of chunk intersection (per vertex)
                    // can be done elsewhere for more speed.
                    // B) dynamically create the mesh opj and apply the vertex data after the editing. Increases memory usage, but cut time even more.
                    D3DApp.RemovePopup(ref _popupID);
                    // The earlier collision popup is always removed first, and a new one is shown
                    // only when this pass moved colliding chunk geometry, so a warning never
                    // outlasts the edit that caused it.
                    if (chunkGeometriesWithPosChange.Any())
                    {
                        _popupID = D3DApp.AddPopup(Resources.GetString("Message_FreeForming_CollisionDetected", string.Join(", ", chunkGeometriesWithPosChange.Select(e => e.DisplayName()))), 10000);
                    }

                    if (vertexData != null)
                    {
                        float[] posData = vertexData.Vertices;
                        float[] normalData = vertexData.Normals;
                        int[] indices = vertexData.Indices;

                        // In general, we bought the number of editable vertices down from 400k to about 200k (in {9,109,209}
                        int numChanged = indices.Count();
                        for (int i = 0; i < numChanged; ++i)
                        {
                            int idx = indices[i];
                            bool hasPreviousValue = _changes.ContainsKey(idx);
                            // Each entry holds 12 floats: new position (0-2), new normal (3-5),
                            // original position (6-8) and original normal (9-11). The original is
                            // taken from Vertices only the first time an index is seen, so later
                            // edits never overwrite the pre-edit shape.
                            float[] data = hasPreviousValue ? _changes[idx] : new float[12];
                            // Position and normal arrays run parallel to indices, with three
                            // floats per changed vertex.
                            int i3 = i * 3;

                            data[0] = posData[i3];
                            data[1] = posData[i3 + 1];
                            data[2] = posData[i3 + 2];

                            data[3] = normalData[i3];
                            data[4] = normalData[i3 + 1];
                            data[5] = normalData[i3 + 2];

                            if (!hasPreviousValue)
                            {
                                // only issue Read0Position and GetNormals for the 1st occurence
                                data[6] = Vertices[idx].Position.X;
                                data[7] = Vertices[idx].Position.Y;
                                data[8] = Vertices[idx].Position.Z;

                                data[9] = Vertices[idx].Normal.X;
                                data[10] = Vertices[idx].Normal.Y;
                                data[11] = Vertices[idx].Normal.Z;
                            }

                            if (hasPreviousValue)
                            {
                                _changes[idx] = data;
                            }
                            else
                            {
                                _changes.Add(idx, data);
                            }
                        }

                        // update the renderer's viewing state on UI Thread
                        UpdateVertexBuffer(vertexData, true, vertexChanges);
                    }
                }
            }

            await doit();
        }

        private void CollectInteractions(Vector3 p, List<InteractionSource> sources)
        {
            p = ToPixelSpace(p);
            sources.Add(new InteractionSource(Target, new Point(p.X, p.Y), Windows.System.VirtualKeyModifiers.None, false));
        }

        private void UpdateBatch(List<InteractionSource> sources, List<float> batchedOrigins, List<float> batchedDirections, List<int> batchedIndices)
        {
            // Removing sources without a hit here keeps extendedList index-aligned with the flat
            // lists that are sliced later.
            sources.RemoveAll(source => source.HitTestResult is null);

            foreach (var src in sources)
            {
                // update throws out interactions with HitTestResult == null.
                var hit = src.HitTestResult!;

                Vector3 first = hit!.PointObjectSpace;
                int index = hit.GetVertexClosestToHit();
                Vector3 normal = hit.AverageObjectNormal;

                // comfort: usint API with identical/aligned OutArray types.
                batchedOrigins.AddRange(first.ToArray());
                batchedDirections.AddRange(normal.ToArray());
                batchedIndices.Add(index);
            }
        }

        private void HitTestBatch(List<InteractionSource> sources)
        {
            // Area sources that already have a result are not tested again.
            Target.MassiveHitTestOnGPU(sources.ToArray().Where(s => !s.IsArea || s.HitTestResult is null).ToList(), this);
        }

        /// <summary>
        /// Queues exiting editing mode. If issued in a delay, any new interaction sources will exit
        /// editing mode and keep it. All pending callbacks will be cancelled.
        /// GPU editing resources will end up up their eviction and solidification strategy.
        /// </summary>
        /// <param name="asCallback">use a delayed callback and don't perform an immediate exit.</param>
        private async Task FinishEditingAsync(bool asCallback)
        {
            if (_inEditingMode == 0)
            {
                return;
            }

            // Tests always finish at once rather than waiting for the delayed callback.
            if (ChangesCapture.Instance.Testing.Value)
            {
                // treat this as an immediate callback even if requested otherwise
                // immediate mode is less error prone than the delayed one during tests.
                asCallback = false;
            }

            // The interactions still in the queue are applied before the queue is cleared.
            await EditAsync();

            _interactionQueue.Clear();

            // kill all remaining callbacks
            // Terminating editing in case of an outstanding yet unfired callback
            // won't release the clean geometry, but restore the state prior to editing.
            {
                var saveCallback = Interlocked.Exchange(ref _repeatedCallback, null);
                if (saveCallback != null)
                {   // if someone else has been quicker with cancelling, so be it.
                    // we have to take care that the user keeps polling and doesn't invoke more than one loop.
                    saveCallback.IsCancelled = true;
                }
            }

            {
                // A delayed finish waits TimerInterval * 8 ms. Any new grab in that time cancels
                // it in StartEditingAsync and so continues the same editing session.
                var saveCallback = Interlocked.Exchange(ref _finishingCallback, asCallback ? Target.EventDispatcher.AddCallback(CallbackFinishEditingAsync, false, TimerInterval * 8) : null);
                if (saveCallback != null)
                {
                    saveCallback.IsCancelled = true;
                }
            }

            if (!asCallback)
            {
                await CallbackFinishEditingAsync();
            }
        }

        /// <summary>
        /// This final callback releases the editing resource, sets the previously set visible geometry to invisible,
        /// adds the now visible old gemotery to the renderer (deleting stored geometry from GPU memory)
        /// </summary>
        private async Task CallbackFinishEditingAsync()
        {
            // The exchange makes sure that only one of the delayed or immediate finish paths
            // releases the mesh.
            int original = Interlocked.Exchange(ref _inEditingMode, 0);
            if (original == 0)
            {
                return;
            }

            EventDispatcher? eventDispatcher = Target.EventDispatcher;
            try
            {
                if (eventDispatcher != null)
                {
                    // NoInteraction is always restored in the finally block, even when releasing
                    // the mesh or the event handlers throw.
                    eventDispatcher.NoInteraction = true; // focus is no longer with this renderer.
                }

                // dispatching a DispatchedParallelTask will not disable editing mode and will not be applied within the remainder mouse Event loop, but uses a different
                // command queue.
                var task = new DispatchedParallelTask(t =>
                {
                    // disable editing. The editable mesh won't cease to exist nor the UAV views on demand.
                    // For rollbacks, we store the editable mesh changes across the appilcation's runtime
                    // for each gum renderer.
                    if (t.FailTaskIf(API.releaseEditableMesh(_editingID), nameof(API.releaseEditableMesh)))
                    {
                        return;
                    }
                    _editingID = 0;
                });
                var result = await task.WaitUntilFinishedAndReportStatus();

                base.DeleteOldGeometry(); // change visibility

                // The full mesh is streamed again only when the release failed and there is no
                // Target. In every other case the edits are frozen into the current mesh.
                if (!result && Target is null)
                {
                    // stream complete tooth geometry again
                    await RefreshMeshFromCoreAsync();
                }
                else
                {
                    // the scene renderer (Target) referenced still exists, we can restore
                    FreezeEditings();
                }

                if (!ChangesCapture.Instance.Testing.Value)
                {
                    // Listeners are not notified during test runs.
                    await FinishedEditingMeshAsync.InvokeAsync(_originalState!);
                }
            }
            finally
            {
                if (eventDispatcher != null)
                {
                    eventDispatcher.NoInteraction = false;
                }
            }
        }

        /// <summary>
        /// As all interaction sources for one cycle, repeatedly fired as long as mouse buttons are down and
        /// mouse are moved, have been processed, the iteration won't repeat.
        /// The callbacks will repeatedly fire and kick off this iteration continuosly till the mouse input stop action.
        /// We don't have to cancel callbacks if we'd wait for the last callback to expire and then remove it
        /// from the event Dispatcher. Each new presumed interaction would get added into the queue and the one not going
        /// through would be discarded.
        /// This is way more efficient than trying to save objects by cancelling and instanciating callbacks anew.
        /// Furthermore, a povs driven approach wouldn't
        /// reset the interaction queue. We only remove interaction sources which are older than the reference link
        /// this callback holds. In case interaction source will have to update the reference link for editing.
        /// </summary>
        private async Task CallbackRepeatEditingAsync()
        {
            if (_inEditingMode == 0)
            {
                return;
            }

            await EditAsync();

            // The next run is scheduled after this edit has finished, so cycles never overlap. The
            // loop stops once editing mode is turned off.
            Target.EventDispatcher.TreatAsActiveCallback();

            // update nonetheless in case editing is requiring more time. Probably not so good to call callbacks unnecessarily often
            _repeatedCallback = Target.EventDispatcher.AddCallback(CallbackRepeatEditingAsync, true, MinDelayInMs);
        }

        /// <summary>
        /// Start of actions on the gums: what to do when the mouse moved the first time.
        /// </summary>
        /// <param name="source">source with all information about interaction</param>
        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            if (!CanFreeform.Value)
            {
                return EHitMedium.None;
            }

            // Gums renderer has to be available, means there are gums shown and this is a free forming action
            // For connected tooth renderers however, we can also start from them
            if ((CurrentDentalObject.Equals(eDentalObject.UpperReferenceModel) || CurrentDentalObject.Equals(eDentalObject.LowerReferenceModel))
                 && source.IsLeftMouseButtonClicked)
            {
                return await StartEditingAsync(source.Copy()) ? EHitMedium.GengivaL : EHitMedium.None;
            }
            return EHitMedium.None;
        }

        /// <summary>
        /// Add a new interaction source to the queue and invoke a new editing cycle
        /// Done on GPU thread for immediate processing (current ops are async).
        /// </summary>
        /// <param name="source">Interaction source</param>
        public override async Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            if (!CanFreeform.Value)
            {
                return false;
            }

            // Gums renderer has to be available, means there are gums shown and this is a free forming action
            // For connected tooth renderers however, we can also start from them
            if (_inEditingMode == 0 || !(CurrentDentalObject.Equals(eDentalObject.UpperReferenceModel) || CurrentDentalObject.Equals(eDentalObject.LowerReferenceModel))
                || !source.IsLeftMouseButtonClicked)
            {
                return false;
            }

            var copy = source.Copy();
            // Tries the hit the source already has, then the renderer's first hit, then a
            // synchronous GPU hit test. Moves that still miss are dropped.
            if ((copy.HitTestResult ??= GetFirstHit()) is null)
            {
                // try synchronous hittest if possible
                Target.HitTestOnGPU(copy, new[] { this });
                if ((copy.HitTestResult ??= GetFirstHit()) is null)
                {
                    return false;
                }
            }

            // we use the edit mouse button. 
            _interactionQueue.Enqueue(copy);

            // update at least every 50ms.
            if (_interactionQueue.Last().Time - _interactionQueue.First().Time > MinDelayInMs)
            {
                await EditAsync();
            }

            return true;
        }

        /// <summary>
        /// Resets mouse button
        /// </summary>
        /// <param name="source">interaction source</param>
        public override async Task MouseGrabReleasedAsync(InteractionSource source)
        {
            if (!CanFreeform.Value)
            {
                return;
            }

            await FinishEditingAsync(true);
        }

        /// <summary>
        /// Last snapshot of mouse during editing events, if present.
        /// </summary>
        /// <param name="source"></param>
        public override Task MouseMoveAsync(InteractionSource source)
        {
            if (!CanFreeform.Value)
            {
                return Task.CompletedTask;
            }

            // Only handle this, if grab event hasn't brought up already
            if (!source.IsLeftMouseButtonClicked && !source.IsRightMouseButtonClicked && !source.LastOne)
            {
                return Task.CompletedTask;
            }

            ComputeHit(source.Copy());

            return Task.CompletedTask;
        }

        /// <summary>
        /// MouseMove was connected to an ESC press: finish the current editing and leave the free form mode.
        /// </summary>
        /// <param name="source">Interaction Source with keys recorded</param>
        public override Task MouseGrabReleaseUndoChangesAsync(InteractionSource source)
        {
            return CanFreeform.Value ? FinishEditingAsync(true) : Task.CompletedTask;
        }

        /// <summary>
        /// MouseMove has more data than MouseTrackAsync. Events of this type are all kept in the Interaction queue.
        /// The position queue stores sources of type EStage.HitDiffuse and changes in position only.
        /// While the interactor is still active, this cursor suggests the user would ressume editing.
        /// While dragging, we apparently missed a final interaction. Based on this assumption,
        /// we also process the last missing editing operations.
        /// </summary>
        /// <param name="source">final interaction</param>
        public override void MouseGrabCursor(InteractionSource source)
        {
            if (!CanFreeform.Value)
            {
                return;
            }
            FinalizePendingQueue();
        }

        public IEnumerable<Editing> GetChanges()
        {
            return _changes.Select(pair => new Editing()
            {
                I = pair.Key,
                NPX = pair.Value[0],
                NPY = pair.Value[1],
                NPZ = pair.Value[2],

                NNX = pair.Value[3],
                NNY = pair.Value[4],
                NNZ = pair.Value[5],

                OPX = pair.Value[6],
                OPY = pair.Value[7],
                OPZ = pair.Value[8],

                ONX = pair.Value[9],
                ONY = pair.Value[10],
                ONZ = pair.Value[11],
            });
        }

        public async Task SetChangesAsync(IList<Editing> values, int count)
        {
            // remove all previous changes.
            await UndoChangesAsync();

            // Saved edits are applied only when the vertex count matches the mesh they were
            // recorded on. Either way, all existing edits have already been undone, and indices
            // past the count are skipped.
            if (values != null && values.Count > 0 && NumVertices == count)
            {
                int[] indices = new int[values.Count];
                float[] newPositions = new float[values.Count * 3];
                int vc = 0;
                int pc = 0;

                foreach (var val in values)
                {
                    if (val.I < count)
                    {
                        var vertex = Vertices[val.I];
                        Vertices[val.I] = vertex = new Vertex(new Vector3(val.NPX, val.NPY, val.NPZ), new Vector3(val.NNX, val.NNY, val.NNZ), EditedColor, vertex.UV, vertex.MaterialID, vertex.Value, vertex.FlatShading, false, false);

                        // The first saved entry for an index is kept, and later duplicates are
                        // ignored in _changes.
                        if (!_changes.ContainsKey(val.I))
                        {
                            _changes.Add(val.I, new[] { vertex.Position.X, vertex.Position.Y, vertex.Position.Z, vertex.Normal.X, vertex.Normal.Y, vertex.Normal.Z, val.OPX, val.OPY, val.OPZ, val.ONX, val.ONY, val.ONZ });
                        }

                        indices[vc++] = val.I;
                        newPositions[pc++] = val.NPX;
                        newPositions[pc++] = val.NPY;
                        newPositions[pc++] = val.NPZ;
                    }
                }
                // The arrays are sized for all values, so slots for skipped indices stay zero.
                await Tools.UploadMeshToCoreAsync(this, indices, newPositions);
            }

            UpdateVertexBuffer(false, true, true);
        }

        /// <summary>
        /// Remove all changes and return to the mesh shape as provided by database.
        /// </summary>
        public async Task UndoChangesAsync()
        {
            // Quick test so that an immediate call to peek wouldn't throw...
            if (_changes.Count > 0)
            {
                int[] indices = new int[_changes.Count];
                float[] newPositions = new float[_changes.Count * 3];

                int vc = 0;
                int pc = 0;
                foreach (var pair in _changes)
                {
                    int i = pair.Key;
                    float[] vector = pair.Value;
                    var vertex = Vertices[i];

                    // Puts back the original position and normal stored in slots 6-11 and colours
                    // the vertex white again.
                    Vertices[i] = new Vertex(
                        new Vector3(vector[6], vector[7], vector[8]),
                        new Vector3(vector[9], vector[10], vector[11]),
                        new Color(Colors.White), vertex.UV, vertex.MaterialID, vertex.Value, vertex.FlatShading, false, false);

                    indices[vc++] = i;

                    newPositions[pc++] = vector[6]; // now we also need to refresh the editable mesh position.
                    newPositions[pc++] = vector[7];
                    newPositions[pc++] = vector[8];
                }

                // Clearing before the upload means a later call finds nothing to undo, even if the
                // upload fails.
                _changes.Clear();

                // goal, only done on rollbacks
                // we also need to refresh the editable mesh position so that CheckCollision isn't executed against those editings.
                await Tools.UploadMeshToCoreAsync(this, indices, newPositions);

                UpdateVertexBuffer(false, true, true);
            }
        }

        /// <summary>
        /// Serializable for json serialization et al.
        /// </summary>
        public struct Editing
        {
            /// <summary>
            /// HitTestedIndex in mesh accessor
            /// </summary>
            public int I;

            /// <summary>
            /// New position x,y,z
            /// </summary>
            public float NPX;
            public float NPY;
            public float NPZ;

            /// <summary>
            /// New normal x,y,z
            /// </summary>
            public float NNX;
            public float NNY;
            public float NNZ;

            /// <summary>
            /// Original position x,y,z
            /// </summary>
            public float OPX;
            public float OPY;
            public float OPZ;

            /// <summary>
            /// Original normal x,y,z
            /// </summary>
            public float ONX;
            public float ONY;
            public float ONZ;
        }
    }
}
