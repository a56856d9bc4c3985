using System.Linq;
using Core3D_WinRT;

namespace Dental.CAD.Tools
{
    /// <summary>
    /// Looks at a mesh taken from the core.
    /// </summary>
    public class MeshAnalysis
    {
        private readonly MeshData _mesh;

        public MeshAnalysis(MeshData mesh)
        {
            _mesh = mesh;
        }

        /// <summary>
        /// True when the mesh carries no normals: none at all, fewer than one per vertex, or only zero vectors.
        /// </summary>
        public bool HasNoNormals
        {
            get
            {
                float[] n = _mesh?.Normals;
                float[] v = _mesh?.Vertices;
                return n == null || n.Length == 0 || (v != null && n.Length < v.Length) || n.All(f => f == 0f);
            }
        }
    }
}
