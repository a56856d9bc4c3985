/*
 * Runs a two-object registration tool. The user clicks matching points on two dental meshes, a
 * point-based pre-alignment computes a transform for the Dst object, and a fine or automatic
 * alignment then refines it. Left clicks arrive as hit tests and become PointRenderers held in one
 * list, where entries 2k and 2k+1 form a pair. Every add, move or removal calls the derived
 * AddHistoryAsync. The current alignment is kept in a private matrix that is applied to the Dst
 * renderer and to points attached to it, while Src stays at identity. StartToolAsync and
 * StopToolAsync, driven by visibility changes and guarded by Operates, subscribe and unsubscribe
 * the click handler; tool state is saved to a parameter dictionary and read back by
 * RestoreToolStateAsync.
 */
using System.Numerics;
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Dental.Utils.MVVM.RelayCommands;
using static Dental.Utils.BusyMessage;

namespace Dental.CAD.ViewModels
{
    public abstract class RegistrationViewModelBase : StaticallyActivatedToolViewModelBase<int>
    {
        /// <summary>
        /// Reasons passed to AddHistoryAsync; GetHistoryCode maps them to resource keys for history
        /// items.
        /// </summary>
        protected enum EReason
        {
            Added,
            Moved,
            Removed,
            Prealigned,
            FineAligned,
            Suggest,
            RemovedAll,
            RemovedPair,
            ChangedJaws,
            AutoAligned,
            JoinedVestibulars
        }

        protected readonly bool           Suggest = false;
        /// <summary>
        /// SkipHistoryGeneration is raised around batched operations (pair removal, remove-all,
        /// suggestion, start/stop) and then set back, so each batch ends with one summarising
        /// AddHistoryAsync call.
        /// </summary>
        protected bool                    UseHistory = true;
        protected bool                    SkipHistoryGeneration    = false;
        /// <summary>
        /// Placed points in click order. Even indices and the following odd index form a pair,
        /// which is why PointDeletedAsync finds a partner with index ^ 1 and UpdateUIStateAsync
        /// gives both points of a pair the same color.
        /// </summary>
        protected readonly List<PointRenderer> PointRenderers = new List<PointRenderer>();
        /// <summary>
        /// Transform of Dst relative to Src that UpdateViews applies. It is Identity when no
        /// alignment has been applied, after a fine alignment, and on every visibility change.
        /// </summary>
        private            Matrix4x4      _alignPointTransformation = Matrix4x4.Identity;
        protected          bool           IsRestoring     = false;
        protected          eDentalObject  Src             = default;
        protected          eDentalObject  Dst             = default;
        /// <summary>
        /// True between StartToolAsync and StopToolAsync; both methods and SetUIStateAsync return
        /// early when it does not have the state they need, so repeated start or stop calls do
        /// nothing.
        /// </summary>
        protected          bool           Operates        = false;
        /// <summary>
        /// Set in StartToolAsync and cleared after the first pair-removal popup, so that popup
        /// appears at most once per start.
        /// </summary>
        protected          bool           ShowDeletionMessage = false;

        public readonly AsyncUIPropertyS<bool> CanAlign;
        protected readonly Property<bool> Started = new Property<bool>();
        protected          int            PopupID = 0;

        public readonly AsyncUIPropertyS<bool> AlignmentSelected;
        public IRelayCommand ApplyAlignMeshCommand { get; }
        public IRelayCommand AutoAlignMeshCommand { get; }
        public IRelayCommand StartCommand { get; }
        public const string TagFineAlignment    = "finealignment";
        public const string TagAlignmentSelected    = "alignmentselected";
        public const string TagView                 = "json_view";
        public const string TagView1                = "json_view1";
        public const string TagView2                = "json_view2";
        public const string TagPoints               = "json_points";

        /// <summary>
        /// When true, AddPointAsync(HitTestResult) rejects only hull hits instead of applying the
        /// moving-object medium check.
        /// </summary>
        protected bool  BypassClickCheck = false;

