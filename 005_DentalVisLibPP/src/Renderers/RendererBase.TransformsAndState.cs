/*
 * Turns pointer drags into new world matrices for a renderer, and holds its selection, style and
 * display state. GetCoordinates maps the last grab point and the current pointer into clip space.
 * It unprojects both at the depth of the grab hit and returns the pivot and rotation axis in world
 * and global frames. ComputeArcRotation, the two ComputeArcTranslation overloads and
 * ComputeScaling take those values and return a changed world matrix, while RotateFromTo and
 * RotateFromToV build the rotation between two directions. The state flags feed SetStyleAsync,
 * which picks one style name by a fixed priority; RefreshToStyle then combines StyleManager,
 * view-model and code styles for that name before applying them.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Interaction;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using SharpGen.Runtime;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml.Resources;
using Microsoft.UI.Xaml.Shapes;
using Vortice.Direct3D11;
using Vortice.Mathematics;
using Vortice.DXGI;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.Utils.MVVM;

namespace Dental.VisLibPP.Renderers
{
    public abstract partial class RendererBase : IRendererBase, IRenderer, Dental.Utils.Core.IAsyncDisposable
    {
        /// <summary>
        /// Derives the drag between _lastGrab and source and writes the unprojected points into
        /// both GlobalHitPoint fields; _lastGrab.HitTestResult must be set. diff is measured in
        /// interface units divided by half the target size. For example, with Width 800 (half 400),
        /// a move from x=200 to x=600 gives 0.5 to 1.5, so diff.X = 1 * DPIScale.
        /// </summary>
        private void GetCoordinates(InteractionSource source, out Vector2 diff, out Matrix4x4 local2World, out Matrix4x4 world2Global, out Matrix4x4 global2World, out Vector3 local0Global, out Vector3 local1Global, out Vector3 localPivotPointGlobal, out Vector3 localPivotPointWorld, out Vector3 localRotationAxisGlobal, out Vector3 localRotationAxisWorld)
        {
            Vector2 half = new Vector2(Target.Width, Target.Height) / 2;
            // The negative half height makes upward pointer motion give a positive diff.Y.
            half.Y *= -1;

            Vector2 from = new Vector2((float)_lastGrab.ClickPointInterface.X, (float)_lastGrab.ClickPointInterface.Y);
            Vector2 to = new Vector2((float)source.ClickPointInterface.X, (float)source.ClickPointInterface.Y);
            from /= half;
            to /= half;
            from *= Target.DPIScale;
            to *= Target.DPIScale;
            diff = to - from;

            // screen ([0;w],[0;h]) -> rendered ([0;1],[0;1]) -> clip ([-1;1],[-1;1])
            var size = new Vector2(Target.Width, Target.Height);
            // Screen rows grow downward while clip Y grows upward, hence the flip. For example,
            // with Height 600, y=150 gives 150/600=0.25, then 0.5, then -0.5, and after the flip
            // 0.5, which is the upper half of clip space.
            var invertY = new Vector2(1, -1);
            Vector2 clip0 = new Vector2((float)_lastGrab.ClickPointRendering.X, (float)_lastGrab.ClickPointRendering.Y);
            Vector2 clip1 = new Vector2((float)source.ClickPointRendering.X, (float)source.ClickPointRendering.Y);
            clip0 /= size;
            clip0 *= 2;
            clip0 -= new Vector2(1);
            clip0 *= invertY;
            clip1 /= size;
            clip1 *= 2;
            clip1 -= new Vector2(1);
            clip1 *= invertY;

            local2World = PeekWorldM();
            // The inverse world-view-projection for this renderer's Position carries clip
            // coordinates back into the space the grab points are expressed in.
            var clip2Local = Target.GetWorldViewProjection(Position).InvertM();

            GetWorldGlobalTransformation(out world2Global, out global2World);

            // Both points use the depth of the original hit, so the current pointer is placed on
            // the same depth plane as the grab.
            var depth = _lastGrab.HitTestResult!.Distance;
            local0Global = Vector3.Transform(new Vector3(clip0, depth), clip2Local);
            local1Global = Vector3.Transform(new Vector3(clip1, depth), clip2Local);

            // Callers reading GlobalHitPoint afterwards see the points computed by this call.
            _lastGrab.GlobalHitPoint = local0Global;
            source.GlobalHitPoint = local1Global;

            // A missing pivot falls back to the local origin, and a missing axis to a zero vector,
            // which stays zero after TransformNormal.
            Vector3 localPivotPoint = LocalPivotPoint ?? Vector3.Zero;
            localPivotPointGlobal = Vector3.Transform(localPivotPoint, local2World * world2Global);
            localPivotPointWorld = Vector3.Transform(localPivotPoint, local2World);

            Vector3 localRotationAxis = LocalRotationAxis ?? Vector3.Zero;
            // TransformNormal drops the translation part, so the axis is only rotated and scaled,
            // not moved.
            localRotationAxisGlobal = Vector3.TransformNormal(localRotationAxis, local2World * world2Global);
            localRotationAxisWorld = Vector3.TransformNormal(localRotationAxis, local2World);
        }

        /// <summary>
        /// Transforming the zero vector picks out the translation of the rotation space for the
        /// default renderer position; GlobalPivotPoint, when set, offsets it.
        /// </summary>
        private Vector3 GetArcRotPivotGlobal()
        {
            var arcPivotLocal = Vector3.Transform(Vector3.Zero, Target.GetRotationSpace(default(ERendererPosition)));
            var arcPivotGlobal = arcPivotLocal + (GlobalPivotPoint ?? Vector3.Zero);
            return arcPivotGlobal;
        }

        /// <summary>
        /// The pair lets callers move a world matrix into global space, apply a change there and
        /// return it to world space.
        /// </summary>
        private void GetWorldGlobalTransformation(out Matrix4x4 world2Global, out Matrix4x4 global2World)
        {
            world2Global = CurrentMoveWorld;
            global2World = world2Global.InvertM();
        }

        /// <summary>
        /// Rotates the object about the arc pivot within the global XY plane. The new click vector
        /// is flattened, normalized and rescaled to the old click's XY length, so only the angle
        /// swept around the pivot counts, not the distance. For example, an old click at (2,0) and
        /// a new one at (0,5) relative to the pivot give (2,0) to (0,2), a 90° turn about Z.
        /// </summary>
        private static Matrix4x4 ComputeArcRotation(Vector3 local0Global, Vector3 arcRotPivotGlobal, Vector3 local1Global, Matrix4x4 world, Matrix4x4 world2Global, Matrix4x4 global2World)
        {
            Vector3 vecClickOld = local0Global - arcRotPivotGlobal;
            Vector3 vecClickNew = local1Global - arcRotPivotGlobal;

            Vector3 onScreen = vecClickOld;
            onScreen.Z = 0;

            vecClickNew.Z = 0;
            vecClickNew = vecClickNew.PatchedNormalize();
            vecClickNew *= onScreen.Length();
            vecClickNew.Z = vecClickOld.Z;

            Matrix4x4 rotObject = RotateFromTo(
                new Vector3(vecClickOld.X, vecClickOld.Y, 0),
                new Vector3(vecClickNew.X, vecClickNew.Y, 0)
                );

            // With System.Numerics row vectors the leftmost matrix applies first: the chain goes
            // to global space, moves the pivot to the origin, rotates, moves it back and returns
            // to world space.
            world *= world2Global;
            world *= Matrix4x4.CreateTranslation(-arcRotPivotGlobal);
            world *= rotObject;
            world *= Matrix4x4.CreateTranslation(arcRotPivotGlobal);
            world *= global2World;

            return world;
        }

        /// <summary>
        /// Moves the object radially along the line from the arc pivot through its pivot, in the XY
        /// plane. The drag from the grab point, projected on that line, is added to the pivot's
        /// current XY distance, and the result is kept at least max(forceRadius, MinArcRadius). For
        /// example, a pivot 10 units out along X and a drag of (3,4) give 13, while a drag of
        /// (-15,0) gives -5, which is raised to the minimum.
        /// </summary>
        private static Matrix4x4 ComputeArcTranslation(Vector3 local0Global, Vector3 arcRotPivotGlobal, Vector3 local1Global, Vector3 localPivotPointGlobal, Matrix4x4 world, Matrix4x4 world2Global, Matrix4x4 global2World, float? forceRadius)
        {
            Vector3 localPivot = localPivotPointGlobal - arcRotPivotGlobal;
            Vector3 vecClickNew = local1Global - arcRotPivotGlobal;
            Vector3 local0 = local0Global - arcRotPivotGlobal;

            Vector3 onScreen = localPivot;
            onScreen.Z = 0;
            vecClickNew.Z = 0;
            local0.Z = 0;

            var minRadius = Math.Max(forceRadius ?? 0, MinArcRadius);
            var axis = onScreen;
            // A pivot lying directly on the arc pivot has no XY direction, so UnitX is used as the
            // projection direction.
            if (axis.IsZero()) axis = Vector3.UnitX;
            axis = axis.PatchedNormalize();
            var projectedLength = Vector3.Dot(vecClickNew - local0, axis);
            var length = Math.Max(onScreen.Length() + projectedLength, minRadius);

            vecClickNew = localPivot;
            vecClickNew.Z = 0;
            vecClickNew = vecClickNew.PatchedNormalize();
            // When the pivot's XY direction is zero, it is placed at the minimum radius along X
            // instead of scaling a zero vector.
            if(vecClickNew.IsZero())
            {
                vecClickNew = Vector3.UnitX * minRadius;
            }
            else
            {
                vecClickNew *= length;
            }
            // Restoring the old Z keeps the pivot's height relative to the arc pivot, so only its
            // XY distance changes.
            vecClickNew.Z = localPivot.Z;

            local1Global = vecClickNew + arcRotPivotGlobal;

            // The world matrix is translated in global space by the pivot's displacement, then
            // returned to world space.
            Vector3 dif = local1Global - localPivotPointGlobal;
            world *= world2Global;
            world *= Matrix4x4.CreateTranslation(dif);
            world *= global2World;

            return world;
        }

        /// <summary>
        /// Same radial placement as the drag overload, but the target distance is setRadius, raised
        /// to at least max(forceRadius, MinArcRadius). The result depends only on the pivot
        /// positions and these radii.
        /// </summary>
        private static Matrix4x4 ComputeArcTranslation(Vector3 arcRotPivotGlobal, Vector3 local1Global, Vector3 localPivotPointGlobal, Matrix4x4 world, Matrix4x4 world2Global, Matrix4x4 global2World, float? forceRadius, float setRadius)
        {
            Vector3 localPivot = localPivotPointGlobal - arcRotPivotGlobal;
            Vector3 vecClickNew = local1Global - arcRotPivotGlobal;

            vecClickNew.Z = 0;

            var minRadius = Math.Max(forceRadius ?? 0, MinArcRadius);
            var length = Math.Max(setRadius, minRadius);

            vecClickNew = localPivot;
            vecClickNew.Z = 0;
            vecClickNew = vecClickNew.PatchedNormalize();
            if (vecClickNew.IsZero())
            {
                vecClickNew = Vector3.UnitX * minRadius;
            }
            else
            {
                vecClickNew *= length;
            }
            vecClickNew.Z = localPivot.Z;

            local1Global = vecClickNew + arcRotPivotGlobal;

            Vector3 dif = local1Global - localPivotPointGlobal;
            world *= world2Global;
            world *= Matrix4x4.CreateTranslation(dif);
            world *= global2World;

            return world;
        }

        /// <summary>
        /// The ratio is the current point's XY distance from the pivot over the grab point's XY
        /// distance. For example, a grab 2 units from the pivot and a pointer now 3 units away give
        /// 1.5.
        /// </summary>
        private Tuple<Matrix4x4, float> ComputeScaling(Vector3 local0Global, Vector3 local1Global, Matrix4x4 world, Vector3 localPivotPointWorld, Vector3 localPivotPointGlobal)
        {
            Vector3 on0 = local0Global - localPivotPointGlobal;
            Vector3 on1 = local1Global - localPivotPointGlobal;
            on0.Z = 0;
            on1.Z = 0;

            var scalefactor = (on1.Length()) / (on0.Length());

            return ComputeScaling(world, localPivotPointWorld, scalefactor);
        }

        /// <summary>
        /// Clamps the ratio so that InteractiveScale * ratio stays within MinInteractiveScale and
        /// MaxInteractiveScale. It rounds that absolute scale to three decimals and turns it back
        /// into a relative factor. For example, with an initial scale of 2, a ratio of 1.23456
        /// becomes 2.46912, then 2.469, so the factor is 1.2345. The world matrix is scaled
        /// uniformly about the pivot in world space, and the tuple also carries the factor.
        /// </summary>
        private Tuple<Matrix4x4, float> ComputeScaling(Matrix4x4 world, Vector3 localPivotPointWorld, float ratio)
        {
            var initialScale = InteractiveScale.Value;
            var minScale = MinInteractiveScale.Value;
            var maxScale = MaxInteractiveScale.Value;
            var localPivotPoint = localPivotPointWorld;

            var scale = Math.Clamp(ratio, minScale / initialScale, maxScale / initialScale);
            scale *= initialScale;
            scale *= 1000;
            scale = (float)Math.Round(scale);
            scale /= 1000;
            scale /= initialScale;

            world *= Matrix4x4.CreateTranslation(-localPivotPoint);
            world *= Matrix4x4.CreateScale(scale);
            world *= Matrix4x4.CreateTranslation(localPivotPoint);
            return new Tuple<Matrix4x4, float>(world, scale);
        }

        /// <summary>
        /// Does nothing here; derived renderers override it to react to the grab cursor.
        /// </summary>
        public virtual void MouseGrabCursor(InteractionSource source)
        {
        }

        public virtual Task MouseMoveAsync(InteractionSource source)
        {
            return Task.CompletedTask;
        }

        public virtual Task MouseHideAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Orders _hits by ascending screen-space Z, nearest depth first. _hitsSorted makes
        /// repeated calls skip the sort, so it must be cleared whenever _hits changes.
        /// </summary>
        private void SortHits()
        {
            if (_hitsSorted) return;
            _hits.Sort((a, b) => a.PointScreenSpace.Z.CompareTo(b.PointScreenSpace.Z));
            _hitsSorted = true;
        }

        /// <summary>
        /// Returns the first vertex of the first hit or a default vertex, if nothing was hit.
        /// </summary>
        public Vertex ClosestHitVertex
        {
            get
            {
                HitTestResult hit = GetFirstHit();
                if (hit == null) return default;
                // An index of -1 means no vertex was found, and the default vertex is returned.
                int closestVertex = hit.GetVertexClosestToHit();
                if (closestVertex != -1) return Vertices[closestVertex];
                return default(Vertex);
            }
        }

        public bool Moved { get => _moved; }


        /// <summary>
        /// Reading the property clears the flag, so a set reaction is reported only once and a
        /// second read returns false.
        /// </summary>
        public bool Reacted { get{var f = _reacted;_reacted = false;return f;} }
        public bool HasReactions => _reactions.Any();

        #region Rotation
        /// <summary>
        /// Acts only when the axis came out zero and the angle is at least 90°. It prefers the
        /// caller's axisFail, otherwise crosses na with a scaled nb (scaling keeps the direction),
        /// and falls back to UnitX.
        /// </summary>
        private static void FailedAxisCorrection(Vector3? axisFail, float angle, Vector3 nb, Vector3 na, ref Vector3 axis)
        {
            if (!axis.IsZero()) return;
            if (angle < Math.PI / 2) return;
            if (axisFail is not null)
            {
                axis = axisFail.Value;
                return;
            }
            nb *= 1.5f;
            axis = na.PatchedCross(nb);
            if (axis.IsZero()) axis = Vector3.UnitX;
            else axis = axis.PatchedNormalize();
        }
        /// <summary>
        /// Builds the rotation that turns the direction of a into the direction of b. A zero input
        /// or identical directions give identity. compensate negates the angle, and snap rounds it
        /// to a multiple of 90°. For example, (1,0,0) to (0,1,0) gives a π/2 turn about Z; with
        /// snap, an angle of 0.7 rad rounds to 0 and 1.0 rad rounds to π/2.
        /// </summary>
        public static Matrix4x4 RotateFromTo(Vector3 a, Vector3 b, bool compensate = false, Vector3? axisFail = null, bool snap = false)
        {
            if (a.IsZero() || b.IsZero()) return Matrix4x4.Identity;
            var na = a.PatchedNormalize();
            var nb = b.PatchedNormalize();
            if ((na - nb).LengthSquared().IsZero()) return Matrix4x4.Identity;
            // For exactly opposite directions a 180° turn is returned as a scale matrix. Negating
            // X and Y is a half turn about Z when na has an X component; otherwise negating Y and
            // Z is a half turn about X.
            if ((na + nb).LengthSquared().IsZero())
            {
                if (Math.Abs(na.X) > 0f)
                    return Matrix4x4.CreateScale(-1f, -1f, +1f);
                else
                    return Matrix4x4.CreateScale(+1f, -1f, -1f);
            }
            var axis = na.PatchedCross(nb);
            // For near-parallel vectors whose cross product still vanishes, same-facing gives
            // identity. Otherwise a helper axis is chosen: Z when na has both X and Y above 0.01,
            // Y when it has only X, and X otherwise. Crossing with it gives a perpendicular
            // rotation axis.
            if (axis.IsZero())
            {
                if (Vector3.Dot(na, nb) > 0) return Matrix4x4.Identity;
                var cross = (Math.Abs(na.X) > 0.01f) ? ((Math.Abs(na.Y) > 0.01f) ? Vector3.UnitZ : Vector3.UnitY) : Vector3.UnitX;
                axis = na.PatchedCross(cross);
            }
            axis = axis.PatchedNormalize();
            // Rounding can push the dot product slightly outside [-1,1], where Acos yields NaN;
            // that case ends in identity below.
            var angle = (float)Math.Acos((double)Vector3.Dot(na, nb));
            FailedAxisCorrection(axisFail, angle, nb, na, ref axis);
            if (snap)
            {
                double snapping = Math.PI / 2;
                angle = (float)(Math.Round(angle / snapping) * snapping);
            }
            if (!float.IsNaN(angle))
                return Matrix4x4.CreateFromAxisAngle(axis, compensate ? -angle : angle);
            else
                return Matrix4x4.Identity;
        }

        /// <summary>
        /// Same computation as RotateFromTo, but it returns the axis in XYZ and the angle in W.
        /// UnitX, an X axis with zero angle, means no rotation. Exactly opposite directions go
        /// through the helper-axis branch, since there is no scale-matrix special case.
        /// </summary>
        public static Vector4 RotateFromToV(Vector3 a, Vector3 b, bool compensate = false, Vector3? axisFail = null, bool snap = false)
        {
            if (a.IsZero() || b.IsZero()) return Vector4.UnitX;
            var na = a.PatchedNormalize();
            var nb = b.PatchedNormalize();
            if ((na - nb).LengthSquared() < 1e-18f) return Vector4.UnitX;

            var axis = na.PatchedCross(nb);
            if (axis.IsZero())
            {
                if (Vector3.Dot(na, nb) > 0) return Vector4.UnitX;
                var cross = (Math.Abs(na.X) > 0.01f) ? ((Math.Abs(na.Y) > 0.01f) ? Vector3.UnitZ : Vector3.UnitY) : Vector3.UnitX;
                axis = na.PatchedCross(cross);
            }
            axis = axis.PatchedNormalize();
            var angle = (float)Math.Acos((double)Vector3.Dot(na, nb));
            FailedAxisCorrection(axisFail, angle, nb, na, ref axis);
            if (snap)
            {
                double snapping = Math.PI / 2;
                angle = (float)(Math.Round(angle / snapping) * snapping);
            }
            if (!float.IsNaN(angle)) return new Vector4(axis, compensate ? -angle : angle);
            else return Vector4.UnitX;
        }
        #endregion

        /// <summary>
        /// Showing needs a non-blank template. It resolves the text through the resources, shows a
        /// popup with 15000 as its time argument, stores the ID and runs ModificationAction.
        /// Hiding, or a blank template, removes the popup by the stored ID, which is passed by ref.
        /// </summary>
        public void SetModificationMessageVisibility(bool isVisible)
        {
            string messageTemplate = ModificationMessageTemplate;
            if (isVisible && !string.IsNullOrWhiteSpace(messageTemplate))
            {
                string message = Dental.Utils.Resources.GetString(messageTemplate);
                _modificationMessageID = D3DApp.AddPopup(message, 15000);
                ModificationAction?.Invoke();
            }
            else
            {
                D3DApp.RemovePopup(ref _modificationMessageID);
            }
        }
        public string ModificationMessageTemplate { get; set; }
        public Action ModificationAction { get; set; }

        protected virtual void CollectParts() { }
        protected virtual void InitParts() { }
        protected virtual void PreparePartForRendering(RendererBase r) { }
        /// <summary>
        /// Each part gets a style carrying the current visibility; a null part yields a null task
        /// through the ?. call.
        /// </summary>
        private async Task SetPartsVisualsAsync()
        {
            var visible = IsVisible;
            await _multiparts.Select(part => part?.RefreshToStyle(new Dental.VisLibPP.XMLUtils.Style(visible))).WhenAllNonNull();
        }

        #region Part management
        /// <summary>
        /// Returns null when the index is at or past the part count, or when the part is not a T.
        /// </summary>
        protected T GetPart<T>(int index) where T : RendererBase
        {
            if (_multiparts.Count <= index) return null;
            return _multiparts[index] as T;
        }

        protected void AddPart(RendererBase r)
        {
            _multiparts.Add(r);
        }

        /// <summary>
        /// The index the next AddPart call will occupy.
        /// </summary>
        protected int StartIndex => _multiparts.Count;
        #endregion

        #region General features for every renderer
        /////////////////////////////////////////////
        // Property for ui selection, not everything actually gets selected
        /////////////////////////////////////////////
        public AsyncProperty<bool> UISelectionProperty => IsHovered;

        /// <summary>
        /// Only interactive or pinned renderers are selected; selection is stored in IsHovered,
        /// which UISelectionProperty returns.
        /// </summary>
        public async Task SelectAsync()
        {
            if (IsInteractive.Value || Pinned.Value)
            {
                await UISelectionProperty.SetAsync(true);
            }
        }

        /// <summary>
        /// A pinned renderer stays selected.
        /// </summary>
        public async Task DeselectAsync()
        {
            if (Pinned.Value)
            {
                return;
            }
            await UISelectionProperty.SetAsync(false);
        }

        public async Task ResetAdditionalStatesAsync()
        {
            // Additional states
            await Colliding.SetAsync(false);
            await Registration1.SetAsync(false);
            await Registration2.SetAsync(false);
            await TeethmasterFit.SetAsync(false);
            await Unused.SetAsync(false);
            await Context.SetAsync(false);

            // Visual states
            await ActiveSelection.SetAsync(false);
            await IsHovered.SetAsync(false);
            await IsInteractive.SetAsync(false);

            // Rendering state
            GlobalHatching = false;
            GlobalSelected = false;
        }

        /// <summary>
        /// A deep reset also clears the vertex colors, the lookup texture ID and the
        /// grayscale-on-texture flag before the state flags are reset.
        /// </summary>
        public virtual Task ResetAllStatesAsync(bool deep = true)
        {
            if (deep)
            {
                ResetVertexColors();
                LookupTextureID = 0;
                _grayscaleOnTexture = false;
            }
            return ResetAdditionalStatesAsync();
        }
        #endregion General features for every renderer

        #region Appearance
        public bool FlatOnly { get; set; }
        /// <summary>
        /// FlatOnly forces flat shading on both read and write. The setter ignores unchanged
        /// values, only stores the value while there are no vertices, and otherwise rebuilds the
        /// vertex buffer and raises the style event.
        /// </summary>
        public bool FlatShading { get {
                if (FlatOnly) return true;
                return _flatShading;
            }
            private set {
                if (FlatOnly) value = true;
                if (value == _flatShading) return;
                _flatShading = value;
                if (Vertices == null) return;
                UpdateVertexBuffer(updateFlatShading: true);
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every assignment rebuilds the highlight buffer, even when the same array is set again.
        /// </summary>
        public HighlightPoint[] HighlightPoints
        {
            get => _highlightPoints;
            private set
            {
                _highlightPoints = value;
                UpdateHighlightBuffer();
            }
        }
        #endregion Appearance

        #region Properties

        public bool DisplayAxisX => _axisX;
        public bool DisplayAxisY => _axisY;
        public bool DisplayAxisZ => _axisZ;

        /// <summary>
        /// Any opacity above zero counts as visible.
        /// </summary>
        public bool IsVisible => _opacity.Value > 0;
        public float Opacity => _opacity.Value;
        /// <summary>
        /// Parts are refreshed to the new visibility, then VisibleAtOrientation is set and
        /// _lastVisibleAtOrientation is cleared.
        /// </summary>
        protected virtual async Task OnOpacityChangedAsync()
        {
            await SetPartsVisualsAsync();
            VisibleAtOrientation.Set(true);
            _lastVisibleAtOrientation = null;
        }

        /// <summary>
        /// Unlike the display toggles below, a change here only requests an update and raises no
        /// rendering style event.
        /// </summary>
        public bool ExtUseSSAO
        {
            get => useSSAO;
            set
            {
                if (useSSAO == value) return;
                useSSAO = value;
                RequestUpdate();
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// </summary>
        public bool ShowWireframe
        {
            get => _showWireframe;
            internal set
            {
                if (_showWireframe == value) return;
                _showWireframe = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// When set to a color, it does not ignore vertex colors. Can be removed to do so.
        /// </summary>
        public Color3? WireframeColor
        {
            get => _wireframeColor;
            internal set
            {
                if (_wireframeColor == value) return;
                _wireframeColor = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// </summary>
        public bool ShowPointCloud
        {
            get => _showPointCloud;
            internal set
            {
                if (_showPointCloud == value) return;
                _showPointCloud = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// </summary>
        public bool ShowFilledMesh
        {
            get => _showFilledMesh;
            internal set
            {
                if (_showFilledMesh == value) return;
                _showFilledMesh = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// The order in which objects are drawn maters because semi-transparent outlines blend with the background, so not with meshes already drawn.
        /// For this reason, outlines of semi-transparent meshes should be drawn last manually by at best an extra renderer.
        /// </summary>
        public bool ShowOutline
        {
            get => _showOutline;
            internal set
            {
                if (_showOutline == value) return;
                _showOutline = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nicht auf Benutzeroberfläche anbringen!!
        /// Only considered, if the renderer actually is rendered with a pointcloud.
        /// </summary>
        public bool ScalePointCloud
        {
            get => _scalePointCloud;
            internal set
            {
                if (_scalePointCloud == value) return;
                _scalePointCloud = value;
                RequestUpdate();
                NotifyOnRenderingStyleChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IdentifyAbutment { get; private set; }
        
        #endregion Properties

        #region State
        /// <summary>
        /// A coreless mesh also counts as grabbable when only its CanGrabRegions is set.
        /// </summary>
        public bool CanGrab
        {
            get
            {
                if(_canGrab.Value)
                {
                    return true;
                }
                if(this is CorelessMeshRenderer corelessMesh && corelessMesh.CanGrabRegions.Value)
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanGrabAsAWhole { get; private set; }

        protected virtual Task OnCanGrabChangedAsync()
        {
            return Task.CompletedTask;
        }

        public bool AlwaysRotateCamera { get; set; }

        public bool NoGrabUndo { get => _noGrabUndo; }

        /// <summary>
        /// Every assignment requests an update; there is no check for an unchanged value.
        /// </summary>
        public float RadiusScale { get => _radiusScale; private set { _radiusScale = value; RequestUpdate(); } }

        /// <summary>
        /// Later checks overwrite earlier ones, so the priority runs Context, Hovered,
        /// ActiveSelection, Unused, TeethmasterFit, Registration2, Registration1, Colliding,
        /// Interactive, then "Default". For example, a hovered and colliding renderer gets
        /// HoveredStyle.
        /// </summary>
        private Task SetStyleAsync()
        {
            var style = "Default";
            if (IsInteractive.Value)
            {
                style = InteractiveStyle;
            }
            if (Colliding.Value)
            {
                style = CollisionStyle;
            }
            if (Registration1.Value)
            {
                style = Registration1Style;
            }
            if (Registration2.Value)
            {
                style = Registration2Style;
            }
            if (TeethmasterFit.Value)
            {
                style = TeethmasterFitStyle;
            }
            if (Unused.Value)
            {
                style = UnusedStyle;
            }
            if (ActiveSelection.Value)
            {
                style = ActiveSelectionStyle;
            }
            if (IsHovered.Value)
            {
                style = HoveredStyle;
            }
            if (Context.Value)
            {
                style = ContextStyle;
            }
            return _style.SetAsync(style);
        }

        /// <summary>
        /// The context hook runs before the style name is recomputed, so it can change the flags
        /// SetStyleAsync reads.
        /// </summary>
        private async Task SetContextAsync()
        {
            await OnContextChangedAsync();
            await SetStyleAsync();
        }
        protected virtual Task OnContextChangedAsync()
        {
            return Task.CompletedTask;
        }
        #endregion State

        #region Derstellungstechnische Kleinigkeiten

        /// <summary>
        /// Updates all properties to actual style, based on their (custom) class name or dentalobject enum and their style as sum of codeStyle and the element in the stylemngr, which is as well based on their name or dental object class
        /// </summary>
        public Task RefreshToStyle(Style codeStyle = null, bool doNotSearchVMStyles = false)
        {
            // name concatenates the object's kind flags; Mesh and Point together give "MeshPoint".
            // partialName starts as the enum text, and a set tool object replaces it and clears
            // name. Every lookup key has the form key plus ":" plus the current style name.
            string name = string.Empty;
            var dental = CurrentDentalObject;
            var tool = CurrentToolObject;
            string partialName = dental.ToString();
            if (dental.HasFlag(eDentalObject.Mesh)) name += "Mesh";
            if (dental.HasFlag(eDentalObject.Polyline)) name += "Polyline";
            if (dental.HasFlag(eDentalObject.Point)) name += "Point";
            if (dental.HasFlag(eDentalObject.Plane)) name += "Plane";
            if (dental.HasFlag(eDentalObject.Marker)) name += "Marker";
            if (tool != eToolObject.NULL)
            {
                partialName = tool.ToString();
                name = string.Empty;
            }
            // When the override differs from the name, it replaces partialName and clears name.
            var overrideName = ClassOverrides.Instance.GetOverride(partialName);
            bool infoStyle = false;
            // An info renderer with a texture name uses "Info:" plus the mapped name as its key
            // and skips the overrides and the Name and CustomStyleName lookups below.
            if (this is IInfoRenderer infoRendererForTexture)
            {
                string textureName = infoRendererForTexture.InfoRO.ReadonlyValue ?? string.Empty;
                if (!string.IsNullOrEmpty(textureName))
                {
                    partialName = "Info:" + StyleManager.Instance.GetInfoMapping(textureName);
                    name = string.Empty;
                    overrideName = string.Empty;
                    infoStyle = true;
                }
            }
            if (!infoStyle)
            {
                if (!string.Equals(overrideName, partialName, StringComparison.OrdinalIgnoreCase))
                {
                    partialName = overrideName;
                    name = string.Empty;
                }
                // overrideName now holds StyleOverrideSuffix, which is appended to partialName,
                // Name and CustomStyleName.
                overrideName = StyleOverrideSuffix;
                if (!string.IsNullOrEmpty(overrideName))
                {
                    partialName += overrideName;
                }
            }

            if (string.IsNullOrEmpty(name))
            {
                // A fixed key stands in when no kind name remains, so that lookup is never just
                // ":" plus the state.
                name = "REFERENCETHATNOONEWILLEVERFIND";
            }
            // The state is the style name chosen by SetStyleAsync.
            string state = ":" + _style.Value;

            // The kind-name entry is merged with the "*" entry for the same state; the per-object
            // keys are layered on top of that.
            Style noClassStyle = Style.Combine(StyleManager.Instance[name + state], StyleManager.Instance["*" + state]);
            Style applyableStyle = Style.Combine(StyleManager.Instance[partialName + state], noClassStyle);

            if (!infoStyle)
            {
                string yetAnotherName = Name;
                if (!string.IsNullOrEmpty(overrideName))
                {
                    yetAnotherName += overrideName;
                }
                if (!string.IsNullOrEmpty(yetAnotherName))
                {
                    applyableStyle = Style.Combine(StyleManager.Instance[yetAnotherName + state], applyableStyle);
                }
                yetAnotherName = CustomStyleName;
                if (!string.IsNullOrEmpty(overrideName))
                {
                    yetAnotherName += overrideName;
                }
                if (!string.IsNullOrEmpty(yetAnotherName))
                {
                    applyableStyle = Style.Combine(StyleManager.Instance[yetAnotherName + state], applyableStyle);
                }
            }

            // When the specific keys left the result equal to noClassStyle and the state is not
            // Default, the Default-state entries for the same keys are merged in.
            if (applyableStyle == noClassStyle && !_style.Value.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                state = ":Default";
                Style defaultStyle = Style.Combine(StyleManager.Instance[partialName + state], Style.Combine(StyleManager.Instance[name + state], StyleManager.Instance["*" + state]));
                applyableStyle = Style.Combine(applyableStyle, defaultStyle);
            }

            // The view-model style is looked up for the renderer, then the tool object, then the
            // dental object, and the first non-null one is used; doNotSearchVMStyles skips this
            // lookup.
            var vmStyle = doNotSearchVMStyles ? null : Styler.Instance.GetStyle(this) ?? Styler.Instance.GetStyle(tool) ?? Styler.Instance.GetStyle(dental);
            codeStyle = Style.Combine(codeStyle, vmStyle);

            return ApplyStyleInternalAsync(Style.Combine(codeStyle, applyableStyle));
        }
        #endregion Derstellungstechnische Kleinigkeiten
    }
}
