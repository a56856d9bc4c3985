/*
 * Creates a CPU-writable dynamic volume texture with one mip level and a shader resource view,
 * meant for data rewritten from the CPU.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public class DX_Texture3D_Dynamic<T> : DX_Texture3DResource<T> where T : unmanaged
{
	public DX_Texture3D_Dynamic(DX_Context context, Format format, int w, int h, int s)
		: base(context, format, w, h, s, false)
	{
		// Direct3D 11 allows only one mip level and no unordered access binding for dynamic usage,
		// which is why there is no UAV here.
		Texture = Device.CreateTexture3D(
			new Texture3DDescription
			{
				Width = (uint)W,
				Height = (uint)H,
				Depth = (uint)S,
				Format = Format,
				BindFlags = BindFlags.ShaderResource,
				Usage = ResourceUsage.Dynamic, 
				CPUAccessFlags = CpuAccessFlags.Write,
				MipLevels = 1
			}
		);
		
		SRV = Device.CreateShaderResourceView(Texture, new ShaderResourceViewDescription()
		{
			ViewDimension = ShaderResourceViewDimension.Texture3D,
			Format = Format,
			Texture3D = new Texture3DShaderResourceView()
			{
				MipLevels = 1,
				MostDetailedMip = 0
			}
		});
	}
	
	/// <summary>
	/// UpdateSubresource is not allowed on dynamic textures, so upload maps the texture for writing
	/// instead of taking the base path.
	/// </summary>
	public override void Upload(T[] src)
	{
		Context.MapWriteAndUnmap(Texture, W, H, S, src);
	}

	protected override string GetName()
	{
		return "DX_Texture3D_Dynamic";
	}
}