        protected RegistrationViewModelBase(CtorArgs args)
            : base(args)
        {
            // When CanAlign drops to false while AlignmentSelected is still true, the callback
            // clears AlignmentSelected as well, so an alignment never stays selected without
            // enough points.
            CanAlign = new(UID(nameof(CanAlign)), new AsyncUIPropertyCA<bool>((enforce, self) =>
            {
                if (!self.Value && AlignmentSelected.Value)
                {
                    return AlignmentSelected.SetAsync(false);
                }
                else
                    return Task.CompletedTask;
            }));
            // The first lambda reacts to a change by applying the point registration and
            // refreshing the UI; the second combines the requested value with CanAlign.Value, so a
            // true request while CanAlign is false yields false.
            AlignmentSelected = new(UID(nameof(AlignmentSelected)), new AsyncUIPropertyCA<bool>((enforce, self) => AlignmentSelectedAsync(), (value, self) => value && CanAlign.Value));
            ApplyAlignMeshCommand = new AsyncRelayCommand(RCCA(nameof(ApplyAlignMeshCommand)), null, ApplyAlignMeshImplAsync);
            AutoAlignMeshCommand = new AsyncRelayCommand(RCCA(nameof(AutoAlignMeshCommand)), null, AutoAlignMeshImplAsync);
            StartCommand = new AsyncRelayCommand(RCCA(nameof(StartCommand)), null, StartClickImplAsync);
        }

        /// <summary>
        /// Snapshot of every point's sphere position and owning object. CollectOptionalParameters
        /// saves it under TagPoints and RestoreToolStateAsync replays it through AddPointAsync.
        /// </summary>
        protected List<RegistrationPoint> PointList4History =>
            PointRenderers.Select(pointRenderer => new RegistrationPoint()
            {
                SpherePosition = pointRenderer.SpherePosition,
                DentalObject = pointRenderer.CurrentDentalObject
            }).ToList();

        public struct RegistrationPoint
        {
            public Vector3 SpherePosition;
            public eDentalObject DentalObject;
        }

        protected abstract eDentalObject GetMovingObject();
        protected abstract eDentalObject GetFixedObject();
        protected abstract ViewSettings GetFixedView();
        protected abstract eDentalObject GetUpperViewObject();
        protected abstract eDentalObject GetLowerViewObject();
        protected abstract IList<eDentalObject> GetObjects();
        public abstract UIPropertyS<bool> ShowAlignedPair { get; }
        public abstract Property<bool> ShowPair { get; }

        protected abstract Task AddHistoryAsync(EReason reason);
        protected abstract Task ResetObjectsPairAsync();
        protected abstract Task FinalizeToolAsync();

        /// <summary>
        /// Runs after AlignmentSelected changes. Pre-alignment is computed only when it became
        /// true. The UI is refreshed without switching to front view or suggesting points.
        /// </summary>
        private async Task AlignmentSelectedAsync()
        {
            if (AlignmentSelected.Value)
            {
                await ApplyPointRegistrationAsync();
            }
            await SetUIStateAsync(false);
        }

        /// <summary>
        /// Does nothing for a null object or when the app cannot fetch a view for it; otherwise
        /// places that object's view in the given screen region.
        /// </summary>
        protected static async Task SetupViewAsync(ERendererPosition position, D3DApp target, eDentalObject o)
        {
            if (o.IsNull())
                return;
            var view = await target.FetchObjectAsync(o);
            if (view == null)
                return;
            view.Position = position;
        }

        protected async Task UpdateUIStateAsync()
        {
            // Alignment needs complete pairs and at least three of them: 6 or 8 points enable it,
            // while 5 or 4 do not.
            await CanAlign.SetAsync(PointRenderers.Count % 2 == 0 && PointRenderers.Count >= 6, enforce: false);
            var colorIndex = 0;
            foreach (var pointRenderer in PointRenderers)
            {
                // colorIndex >> 1 gives both points of a pair the same offset, and wrapping at 12
                // gives six distinct pair colors. For example, points 0 and 1 use Sphere12, points
                // 10 and 11 use Sphere12 + 5, and point 12 starts again at Sphere12.
                pointRenderer.CurrentToolObject = eToolObject.Sphere12 + (colorIndex >> 1);
                await pointRenderer.RefreshToStyle();
                colorIndex = (colorIndex + 1) % 12;
            }
        }

        /// <summary>
        /// Unsubscribes the point's events before disposing it so no callback reaches a disposed
        /// renderer, then records a Removed entry and recomputes CanAlign and the pair colors for
        /// the shifted list.
        /// </summary>
        protected async Task RemovePointAsync(PointRenderer p)
        {
            p.DeletedAsync.Remove(PointDeletedAsync);
            p.PointMovedAsync.Remove(PointMovedAsync);
            PointRenderers.Remove(p);
            await p.DisposeAsync();
            await AddHistoryAsync(EReason.Removed);
            await UpdateUIStateAsync();
        }

