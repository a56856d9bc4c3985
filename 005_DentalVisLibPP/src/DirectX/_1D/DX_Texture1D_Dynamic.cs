/*
 * A CPU-writable 1D texture. It has dynamic usage with write access, one mip and a shader resource
 * view only, and it is refilled by mapping.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._1D;


public class DX_Texture1D_Dynamic<T>: DX_Texture1DResource<T> where T:unmanaged
{
    public DX_Texture1D_Dynamic(DX_Context context, Format format, int w) : base(context, format, w, false)
    {
        // Direct3D 11 forbids binding dynamic resources as unordered access or render targets, so
        // only the shader-resource flag is set and no UAV is built.
        Texture = Device.CreateTexture1D( new Texture1DDescription
            {
                Width = (uint)W,
                Format = Format,
                BindFlags = BindFlags.ShaderResource,
                Usage = ResourceUsage.Dynamic,
                CPUAccessFlags = CpuAccessFlags.Write,
                MipLevels = 1,
                ArraySize = 1,
                MiscFlags = ResourceOptionFlags.None
            }
        );
        SRV = Device.CreateShaderResourceView(Texture,new ShaderResourceViewDescription
        {
            ViewDimension = ShaderResourceViewDimension.Texture1D,
            Format = Format,
            Texture1D = new Texture1DShaderResourceView
            {
                MipLevels = 1,
                MostDetailedMip = 0
            }
        });
    }

    /// <summary>
    /// Dynamic textures are written through Map rather than UpdateSubresource, and unlike the base
    /// Upload, Update is not called afterwards.
    /// </summary>
    public override void Upload(T[] src) => Context.MapWriteAndUnmap(Texture, W,src);
    protected override string GetName()=>"DX_Texture1D_Dynamic";
}
