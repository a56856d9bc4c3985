/*
 * Holds one named shader entry point and the Direct3D 11 shader object built from its bytecode.
 * The constructor derives a compile profile from the entry point name. Assigning Bytecode later
 * creates the shader for that profile on the wrapped device. Only the property for the chosen
 * stage (VS, HS, DS, GS, PS or CS) is filled, and the others stay null. Dispose releases whichever
 * shader objects exist and clears them, and the compute and standard shader classes look entries
 * up by their Entrypoint string.
 */
using System;
using System.Linq;
using Dental.Utils.Core;
using Vortice.Direct3D;
using Vortice.Direct3D11;

namespace Dental.VisLibPP.DirectX
{
    public class DX_Shader_Entrypoint : IDisposable
    {
        #region Fields

        /// <summary>
        /// This is the default profile, kept when the entry point name contains none of the stage
        /// tags. BuildShader has no case for it, so such an entry never gets a shader object.
        /// </summary>
        private const string NoProfile = "fx_5_0";
        private const string VertexShaderProfile = "vs_5_0";
        private const string HullShaderProfile = "hs_5_0";
        private const string DomainShaderProfile = "ds_5_0";
        private const string GeometryShaderProfile = "gs_5_0";
        private const string PixelShaderProfile = "ps_5_0";
        private const string ComputeShaderProfile = "cs_5_0";

        private readonly DX_Device _device;
        private Blob? _bytecode;

        #endregion

        #region Constructors and destructors

        public DX_Shader_Entrypoint(DX_Device device, string entrypoint)
        {
            _device = device;
            Entrypoint = entrypoint;
            SetProfile();
        }

        #endregion

        /// <summary>
        /// Stage tags are checked in this order. Because SetProfile lets a later match overwrite an
        /// earlier one, a name holding several tags gets the profile of the last tag listed here.
        /// </summary>
        private static readonly Type2Profile[] Profiles = new[] {
                                                                    new Type2Profile("VS", VertexShaderProfile),
                                                                    new Type2Profile("HS", HullShaderProfile),
                                                                    new Type2Profile("DS", DomainShaderProfile),
                                                                    new Type2Profile("GS", GeometryShaderProfile),
                                                                    new Type2Profile("PS", PixelShaderProfile),
                                                                    new Type2Profile("CS", ComputeShaderProfile)
                                                                };

        #region Nested classes

        private class Type2Profile
        {
            public readonly string Profile;
            public readonly string Type;

            public Type2Profile(string type, string profile)
            {
                Type = type;
                Profile = profile;
            }
        }

        #endregion

        #region Properties

        public string? Profile { get; private set; }
        public string Entrypoint { get; }
        public ID3D11VertexShader? VS { get; private set; }
        public ID3D11HullShader? HS { get; private set; }
        public ID3D11DomainShader? DS { get; private set; }
        public ID3D11GeometryShader? GS { get; private set; }
        public ID3D11PixelShader? PS { get; private set; }
        public ID3D11ComputeShader? CS { get; private set; }

        /// <summary>
        /// Setting this rebuilds the shader immediately. The device must therefore be usable at
        /// assignment time, and bytecode the device rejects makes the setter throw.
        /// </summary>
        public Blob? Bytecode
        {
            get => _bytecode;
            set
            {
                _bytecode = value;
                BuildShader();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each shader is disposed and then set to null, so a second call finds only nulls and
        /// disposes nothing again.
        /// </summary>
        public void Dispose()
        {
            CS?.Dispose();
            CS = null;
            DS?.Dispose();
            DS = null;
            GS?.Dispose();
            GS = null;
            HS?.Dispose();
            HS = null;
            PS?.Dispose();
            PS = null;
            VS?.Dispose();
            VS = null;
        }

        private void SetProfile()
        {
            // Analyze entrypoint for determining its profile
            Profile = NoProfile;
            // Matching is a case-sensitive substring test anywhere in the name. "CS_Sum" gives
            // cs_5_0 and "VS_Main" gives vs_5_0. "VS_PSMix" matches both VS and PS, so it ends as
            // ps_5_0, while "cs_sum" matches no tag and stays fx_5_0.
            foreach (var type2profile in Profiles)
                if (Entrypoint.Contains(type2profile.Type))
                    Profile = type2profile.Profile;
        }

        private void BuildShader()
        {
            try
            {
                // The switch compares against the stage profile constants. A profile outside those
                // six values matches no case and leaves every shader property untouched.
                switch (Profile)
                {
                    case VertexShaderProfile:
                        VS = _device.Device.CreateVertexShader(_bytecode);
                        break;
                    case HullShaderProfile:
                        HS = _device.Device.CreateHullShader(_bytecode);
                        break;
                    case DomainShaderProfile:
                        DS = _device.Device.CreateDomainShader(_bytecode);
                        break;
                    case GeometryShaderProfile:
                        GS = _device.Device.CreateGeometryShader(_bytecode);
                        break;
                    case PixelShaderProfile:
                        PS = _device.Device.CreatePixelShader(_bytecode);
                        break;
                    case ComputeShaderProfile:
                        CS = _device.Device.CreateComputeShader(_bytecode);
                        break;
                }
            }
            catch (SharpGen.Runtime.SharpGenException ex)
            {
                // Both handlers log the exception together with the entry point name, then rethrow
                // with the original stack trace, so the caller of the Bytecode setter still sees
                // the failure.
                RunningLog.Instance.WriteLine("DX_Shader_Entrypoint :: Rebuilding shader '{1}' because of\r\n{0}", ex, Entrypoint);
                throw;
            }
            catch (Exception ex)
            {
                RunningLog.Instance.WriteLine("DX_Shader_Entrypoint :: Rebuilding shader '{1}' because of\r\n{0}", ex, Entrypoint);
                throw;
            }
        }

        #endregion
    }
}