        /// <summary>
        /// Called when the user deletes a point; the rest of its pair is removed with it.
        /// </summary>
        private async Task PointDeletedAsync(RendererBase sender)
        {
            if (sender is not PointRenderer oldRenderer)
            {
                return;
            }
            var index   = PointRenderers.IndexOf(oldRenderer);
            PointRenderer? pair = null;
            // Only the last point of an odd-sized list has no partner. With 5 points, deleting
            // index 4 removes it alone, while deleting index 2 also removes index 3 (2 ^ 1).
            if((PointRenderers.Count & 1) != 1 || index != PointRenderers.Count - 1)
                pair = PointRenderers[index ^ 1];
            var oldSkipHistoryGeneration = SkipHistoryGeneration;
            try
            {
                // With a partner, the two single removals run with SkipHistoryGeneration raised,
                // and the finally block adds one RemovedPair entry. Without a partner, the flag
                // stays as it was and the Removed entry from RemovePointAsync stands.
                if (pair != null)
                {
                    SkipHistoryGeneration = true;
                }
                await RemovePointAsync(oldRenderer);
                if (pair == null)
                    return;
                if (ShowDeletionMessage && Operates)
                {
                    D3DApp.AddPopup(Resources.GetString("Step_Registration_Pair_Removed"), 10000);
                    ShowDeletionMessage = false;
                }
                // The partner is held by reference, so removing the first point, which shifts list
                // indices, does not change which renderer is removed here.
                await RemovePointAsync(pair);
            }
            finally
            {
                SkipHistoryGeneration = oldSkipHistoryGeneration;
                if (pair != null)
                {
                    await AddHistoryAsync(EReason.RemovedPair);
                }
            }
        }


        private Task PointMovedAsync(PointRenderer p)
        {
            return AddHistoryAsync(EReason.Moved);
        }

        /// <summary>
        /// Places a point on the given renderer. Nothing happens while the aligned pair is hidden,
        /// without a target renderer, or once an alignment is selected.
        /// </summary>
        protected async Task AddPointAsync(Vector3 projectedPoint, RendererBase? attachedTo)
        {
            if (!ShowAlignedPair.Value)
                return;

            if (attachedTo == null)
                return;

            if (AlignmentSelected.Value)
                return;
            var lastAttachedTo = PointRenderers.LastOrDefault()?.AttachedTo;
            // An odd count means the last point is still waiting for its partner; only then must
            // the new point go to the other object. With an even count any object may start a new
            // pair.
            if ((PointRenderers.Count & 1) == 0) lastAttachedTo = null;
            // For example, with 3 points and the third on the upper jaw, another click on the
            // upper jaw is refused with a popup and no point is added.
            if (ReferenceEquals(lastAttachedTo, attachedTo))
            {
                D3DApp.AddPopup(Resources.GetString("Step_Registration_Wrong_Side"), 10000);
                return;
            }
            // The point is added to the list before its renderer is initialised and registered. It
            // is then wired to the delete and move handlers so user edits reach the history.
            var p = new PointRenderer(attachedTo, projectedPoint, App.Current.D3DMain);
            PointRenderers.Add(p);
            await PointRenderer.InitRendererAsync(p);
            p.TooltipVisible = false;
            p.DeletedAsync.Add(PointDeletedAsync);
            p.PointMovedAsync.Add(PointMovedAsync);
            App.Current.D3DMain.Register(p);
            await AddHistoryAsync(EReason.Added);
            await UpdateUIStateAsync();
        }

        private async Task SuggestPointPairAsync(eDentalObject obj1Handle, eDentalObject obj2Handle, Vector3 dir)
        {
            // Asks the tool library for one matching point pair along dir. Only a result of
            // exactly two points is used: the first goes on obj1, the second on obj2, keeping the
            // list's pairing order.
            var results = await Tools.Tools.SuggestPoints(obj1Handle, obj2Handle, dir).WaitUntilFinishedAndGetResult();
            if (results != null && results.Length == 2)
            {
                var main = App.Current.D3DMain;

                var renderer1 = main.GetRenderer<DentalMeshRenderer>(obj1Handle);
                var renderer2 = main.GetRenderer<DentalMeshRenderer>(obj2Handle);
                await AddPointAsync(results[0], renderer1);
                await AddPointAsync(results[1], renderer2);
            }
        }

