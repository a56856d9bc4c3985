using System;
using Dental.Utils.Core;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Base of the 1D, 2D and 3D textures: their format and sizes, the mip chain and whether the
    /// device can write the format through an unordered access view.
    /// </summary>
    public abstract class DX_TextureResource : DX_Resource
    {
        public readonly Format Format;
        public readonly int W;
        public readonly int H;
        public readonly int S;
        public readonly bool MIP;
        public readonly int MSAA;
        protected readonly bool SupportsUAV;

        /// <summary>
        /// Whether some texel is not fully opaque, as far as known from the loaded image.
        /// </summary>
        public ETernary HasTransparency { get; set; }

        protected DX_TextureResource(DX_Context context, Format format, int w, int h, int s, bool mip, int samples = 1)
            : base(context, DX_Device.FormatMemory((long)w * h * s * Math.Max(samples, 1), format))
        {
            Format = format;
            W = w;
            H = h;
            S = s;
            MIP = mip;
            MSAA = Math.Max(samples, 1);
            // Typed UAV stores are format dependent; a texture of another format gets no UAV.
            SupportsUAV = context?.Device.Device != null
                          && (context.Device.Device.CheckFormatSupport(format) & FormatSupport.TypedUnorderedAccessView) != 0;
        }

        /// <summary>
        /// One level without mipmaps, else the full chain down to 1x1x1.
        /// </summary>
        public int GetMipLevels()
        {
            if (!MIP)
                return 1;
            int size = Math.Max(W, Math.Max(H, S));
            int levels = 1;
            while (size > 1)
            {
                size >>= 1;
                levels++;
            }
            return levels;
        }

        /// <summary>
        /// Called after the contents changed: a mipmapped texture rebuilds its upper levels from mip 0.
        /// </summary>
        public void Update()
        {
            if (MIP && SRV != null && !Invalid)
                Context.GenerateMips(SRV);
        }
    }
}
