/*
 * Creates a one-dimensional GPU texture for element type T. It also builds a shader resource view
 * over all its mip levels and, when SupportsUAV is set, an unordered access view. The mip flag
 * chooses between two texture descriptions. Width, format, copying, transfer and disposal come
 * from DX_Texture1DResource.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._1D;

 public class DX_Texture1D<T>: DX_Texture1DResource<T> where T:unmanaged
 {
        public DX_Texture1D(DX_Context context, Format format, int w, bool mip = false) : base(context, format, w, mip)
        {
            // With mip set, the texture also gets render-target binding and GenerateMips, because
            // Direct3D 11 only generates mips for resources bound as both shader resource and
            // render target. In either branch GetMipLevels decides how many levels are allocated.
            Texture = Device.CreateTexture1D(MIP ? new Texture1DDescription
                {
                    Width = (uint)W,
                    Format = Format,
                    BindFlags = (SupportsUAV ? BindFlags.ShaderResource | BindFlags.UnorderedAccess : BindFlags.ShaderResource) | BindFlags.RenderTarget, // 32 fo autogen
                    MiscFlags = ResourceOptionFlags.GenerateMips,
                    MipLevels = (uint)GetMipLevels(),
                    ArraySize = 1
                }
                : new Texture1DDescription
                {
                    Width = (uint)W,
                    Format = Format,
                    BindFlags = SupportsUAV ? BindFlags.ShaderResource | BindFlags.UnorderedAccess : BindFlags.ShaderResource,
                    ArraySize = 1,
                    MipLevels = (uint)GetMipLevels()
                }
            );
            SRV = Device.CreateShaderResourceView(Texture, new ShaderResourceViewDescription
            {
                ViewDimension = ShaderResourceViewDimension.Texture1D,
                Format = Format,
                Texture1D = new Texture1DShaderResourceView
                {
                    MipLevels = (uint)GetMipLevels(), MostDetailedMip = 0
                }
            });
            // The view covers only mip slice 0, so compute writes through UAV reach the top level
            // alone.
            if (SupportsUAV) UAV = Device.CreateUnorderedAccessView(Texture, new UnorderedAccessViewDescription
            {
                ViewDimension = UnorderedAccessViewDimension.Texture1D,
                Format = Format,
                Texture1D = new Texture1DUnorderedAccessView { MipSlice = 0 }
            });
        }

        protected override string GetName()=>"DX_Texture1D";
 }
