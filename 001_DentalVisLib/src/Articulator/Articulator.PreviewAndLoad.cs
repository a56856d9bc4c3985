/*
 * Provides the articulator's occlusion preview, teardown and XML loading.
 * ComputeOcclusionPreviewAsync either drops the dynamic depth maps or sweeps each jaw movement
 * from its minimum to its maximum. At each step it re-runs SetupGeometryAsync and records the pose
 * left in _lastPose. The collected traces are then handed to the GPU collision renderer to fill
 * the lower and upper depth maps. ClearAsync releases renderers, materials and textures that
 * LoadAsync and the texture loader create. LoadAsync reads articulator headers from XML and builds
 * main parts and decorations relative to the file's directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Vortice.Mathematics;

namespace Dental.VisLib.Articulator
{
    public partial class Articulator : ManagedEntity
    {
        public async Task ComputeOcclusionPreviewAsync()
        {
            // Collision state is reset before any branch, so both the static and dynamic paths
            // start from the same state.
            NoCollisions.Set(null, false, true, true);
            using (new BusyMessage.RegionByResource("Articulator_Process_ComputingOcclusionPreview", false))
            {
                _lastDynamicTraces.Clear();
                // In the static case the dynamic depth maps are nulled, so DisplayCollisions and
                // the removal preview work without sweep data.
                if (!IsOcclusionDynamic.Value)
                {
                    _lDynamicCollision.Value = null;
                    _uDynamicCollision.Value = null;
                    // _previewed is cleared before the refresh, so visibility is rebuilt at most
                    // once per call.
                    if (_previewed)
                    {
                        _previewed = false;
                        await RefreshVisibility1Async();
                    }
                    DisplayCollisions();
                    await PreviewOcclusionCollisionRemovalAsync();
                    return;
                }

                // The jaw choice is read once up front, so both depth-map computations at the end
                // use the same value even if the setting changes during the awaits.
                bool upperJawMovement = IsUpperJawMovement.Value;
                List<Movement> movements = new List<Movement>
                {
                    new Movement(EMovementType.Protrusion, MinProtrusion, MaxProtrusion, 0.01f),
                    new Movement(EMovementType.Retrusion, MinRetrusion, MaxRetrusion, 0.01f),
                    new Movement(EMovementType.LaterotrusionLeft, MinLaterotrusionLeft, MaxLaterotrusionLeft, 0.01f),
                    new Movement(EMovementType.LaterotrusionRight, MinLaterotrusionRight, MaxLaterotrusionRight, 0.01f)
                };
                // The user's current movement values are kept here and written back after the
                // sweep.
                float protrusion = Protrusion;
                float retrusion = Retrusion;
                float laterotrusionRight = LaterotrusionRight;
                float laterotrusionLeft = LaterotrusionLeft;
                _inDynamicOcclusion = true;
                // The current maps are copied into locals so they can be passed by ref to
                // ComputeDepthMap and then stored back in the finally block.
                DepthMap lowerCollision = _lDynamicCollision.Value;
                DepthMap upperCollision = _uDynamicCollision.Value;
                try
                {
                    // All four movements start from zero, so each sweep varies exactly one
                    // parameter while the others stay neutral.
                    Protrusion = 0f;
                    Retrusion = 0f;
                    LaterotrusionRight = 0f;
                    LaterotrusionLeft = 0f;
                    List<List<Matrix4x4>> traces = new List<List<Matrix4x4>>();
                    int stepCount = 0;
                    foreach (Movement movement in movements)
                    {
                        // Each movement contributes its number of samples to the progress total,
                        // truncated to an int. For example, Min 0, Max 0.5 and Step 0.01 give 1 +
                        // 50 = 51 steps.
                        stepCount += (int)(1f + (movement.Max - movement.Min) / movement.Step);
                    }

                    // Rendering is suspended for the sweep, so the intermediate poses produced by
                    // SetupGeometryAsync are not drawn.
                    using (new D3DApp.SuspendRenderingRegion(D3DApp.MainInstance, true))
                    using (ProgressRegion progress = new ProgressRegion(stepCount))
                    {
                        foreach (Movement movement in movements)
                        {
                            List<Matrix4x4> trace = new List<Matrix4x4>();
                            // One trace list is added per movement, even if no pose is captured
                            // for it.
                            traces.Add(trace);
                            for (float value = movement.Min; value <= movement.Max; value += movement.Step)
                            {
                                switch (movement.Type)
                                {
                                    case EMovementType.Protrusion:
                                        Protrusion = value;
                                        break;
                                    case EMovementType.Retrusion:
                                        Retrusion = value;
                                        break;
                                    case EMovementType.LaterotrusionRight:
                                        LaterotrusionRight = value;
                                        break;
                                    case EMovementType.LaterotrusionLeft:
                                        LaterotrusionLeft = value;
                                        break;
                                }
                                // After geometry setup, whatever pose is left in _lastPose is
                                // taken as this step's sample.
                                await SetupGeometryAsync();
                                Matrix4x4? pose = _lastPose;
                                // _lastPose is cleared after reading, so a pose is recorded only
                                // if it was set again during this step's setup.
                                _lastPose = null;
                                if (pose.HasValue)
                                {
                                    trace.Add(pose.Value);
                                }
                                progress.Increment();
                            }

                            // The swept parameter goes back to zero before the next movement, so
                            // movements never combine.
                            switch (movement.Type)
                            {
                                case EMovementType.Protrusion:
                                    Protrusion = 0f;
                                    break;
                                case EMovementType.Retrusion:
                                    Retrusion = 0f;
                                    break;
                                case EMovementType.LaterotrusionRight:
                                    LaterotrusionRight = 0f;
                                    break;
                                case EMovementType.LaterotrusionLeft:
                                    LaterotrusionLeft = 0f;
                                    break;
                            }
                        }
                    }

                    Protrusion = protrusion;
                    Retrusion = retrusion;
                    LaterotrusionRight = laterotrusionRight;
                    LaterotrusionLeft = laterotrusionLeft;
                    // Geometry is rebuilt with the restored values so the scene matches the user's
                    // settings again.
                    await SetupGeometryAsync();
                    _lastDynamicTraces.AddRange(traces);
                    // The lower map is computed with the jaw flag as given and the upper map with
                    // its negation, each against all traces. With no GPU renderer both maps keep
                    // their prior values.
                    _gpuCollRenderer?.ComputeDepthMap(upperJawMovement, ref lowerCollision, traces);
                    _gpuCollRenderer?.ComputeDepthMap(!upperJawMovement, ref upperCollision, traces);
                }
                finally
                {
                    // The flag is cleared and the maps are written back even if the sweep throws,
                    // so the maps hold whatever values had been reached.
                    _inDynamicOcclusion = false;
                    _lDynamicCollision.Value = lowerCollision;
                    _uDynamicCollision.Value = upperCollision;
                    if (_previewed)
                    {
                        _previewed = false;
                        await RefreshVisibility1Async();
                    }
                    DisplayCollisions();
                }
                // The removal preview runs only after the finally block, so it sees the updated
                // maps.
                await PreviewOcclusionCollisionRemovalAsync();
            }
        }

        /// <summary>
        /// Tears down everything a load created. After it returns, the articulator holds no parts,
        /// materials or color-map textures.
        /// </summary>
        public async Task ClearAsync()
        {
            ResetParameters();
            Deinit();
            PointRenderer[] debugRenderers;
            MultiPartRenderer[] mainParts;
            MultiPartRenderer[] decorations;
            // The renderer lists are copied and emptied under the lock, and the copies are
            // disposed afterwards, because an await cannot appear inside a lock statement.
            lock (_lock)
            {
                debugRenderers = _debug.ToArray();
                _debug.Clear();
                mainParts = _mainParts.ToArray();
                _mainParts.Clear();
                decorations = _decorations.ToArray();
                _decorations.Clear();
            }

            foreach (RendererBase renderer in debugRenderers)
            {
                await renderer.DisposeAsync();
            }

            // Each material id is copied into a local because Delete takes it by ref.
            foreach (uint material in _materials)
            {
                uint materialId = material;
                Target.MaterialManager.Delete(ref materialId);
            }
            _materials.Clear();

            foreach (RendererBase renderer in mainParts)
            {
                await renderer.DisposeAsync();
            }

            foreach (RendererBase renderer in decorations)
            {
                await renderer.DisposeAsync();
            }

            // Renderers that borrowed the lookup texture are detached before that texture is
            // deleted.
            foreach (RendererBase renderer in _attachedTo)
            {
                renderer.LookupTextureID = 0u;
            }
            _attachedTo.Clear();
            Target.ColorLegendTextureID = 0u;
            Target.TextureManager.DeleteAndDispose(ref _colorMap1TextureID, true);
            Target.TextureManager.DeleteAndDispose(ref _colorMap2TextureID, true);
        }

        private async Task LoadCollisionSchemeTextureAsync()
        {
            // Any earlier scheme texture is released first, so repeated calls do not keep old
            // texture ids.
            Target.TextureManager.DeleteAndDispose(ref _colorMap2TextureID, true);
            uint[] textureIds = await Target.TextureManager.LoadOnceAndGetAsync(Legacy.PrependIfNotRooted("AppResources\\icons\\CollisionScheme.png"));
            // The loader returns an array of ids, which is reduced here to the one id stored in
            // _colorMap2TextureID.
            _colorMap2TextureID = Dental.VisLibPP.Extensions.ToSingleId(textureIds);
        }

        /// <summary>
        /// Adds parsed geometry to the existing part lists rather than replacing them.
        /// </summary>
        public async Task LoadAsync(string path)
        {
            path = Legacy.PrependIfNotRooted(path);
            // The path is lowercased before the directory is taken, so part paths are resolved
            // against the lowercased directory.
            path = path.ToLowerInvariant();
            // The directory keeps its trailing backslash. For example, "c:\data\art.xml" gives
            // "c:\data\". A path with no backslash gives an empty string, since LastIndexOf
            // returns -1.
            string directory = path.Substring(0, path.LastIndexOf('\\') + 1);
            // A file that fails to load, or has no root, yields null and ends the load with
            // nothing parsed.
            IEnumerable<XElement> headers = (await LoadXMLContent(path))?.Root?.Descendants(ArticulatorHeader);
            if (headers == null)
            {
                return;
            }

            foreach (XElement header in headers)
            {
                // The display information is assigned for each header, so with several headers the
                // last one is kept.
                _displayInformation = (string)header.Element(ArticulatorDisplayInformation);
                XElement settings = header.Element(ArticulatorSettingsRoot);
                IEnumerable<XElement> parameters = settings?.Elements();
                if (parameters == null)
                {
                    continue;
                }

                foreach (XElement parameter in parameters)
                {
                    // Every child of the settings element is passed to ParseParameter, including
                    // the parts and decorations containers.
                    ParseParameter(parameter);
                }

                IEnumerable<XElement> mainPartElements = settings.Element(ArticulatorMainPartsRoot)?.Elements();
                if (mainPartElements != null)
                {
                    // The elements are materialised once so the count for the progress region and
                    // the loop see the same items.
                    XElement[] parts = mainPartElements as XElement[] ?? mainPartElements.ToArray();
                    using (ProgressRegion progress = new ProgressRegion(parts.Length))
                    {
                        foreach (XElement part in parts)
                        {
                            await ParseGeometryAsync(part, directory, _mainParts);
                            progress.Increment();
                        }
                    }
                }

                IEnumerable<XElement> decorationElements = settings.Element(ArticulatorDecorationsRoot)?.Element(ArticulatorDecorationMeshesRoot)?.Elements();
                // A header without decorations skips to the next header. Its main parts have
                // already been added by then.
                if (decorationElements == null)
                {
                    continue;
                }

                XElement[] decorationMeshes = decorationElements as XElement[] ?? decorationElements.ToArray();
                using (ProgressRegion progress = new ProgressRegion(decorationMeshes.Length))
                {
                    foreach (XElement mesh in decorationMeshes)
                    {
                        await ParseGeometryAsync(mesh, directory, _decorations);
                        progress.Increment();
                    }
                }
            }
        }
    }
}
