/*
 * Draws a sphere marker tied to a dental object and lets the user drag it onto a reference mesh. A
 * drag goes through MouseGrabMoveAsync. On the final interaction sample it calls
 * SetPointToMeshAsync, which hit-tests the reference object and asks Tools.SetPoint to move the
 * underlying object. Only after that does it update World and raise PositionChangedAsync. The
 * EType flags block moving in the grab handler and HitTest, and set whether HitTest reports the
 * sphere as deletable.
 */
using System;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core.Async;
using Vortice.Direct3D11;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Interaction;

namespace Dental.VisLib.Renderer
{
    public class SphereRenderer : DentalObjectRenderer
    {
        /// <summary>
        /// Flags combine, e.g. Undeleteable | Unmoveable gives 3, which blocks both dragging and
        /// deletion.
        /// </summary>
        [Flags]
        public enum EType
        {
            Normal = 0, Undeleteable = 1, Unmoveable = 2
        }

        public readonly AsyncEventHandler<Vector3> PositionChangedAsync = new();
        public readonly AsyncEventHandler<SphereRenderer> OnMouseGrabReleasedAsync = new();

        public SphereRenderer(
            eDentalObject handle,
            eDentalObject refHandle,
            VisLibPP.Application3D.D3DApp target,
            EType type = EType.Normal) : base(handle, refHandle, target)
        {
            Type = type;
        }

        protected EType Type { get; }

        protected override void GenerateGeometry()
        {
            SetFromBlock(Target?.SphereGeometry.Value);
        }

        protected override void DoRenderPossiblyTransparentParts() => DrawBuffers();

        public override Task<bool> MouseGrabMoveAsync(InteractionSource source)
        {
            // Invisible or Unmoveable spheres report false, and intermediate samples return true
            // without work, so only the last sample of a drag hits the mesh and moves the point.
            if (!IsVisible || Type.HasFlag(EType.Unmoveable))
                return Task.FromResult(false);
            if (!source.LastOne)
                return Task.FromResult(true);
            return SetPointToMeshAsync(source);
        }

        public override Task MouseGrabReleasedAsync(InteractionSource source)
        {
            return OnMouseGrabReleasedAsync.InvokeAsync(this);
        }

        public override VisLibPP.Application3D.HitTestResult HitTest()
        {
            if (!IsVisible)
                return null;
            var res = base.HitTest();
            if (res == null)
                return null;

            // Only movable spheres get the Physical hit medium; unmovable ones keep whatever the
            // base result set.
            if (!Type.HasFlag(EType.Unmoveable))
                res.HitMedium = VisLibPP.Application3D.EHitMedium.Physical;

            res.CanDelete = !Type.HasFlag(EType.Undeleteable);

            return res;
        }

        /// <summary>
        /// Deletion counts as allowed only if destroying the current object through Tools succeeds.
        /// </summary>
        protected override async Task<bool> CanBeDeletedAsync()
        {
            var t = Tools.Destroy(new[] { CurrentDentalObject });
            await t.WaitUntilFinished();
            return t.Succeeded;
        }

        /// <summary>
        /// Scale is applied before the base world transform, so the sphere geometry is scaled in
        /// its own space rather than around the world origin.
        /// </summary>
        public override Matrix4x4 VisibleWorldWithoutPostEffects => Matrix4x4.CreateScale(RadiusScale) * base.VisibleWorldWithoutPostEffects;

        public override bool CanBeBaseForHitTest => false;

        public async Task<bool> SetPointToMeshAsync(InteractionSource source)
        {
            var res = Target.GetHit(new[] { ReferenceDentalObject }, source);
            // Any earlier mesh warning is cleared first; a miss on the reference object shows it
            // again and returns false.
            VisLibPP.Application3D.D3DApp.HideMeshWarning();
            if (res == null)
            {
                VisLibPP.Application3D.D3DApp.ShowMeshWarning(Target, ReferenceDentalObject);
                return false;
            }

            bool dirty = false;
            bool successfulMove = false;
            if (!CurrentDentalObject.IsNull())
            {
                var t = Tools.SetPoint(CurrentDentalObject, res.PointObjectSpace, true);
                await t.WaitUntilFinished();
                successfulMove = t.Succeeded;
            }

            // With no underlying object the sphere moves freely; otherwise it moves only after
            // SetPoint succeeded. dirty is true whenever the translation is assigned, even if
            // unchanged, while the event fires only on an actual change.
            if (CurrentDentalObject.IsNull() || successfulMove)
            {
                var p = World;
                var changed = p.Translation != res.PointObjectSpace;
                p.Translation = res.PointObjectSpace;
                World = p;
                dirty = true;
                if (changed)
                {
                    await OnPositionChangedAsync(res.PointObjectSpace);
                }
            }

            return dirty;
        }

        protected async Task OnPositionChangedAsync(Vector3 projection)
        {
            await PositionChangedAsync.InvokeAsync(projection);
        }
    }
}
