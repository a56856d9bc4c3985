/*
 * Base for the 1D textures. It holds the GPU texture and a second texture used for reading back,
 * and provides a GPU copy, CPU download and upload, and disposal of both textures.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SampleDescription = Vortice.DXGI.SampleDescription;

namespace Dental.VisLibPP.DirectX._1D;

 public abstract class DX_Texture1DResource<T>: DX_TextureResource  where T:unmanaged
 {
     protected ID3D11Texture1D? Texture, CopyTexture;
     protected DX_Texture1DResource(DX_Context context, Format format, int w, bool mip) : base(context, format, w, 1,   1, mip) {}

     public void CopyTo(DX_Texture1DResource<T> dst)
     {
         Context.CopyResource(Texture, dst.Texture);
         Sync();
     }

     public virtual void Download(T[] dst)
     {
         Sync();
         // Sync runs first so pending GPU work finishes before the read. CopyTexture is passed by
         // ref so the helper may create it and keep it for later calls; CleanUp releases it.
         Context.Device.IC.MapReadAndUnmap(Texture,W,Format,GetMipLevels(),dst,ref CopyTexture);
     }
     public virtual void Upload(T[] src)
     {
         Context.UpdateSubresource(src,Texture,W);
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
