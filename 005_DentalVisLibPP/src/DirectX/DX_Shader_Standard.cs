/*
 * Draws vertex buffers with the shaders named by a DX_Shader_Pass. Every draw method first returns
 * quietly when the base is not Ready or when a needed buffer is null or empty. It then holds the
 * object's access lock while ApplyToContext binds the pass's stages and the context draws. The
 * input layout comes from Layouts for the vertex type, or the vertex and instance types, paired
 * with the entry whose name matches the pass's vertex shader. The methods differ only in the
 * primitive and the buffers they hand to the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX.Buffers;
using Vortice.Direct3D;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Shader_Standard : DX_Shader_Base
    {
        #region Constructors and destructors

        /// <summary>
        /// Passes false in the position where DX_Shader_Compute passes its useDeferredContext flag.
        /// </summary>
        public DX_Shader_Standard(ID3DApp target, DX_Device device, string fullPath)
            : base(target, device, false, fullPath, null)
        {
        }

        #endregion

        #region Methods

        public void DrawPoints<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                // The vertex-shader entry is found again by the name ApplyToContext has just
                // checked, so it is not null here. Layouts pairs that entry with T to get the
                // input layout.
                Context!.DrawPoints(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices);
            }
        }

        public void DrawLines<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawLines(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices);
            }
        }

        public void DrawSplitLines<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawSplitLines(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices);
            }
        }

        /// <summary>
        /// Indices are checked before vertices, and either one being null or empty skips the draw.
        /// </summary>
        public void DrawIndexedLines<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices, DX_Buffer_Index indices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == indices) return;
            if (0 == indices.Count) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawIndexedLines(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices, indices);
            }
        }

        /// <summary>
        /// Unwraps the handle's Value and draws it through the overload below, which applies the
        /// same guards.
        /// </summary>
        public void DrawTriangles<T>(DX_Shader_Pass pass, SafeDisposedHandle<DX_Buffer_Vertex<T>> vertices) where T : unmanaged
        {
            DrawTriangles(pass, vertices.Value);
        }

        public void DrawTriangles<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawTriangles(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices);
            }
        }

        /// <summary>
        /// Instance data comes in its own vertex buffer, and both TVertex and TInstance feed the
        /// layout lookup.
        /// </summary>
        public void DrawInstancedTriangles<TVertex, TInstance>(DX_Shader_Pass pass, DX_Buffer_Vertex<TVertex> vertices, DX_Buffer_Vertex<TInstance> instances) where TVertex : unmanaged where TInstance : unmanaged
        {
            if (!Ready) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;
            if (null == instances) return;
            if (0 == instances.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawInstancedTriangles(Layouts!.GetInputLayout<TVertex, TInstance>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices, instances);
            }
        }

        public void DrawIndexedTriangles<T>(DX_Shader_Pass pass, DX_Buffer_Vertex<T> vertices, DX_Buffer_Index indices) where T : unmanaged
        {
            if (!Ready) return;
            if (null == indices) return;
            if (0 == indices.Count) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawIndexedTriangles(Layouts!.GetInputLayout<T>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices, indices);
            }
        }

        public void DrawIndexedInstancedTriangles<TVertex, TInstance>(DX_Shader_Pass pass, DX_Buffer_Vertex<TVertex> vertices, DX_Buffer_Index indices, DX_Buffer_Vertex<TInstance> instances) where TVertex : unmanaged where TInstance : unmanaged
        {
            if (!Ready) return;
            if (null == indices) return;
            if (0 == indices.Count) return;
            if (null == vertices) return;
            if (0 == vertices.Count) return;
            if (null == instances) return;
            if (0 == instances.Count) return;

            using (new SynchronizedBase.AccessLocker(this))
            {
                ApplyToContext(pass);
                Context!.DrawIndexedInstancedTriangles(Layouts!.GetInputLayout<TVertex, TInstance>(_shaders.Find(shader => shader.Entrypoint == pass.VertexShaderName)), vertices, indices, instances);
            }
        }

        /// <summary>
        /// All five lookups and every check run before any Set call, so a missing shader throws
        /// KeyNotFoundException before this method changes the context. Vertex and pixel shaders
        /// are always required, while hull, domain and geometry shaders are required only when the
        /// pass names them.
        /// </summary>
        private void ApplyToContext(DX_Shader_Pass pass)
        {
            // Each lookup takes the first entry with the matching name and then reads its stage
            // property. If that entry was never built for this stage, the result is null.
            var vertexShader = _shaders.FirstOrDefault(shader => shader.Entrypoint == pass.VertexShaderName)?.VS;
            var hullShader = _shaders.FirstOrDefault(shader => shader.Entrypoint == pass.HullShaderName)?.HS;
            var domainShader = _shaders.FirstOrDefault(shader => shader.Entrypoint == pass.DomainShaderName)?.DS;
            var geometryShader = _shaders.FirstOrDefault(shader => shader.Entrypoint == pass.GeometryShaderName)?.GS;
            var pixelShader = _shaders.FirstOrDefault(shader => shader.Entrypoint == pass.PixelShaderName)?.PS;

            if (null == vertexShader)
                throw new KeyNotFoundException($"Shader '{pass.VertexShaderName}' is not found");

            if (null == pixelShader)
                throw new KeyNotFoundException($"Shader '{pass.PixelShaderName}' is not found");

            if (pass.DefinedDS && null == domainShader)
                throw new KeyNotFoundException($"Shader '{pass.DomainShaderName}' is not found");

            if (pass.DefinedHS && null == hullShader)
                throw new KeyNotFoundException($"Shader '{pass.HullShaderName}' is not found");

            if (pass.DefinedGS && null == geometryShader)
                throw new KeyNotFoundException($"Shader '{pass.GeometryShaderName}' is not found");

            // Optional stages that the pass does not use are passed as null rather than skipped.
            Context!.SetVertexShader(vertexShader);
            Context.SetHullShader(hullShader);
            Context.SetDomainShader(domainShader);
            Context.SetGeometryShader(geometryShader);
            Context.SetPixelShader(pixelShader);
        }

        #endregion
    }
}
