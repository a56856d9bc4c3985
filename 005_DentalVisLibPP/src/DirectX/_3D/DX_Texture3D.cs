/*
 * Creates a W by H by S volume texture with a shader resource view over all its mip levels. When
 * SupportsUAV is true, it also creates a UAV that spans every depth slice of mip 0.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public class DX_Texture3D<T> : DX_Texture3DResource<T> where T : unmanaged
{
	public DX_Texture3D(DX_Context context, Format format, int w, int h, int s, bool mip = false)
		: base(context, format, w, h, s, mip)
	{
		// With MIP set, the texture also gets the RenderTarget flag and GenerateMips, which
		// Direct3D 11 needs to build the mip chain. Otherwise it is bound only for reads and for
		// optional unordered access.
		Texture = Device.CreateTexture3D(
			!MIP
				? new Texture3DDescription
				{
					Width = (uint)W,
					Height = (uint)H,
					Depth = (uint)S,
					Format = Format,
					BindFlags = SupportsUAV ? BindFlags.UnorderedAccess | BindFlags.ShaderResource : BindFlags.ShaderResource,
					MipLevels = (uint)GetMipLevels()
				}
				: new Texture3DDescription()
				{
					Width = (uint)W,
					Height = (uint)H,
					Depth = (uint)S,
					Format = Format,
					BindFlags = (SupportsUAV ? BindFlags.UnorderedAccess | BindFlags.ShaderResource : BindFlags.ShaderResource)
					            | BindFlags.RenderTarget,
					MiscFlags = ResourceOptionFlags.GenerateMips,
					MipLevels = (uint)GetMipLevels()
				}
		);
		
		SRV = Device.CreateShaderResourceView(Texture, new ShaderResourceViewDescription()
		{
			ViewDimension = ShaderResourceViewDimension.Texture3D,
			Format = Format,
			Texture3D = new Texture3DShaderResourceView()
			{
				MipLevels = (uint)GetMipLevels(),
				MostDetailedMip = 0
			}
		});

		if (SupportsUAV)
		{
			// FirstWSlice 0 with WSize S covers the full depth, which matches mip 0, where the
			// depth is still S.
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
		return "DX_Texture3D";
	}
}
