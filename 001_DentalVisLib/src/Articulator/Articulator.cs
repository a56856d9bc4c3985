/*
 * Drives the collision display between renderers that move with the articulator and fixed
 * reference renderers, and hides chosen dental and tool objects meanwhile. Turning collisions on
 * goes through InitAsync, which saves moving worlds in _keptWorlds, sets up collision, moves the
 * articulator and computes occlusion. Turning off, or lacking objects, restores kept worlds and
 * calls Deinit. Results reach the screen as per-vertex values from UpdateVertices, read through
 * the lookup texture GetTextureID picks, with legend settings written onto Target. Previous
 * opacities of hidden objects live in _savedOpacitiesD and _savedOpacitiesT, so each hide request
 * first restores them.
 */
using Dental.Utils;
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Drawing;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using System.Linq;
using Color = Vortice.Mathematics.Color;
using Dental.Utils.Core;
using Dental.VisLibPP.XMLUtils;
using Color3 = Vortice.Mathematics.Color3;
using Color4 = Vortice.Mathematics.Color4;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.DirectX;
using Nito.AsyncEx;
using Dental.VisLibPP.DirectX._2D;
using static Dental.VisLibPP.Renderers.Primitive.CorelessMeshRenderer;

namespace Dental.VisLib.Articulator
{
    public partial class Articulator : ManagedEntity
    {
        #region Declares

        /// <summary>
        /// Backing field of ComputeCollisions; only SetComputeCollisionsAsync writes it, and
        /// InitAsync reads it through the property.
        /// </summary>
        private bool _computeCollisions;
        /// <summary>
        /// Lookup texture registered by GenerateColormap1; GetTextureID returns it for
        /// ECollisionVisualization.Full.
        /// </summary>
        private uint _colorMap1TextureID;
        /// <summary>
        /// Lookup texture GetTextureID returns for ECollisionVisualization.OnlyCollisions.
        /// </summary>
        private uint _colorMap2TextureID;
        /// <summary>
        /// Null means no dental objects to hide; HideObjectsAsync skips the list then.
        /// </summary>
        private eDentalObject[] _hiddenDentalObjects;
        private eToolObject[] _hiddenToolObjects;
        /// <summary>
        /// the collison reweighting radius of the articulator from 0.5 mm (tip) to 3 mm (back)
        /// </summary>
        private const float ArticulatorCollisionRadius = 1.5f;
        #endregion
        #region Properties

