/*
 * Renders a triangle mesh downloaded from the core, either inside an already running task or
 * asynchronously, and builds GPU buffers from the stored MeshData, optional per-vertex false
 * colors and per-vertex values. Both download paths share one epilogue that clears colors and
 * values, keeps the mesh only if it has vertices, and otherwise returns a localized error. Relief
 * coloring sets up the target's color legend and maps per-vertex distances to normalized lookup
 * values, which the next buffer rebuild uses as vertex values. Drawing creates missing buffers
 * lazily under GPULock.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.VisLib.Core;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Binding;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.XMLUtils;
using Vortice.Mathematics;
using static Dental.Utils.Core.IO.Legacy;
using static Dental.Utils.Resources;

namespace Dental.VisLib.Renderer
{
    /// <summary>
    /// A mesh renderer
    /// </summary>
    public class DentalMeshRenderer: DentalMeshRendererBase
    {
        /// <summary>
        /// Null until a download returns vertices; drawing returns early while it is null.
        /// </summary>
        protected MeshData Mesh;

        public DentalMeshRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle, refHandle, target)
            {}

        public override string DownloadMeshFromCore(DispatchedParallelTask t, eDentalObject handleToLoad, string errMsg)
        {
            MeshData mesh = Tools.GetMesh(t, handleToLoad);
            errMsg = DownloadMeshFromCoreEpilogue(mesh, errMsg);
            return errMsg;
        }

        public override async Task < string > DownloadMeshFromCoreAsync(eDentalObject handleToLoad, string errMsg)
        {
            MeshData mesh = await Tools.GetMesh(handleToLoad).WaitUntilFinishedAndGetResult();
            errMsg = DownloadMeshFromCoreEpilogue(mesh, errMsg);
            return errMsg;
        }

        /// <summary>
        /// Rebuilds everything from Mesh: a white base color combined with the stored false colors
        /// and values, then indices from the faces. The transparency flag comes from the vertex
        /// conversion.
        /// </summary>
        protected override void UpdateBuffers()
        {
            Mesh.PatchMeshData();
            Vertices = Vertex.FromFloatArray(out bool hasTransparent,
                                             Mesh.Vertices,
                                             Mesh.Normals,
                                             Colors.White,
                                             FalseColors, // may be null
                                             _values,
                                             FlatShading,
                                             0);
            HasTransparentVertex = hasTransparent;

            Indices = Mesh.Faces.ToArray();
            FillBuffers();
        }

        /// <summary>
        /// Stores the given colors and values, so later full rebuilds keep them, then rebuilds only
        /// the vertex array before handing over to the base upload.
        /// </summary>
        public override void UpdateVertexBuffer(uint[] falseColors, float[] values = null)
        {
            FalseColors = falseColors;
            _values = values;
            Mesh.PatchMeshData();
            Vertices = Vertex.FromFloatArray(out bool hasTransparent,
                                             Mesh.Vertices,
                                             Mesh.Normals,
                                             Colors.White,
                                             falseColors, // may be null
                                             values,
                                             FlatShading,
                                             0);
            HasTransparentVertex = hasTransparent;
            base.UpdateVertexBuffer(false, true, true);
        }

        /// <summary>
        /// Flat shading is taken from the attributes before the null check, so it updates even when
        /// no mesh is loaded.
        /// </summary>
        protected override void DoRenderPossiblyTransparentParts()
        {
            this.SetFlatShadingFromAttributes();
            if (Mesh == null)
            {
                return;
            }
            SetMatrixConversion(0);
            lock (GPULock)
            {
                if ((VertexBuffer == null) || (IndexBuffer == null))
                {
                    UpdateBuffers();
                }
            }
            DrawBuffers(null);
        }

        /// <summary>
        /// Colors and values are cleared before the mesh is checked, so an empty download also
        /// drops them while the previous Mesh stays in place.
        /// </summary>
        private string DownloadMeshFromCoreEpilogue(MeshData mesh, string errMsg)
        {
            FalseColors = null;
            _values = null;

            float[] vertices = mesh?.Vertices;
            if (vertices != null && vertices.Any()) // is not empty
            {
                Mesh = mesh;
                UpdateBuffers();
                CalculateBoundingBox();
            }
            else
            {
                errMsg = GetString("ErrorNoMesh");
            }
            return errMsg;
        }

        /// <summary>
        /// 1. Console
        /// 2. Requires ReliefFalseColoring at nativeWrapper
        /// </summary>
        /// <returns>current false colors</returns>
        public uint[] SetFalseColors(uint[] colors)
        {
            // A null argument leaves the current colors unchanged; the current colors are returned
            // in every case, and buffers are rebuilt only when a mesh exists.
            if (colors != null)
            {
                FalseColors = colors;
                if (Mesh != null)
                {
                    UpdateBuffers();
                }
            }
            return FalseColors;
        }

        // Cannot be in C++ due Resource.loader
        public async Task<float[]> CalculateReliefFalseColorsAsync(float[] perVertexErrors, float errorRange)
        {
            // The legend spans half the range on each side of zero, so a range of 6 gives -3 to 3.
            // Each error is then mapped through the target's LegendNormalize.
            float actualErrorRange = errorRange / 2;

            D3DApp target = Target;
            target.ColorLegendTextureID = LookupTextureID = (await Target.TextureManager.LoadOnceAndGetAsync(Legacy.PrependIfNotRooted(@"AppResources\icons\ReliefScheme.png"))).ToSingleId();
            target.LegendOrientation = D3DApp.ELegendOrientation.Horizontal;
            target.ColorLegendBounds = D3DApp.DefaultLegendBoundsH;
            target.LegendMin = -actualErrorRange;
            target.LegendMax = actualErrorRange;
            target.LegendBias = 0.0;
            target.LegendScale = 1.0;
            target.LegendTitle = GetString("Value_ReliefDistance");
            target.LegendUnit = GetString("Unit_MM");
            var perColorLookupIndices = new float[perVertexErrors.Length];
            for (int i = 0; i < perVertexErrors.Length; i++)
            {
                perColorLookupIndices[i] = (float) (target.LegendNormalize(perVertexErrors[i]));
            }
            return perColorLookupIndices;
        }

        public void SetVertexValues(float[] values)
        {
            // Vertex is copied, changed and written back, and the buffers are refilled without
            // re-reading the mesh. values needs at least as many entries as Vertices.
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertex tmp = Vertices[i];
                tmp.Value = values[i];
                Vertices[i] = tmp;
            }
            FillBuffers();
        }

        public async Task SetFalseColorsByVertexDistanceAsync(float[] vertexDistance)
        {
            // Uses a fixed range of 6, so the legend runs from -3 to 3.
            _values = await CalculateReliefFalseColorsAsync(vertexDistance, 6f);
            UpdateBuffers();
        }


        public override Task ResetAllStatesAsync(bool deep = true)
        {
            // Only a deep reset drops the per-vertex values; the false colors are kept.
            if (deep)
            {
                _values = null;
            }
            return base.ResetAllStatesAsync(deep);
        }
    }
}
