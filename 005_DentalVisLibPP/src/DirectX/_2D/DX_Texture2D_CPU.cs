/*
 * Creates a single-mip staging texture that the CPU can read but the pipeline cannot bind, so no
 * views are created.
 */
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D_CPU<T> : DX_Texture2DResource<T> where T : unmanaged
{
	public DX_Texture2D_CPU(DX_Context context, Format format, int w, int h)
		: base(context, format, w, h, false)
	{
		Texture = Device.CreateTexture2D(new Texture2DDescription
		{
			BindFlags = BindFlags.None,
			Format = Format,
			Height = (uint)H,
			Width = (uint)W,
			MipLevels = 1,
			ArraySize = 1,
			CPUAccessFlags = CpuAccessFlags.Read,
			Usage = ResourceUsage.Staging,
			SampleDescription = new SampleDescription(1, 0),
			MiscFlags = ResourceOptionFlags.None
		});
	}

	public override void Download(T[] dst)
	{
		Sync();
		// Staging textures can be mapped directly, so this call omits the CopyTexture argument
		// that the base Download passes.
		Context.Device.IC.MapReadAndUnmapWOCopy(Texture, W, H, dst);
	}
	
	protected override string GetName()
	{
		return "DX_Texture2D_CPU";
	}
}
