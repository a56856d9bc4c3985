/*
 * Wraps a 2D texture that can be rendered into. It is built one of three ways: around an existing
 * resource, as a new texture with optional multisampling and unordered access, or around buffer 0
 * of a swap chain. The first two finish in ContinueCtor, which adds a shader resource view and,
 * where allowed, a UAV. Download reads pixels back through intermediate textures kept across
 * calls, and ResolveTo moves the contents into another texture of the same format.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SampleDescription = Vortice.DXGI.SampleDescription;

namespace Dental.VisLibPP.DirectX._2D;

public class DX_Texture2D_RT<T>: DX_Texture2DResource<T> where T:unmanaged
{
    // From Device
    public DX_Texture2D_RT(DX_Context context, Format format, int w, int h, ID3D11Resource rtv) : base(context, format,  w, h)
    {
        // The given resource is taken as the Texture, so the SRV that ContinueCtor builds and
        // later downloads and copies use it.
        Texture = rtv.QueryInterface<ID3D11Texture2D>();
        // With no description, the view takes its format and dimension from the resource itself.
        RTV = Device.CreateRenderTargetView(rtv);
        ContinueCtor();
    }
	// From Device
	public DX_Texture2D_RT(DX_Context context, Format format, int w, int h, int msaa=1, bool uav =false) : base(context, format, w, h, false, msaa)
	{
		// Direct3D 11 forbids UAVs on multisampled textures, so this combination is refused before
		// anything is created.
		if (uav && msaa>1)
			throw new ArgumentException("Multi-sampled textures cannot be accessed as UAVs.");

        // Quality is one less than the supported level count, which is the highest quality for
        // this sample count. For example, if the device reports 8 levels at MSAA 4, quality is 7.
        Texture = Device.CreateTexture2D( new Texture2DDescription
            {
                Width = (uint)W, Height = (uint)H, Format = Format,
                BindFlags = msaa ==1 && uav ? (BindFlags.ShaderResource | BindFlags.RenderTarget | BindFlags.UnorderedAccess)  : (BindFlags.ShaderResource | BindFlags.RenderTarget),
                ArraySize = 1, MipLevels = 1, 
                CPUAccessFlags = CpuAccessFlags.None,
                Usage = ResourceUsage.Default, 
                SampleDescription = new SampleDescription { Count = (uint)MSAA, Quality = Device.CheckMultisampleQualityLevels(Format, (uint)MSAA)-1 },
                MiscFlags = ResourceOptionFlags.None
            }
        );

        // A multisampled target needs the Texture2DMS view, which has no mip slice. A
        // single-sampled target writes mip 0.
        RTV = MSAA!=1 ? Device.CreateRenderTargetView(Texture, new RenderTargetViewDescription
        {
            ViewDimension = RenderTargetViewDimension.Texture2DMultisampled,
            Format = format,
            Texture2DMS = new Texture2DMultisampledRenderTargetView()
        } ) : Device.CreateRenderTargetView(Texture,new RenderTargetViewDescription
        {
            ViewDimension = RenderTargetViewDimension.Texture2D,
            Format = format,
            Texture2D = new Texture2DRenderTargetView
            {
                MipSlice = 0
            }
        });
        ContinueCtor();
	} 

    private void ContinueCtor()
    {
            if (MSAA==1)
            {
                SRV = Device.CreateShaderResourceView(Texture,new ShaderResourceViewDescription
                {
                    ViewDimension = ShaderResourceViewDimension.Texture2D, Format = Format,
                    Texture2D = new Texture2DShaderResourceView
                    {
                        MipLevels = 1,
                        MostDetailedMip = 0
                    }
                });
                // The bind-flag test guards the wrapping constructor, whose resource may lack
                // unordered access, and the uav=false case.
                if (SupportsUAV && Texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
                    UAV = Device.CreateUnorderedAccessView(Texture, new UnorderedAccessViewDescription { ViewDimension = UnorderedAccessViewDimension.Texture2D, Format = Format, Texture2D = new Texture2DUnorderedAccessView { MipSlice = 0 } });
            }
            else
            {
                SRV = Device.CreateShaderResourceView(Texture,new ShaderResourceViewDescription
                {
                    ViewDimension = ShaderResourceViewDimension.Texture2DMultisampled, 
                    Format = Format,
                    Texture2DMS = new Texture2DMultisampledShaderResourceView
                    {
                        
                    }
                });
            }
	}

	// From SwapChain
	public DX_Texture2D_RT(DX_Context context, Format format, int w, int h, IDXGISwapChain1 swapChain) : base(context, format, w, h, false, (int)swapChain.Description1.SampleDescription.Count)
	{
        // Only the back buffer and its render target view are set here. ContinueCtor is not
        // called, so no shader resource view exists in this case.
        Texture = swapChain.GetBuffer<ID3D11Texture2D>(0);
        RTV = Device.CreateRenderTargetView(Texture);
    }

    public override void Download (T[] dst)
    {
        Sync();
        // Sync lets rendering finish first. Both intermediate textures go by ref so the helper may
        // create them and keep them between calls, and MSAA is passed along.
        Context.Device.IC.MapReadAndUnmap_RT(Texture,W,H,Format,MSAA,dst,ref CopyTexture,ref ResolveTexture);
    }
		
    public void ResolveTo( DX_Texture2DResource<T> dst)
    {
        // ResolveResource and CopyResource both need matching formats, so a mismatch throws here
        // instead of failing in Direct3D.
        if (Format != dst.Format) throw new ArgumentException("Formats do not match! D3D11 failure is imminent.");
        if (MSAA>1) Context.ResolveResource(Texture,dst.ExtTexture,Format);
        else Context.CopyResource(Texture,dst.ExtTexture);
        Sync();
        // The destination is notified only after the GPU work has been synced.
        dst.Update();
    }

    protected override string GetName()=>"DX_Texture2D_RT";

    protected override void CleanUp()
    {
        ResolveTexture?.Dispose(); ResolveTexture = null;
        base.CleanUp();
    }

    private ID3D11Texture2D? ResolveTexture = null;
}
