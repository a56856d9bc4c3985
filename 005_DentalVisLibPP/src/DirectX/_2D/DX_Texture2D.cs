/*
 * Creates a default-usage 2D texture with a shader resource view over every mip level and, when
 * SupportsUAV is true, an unordered access view of mip 0. The constructor calls GenTexture first
 * and then builds both views from Texture, so any override must leave Texture set.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D<T> : DX_Texture2DResource<T> where T : unmanaged
{
	public DX_Texture2D(DX_Context context, Format format, int w, int h, bool mip = false)
		: base(context, format, w, h, mip)
	{
		// GenTexture is virtual and runs inside this constructor, so an override executes before
		// the body of any derived constructor.
		GenTexture();
		
		SRV = Device.CreateShaderResourceView(Texture,
			new ShaderResourceViewDescription()
			{
				ViewDimension = ShaderResourceViewDimension.Texture2D,
				Format = Format,
				Texture2D = new Texture2DShaderResourceView()
				{
					MipLevels = (uint)GetMipLevels(),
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

	protected virtual void GenTexture()
	{
		// The mip branch adds RenderTarget and GenerateMips, which Direct3D 11 requires before it
		// will generate mips; the plain branch binds only for shader reads and for optional UAV
		// writes.
		Texture = Device.CreateTexture2D(
			!MIP
				? new Texture2DDescription
				{
					Width = (uint)W,
					Height = (uint)H,
					Format = Format,
					BindFlags = SupportsUAV ? BindFlags.UnorderedAccess | BindFlags.ShaderResource : BindFlags.ShaderResource,
					ArraySize = 1,
					MipLevels = (uint)GetMipLevels(),
					SampleDescription = new SampleDescription(1, 0)
				}
				: new Texture2DDescription
				{
					Width = (uint)W,
					Height = (uint)H,
					Format = Format,
					BindFlags = (SupportsUAV ? BindFlags.UnorderedAccess | BindFlags.ShaderResource : BindFlags.ShaderResource) | BindFlags.RenderTarget,
					MiscFlags = ResourceOptionFlags.GenerateMips,
					MipLevels = (uint)GetMipLevels(),
					ArraySize = 1,
					SampleDescription = new SampleDescription(1, 0)
				}
		);
	}

	protected override string GetName()
	{
		return "DX_Texture2D";
	}
}
