/*
 * Base for the 3D texture kinds. It holds the Direct3D volume texture and an optional readback
 * copy and supplies copy, upload, download and cleanup for them, while subclasses create Texture.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._3D;

public abstract class DX_Texture3DResource<T> : DX_TextureResource where T : unmanaged
{
	protected ID3D11Texture3D Texture;
	protected ID3D11Texture3D CopyTexture;

	protected DX_Texture3DResource(DX_Context context, Format format, int w, int h, int s, bool mip)
		: base(context, format, w, h, s, mip)
	{
	}
	
	public void CopyTo(DX_Texture3DResource<T> dst)
	{
		Context.CopyResource(Texture, dst.Texture);
		Sync();
	}
	
	public virtual void Download(T[] dst)
	{
		Sync();
		// The depth S is passed along with W and H, and CopyTexture is passed by ref so the helper
		// can assign it.
		Context.Device.IC.MapReadAndUnmap(Texture, W, H, S, Format, GetMipLevels(), dst, ref CopyTexture);
	}

	public virtual void Upload(T[] src)
	{
		Context.UpdateSubresource(src, Texture, W, H);
		Update();
	}

	protected override void CleanUp()
	{
		CopyTexture?.Dispose();
		CopyTexture = null;
		Texture?.Dispose();
		Texture = null;
		base.CleanUp();
	}
}
