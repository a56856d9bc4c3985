/*
 * Describes one rendering pass by naming the vertex, hull, domain, geometry and pixel shader entry
 * points it uses. Each setter keeps the raw name and also a copy prefixed with the stage tag. The
 * getter returns the prefixed copy, which DX_Shader_Standard compares against entry point names.
 * The Defined flags look only at the raw names and tell the standard shader which optional stages
 * must be found.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Shader_Pass
    {
        #region Fields

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306", Justification = "..")]
        private string? _domainShaderName;
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306", Justification = "..")]
        private string? _geometryShaderName;
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306", Justification = "..")]
        private string? _hullShaderName;
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306", Justification = "..")]
        private string? _pixelShaderName;
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306", Justification = "..")]
        private string? _vertexShaderName;
        private string? _decoratedDomainShaderName;
        private string? _decoratedGeometryShaderName;
        private string? _decoratedHullShaderName;
        private string? _decoratedPixelShaderName;
        private string? _decoratedVertexShaderName;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every name null, so the getters return null and all three Defined flags are
        /// false.
        /// </summary>
        public DX_Shader_Pass()
        {
        }

        public DX_Shader_Pass(string vertexShaderName, string pixelShaderName)
        {
            VertexShaderName = vertexShaderName;
            PixelShaderName = pixelShaderName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting "Tess" makes the getter return "DS_Tess". Setting null or empty still yields
        /// "DS_" while DefinedDS stays false, so the flags, not these getters, show whether a stage
        /// is used.
        /// </summary>
        public string? DomainShaderName
        {
            get => _decoratedDomainShaderName;
            set
            {
                _domainShaderName = value;
                _decoratedDomainShaderName = "DS_" + _domainShaderName;
            }
        }

        public string? GeometryShaderName
        {
            get => _decoratedGeometryShaderName;
            set
            {
                _geometryShaderName = value;
                _decoratedGeometryShaderName = "GS_" + _geometryShaderName;
            }
        }

        public string? HullShaderName
        {
            get => _decoratedHullShaderName;
            set
            {
                _hullShaderName = value;
                _decoratedHullShaderName = "HS_" + _hullShaderName;
            }
        }

        public string? PixelShaderName
        {
            get => _decoratedPixelShaderName;
            set
            {
                _pixelShaderName = value;
                _decoratedPixelShaderName = "PS_" + _pixelShaderName;
            }
        }

        public string? VertexShaderName
        {
            get => _decoratedVertexShaderName;
            set
            {
                _vertexShaderName = value;
                _decoratedVertexShaderName = "VS_" + _vertexShaderName;
            }
        }

        /// <summary>
        /// Vertex and pixel have no such flags because DX_Shader_Standard requires both stages in
        /// every pass.
        /// </summary>
        public bool DefinedDS => !string.IsNullOrEmpty(_domainShaderName);
        public bool DefinedHS => !string.IsNullOrEmpty(_hullShaderName);
        public bool DefinedGS => !string.IsNullOrEmpty(_geometryShaderName);

        #endregion
    }
}
