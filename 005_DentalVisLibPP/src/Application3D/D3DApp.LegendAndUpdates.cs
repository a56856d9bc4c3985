using System.Numerics;
using System.Threading;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.Application3D
{
    /// <summary>
    /// Computes the base for all rendering of 3D elements
    /// </summary>
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Recalculate legend region
        /// </summary>
        private void RefreshLegendRegion()
        {
            // The quad is built only while the buffer is unset, and this method never rebuilds an
            // existing one.
            if (!ScreenQuadColorLegend.IsNull())
                return;

            ComputeLegendBounds(out var rectScreen, out _, out float height, out var rectScreenText);

            // Sizes with half-sub pixel corrections
            rectScreen.X -= 0.5f;
            rectScreen.Y -= 0.5f;
            // These divisions turn pixel values into fractions of the view size in the 0..1 range.
            rectScreen.X /= Width;
            rectScreen.Width /= Width;
            rectScreen.Y /= Height;
            rectScreen.Height /= Height;

            // Fractions are mapped to clip space, where -1..1 spans the view and Y points up. For
            // example, X = 0.25 gives -0.5. The rectangle's bottom edge becomes the lower clip Y.
            float xls = rectScreen.X * 2 - 1;
            float yts = 1 - rectScreen.Bottom * 2;

            float xrs = rectScreen.Right * 2 - 1;
            float ybs = 1 - rectScreen.Y * 2;

            float texOffsetX = 0.0f;
            float texOffsetY = 1.0f;
            float texOffset = _legendOrientation == ELegendOrientation.Horizontal ? 0.5f : 1.0f;
            float texOffsetHeight = _legendOrientation == ELegendOrientation.Horizontal ? 0.5f : 0.0f;

            // A vertical legend swaps the texture axes, so the colour ramp runs along screen Y.
            Vector2 texLeftBot = _legendOrientation == ELegendOrientation.Horizontal ? new Vector2(texOffsetX, texOffsetHeight) : new Vector2(texOffsetHeight, texOffsetX);
            Vector2 texRightBot = _legendOrientation == ELegendOrientation.Horizontal ? new Vector2(texOffsetY, texOffsetHeight) : new Vector2(texOffsetHeight, texOffsetY);
            Vector2 texLeftTop = _legendOrientation == ELegendOrientation.Horizontal ? new Vector2(texOffsetX, texOffset) : new Vector2(texOffset, texOffsetX);
            Vector2 texRightTop = _legendOrientation == ELegendOrientation.Horizontal ? new Vector2(texOffsetY, texOffset) : new Vector2(texOffset, texOffsetY);

            // A fixed depth of 0.5 and w = 1 place the legend as a flat screen overlay.
            System.Numerics.Vector4 ls_tb = new System.Numerics.Vector4(xls, yts, 0.5f, 1.0f);
            System.Numerics.Vector4 rs_tb = new System.Numerics.Vector4(xrs, yts, 0.5f, 1.0f);
            System.Numerics.Vector4 ls_bb = new System.Numerics.Vector4(xls, ybs, 0.5f, 1.0f);
            System.Numerics.Vector4 rs_bb = new System.Numerics.Vector4(xrs, ybs, 0.5f, 1.0f);

            // Two triangles share the ls_bb and rs_tb corners to cover the legend rectangle.
            ScreenQuadColorLegend.Value = new DX_Buffer_Vertex<ScreenVertex>(
                ImmediateContext,
                new ScreenVertex[]
                {
                    new ScreenVertex(ls_tb, texLeftBot, 1),
                    new ScreenVertex(rs_tb, texRightBot, 1),
                    new ScreenVertex(ls_bb, texLeftTop, 1),
                    new ScreenVertex(ls_bb, texLeftTop, 1),
                    new ScreenVertex(rs_tb, texRightBot, 1),
                    new ScreenVertex(rs_bb, texRightTop, 1)
                });
        }

        /// <summary>
        /// Perform hit test on the color legend
        /// </summary>
        public void LegendHitTest()
        {
            _legendHoverPoint = null;
            if (_colorLegendTextureID == 0) //If the legend texture wasn't generated, we have nothing further to do
                return;

            HitTestResult hit = _lastMeshHit;

            var src = hit?.Source;
            // Only a hit whose source is marked LastOne sets a legend value, and any other hit
            // clears the focus.
            if (src is not { LastOne: true })
            {
                LegendFocus = null;
                return;
            }

            RendererBase renderer = hit.Renderer;
            if (renderer == null)
            {
                LegendFocus = null;
                return;
            }

            // A mesh without a lookup texture carries no scale values, so the legend shows no
            // focus.
            if (renderer.LookupTextureID != 0)
            {
                int vertId = hit.GetVertexClosestToHit();

                // The legend value is taken from the vertex nearest the hit, with no interpolation
                // across the triangle.
                float value = renderer.ExtVertices[vertId].Value;

                LegendFocus = value;

                // Truncating and adding 0.5 snaps the pointer to a pixel centre, so 10.7 becomes
                // 10.5.
                Vector2 hoverPoint = new Vector2((int)src.ClickPointRendering.X + 0.5f, (int)src.ClickPointRendering.Y + 0.5f);

                if (!_legendHoverPoint.HasValue || _legendHoverPoint.Value != hoverPoint)
                {
                    // New hover position

                    _legendHoverPoint = hoverPoint;
                    RequestSlimUpdate();
                }
            }
            else
            {
                LegendFocus = null;
            }
        }

        /// <summary>
        /// Requests a new update of the rendering system via calling OnDraw in parent
        /// </summary>
        public override void RequestUpdate()
        {
            Interlocked.Exchange(ref _updateRequired, 1);
            // A full request clears any earlier slim flag, so the next draw is always a full one.
            Interlocked.Exchange(ref _slimUpdate, 0);
        }

        /// <summary>
        /// Marks the rendering system as slim update
        /// </summary>
        public void MakeSlimUpdate()
        {
            Interlocked.Exchange(ref _slimUpdate, 1);
        }

        /// <summary>
        /// Requests a new slim update of the rendering system via calling OnDraw in parent
        /// </summary>
        public void RequestSlimUpdate()
        {
            // A slim flag is set only when no update was pending, so a slim request never
            // downgrades a full update that is already queued.
            if (Interlocked.Exchange(ref _updateRequired, 1) == 0)
            {
                Interlocked.Exchange(ref _slimUpdate, 1);
            }
        }

        /// <summary>
        /// Checks whether an update is required
        /// </summary>
        /// <returns>true if there are updates to be done</returns>
        bool IsUpdateRequired()
        {
            // This reads and clears the flag in one atomic step, so each request produces exactly
            // one draw even when requests come from other threads.
            return Interlocked.Exchange(ref _updateRequired, 0) == 1;
        }

        /// <summary>
        /// Checks whether an update is pending
        /// </summary>
        /// <returns>true if an update is pending</returns>
        private bool IsUpdatePending()
        {
            return _updateRequired == 1 && _skipFrames;
        }

        bool IsUpdateSlim()
        {
            // The slim flag is consumed on read in the same way, so it applies only to the draw
            // that reads it.
            return Interlocked.Exchange(ref _slimUpdate, 0) == 1;
        }
    }
}
