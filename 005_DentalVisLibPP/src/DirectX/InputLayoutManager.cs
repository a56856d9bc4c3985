using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Makes and keeps the input layouts of a shader: one per vertex type (and instance type) and
    /// vertex entry point, read from the VertexElement attributes of the types' fields. Vertex data
    /// comes from slot 0, instance data from slot 1.
    /// </summary>
    public class InputLayoutManager
    {
        private readonly Dictionary<(Type, Type, DX_Shader_Entrypoint), ID3D11InputLayout> _layouts = new();
        private readonly object _lock = new();

        public ID3D11InputLayout GetInputLayout<T>(DX_Shader_Entrypoint entrypoint) where T : unmanaged
        {
            return GetOrCreate(typeof(T), null, entrypoint);
        }

        public ID3D11InputLayout GetInputLayout<TVertex, TInstance>(DX_Shader_Entrypoint entrypoint)
            where TVertex : unmanaged where TInstance : unmanaged
        {
            return GetOrCreate(typeof(TVertex), typeof(TInstance), entrypoint);
        }

        /// <summary>
        /// Releases every layout; they are made again on their next use.
        /// </summary>
        public void Clean()
        {
            lock (_lock)
            {
                foreach (var layout in _layouts.Values)
                    layout.Dispose();
                _layouts.Clear();
            }
        }

        private ID3D11InputLayout GetOrCreate(Type vertex, Type instance, DX_Shader_Entrypoint entrypoint)
        {
            lock (_lock)
            {
                var key = (vertex, instance, entrypoint);
                if (_layouts.TryGetValue(key, out var layout))
                    return layout;

                var elements = Elements(vertex, 0, InputClassification.PerVertexData, 0);
                if (instance != null)
                    elements.AddRange(Elements(instance, 1, InputClassification.PerInstanceData, 1));

                using var device = entrypoint.VS!.Device;
                layout = device.CreateInputLayout(elements.ToArray(), entrypoint.Bytecode!);
                _layouts[key] = layout;
                return layout;
            }
        }

        private static List<InputElementDescription> Elements(Type type, int slot, InputClassification classification, int stepRate)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(field => (field, attribute: field.GetCustomAttribute<VertexElementAttribute>()))
                .Where(f => f.attribute != null)
                .Select(f => new InputElementDescription(f.attribute.Semantic, (uint)f.attribute.SemanticIndex, f.attribute.Format,
                    (uint)Marshal.OffsetOf(type, f.field.Name), (uint)slot, classification, (uint)stepRate))
                .ToList();
        }
    }
}
