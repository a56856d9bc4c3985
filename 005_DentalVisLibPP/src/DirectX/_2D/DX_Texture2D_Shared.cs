/*
 * A 2D texture created with the Shared flag so that another device context can open it. CopyTo
 * opens it on the destination's context through ShareWith and copies it into the destination
 * there. The handles from that opening are kept until the next CopyTo or CleanUp, and a lock stops
 * those two from replacing and releasing them at the same time.
 */
using Vortice.Direct3D11;
using Vortice.DXGI;
using SampleDescription = Vortice.DXGI.SampleDescription;

namespace Dental.VisLibPP.DirectX._2D;

 public class DX_Texture2D_Shared<T>: DX_Texture2D<T> where T:unmanaged
{
    public DX_Texture2D_Shared(DX_Context context, Format format, int w, int h) : base(context, format, w, h, false) {}

    private IDXGIResource? dxgiResource = null; private ID3D11DeviceContext? sharedContext = null; ID3D11Texture2D? sharedTexture2D = null;
    private readonly object _lock = new();

    public void CopyTo(DX_Texture2D<T> dst)
    {
        lock (_lock)
        {
            // Every call reopens the shared resource on the destination's context. The handles
            // from any previous call are disposed before being replaced.
            sharedTexture2D?.Dispose(); sharedTexture2D = null;
            dxgiResource?.Dispose(); dxgiResource = null;
            sharedContext = dst.Context.ShareWith(Texture, out dxgiResource, out sharedTexture2D );
            // Vortice takes the destination first, so the opened shared texture is the source and
            // dst.ExtTexture receives the pixels.
            sharedContext.CopyResource(dst.ExtTexture,sharedTexture2D);
        }
        Sync();
    }

    /// <summary>
    /// The Shared flag lets Direct3D 11 open this texture through its DXGI resource on another
    /// device. One mip and one sample keep it a plain 2D texture.
    /// </summary>
    protected override void GenTexture()=> Texture = Device.CreateTexture2D( new Texture2DDescription
    {
        Width = (uint)W, Height = (uint)H, Format = Format,
        BindFlags = SupportsUAV ? BindFlags.ShaderResource | BindFlags.UnorderedAccess : BindFlags.ShaderResource,
        MiscFlags = ResourceOptionFlags.Shared,
        ArraySize = 1, 
        SampleDescription = new SampleDescription{Count=1,Quality=0}, 
        MipLevels = 1
    });

    protected override string GetName()=>"DX_Texture2D_Shared";
    protected override void CleanUp()
    {
        lock (_lock)
        {
            sharedTexture2D?.Dispose(); sharedTexture2D = null;
            dxgiResource?.Dispose(); dxgiResource = null;
            sharedContext = null;
        }
        base.CleanUp();
    }
}
