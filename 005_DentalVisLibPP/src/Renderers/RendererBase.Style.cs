/*
 * Reads and writes a renderer's display style and rebuilds its mesh. GetRuntimeStyle captures part
 * of the current state as a Style. ApplyStyleInternalAsync goes the other way: it mostly copies
 * only the non-null fields of a combined Style onto the renderer and its material, but it resets a
 * few items when the style leaves them out. The color patch methods record or remove entries in
 * the StyleManager singleton and then re-apply through RefreshToStyle. ReMeshAsync slices the
 * current geometry on a worker thread, then replaces the vertices, indices and GPU buffers.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using static Dental.VisLibPP.FileFormats.Geometry;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLibPP.Managing;
using Dental.Utils.MVVM.ManagedProperties;
using Vortice.Mathematics;
using Style = Dental.VisLibPP.XMLUtils.Style;

namespace Dental.VisLibPP.Renderers
{
    public abstract partial class RendererBase : IRendererBase
    {
        /// <summary>
        /// Pairs a dental object with a renderer; both fields are readonly and set only by the
        /// constructor.
        /// </summary>
        public struct VisibilityChangedEventArgs
        {
            public readonly eDentalObject Src;
            public readonly RendererBase R;

            public VisibilityChangedEventArgs(eDentalObject src, RendererBase r)
            {
                Src = src;
                R = r;
            }
        }

        public delegate Task<bool> Reaction(RendererBase r, InteractionSource start, InteractionSource end, bool captured, bool released);
        public delegate bool Validator(RendererBase r, Matrix4x4 world);

        /// <summary>
        /// Reads the backing fields directly, not the public setters. Reference stays null when
        /// ReferenceDentalObject IsNull. Material colors, World and the spread settings are not
        /// captured, so applying this snapshot does not restore them.
        /// </summary>
        public Style GetRuntimeStyle()
        {
            var configured = new Style
            {
                RadiusScale = _radiusScale,
                Reference = ReferenceDentalObject.IsNull()? null : ReferenceDentalObject,
                CanGrab = _canGrab.Value,
                NoGrabUndo = _noGrabUndo,
                CanGrabAsWhole = CanGrabAsAWhole,
                SSAO = useSSAO,
                FlatShading = FlatShading,
                ShowWireframe = _showWireframe,
                ShowPointCloud = _showPointCloud,
                ShowFilledMesh = _showFilledMesh,
                ShowOutline = _showOutline,
                Opacity = _opacity.Value
            };

            return configured;
        }

        public event EventHandler NotifyOnOpacityChange;
        public event EventHandler NotifyOnRenderingStyleChange;

        /// <summary>
        /// Does nothing when there is no current dental object. Otherwise it stores the color as a
        /// patch for that object and re-applies the style, so the patch takes effect through the
        /// normal style path.
        /// </summary>
        public Task PatchStyleAsync(Windows.UI.Color c)
        {
            var dobj = CurrentDentalObject;
            if (dobj.IsNull()) return Task.CompletedTask;

            StyleManager.Instance.PatchStyleFor(dobj, c);
            return RefreshToStyle(default, false);
        }


        /// <summary>
        /// Removes every patch for the current object and refreshes, which is the reverse of
        /// PatchStyleAsync.
        /// </summary>
        public Task UndoPatchStyleAsync()
        {
            var dobj = CurrentDentalObject;
            if (dobj.IsNull()) return Task.CompletedTask;

            StyleManager.Instance.DeletePatches(dobj);
            return RefreshToStyle(default, false);
        }

        /// <summary>
        /// A null style is a no-op. Most fields are applied only when set. HighlightPoints,
        /// Link2Parent and PostEffects0 are reset when absent, and opacity reuses the last opacity
        /// it received.
        /// </summary>
        private async Task ApplyStyleInternalAsync(Style? combinedStyle = null)
        {
            if (combinedStyle is null) return;

            if (combinedStyle.PreserveDetails != null) PreserveDetails = (bool)combinedStyle.PreserveDetails;
            if (combinedStyle.DualHighlight != null) DualHighlight = (bool)combinedStyle.DualHighlight;
            if (combinedStyle.RadiusScale != null) RadiusScale = (float)combinedStyle.RadiusScale;
            if (combinedStyle.IdentifyAbutment != null) IdentifyAbutment = (bool)combinedStyle.IdentifyAbutment;
            if (combinedStyle.Reference != null) ReferenceDentalObject = (eDentalObject)combinedStyle.Reference;
            if (combinedStyle.CanGrab != null) await _canGrab.SetAsync((bool)combinedStyle.CanGrab, false, true);
            if (combinedStyle.NoGrabUndo != null) _noGrabUndo = (bool)combinedStyle.NoGrabUndo;
            if (combinedStyle.CanGrabAsWhole != null) CanGrabAsAWhole = (bool)combinedStyle.CanGrabAsWhole;
            if (combinedStyle.AlwaysRotateCamera != null) AlwaysRotateCamera = (bool)combinedStyle.AlwaysRotateCamera;
            // The W component holds the squared radius: a radius of 0.5 gives 0.25. With no
            // locations, or with no HighlightPoints in the style, the highlights are cleared.
            if (combinedStyle.HighlightPoints is HighlightPoints points)
            {
                var xyzr = await D3DApp.GetPointLocationsAsync(points);
                HighlightPoints = xyzr is null || xyzr.Length == 0? null : xyzr.Select(p => new HighlightPoint { XYZR = new(p.X, p.Y, p.Z, points.Radius * points.Radius), Color = points.Color }).ToArray();
            }
            else
            {
                HighlightPoints = null;
            }

            // Starts from the existing material, so properties the style omits keep their current
            // values. A fresh default is used only when no material exists yet.
            PerMaterial matNow = (BaseMaterial is null) ? new() : (PerMaterial)BaseMaterial;
            bool haveChangedMaterial = false;

            if (combinedStyle.Ambient != null)
            {
                matNow.Ambient = combinedStyle.Ambient.Color3;
                haveChangedMaterial = true;
            }

            // With no DiffuseBlend, the blend is transparent black: A = 0 makes weightOut 1 and
            // overf zero, so the diffuse colors pass unchanged. For a blend of (1,0,0,0.25) and a
            // front diffuse of (0,0,1), the result is (0,0,1)*0.75 + (0.25,0,0) = (0.25,0,0.75).
            var wantedBlendOver = combinedStyle.DiffuseBlend == null ? new Vortice.Mathematics.Color4(0, 0, 0, 0) : combinedStyle.DiffuseBlend.Color;
            _lastBlendOver = wantedBlendOver;
            var overf = new Color3(wantedBlendOver.R, wantedBlendOver.G, wantedBlendOver.B).ToVector3() * wantedBlendOver.A;
            var overb = new Color3(wantedBlendOver.R, wantedBlendOver.G, wantedBlendOver.B).Invert().ToVector3() * wantedBlendOver.A;
            float weightOut = 1f - wantedBlendOver.A;

            // A forced diffuse color replaces all the style's diffuse fields. The back face gets
            // the inverted color, blended with the inverted blend color.
            if (_forcedDiffuseColor.HasValue)
            {
                var c = _forcedDiffuseColor.Value;
                matNow.DiffuseFront = new Color3(c.ToVector3() * weightOut + overf);
                matNow.DiffuseBack = new Color3(c.Invert().ToVector3() * weightOut + overb);

                haveChangedMaterial = true;
            }
            else
            {
                if (combinedStyle.DiffuseFront != null)
                {
                    matNow.DiffuseFront = new Color3(combinedStyle.DiffuseFront.Vector3 * weightOut + overf);
                    haveChangedMaterial = true;
                }
                if (combinedStyle.DiffuseBack != null)
                {
                    matNow.DiffuseBack = new Color3(combinedStyle.DiffuseBack.Vector3 * weightOut + overb);
                    haveChangedMaterial = true;
                }
                // Diffuse is applied after DiffuseFront and DiffuseBack, so when it is present it
                // overrides both.
                if (combinedStyle.Diffuse != null)
                {
                    var c = combinedStyle.Diffuse.Color3;
                    matNow.DiffuseFront = new Color3(c.ToVector3() * weightOut + overf);
                    matNow.DiffuseBack = new Color3(c.Invert().ToVector3() * weightOut + overb);
                    haveChangedMaterial = true;
                }
            }

            if (combinedStyle.Emissive != null)
            {
                matNow.Emissive = combinedStyle.Emissive.Color3;
                haveChangedMaterial = true;
            }
            if (combinedStyle.Specular != null)
            {
                matNow.Specular = combinedStyle.Specular.Color3;
                haveChangedMaterial = true;
            }
            if (combinedStyle.SpecularPower != null)
            {
                matNow.SpecularPower = (float)combinedStyle.SpecularPower;
                haveChangedMaterial = true;
            }
            if (combinedStyle.FresnelTransparency != null)
            {
                if ((bool)combinedStyle.FresnelTransparency)
                    matNow.Flags |= PerMaterial.EFlags.FresnelTransparency;
                else
                    matNow.Flags &= ~PerMaterial.EFlags.FresnelTransparency;

                haveChangedMaterial = true;
            }
            if (combinedStyle.DualHighlight != null)
            {
                if ((bool)combinedStyle.DualHighlight)
                    matNow.Flags |= PerMaterial.EFlags.DualHighlight;
                else
                    matNow.Flags &= ~PerMaterial.EFlags.DualHighlight;

                haveChangedMaterial = true;
            }
            // Runs after every diffuse step, so the back face takes the final blended front color.
            if (combinedStyle.SameColoring != null && (bool)combinedStyle.SameColoring)
            {
                matNow.DiffuseBack = matNow.DiffuseFront;
                haveChangedMaterial = true;
            }

#pragma warning disable CA1416 // Validate platform compatibility
            // Any non-blank Texture marks the material as changed. The value "null" (any case), or
            // a name without a png/jpg/jpeg extension, sets TextureID to 0. An image name is
            // resolved under AppResources and then rooted before loading.
            var compositeColor = combinedStyle.Texture;
            if (!string.IsNullOrWhiteSpace(compositeColor))
            {
                if (!"null".Equals(compositeColor, StringComparison.OrdinalIgnoreCase) &&
                    (compositeColor.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || compositeColor.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || compositeColor.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)))
                {
                    compositeColor = @"AppResources\" + compositeColor;

                    compositeColor = compositeColor.PrependIfNotRooted();


                    var texIDs = await Target.TextureManager.LoadOnceAndGetAsync(compositeColor);
                    matNow.TextureID = texIDs.ToSingleId();
                }
                else
                {
                    matNow.TextureID = 0;
                }

                // done anyway:
                haveChangedMaterial = true;
            }
#pragma warning restore CA1416 // Validate platform compatibility

            // The material is committed, and an update requested, only when it differs from the
            // current one. Re-applying an identical style triggers no redraw.
            if (haveChangedMaterial)
            {
                if (BaseMaterial is null || !matNow.EqualsTo(BaseMaterial.Value))
                {
                    BaseMaterial = matNow;
                    RequestUpdate();
                }
            }

            if (combinedStyle.SSAO != null)
                ExtUseSSAO = (bool)combinedStyle.SSAO;
            if (combinedStyle.FlatShading != null)
                FlatShading = (bool)combinedStyle.FlatShading;
            if (combinedStyle.WireframeColor != null)
                WireframeColor = combinedStyle.WireframeColor.Color3;
            if (combinedStyle.ShowWireframe != null)
                ShowWireframe = (bool)combinedStyle.ShowWireframe;
            if (combinedStyle.ShowPointCloud != null)
                ShowPointCloud = (bool)combinedStyle.ShowPointCloud;
            if (combinedStyle.ShowFilledMesh != null)
                ShowFilledMesh = (bool)combinedStyle.ShowFilledMesh;
            if (combinedStyle.ShowOutline != null)
                ShowOutline = (bool)combinedStyle.ShowOutline;
            if (combinedStyle.ScalePointCloud != null)
                ScalePointCloud = (bool)combinedStyle.ScalePointCloud;

            // Assigned unconditionally, so a style without Link2Parent clears any earlier link.
            Link2Parent = combinedStyle.Link2Parent;

            if (combinedStyle.World != null)
                World = (Matrix4x4)combinedStyle.World;
            // Sandwiches postWorld between translations to and from the centroid's world position,
            // so it scales or rotates about the centroid. Numerics applies the left factor first.
            // With the centroid at (10,0,0) and a scale of 2, the point (11,0,0) becomes (1,0,0),
            // then (2,0,0), then (12,0,0). Without WorldAtCentroid, any earlier post-effect is
            // reset to identity.
            if (combinedStyle.WorldAtCentroid is Matrix4x4 postWorld)
            {
                var go2w = Vector3.Transform(Centroid, VisibleWorldWithoutPostEffects);
                PostEffects0 = Matrix4x4.CreateTranslation(-go2w) *
                               postWorld *
                               Matrix4x4.CreateTranslation(go2w);
            }
            else
            {
                PostEffects0 = Matrix4x4.Identity;
            }

            if (combinedStyle.Spread != null)
                Spread = (bool)combinedStyle.Spread;
            if (combinedStyle.IsDecoration != null)
                IsDecoration = (bool)combinedStyle.IsDecoration;
            // Passes Item2 as the first argument and Item1 as the second.
            if (combinedStyle.GroupSpread != null)
                SpreadSetter(combinedStyle.GroupSpread.Item2, combinedStyle.GroupSpread.Item1);
            // The last opacity is remembered, so a later style without Opacity still re-applies it
            // with that style's factor. The override factor wins over OpacityFactor, and the
            // default is 1. The factor is capped at 1 but has no lower bound: an opacity of 0.8
            // with a factor of 0.5 gives 0.4, and with a factor of 2 it stays 0.8.
            if (combinedStyle.Opacity != null) _lastOpacity = combinedStyle.Opacity;
            if (_lastOpacity is float alpha)
            {
                float globOpacity = combinedStyle.OpacityFactorOverride ?? combinedStyle.OpacityFactor ?? 1.0f;
                globOpacity = (float)System.Math.Min(globOpacity, 1.0d);

                alpha *= globOpacity;

                // If the object would be visible but every draw mode is off, filled mesh is
                // switched on so the opacity has something to show.
                if (alpha > 0 && !ShowFilledMesh && !ShowPointCloud && !ShowWireframe)
                    ShowFilledMesh = true;

                await _opacity.SetAsync(alpha, false, true);
            }
        }

        /// <summary>
        /// Bounding-box sizes are rounded to whole units before the slicing parameters are
        /// computed. If slicing returns null, the failure is logged and the existing geometry is
        /// kept.
        /// </summary>
        public async Task ReMeshAsync(Decimal3 stepsInUMs)
        {
            Vector3[] ps = (from d in ExtVertices select d.Position).ToArray();
            int[] inds = ExtIndices;

            var bbox = new QuickBoundingBox(ps);
            var dims = new Decimal3((decimal)System.Math.Round(bbox.Width), (decimal)System.Math.Round(bbox.Height), (decimal)System.Math.Round(bbox.Depth));
            var pars = Target.ComputeParamsForSlicing(dims, stepsInUMs);

            // The slice is fed the current positions and indices, and only triangles are kept,
            // with no volume and no thickenings.
            pars.StoreVolume = false;
            pars.Unslab = true;
            pars.StoreTriangles = true;
            pars.Thickenings = null;
            pars.Vertices = ps;
            pars.Indices = inds;

            // Slicing runs on the thread pool; the rest of the method continues after the await.
            var result = await Task.Run(() => (Target).Slice(pars));
            if (result is null)
            {
                RunningLog.Instance.WriteLine("Renderer re-meshing failed.");
                return;
            }

            // Each returned position is mapped through IJK2XYZ and becomes a white vertex. Indices
            // are rebuilt from that vertex list.
            var t = result.Results.IJK2XYZ;
            var c = new Color(Colors.White);
            var verts = (from q in result.Triangles select new Vertex(Vector3.Transform(q, t), c, 0, -1f)).ToList();
            var newIndices = new List<int>();
            RecreateIndices(verts, newIndices);
            // Vertices and Indices are both replaced before FillBuffers, so the buffers are filled
            // from the new mesh.
            Vertices = verts.ToArray();
            Indices = newIndices.ToArray();

            FillBuffers();
        }
    }
}
