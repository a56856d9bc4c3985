/*
 * Renders a sliced volume on the GPU by ping-ponging slice and light textures through a slicing
 * compute shader and copying the result to the back buffer. It also shows and resets the global
 * axes and exposes the transfer-function and tooltip properties. Most of the code manages a vertex
 * selection on a mesh renderer, which is held in two places: the Selected flag of each element of
 * the renderer's ExtVertices array, and the _selectedVertices collection. The selection methods
 * usually release the lasso and brush tools first, update both places, push the vertices with
 * UpdateVertexBuffer(false, true, true) and raise VertexSelectionChanged. Selections can also be
 * saved per object in a static store guarded by SelectionLock.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.Utils.Interaction;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.XMLUtils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Vortice.D3DCompiler;
using Vortice.DXGI;
using Vortice.Mathematics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.WebUI;
using static Dental.Utils.Graphics.ID3DApp;

using Style = Dental.VisLibPP.XMLUtils.Style;
namespace Dental.VisLibPP.Application3D
{
    public partial class D3DApp : D3DAppSwapChainPanelTarget, ID3DApp, IUndoRedoProvider
    {
        /// <summary>
        /// Ray-marches the sliced volume in 501 shader passes over its depth range in
        /// view-projection space and overwrites the back buffer with the result; it does nothing
        /// when no sliced volume is set.
        /// </summary>
        public void VolumeRenderSlices()
        {
            var sv = _slicedVolume;
            if (sv is null)
                return;

            // invert the per axis scaling
            var cameraView = sv.Results.T.InvertM();
            var cameraInvWV = sv.Results.RS.InvertM();

            // the extend of the volume
            Int3 volumeExtend = sv.Results.HalfD;

            // the size of the screen
            int width = Width;
            int height = Height;

            // definition of the begin of the ray in world coordinates
            var p = Vector3.Transform(Vector3.Zero, cameraView);

            // definitions of the ray direction
            var dr = Vector3.TransformNormal(Vector3.UnitX * volumeExtend.X, cameraInvWV);
            var dg = Vector3.TransformNormal(-Vector3.UnitY * volumeExtend.Y, cameraInvWV);
            var db = Vector3.TransformNormal(Vector3.UnitZ * volumeExtend.Z, cameraInvWV);

            // clipping
            lock (RenderLock)
            {
                // Everything from here to the final copy runs under RenderLock, so the matrices,
                // quads and back buffer are used together in one consistent state.
                var viewProjection = GetWorldViewProjection();
                var invViewProjection = viewProjection.InvertM();

                var clipped = Vector3.Transform(p, viewProjection);
                var cdr = Vector3.TransformNormal(dr, viewProjection);
                var cdg = Vector3.TransformNormal(dg, viewProjection);
                var cdb = Vector3.TransformNormal(db, viewProjection);

                // The eight corners of the volume box in view-projection space, formed as the
                // centre plus or minus each half axis.
                var frus = new Vector3[] {
                    clipped + cdr + cdg + cdb,
                    clipped - cdr + cdg + cdb,
                    clipped + cdr - cdg + cdb,
                    clipped - cdr - cdg + cdb,

                    clipped + cdr + cdg - cdb,
                    clipped - cdr + cdg - cdb,
                    clipped + cdr - cdg - cdb,
                    clipped - cdr - cdg - cdb,
                };

                var view = Vector3.UnitZ;
                // Dotting with UnitZ just takes the z of each corner, so z0 and zn are the nearest
                // and farthest depths of the box.
                var z0 = frus.Min(pt => Vector3.Dot(view, pt));
                var zn = frus.Max(pt => Vector3.Dot(view, pt));
                // The depth range split into 500 steps, matching the loop below that runs step 0
                // through 500. For example, z0 = 0.2 and zn = 0.7 give stepSize = 0.001.
                var stepSize = (zn - z0) / 500f;

                // update slices
                _sliceSSQuad.Upload(new SliceVertex[] 
                {
                    new SliceVertex(new Vector4(-1, 1, 0, 0), new Vector4(0, 1, 0, 0)),
                    new SliceVertex(new Vector4(1, 1, 0, 0), new Vector4(1, 1, 0, 0)),
                    new SliceVertex(new Vector4(-1, -1, 0, 0), new Vector4(0, 0, 0, 0)),

                    new SliceVertex(new Vector4(-1, -1, 0, 0), new Vector4(0, 0, 0, 0)),
                    new SliceVertex(new Vector4(1, 1, 0, 0), new Vector4(1, 1, 0, 0)),
                    new SliceVertex(new Vector4(1, -1, 0, 0), new Vector4(1, 0, 0, 0)),
                });

                // update blit quad
                _blitSSQuad.Upload(new ScreenVertex[]
                {
                    new ScreenVertex(new Vector4(-1, -1, 0, 1), new Vector2(0, 1), 1),
                    new ScreenVertex(new Vector4(1, -1, 0, 1), new Vector2(1, 1), 1),
                    new ScreenVertex(new Vector4(-1, 1, 0, 1), new Vector2(0, 0), 1),
                    new ScreenVertex(new Vector4(-1, 1, 0, 1), new Vector2(0, 0), 1),
                    new ScreenVertex(new Vector4(1, -1, 0, 1), new Vector2(1, 1), 1),
                    new ScreenVertex(new Vector4(1, 1, 0, 1), new Vector2(1, 0), 1),
                });

                RunningLog.Instance.WriteLine("t in [{0}, {1}]", z0, zn);

                // do the slicing
                var sliceShader = HASlicingShader;
                var context = ImmediateContext;
                // Two slice and two light textures of screen size form two ping-pong pairs; each
                // pass reads one texture of a pair and writes the other.
                using var slice0 = new DX_Texture2D<Vector4>(context, Format.R32G32B32A32_Float, width, height);
                using var slice1 = new DX_Texture2D<Vector4>(context, Format.R32G32B32A32_Float, width, height);
                using var light0 = new DX_Texture2D_GPU<Vector4>(context, Format.R32G32B32A32_Float, width, height);
                using var light1 = new DX_Texture2D_GPU<Vector4>(context, Format.R32G32B32A32_Float, width, height);

                // Takes the back buffer's format so that the final CopyTo can copy into it
                // directly.
                using var blitGPU = new DX_Texture2D_GPU<int>(context, BackBuffer!.Value.Format, width, height);

                // use some counting counting buffer to count fragments per pixel
                using var counting = new DX_Buffer_Structured<int>(context, 1);

                // All intermediate targets start at zero, so the first pass reads empty geometry
                // and light.
                slice0.ClearUAV_RTV(new Vector4(0));
                slice1.ClearUAV_RTV(new Vector4(0));
                light0.ClearUAV_RTV(new Vector4(0));
                light1.ClearUAV_RTV(new Vector4(0));
                counting.ClearUAV(new Int4(0));

                // manual swaps so code stays readable
                var si = slice0;
                var so = slice1;
                var li = light0;
                var lo = light1;

                // These bindings stay alive for the whole loop; only the in/out texture bindings
                // are rebuilt on each step.
                using var volumeBinding = SRVBinding.Generate(_slicesVolume, sliceShader, "Volume");
                using var samplerBinding = SMPBinding.Generate(Device.ClampedSampler, sliceShader, "Sampler");
                using var textureTFBinding = SRVBinding.Generate(TextureManager.GetValue(_volumeTFID), sliceShader, "ColorMap");
                using var cbvBinding = CBVBinding.Generate(_volumeRenderingCall, sliceShader, "VolumeRendererCall");
                using var countBinding = UAVBinding.Generate(counting, sliceShader, "countBuffer");

                // The fourth vector packs the far depth, the step size and the screen size (zn,
                // stepSize, width, height) for the shader.
                _volumeRenderingCall.Item = new PerVolumeRendering(
                    invViewProjection,
                    p,
                    dr,
                    dg,
                    db,
                    new Vector4(zn, stepSize, width, height),
                    _slicedVolume.Results.EntireD4,
                    _slicedVolume.Results.Stride);

                for (int step = 0; step <= 500; ++step)
                {
                    // The bindings are disposed before the swap, so the next pass can bind the
                    // former output as its input.
                    using (var inSlice = SRVBinding.Generate(si, sliceShader, "GeometryIn"))
                    using (var outSlice = UAVBinding.Generate(so, sliceShader, "GeometryOut"))
                    using (var inLight = SRVBinding.Generate(li, sliceShader, "LightIn"))
                    using (var outLight = UAVBinding.Generate(lo, sliceShader, "LightOut"))
                    {
                        sliceShader.Invoke2D("SlicingStep", width, height, 32, 32);
                    } Extensions.Swap(ref si, ref so);
                    Extensions.Swap(ref li, ref lo);

                    // A single-thread dispatch that runs after each slicing pass.
                    sliceShader.Invoke1D("NextStep", 1, 1);
                }

                // After the last swap, si holds the output of the final slicing pass, and that is
                // what gets blitted.
                using (var inSlice = SRVBinding.Generate(si, sliceShader, "GeometryIn"))
                using (var outLight = UAVBinding.Generate(blitGPU, sliceShader, "GeometryOut"))
                {
                    sliceShader.Invoke2D("BlittingStep", width, height, 32, 32);
                }

                blitGPU.CopyTo(BackBuffer!.Value);
            }
        }

        /// <summary>
        /// Does nothing unless all three axes exist. Otherwise it restyles each axis with a default
        /// Style, marks it as used, then clears any per-axis transform.
        /// </summary>
        public async Task ShowGlobalAxesAsync()
        {
            if (_axisX is null || _axisY is null || _axisZ is null)
                return;
            await _axisX.RefreshToStyle(new Style());
            await _axisY.RefreshToStyle(new Style());
            await _axisZ.RefreshToStyle(new Style());
            await _axisX.Unused.SetAsync(false);
            await _axisY.Unused.SetAsync(false);
            await _axisZ.Unused.SetAsync(false);

            ResetAxes();
        }

        /// <summary>
        /// Expects all three axes to exist. Clearing PostWorld leaves each axis with only its base
        /// world transform.
        /// </summary>
        public void ResetAxes()
        {
            _axisX!.PostWorld = Matrix4x4.Identity;
            _axisY!.PostWorld = Matrix4x4.Identity;
            _axisZ!.PostWorld = Matrix4x4.Identity;
        }

        public bool GlobalCS => _globalCS;
        /// <summary>
        /// Acts only on a real change of value. True shows the global axes; false passes null to
        /// ShowAxesOfAsync.
        /// </summary>
        public async Task SetGlobalCSAsync(bool value)
        {
            if (_globalCS != value)
            {
                _globalCS = value;
                if (value)
                    await ShowGlobalAxesAsync();
                else
                    await ShowAxesOfAsync(null);
            }
        }

        public uint VolumeTFID
        {
            get => _volumeTFID;
            // An ID that TextureManager does not know falls back to 0. The change check runs
            // before this fallback, so an unknown ID still sets 0 and requests an update.
            set
            {
                if (_volumeTFID != value)
                {
                    if (!TextureManager.Has(value))
                        value = 0;
                    _volumeTFID = value;
                    RequestUpdate();
                }
            }
        }

        public string TooltipText
        {
            get => _tooltipText;
            set
            {
                // Uses a culture-sensitive comparison; only an actual change triggers a slim
                // update.
                if (!string.Equals(value, _tooltipText, StringComparison.CurrentCulture))
                {
                    _tooltipText = value;
                    RequestSlimUpdate();
                }
            }
        }

        public Point TooltipPosition
        {
            get => _tooltipPosition;
            set
            {
                if (_tooltipPosition != value)
                {
                    _tooltipPosition = value;
                    RequestSlimUpdate();
                }
            }
        }

        /// <summary>
        /// Clears the lasso and brush tool state. With keepSomeObjects false it also drops the
        /// previous state, the boundary and the selected-index set, then raises the change event.
        /// The Selected flags inside the vertex array are left alone, so callers clear those
        /// themselves.
        /// </summary>
        public void ReleaseSelectionObjects(bool keepSomeObjects = false)
        {
            _lassoNodes.Clear();
            _brushNodes.Clear();
            _brushSize = 0;
            if (!keepSomeObjects)
            {
                _previousState = Array.Empty<int>();
                _boundarySelection.Clear();
                _selectedVertices.Clear();
                OnVertexSelectionChanged();
            }
            else RequestUpdate();
        }

        /// <summary>
        /// Clears the Selected flag on the first NumVertices vertices of the given renderer, or of
        /// the current selection source, and re-uploads them.
        /// </summary>
        public void ResetVertexSelection(RendererBase? overrideParam = null)
        {
            // release selection tools
            ReleaseSelectionObjects();

            // get renderer
            var renderer = overrideParam ?? GetVertexSelectionSource();
            if (renderer is null)
                return;

            // reset vertex structure
            var vertices = renderer.ExtVertices;
            var numVertices = renderer.NumVertices;
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }

            // push vertices to renderer
            renderer.UpdateVertexBuffer(false, true, true);
        }

        /// <summary>
        /// Grows the current selection to whole connected components instead of selecting every
        /// vertex. Example: triangles (0,1,2), (2,3,4) and (5,6,7) with {0} selected end with 0 to
        /// 4 selected and 5 to 7 not selected. With nothing selected, nothing gets selected.
        /// </summary>
        public void VertexSelectAll()
        {
            var renderer = GetVertexSelectionSource();
            var indices = renderer?.ExtIndices;
            if (indices is null)
                return;

            var vertices = renderer!.ExtVertices;
            // The selection is copied before ReleaseSelectionObjects empties _selectedVertices;
            // these copies are the seeds for the flood fill.
            var lastSelection = _selectedVertices.ToArray();
            ReleaseSelectionObjects();

            var numVertices = vertices.Length;
            var connectionMatrix = GenerateConnectionMatrix(indices);
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }

            // One queue is shared by every fill; MarchComponent always leaves it empty when it
            // returns.
            var buffer = new Queue<int>();
            foreach (var seed in lastSelection)
                MarchComponent(vertices, seed, buffer, connectionMatrix);

            renderer.UpdateVertexBuffer(false, true, true);
            OnVertexSelectionChanged();
        }

        /// <summary>
        /// An explicitly set renderer takes precedence; otherwise the renderer of the selected
        /// dental object is used.
        /// </summary>
        private RendererBase? GetVertexSelectionSource()
        {
            return VertexSelectionRenderer.Value ?? this.GetRenderer<RendererBase>(VertexSelectionDO.Value);
        }

        /// <summary>
        /// Builds the vertex adjacency of a triangle list, reading the indices in groups of three.
        /// Example: (0,1,2) gives 0→{1,2}, 1→{0,2} and 2→{0,1}. HashSets drop the duplicates from
        /// shared edges, and vertices not used by any triangle get no entry.
        /// </summary>
        public static Dictionary<int, HashSet<int>> GenerateConnectionMatrix(int[] indices)
        {
            // init matrix
            var matrix = new Dictionary<int, HashSet<int>>();
            var numIndices = indices.Length;
            for (int i = 0; i < numIndices; i += 3)
            {                
                var i0 = indices[i];
                var i1 = indices[i + 1];
                var i2 = indices[i + 2];

                if (!matrix.ContainsKey(i0))
                    matrix.Add(i0, new());
                if (!matrix.ContainsKey(i1))
                    matrix.Add(i1, new());
                if (!matrix.ContainsKey(i2))
                    matrix.Add(i2, new());

                matrix[i0].Add(i1);
                matrix[i0].Add(i2);
                matrix[i1].Add(i0);
                matrix[i1].Add(i2);
                matrix[i2].Add(i0);
                matrix[i2].Add(i1);
            }
            return matrix;
        }

        /// <summary>
        /// ReleaseSelectionObjects raises the change event before the flags here are cleared and
        /// uploaded.
        /// </summary>
        public void VertexSelectNone()
        {
            var renderer = GetVertexSelectionSource();
            if (renderer is null)
                return;
            var vertices = renderer.ExtVertices;
            ReleaseSelectionObjects();

            var numVertices = vertices.Length;
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }
            renderer.UpdateVertexBuffer(false, true, true);
        }

        /// <summary>
        /// After the release has emptied the selected-index set, the set is rebuilt from the
        /// flipped flags.
        /// </summary>
        public void VertexSelectInvert()
        {
            var renderer = GetVertexSelectionSource();
            if (renderer is null)
                return;
            var vertices = renderer.ExtVertices;
            ReleaseSelectionObjects();

            var numVertices = vertices.Length;
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = !v.Selected;
                if (v.Selected)
                    _selectedVertices.Add(i);
                vertices[i] = v;
            }
            renderer.UpdateVertexBuffer(false, true, true);
            OnVertexSelectionChanged();
        }

        /// <summary>
        /// Works on the renderer of VertexSelectionDO, not on an overriding
        /// VertexSelectionRenderer. It does nothing when no vertex or every vertex is selected.
        /// </summary>
        public Task VertexDeleteSelectedAsync()
        {
            var eDO = VertexSelectionDO.Value;
            var renderer = this.GetRenderer<RendererBase>(eDO);
            if (renderer is null)
                return Task.CompletedTask;
            if (_selectedVertices.Count == 0)
                return Task.CompletedTask;
            if (_selectedVertices.Count == renderer.NumVertices)
                return Task.CompletedTask;
            return DeleteMeshSegmentAsync(this, eDO, _selectedVertices);
        }

        /// <summary>
        /// Keeps the selection by deleting every vertex that is not selected. Example: with 10
        /// vertices and 3 selected, the 7 others are passed for deletion.
        /// </summary>
        public Task VertexCropSelectedAsync()
        {
            var eDO = VertexSelectionDO.Value;
            var renderer = this.GetRenderer<RendererBase>(eDO);
            if (renderer is null)
                return Task.CompletedTask;
            if (_selectedVertices.Count == 0)
                return Task.CompletedTask;
            if (_selectedVertices.Count == renderer.NumVertices)
                return Task.CompletedTask;
            var vertices = renderer.ExtVertices;
            var count = vertices.Length;
            var remainders = new List<int>(count - _selectedVertices.Count);
            // The remaining vertices are read from the Selected flags, not from _selectedVertices.
            for (int i = 0; i < count; ++i)
                if (!vertices[i].Selected)
                    remainders.Add(i);
            if (remainders.Count == 0)
                return Task.CompletedTask;
            return DeleteMeshSegmentAsync(this, eDO, remainders);
        }

        /// <summary>
        /// Yields null under the same guards as deletion; otherwise it yields the result of
        /// SplitMeshAsync.
        /// </summary>
        public Task<eDentalObject?> VertexSplitSelectedAsync()
        {
            var eDO = VertexSelectionDO.Value;
            var renderer = this.GetRenderer<RendererBase>(eDO);
            if (renderer is null)
                return Task.FromResult<eDentalObject?>(null);
            if (_selectedVertices.Count == 0)
                return Task.FromResult<eDentalObject?>(null);
            if (_selectedVertices.Count == renderer.NumVertices)
                return Task.FromResult<eDentalObject?>(null);
            return SplitMeshAsync(this, eDO, _selectedVertices);
        }

        /// <summary>
        /// Flips each connected component that contains a selected vertex, with at most one flip
        /// per component. If any flip reports a change, the epilogue runs and the selection is
        /// restored to exactly the original seed vertices.
        /// </summary>
        public async Task ComponentFlipSelectedAsync()
        {
            var src = VertexSelectionDO.Value;
            var r = this.GetRenderer<RendererBase>(src);
            if (r?.ExtIndices is not int[] indices)
                return;

            // track components changed for an epilogue
            var seeds = _selectedVertices.ToArray();
            var vertices = (r!.ExtVertices);
            var connectionMatrix = GenerateConnectionMatrix(indices);
            var numVertices = vertices.Length;
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }

            var buffer = new Queue<int>();
            bool changed = false;
            foreach (var seed in seeds)
                if (MarchComponent(vertices, seed, buffer, connectionMatrix, false))
                    if(-1 != seed)
                        if (await FlipMeshComponentAsync(src, seed))
                            changed = true;

            if (changed)
            {
                // at the end report and reset selection
                await FlipMeshComponentEpilogueAsync(this, src);
                for (int i = 0; i < numVertices; ++i)
                {
                    var v = vertices[i];
                    v.Selected = false;
                    vertices[i] = v;
                }
                foreach (var seed in seeds)
                {
                    var v = vertices[seed];
                    v.Selected = true;
                    vertices[seed] = v;
                }
                r.UpdateVertexBuffer(false, true, true);
                OnVertexSelectionChanged();
            }
        }

        /// <summary>
        /// Breadth-first flood fill over the adjacency map. It returns false at once if the seed is
        /// already flagged, and otherwise flags the whole component and returns true. Each vertex
        /// is flagged when it is enqueued, so it is enqueued at most once. Neighbour indices must
        /// lie within the vertex array.
        /// </summary>
        private bool MarchComponent(Vertex[] vertices, int seed, Queue<int> queue, Dictionary<int, HashSet<int>> connections, bool alterSelection = true)
        {
            var v = vertices[seed];
            if (v.Selected)
                return false;

            queue.Enqueue(seed);
            if (alterSelection)
                _selectedVertices.Add(seed);
            v.Selected = true;
            vertices[seed] = v;

            while (queue.Count > 0)
            {
                var q = queue.Dequeue();
                // add connected vertices
                if (connections.ContainsKey(q))
                    foreach (var idx in connections[q])
                    {
                        var n = vertices[idx];
                        if (!n.Selected)
                        {
                            queue.Enqueue(idx);
                            if (alterSelection)
                                _selectedVertices.Add(idx);
                            n.Selected = true;
                            vertices[idx] = n;
                        }
                    }
            }
            return true;
        }

        /// <summary>
        /// Returns a snapshot, so later selection changes do not show up in the returned array.
        /// </summary>
        public IList<int> GetSelectedVertices()
        {
            return _selectedVertices.ToArray();
        }

        /// <summary>
        /// Replaces the selection with the given indices. A null or empty list clears the
        /// selection. If any index is at or beyond the vertex count, the method stops after
        /// clearing the flags.
        /// </summary>
        public void SetSelectedVertices(IList<int> selectedIndices)
        {
            ReleaseSelectionObjects();
            var renderer = GetVertexSelectionSource();
            if (renderer is null)
                return;
            var vertices = renderer.ExtVertices;
            var numVertices = vertices.Length;
            for (int i = 0; i < numVertices; ++i)
            {
                var v = vertices[i];
                v.Selected = false;
                vertices[i] = v;
            }
            if (selectedIndices is null || selectedIndices.Count == 0)
            {
                renderer.UpdateVertexBuffer(false, true, true);
                OnVertexSelectionChanged();
            }
            else
            {
                if (selectedIndices.Max() >= vertices.Length)
                    return;
                foreach (var i in selectedIndices)
                {
                    var v = vertices[i];
                    v.Selected = true;
                    vertices[i] = v;
                    _selectedVertices.Add(i);
                }
                renderer.UpdateVertexBuffer(false, true, true);
                OnVertexSelectionChanged();
            }
        }

        /// <summary>
        /// Stores a copy of the current selection for the selected object under the write lock. An
        /// empty selection removes any saved entry instead of storing an empty set.
        /// </summary>
        public void SaveVertexSelectionForLater()
        {
            try
            {
                SelectionLock.EnterWriteLock();
                var eDO = VertexSelectionDO.Value;
                if (eDO.IsNull())
                    return;

                if (!_selectedVertices.Any()) 
                {
                    SavedVertexSelections.Remove(eDO);
                    return;
                }

                // write it down
                SavedVertexSelections.AddOrReplace(eDO, new HashSet<int>(_selectedVertices));
            }
            finally
            {
                SelectionLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The saved store and its lock are static, so all instances share them. This returns the
        /// set stored for the object, or null.
        /// </summary>
        public static HashSet<int>? GetVertexSelectionLater(eDentalObject o)
        {
            try
            {
                SelectionLock.EnterReadLock();
                return SavedVertexSelections.ContainsKey(o) ? SavedVertexSelections[o] : null;
            }
            finally
            {
                SelectionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Removes any saved selection for the object under the write lock.
        /// </summary>
        public static void ForgetVertexSelection(eDentalObject o)
        {
            try
            {
                SelectionLock.EnterWriteLock();
                SavedVertexSelections.Remove(o);
            }
            finally
            {
                SelectionLock.ExitWriteLock();
            }
        }

        public event EventHandler<Tuple<RendererBase?, IEnumerable<int>>>? VertexSelectionChanged;
        /// <summary>
        /// Handlers receive _selectedVertices itself rather than a copy, so it reflects later
        /// changes to the selection.
        /// </summary>
        protected void OnVertexSelectionChanged()
        {
            var renderer = GetVertexSelectionSource();
            VertexSelectionChanged?.Invoke(this, new Tuple<RendererBase?, IEnumerable<int>>(renderer, _selectedVertices));
        }

        /// <summary>
        /// Awaits every async handler with the renderer, the live selected-index collection and the
        /// source of the interaction.
        /// </summary>
        protected async Task OnVertexSelectionDoneAsync(InteractionSource source)
        {
            var renderer = GetVertexSelectionSource();
            await VertexSelectionDoneAsync.InvokeAsync(new Tuple<RendererBase?, IEnumerable<int>, InteractionSource>(renderer, _selectedVertices, source));
        }

        public float GlobalZBias { get; set; }

        /// <summary>
        /// True for the three straight-through lasso variants and for the straight-through brush.
        /// </summary>
        public bool StraightThroughMode =>
            VertexSelectionMethod.Value == EVertexSelectionMethod.LassoStraightThroughEvenOdd ||
            VertexSelectionMethod.Value == EVertexSelectionMethod.LassoStraightThroughNonZero ||
            VertexSelectionMethod.Value == EVertexSelectionMethod.LassoStraightThroughScanLine ||
            VertexSelectionMethod.Value == EVertexSelectionMethod.BrushStraightThrough;
    }
}
