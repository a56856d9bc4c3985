/*
 * Assembles a platform's printable output and keeps its preset names and preview state consistent.
 * GetOutputMeshAsync merges the united mesh with supports, labels, plunger rings, platforms and
 * carvings into one cached renderer, and GenerateImageAsync renders that mesh into base64 PNG
 * previews. ReleaseRenewableResourcesAsync drops every generated renderer and then the cached
 * output, so the next request rebuilds from current state. The Patch overloads rename preset
 * references when a preset changes, and the preparation-area methods toggle per-vertex hatching on
 * the united mesh. IndicesMeshMap lazily inverts MeshIndicesMapEx so callers can go from a mesh
 * vertex back to its source position.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.VisLibPP.Application3D;

namespace Dental.CAD.Logic.PrSt
{
    public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
    {
        /// <summary>
        /// A single static instance, so every platform shares the same handler list.
        /// </summary>
        public static readonly AsyncEventHandler<IPrintStudioChecked> ClickAsync = new AsyncEventHandler<IPrintStudioChecked>();

        /// <summary>
        /// Indications grouped here as one static set; the array is shared by all instances.
        /// </summary>
        public static readonly EIndication[] BulkIndications = new EIndication[]
        {
            EIndication.DentureBase, EIndication.DentureTeeth, EIndication.DentureMonoblock, EIndication.CustomTray, EIndication.GothicArch
        };

        /// <summary>
        /// Builds one tuple per thickening start: its XY position, the start and end slices, the
        /// inner radius W minus ThickeningR, and the outer radius W.
        /// </summary>
        public List<Tuple<Vector2, int, int, float, float>> GenerateThickenings(SlicingRequest req)
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            float rDiff = core.ThickeningR.Value;
            int start = core.GetIntParameter("ThickeningStart", "0");
            int end = core.GetIntParameter("ThickeningEnd", "0");

            // When both parameters are left at their "0" default, there are no thickenings and an
            // empty list is returned.
            if (start == 0 && end == 0)
                return new List<Tuple<Vector2, int, int, float, float>>();

            // The configured slice numbers are converted through the request, with 1500 and 2700
            // passed as the second argument for start and end.
            start = req.RecomputeSlice(start, 1500m);
            end = req.RecomputeSlice(end, 2700m);
            return ThickeningStarts.Select(t => new Tuple<Vector2, int, int, float, float>(t.XY(), start, end, t.W - rDiff, t.W)).ToList();
        }

        /// <summary>
        /// Returns the XY of the first thickening start, or null when there are none.
        /// </summary>
        public Vector2? GenerateProbe()
        {
            if (!ThickeningStarts.Any()) return null;
            return ThickeningStarts.First().XY();
        }

        /// <summary>
        /// X and Y come from the parent's print bounds, and Z is the platform Height truncated to
        /// an int.
        /// </summary>
        public Decimal3 ComputePrintDimensions()
        {
            var bounds = Parent.ComputePrintBounds();
            int height = (int?)(int)Height.Value ?? 43;
            return new Decimal3(bounds.X, bounds.Y, height);
        }

        public async Task MergeSupportStructuresAsync()
        {
            // Flood fill is requested only when the parent has not disabled it and the MSAA
            // setting is at most 2; with no united mesh the result is false.
            var closeHoles = () => UnitedMesh.Value?.DiagnoseAndCloseHoles(!Parent.NoFloodFill.Value && SettingsStoreCAD.Slicing_MSAAProperty.Value <= 2) ?? false;
            // The hole closing runs on the thread pool, and its result is stored in HadHoles.
            HadHoles.Set(await Task.Run(closeHoles));
            // The overhang glyphs are cleared, so they are rebuilt against the patched mesh.
            await SupportStructuresOverhangGlyphs.SetAsync(null);
        }

        /// <summary>
        /// Clearing the cache makes the next GetOutputMeshAsync call rebuild the merged mesh.
        /// </summary>
        public Task ResetOutputMeshAsync() => _outputFinalMesh.SetAsync(null);

        /// <summary>
        /// Once built, the cached renderer is returned whatever value supports has, until
        /// ResetOutputMeshAsync clears it.
        /// </summary>
        public async Task<CorelessMeshRenderer> GetOutputMeshAsync(bool supports = true)
        {
            var r = _outputFinalMesh.Value;
            if (r != null) return r;

            List<Vertex> vs = new();
            List<int> es = new();

            // Appends a renderer's geometry in world space: vertices go through VisibleWorld and
            // its normal matrix, their Flags are kept, and indices are shifted by the vertices
            // already gathered. For example, with 100 vertices already in vs, the renderer's index
            // 0 becomes 100.
            void appendRenderer(RendererBase? sub)
            {
                if (sub == null) return;
                Matrix4x4 mV = sub.VisibleWorld;
                Matrix4x4 mN = Vertex.GetNormalTransformation(mV);
                int n = vs.Count;
                vs.AddRange(sub.ExtVertices.Select(v =>
                {
                    var v2 = v.Transform(ref mV, ref mN);
                    v2.Flags = v.Flags;
                    return v2;
                }));
                es.AddRange(sub.ExtIndices.Select(i => n + i));
            }

            // Only late platform merge with a united mesh present folds the extra geometry in;
            // otherwise the output is the united mesh alone.
            if (Parent.LatePlatformMerge.Value && UnitedMesh.Value != null)
            {
                var src = UnitedMesh.Value;
                // Support geometry is emitted with the united mesh's world matrix, so it lands in
                // the same frame as the mesh appended just below.
                Matrix4x4 mV = src.VisibleWorld;

                appendRenderer(src);

                if (supports)
                {
                    SupportStructuresCones.Value?.ToLists(vs, es, mV);
                    SupportStructuresCylinders.Value?.ToLists(vs, es, mV);
                    SupportStructuresSpheres.Value?.ToLists(vs, es, mV);
                }

                appendRenderer(TextLabels.Value);

                foreach (var sub in PlungerRings.Value)
                {
                    appendRenderer(sub);
                }

                foreach (var sub in SupportPlatforms.Value)
                {
                    sub.ToLists(vs, es, mV);
                }

                foreach (var sub in SupportPlatforms2.Value)
                {
                    sub.ToLists(vs, es, mV);
                }

                foreach (var sub in Carvings.Value)
                {
                    // Carvings that are negative volumes are left out of the merged mesh, so only
                    // additive carvings become geometry.
                    if (sub is INegativeVolume)
                        continue;
                    sub.ToLists(vs, es, mV);
                }

                foreach (var sub in Carvings2.Value)
                {
                    if (sub is INegativeVolume)
                        continue;
                    sub.ToLists(vs, es, mV);
                }
            }
            else
            {
                appendRenderer(UnitedMesh.Value);
            }

            // The gathered lists become a new renderer stored in _outputFinalMesh, and that stored
            // value is returned.
            await PrintStudioCore.CreateAndSetRendererAsync(_outputFinalMesh, vs, es);
            return _outputFinalMesh.Value;
        }

        /// <summary>
        /// Every generated renderer is dropped, including both cone backups, and the output cache
        /// is cleared last so it cannot keep the old parts alive.
        /// </summary>
        public async Task ReleaseRenewableResourcesAsync()
        {
            await TextLabels.SetAsync(null);
            await PlungerRings.SetAsync(null);
            await SupportPlatforms.SetAsync(null);
            await SupportPlatforms2.SetAsync(null);
            await Carvings.SetAsync(null);
            await Carvings2.SetAsync(null);
            await SupportStructuresCones.SetAsync(null);
            SupportStructuresConesBackup.Set(null);
            SupportStructuresConesBackupEx.Set(null);
            await SupportStructuresCylinders.SetAsync(null);
            await SupportStructuresSpheres.SetAsync(null);
            await SupportStructuresOverhangGlyphs.SetAsync(null);
            await ResetOutputMeshAsync();
        }

        /// <summary>
        /// The used collections are emptied first, so each recompute runs with an empty input and
        /// leaves no supports, platforms or carvings.
        /// </summary>
        public async Task DeleteAllSupportsAsync(SupportStructuresRequest req)
        {
            UsedPoints.Clear();
            UsedCurves.Clear();
            UsedSupportPlatforms.Clear();
            UsedCarvings.Clear();
            await ComputeSSAsync(new(), req);
            await ComputeSPAsync(new(), req);
            await ComputeCAsync(new(), req);
        }

        /// <summary>
        /// Every used point is set to the parent's default point preset name.
        /// </summary>
        public void SetPresetToDefault()
        {
            string name = Parent.DefaultPointPreset.Value!;
            foreach (var point in UsedPoints.Source)
            {
                point.Preset = name;
            }
        }

        /// <summary>
        /// Core points that reference the old name are flagged "#UPDATEREQUIRED#" even when the
        /// name is unchanged. Points and curves are then renamed, and the _corePresets index moves
        /// to the new name, with _coreReverse updated to match.
        /// </summary>
        public void Patch(SupportStructurePreset? old, SupportStructurePreset? @new)
        {
            string nameOld = old?.Name!;
            string nameNew = @new?.Name!;

            foreach(var k in _corePoints)
            {
                if (string.Equals(nameOld, k.Value.Preset))
                    k.Value.Preset = "#UPDATEREQUIRED#";
            }

            if (string.Equals(nameOld, nameNew))
                return;

            foreach (var point in UsedPoints.Source)
            {
                if (string.Equals(nameOld, point.Preset))
                    point.Preset = nameNew;
            }

            foreach (var curve in UsedCurves.Source)
            {
                if (string.Equals(nameOld, curve.Preset))
                    curve.Preset = nameNew;
            }

            if (!_corePresets.ContainsKey(nameOld))
                return;

            var idx = _corePresets[nameOld];

            _corePresets.Remove(nameOld);

            // If the new name is already in _corePresets, the old entry is simply dropped and the
            // existing index for the new name is kept.
            if (_corePresets.ContainsKey(nameNew))
                return;

            _corePresets.Add(nameNew, idx);
            _coreReverse.Remove(idx);
            _coreReverse.Add(idx, nameNew);
        }

        /// <summary>
        /// Renames references in the used support platforms only; an unchanged name does nothing.
        /// </summary>
        public void Patch(SupportPlatformPreset? old, SupportPlatformPreset? @new)
        {
            string nameOld = old?.Name!;
            string nameNew = @new?.Name!;

            if (string.Equals(nameOld, nameNew))
                return;

            foreach (var sp in UsedSupportPlatforms)
            {
                if (string.Equals(nameOld, sp.Preset))
                    sp.Preset = nameNew;
            }
        }

        /// <summary>
        /// Renames references in the used carvings only; an unchanged name does nothing.
        /// </summary>
        public void Patch(CarvingPreset? old, CarvingPreset? @new)
        {
            string nameOld = old?.Name!;
            string nameNew = @new?.Name!;

            if (string.Equals(nameOld, nameNew))
                return;

            foreach (var carving in UsedCarvings)
            {
                if (string.Equals(nameOld, carving.Preset))
                    carving.Preset = nameNew;
            }
        }

        /// <summary>
        /// Materials for all presets are collected in order into one array, and that same array is
        /// applied to the sphere, cylinder and cone renderers.
        /// </summary>
        public void UpdateMaterials(List<SupportStructurePreset> presets)
        {
            List<PerMaterial> forAll = new List<PerMaterial>();
            foreach (var sp in presets)
            {
                GenerateMaterialFromStyle(forAll, sp);
            }
            var arr = forAll.ToArray();
            SupportStructuresSpheres.Value?.SetMaterials(arr);
            SupportStructuresCylinders.Value?.SetMaterials(arr);
            SupportStructuresCones.Value?.SetMaterials(arr);
        }

        /// <summary>
        /// For multi-teeth items, excludeDirect skips the mode switch, but every item still gets
        /// its connector updated.
        /// </summary>
        public async Task SwitchFreeEditingModeAsync(bool resetPts, bool excludeDirect)
        {
            foreach (var pi in EnumItems(false))
            {
                if (!(pi.MultiTeeth.Value && excludeDirect))
                    await pi.SwitchInteractionModeAsync(resetPts);
                await pi.LightUpdateConnectorAsync();
            }
        }

        public void SetCanGrabRegions()
        {
            UnitedMesh.Value?.CanGrabRegions.Set(true);
        }

        public void ResetCanGrabRegions()
        {
            UnitedMesh.Value?.CanGrabRegions.Set(false);
        }

        /// <summary>
        /// Inverse of MeshIndicesMapEx, built only for rectangular platforms and cached after the
        /// first build. For source positions mapped to the same index, the first position wins. For
        /// example, [2, -1, 0, 2] gives [2, -1, 0], and indices with no source position hold -1.
        /// </summary>
        public int[]? IndicesMeshMap
        {
            get
            {
                if (!this.Rectangular.Value) return null;
                if (_indicesMeshMap != null) return _indicesMeshMap;
                var arr = MeshIndicesMapEx.Value;
                if (arr == null) return null;
                Dictionary<int, int> inverse = new();
                int maxIdx = 0;
                for (int i = 0; i < arr.Length; i++)
                {
                    int idx = arr[i];
                    if (idx == -1)
                        continue;
                    inverse.TryAdd(idx, i);
                    maxIdx = Math.Max(maxIdx, idx);
                }
                // The array length is maxIdx + 1, so it is at least 1 even when every entry is -1.
                _indicesMeshMap = new int[maxIdx + 1];
                for (int i = 0; i <= maxIdx; i++)
                {
                    _indicesMeshMap[i] = -1;
                }
                foreach (var kvp in inverse)
                {
                    _indicesMeshMap[kvp.Key] = kvp.Value;
                }
                return _indicesMeshMap;
            }
        }

        public async Task GenerateImageAsync()
        {
            var r = await GetOutputMeshAsync();
            if (r == null)
                return;

            // The renderer is temporarily given a normalized 2D world matrix for the capture;
            // non-rectangular platforms are also turned a quarter turn about Y.
            var target = App.Current.D3DMain!;
            r.CurrentToolObject = eToolObject.WorkpieceZBuffer;
            var m = r.GetNormalizationMatrix2D();
            if (!this.Rectangular.Value)
            {
                m *= Matrix4x4.CreateRotationY((float)Math.PI / 2.0f);
            }
            var mBackup = r.World;
            r.World = m;
            var opt = PrintStudioCore.GetScreenshotSettings();
            // The screenshot is limited to this one renderer.
            opt.OnlyRenderers.Add(r);
            opt.AutoStyleRenderers = true;
            try
            {
                if (await target.CaptureScreenshotsAsync(new[] { opt }))
                {
                    var bitmap = target.ConsumeLastCapturedImage()!;
                    var png = await Task.Run(() => SoftwareImagePNG.FromImage(bitmap));
                    BitmapBase64.Set(png.EncodeAsBase64());
                }
                else
                {
                    BitmapBase64.Set(null);
                }

                if (!this.Rectangular.Value)
                {
                    // The source path is null if the package, its library folder or its Platforms
                    // folder is missing, and CaptureTo receives it as is.
                    var srcFolder = await OptionalPackages.GetInstalledLocationAsync("RALTAREN.Libraries.Platforms");
                    if (srcFolder != null)
                        srcFolder = await srcFolder.TryGetFolderAsync("library");
                    if (srcFolder != null)
                        srcFolder = await srcFolder.TryGetFolderAsync("Platforms");
                    var srcPath = srcFolder?.Path != null ? DataStorage.MakeFolderPath(srcFolder.Path) : null;
                    List<Batch> batches = new();
                    PrintStudioCore.GetNonRectangularBatches(batches);
                    int idx = PlatformIndex;
                    // ElementAtOrDefault gives null when PlatformIndex is outside the batch list,
                    // and CaptureTo receives that null.
                    var batch = batches.ElementAtOrDefault(idx);

                    // The 100g and 200g previews are captured one after the other with the same
                    // renderer, options and backup matrix.
                    await CaptureTo(batch, srcPath, BitmapBase64_100, "100g", r, mBackup, opt, target);
                    await CaptureTo(batch, srcPath, BitmapBase64_200, "200g", r, mBackup, opt, target);
                }
                else
                {
                    BitmapBase64_100.Set(null);
                    BitmapBase64_200.Set(null);
                }
            }
            catch
            {
                BitmapBase64.Set(null);
                BitmapBase64_100.Set(null);
                BitmapBase64_200.Set(null);
            }
            finally
            {
                // The original world matrix is always restored and the renderer is set invisible,
                // whether the capture succeeded or failed.
                r.World = mBackup;
                await r.RefreshToStyle(Style.Invisible);
            }
        }

        /// <summary>
        /// Recomputes the preparation area of every item on the platform after its mesh changed.
        /// </summary>
        public async Task ComputePreparationAreasAsync()
        {
            // Items are processed one at a time, each awaited before the next starts.
            foreach (var pi in EnumItems(false))
                await pi.ComputePreparationAreaAsync();
        }

        public void HighlightPreparationAreas()
        {
            foreach (var pi in EnumItems(false))
            {
                pi.HighlightPreparationAreas();
            }
            // Hatching is first cleared on every vertex, so only the current avoid set stays
            // marked.
            var r = UnitedMesh.Value;
            if (r == null) return;
            var nV = r.NumVertices;
            for (int i = 0; i < nV; i++)
            {
                var v = r.ExtVertices[i];
                v.Hatching = false;
                r.ExtVertices[i] = v;
            }

            var avoid = AvoidVerticesEx.Value;
            var mat = MeshIndicesMapEx.Value;

            if (!avoid.IsNullOrEmpty())
            {
                foreach (var _idx in avoid)
                {
                    // Avoid indices go through MeshIndicesMapEx when it exists; unmapped (-1),
                    // negative or out-of-range indices are skipped.
                    var idx = _idx;
                    if (mat != null)
                    {
                        idx = mat[idx];
                        if (-1 == idx)
                        {
                            continue;
                        }
                    }
                    if (idx < 0)
                        continue;
                    if (!(idx < r.NumVertices))
                        continue;

                    // The vertex is read, its Hatching flag is changed and it is written back to
                    // ExtVertices.
                    var v = r.ExtVertices[idx];
                    v.Hatching = true;
                    r.ExtVertices[idx] = v;
                }
            }
            // One buffer update after all the edits pushes the hatching changes to the GPU copy.
            r.UpdateVertexBufferShallow();
        }

        public void HidePreparationAreas()
        {
            foreach (var pi in EnumItems(false))
            {
                pi.HidePreparationAreas();
            }
            // Items hide their own areas first; then hatching is cleared on every vertex of the
            // united mesh and the buffer is updated.
            var r = UnitedMesh.Value;
            if (r == null) return;
            var nV = r.NumVertices;
            for (int i = 0; i < nV; i++)
            {
                var v = r.ExtVertices[i];
                v.Hatching = false;
                r.ExtVertices[i] = v;
            }
            r.UpdateVertexBufferShallow();
        }

        /// <summary>
        /// Treats two support structures as equal when their XY positions are at most eps apart; Z
        /// is ignored.
        /// </summary>
        private class WithinEpsilon : IEqualityComparer<SupportStructure>
        {
            private readonly double _eps;

            public WithinEpsilon(double eps) => _eps = eps;

            public bool Equals(SupportStructure v1, SupportStructure v2) => (v2.Position.XY() - v1.Position.XY()).Length() <= _eps;

            /// <summary>
            /// A constant hash puts every structure in one bucket, so hashed collections compare
            /// each pair with the distance test in Equals.
            /// </summary>
            public int GetHashCode(SupportStructure v) => 0;
        }
    }
}