        /// <summary>
        /// Tries three suggestion directions (down, sideways, up), each adding at most one pair.
        /// History is suppressed during the attempts and a single Suggest entry is written in
        /// finally. Fewer than six points afterwards means not all three suggestions succeeded,
        /// which is reported by popup.
        /// </summary>
        private async Task SuggestCoreAsync()
        {
            var oldSkipHistoryGeneration = SkipHistoryGeneration;
            try
            {
                SkipHistoryGeneration = true;
                await SuggestPointPairAsync(GetUpperViewObject(), GetLowerViewObject(), -Vector3.UnitY);
                await SuggestPointPairAsync(GetUpperViewObject(), GetLowerViewObject(), Vector3.UnitX);
                await SuggestPointPairAsync(GetUpperViewObject(), GetLowerViewObject(), Vector3.UnitY);
                if (PointRenderers.Count < 6)
                {
                    D3DApp.AddPopup(Resources.GetString("Step_Registration_No_Suggestion"), 10000);
                }
            }
            finally
            {
                SkipHistoryGeneration = oldSkipHistoryGeneration;
                await AddHistoryAsync(EReason.Suggest);
            }
        }

        /// <summary>
        /// Arranges the views, coloring and styles for the current state. suggest also switches to
        /// front view and allows point suggestion when no points exist.
        /// </summary>
        protected async Task SetUIStateAsync(bool suggest = true)
        {
            if (!Operates)
                return;
            var main = App.Current.D3DMain;
            if (suggest)
            {
                main.SetViewProjection(D3DApp.EViewProjection.FrontView);
            }
            // After an alignment is selected, both objects share the global view so the overlap
            // can be judged. The pair is tinted only when ShowAlignedPair is true.
            if (AlignmentSelected.Value)
            {
                if (ShowAlignedPair.Value)
                {
                    await SetupViewAsync(ERendererPosition.Global, main, GetUpperViewObject());
                    await SetupViewAsync(ERendererPosition.Global, main, GetLowerViewObject());
                    await ColorAsync();
                }
                else
                {
                    foreach (var o in GetObjects())
                    {
                        await SetupViewAsync(ERendererPosition.Global, main, o);
                    }
                    await UncolorAsync();
                }
            }
            else
            {
                // Before alignment, a shown pair is split into upper and lower halves so points
                // can be clicked on each jaw separately.
                if (ShowAlignedPair.Value)
                {
                    await SetupViewAsync(ERendererPosition.UpperHalf, main, GetUpperViewObject());
                    await SetupViewAsync(ERendererPosition.LowerHalf, main, GetLowerViewObject());
                    await ColorAsync();
                }
                else
                {
                    // Before Start is clicked, two distinct non-null objects are shown together in
                    // the global view and colored. Otherwise all objects are shown globally and
                    // uncolored.
                    if (!Started.Value &&
                        !GetUpperViewObject().IsNull() &&
                        !GetLowerViewObject().IsNull() &&
                        GetUpperViewObject() != GetLowerViewObject())
                    {
                        await SetupViewAsync(ERendererPosition.Global, main, GetUpperViewObject());
                        await SetupViewAsync(ERendererPosition.Global, main, GetLowerViewObject());
                        await ColorAsync();
                    }
                    else
                    {
                        foreach (var o in GetObjects())
                        {
                            await SetupViewAsync(ERendererPosition.Global, main, o);
                        }
                        await UncolorAsync();
                    }
                }
            }

            if (suggest && Suggest && PointRenderers.Count == 0)
            {
                await SuggestCoreAsync();
            }

            // Styles depend on AlignmentSelected and ShowPair (see GetStyle), so all object and
            // point renderers are refreshed after every state change.
            foreach (var o in GetObjects())
            {
                var r = App.Current.D3DMain.GetRenderer<RendererBase>(o);
                await (r?.RefreshToStyle()).AwaitIfNonNull();
            }
            foreach (var renderer in PointRenderers)
            {
                await renderer.RefreshToStyle();
            }
        }

        /// <summary>
        /// Turns a clicked hit into a point after filtering out hits that must not create one.
        /// </summary>
        protected async Task AddPointAsync(HitTestResult hit)
        {
            if (hit.Renderer == null)
                return;
            if (BypassClickCheck)
            {
                if (hit.Renderer == null)
                    return;
                if (hit.HitMedium == EHitMedium.Hull)
                    return;
            }
            else
            {
                // Without bypass, hits on the moving object pass whatever the medium, while hits
                // on other objects are dropped when they hit nothing or only the hull.
                if (hit.Renderer.CurrentDentalObject != GetMovingObject())
                    switch (hit.HitMedium)
                    {
                        case EHitMedium.Nothing: return;
                        case EHitMedium.Hull: return;
                    }
            }

            // The hit must belong to one of this tool's objects and be a mesh renderer; its
            // object-space point is what the new PointRenderer uses.
            if (GetObjects().All(o => o != hit.Renderer.CurrentDentalObject))
                return;

            if (hit.Renderer is not DentalMeshRenderer)
                return;

            await AddPointAsync(hit.PointObjectSpace, hit.Renderer);
        }

