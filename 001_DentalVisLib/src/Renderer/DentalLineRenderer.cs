/*
 * Draws a polyline over a reference mesh. The line is closed when the handle carries the PLINE
 * flag, and each control point is a DentalPointRenderer held by a Polyline helper that also builds
 * the connector geometry. LoadObjectAsync fetches the point handles and calls AddRegionAsync,
 * which swaps in a new Polyline; AddRefinedPointsAsync then simplifies the core line and
 * regenerates buffers under a lock. Point renderers report moves, releases and deletions through
 * subscribed handlers, which rebuild the geometry and raise ChangedAsync or the static
 * ContentChangedAsync. Whole-line grabbing records _origin at grab start, and each later move
 * reprojects every point by the screen offset onto the projection mesh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.VisLib.Core;
using Dental.VisLib.Messages;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;
using static Dental.VisLib.Core.Tools;

namespace Dental.VisLib.Renderer
{

    public class DentalLineRenderer : DentalObjectRenderer
    {
        public const float DefaultLineThickness = 4.0f;
        /// <summary>
        /// Fixed at construction from the PLINE flag. Only closed lines can be hit on their
        /// boundary in screen space or dragged as a whole, and LoadObjectAsync passes this value as
        /// the closed flag of the region.
        /// </summary>
        private readonly bool _closedLine;
        /// <summary>
        /// Makes connector generation and buffer regeneration in AddRefinedPointsAsync one step, so
        /// two refinements cannot interleave.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Click position in rendering coordinates, set at grab start and reset after each
        /// committed move, so every offset is measured from the last applied position.
        /// </summary>
        private Point _origin;
        /// <summary>
        /// Null until AddRegionAsync first runs, which is why most members reach it through
        /// null-conditional access; it is replaced as a whole with Interlocked.Exchange.
        /// </summary>
        private Polyline _polyline;
        /// <summary>
        /// Last result of ScreenSpaceHitTest, or null. HitTest raises its Distance to
        /// float.MaxValue whenever a point or line-body hit is found.
        /// </summary>
        private HitTestResult _ssHit;
       /// <summary>
       /// Signals that the polyline data changed.
       /// </summary>
        public readonly AsyncEventHandler ChangedAsync = new AsyncEventHandler();
        /// <summary>
        /// Correspond to Position changed in the polyline structure.
        /// </summary>
        public static readonly AsyncEventHandler<ContentChangedArgs> ContentChangedAsync = new AsyncEventHandler<ContentChangedArgs>();
        /// <summary>
        /// Polyline is always this renderer's handle. Source is the affected point, the line itself
        /// on whole-line release, or Null when a release comes without a renderer.
        /// </summary>
        public struct ContentChangedArgs
        {
            public eDentalObject Polyline;
            public eDentalObject Source;
            public EActionTaken Action;

        }
        /// <summary>
        /// Initialised directly, so the default does not pass through the Thickness setter and does
        /// not touch HasLocalTransparency.
        /// </summary>
        private float _thickness = DefaultLineThickness;

        public DentalLineRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle, refHandle, target)
        {
            LineMode = true;
            _closedLine = handle.HasFlag(eDentalObject.PLINE);
        }

        /// <summary>
        /// The null-conditional call yields a null task when no polyline exists yet, and
        /// AwaitIfNonNull then awaits nothing.
        /// </summary>
        protected override async Task OnOpacityChangedAsync()
        {
            await base.OnOpacityChangedAsync();
            // polyline may not be instantiated, but there may be the call about Opacity or IsVisible
            // so solve it this way
            await (_polyline?.SetVisibilityAsync(IsVisible)).AwaitIfNonNull();
        }

        protected override async Task OnCanGrabChangedAsync()
        {
            await base.OnCanGrabChangedAsync();
            // polyline may not be instantiated, but there may be the call about CanGrab
            // so solve it this way
            await (_polyline?.SetCanGrabAsync(CanGrab)).AwaitIfNonNull();
        }


        protected override async Task InternalDisposeAsync(bool disposeManagedResources)
        {
            // because the polyline owns the subrenderers, we have to release it first.
            await (_polyline?.DisposeAsync()).AwaitIfNonNull();
            await base.InternalDisposeAsync(disposeManagedResources);
        }

        /// <summary>
        /// The polyline's own rendering runs only for grabbable lines; the line buffers themselves
        /// are drawn in the transparent pass.
        /// </summary>
        protected override void DoRenderOpaqueParts()
        {
            if (CanGrab)
            {
                _polyline?.Render(ReferenceDentalObject);
            }
        }

        /// <summary>
        /// PatchMaterialForThickLines may adjust the width and decides whether thick-line mode is
        /// used. The depth offset scales with the width, so a width of 4 gives -0.0004.
        /// Target.ThickLines is restored after drawing, so other renderers see the previous mode.
        /// </summary>
        protected override void DoRenderPossiblyTransparentParts()
        {
            float thickLineWidth = Thickness;
            bool thickLines = PatchMaterialForThickLines(ref thickLineWidth);
            SetMatrixConversion(-0.0001f * thickLineWidth);
            bool oldmode = Target.ThickLines;
            Target.ThickLines = thickLines;
            DrawBuffers(null);
            Target.ThickLines = oldmode;
        }

        /// <summary>
        /// Returns an empty string on success or when no update is needed, "Error" when no point
        /// handles come back, and a localized message on an exception. Any non-blank message is
        /// also written to the running log.
        /// </summary>
        public override async Task<string> LoadObjectAsync()
        {
            string errMsg = string.Empty;
            if (!ShouldUpdate()) return errMsg;
            try
            {
                eDentalObject[] result = await GetPolylinePointHandles(CurrentDentalObject).WaitUntilFinishedAndGetResult();
                if (result != null)
                {
                    // Regions loaded here are never filled. The control points are placed first,
                    // then the connectors are refined from the core line.
                    await AddRegionAsync(result, _closedLine, false, ReferenceDentalObject);
                    await AddRefinedPointsAsync(CurrentDentalObject, _polyline);
                }
                else
                {
                    errMsg = "Error";
                }
            }
            catch (Exception e)
            {
                errMsg = Resources.GetString("ErrorShowPoint", e.Message);
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(errMsg))
                {
                    RunningLog.Instance.WriteLine("{1}.{2}: {0}", errMsg, nameof(DentalLineRenderer), nameof(LoadObjectAsync));
                }
            }
            return errMsg;
        }
       
        /// <summary>
        /// Handles three cases in order. A screen-space point hit owned by another renderer is
        /// forwarded to that renderer. A hit on this line's body inserts a new point at the click's
        /// projection onto the reference mesh and returns POINT_ON_LINE. Otherwise a closed line
        /// that can be grabbed as a whole stores the click origin for the following moves, and NONE
        /// is returned.
        /// </summary>
        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            if ((source.HitTestResult != null) &&
                !ReferenceEquals(this, source.HitTestResult.Renderer) && (EHitMedium.SCREEN_SPACE_POINT == source.HitTestResult.HitMedium))
            {
                // #FI5150 - we want to grab screen space points only for the sides of this polyline and from point renderers
                return await source.HitTestResult.Renderer.MouseGrabStartAsync(source); // select corresponding point of a line
            }

            if ((source.HitTestResult != null) &&
                ReferenceEquals(this, source.HitTestResult.Renderer) && (EHitMedium.POINT_ON_LINE == source.HitTestResult.HitMedium))
            {
                // If the click does not project onto the reference object, the mesh warning is
                // shown and control falls through to the whole-line check.
                HitTestResult projectionRes = Target.GetHit(new[] { ReferenceDentalObject }, source);
                D3DApp.HideMeshWarning();
                if (projectionRes != null)
                {
                    // A missing result becomes the default handle, which the IsNull check filters
                    // out, so no renderer is created for it.
                    eDentalObject addedPoint = (await AddPolylinePoint(CurrentDentalObject, projectionRes.PointObjectSpace)
                        .WaitUntilFinishedAndGetResult()).GetValueOrDefault();
                    if (!addedPoint.IsNull())
                    {
                        await AddDentalPointAsync(addedPoint, ReferenceDentalObject);
                        await AddRefinedPointsAsync(CurrentDentalObject, _polyline);
                    }

                    this.SetTooltipVisibility();
                    return EHitMedium.POINT_ON_LINE;
                }
                else
                {
                    D3DApp.ShowMeshWarning(Target, ReferenceDentalObject);
                }
            }
            if (_closedLine && CanGrabAsAWhole)
            {
                _origin = source.ClickPointRendering;
                _polyline.PushWorld();
            }
            return EHitMedium.NONE;
        }

        /// <summary>
        /// Takes the screen-space median of the polyline, converts it to pixels and replays it as
        /// an interaction at that pixel, so r is set onto the mesh under the line's centre.
        /// </summary>
        public async Task AlignWithCenterAsync(DentalPointRenderer r)
        {
            Vector3 center = _polyline.GetScreenSpaceMedian(ExtFromObjectToScreen);
            center = ToPixelSpace(center);
            await r.SetPointToMeshAsync(new InteractionSource(Target, new(center.X, center.Y)));
        }

        /// <summary>
        /// Old Grab ~ Allows user to move the Polyline.
        /// We make velbase projection of all points and let user to move the polyline.
        /// After that, we make projections just out of mouse gragg, because we want to have the polyline above the given mesh.
        /// </summary>
        public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            return MouseGrabMoveCoreAsync(source, CurrentDentalObject, ReferenceDentalObject);
        }

        /// <summary>
        /// Acts only on the final event of a drag. Each stored point is transformed from object to
        /// screen to pixel space, shifted by the drag offset and hit-tested on the GPU against the
        /// projection renderers. For example, origin (100,50) and click (110,45) give offset
        /// (10,-5,0), so every point moves 10 pixels in X and -5 in Y before being projected back
        /// onto the mesh.
        /// </summary>
        public async Task<bool> MouseGrabMoveCoreAsync(InteractionSource source, eDentalObject polylineObject, eDentalObject projectionObject)
        {
            // Intermediate drag events report success without moving anything.
            if (!source.LastOne) return true;

            // #FI5150 the polyline should not go under the mesh
            RendererBase[] projectors = Target.GetRendererForProjection(new[] { projectionObject });
            bool ret = false;
            Vector3 offset = new Vector3((float)(source.ClickPointRendering.X - _origin.X),
                                         (float)(source.ClickPointRendering.Y - _origin.Y), 
                                         0);

            // A zero offset leaves the line unchanged and returns false.
            if (offset != Vector3.Zero)
            {
                Vector3[] points = await GetPolyline(polylineObject);
                if (points == null)
                    return false;

                bool anySkipped = false;
                List<Vector3> cPoints = new List<Vector3>();
                foreach (Vector3 pPoint in points)
                {
                    Vector3 worldSpace = pPoint;
                    worldSpace = Vector4.Transform(new Vector4(worldSpace, 1.0f), ExtFromObjectToScreen).XYZ();
                    worldSpace = ToPixelSpace(worldSpace);

                    worldSpace += offset;
                    
                    Target.HitTestOnGPU(new InteractionSource(Target, new(worldSpace.X, worldSpace.Y)), projectors);
                            
                    bool anyhit = false;
                    // The first projector that reports a hit adds the point, so each source point
                    // yields exactly one point.
                    foreach (RendererBase p in projectors)
                    {
                        HitTestResult hit = p.GetFirstHit();
                        if (hit != null)
                        {
                            anyhit = true;
                            Vector3 newpoint = hit.PointObjectSpace;

                            cPoints.Add(newpoint);
                            break;
                        }
                    }
                            
                    // The original point is kept as a placeholder, but the flag blocks the commit
                    // below, so the line is moved only when every point lands on a projector.
                    if (!anyhit)
                    {
                        anySkipped = true;
                        cPoints.Add(pPoint);
                    }
                }
                // On success the origin is reset and the parent region, if any, is notified. The
                // control points and the polyline are refreshed whenever the commit was attempted,
                // even if SetPolyline did not succeed.
                if (!anySkipped)
                {
                    DispatchedParallelTask task1 =
                        SetPolyline(polylineObject, cPoints, projectionObject, true);
                    await task1.WaitUntilFinished();
                    if (task1.Succeeded)
                    {
                        _origin = source.ClickPointRendering;
                        await ((Parent as DentalPointRegionRenderer)?.PolylineChangedAsync()).AwaitIfNonNull();
                        ret = true;
                    }
                    await (_polyline?.UpdateControlPointsAsync(polylineObject)).AwaitIfNonNull();
                    await UpdatePolylineAsync();
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates a renderer and links to the sub-renderer.
        /// </summary>
        private async Task AddDentalPointAsync(eDentalObject addedPoint, eDentalObject referenceDentalObject)
        {
            // Null handles get the NULL tool and all others get PLINE, the same rule
            // AddRegionAsync uses for new point renderers.
            eToolObject tool = addedPoint == eDentalObject.Null ? eToolObject.NULL : eToolObject.PLINE;
            DentalPointRenderer p = await InitRendererAsync(new DentalPointRenderer(addedPoint, referenceDentalObject, Target, SphereRenderer.EType.Normal)
            {
                CurrentToolObject = tool
            });
            Link(this, p);
            if (p == null)
            {
                return;
            }

            await p.RefreshToStyle(new Style(IsVisible) { CanGrab = CanGrab }, false); // no gui refresh
            // These are the same three subscriptions AddRegionAsync makes, and OnPointDeletedAsync
            // removes all three.
            p.PositionChangedAsync.Add(GrabSphereChangedAsync);
            p.OnMouseGrabReleasedAsync.Add(OnPointReleasedAsync);
            p.DeletedAsync.Add(OnPointDeletedAsync);

            _polyline?.AddPoint(p);

            await ContentChangedAsync.InvokeAsync(new ContentChangedArgs { 
                Polyline = CurrentDentalObject,
                Source = p.CurrentDentalObject,
                Action = EActionTaken.Added });

            await UpdatePolylineAsync();
        }

        /// <summary>
        /// One of the grab spheres were changed, redraw the polyline
        /// </summary>
        private async Task GrabSphereChangedAsync(Vector3 projection)
        {

            await UpdatePolylineAsync();
        }

        /// <summary>
        /// Update the core polyline, notify owners
        /// </summary>
        private async Task OnPointReleasedAsync(SphereRenderer r)
        {
            await ContentChangedAsync.InvokeAsync(new ContentChangedArgs {
                Polyline = CurrentDentalObject,
                Source = r?.CurrentDentalObject ?? eDentalObject.Null,
                Action = EActionTaken.Changed });
        }

        /// <summary>
        /// Geometry is refined before ChangedAsync fires, so listeners see the rebuilt connectors;
        /// functional links are updated last.
        /// </summary>
        public async Task UpdatePolylineAsync()
        {
            await AddRefinedPointsAsync(CurrentDentalObject, _polyline);
           
            await ChangedAsync.InvokeAsync();
            Tools.UpdateFunctionalLinks();
        }

        public override async Task MouseGrabReleasedAsync(InteractionSource source)
        {
            // Hidden lines neither notify nor rebuild on release.
            if (!IsVisible) return;
            await ContentChangedAsync.InvokeAsync(new ContentChangedArgs
            {
                Polyline = CurrentDentalObject,
                Source = CurrentDentalObject,
                Action = EActionTaken.Changed
            });
            await UpdatePolylineAsync();
        }

        /// <summary>
        /// Used by pointregion constructor, not linking points here, since they are already local
        /// by GUI.
        /// </summary>
        internal async Task AddRegionAsync(eDentalObject[] points, bool closed, bool filled, eDentalObject referenceDentalObject)
        {
            // An empty array returns at once and leaves the current polyline in place.
            if (!points.Any()) return;
            Polyline tmp = new Polyline(closed, filled);

            Style codeStyle = new Style(IsVisible) { CanGrab = CanGrab };

            foreach (eDentalObject pt in points)
            {
                DentalPointRenderer p;
                // Values that match a named eDentalObject member are treated as existing handles:
                // they are mapped to this line and their renderer comes from the factory. The
                // line's own handle is skipped. Any other value gets a freshly initialised point
                // renderer.
                if (Enum.IsDefined(typeof(eDentalObject), pt))
                {
                    // handle value
                    if (CurrentDentalObject == pt)
                    {
                        continue;
                    }
                    RendererFactory.AddMapping(pt, CurrentDentalObject);
                    RendererBase r = await RendererFactory.GetDentalRendererForAsync(Target, pt, referenceDentalObject);
                    p = r as DentalPointRenderer;
                    // Renderers from the factory are restyled only when this line is grabbable;
                    // fresh renderers are always restyled.
                    if (CanGrab && p != null)
                    {
                        await p.RefreshToStyle(codeStyle, false); // no gui refresh
                    }
                }
                else
                {
                    eToolObject tool = pt == eDentalObject.Null ? eToolObject.NULL : eToolObject.PLINE;
                    p = await InitRendererAsync(new DentalPointRenderer(pt, referenceDentalObject, Target, SphereRenderer.EType.Normal)
                    {
                        CurrentToolObject = tool
                    });

                    await p.RefreshToStyle(codeStyle, false); // no gui refresh
                }
                if (p != null)
                {
                    p.PositionChangedAsync.Add(GrabSphereChangedAsync);
                    p.DeletedAsync.Add(OnPointDeletedAsync);
                    p.OnMouseGrabReleasedAsync.Add(OnPointReleasedAsync);
                    Link(this, p);
                    tmp.AddPoint(p);
                }
            }

            // The new polyline is built completely before it replaces the old one, and the
            // replaced instance is disposed afterwards.
            Polyline prev = Interlocked.Exchange(ref _polyline, tmp);
            if ((prev != tmp) && (prev != null))
            {
                await prev.DisposeAsync();
            }
        }

        /// <summary>
        /// Ignored while this renderer is being disposed. Otherwise the handlers are detached first
        /// so the point no longer calls back. A point that is not yet disposed is removed from the
        /// polyline, and the geometry is rebuilt and Deleted raised only if the line still exists
        /// in the core. Once the type check passes, the point is disposed on every path.
        /// </summary>
        private async Task OnPointDeletedAsync(RendererBase sender)
        {
            // Applications delete -> core send notify -> dispose -> line target owner dispose
            if (IsDisposing || IsDisposed) return;
            if (!(sender is DentalPointRenderer p))
            {
                return;
            }
            try
            {
                // Hot fix for Desktop App crashes (in HitTest)
                p.DeletedAsync.Remove(OnPointDeletedAsync);
                p.PositionChangedAsync.Remove(GrabSphereChangedAsync);
                p.OnMouseGrabReleasedAsync.Remove(OnPointReleasedAsync);
                
                if (!p.IsDisposed)
                {
                    _polyline?.RemovePoint(p);

                    if (CurrentDentalObject.ExistsInSm())
                    {
                        await AddRefinedPointsAsync(CurrentDentalObject, _polyline);
                        await ContentChangedAsync.InvokeAsync(new ContentChangedArgs
                        {
                            Polyline = CurrentDentalObject,
                            Source = p.CurrentDentalObject,
                            Action = EActionTaken.Deleted
                        });
                        await UpdatePolylineAsync();
                    }
                }
            }
            finally
            {
                await p.DisposeAsync();
            }

        }

        /// <summary>
        /// Computes region based on given eDentalObjects, resample them and add them to the actual region
        /// </summary>
        internal async Task AddRefinedPointsAsync(eDentalObject line, Polyline region)
        {
            // Simplify
            Vector3[] points = await  Simplify(line, 0.1f);

            if (points != null && points.Any())
            {
                lock (_lockObject)
                {
                    // refine
                    region?.GenerateConnectors(points, this);

                    // regenerate buffers
                    GenerateGeometry();
                }
            }
        }

        /// <summary>
        /// Returns nothing for hidden or non-grabbable lines. A polyline hit takes precedence over
        /// this renderer's own geometry. A hit on the line body is relabelled POINT_ON_LINE, which
        /// MouseGrabStartAsync uses to insert a new point.
        /// </summary>
        public override HitTestResult HitTest()
        {
            if (!IsVisible || !CanGrab)
            {
                return null;
            }

            HitTestResult res = _polyline?.HitTest();

            if (res != null)
            {
                if (_ssHit != null) _ssHit.Distance = float.MaxValue;
                return res;
            }

            res = base.HitTest();
            if (res != null)
            {
                if (_ssHit != null) _ssHit.Distance = float.MaxValue;
                this.SetTooltipVisibility();
                res.HitMedium = EHitMedium.POINT_ON_LINE;
            }

            return res;
        }

        private void SetTooltipVisibility()
        {
            TooltipVisible = true;
        }

        public override async Task MouseMoveAsync(InteractionSource source)
        {
            // Hover is set only for visible, grabbable lines, while MouseHideAsync always clears
            // it.
            if (!IsVisible || !CanGrab) return;
            await IsHovered.SetAsync(true);
        }

        public override async Task MouseHideAsync()
        {
            await IsHovered.SetAsync(false);
        }

        public override void AdjustInScreenSpace(Ray r)
        {
            if (!IsVisible || !CanGrab)
            {
                return;
            }
            _polyline?.AdjustInScreenSpace(r);
        }

        /// <summary>
        /// A boundary hit at distance 0 is produced only for visible, grabbable, closed lines that
        /// can be grabbed as a whole and whose polyline passes its screen-space test. A miss stores
        /// null in _ssHit.
        /// </summary>
        public override HitTestResult ScreenSpaceHitTest(Ray r)
        {
            HitTestResult result = IsVisible && CanGrab && _closedLine && CanGrabAsAWhole && ( _polyline?.ScreenSpaceTest(r.Position, ExtFromObjectToScreen) ?? false) ? 
                new HitTestResult { Renderer = this, Distance = 0.0f, HitMedium = EHitMedium.LINE_BOUNDARY } : null ;
            _ssHit = result;
            return result;
        }


        /// <summary>
        /// Writes each control point as an OBJ vertex line using invariant culture, so (1.5, 2, 0)
        /// becomes "v 1.5 2 0". The text is ASCII-encoded and saved on a background task as
        /// polyline.obj in an "obj" folder of the project folder. Exceptions from building and from
        /// saving are swallowed.
        /// </summary>
        public void SavePolylineToOBJ()
        {
            try
            {
                string lines = _polyline.GetControlPoints().Aggregate("", (current, item) => current + "v " + item.X.ToString(CultureInfo.InvariantCulture) + " " + item.Y.ToString(CultureInfo.InvariantCulture) + " " + item.Z.ToString(CultureInfo.InvariantCulture) + "\n");


                byte[] data = System.Text.Encoding.ASCII.GetBytes(lines);

                AsyncTasks.FireAndForget(Task.Run(async () =>
                {
                    try
                    {
                        await DataStorage.SaveBinary(
                                                    await DataStorage.CreateOrOpenExistingFolder(DataStorage.ProjectFolder.Value,
                                                                                                 "obj"),
                                                                                              "polyline.obj",
                                                                                              data.ToArray());
                    }
                    catch
                    {
                        // ignored
                    }
                }));
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Local transparency is on only for thicknesses above 1.0, so 1.0 turns it off and 4.0
        /// turns it on. The value is read as the draw width in the transparent pass.
        /// </summary>
        public float Thickness
        {
            get => _thickness;
            set
            {
                _thickness = value;
                HasLocalTransparency = (_thickness > 1.0f);
            }
        }

        /// <summary>
        /// Ambient occlusion is supported only in the opaque pass.
        /// </summary>
        public override bool SupportSSAO(bool opaqueMode) => opaqueMode;
        public override bool CanBeFocused => true;
    }
}