        /// <summary>
        /// Replaces the whole list, so the default null unhides every dental object hidden before.
        /// HideObjectsAsync then reapplies both the dental and the tool list, not only this one.
        /// </summary>
        public async Task SetHiddenDentalObjectsAsync(eDentalObject[] value = null)
        {
            _hiddenDentalObjects = value;
            await HideObjectsAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Same as the dental setter: the tool list is replaced as a whole and both lists are
        /// reapplied.
        /// </summary>
        public async Task SetHiddenToolObjectsAsync(eToolObject[] value = null)
        {
            _hiddenToolObjects = value;
            await HideObjectsAsync().ConfigureAwait(true);
        }
        #endregion

        #region Public Functions

        public const bool DefaultOperation = false;

        /// <summary>
        /// Keep the world matrix of the moving objects (for example lower jaw) after disabling the articulator.
        /// </summary>
        public readonly Property<bool> MoveInverted;

        /// <summary>
        /// Keep the world matrix of moving objects. ONLY works if <see cref="MoveInverted"/> is true. If false, resets the world after disabling or inverting the move.
        /// </summary>
        public readonly Property<bool> KeepWorld;

        /// <summary>
        /// <see cref="RendererBase"/> instances that move according to the articulator. Assigned in external code.
        /// </summary>
        public readonly AsyncPropertyA<RendererBase> MovingObjects;
        
        /// <summary>
        /// Extra moving objects. These are used when something else than plain articulators are used to generate absolute motions.
        /// </summary>
        public readonly AsyncPropertyA<RendererBase> MovingExtras;

        /// <summary>
        /// <see cref="RendererBase"/> instances to use as collision reference.
        /// </summary>
        public readonly AsyncPropertyA<RendererBase> FixedObjects;

        /// <summary>
        /// Specifies whether the <see cref="MovingObjects"/> intersect with the <see cref="FixedObjects"/> at least once, either due to
        /// the movement using <see cref="SetStaticPoseAsync"/> or <see cref="SetDynamicMinAngleAsync"/> with a restricted range (w.r.t. velocity-based range search).
        /// </summary>
        public readonly Property<bool> DynamicInRange;

        private System.Numerics.Matrix4x4? _lastPose;

        /// <summary>
        /// Controls the displayed colormap blending (both blending between full-strength and half-strength colormaps + whether the colormaps are displayed at all).
        /// Decides in which way to use the blended colormap:
        /// 0: no colormaps are displayed at all
        /// 0..1: blend between half-strength and full-strength colormap
        /// 1..2: blend between full-strength colormap and opacity
        /// 2..3: set opacity in fixed objects
        /// 3..4: set opacity in moving objects
        /// </summary>
        public readonly SingleRangeParameter Blending;

        /// <summary>
        /// Controls defocusing of selected object
        /// </summary>
        public readonly SingleRangeParameter PartsOpacity1;

        public readonly SingleRangeParameter PartsOpacity2;
        private bool _previewFocus;

        public const bool VerboseOutput = false;

        private string _displayInformation;
        private bool _inParameterValidation;
        private bool _inRestoring;

        private readonly LazyAsyncEvent _lazyParameterEvent;
        private int _geometryUpdates;
        private int _visibilityUpdates;
        private int _movementUpdates;

        private float _localProtrusion;
        private float _localRetrusion;
        private float _localLaterotrusionLeft;
        private float _localLaterotrusionRight;

        #endregion

        #region Serialization

        /// <summary>
        /// Used for renderer lookup, the texture manager and the colour legend, so it must be set
        /// before hiding objects, generating colormaps, updating vertices or calling Deinit.
        /// </summary>
        public D3DApp Target;

        /// <summary>
        /// These strings are fixed keys; what matters for stored data is each value, not the
        /// constant's name, so edit values with care.
        /// </summary>
        private const string DefaultHeader = "Parameter";
        private const string ArticulatorHeader = "Articulator";
        private const string ArticulatorID = "Id";
        private const string ArticulatorDisplayInformation = "DisplayInformation";

        private const string ArticulatorSettingsRoot = "ArticulatorSettings";
        private const string ArticulatorMainPartsRoot = "ArticulatorMainParts";
        private const string ArticulatorDecorationsRoot = "ArticulatorDecorations";
        private const string ArticulatorDecorationMeshesRoot = "DecorationMeshes";

        private const string ProxyName = "Proxy";
        private const string LeftSide = "Left";
        private const string RightSide = "Right";

        private const string ProtrusionPName = "Protrusion";
        private const string RetrusionPName = "Retrusion";

        private const string LaterotrusionLeftPName = "LaterotrusionLeft";
        private const string LaterotrusionRightPName = "LaterotrusionRight";

        private const string IncisalNeedleRotationRadiusPName = "IncisalNeedleRotationRadius";
        private const string CondylarHeadRadiusPName = "CondylarHeadRadius";
        private const string IncisalNeedleBiasPName = "IncisalNeedleBias";
        private const string AnteriorPosteriorDistancePName = "AnteriorPosteriorDistance";
        private const string IntercondylarDistancePName = "IntercondylarDistance";
        private const string HeightUpperArticulatorPartPName = "HeightUpperArticulatorPart";
        private const string HeightFrontPlatePName = "HeightFrontPlate";
        private const string HeightIncisalNeedlePName = "HeightIncisalNeedle";
        private const string ArticulatorPositionPName = "ArticulatorPosition";

        private const string ArticulationPlaneLegRightPName = "ArticulationPlaneLegRight";
        private const string ArticulationPlaneLegLeftPName = "ArticulationPlaneLegLeft";
        private const string ArticulationPlaneIncisalNeedlePName = "ArticulationPlaneIncisalNeedle";
        private const string IncisalNeedleRadiusPName = "IncisalNeedleRadius";
        private const string ArticulationPlaneIncisalNeedleMarkerLengthYPName = "ArticulationPlaneIncisalNeedleMarkerLengthY";

        private const string FrontplateAdjustablePName = "FrontplateAdjustable";
        private const string IncisalNeedleRotationPName = "IncisalNeedleRotation";
        private const string RotationPointShiftPName = "RotationPointShift";

        private const string FrontplateAdjustablePivotPointPName = "FrontplateAdjustablePivotPoint";

        private const string BennettAngleLeftPName = "BennettAngleLeft";
        private const string BennettAngleRightPName = "BennettAngleRight";
        private const string TiltCondylarGuideRightPName = "TiltCondylarGuideRight";
        private const string TiltCondylarGuideLeftPName = "TiltCondylarGuideLeft";
        private const string RotationAxisRightPName = "RotationAxisRight";
        private const string RotationAxisLeftPName = "RotationAxisLeft";

        private const string HeightIncisalNeedleOffsetPName = "HeightIncisalNeedleOffset";

        private const string RotationFrontplateYRightPName = "RotationFrontplateYRight";
        private const string RotationFrontplateYLeftPName = "RotationFrontplateYLeft";
        private const string RotationFrontplateZPName = "RotationFrontplateZ";
        private const string TiltFrontplatePName = "TiltFrontplate";
        private const string ImmediateSideshiftRightPName = "ImmediateSideshiftRight";
        private const string ImmediateSideshiftLeftPName = "ImmediateSideshiftLeft";

        // Xml file names

        private const string DefaultsXMLLocation = "defaults.xml";

        #endregion

        #region Dynamic Articulation
        
        // --- Internal ---
        public const string OpacityPName = "Opacity";
        public readonly AsyncProperty<float> Opacity;

        readonly Dental.Utils.MVVM.ManagedProperties.Chains.Multi.MultiChainImpl<bool> _dynamicInRangeChain;
        private bool _inDynamicOcclusion;
        private bool _previewed;
        public readonly Property<bool> StaticPreviewInDynamic;
        
        GPUCollision _gpuCollRenderer;
        #endregion
        #region Visualization

        /// <summary>
        /// Every early-exit case (no moving renderers, no fixed renderers, or collisions off) ends
        /// in Deinit. A world is restored only when KeepWorld is on and one was saved; otherwise
        /// any saved entry stays until the next enable removes it.
        /// </summary>
        private async Task InitAsync()
        {
            RendererBase[] moving = MovingObjects.Value;
            RendererBase[] fixedR = FixedObjects.Value;

            if (moving.Length == 0 || fixedR.Length == 0 || !ComputeCollisions)
            {
                foreach (RendererBase moving_ in moving)
                {
                    // Null when nothing was saved for this renderer, which skips the restore
                    // below.
                    Matrix4x4? keptWorld = _keptWorlds.GetOrDefault(moving_);
                    if (KeepWorld.Value && keptWorld != null)
                    {
                        SetWorld(moving_, keptWorld.Value);
                        // Removing after restoring means a second disable does not apply the same
                        // world again.
                        _keptWorlds.Remove(moving_);
                    }
                }
                // Runs after the worlds are restored, so extras are undone and the legend texture
                // cleared last.
                Deinit();
                return;
            }
            // Each enable replaces any earlier saved world, so the kept world is always the pose
            // at the most recent enable. This runs before MoveArticulator so the saved matrix
            // is the pose before the articulator moves it.
            foreach (RendererBase moving_ in moving)
            {
                _keptWorlds.Remove(moving_);
                if (KeepWorld.Value)
                {
                    _keptWorlds.Add(moving_, GetWorld(moving_));
                }
            }

            // The three steps run in this order, and each awaited step finishes before the next
            // begins.
            InitCollision();
            await MoveArticulator().ConfigureAwait(true);
            await ComputeAndDisplayOcclusionAsync().ConfigureAwait(true);
        }
        /// <summary>
        /// Public, so it can also be called directly; it clears the legend texture to 0, which
        /// stands for no colormap.
        /// </summary>
        public void Deinit()
        {
            UndoExtras(true);
            Target.ColorLegendTextureID = 0;
            DeinitCollision();
        }


        /// <summary>
        /// Works in two passes: first every previously hidden object gets its saved opacity back,
        /// then the current lists are hidden anew. A name whose renderer is not found is neither
        /// hidden nor recorded, so nothing is restored for it later.
        /// </summary>
        private async Task HideObjectsAsync()
        {
            foreach (var dname in _savedOpacitiesD)
            {
                RendererBase r = Target.GetRenderer<RendererBase>(dname.Key);
                if (r != null)
                {
                    await r.RefreshToStyle(new Style() { Opacity = dname.Value }, true).ConfigureAwait(true);
                }
            }
            // Cleared only after all restores, so the hide pass below starts from an empty record.
            _savedOpacitiesD.Clear();

            foreach (var dname in _savedOpacitiesT)
            {
                RendererBase r = Target.GetRenderer<RendererBase>(dname.Key);
                if (r != null)
                {
                    await r.RefreshToStyle(new Style() { Opacity = dname.Value }, true).ConfigureAwait(true);
                }
            }
            _savedOpacitiesT.Clear();

            if (_hiddenDentalObjects != null)
            {
                foreach (eDentalObject dname in _hiddenDentalObjects)
                {
                    RendererBase r = Target.GetRenderer<RendererBase>(dname);
                    if (r != null)
                    {
                        // The opacity is recorded before hiding, so the next call can put it back.
                        _savedOpacitiesD.AddOrReplace(dname, r.Opacity);
                        await r.RefreshToStyle(Style.Invisible, true).ConfigureAwait(true);
                    }
                }
            }

            if (_hiddenToolObjects != null)
            {
                foreach (eToolObject dname in _hiddenToolObjects)
                {
                    RendererBase r = Target.GetRenderer<RendererBase>(dname);
                    if (r != null)
                    {
                        _savedOpacitiesT.AddOrReplace(dname, r.Opacity);
                        await r.RefreshToStyle(Style.Invisible, false).ConfigureAwait(true);
                    }
                }
            }
        }

        /// <summary>
        /// The old texture is deleted before a new one is registered, so only one colormap 1
        /// texture is held at a time. The lambda builds a 512 by 1 strip: texel j gets the heat
        /// colour of 1 - j/511 and a strength of 0.3 + 0.7·j/511. Texel 0 is white at strength 0.3;
        /// texel 511 is red at full strength.
        /// </summary>
        private void GenerateColormap1()
        {
            Target.TextureManager.DeleteAndDispose(ref _colorMap1TextureID, true);
            _colorMap1TextureID = Target.TextureManager.Register(() =>
            {
                const int textureSize = 512;
                int[] cmap = new int[textureSize];

                for (int i = 0; i < textureSize; i++)
                {
                    // pos runs from 1 at i = 0 to 0 at i = 511, and the write index 511 - i flips
                    // the order, so texel j ends up with pos = j/511.
                    float pos = 1f - (float)i / (textureSize - 1);
                    float selstr = 0.3f;
                    Color3 heat = GetHeatmapColor(1f - pos);
                    // Channels are shuffled on purpose: the strength goes in R and the heat colour
                    // in reverse order in G, B, A. Packed with R in the top byte and read as
                    // little-endian bytes, the texel comes out as (heat.R, heat.G, heat.B,
                    // strength).
                    Color4 col = new Color4(selstr + pos * (1f - selstr), heat.B, heat.G, heat.R);
                    // For i = 0 the colour is red at strength 1, giving 255<<24 plus 255. Shifting
                    // 255 by 24 wraps to a negative int in the default unchecked context, but the
                    // bit pattern stays right.
                    cmap[textureSize - 1 - i] =
                        ((int)(col.R * 255f) << 24) +
                        ((int)(col.G * 255f) << 16) +
                        ((int)(col.B * 255f) << 8) +
                        ((int)(col.A * 255f));
                }
                DX_Texture2D<int> newt = new DX_Texture2D<int>(Target.ImmediateContext, Vortice.DXGI.Format.R8G8B8A8_UNorm, textureSize, 1, false);
                newt.Upload(cmap);

                return newt;
            });
        }


        /// <summary>
        /// Piecewise linear ramp through five stops: red at 0, yellow at 0.5, green at 0.6, blue at
        /// 0.7 and white at 1. Inputs at or below 0 give red; inputs at or above 1 give white.
        /// </summary>
        public static Color3 GetHeatmapColor(float val)
        {
            Vector3 Compute()
            {
                Vector3 lowest = new Color3(1, 0, 0).ToVector3();
                Vector3 secondLowest = new Color3(1, 1, 0).ToVector3();
                Vector3 median = new Color3(0.1f, 1, 0.1f).ToVector3();
                Vector3 secondHighest = new Color3(0.3f, 0.3f, 1).ToVector3();
                Vector3 highest = new Color3(1, 1, 1).ToVector3();

                if (val <= 0)
                    return lowest;

                if (val >= 1)
                    return highest;

                Vector3 vLowerInterval = secondLowest - lowest;
                Vector3 vMediumInterval = median - secondLowest;
                Vector3 vHigherInterval = secondHighest - median;
                Vector3 vHighestInterval = highest - secondHighest;

                float lower = 0f;
                float lowMed = 0.5f;
                float medHigh = 0.6f;
                float higher = 0.7f;
                float highest_ = 1.0f;

                Vector3 vColor;

                // Each branch is entered only when val is at or above the lower stop, so the Abs
                // calls change nothing and the fraction stays in [0, 1). For example, val = 0.25
                // gives red + 0.5·(0,1,0) = (1, 0.5, 0).
                if (val < lowMed)
                {
                    vColor = lowest + Math.Abs(val - lower) / Math.Abs(lowMed - lower) * (vLowerInterval);
                }
                else if (val < medHigh)
                {
                    vColor = secondLowest + Math.Abs(val - lowMed) / Math.Abs(medHigh - lowMed) * (vMediumInterval);
                }
                else if (val < higher)
                {
                    // For example, val = 0.65 gives (0.1,1,0.1) + 0.5·(0.2,-0.7,0.9) = (0.2, 0.65,
                    // 0.55).
                    vColor = median + Math.Abs(val - medHigh) / Math.Abs(higher - medHigh) * (vHigherInterval);
                }
                else
                {
                    vColor = secondHighest + Math.Abs(val - higher) / Math.Abs(highest_ - higher) * (vHighestInterval);
                }
                return vColor;
            }

            Vector3 rgb = Compute();
            return new Color3(ref rgb);
        }

        /// <summary>
        /// Builds one value per vertex and writes it into ExtVertices; vertices not listed in
        /// indices get 0. Every index must be below NumVertices, and ExtVertices must not be longer
        /// than NumVertices. An early return for a null r or null indices leaves the renderer, the
        /// legend and _attachedTo untouched.
        /// </summary>
        private void UpdateVertices(IList<int> indices, IList<float> strength, RendererBase r)
        {
            if (r == null)
            {
                return;
            }
            float[] rw = new float[r.NumVertices];
            if (indices == null) 
            {
                return;
            }
            for (int i = 0; i < indices.Count; i++)
            {
                // When strength is shorter than indices, the extra indices count as depth-only and
                // get the value 1.
                bool onlyDepth = i >= strength.Count;
                int index = indices[i];
                // Strength in [-1, 1] maps linearly to a value in [1, 0], and values outside that
                // range are clamped. So s = 1 gives 0, s = 0 gives 0.5, s = 0.4 gives 0.3, and s =
                // -1 gives 1.
                rw[index] = 1f - Math.Min(Math.Max(onlyDepth ? 0f : (0.5f * strength[i] + 0.5f), 0f), 1f);
            }
            for (int i = 0; i < r.ExtVertices.Length; i++)
            {
                // Read, modify and write back, so the change lands in the array even if Vertex is
                // a value type.
                Vertex v = r.ExtVertices[i];
                v.Value = rw[i];
                r.ExtVertices[i] = v;
            }
            r.UpdateVertexBuffer(false, true, true);
            r.GrayscaleOnTexture = true;
            uint tid = GetTextureID();
            Target.ColorLegendTextureID = r.LookupTextureID = tid;
            Target.ColorLegendBounds = D3DApp.DefaultLegendBoundsV;
            Target.LegendOrientation = D3DApp.ELegendOrientation.Vertical;
            // Min is set above Max, so the legend scale runs from 1.5 down to -1.5.
            Target.LegendMin = 1.5;
            Target.LegendMax = -1.5;
            Target.LegendBias = 0f;
            Target.LegendScale = 1f;
            Target.LegendTitle = Resources.GetString("Value_ArticulatorCollision");
            Target.LegendUnit = Resources.GetString("Unit_MM");

            // Only renderers that reach this point are recorded.
            _attachedTo.Add(r);
        }

        /// <summary>
        /// Points every fixed and moving renderer, plus _newRenderer, at the texture for the
        /// current visualization mode. A null entry in either list returns at once, so no later
        /// renderer, nor _newRenderer, is updated.
        /// </summary>
        public void UpdateColormap()
        {
            uint tid = GetTextureID();
            foreach (RendererBase r in FixedObjects.Value)
            {
                if (r == null) return;
                Target.ColorLegendTextureID = r.LookupTextureID = tid;
            }
            foreach (RendererBase r in MovingObjects.Value)
            {
                if (r == null) return;
                Target.ColorLegendTextureID = r.LookupTextureID = tid;
            }
            if (_newRenderer.Value != null) _newRenderer.Value.LookupTextureID = tid;
        }

        private uint GetTextureID()
        {
            // A texture ID of 0 stands for no colormap. None and any unknown mode both use it.
            switch(CollisionsVisualization.Value)
            {
                case ECollisionVisualization.Full: return _colorMap1TextureID;
                case ECollisionVisualization.OnlyCollisions: return _colorMap2TextureID;
                case ECollisionVisualization.None:
                default: return 0;
            }
        }

        #endregion

        /// <summary>
        /// Only the flag; InitAsync may still find no objects and fall back to Deinit while this
        /// stays true.
        /// </summary>
        public bool ComputeCollisions => _computeCollisions;

        /// <summary>
        /// Switches collision computation on/off
        /// </summary>
        /// <param name="value">True = on</param>
        public async Task SetComputeCollisionsAsync(bool value)
        {
            // An unchanged value returns early, so enabling twice does not save the worlds again.
            if (_computeCollisions == value)
            {
                return;
            }

            _computeCollisions = value;
            if (_computeCollisions)
            {
                await InitAsync().ConfigureAwait(true);
            }
            else
            {
                Deinit();
            }
        }

        /// <summary>
        /// True maps to 100 and false to 0; DefaultOperation, being false, would give 0.
        /// </summary>
        public static float TranslateOperation2Opacity(bool removeCollision)
        {
            return removeCollision ? 100f : 0f;
        }
    }
}