        /// <summary>
        /// Click handler subscribed in StartToolAsync and removed in RestoreUIStateAsync; only
        /// left-button clicks add points.
        /// </summary>
        protected async Task EventDispatcher_HitTestResultChanged(HitTestResult value)
        {
            var hit = value;
            if (hit.Source.IsLeftMouseButtonClicked)
            {
                await AddPointAsync(hit);
            }
        }

        /// <summary>
        /// Clears the tint from all objects first so that only the current upper/lower pair is
        /// marked. Registration1 goes on the upper object and Registration2 on the lower, and only
        /// when both renderers exist.
        /// </summary>
        private async Task ColorAsync()
        {
            await UncolorAsync();
            var main = App.Current.D3DMain;
            var r1 = main.GetRenderer<DentalMeshRenderer>(GetUpperViewObject());
            var r2 = main.GetRenderer<DentalMeshRenderer>(GetLowerViewObject());

            if (r1 != null && r2 != null)
            {
                await r1.Registration1.SetAsync(true, false, true, true);
                await r2.Registration2.SetAsync(true, false, true, true);
            }
        }

        /// <summary>
        /// Removes both registration tints from every non-null object that has a mesh renderer.
        /// </summary>
        private async Task UncolorAsync()
        {
            var main = App.Current.D3DMain;
            foreach (var o in GetObjects())
            {
                if (o.IsNull())
                    continue;
                var r = main.GetRenderer<DentalMeshRenderer>(o);
                if (r == null)
                    continue;
                await r.Registration1.SetAsync(false, false, true, true);
                await r.Registration2.SetAsync(false, false, true, true);
            }
        }

        /// <summary>
        /// Undoes the tool's visual changes in order: reset the object pair, delete all points, put
        /// every mesh back in the global view with its world transform reset, remove the tints, and
        /// stop listening for clicks.
        /// </summary>
        protected async Task RestoreUIStateAsync()
        {
            await ResetObjectsPairAsync();

            var main = App.Current.D3DMain;
            await RemoveAllPointsAsync();

            foreach (var o in GetObjects())
            {
                if (o.IsNull())
                    continue;

                var r = main.GetRenderer<DentalMeshRenderer>(o);
                if (r == null)
                    continue;

                r.Position = ERendererPosition.Global;
                r.ResetWorldTransform();
            }

            await UncolorAsync();

            main.EventDispatcher.HitTestResultChangedAsync.Remove(EventDispatcher_HitTestResultChanged);
        }

        /// <summary>
        /// Deletes every point and returns whether any existed. Started takes the value of
        /// IsRestoring, so it stays set only during a restore.
        /// </summary>
        protected async Task<bool> RemoveAllPointsAsync()
        {
            Started.Set(IsRestoring, enforce: false);

            var hadPoint = false;
            var oldSkipHistoryGeneration = SkipHistoryGeneration;
            try
            {
                SkipHistoryGeneration = true;
                // Iterates over a copy because RemovePointAsync removes each renderer from
                // PointRenderers during the loop.
                var copy = PointRenderers.ToArray();
                foreach (var renderer in copy)
                {
                    await RemovePointAsync(renderer);
                    hadPoint = true;
                }

                PointRenderers.Clear();
                await UpdateUIStateAsync();
            }
            finally
            {
                SkipHistoryGeneration = oldSkipHistoryGeneration;
                // A RemovedAll entry is added only when at least one point was removed, so
                // clearing an empty list leaves the history unchanged.
                if (hadPoint)
                {
                    await AddHistoryAsync(EReason.RemovedAll);
                }
            }
            return hadPoint;
        }

        /// <summary>
        /// Splits the point positions into flat x,y,z float lists. Points on Dst go to dstPts and
        /// all others to srcPts, so three pairs give 9 floats in each. PreAlign computes the Dst
        /// transform from them.
        /// </summary>
        protected async Task ApplyPointRegistrationCoreAsync()
        {
            List<float> srcPts = new List<float>();
            List<float> dstPts = new List<float>();
            foreach (var renderer in PointRenderers)
            {
                if (renderer.CurrentDentalObject != Dst)
                {
                    srcPts.Add(renderer.SpherePosition.X);
                    srcPts.Add(renderer.SpherePosition.Y);
                    srcPts.Add(renderer.SpherePosition.Z);
                }
                else
                {
                    dstPts.Add(renderer.SpherePosition.X);
                    dstPts.Add(renderer.SpherePosition.Y);
                    dstPts.Add(renderer.SpherePosition.Z);
                }
            }

            var result = await Tools.Tools.PreAlign(Src, srcPts.ToArray(), Dst, dstPts.ToArray())
                .WaitUntilFinishedAndGetResult();

            // A null result leaves the previous transform and views unchanged; on success the
            // matrix moves Dst and its points through UpdateViews.
            if (result != null)
            {
                _alignPointTransformation = result.Value;
                UpdateViews(PointRenderers, GetFixedView());
                App.Current.D3DMain.CallOnGeometryUpdate();
            }
        }

