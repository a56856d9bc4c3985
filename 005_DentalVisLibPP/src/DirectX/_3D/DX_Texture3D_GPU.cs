/*
 * Creates a single-mip, default-usage volume texture with a shader resource view and, when
 * SupportsUAV is true, a UAV over all S depth slices.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public class DX_Texture3D_GPU<T> : DX_Texture3DResource<T> where T : unmanaged
{
	public DX_Texture3D_GPU(DX_Context context, Format format, int w, int h, int s)
		: base(context, format, w, h, s, false)
	{
		// The bind flags always include UnorderedAccess; only the view creation below checks
		// SupportsUAV.
		Texture = Device.CreateTexture3D(
			new Texture3DDescription
			{
				Width = (uint)W,
				Height = (uint)H,
				Depth = (uint)S,
				Format = Format,
				BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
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
		
		// Create a non-sampling UAV.
		if (SupportsUAV)
		{
			// FirstWSlice 0 and WSize S span every slice of the single mip, so a volume 64 deep
			// exposes slices 0 to 63.
			UAV = Device.CreateUnorderedAccessView(Texture,
				new UnorderedAccessViewDescription()
				{
					ViewDimension = UnorderedAccessViewDimension.Texture3D,
					Format = Format,
					Texture3D = new Texture3DUnorderedAccessView()
					{
						MipSlice = 0,
						WSize = (uint)S,
						FirstWSlice = 0,
					}
				});
		}
	}

	protected override string GetName()
	{
		return "DX_Texture3D_GPU";
	}
}
