/*
 * Creates a single-mip, single-sample, default-usage 2D texture for GPU work. A shader resource
 * view is always created, and an unordered access view is created only when SupportsUAV is true.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D_GPU<T> : DX_Texture2DResource<T> where T : unmanaged
{
	public DX_Texture2D_GPU(DX_Context context, Format format, int w, int h)
		: base(context, format, w, h, false)
	{
		// The UnorderedAccess flag follows the same SupportsUAV test as the view below, because a
		// UAV can only be created on a texture bound for unordered access. No CPU access is set,
		// so reads go through the base Download and its CopyTexture argument.
		Texture = Device.CreateTexture2D(new Texture2DDescription
		{
			BindFlags = SupportsUAV ? BindFlags.UnorderedAccess | BindFlags.ShaderResource : BindFlags.ShaderResource,
			Format = Format,
			Height = (uint)H,
			Width = (uint)W,
			MipLevels = 1,
			ArraySize = 1,
			CPUAccessFlags = CpuAccessFlags.None,
			Usage = ResourceUsage.Default,
			SampleDescription = new SampleDescription(1, 0),
			MiscFlags = ResourceOptionFlags.None
		});
		
		SRV = Device.CreateShaderResourceView(Texture,
			new ShaderResourceViewDescription()
			{
				ViewDimension = ShaderResourceViewDimension.Texture2D,
				Format = Format,
				Texture2D = new Texture2DShaderResourceView()
				{
					MipLevels = 1,
					MostDetailedMip = 0
				}
			});

		if (SupportsUAV)
		{
			UAV = Device.CreateUnorderedAccessView(Texture,
				new UnorderedAccessViewDescription()
				{
					ViewDimension = UnorderedAccessViewDimension.Texture2D,
					Format = Format,
					Texture2D = new Texture2DUnorderedAccessView()
					{
						MipSlice = 0
					}
				});	
		}
	}

	protected override string GetName()
	{
		return "DX_Texture2D_GPU";
	}
}