        /// <summary>
        /// Does nothing unless CanAlign holds. The computation runs on the thread pool while a busy
        /// message is shown, and a Prealigned entry is added afterwards whether or not PreAlign
        /// returned a result.
        /// </summary>
        private async Task ApplyPointRegistrationAsync()
        {
            if (!CanAlign.Value)
                return;
            using var _ = new RegionByResource(@"MessageStep_Registration_PreAlign");
            await Task.Run(async () => { await ApplyPointRegistrationCoreAsync(); });
            await AddHistoryAsync(EReason.Prealigned);
        }

        protected async Task ApplyAlignMeshesCoreAsync()
        {
            // Fine alignment starts from the current point-based transform.
            var result = await Tools.Tools.FineAlign(Src, Dst,
                                _alignPointTransformation.ToArray())
                                .WaitUntilFinishedAndGetResult();
            if (result != null)
            {
                // On success the stored transform returns to Identity, so UpdateViews shows Dst
                // untransformed. The result is instead passed to TransformObjectAsync of each
                // point on Dst, and Dst is fetched again before the geometry update.
                _alignPointTransformation = Matrix4x4.Identity;
                UpdateViews(PointRenderers, GetFixedView());
                foreach (var renderer in PointRenderers)
                {
                    if (renderer.CurrentDentalObject == Dst)
                    {
                        await renderer.TransformObjectAsync(result.Value);
                    }
                }
                if (!Dst.IsNull())
                {
                    await App.Current.D3DMain.FetchObjectAsync(Dst);
                }
                App.Current.D3DMain.CallOnGeometryUpdate();
            }
        }

        /// <summary>
        /// Closes any pending popup, runs fine alignment on the thread pool under a busy message,
        /// then adds a FineAligned entry.
        /// </summary>
        protected async Task ApplyAlignMeshesAsync()
        {
            D3DApp.RemovePopup(ref PopupID);
            using var _ = new RegionByResource(@"MessageStep_Registration_FineAlign");
            await Task.Run(async () => { await ApplyAlignMeshesCoreAsync(); });

            await AddHistoryAsync(EReason.FineAligned);
        }

        private async Task ApplyAlignMeshImplAsync()
        {
            await ApplyAlignMeshesAsync();
        }

        /// <summary>
        /// Auto alignment ignores clicked points, so all of them are removed first. UpdateViews
        /// then gets an empty list because no point renderers remain to move.
        /// </summary>
        protected async Task AutoAlignMeshesCoreAsync()
        {
            await RemoveAllPointsAsync();
            // Passed unchanged to AutoAlign as its wait-time parameter.
            const uint PARAM_waitTime = 70;
            var result = await Tools.Tools.AutoAlign(Src, Dst, PARAM_waitTime)
                                .WaitUntilFinishedAndGetResult();

            if (result != null)
            {
                _alignPointTransformation = result.Value;
                UpdateViews(new List<PointRenderer>(), GetFixedView());
                if (!Dst.IsNull())
                {
                    await App.Current.D3DMain.FetchObjectAsync(Dst);
                }
                App.Current.D3DMain.CallOnGeometryUpdate();
            }
        }

        protected async Task AutoAlignMeshesAsync()
        {
            D3DApp.RemovePopup(ref PopupID);
            using var _ = new RegionByResource(@"MessageStep_Registration_AutoAlign");
            // AlignmentSelected is set before the computation so the views switch to the overlaid
            // layout. Its change callback runs the point pre-alignment only if CanAlign is true,
            // which cannot be the case once RemoveAllPointsAsync has run.
            await AlignmentSelected.SetAsync(true);
            await Task.Run(async () => { await AutoAlignMeshesCoreAsync(); });

            await AddHistoryAsync(EReason.AutoAligned);
        }

        private async Task AutoAlignMeshImplAsync()
        {
            await AutoAlignMeshesAsync();
        }

        /// <summary>
        /// Marks the tool as started so SetUIStateAsync leaves the initial colored overlay and
        /// shows all objects globally, switching to front view.
        /// </summary>
        protected async Task StartClickImplAsync()
        {
            Started.Set(true);
            await SetUIStateAsync();
        }

