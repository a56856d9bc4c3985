/*
 * Creates a depth-stencil texture, optionally multisampled, together with the depth-stencil view
 * that DSVBinding attaches.
 */
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D_DS<T> : DX_Texture2DResource<T> where T : unmanaged
{
	public DX_Texture2D_DS(DX_Context context, Format format, int w, int h, int msaa = 1)
		: base(context, format, w, h, false, msaa)
	{
		// Quality is set one below the level count the device reports for this format and sample
		// count; for example, msaa 4 with 8 reported levels gives quality 7.
		Texture = Device.CreateTexture2D(
			new Texture2DDescription
			{
				Width = (uint)W,
				Height = (uint)H,
				BindFlags = BindFlags.DepthStencil,
				ArraySize = 1,
				CPUAccessFlags = CpuAccessFlags.None,
				Format = Format,
				MipLevels = 1,
				MiscFlags = ResourceOptionFlags.None,
				SampleDescription = new SampleDescription((uint)msaa, Device.CheckMultisampleQualityLevels(Format, (uint)msaa) - 1),
				Usage = ResourceUsage.Default
			});

		// A multisampled view is chosen when the count is above 1 or the quality is above 0, so
		// msaa 1 with quality 0 yields a plain Texture2D view.
		DSV = Device.CreateDepthStencilView(Texture,
			new DepthStencilViewDescription()
			{
				ViewDimension = Texture.Description.SampleDescription.Count > 1 || Texture.Description.SampleDescription.Quality > 0 ? DepthStencilViewDimension.Texture2DMultisampled : DepthStencilViewDimension.Texture2D
			});
	}

	protected override string GetName()
	{
		return "DX_Texture2D_DS";
	}
}
