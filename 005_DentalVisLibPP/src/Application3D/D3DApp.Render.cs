/*
 * Renders one frame of the Direct3D 11 scene and then the 2D layer, with the whole frame held
 * under RenderLock. Visible renderers are sorted into three groups: opaque, possibly transparent
 * and always transparent. These groups are drawn into multisampled targets in a fixed order of
 * passes. Transparency is then composed in one of two ways: approximate OIT or per-pixel fragment
 * lists. SSAO is filtered and merged, and the final image is built in BackBuffer from
 * BackBufferPrecise. State shared across the stages includes the updateAborted flag (set whenever
 * IsUpdatePending reports new work and enforce is false), lastPosition with SetPerFrameData, and
 * the perRun constant block. Also shared are LastPartialVisibleState and LastCompleteVisibleState,
 * which are the snapshots used to redisplay a frame that was skipped or cut short.
 */
namespace Dental.VisLibPP.Application3D
{
    using Dental.Utils;
    using Dental.Utils.Core;
    using Dental.Utils.Graphics;
    using Dental.Utils.Interaction;
    using Dental.Utils.MVVM;
    using Microsoft.UI;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Imaging;
    using Newtonsoft.Json;
    using Nito.AsyncEx;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Numerics;
    using System.Runtime.CompilerServices;
    using Vortice.Direct3D;
    using Vortice.Direct3D11;
    using Vortice.Mathematics;
    using Windows.Foundation;
    using Dental.VisLibPP.DirectX;
    using Dental.VisLibPP.DirectX._2D;
    using Dental.VisLibPP.DirectX.Binding;
    using Dental.VisLibPP.DirectX.Buffers;
    using Dental.VisLibPP.DirectX.Controls;
    using Dental.VisLibPP.Managing;
    using Dental.VisLibPP.Renderers;
    using Dental.VisLibPP.Renderers.Primitive;

    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {

        /// <summary>
        /// Draws one frame. Passing enforce = true draws a full frame even while rendering is
        /// suspended or no update is flagged, and turns off the slim path. With enforce = true, an
        /// update that becomes pending mid-frame does not abort the frame, because every abort
        /// check assigns updateAborted = !enforce.
        /// </summary>
        public void Render(bool enforce = false)
        {
            // Without a swap chain, or while CanRender is false, nothing is drawn and neither
            // snapshot buffer is touched.
            if (SwapChain is null || !CanRender)
                return;

            try
            {
                // Either user or code suspension blocks the frame, unless it is enforced.
                // IsUpdateRequired then decides whether there is anything new to draw at all.
                if (enforce || (!_suspendRenderingUser && !_suspendRenderingCode && IsUpdateRequired()))
                {
                    bool takeScreenShot = false;
                    // A slim update skips the entire 3D pipeline. It restores
                    // LastPartialVisibleState into BackBuffer and only runs Render2D on top of it,
                    // so the 3D image stays as it was after the last full pass.
                    bool slimUpdate = IsUpdateSlim();
                    if (enforce) //since this is used only for BGA screenshot, we'll always need the SSAO, AOIT, etc. stuff.
                        slimUpdate = false;

                    // 1. Update Buffers & Geometry ----------------------------------------------------------------------------
                    var color = new Color(0, 0, 0, 0);

                    // Once set, updateAborted makes every later stage skip its work. The frame
                    // then ends by copying LastPartialVisibleState back into BackBuffer, so a
                    // half-drawn image is never kept. It also suppresses the
                    // LastCompleteVisibleState snapshot and the screenshot.
                    var updateAborted = false;
                    // Every buffer write below happens under RenderLock. The disposal check sits
                    // inside the lock, so a disposal that also takes this lock cannot release
                    // resources in the middle of a frame.
                    lock (RenderLock)
                    {
                        if (!_isDisposed)
                        {
                            if (!slimUpdate)
                            {
                                // The same visible set feeds the upper/lower split, buffer
                                // preparation, the KeenAO check and the three renderer groups, so
                                // all of them see one consistent snapshot.
                                var visibleItems = GetVisibleItems();
                                // ActualSplitUpperAndLower becomes true only when the visible
                                // items contain at least one upper and at least one lower object.
                                // For example, an upper arch plus an insertion-axis tool alone
                                // gives false, because the tool is skipped.
                                if (SplitUpperAndLower.Value)
                                {
                                    bool hasLower = false;
                                    bool hasUpper = false;

                                    foreach (var r in visibleItems)
                                    {
                                        // These four tool objects are left out of the
                                        // classification, so they never on their own make the
                                        // scene count as having an upper or a lower part.
                                        if(r.CurrentToolObject == eToolObject.CollisionSelector || r.CurrentToolObject == eToolObject.VirtualInsertionAxis || r.CurrentToolObject == eToolObject.VirtualRemovingAxis || r.CurrentToolObject == eToolObject.VirtualJawOrientationAxis)
                                            continue;

                                        // CurrentDentalObject takes precedence.
                                        // ReferenceDentalObject is consulted only when the current
                                        // object is neither upper nor lower, so each item adds at
                                        // most one side.
                                        if (r.CurrentDentalObject.IsUpper())
                                            hasUpper = true;
                                        else if (r.CurrentDentalObject.IsLower())
                                            hasLower = true;
                                        else if (r.ReferenceDentalObject.IsUpper())
                                            hasUpper = true;
                                        else if (r.ReferenceDentalObject.IsLower())
                                            hasLower = true;
                                    }

                                    ActualSplitUpperAndLower.Set(hasLower && hasUpper);
                                }
                                else
                                {
                                    ActualSplitUpperAndLower.Set(false);
                                }

                                // PriorToRendering runs for every visible item before any pass, so
                                // the geometry and buffers each renderer draws from are prepared
                                // before any drawing starts.
                                foreach (var r in visibleItems) //we only update buffers that need an update, so it should be fine to do it per frame
                                    r.PriorToRendering();

                                // Any visible renderer using KeenAO switches on the heavier GPU
                                // path.
                                bool hasKeenAO = visibleItems.Any(p => p.UsesKeenAO());

                                // The MSAA resources are rebuilt only when the KeenAO state flips
                                // between frames, not on every frame.
                                // _lastRequireHeavyGPUComputations remembers the last state.
                                if (_lastRequireHeavyGPUComputations != hasKeenAO)
                                {
                                    UpdateMSAAResources(hasKeenAO);
                                    _lastRequireHeavyGPUComputations = hasKeenAO;
                                }

                                // The scissor rectangle covers the full Width × Height target, so
                                // no earlier partial scissor clips this frame's passes.
                                Device.IC.SetScissorsRegion(new System.Drawing.Rectangle(0, 0, Width, Height));

                                // A screenshot is queued later only when at least one item was
                                // visible, and only if the frame completes.
                                takeScreenShot = visibleItems.Length > 0;
                                // lastPosition tracks which ERendererPosition the per-frame data
                                // was last set for. Each loop calls SetPerFrameData only when a
                                // renderer's Position differs from it, so consecutive renderers
                                // with the same position share one update. The frame starts from
                                // Global.
                                var lastPosition = ERendererPosition.Global;

                                SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);

                                // Bitwise OR of two bools: approximate OIT is used when it is
                                // either enabled globally or needed by KeenAO.
                                bool hasSomeAOIT = UseAOIT | hasKeenAO;

                                // color is (0,0,0,0), so clearColor is transparent black: every
                                // channel is divided by 255 and gives 0.
                                var clearColor = new Vector4(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
                                MSAABuffer.Value?.ClearUAV_RTV(clearColor);
                                DepthBuffer.Value?.Clear(1.0f);

                                // The scene depth target for SSAO starts at 0, the OIT depth at 1
                                // and the OIT factor at 0. Later passes and the PatchR and DetectR
                                // kernels read these starting values wherever nothing was drawn.
                                SSAODepths.Value.ClearUAV_RTV(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
                                SSAODepthsOIT.Value.ClearUAV_RTV(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
                                SSAOFactorOIT.Value.ClearUAV_RTV(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));

                                // An update that is already pending before any drawing means this
                                // frame is out of date. Unless enforce is set, pass 1 is skipped
                                // entirely.
                                if (IsUpdatePending())
                                    updateAborted = !enforce;

                                bool mustUseTransparency = false;

                                // The groups can overlap: a renderer with UseOpaquePart that is
                                // neither opaque-only nor transparent-only lands in both the
                                // opaque and the possibly-transparent arrays. Opaque renderers are
                                // drawn in CurrentToolObject order.
                                var opaqueRenderers = visibleItems
                                    .Where(p => p.UseOpaquePart)
                                    .OrderBy(p => p.CurrentToolObject)
                                    .ToArray();
                                var possiblyTransparentRenderers = visibleItems
                                    .Where(p => !p.UseOnlyOpaquePart && !p.UseOnlyTransparentPart)
                                    .ToArray();
                                var alwaysTransparentRenderers = visibleItems
                                    .Where(p => p.UseOnlyTransparentPart)
                                    .ToArray();

                                // This holds when the scene mixes renderers with opaque parts and
                                // transparent-only renderers while approximate OIT is off. In that
                                // case the linked-list compose later picks the ComposeCoSoGe pixel
                                // shader instead of Compose.
                                var isBlendCoSoGeRequiredButNotSet = visibleItems.Any(p => p.UseOpaquePart) && visibleItems.Any(p => p.UseOnlyTransparentPart) && !hasSomeAOIT;
                                if (isBlendCoSoGeRequiredButNotSet)
                                {
                                    // Renderers with opaque parts that may turn transparent move
                                    // into the always-transparent group. The opaque and
                                    // possibly-transparent arrays are then stripped of them. Union
                                    // removes the duplicates that the overlapping groups would
                                    // otherwise produce.
                                    alwaysTransparentRenderers = [.. alwaysTransparentRenderers.Union(possiblyTransparentRenderers.Where(p => p.UseOpaquePart)).Union(opaqueRenderers.Where(p => p.C_Possibly_Transparent))];
                                    possiblyTransparentRenderers = [.. possiblyTransparentRenderers.Where(p => !p.UseOpaquePart)];
                                    opaqueRenderers = [.. opaqueRenderers.Where(p => !p.C_Possibly_Transparent)];
                                }

                                if (alwaysTransparentRenderers.Any())
                                {
                                    // Only done when some always-transparent renderers exist.
                                    // CorelessCurveRenderer instances from the
                                    // possibly-transparent group then join the always-transparent
                                    // group.
                                    var possiblyTransparentSelfIntersectables = possiblyTransparentRenderers.OfType<CorelessCurveRenderer>().ToArray();
                                    if (possiblyTransparentSelfIntersectables.Any()) //set self-intersectable renderers to be always transparent, since if they are forced transparent, the depths-sorting is performed otherwise!
                                    {
                                        possiblyTransparentRenderers = [.. possiblyTransparentRenderers.Except(possiblyTransparentSelfIntersectables)];
                                        alwaysTransparentRenderers = [.. alwaysTransparentRenderers.Union(possiblyTransparentSelfIntersectables)];
                                    }
                                }

                                // With approximate OIT, always-transparent renderers that still
                                // have an opaque part are moved back to the possibly-transparent
                                // group. They then get their transparent parts drawn in stage 2
                                // rather than in the OIT pass.
                                if (hasSomeAOIT)
                                {
                                    //move opaque renderers from the transparent ones to the possibly transparent ones
                                    var renderersOfficiallyOpaque = alwaysTransparentRenderers.Where(p => p.UseOpaquePart).ToArray();
                                    if (renderersOfficiallyOpaque.Any())
                                    {
                                        alwaysTransparentRenderers = [.. alwaysTransparentRenderers.Except(renderersOfficiallyOpaque)];
                                        possiblyTransparentRenderers = [.. possiblyTransparentRenderers.Union(renderersOfficiallyOpaque)];
                                    }
                                }

                                // The stored selection and hatching values are reinterpreted as
                                // packed uint colors and converted to floating-point Color4 for
                                // the shader constants.
                                var selectionColor = new Color((uint)SelectionColor.Value);
                                var finalSelectionColor = new Color4(selectionColor);

                                var hatchingColor = new Color((uint)HatchingColor.Value);
                                var finalHatchingColor = new Color4(hatchingColor);

                                // perRun holds the frame-wide shader switches. It is assigned to
                                // _perRun, which is bound as the PerRun constant buffer in each
                                // pass. SetPerRunParameters later adjusts the local copy by ref
                                // per renderer, with true before opaque parts and false before
                                // transparent parts.
                                var perRun = new PerRun()
                                {
                                    SSAOEnabled = _SSAO ? 1 : 0,
                                    SelectionColor = finalSelectionColor.ToVector4(),
                                    SelectionColorOverride = SelectionColorOverride.Value ? 1 : 0,
                                    HatchingColor = finalHatchingColor,
                                };
                                _perRun.Item = perRun;

                                var shader = BasicRenderingShader;

                                // Pass 1 runs only when at least one group is non-empty. With
                                // nothing visible, only the clears above take effect.
                                if (opaqueRenderers.Length > 0 || possiblyTransparentRenderers.Length > 0 || alwaysTransparentRenderers.Length > 0) //first render MSAA
                                {
                                    if (!updateAborted) //always update AOIT/SSR buffers
                                    {
                                        // RenderingMode 0 is used for the plain MSAA passes. The
                                        // OIT pass sets 1 or 2.
                                        RenderingMode = 0;
                                        // Each binding attaches one resource to a named slot of
                                        // the basic shader for the duration of the using block.
                                        // The targets are the MSAA color buffer in slot 0,
                                        // BufferAOIT2MSAA in slot 1 and SSAODepths in slot 2,
                                        // together with the depth buffer, the four constant
                                        // buffers and the clipping planes.
                                        using (var rtv = RTVBinding.Generate(MSAABuffer, shader, "0"))
                                        using (var dsv = DSVBinding.Generate(DepthBuffer, shader, "0"))
                                        using (var rtv2 = RTVBinding.Generate(BufferAOIT2MSAA, shader, "1"))
                                        using (var rtv3 = RTVBinding.Generate(SSAODepths, shader, "2"))
                                        using (var cbi1 = CBVBinding.Generate(_perObjectBuffer, shader, "PerObject"))
                                        using (var cbi2 = CBVBinding.Generate(_perFrameBuffer, shader, "PerFrame"))
                                        using (var cbi3 = CBVBinding.Generate(_perMaterialBuffer, shader, "PerMaterial"))
                                        using (var cbi4 = CBVBinding.Generate(_perRun, shader, "PerRun"))
                                        using (var srv2 = SRVBinding.Generate(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                                        {
                                            // Opaque depth state with additive blending into two
                                            // targets. This is the state for everything drawn in
                                            // pass 1, including the manipulator glyphs.
                                            ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Opaque);
                                            ImmediateContext.SetBlendState(Device.AdditiveTwoTargets);

                                            // Manipulator glyphs are drawn only under one of the
                                            // three direct-interaction constraints and only while
                                            // something is selected.
                                            if (Constraints.Value == EConstraints.DirectInteractionRotation
                                                || Constraints.Value == EConstraints.DirectInteractionScaling
                                                || Constraints.Value == EConstraints.DirectInteractionTranslation)
                                            {
                                                if (_selectedObjects.Any())
                                                {
                                                    // Each axis takes its diffuse color from the
                                                    // RotationX, Y or Z axis default style, whatever the
                                                    // constraint. The desaturated variant is used for
                                                    // axes that are not the active one.
                                                    var axisColorX = StyleManager.Instance[$"{eToolObject.RotationXAxis}:Default"].Diffuse.GetColor4().ToColor3();
                                                    var manipulatorColorX = axisColorX.Desaturate();
                                                    var axisColorY = StyleManager.Instance[$"{eToolObject.RotationYAxis}:Default"].Diffuse.GetColor4().ToColor3();
                                                    var manipulatorColorY = axisColorY.Desaturate();
                                                    var axisColorZ = StyleManager.Instance[$"{eToolObject.RotationZAxis}:Default"].Diffuse.GetColor4().ToColor3();
                                                    var manipulatorColorZ = axisColorZ.Desaturate();

                                                    // The W component of InteractionPosition is the half
                                                    // axis length, scaled per axis. For example, W = 10
                                                    // and ScalingX = 1.5 give translationX = 15, the
                                                    // distance at which the X glyph sits.
                                                    float HalfAxisLength = InteractionPosition.Value.W;
                                                    float translationX = HalfAxisLength * (float)ScalingX.Value;
                                                    float translationY = HalfAxisLength * (float)ScalingY.Value;
                                                    float translationZ = HalfAxisLength * (float)ScalingZ.Value;

                                                    // System.Numerics matrices apply left to right to
                                                    // row vectors. Every glyph is therefore first shaped
                                                    // and oriented, then shifted by the current
                                                    // TranslationX/Y/Z, and finally moved to the xyz
                                                    // part of InteractionPosition.
                                                    var frameMatrix = Matrix4x4.CreateTranslation((float)TranslationX.Value, (float)TranslationY.Value, (float)TranslationZ.Value)
                                                        * Matrix4x4.CreateTranslation(InteractionPosition.Value.XYZ());

                                                    var constraints = Constraints.Value;
                                                    switch (constraints)
                                                    {
                                                        case EConstraints.DirectInteractionTranslation:
                                                            // Cones are stretched to 0.8 × 2.4 × 0.8 and pushed
                                                            // out along local Y by the axis distance. A −π/2
                                                            // turn about Z maps +Y onto +X, and a +π/2 turn
                                                            // about X maps +Y onto +Z, so one Y-aligned shape
                                                            // serves all three axes.
                                                            Matrix4x4 scaleMatrix = Matrix4x4.CreateScale(0.8f, 2.4f, 0.8f);

                                                            var coneTransformMatrixX = scaleMatrix * Matrix4x4.CreateTranslation(0.0f, translationX, 0.0f) * Matrix4x4.CreateRotationZ(-float.Pi / 2.0f) * frameMatrix;
                                                            var coneTransformMatrixY = scaleMatrix * Matrix4x4.CreateTranslation(0.0f, translationY, 0.0f) * frameMatrix;
                                                            var coneTransformMatrixZ = scaleMatrix * Matrix4x4.CreateTranslation(0.0f, translationZ, 0.0f) * Matrix4x4.CreateRotationX(float.Pi / 2.0f) * frameMatrix;

                                                            // The −0.5 shift along Y happens before the stretch
                                                            // by twice the axis distance. A point at Y = 1
                                                            // therefore ends at (1 − 0.5) · 2t = t and one at Y
                                                            // = 0 at −t; with t = 15 that spans −15 to 15. The
                                                            // same Z and X rotations as the cones then orient
                                                            // the shaft.
                                                            var cylinderTransformMatrixX = Matrix4x4.CreateTranslation(0.0f, -0.5f, 0.0f) * Matrix4x4.CreateScale(GlyphScaling, translationX * 2.0f, GlyphScaling) * Matrix4x4.CreateRotationZ(-float.Pi / 2.0f) * frameMatrix;
                                                            var cylinderTransformMatrixY = Matrix4x4.CreateTranslation(0.0f, -0.5f, 0.0f) * Matrix4x4.CreateScale(GlyphScaling, translationY * 2.0f, GlyphScaling) * frameMatrix;
                                                            var cylinderTransformMatrixZ = Matrix4x4.CreateTranslation(0.0f, -0.5f, 0.0f) * Matrix4x4.CreateScale(GlyphScaling, translationZ * 2.0f, GlyphScaling) * Matrix4x4.CreateRotationX(float.Pi / 2.0f) * frameMatrix;

                                                            if (CanTranslateX.Value)
                                                            {
                                                                var rendererColor = axisColorX;
                                                                // With no active interaction case all three axes
                                                                // keep their full colors. Otherwise the X axis stays
                                                                // fully colored only for case 1 or 4, and Y and Z
                                                                // likewise for cases 2/5 and 3/6. With case 2, for
                                                                // instance, X and Z are drawn desaturated and Y in
                                                                // full.
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 1 && _directInteractionCase != 4)
                                                                    rendererColor = manipulatorColorX;

                                                                // lastPosition is passed by ref, so DrawGeometry can
                                                                // change the position later loops compare against.
                                                                DrawGeometry(ConeGeometry.Value, coneTransformMatrixX, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderTransformMatrixX, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanTranslateY.Value)
                                                            {
                                                                var rendererColor = axisColorY;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 2 && _directInteractionCase != 5)
                                                                    rendererColor = manipulatorColorY;

                                                                DrawGeometry(ConeGeometry.Value, coneTransformMatrixY, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderTransformMatrixY, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanTranslateZ.Value)
                                                            {
                                                                var rendererColor = axisColorZ;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 3 && _directInteractionCase != 6)
                                                                    rendererColor = manipulatorColorZ;

                                                                DrawGeometry(ConeGeometry.Value, coneTransformMatrixZ, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderTransformMatrixZ, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            break;
                                                        case EConstraints.DirectInteractionRotation:

                                                            // Each ring is scaled in its own XY plane by the two
                                                            // other axis distances, with local Z scaled by 0.3.
                                                            // A +π/2 turn about Y sends local X to world Z and
                                                            // −Z to X, placing the X ring in the YZ plane with
                                                            // width tZ and height tY. A +π/2 turn about X sends
                                                            // local Y to Z, placing the Y ring in the XZ plane.
                                                            Matrix4x4 frameMatrixX = Matrix4x4.CreateScale(translationZ, translationY, 0.3f) * Matrix4x4.CreateRotationY(float.Pi / 2.0f) * frameMatrix;
                                                            Matrix4x4 frameMatrixY = Matrix4x4.CreateScale(translationX, translationZ, 0.3f) * Matrix4x4.CreateRotationX(float.Pi / 2.0f) * frameMatrix;
                                                            Matrix4x4 frameMatrixZ = Matrix4x4.CreateScale(translationX, translationY, 0.3f) * frameMatrix;

                                                            if (CanRotateX.Value)
                                                            {
                                                                var rendererColor = axisColorX;
                                                                // Rotation highlighting uses only cases 1, 2 and 3.
                                                                // Any other set case desaturates every ring.
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 1)
                                                                    rendererColor = manipulatorColorX;

                                                                DrawGeometry(RingGeometry.Value, frameMatrixX, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanRotateY.Value)
                                                            {
                                                                var rendererColor = axisColorY;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 2)
                                                                    rendererColor = manipulatorColorY;

                                                                DrawGeometry(RingGeometry.Value, frameMatrixY, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanRotateZ.Value)
                                                            {
                                                                var rendererColor = axisColorZ;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 3)
                                                                    rendererColor = manipulatorColorZ;

                                                                DrawGeometry(RingGeometry.Value, frameMatrixZ, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }
                                                            break;
                                                        case EConstraints.DirectInteractionScaling:
                                                            // scaleMatrix reuses the variable declared in the
                                                            // translation case, since all switch sections share
                                                            // one scope. A scale of 1 leaves the boxes unscaled.
                                                            // The boxes are translated straight along their axis
                                                            // without any rotation.
                                                            scaleMatrix = Matrix4x4.CreateScale(1.0f);

                                                            var boxTransformMatrixX = scaleMatrix * Matrix4x4.CreateTranslation(translationX, 0.0f, 0.0f) * frameMatrix;
                                                            var boxTransformMatrixY = scaleMatrix * Matrix4x4.CreateTranslation(0.0f, translationY, 0.0f) * frameMatrix;
                                                            var boxTransformMatrixZ = scaleMatrix * Matrix4x4.CreateTranslation(0.0f, 0.0f, translationZ) * frameMatrix;

                                                            // Scaling shafts have no −0.5 shift and are
                                                            // stretched to t − 0.5 along Y before rotation. For
                                                            // t = 15 this gives 14.5, so the shaft stops short
                                                            // of the box at distance t.
                                                            var cylinderCTransformMatrixX = Matrix4x4.CreateScale(GlyphScaling, translationX - 0.5f, GlyphScaling) * Matrix4x4.CreateRotationZ(-float.Pi / 2.0f) * frameMatrix;
                                                            var cylinderCTransformMatrixY = Matrix4x4.CreateScale(GlyphScaling, translationY - 0.5f, GlyphScaling) * frameMatrix;
                                                            var cylinderCTransformMatrixZ = Matrix4x4.CreateScale(GlyphScaling, translationZ - 0.5f, GlyphScaling) * Matrix4x4.CreateRotationX(float.Pi / 2.0f) * frameMatrix;

                                                            if (CanScaleX.Value)
                                                            {
                                                                var rendererColor = axisColorX;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 1 && _directInteractionCase != 4)
                                                                    rendererColor = manipulatorColorX;

                                                                DrawGeometry(BoxGeometry.Value, boxTransformMatrixX, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderCTransformMatrixX, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanScaleY.Value)
                                                            {
                                                                var rendererColor = axisColorY;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 2 && _directInteractionCase != 5)
                                                                    rendererColor = manipulatorColorY;

                                                                DrawGeometry(BoxGeometry.Value, boxTransformMatrixY, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderCTransformMatrixY, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }

                                                            if (CanScaleZ.Value)
                                                            {
                                                                var rendererColor = axisColorZ;
                                                                if (_directInteractionCase.HasValue && _directInteractionCase != 3 && _directInteractionCase != 6)
                                                                    rendererColor = manipulatorColorZ;

                                                                DrawGeometry(BoxGeometry.Value, boxTransformMatrixZ, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                                DrawGeometry(CylinderGeometry.Value, cylinderCTransformMatrixZ, rendererColor, ERendererPosition.Global, ref lastPosition);
                                                            }
                                                            break;
                                                        case EConstraints.Default:
                                                            break;
                                                    }
                                                }
                                            }


                                            // Opaque renderers draw their opaque parts and then,
                                            // with perRun switched to the transparent setting,
                                            // their possibly-transparent parts in the same pass.
                                            // Each renderer ends with an abort check, so a pending
                                            // update stops the loop after the current renderer.
                                            foreach (var r in opaqueRenderers)
                                            {
                                                if (lastPosition != r.Position)
                                                {
                                                    lastPosition = r.Position;
                                                    SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                                }
                                                SetPerRunParameters(ref perRun, r, true);
                                                r.RenderOpaqueParts();
                                                SetPerRunParameters(ref perRun, r, false);
                                                r.RenderPossiblyTransparentParts();
                                                if (IsUpdatePending())
                                                {
                                                    updateAborted = !enforce;
                                                    break;
                                                }
                                            }

                                            if (!updateAborted)
                                            {
                                                // In pass 1 possibly-transparent renderers
                                                // contribute only their opaque parts. Their
                                                // transparent parts follow in stage 2, after all
                                                // opaque depth is in place.
                                                foreach (var r in possiblyTransparentRenderers)
                                                {
                                                    if (lastPosition != r.Position)
                                                    {
                                                        lastPosition = r.Position;
                                                        SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                                    }
                                                    SetPerRunParameters(ref perRun, r, true);
                                                    r.RenderOpaqueParts();
                                                    if (IsUpdatePending())
                                                    {
                                                        updateAborted = !enforce;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (!updateAborted)
                                            {
                                                // Always-transparent renderers also draw their
                                                // opaque parts here. Their transparent parts go
                                                // through the later OIT pass.
                                                foreach (var r in alwaysTransparentRenderers)
                                                {
                                                    if (lastPosition != r.Position)
                                                    {
                                                        lastPosition = r.Position;
                                                        SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                                    }
                                                    SetPerRunParameters(ref perRun, r, true);
                                                    r.RenderOpaqueParts();
                                                    if (IsUpdatePending())
                                                    {
                                                        updateAborted = !enforce;
                                                        break;
                                                    }
                                                }
                                            }

                                            // The blend state is reset to null before the bindings
                                            // are released, so later passes start from default
                                            // blending.
                                            ImmediateContext.SetBlendState(null);
                                        }
                                    }
                                }

                                // 2. Render possibly transparent objects to MSAA target, no depth writes ----------------------------------------------------------------
                                if (possiblyTransparentRenderers.Length > 0 && !updateAborted) //needed for MSAA usage in case multiple AOIT render techniques are used
                                {
                                    // Stage 2 draws the transparent parts of possibly-transparent
                                    // renderers into the same MSAA targets. The transparent depth
                                    // state is used here instead of the opaque one, and only if
                                    // pass 1 was not aborted.
                                    RenderingMode = 0;

                                    // These color and depth bindings use the default slot name,
                                    // while the extra targets keep slots 1 and 2 as in pass 1.
                                    using (var rtv = RTVBinding.Generate(MSAABuffer, shader))
                                    using (var dsv = DSVBinding.Generate(DepthBuffer, shader))
                                    using (var rtv2 = RTVBinding.Generate(BufferAOIT2MSAA, shader, "1"))
                                    using (var rtv3 = RTVBinding.Generate(SSAODepths, shader, "2"))
                                    using (var cbi1 = CBVBinding.Generate(_perObjectBuffer, shader, "PerObject"))
                                    using (var cbi2 = CBVBinding.Generate(_perFrameBuffer, shader, "PerFrame"))
                                    using (var cbi3 = CBVBinding.Generate(_perMaterialBuffer, shader, "PerMaterial"))
                                    using (var cbi4 = CBVBinding.Generate(_perRun, shader, "PerRun"))
                                    using (var srv2 = SRVBinding.Generate(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                                    {
                                        ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Transparent);
                                        ImmediateContext.SetBlendState(Device.AdditiveTwoTargets);

                                        foreach (var r in possiblyTransparentRenderers)
                                        {
                                            if (lastPosition != r.Position)
                                            {
                                                lastPosition = r.Position;
                                                SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                            }
                                            SetPerRunParameters(ref perRun, r, false);
                                            r.RenderPossiblyTransparentParts();
                                            if (IsUpdatePending())
                                            {
                                                updateAborted = !enforce;
                                                break;
                                            }
                                        }
                                        ImmediateContext.SetBlendState(null);
                                    }
                                }

                                // 3. Render always transparent objects to MSAA target ----------------------------------------------------
                                if (alwaysTransparentRenderers.Length > 0 && !updateAborted)
                                {
                                    // When any always-transparent renderer is self-intersectable,
                                    // its transparent parts are first drawn with the opaque depth
                                    // state while ZBufferPrefetching is set. This fills the depth
                                    // buffer before the OIT pass reads it.
                                    if (alwaysTransparentRenderers.Any(p => p.IsSelfIntersectable))
                                    {
                                        ZBufferPrefetching = true;
                                        RenderingMode = 0;

                                        // The 0.0001 bias is added here and subtracted by the same
                                        // amount after the pre-pass, so GlobalZBias returns to its
                                        // earlier value once the pass finishes normally.
                                        GlobalZBias += 0.0001f;

                                        using (var rtv = RTVBinding.Generate(MSAABuffer, shader))
                                        using (var dsv = DSVBinding.Generate(DepthBuffer, shader))
                                        using (var rtv2 = RTVBinding.Generate(BufferAOIT2MSAA, shader, "1"))
                                        using (var rtv3 = RTVBinding.Generate(SSAODepths, shader, "2"))
                                        using (var cbi1 = CBVBinding.Generate(_perObjectBuffer, shader, "PerObject"))
                                        using (var cbi2 = CBVBinding.Generate(_perFrameBuffer, shader, "PerFrame"))
                                        using (var cbi3 = CBVBinding.Generate(_perMaterialBuffer, shader, "PerMaterial"))
                                        using (var cbi4 = CBVBinding.Generate(_perRun, shader, "PerRun"))
                                        using (var srv = SRVBinding.Generate(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                                        {
                                            ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Opaque);
                                            ImmediateContext.SetBlendState(Device.AdditiveTwoTargets);

                                            foreach (var r in alwaysTransparentRenderers)
                                            {
                                                if (lastPosition != r.Position)
                                                {
                                                    lastPosition = r.Position;
                                                    SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                                }
                                                SetPerRunParameters(ref perRun, r, false);
                                                r.RenderPossiblyTransparentParts();
                                                if (IsUpdatePending())
                                                {
                                                    updateAborted = !enforce;
                                                    break;
                                                }
                                            }
                                            ImmediateContext.SetBlendState(null);
                                        }

                                        GlobalZBias -= 0.0001f;

                                        ZBufferPrefetching = false;
                                    }

                                    if (!updateAborted)
                                    {
                                        // Mode 2 with BufferAOIT1MSAA as color target selects
                                        // approximate OIT. Mode 1 with the MSAA buffer and the
                                        // headBuffer and fragmentsList UAVs selects per-pixel
                                        // fragment lists.
                                        RenderingMode = hasSomeAOIT ? 2 : 1;
                                        using (var rtv = RTVBinding.Generate(hasSomeAOIT ? BufferAOIT1MSAA : MSAABuffer, shader))
                                        using (var dsv = DSVBinding.Generate(DepthBuffer, shader)) //don't bind DS_Alt, since we want to render everything completely!
                                        using (var rtv2 = RTVBinding.Generate(BufferAOIT2MSAA, shader, "1"))
                                        using (var rtv3 = RTVBinding.Generate(SSAODepths, shader, "2"))
                                        using (var cbi1 = CBVBinding.Generate(_perObjectBuffer, shader, "PerObject"))
                                        using (var cbi2 = CBVBinding.Generate(_perFrameBuffer, shader, "PerFrame"))
                                        using (var cbi3 = CBVBinding.Generate(_perMaterialBuffer, shader, "PerMaterial"))
                                        using (var cbi4 = CBVBinding.Generate(_perRun, shader, "PerRun"))
                                        using (var srv2 = SRVBinding.Generate(ClippingPlanesBuffer, shader, "ClippingPlanes"))
                                        using (var abUAV1 = UAVBinding.Generate(_oitHeads, shader, "headBuffer"))
                                        using (var abUAV2 = UAVBinding.Generate(_oitLists, shader, "fragmentsList"))
                                        {
                                            // In list mode every head entry is cleared to −1 and
                                            // the fragment list restarts from zero, so each pixel
                                            // begins the frame with an empty list. In approximate
                                            // mode the two accumulation targets are reset to 0 and
                                            // 1 instead, and the ApproximateOIT blend state is
                                            // used.
                                            if (!hasSomeAOIT)
                                            {
                                                _oitHeads?.ClearUAV(new Int4(-1, -1, -1, -1));
                                                _oitLists?.StartFromZero();

                                                ImmediateContext.SetBlendState(Device.AdditiveTwoTargets);
                                            }
                                            else
                                            {
                                                BufferAOIT1MSAA.Value.ClearUAV_RTV(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
                                                BufferAOIT2MSAA.Value.ClearUAV_RTV(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));

                                                ImmediateContext.SetBlendState(Device.ApproximateOIT);
                                            }
                                            ImmediateContext.SetStates(Device.RS_Fill, Device.DSS4Transparent); //careful - Opaque is needed for BlendCoSoGe!

                                            foreach (var r in alwaysTransparentRenderers)
                                            {
                                                if (lastPosition != r.Position)
                                                {
                                                    lastPosition = r.Position;
                                                    SetPerFrameData(new Vector4(0.0f, 0.0f, Width, Height), lastPosition, false);
                                                }
                                                SetPerRunParameters(ref perRun, r, false);
                                                r.RenderPossiblyTransparentParts();
                                                // mustUseTransparency becomes true as soon as one
                                                // always-transparent renderer has drawn. Without it
                                                // the compose stage below is skipped.
                                                mustUseTransparency = true;
                                                if (IsUpdatePending())
                                                {
                                                    updateAborted = !enforce;
                                                    break;
                                                }
                                            }
                                            ImmediateContext.SetBlendState(null);
                                        }
                                    }
                                }

                                // The multisampled color is resolved into BackBufferPrecise before
                                // composing, because both compose paths draw their result on top
                                // of it.
                                if (!updateAborted)
                                {
                                    MSAABuffer.Value?.ResolveTo(BackBufferPrecise.Value);
                                }

                                // 4. Render transparent objects --------------------------------------------------------------------------------------------------------

                                bool isComposeDone = false;
                                var composeShader = SSRenderingShader;

                                // Composing runs only when the OIT pass actually drew something
                                // and nothing aborted.
                                if (mustUseTransparency && !updateAborted)
                                {
                                    if (hasSomeAOIT)
                                    {
                                        // Both MSAA accumulation buffers are resolved into
                                        // single-sample textures. They are read as Input1 and
                                        // Input2 by the AOITCompose pixel shader on a full-screen
                                        // quad, which is additively blended onto
                                        // BackBufferPrecise.
                                        BufferAOIT1MSAA.Value?.ResolveTo(BufferAOIT1.Value);
                                        BufferAOIT2MSAA.Value?.ResolveTo(BufferAOIT2.Value);

                                        using (var rtv = RTVBinding.Generate(BackBufferPrecise, composeShader, "0"))
                                        using (var dsv = DSVBinding.Generate(DepthBufferOIT, composeShader, "0"))
                                        using (var srv1 = SRVBinding.Generate(BufferAOIT1, composeShader, "Input1"))
                                        using (var srv2 = SRVBinding.Generate(BufferAOIT2, composeShader, "Input2"))
                                        using (var smp = SMPBinding.Generate(Device.Sampler, composeShader, "Sampler"))
                                        {
                                            // 5. Compose transparent
                                            ImmediateContext.SetStates(OIT_RS, OIT_DSS);
                                            ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                                            composeShader.DrawTriangles<ScreenVertex>(new DX_Shader_Pass() { VertexShaderName = "Copy", PixelShaderName = "AOITCompose" }, ScreenQuadOIT);

                                            ImmediateContext.SetBlendState(null);

                                            if (IsUpdatePending())
                                                updateAborted = !enforce;
                                        }
                                    }
                                    else
                                    {
                                        // The fragment-list path composes the sorted fragments
                                        // onto BackBufferPrecise. It also writes the OIT depth and
                                        // SSAO factor targets in slots 1 and 2, which is what the
                                        // later PatchR merge reads.
                                        var oitShader = OITRenderingShader;

                                        using (var rtv = RTVBinding.Generate(BackBufferPrecise, oitShader, "0"))
                                        using (var rtv2 = RTVBinding.Generate(SSAODepthsOIT, oitShader, "1"))
                                        using (var rtv3 = RTVBinding.Generate(SSAOFactorOIT, oitShader, "2"))
                                        using (var dsv = DSVBinding.Generate(DepthBufferOIT, oitShader, "0"))
                                        using (var srv1 = SRVBinding.Generate(_oitHeads, oitShader, "headBuffer"))
                                        using (var srv2 = SRVBinding.Generate(_oitLists, oitShader, "fragmentsList"))
                                        {
                                            ImmediateContext.SetStates(OIT_RS, OIT_DSS);
                                            ImmediateContext.SetBlendState(Device.AddReplaceReplace);

                                            oitShader.DrawTriangles<ScreenVertex>(new DX_Shader_Pass() { VertexShaderName = "Compose", PixelShaderName = isBlendCoSoGeRequiredButNotSet ? "ComposeCoSoGe" : "Compose" }, ScreenQuadOIT);

                                            ImmediateContext.SetBlendState(null);

                                            if (IsUpdatePending())
                                                updateAborted = !enforce;

                                            // isComposeDone is set only on the fragment-list path.
                                            // The approximate OIT path leaves it false, so the
                                            // PatchR merge does not run after it.
                                            isComposeDone = true;
                                        }
                                    }
                                }

                                if (!updateAborted)
                                {
                                    // BackBuffer is cleared before the final copy. Since color is
                                    // (0,0,0,0), both choices clear to transparent black.
                                    BackBuffer.Value?.ClearUAV_RTV(!takeScreenShot ? clearColor : new Vector4(0.0f));
                                }

                                // 6. Render SSAO & Keen-AO with binary overlaying filter in uefficient non-local approach -------------------------------------
                                if (_SSAO && !updateAborted)
                                {
                                    //filter ssao depthdata in manual steps
                                    var SSAOShader = this.SSAOShader;
                                    // For multisampled depth, a resolve kernel is chosen by sample
                                    // count; for example, 4 samples give ResolveR_4. It runs over
                                    // the depth texture's full W × H and fills the max-depth,
                                    // factor and min-depth targets.
                                    if (SSAODepths.Value.MSAA > 1)
                                    {
                                        ///in MSAA we need to apply a filter to select for each AA-fragment its equivalent result

                                        using (var dst1 = UAVBinding.Generate(SSAODepthMax, SSAOShader, "FilterDst0"))
                                        using (var dst2 = UAVBinding.Generate(SSAOFactor, SSAOShader, "FilterDst1"))
                                        using (var dst3 = UAVBinding.Generate(SSAODepthMin, SSAOShader, "FilterDst2"))
                                        using (var src1 = SRVBinding.Generate(SSAODepths, SSAOShader, "ResolveSrc"))
                                        {
                                            //so to extract the right ones that are closest to the opaque parts
                                            SSAOShader.Invoke2D($"ResolveR_{SSAODepths.Value.MSAA}", SSAODepths.Value.W, SSAODepths.Value.H, 32, 32);
                                        }

                                        if (IsUpdatePending())
                                            updateAborted = !enforce;
                                    }
                                    else //non-MSAA
                                    {
                                        // Without MSAA, the single depth sample serves as both
                                        // maximum and minimum.
                                        SSAODepths.Value.CopyTo(SSAODepthMax.Value);
                                        SSAODepths.Value.CopyTo(SSAODepthMin.Value);
                                        SSAOFactor.Value.ClearUAV(new Vector4(1.0f, 1.0f, 1.0f, 1.0f)); //first fill with 1, since we later overlay with keen-ao min factors
                                    }

                                    if (!updateAborted && isComposeDone)//merge with potential SSAO from OIT part
                                    {
                                        using (var src1 = SRVBinding.Generate(SSAODepthsOIT, SSAOShader, "FilterSrc0"))
                                        using (var src2 = SRVBinding.Generate(SSAOFactorOIT, SSAOShader, "FilterSrc1"))
                                        using (var dst1 = UAVBinding.Generate(SSAODepthMax, SSAOShader, "FilterDst0"))
                                        using (var dst2 = UAVBinding.Generate(SSAOFactor, SSAOShader, "FilterDst1"))
                                        using (var dst3 = UAVBinding.Generate(SSAODepthMin, SSAOShader, "FilterDst2"))
                                        {
                                            // PatchR folds the OIT depth and factor produced by
                                            // the fragment-list compose into the three SSAO
                                            // targets, so transparent surfaces also take part in
                                            // ambient occlusion.
                                            SSAOShader.Invoke2D("PatchR", SSAODepthMax.Value.W, SSAODepthMax.Value.H, 32, 32);
                                        }
                                    }

                                    if (!updateAborted)
                                    {
                                        using (var src1 = SRVBinding.Generate(SSAODepthMax, SSAOShader, "FilterSrc0"))
                                        using (var src2 = SRVBinding.Generate(SSAOFactor, SSAOShader, "FilterSrc1"))
                                        using (var src3 = SRVBinding.Generate(SSAODepthMin, SSAOShader, "FilterSrc2"))
                                        using (var dst1 = UAVBinding.Generate(SSAOResult, SSAOShader, "FilterDst0"))
                                        {
                                            // DetectR reads max depth, factor and min depth and
                                            // writes SSAOResult, which the final copy samples as
                                            // Input2.
                                            SSAOShader.Invoke2D("DetectR", SSAODepthMax.Value.W, SSAODepthMax.Value.H, 32, 32);
                                        }
                                    }
                                }

                                // 7. Apply SSAO/edge detection & Destroy BackBufferPrecise, depth -----------------------------------------------------
                                if (!updateAborted)
                                {
                                    // The constant holds the reciprocal texel size and an SSAO
                                    // switch in W. For a 1920 × 1080 target that is about
                                    // (0.00052, 0.00093, 0, 1) with SSAO on.
                                    _shaderCall.Item = new Vector4(1.0f / SSAODepthMax.Value.W, 1.0f / SSAODepthMax.Value.H, 0.0f, _SSAO ? 1.0f : 0.0f);

                                    // The final copy combines BackBufferPrecise (Input1) with
                                    // SSAOResult (Input2) into BackBuffer, sampling with the
                                    // clamped sampler.
                                    using (var srv = SRVBinding.Generate(SSAOResult, composeShader, "Input2"))
                                    using (var rtv = RTVBinding.Generate(BackBuffer, composeShader))
                                    using (var dsv = DSVBinding.Generate(DepthBufferOIT, composeShader))
                                    using (var srv2 = SRVBinding.Generate(BackBufferPrecise, composeShader, "Input1"))
                                    using (var smp = SMPBinding.Generate(Device.ClampedSampler, composeShader, "Sampler"))
                                    using (var cb = CBVBinding.Generate(_shaderCall, composeShader, "ShaderCall"))
                                    {
                                        // The viewport and scissor are reset to their defaults
                                        // only when SSAO ran, before the full-screen copy.
                                        if (_SSAO)
                                            SetDefaultViewportAndScissorsRegion();

                                        ImmediateContext.SetStates(OIT_RS, OIT_DSS);
                                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);
                                        composeShader.DrawTriangles<ScreenVertex>(new DX_Shader_Pass() { VertexShaderName = "Copy", PixelShaderName = "Copy" }, ScreenQuadOIT);

                                        DrawLegendShader(); //legend always fully opaque!

                                        ImmediateContext.SetBlendState(null);
                                    }

                                    // Volume data is drawn over the composed image, either as
                                    // slices or through the volume path. The 3D buffers have
                                    // already been resolved at this point, so this drawing lands
                                    // directly in BackBuffer.
                                    if (_slicesVolume is not null)
                                    {
                                        ImmediateContext.SetStates(OIT_RS, OIT_DSS);
                                        ImmediateContext.SetBlendState(Device.AdditiveOneTarget);

                                        switch (_visualizationMethod)
                                        {
                                            case EVisualizationMethod.Slices:
                                                //draw slices
                                                using (var rtv = RTVBinding.Generate(BackBuffer, shader))
                                                using (var smp = SMPBinding.Generate(Device.ClampedSampler, composeShader, "Sampler"))
                                                using (var srv = SRVBinding.Generate(TextureManager.GetValue(_volumeTFID), composeShader, "ColorMap"))
                                                {
                                                    // The slice pass reads its colors from the
                                                    // transfer-function texture that TextureManager
                                                    // returns for _volumeTFID, bound as ColorMap.
                                                    RenderSliceData(_sliceDistance);
                                                }
                                                break;
                                            case EVisualizationMethod.Volume:
                                                // The volume path is followed by a viewport and
                                                // scissor reset, so the 2D layer draws over the full
                                                // target.
                                                VolumeRenderSlicesSimple();
                                                SetDefaultViewportAndScissorsRegion();
                                                break;
                                        }

                                        ImmediateContext.SetBlendState(null);
                                    }

                                    if (!StopPresenting && !BackBuffer.Value.Invalid) //in case BGA has started already, the screenshot will be otherwise overwritten!
                                        BackBuffer.Value.CopyTo(LastPartialVisibleState.Value);
                                }
                                else if (!BackBuffer.Value.Invalid)
                                {
                                    // After an aborted frame the previous completed 3D image
                                    // replaces whatever was partly drawn, as long as the back
                                    // buffer is valid.
                                    LastPartialVisibleState.Value.CopyTo(BackBuffer.Value);
                                }
                            }
                            else if (!BackBuffer.Value.Invalid)
                            {
                                // On the slim path no 3D pass ran, so the stored 3D image is
                                // reused as the base for the 2D layer.
                                LastPartialVisibleState.Value.CopyTo(BackBuffer.Value);
                            }

                            // The 2D layer is drawn on every frame that reaches this point,
                            // including slim and aborted ones, and is passed the same enforce
                            // flag.
                            Render2D(enforce);
                            // LastCompleteVisibleState is only refreshed after a full, non-aborted
                            // frame with a valid back buffer, so it always holds a frame with both
                            // 3D and 2D content.
                            if (!updateAborted && !slimUpdate && !StopPresenting && !BackBuffer.Value.Invalid) //in case BGA has started already, the screenshot will be otherwise overwritten!
                            {
                                BackBuffer.Value.CopyTo(LastCompleteVisibleState.Value);

                                if (takeScreenShot && BusyMessage.IsShown == false && !enforce) //don't take two screenshots in a row...
                                {
                                    // Queuing requires visible items, no busy message and a
                                    // non-enforced frame. Enforced frames therefore never queue
                                    // one of their own.
                                    QueueScreenshotSaving();
                                }
                            }

                            // With _displayRenderings set, the finished frame is copied into
                            // BlendBuffer and BackBuffer is cleared to the theme background. The
                            // Blend pass then draws the copy back over it. In this method Present
                            // is called only inside this branch.
                            if (_displayRenderings)
                            {
                                var blendShader = SSRenderingShader;
                                // The background is white (255) for any theme other than Dark, and
                                // black (0) for Dark; alpha is always 255.
                                int shade = Themer.Instance.GetAppTheme() != Microsoft.UI.Xaml.ElementTheme.Dark ? 255 : 0;
                                var bcolor = new Vortice.Mathematics.Color(shade, shade, shade, 255);
                                var clearColor2 = new Vector4(bcolor.R / 255.0f, bcolor.G / 255.0f, bcolor.B / 255.0f, bcolor.A / 255.0f);

                                // The copy must come before the clear, because the Blend pass
                                // reads the frame from BlendBuffer.
                                BackBuffer.Value.CopyTo(BlendBuffer.Value);
                                BackBuffer.Value?.ClearUAV_RTV(clearColor2);

                                using (var rtv = RTVBinding.Generate(BackBuffer, blendShader))
                                using (var srv1 = SRVBinding.Generate(BlendBuffer, blendShader, "Input1"))
                                using (var smp = SMPBinding.Generate(Device.ClampedSampler, blendShader, "Sampler"))
                                using (var cb = CBVBinding.Generate(_shaderCall, blendShader, "ShaderCall"))
                                {
                                    ImmediateContext.SetStates(OIT_RS, OIT_DSS);
                                    ImmediateContext.SetBlendState(Device.AdditiveOneTarget);

                                    blendShader.DrawTriangles<ScreenVertex>(new DX_Shader_Pass() { VertexShaderName = "Blend", PixelShaderName = "Blend" }, ScreenQuadOIT); //let shader blend now

                                    ImmediateContext.SetBlendState(null);
                                }

                                //finally present everything
                                Present();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the frame is logged and not rethrown, so Render always
                // returns normally to its caller.
                RunningLog.Instance.LogException(ex);
            }
        }
	}
}