        /// <summary>
        /// Skips the reset and the front-view switch when the aligned pair is already shown. It
        /// subscribes the click handler last, after the views are in place.
        /// </summary>
        protected async Task StartToolAsync()
        {
            if (Operates)
                return;

            Operates = true;

            using (new RegionByResource(@"MessageStep_Registration_Initialize"))
            {
                ShowDeletionMessage = true;
                var reset = ! ShowAlignedPair.Value;
                if(reset)
                    await ResetObjectsPairAsync();
                await SetUIStateAsync(reset);
                var main = App.Current.D3DMain;
                main.EventDispatcher.HitTestResultChangedAsync.Add(EventDispatcher_HitTestResultChanged);
            }
        }

        /// <summary>
        /// Clears any world transform left on Src and Dst after base initialisation, so each
        /// session starts unaligned.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            using (new RegionByResource(@"MessageStep_Registration_Initialize"))
            {
                await base.InitializeAsync();
                App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(Src)?.SetWorldTransform(Matrix4x4.Identity);
                App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(Dst)?.SetWorldTransform(Matrix4x4.Identity);
            }
        }

        /// <summary>
        /// Teardown order: the derived addon hook, then the visual restore (which unsubscribes
        /// clicks), then FinalizeToolAsync, and finally one more pair reset outside the busy
        /// region.
        /// </summary>
        protected async Task StopToolAsync()
        {
            if (!Operates)
                return;

            Operates = false;

            using (new RegionByResource(@"MessageStep_Registration_Uninitialize"))
            {
                await DisposeAddonAsync();
                await RestoreUIStateAsync();
                await FinalizeToolAsync();
            }

            await ResetObjectsPairAsync();
        }

        /// <summary>
        /// History stays suppressed while the tool stops, so teardown steps add no entries; the
        /// flag is then cleared rather than restored to its previous value.
        /// </summary>
        public override async Task UninitializeAsync(bool cleanupVisualization)
        {
            SkipHistoryGeneration = true;
            await StopToolAsync();
            SkipHistoryGeneration = false;
            await base.UninitializeAsync(cleanupVisualization);
        }

        /// <summary>
        /// Each show or hide starts with Identity alignment and default Src and Dst. Start and stop
        /// run with history suppressed, and the flag is cleared before the base handler runs.
        /// </summary>
        public override async Task OnVisibilityChanged(bool show)
        {
            _alignPointTransformation = Matrix4x4.Identity;
            Src = default;
            Dst = default;
            SkipHistoryGeneration = true;
            if (show)
            {
                await StartToolAsync();
            }
            else
            {
                await StopToolAsync();
            }
            SkipHistoryGeneration = false;
            await base.OnVisibilityChanged(show);
        }

        /// <summary>
        /// Points owned by this tool stay grabbable; the flag passed to Style is the negation of
        /// AlignmentSelected, so their style changes once an alignment is selected.
        /// </summary>
        public override Style GetStyle(RendererBase r)
        {
            if (r is PointRenderer && PointRenderers.Contains(r))
            {
                return new Style(!AlignmentSelected.Value) { CanGrab = true };
            }
            else
                return base.GetStyle(r);
        }

        /// <summary>
        /// Fixed and moving objects are always grabbable and visible; other registration objects
        /// take their style flag from the negation of ShowPair, and anything else falls back to the
        /// base style.
        /// </summary>
        public override Style GetStyle(eDentalObject o)
        {
            if (o == GetFixedObject())
                return Style.GrabbableVisible;
            if (o == GetMovingObject())
                return Style.GrabbableVisible;
            if(GetObjects().Contains(o))
                return new Style(!ShowPair.Value);

            return base.GetStyle(o);
        }

        /// <summary>
        /// Returns an empty string for any reason without a case here.
        /// </summary>
        protected static string GetHistoryCode(EReason reason)
        {
            var code = string.Empty;
            switch (reason)
            {
                case EReason.Added:
                    code = @"HistoryItem_RegistrationTool_PointAdded";
                    break;
                case EReason.ChangedJaws:
                    code = @"HistoryItem_RegistrationTool_ChangedJaws";
                    break;
                case EReason.FineAligned:
                    code = @"HistoryItem_RegistrationTool_Finealigned";
                    break;
                case EReason.Moved:
                    code = @"HistoryItem_RegistrationTool_PointMoved";
                    break;
                case EReason.Prealigned:
                    code = @"HistoryItem_RegistrationTool_Prealigned";
                    break;
                case EReason.Removed:
                    code = @"HistoryItem_RegistrationTool_PointRemoved";
                    break;
                case EReason.RemovedAll:
                    code = @"HistoryItem_RegistrationTool_PointsRemoved";
                    break;
                case EReason.Suggest:
                    code = @"HistoryItem_RegistrationTool_PointsSuggested";
                    break;
                case EReason.RemovedPair:
                    code = @"HistoryItem_RegistrationTool_PairRemoved";
                    break;
                case EReason.JoinedVestibulars:
                    code = @"HistoryItem_RegistrationTool_JoinedVestibulars";
                    break;
            }
            return code;
        }

