/*
 * Creates a single-mip volume texture bound only for unordered access. It has no shader resource
 * view, so shaders reach it only through the UAV, which exists only when SupportsUAV is true.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public class DX_Texture3D_GPU_W<T> : DX_Texture3DResource<T> where T : unmanaged
{
	public DX_Texture3D_GPU_W(DX_Context context, Format format, int w, int h, int s)
		: base(context, format, w, h, s, false)
	{
		Texture = Device.CreateTexture3D(
			new Texture3DDescription
			{
				Width = (uint)W,
				Height = (uint)H,
				Depth = (uint)S,
				Format = Format,
				BindFlags = BindFlags.UnorderedAccess,
				Usage = ResourceUsage.Default, 
				CPUAccessFlags = CpuAccessFlags.None,
				MipLevels = 1
			}
		);
		
		// Create a non-sampling UAV.
		if (SupportsUAV)
		{
			// The view spans all S depth slices of mip 0, starting at slice 0.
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
		return "DX_Texture3D_GPU_W";
	}
}
