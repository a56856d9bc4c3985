/*
 * Encodes a raw four-channel image to WebP through SkiaSharp and wraps the bytes with the source
 * size and empty flag.
 */
using System;
using System.Linq;
using SkiaSharp;

namespace Dental.Utils.Graphics
{
    class WEBPCodec : ImageCodecImpl
    {
        public WEBPCodec(string extension) : base(extension) { }

        protected unsafe override SoftwareImagePNG Encode(
            SoftwareImage4 src, SKImageInfo info, bool fast)
        {
            // Fast mode picks lossy compression at quality 50; otherwise lossless at quality 100.
            SKWebpEncoderOptions options = new SKWebpEncoderOptions(fast ?
                    SKWebpEncoderCompression.Lossy : SKWebpEncoderCompression.Lossless,
                fast ? 50 : 100);
            // Pinning stops the array moving while the pixmap reads it by pointer.
            fixed (byte* dataPtr = src.Data)
            {
                using (SKPixmap pixmap = new SKPixmap(info, (IntPtr)dataPtr))
                {
                    using (SKData encoded = pixmap.Encode(options))
                    {
                        return new SoftwareImagePNG(encoded.ToArray(),
                            src.Width, src.Height, src.Empty);
                    }
                }
            }
        }

        protected override bool UseBuiltin => false;
    }
}
