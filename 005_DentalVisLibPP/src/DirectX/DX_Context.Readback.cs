using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Readback of GPU-only resources: the resource is copied into a CPU-readable staging copy,
    /// which is made on the first call and handed back through the ref argument for reuse.
    /// </summary>
    public partial class DX_Context
    {
        /// <summary>
        /// Writes src into the first src.Length elements of a default-usage buffer; the rest of
        /// the buffer keeps its contents.
        /// </summary>
        internal void UpdateBuffer<T>(T[] src, ID3D11Buffer dst, int elemSize) where T : unmanaged
        {
            // The immediate context is not thread-safe, so every use of it goes through Lock.
            lock (Lock)
            {
                // The box's right edge is in bytes: for example, 10 elements of 16 bytes write
                // bytes 0 to 160.
                _context.UpdateSubresource(src, dst, 0, 0, 0, new Vortice.Mathematics.Box(0, 0, 0, src.Length * elemSize, 1, 1));
            }
        }

        internal void MapReadAndUnmap<T>(ID3D11Buffer src, T[] dst, int count, int elemSize, ref ID3D11Buffer copy) where T : unmanaged
        {
            lock (Lock)
            {
                // The staging copy takes src's byte width once; later calls reuse it, so src must
                // keep that size.
                if (copy == null)
                {
                    var desc = src.Description;
                    copy = Device.Device.CreateBuffer(new BufferDescription(desc.ByteWidth, BindFlags.None, ResourceUsage.Staging, CpuAccessFlags.Read, ResourceOptionFlags.None, desc.StructureByteStride));
                }
                // CopyResource needs copy and src to match in size and layout.
                _context.CopyResource(copy, src);
                ReadCore(copy, dst, count, elemSize);
            }
        }

        internal void MapReadAndUnmap<T>(ID3D11Texture1D src, int w, Format format, int mips, T[] dst, ref ID3D11Texture1D copy) where T : unmanaged
        {
            lock (Lock)
            {
                copy ??= Device.Device.CreateTexture1D(new Texture1DDescription(format, (uint)w, 1, (uint)mips, BindFlags.None, ResourceUsage.Staging, CpuAccessFlags.Read));
                _context.CopyResource(copy, src);
                ReadCore(copy, dst, w, 1, 1);
            }
        }

        internal void MapReadAndUnmap<T>(ID3D11Texture2D src, int w, int h, Format format, int mips, T[] dst, ref ID3D11Texture2D copy) where T : unmanaged
        {
            lock (Lock)
            {
                copy ??= Device.Device.CreateTexture2D(new Texture2DDescription(format, (uint)w, (uint)h, 1, (uint)mips, BindFlags.None, ResourceUsage.Staging, CpuAccessFlags.Read));
                _context.CopyResource(copy, src);
                ReadCore(copy, dst, w, h, 1);
            }
        }

        internal void MapReadAndUnmap<T>(ID3D11Texture3D src, int w, int h, int s, Format format, int mips, T[] dst, ref ID3D11Texture3D copy) where T : unmanaged
        {
            lock (Lock)
            {
                copy ??= Device.Device.CreateTexture3D(new Texture3DDescription(format, (uint)w, (uint)h, (uint)s, (uint)mips, BindFlags.None, ResourceUsage.Staging, CpuAccessFlags.Read));
                _context.CopyResource(copy, src);
                ReadCore(copy, dst, w, h, s);
            }
        }

        /// <summary>
        /// A multisampled render target is first resolved into a single-sampled texture, which is
        /// then read like any other.
        /// </summary>
        internal void MapReadAndUnmap_RT<T>(ID3D11Texture2D src, int w, int h, Format format, int msaa, T[] dst, ref ID3D11Texture2D copy, ref ID3D11Texture2D resolve) where T : unmanaged
        {
            lock (Lock)
            {
                ID3D11Texture2D readable = src;
                if (msaa > 1)
                {
                    // A resolve target cannot be a staging resource, so the samples are first
                    // resolved into a default-usage texture.
                    resolve ??= Device.Device.CreateTexture2D(new Texture2DDescription(format, (uint)w, (uint)h, 1, 1, BindFlags.None, ResourceUsage.Default, CpuAccessFlags.None));
                    _context.ResolveSubresource(resolve, 0, src, 0, format);
                    readable = resolve;
                }
                // With msaa 1, src is copied directly, so it must have a single mip and match w, h
                // and format.
                copy ??= Device.Device.CreateTexture2D(new Texture2DDescription(format, (uint)w, (uint)h, 1, 1, BindFlags.None, ResourceUsage.Staging, CpuAccessFlags.Read));
                _context.CopyResource(copy, readable);
                ReadCore(copy, dst, w, h, 1);
            }
        }
    }
}
