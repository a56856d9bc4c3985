/*
 * Creates a mipmapped volume texture whose shader resource view covers the whole mip chain, while
 * its UAV targets only the level chosen by MIP4UAV. GenUAV4MIP rebuilds that UAV for the current
 * MIP4UAV. GetSlicesAtMip supplies the depth of that level so the view's slice range fits it.
 */
using System;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public class DX_Texture3D_MIP<T> : DX_Texture3DResource<T> where T : unmanaged
{
	public DX_Texture3D_MIP(DX_Context context, Format format, int w, int h, int s)
		: base(context, format, w, h, s, true)
	{
		// RenderTarget and ShaderResource together with GenerateMips are what Direct3D 11 requires
		// for automatic mip generation.
		Texture = Device.CreateTexture3D(
			new Texture3DDescription
			{
				Width = (uint)W,
				Height = (uint)H,
				Depth = (uint)S,
				Format = Format,
				BindFlags = BindFlags.UnorderedAccess | BindFlags.RenderTarget | BindFlags.ShaderResource,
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
		
		// Create a non-sampling UAV.
		if (SupportsUAV)
		{
			UAV = Device.CreateUnorderedAccessView(Texture,
				new UnorderedAccessViewDescription()
				{
					ViewDimension = UnorderedAccessViewDimension.Texture3D,
					Format = Format,
					Texture3D = new Texture3DUnorderedAccessView()
					{
						MipSlice = (uint)MIP4UAV,
						WSize = (uint)GetSlicesAtMip(),
						FirstWSlice = 0,
					}
				});
		}
	}

	/// <summary>
	/// Assigns a fresh UAV built from the same description as the constructor's, so it follows
	/// whatever MIP4UAV now holds.
	/// </summary>
	protected override void GenUAV4MIP()
	{
		if (SupportsUAV)
		{
			UAV = Device.CreateUnorderedAccessView(Texture,
				new UnorderedAccessViewDescription()
				{
					ViewDimension = UnorderedAccessViewDimension.Texture3D,
					Format = Format,
					Texture3D = new Texture3DUnorderedAccessView()
					{
						MipSlice = (uint)MIP4UAV,
						WSize = (uint)GetSlicesAtMip(),
						FirstWSlice = 0,
					}
				});
		}
	}

	protected override string GetName()
	{
		return "DX_Texture3D_MIP";
	}

	/// <summary>
	/// Halves S once per level below MIP4UAV, rounding down but never going below 1. For example, S
	/// 100 at mip 3 steps through 50, 25 and 12, giving 12, and S 5 at mip 4 steps through 2, 1, 1
	/// and 1, giving 1.
	/// </summary>
	private int GetSlicesAtMip()
	{
		var temp = S;
		for (var i = 0; i < MIP4UAV; i++)
		{
			temp = Math.Max(temp / 2, 1);
		}

		return temp;
	}
}
