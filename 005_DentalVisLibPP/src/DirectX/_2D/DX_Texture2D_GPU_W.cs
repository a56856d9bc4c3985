/*
 * Creates a single-mip 2D texture that is always bound for both unordered access and shader reads.
 * It gets a shader resource view and, when SupportsUAV is true, a UAV of mip 0.
 */
using SharpGen.Runtime;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D_GPU_W<T> : DX_Texture2DResource<T> where T : unmanaged
{
	public DX_Texture2D_GPU_W(DX_Context context, Format format, int w, int h)
		: base(context, format, w, h, false)
	{
		// These bind flags request UnorderedAccess without checking SupportsUAV; only the view
		// creation below checks it.
		Texture = Device.CreateTexture2D(new Texture2DDescription
		{
			BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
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
		
		// With no description given, the view takes its format and extent from the texture itself.
		SRV = Device.CreateShaderResourceView(Texture);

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
		return "DX_Texture2D_GPU_W";
	}
}
