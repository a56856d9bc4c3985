/*
 * A 1D texture with a full mip chain. Shaders read every level through one shader resource view
 * and, when SupportsUAV is set, write a single chosen level through an unordered access view on
 * the slice MIP4UAV names. GenUAV4MIP rebuilds that view so a different level can be written
 * later.
 */
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SampleDescription = Vortice.DXGI.SampleDescription;

namespace Dental.VisLibPP.DirectX._1D;


 public class DX_Texture1D_MIP<T>: DX_Texture1DResource<T> where T:unmanaged
 {
     // RGBA output target - the upper mips of this are NOT automatically generated!!!
     public DX_Texture1D_MIP(DX_Context context, Format format, int w) : base(context, format, w, true)
     {
         // Render-target plus shader-resource binding is what Direct3D 11 requires before it
         // accepts GenerateMips.
         Texture = Device.CreateTexture1D(  new Texture1DDescription
         {
             Width = (uint)W,
             Format = Format,
             BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget | BindFlags.UnorderedAccess, // 32 fo autogen
             MiscFlags = ResourceOptionFlags.GenerateMips,
             MipLevels = (uint)GetMipLevels(),
             ArraySize = 1                
         }
         );
         SRV = Device.CreateShaderResourceView(Texture, new ShaderResourceViewDescription
         {
             ViewDimension = ShaderResourceViewDimension.Texture1D,
             Format = Format,
             Texture1D = new Texture1DShaderResourceView
             {
                 MipLevels = (uint)GetMipLevels(),
                 MostDetailedMip = 0

             }
         });
         if (!SupportsUAV) return;
         // A texture UAV addresses exactly one mip slice, so the value of MIP4UAV at construction
         // fixes which level this first view writes.
         UAV = Device.CreateUnorderedAccessView(Texture,new UnorderedAccessViewDescription
         {
             ViewDimension = UnorderedAccessViewDimension.Texture1D,
             Format = Format,
             Texture1D = new Texture1DUnorderedAccessView
             {
                 MipSlice = (uint)MIP4UAV
             }
            
         });
     }
     /// <summary>
     /// Replaces UAV with a view on the slice MIP4UAV names now. It returns without touching UAV
     /// when SupportsUAV is clear.
     /// </summary>
     protected override void GenUAV4MIP()
     {
         if (!SupportsUAV) return;
         UAV = Device.CreateUnorderedAccessView(Texture,new UnorderedAccessViewDescription
         {
             ViewDimension = UnorderedAccessViewDimension.Texture1D,
             Format = Format,
             Texture1D = new Texture1DUnorderedAccessView
             {
                 MipSlice = (uint)MIP4UAV
             }
            
         });
     }
     protected override string GetName()=>"DX_Texture1D_MIP";
 }