        /// <summary>
        /// Hook for derived tools, called first in StopToolAsync; the default does nothing.
        /// </summary>
        protected virtual Task DisposeAddonAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies the stored alignment to Dst and identity to Src. Each given point follows the
        /// renderer it is attached to, so points on Dst move with that mesh. Then all three views
        /// get the same view matrix.
        /// </summary>
        private void UpdateViews(List<PointRenderer> renderers, ViewSettings view)
        {
            var app = App.Current.D3DMain;
            app.GetRenderer<DentalMeshRenderer>(Dst)?.SetWorldTransform(_alignPointTransformation);
            app.GetRenderer<DentalMeshRenderer>(Src)?.SetWorldTransform(Matrix4x4.Identity);

            var jaw2Renderer = App.Current.D3DMain.GetRenderer<DentalMeshRenderer>(Dst);
            foreach (var renderer in renderers)
            {
                renderer.SetWorldTransform(ReferenceEquals(renderer.AttachedTo, jaw2Renderer) ? _alignPointTransformation : Matrix4x4.Identity);
            }

            app.GlobalView.View = app.LowerHalfView.View = app.UpperHalfView.View = view.View;
        }

        /// <summary>
        /// Saves the selection flag, the three view matrices and the point list under their tags;
        /// RestoreToolStateAsync reads the same tags back.
        /// </summary>
        protected override void CollectOptionalParameters(Dictionary<string, object> parameters)
        {
            base.CollectOptionalParameters(parameters);
            var main = App.Current.D3DMain;
            parameters.AddOrReplaceNoCase(TagAlignmentSelected, AlignmentSelected);
            parameters.AddOrReplaceNoCase(TagView, main.GlobalView.View);
            parameters.AddOrReplaceNoCase(TagView1, main.LowerHalfView.View);
            parameters.AddOrReplaceNoCase(TagView2, main.UpperHalfView.View);
            parameters.AddOrReplaceNoCase(TagPoints, PointList4History);
        }

        protected override async Task RestoreToolStateAsync(RestoreToolStateMessage e)
        {
            var main = App.Current.D3DMain;
            
            // Each view falls back to its current matrix when the tag is missing or cannot be
            // parsed.
            e.ParseSafely(TagView, out Matrix4x4 m, main.GlobalView.View);
            main.GlobalView.View = m;
            e.ParseSafely(TagView1, out m, main.LowerHalfView.View);
            main.LowerHalfView.View = m;
            e.ParseSafely(TagView2, out m, main.UpperHalfView.View);
            main.UpperHalfView.View = m;

            var view1 = main.GetRenderer<DentalMeshRenderer>(GetUpperViewObject());
            var view2 = main.GetRenderer<DentalMeshRenderer>(GetLowerViewObject());
            e.ParseSafely(TagPoints, out List<RegistrationPoint>? points);
            if(e?.OldHistoryFormat is true && points != null)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    var point = points[i];
                    // Migration of deleted dental jaws.
                    point.DentalObject = point.DentalObject.Migrate();
                    points[i] = point;
                }
            }
            // Points are replayed through AddPointAsync, so its guards and pair alternation apply.
            // A point whose object matches the lower view's object goes there, and every other
            // point goes to the upper view.
            if (points != null && view1 != null && view2 != null)
            {
                foreach (var point in points)
                {
                    var renderer = view1!;
                    if (point.DentalObject == view2!.CurrentDentalObject)
                    {
                        renderer = view2;
                    }
                    await AddPointAsync(point.SpherePosition, renderer);
                }
            }

            // AlignmentSelected is restored only after the points, because AddPointAsync refuses
            // new points while an alignment is selected.
            e.ParseSafely(TagAlignmentSelected, out bool b, false, Conversions.AsBool);
            await AlignmentSelected.SetAsync(b);

            e.ParseSafely(TagFineAlignment, out b, false, Conversions.AsBool);
            if (b)
            {
                await ApplyAlignMeshesAsync();
            }
        }
    }
}
