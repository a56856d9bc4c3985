/*
 * Draws a textured dental mesh. Mesh data comes from the core by a synchronous or an asynchronous
 * download, and both paths end in DownloadMeshFromCoreEpilogue. That method keeps the mesh, builds
 * vertex and index buffers, computes the bounding box and installs a material whose texture is
 * made from the mesh's texture bytes. Rendering rebuilds missing buffers under GPULock before
 * drawing, and UpdateVertexBuffer rebuilds vertices when false colours change.
 */
namespace Dental.VisLib.Renderer
{
    using System;
    using System.Linq;
    using System.Numerics;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Core3D_WinRT;
    using Dental.Utils;
    using Dental.Utils.Core;
    using Dental.Utils.Core.Async;
    using Dental.VisLib.Core;
    using Dental.VisLib.Managing;
    using Dental.VisLib.Messages;
    using Dental.VisLibPP;
    using Dental.VisLibPP.Application3D;
    using Dental.VisLibPP.Core;
    using Dental.VisLibPP.DirectX;
    using Dental.VisLibPP.DirectX._2D;
    using Dental.VisLibPP.DirectX.Buffers;
    using Dental.VisLibPP.DirectX.Controls;
    using Dental.VisLibPP.FileFormats;
    using Dental.VisLibPP.Interaction;
    using Dental.VisLibPP.Renderers;
    using Dental.VisLibPP.Renderers.Primitive;
    using Dental.VisLibPP.XMLUtils;
    using global::Vortice.Mathematics;

    public class TexDentalMeshRenderer : DentalMeshRendererBase
    {
        /// <summary>
        /// Stays null until a download yields at least one vertex; rendering is skipped while it is
        /// null.
        /// </summary>
        public TexMeshData Mesh;

        public TexDentalMeshRenderer(eDentalObject handle, eDentalObject refHandle, D3DApp target) : base(handle, refHandle, target)
        {
        }

        /// <summary>
        /// Returns the incoming errMsg unchanged on success, and the "ErrorNoMesh" resource string
        /// when no vertices arrive.
        /// </summary>
        public override string DownloadMeshFromCore(DispatchedParallelTask t, eDentalObject handleToLoad, string errMsg)
        {
            var mesh = Tools.GetTexMesh(t, handleToLoad);
            errMsg = DownloadMeshFromCoreEpilogue(mesh, errMsg);
            return errMsg;
        }

        public override async Task<string> DownloadMeshFromCoreAsync(eDentalObject handleToLoad, string errMsg)
        {
            var mesh = await Tools.GetTexMesh(handleToLoad).WaitUntilFinishedAndGetResult();
            errMsg = DownloadMeshFromCoreEpilogue(mesh, errMsg);
            return errMsg;
        }

        protected override void UpdateBuffers()
        {
            // PatchMeshData runs before the arrays are read; vertices combine positions, normals,
            // a white base colour, the stored false colours and values, and texture coordinates.
            Mesh.PatchMeshData();
            Vertices = Vertex.FromFloatArray(out var hasTransparentVertex, Mesh.Vertices, Mesh.Normals, Vortice.Mathematics.Colors.White, FalseColors, _values, FlatShading, 0, Mesh.TexCoords);
            this.HasTransparentVertex = hasTransparentVertex;
            // Faces are copied into a new array before FillBuffers uploads both buffers.
            Indices = Mesh.Faces.ToArray();

            this.FillBuffers();
        }

        /// <summary>
        /// Stores the false colours and values first, so a later UpdateBuffers rebuild reuses them
        /// instead of older ones.
        /// </summary>
        public override void UpdateVertexBuffer(uint[] falseColors, float[] values = null)
        {
            this.FalseColors = falseColors;
            this._values = values;

            Mesh.PatchMeshData();
            Vertices = Vertex.FromFloatArray(out var hasTransparentVertex, Mesh.Vertices, Mesh.Normals, Vortice.Mathematics.Colors.White, falseColors, values, FlatShading, 0, Mesh.TexCoords);
            this.HasTransparentVertex = hasTransparentVertex;
            base.UpdateVertexBuffer();
        }

        protected override void DoRenderPossiblyTransparentParts()
        {
            // Flat shading is read from attributes even when there is no mesh yet.
            this.SetFlatShadingFromAttributes();

            if (Mesh == null)
                return;

            this.SetMatrixConversion();

            // The missing-buffer check and the rebuild run under GPULock; drawing happens after
            // the lock is released.
            lock (this.GPULock)
            {
                if (this.VertexBuffer == null || this.IndexBuffer == null)
                    this.UpdateBuffers();
            }

            this.DrawBuffers(overriddenIndexBuffer: null);
        }

        private string DownloadMeshFromCoreEpilogue(TexMeshData mesh, string errMsg)
        {
            // False colours are cleared first, so a newly downloaded mesh is not drawn with
            // colours from the previous one.
            this.FalseColors = null;
            // A null mesh, null vertices and an empty vertex array all take the error branch.
            if (mesh?.Vertices?.Length > 0)
            {
                this.Mesh = mesh;
                // Buffers are built before the bounding box and the texture, with Mesh already
                // holding the new data.
                this.UpdateBuffers();
                this.CalculateBoundingBox();
                this.RegisterAndRestoreTexture();
            }
            else
            {
                errMsg = Resources.GetString("ErrorNoMesh");
            }

            return errMsg;
        }

        private void RegisterAndRestoreTexture()
        {
            // The factory reads this.Mesh when it runs, not when it is registered. It returns null
            // when there are no texture bytes, and otherwise uploads them as a BGRA texture sized
            // by TexWidth and TexHeight, flagged as transparent.
            var handle = this.Target.TextureManager.Register(() =>
            {
                var data = this.Mesh.TexData;
                var width = (int)this.Mesh.TexWidth;
                var height = (int)this.Mesh.TexHeight;
                if (data == null)
                    return null;

                var tex = new DX_Texture2D<int>(this.Target.ImmediateContext, Vortice.DXGI.Format.B8G8R8A8_UNorm, width, height);
                tex.Upload(data);
                tex.HasTransparency = Dental.Utils.Core.ETernary.TRUE;

                return tex;
            });

            // White front diffuse, black back diffuse, full opacity, black ambient, emissive and
            // specular, and only the diffuse texture flag set.
            var material = new PerMaterial()
            {
                DiffuseFront = Dental.VisLibPP.Color3s.White,
                DiffuseBack = Dental.VisLibPP.Color3s.Black,
                TextureID = handle,
                Flags = PerMaterial.EFlags.HAS_TEX_DIFFUSE,
                Opacity = 1.0f,
                Ambient = Dental.VisLibPP.Color3s.Black,
                Emissive = Dental.VisLibPP.Color3s.Black,
                Specular = Dental.VisLibPP.Color3s.Black,
                RendererID = 0,
                SpecularPower = 0.0f
            };

            this.BaseMaterial = material;
        }
    }
}
