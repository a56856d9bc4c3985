/*
 * Loads articulator parts described by XML elements into multi-part renderers, and builds a
 * preview mesh that shows where one jaw collides with the other. ParseGeometryAsync registers a
 * material from the element's colour fields and an optional texture, loads the geometry and
 * appends a renderer to the caller's collection. _lock guards both that collection and _materials.
 * GenerateNewRendererAsync creates _newRenderer on first use, moves the chosen jaw's vertices
 * through its world and collision matrices, and packs preview-map coordinates into each vertex. It
 * then asks the GPU collision renderer for a depth map and displays the collisions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Vortice.Mathematics;

namespace Dental.VisLib.Articulator
{
    public partial class Articulator : ManagedEntity
    {
        /// <summary>
        /// Returns false when Filename is missing, when the loaded geometry is null, or on any
        /// exception, which is logged. Otherwise it returns true, including when an equal-named
        /// renderer already exists. path is prefixed to both the texture and the geometry file
        /// name.
        /// </summary>
        private async Task<bool> ParseGeometryAsync(XElement e, string path, List<MultiPartRenderer> collection)
        {
            try
            {
                string name = e.Name.LocalName;
                var filenameElement = e.Element("Filename");
                var typeElement = e.Element("Type");

                // Filename is the only required child element; without it nothing is registered
                // and no material is added.
                if (filenameElement == null)
                    return false;

                string fileName = filenameElement.Value;

                var colorAmbientElement = e.Element("ColorAmbient");
                var colorDiffuseElement = e.Element("ColorDiffuse");
                var colorSpecularElement = e.Element("ColorSpecular");
                var colorEmissiveElement = e.Element("ColorEmissive");
                var colorShininessElement = e.Element("ColorShininess");
                var textureElement = e.Element("Texture");
                var articulatorIDElement = e.Element(ArticulatorID);

                // A missing diffuse colour falls back to pure red (1,0,0), and the gap is written
                // to the running log with the file name.
                var diffuseColor = colorDiffuseElement != null ? ParseColor3(colorDiffuseElement.Value) : new Color3(1, 0, 0);
                if(colorDiffuseElement == null)
                    RunningLog.Instance.WriteLine("{1} *** Geometry {0} has no diffuse color defined.", fileName, nameof(ParseGeometryAsync));

                // Texture ID stays 0 when there is no Texture element; otherwise the texture
                // manager loads the path once and reuses it on later calls.
                uint textureID = textureElement == null ? 0 : (await Target.TextureManager.LoadOnceAndGetAsync(path + textureElement.Value)).ToSingleId();

                var type = (string)typeElement;
                // For an element named Hinge with Type "Left" the name becomes "Hinge:Left"; an
                // empty or missing Type gives just "Hinge". This name is the duplicate key checked
                // below.
                var rendererName = string.IsNullOrEmpty(type) ? name : $"{name}:{type}";
                var articulatorID = (string)articulatorIDElement ?? string.Empty;

                // Ambient is scaled by 0.1 and specular by 0.5, so a white ambient becomes
                // (0.1,0.1,0.1). Shininess defaults to 50, and ambient, specular and emissive
                // default to black. Opacity always comes from CastOpacity.
                var defaultMaterialID = await Target.MaterialManager.RegisterAsync(new RegisterItem<PerMaterial>
                {
                    Data = new()
                    {
                        Ambient = new Color3((colorAmbientElement != null ? ParseColor3(colorAmbientElement.Value) : Color3s.Black).ToVector3() * 0.1f),
                        DiffuseFront = diffuseColor,
                        DiffuseBack = diffuseColor,
                        Specular = new Color3((colorSpecularElement != null ? ParseColor3(colorSpecularElement.Value) : Color3s.Black).ToVector3() * 0.5f),
                        SpecularPower = colorShininessElement?.Value.AsFloat() ?? 50,
                        Emissive = colorEmissiveElement != null ? ParseColor3(colorEmissiveElement.Value) : Color3s.Black,
                        Opacity = CastOpacity,
                        TextureID = textureID,
                    }
                });

                // The material ID is recorded even if the method later returns false or finds a
                // duplicate.
                lock (_lock)
                    _materials.Add(defaultMaterialID);

                var geometryManager = Target.GeometryManager;

                // The cast exposes LoadOnceAndGetAsync, so the same geometry file is loaded only
                // once.
                var processedGeometryIDs = await ((AsyncResourceRegister<GeometryRegisterItem, Geometry>)Target.GeometryManager).LoadOnceAndGetAsync(path + fileName);

                var geometry = geometryManager.GetValue(processedGeometryIDs.ToSingleId());

                if (geometry == null)
                {
                    return false;
                }

                MultiPartRenderer r;

                lock (_lock)
                {
                    // The duplicate check and the Add share one lock section, so two parses of the
                    // same name cannot both add. Elements with an articulator ID skip the check
                    // and always get a new renderer.
                    if (string.IsNullOrEmpty(articulatorID)
                        &&
                        collection.Where(r => r != null).Any(r => r.GeometryName == rendererName))
                        return true;

                    r = new MultiPartRenderer(Target);
                    r.GeometryName = rendererName;
                    collection.Add(r);
                }

                // These properties are set outside the lock, after the renderer is already in the
                // collection.
                r.OmitFromShowHide = true;
                await geometry.ApplyAsync(r, Target, defaultMaterialID);

                r.Scale = 1;
                r.ID = articulatorID;
                r.GeometryName = rendererName;

                return true;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the collision preview for the jaw chosen by RemoveOcclusionFromLower.
        /// </summary>
        private async Task GenerateNewRendererAsync()
        {
            // An active preview is cleared and visibility refreshed before any rebuild.
            if (_previewed)
            {
                _previewed = false;
                await RefreshVisibility1Async();
            }

            // With the preview switched off, the preview renderer is disposed and the method
            // stops.
            if (!PreviewCollisionRemoval.Value)
            {
                await _newRenderer.DisposeAsync();
                await RefreshVisibility1Async();
                return;
            }

            var r = _newRenderer.Value;

            bool isLower = RemoveOcclusionFromLower.Value;

            // On first use an empty coreless mesh is stored, its buffers are filled, and it is
            // added to VList. It is also made non-interactive and unpinned.
            if (r == null)
            {
                r = new CorelessMeshRenderer(Target)
                {
                    CurrentToolObject = eToolObject.R_DEBUGMESH2,
                    ExtVertices = [],
                    ExtIndices = [],
                    LookupTextureID = GetTextureID(),
                };

                await _newRenderer.SetAsync(r);
                r.FillBuffers();
                Target.VList.Add(r);
                await r.IsInteractive.SetAsync(false, false, true, true);
                await r.Pinned.SetAsync(false, false, true, true);

                await RefreshVisibility1Async();
            }

            r.OverrideIsUpper = isLower ? ETernary.No : ETernary.Yes;

            // A null preview map leaves the renderer untouched; a null preview matrix returns at
            // once.
            var srcMap = (isLower ? PreviewLowerMap : PreviewUpperMap)?.Value;
            if (srcMap != null)
            {
                if ((isLower ? PreviewLowerMatrix : PreviewUpperMatrix)?.Value is not { } mV3)
                    return;

                var renderer = (isLower ? LowerRenderer : UpperRenderer)?.Value;
                // Without a source renderer the preview is emptied rather than removed.
                if (renderer == null)
                {
                    r.ExtIndices = [];
                    r.ExtVertices = [];
                    r.FillBuffers();
                }
                else
                {
                    // Dynamic traces are used only when occlusion is dynamic and the static
                    // preview is not forced.
                    var dynamic = IsOcclusionDynamic.Value && !StaticPreviewInDynamic.Value;

                    Matrix4x4 mS;

                    // Only the lower jaw is moved, by the inverse of the static collision matrix;
                    // the upper jaw keeps identity.
                    if (isLower)
                        mS = _staticCollisionM.Value.InvertM();
                    else
                        mS = Matrix4x4.Identity;

                    var mC = Matrix4x4.Identity;
                    // A kept world matrix wins over GetWorld. Its inverse is applied after mV3,
                    // because System.Numerics transforms row vectors left to right.
                    if (!_keptWorlds.TryGetValue(renderer, out mC))
                        mC = GetWorld(renderer);

                    mC = mC.InvertM();

                    var mV1 = renderer.VisibleWorld;
                    var mN1 = Vertex.GetNormalTransformation(mV1);
                    var mV2 = renderer.VisibleWorld * mS;
                    var mN2 = Vertex.GetNormalTransformation(mV2);
                    mV3 = mV3 * mC;

                    var ps = renderer.ExtVertices;
                    var vs = ps.CombineUniformIntoArray(v => v.Position.ToArray());
                    var es = renderer.ExtIndices;

                    // The collision depth map is computed in a dispatched parallel task. When the
                    // reported status is false, both the vertex and index lists are emptied.
                    bool draw = await new DispatchedParallelTask(_ => X()).WaitUntilFinishedAndReportStatusEx();
                    r.ExtIndices = draw ? es : [];
                    r.ExtVertices = draw ? ps
                        .Select(v =>
                        {
                            var p = v.Position;
                            var n = v.Normal;

                            var cc = Vector3.TransformNormal(n, mN1);
                            var pp = Vector3.Transform(p, mV1);

                            var ccc = Vector3.TransformNormal(n, mN2);
                            var ppp = Vector3.Transform(p, mV2);

                            // Each point is pushed along its transformed normal, both with and
                            // without the static collision matrix.
                            pp += cc;
                            ppp += ccc;

                            // The offset position in preview-map space is packed into UV and
                            // Value so the shader can look it up against the map.
                            var ppu = Vector3.Transform(pp, mV3);

                            // The drawn position ppp includes the static collision matrix. The map
                            // lookup uses pp, which is built without it.
                            return new Vertex(ppp, v.Normal, v.Color, new Vector2(ppu.X, ppu.Y), v.MaterialID, ppu.Z);
                        }).ToArray() : [];

                    // Flat shading is forced only when the source is itself a coreless mesh.
                    r.FlatOnly = renderer is CorelessMeshRenderer;

                    r.FillBuffers();

                    var imageOut = _previewCollision.Value;

                    // The depth map reuses r.ExtIndices, so a failed task also gives it no
                    // triangles. Dynamic traces are passed only in dynamic mode.
                    _gpuCollRenderer.ComputeDepthMap(
                        !isLower,
                        ps.Select(v =>
                        {
                            var p = v.Position;
                            var n = v.Normal;

                            var cc = Vector3.TransformNormal(n, mN2);
                            var pp = Vector3.Transform(p, mV2);

                            pp += cc;

                            return new Vertex(pp, v.Normal, v.Color, v.MaterialID);
                        }).ToArray(),
                        r.ExtIndices,
                        ref imageOut,
                        dynamic ? _lastDynamicTraces : null
                    );

                    // imageOut is passed by ref and may be replaced, so it is written back to
                    // _previewCollision.
                    _previewCollision.Value = imageOut;

                    // The first successful build marks the preview active and refreshes visibility
                    // once.
                    if (!_previewed)
                    {
                        _previewed = true;
                        await RefreshVisibility1Async();
                    }

                    DisplayCollisions();

                    // Runs on the dispatched task with dynamic set to null, whatever the outer
                    // dynamic flag is; its out result is discarded.
                    void X()
                    {
                        ComputeCollisionDM(isLower, vs, es, srcMap, mV1, mV2, dynamic: null, out _);
                    }
                }
            }
        }
    }
}
