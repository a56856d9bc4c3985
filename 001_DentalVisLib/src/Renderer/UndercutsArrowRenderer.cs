/*
 * Draws a draggable arrow, made of grab sphere, cylinder shaft and cone tip, that sets an
 * insertion direction for the reference dental object. At render time the arrow is placed at the
 * reference renderer's centroid, offset by 10 units. Dragging the sphere rotates it:
 * _partialMovement follows the drag, and release folds it into _movement and raises
 * InsertionDirectionChanged. The direction can also be set from the current view or from a given
 * vector.
 */
namespace Dental.VisLib.Renderer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Threading.Tasks;
    using Dental.Utils;
    using Dental.Utils.Core.Async;
    using Dental.VisLibPP;
    using Dental.VisLibPP.Application3D;
    using Dental.VisLibPP.Core;
    using Dental.VisLibPP.Interaction;
    using Dental.VisLibPP.Renderers;
    using Dental.VisLibPP.Renderers.Primitive;
    using Dental.VisLibPP.XMLUtils;
    using Point = Windows.Foundation.Point;

    public class UndercutsArrowRenderer : DentalObjectRenderer
    {
        public readonly AsyncEventHandler<Vector3> InsertionDirectionChanged = new AsyncEventHandler<Vector3>();
        private ConeRenderer _cone;
        private CylinderRenderer _cylinder;
        private SphereRenderer _grabSphere;
        /// <summary>
        /// The committed rotation; _partialMovement holds the rotation of a drag in progress and is
        /// identity otherwise.
        /// </summary>
        private Matrix4x4 _movement = Matrix4x4.Identity;
        private Matrix4x4 _partialMovement = Matrix4x4.Identity;
        private Vector3 _startPoint;

        public UndercutsArrowRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle,
            refHandle, target)
        {
        }

        /// <summary>
        /// Together with _worldFromRenderer, lets rendering recompute World only on the first
        /// render or when the reference object's renderer changes.
        /// </summary>
        private bool _worldInitialized;
        private RendererBase _worldFromRenderer;

        /// <summary>
        /// Always yields three entries, any of which may be null before loading or after cleanup,
        /// so every consumer checks for null.
        /// </summary>
        private IEnumerable<RendererBase> Parts
        {
            get =>
            [
                this._grabSphere,
                this._cylinder,
                this._cone
            ];
        }

        /// <summary>
        /// Uses the inverse of the current view matrix as the rotation and clears any drag
        /// rotation.
        /// </summary>
        public Vector3 SetInsertionDirection()
        {
            this._movement = this.Target.GetViewOf(this.Position).View.InvertM();
            this._partialMovement = Matrix4x4.Identity;

            return this.GetInsertionDirection();
        }

        /// <summary>
        /// Rotates the arrow's local -Z axis, which runs from shaft to tip, onto the given vector,
        /// and returns that vector unchanged.
        /// </summary>
        public Vector3 SetInsertionDirection(Vector3 insertionDirection)
        {
            var startDirection = Vector3.UnitZ * -1;
            this._movement = RendererBase.RotateFromTo(startDirection, insertionDirection);
            this.Target.RequestUpdate();
            
            return insertionDirection;
        }

        private Vector3 GetInsertionDirection()
        {
            var upper = this.ReferenceDentalObject.IsUpper();
            // For a lower jaw this is -Z rotated by _movement; for an upper jaw, +Z is rotated by
            // _movement and then a half turn about X, and X is negated. After loading, the upper
            // jaw's _movement is that same half turn, so the result is about (0,0,1), while the
            // lower jaw gives (0,0,-1).
            var insertDirection = Vector3.TransformNormal(Vector3.UnitZ * (upper ? 1 : -1), this._movement * (upper ? Matrix4x4.CreateRotationX((float)Math.PI) : Matrix4x4.Identity));
            
            if (upper)
                insertDirection *= new Vector3(-1,1,1);

            return insertDirection;
        }

        public override async Task<string> LoadObjectAsync()
        {
            // Old parts are disposed first, so a reload replaces the parts rather than adding
            // more.
            await this.CleanUpAsync();

            this.TooltipVisible = false;

            this._grabSphere = new SphereRenderer(0, 0, this.Target, SphereRenderer.EType.Normal)
            {
                CurrentToolObject = eToolObject.Grab,
                TooltipVisible = false
            };
            await this._grabSphere.RefreshToStyle(null, false);

            this._cylinder = new CylinderRenderer(this.Target)
            {
                Height = 20,
                ObjectRadius = 0.5f,
                CurrentToolObject = eToolObject.Rotate,
                TooltipVisible = false
            };
            await this._cylinder.RefreshToStyle(null, false);

            this._cone = new ConeRenderer(this.Target)
            {
                Height = 4,
                ObjectRadius = 2,
                CurrentToolObject = eToolObject.Rotate,
                TooltipVisible = false
            };
            await this._cone.RefreshToStyle(null, false);

            foreach (var part in this.Parts)
                part.Initialize();

            // Sphere at z 25, shaft set between z 24 and 4, cone between z 4 and the origin.
            this._grabSphere.World = Matrix4x4.CreateTranslation(0, 0, 25);
            this._cylinder.SetWorld(new Vector3(0, 0, 24), new Vector3(0, 0, 4));
            this._cone.SetWorld(new Vector3(0, 0, 4), new Vector3(0, 0, 0));

            foreach (var part in this.Parts)
                Link(this, part);

            // An upper jaw starts with a half turn about X, so its arrow points the opposite way
            // to the lower jaw's.
            this._movement = this.ReferenceDentalObject.IsUpper() ? Matrix4x4.CreateRotationX((float)Math.PI) : Matrix4x4.Identity;
            this._partialMovement = Matrix4x4.Identity;

            this._worldInitialized = false;
            this._worldFromRenderer = null;

            // OnOpacityChangedAsync() first sets this.IsVisible, which is needed inside OnOpacityChangedAsync()
            await this.OnOpacityChangedAsync();

            return string.Empty;
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            var renderer = Target.GetRenderer<RendererBase>(ReferenceDentalObject);

            if (!_worldInitialized || !ReferenceEquals(_worldFromRenderer, renderer))
            {
                var centroid = renderer?.Centroid ?? Vector3.Zero;

                // Row-vector matrices apply the Z offset first, then the centroid. A lower object
                // with centroid (1,2,3) gets a translation of (1,2,13), and an upper one (1,2,-7);
                // without a renderer the centroid is zero.
                World = Matrix4x4.CreateTranslation(0, 0, ReferenceDentalObject.IsUpper() ? -10 : 10) *
                           Matrix4x4.CreateTranslation(centroid);

                _worldInitialized = true;
                _worldFromRenderer = renderer;
            }

            foreach (var part in this.Parts)
                this.RenderPart(part);
        }

        protected override async Task OnOpacityChangedAsync()
        {
            await base.OnOpacityChangedAsync();

            var visible = this.IsVisible;

            // Pushes the current visibility to every existing part concurrently.
            await this.Parts.Select(async part =>
            {
                if (part != null)
                    await part.RefreshToStyle(new Style(visible), false);

            }).WhenAllNonNull();
        }

        private void RenderPart(RendererBase part)
        {
            if (part == null)
            {
                return;
            }

            // Committed rotation, then drag rotation, then World; in this product both rotations
            // act before World's translation.
            part.PostWorld = (this._movement * this._partialMovement) * this.World;
            part.SetMatrixConversion();
            part.RenderComplete();
        }

        public override async Task<EHitMedium> MouseGrabStartAsync(InteractionSource source)
        {
            if (!this.IsVisible)
                return EHitMedium.Invisible;

            this.UpdatePosition();
            this._partialMovement = Matrix4x4.Identity;
            this._startPoint = this.UnprojectPoint(source);
            
            return await base.MouseGrabStartAsync(source);
        }

        public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            // Events whose LastOne is false return true without changing the rotation.
            if (!source.LastOne)
                return Task.FromResult(true);

            this.UpdatePosition();
            // The drag rotation is recomputed from the fixed start point each time rather than
            // accumulated, so repeated moves do not compound.
            this._partialMovement = RendererBase.RotateFromTo(this._startPoint, this.UnprojectPoint(source));
            this.RequestUpdate();

            return Task.FromResult(true);
        }

        private Vector3 UnprojectPoint(InteractionSource source)
        {
            // Half a pixel is added to reach the pixel centre, at a fixed depth of 0.15. The
            // matrix uses World without either rotation.
            var screenPos = new Vector3((float)source.ClickPointRendering.X + 0.5f, (float)source.ClickPointRendering.Y + 0.5f, 0.15f);
            var viewSettings = this.Target.GetViewOf(this.Position);
            var worldViewProj = this.World * this.Target.GetWorld(this.Position) * viewSettings.ViewMatrix * viewSettings.ProjectionMatrix;

            return this.Target.Unproject(worldViewProj, screenPos);
        }

        public override async Task MouseGrabReleasedAsync(InteractionSource source)
        {
            // Commits the drag in the same order RenderPart composes it, then notifies listeners
            // with the new direction.
            this._movement *= this._partialMovement;
            this._partialMovement = Matrix4x4.Identity;
            this.RequestUpdate();

            await this.InsertionDirectionChanged.InvokeAsync(this.GetInsertionDirection());
        }

        public override HitTestResult HitTest()
        {
            if (!this.IsVisible || !this.CanGrab)
                return null;

            // Only the grab sphere is hit-tested, so shaft and cone cannot start a drag; the hit
            // is projected to this renderer and tagged ObjectLayer.
            var hit = this._grabSphere?.HitTest();

            if (hit == null)
                return null;

            hit.ProjectTo(this);
            hit.HitMedium = EHitMedium.ObjectLayer;

            return hit;
        }

        public override Vortice.Mathematics.Ray GetMouseRay(Point point)
        {
            this.UpdatePosition();

            // Builds the pick ray with the committed rotation and World, but without any drag
            // rotation in progress.
            return this.Target.GetPickRay((this._movement * this.World) * this.Target.GetWorldViewProjection(this.Position), new Vortice.Mathematics.Int2((int)point.X, (int)point.Y));
        }

        private async Task CleanUpAsync()
        {
            // Disposes the existing parts concurrently, then clears the fields so Parts yields
            // only nulls.
            await this.Parts.Select(async part =>
            {
                if (part != null)
                    await part.DisposeAsync();

            }).WhenAllNonNull();

            this._grabSphere = null;
            this._cylinder = null;
            this._cone = null;
        }

        protected override async Task InternalDisposeAsync(bool disposing)
        {
            await this.CleanUpAsync();
            await base.InternalDisposeAsync(disposing);
        }
    }
}
