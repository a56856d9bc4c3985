/*
 * Shared base for the 2D texture kinds. It owns the Direct3D texture and an optional readback copy
 * and provides copy, upload, download and cleanup for them, while subclasses create Texture in
 * their constructors.
 */
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX._2D;

public abstract class DX_Texture2DResource<T> : DX_TextureResource where T : unmanaged
{
	protected ID3D11Texture2D Texture;
	/// <summary>
	/// Passed by ref to the readback helper in Download, which can assign it there; CleanUp
	/// releases it.
	/// </summary>
	protected ID3D11Texture2D CopyTexture;

	protected DX_Texture2DResource(DX_Context context, Format format, int w, int h, bool mip = false, int samples = 1)
		: base(context, format, w, h, 1, mip, samples)
	{
	}
	
	internal ID3D11Texture2D ExtTexture => Texture;

	public void CopyTo(DX_Texture2DResource<T> dst)
	{
		Context.CopyResource(Texture, dst.Texture);
		Sync();
		dst.Update();
	}

	public virtual void Download(T[] dst)
	{
		Sync();
		Context.Device.IC.MapReadAndUnmap(Texture, W, H, Format, GetMipLevels(), dst, ref CopyTexture);
	}

	public virtual void Upload(T[] src)
	{
		Context.UpdateSubresource(src, Texture, W, H);
		Update();
	}

	protected override void CleanUp()
	{
		// The textures are released before base cleanup, and setting them to null makes a repeated
		// call skip the Dispose calls.
		CopyTexture?.Dispose();
		CopyTexture = null;
		Texture?.Dispose();
		Texture = null;
		base.CleanUp();
	}
}
