/*
 * A single-sampled 2D texture with a full mip chain. Shaders read all levels through one shader
 * resource view and, when SupportsUAV is set, write one level at a time through an unordered
 * access view on the slice MIP4UAV names. Width, height and format come from the base, and
 * GenUAV4MIP rebuilds the view whenever a different level must be written.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SampleDescription = Vortice.DXGI.SampleDescription;

namespace Dental.VisLibPP.DirectX._2D;

// RGBA output target - the upper mips of this are NOT automatically generated!!!
public class DX_Texture2D_MIP<T>: DX_Texture2DResource<T> where T:unmanaged
{
    public DX_Texture2D_MIP(DX_Context context, Format format, int w, int h): base(context,format,w,h,true)
    {
        // GenerateMips needs both shader-resource and render-target binding. The sample count
        // stays at one because Direct3D 11 does not allow multisampled textures with more than one
        // mip level.
        Texture = Device.CreateTexture2D(  new Texture2DDescription
            {
                Width = (uint)W,
                Height = (uint)H,
                Format = Format,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget | BindFlags.UnorderedAccess,
                MiscFlags = ResourceOptionFlags.GenerateMips,
                MipLevels = (uint)GetMipLevels(),
                ArraySize = 1,
                SampleDescription = new SampleDescription{Count=1, Quality=0}
            }
        );
        SRV = Device.CreateShaderResourceView(Texture,new ShaderResourceViewDescription
        {
            ViewDimension = ShaderResourceViewDimension.Texture2D,
            Format = Format,
            Texture2D = new Texture2DShaderResourceView
            {
                MipLevels = (uint)GetMipLevels(),
                MostDetailedMip = 0

            }
        });
        if (!SupportsUAV) return;
        // Later changes to MIP4UAV take effect only through GenUAV4MIP.
        UAV = Device.CreateUnorderedAccessView(Texture,new UnorderedAccessViewDescription
        {
            ViewDimension = UnorderedAccessViewDimension.Texture2D,
            Format = Format,
            Texture2D = new Texture2DUnorderedAccessView
            {
                MipSlice = (uint)MIP4UAV
            }
            
        });
    }

    /// <summary>
    /// Re-creates UAV for the current MIP4UAV, or does nothing when SupportsUAV is clear.
    /// </summary>
    protected override void GenUAV4MIP()
    {
        if (!SupportsUAV) return;
        UAV = Device.CreateUnorderedAccessView(Texture,new UnorderedAccessViewDescription
        {
            ViewDimension = UnorderedAccessViewDimension.Texture2D,
            Format = Format,
            Texture2D = new Texture2DUnorderedAccessView
            {
                MipSlice = (uint)MIP4UAV
            }
            
        });
    }

    protected override string GetName()=>"DX_Texture2D_MIP";
}
