/*
 * A four-byte-per-pixel image that Skia treats as Bgra8888. It is filled in place from gray masks,
 * float images or packed ints with opaque alpha, and can be decoded from base64 or PNG bytes.
 * Resizing and cropping produce new instances. Resize pins Data and hands Skia a pixmap over it,
 * so the array must hold Width * Height * 4 bytes.
 */
using SkiaSharp;

namespace Dental.Utils.Graphics;

public class SoftwareImage4 : SoftwareImageByteBase
{
    public SoftwareImage4(byte[] data, int width, int height, bool? empty = null) 
        : base(4, data, width, height, empty) { }

    public void ConvertFrom1(SoftwareImage1 img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = dst[j + 1] = dst[j + 2] = src[i];
            dst[j + 3] = 255;
        });
    }
    
    /// <summary>
    /// Each float is truncated to int and clamped to 0..255, so 300.7 gives 255, 12.9 gives 12 and
    /// -3.2 gives 0.
    /// </summary>
    public void ConvertFrom1(SoftwareImageF img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = dst[j + 1] = dst[j + 2] = (byte) Math.Max(Math.Min((int) src[i], 255), 0);
            dst[j + 3] = 255;
        });
    }

    /// <summary>
    /// Unpacks bits 0-7, 8-15 and 16-23 into byte offsets 0, 1 and 2, so 0x112233 becomes 0x33,
    /// 0x22, 0x11 with alpha 255. The int array needs one entry per pixel.
    /// </summary>
    public void ConvertFromInt(int[] img)
    {
        ConvertFromInt(img, (src, i, dst, j) =>
        {
            dst[j] = (byte) (src[i] & 0xFF);
            dst[j + 1] = (byte) (src[i] >> 8 & 0xFF);
            dst[j + 2] = (byte) (src[i] >> 16 & 0xFF);
            dst[j + 3] = 255;
        });
    }

    public SoftwareImage4 Resize(int maxWidth, int maxHeight, bool preserveAspectRatio, bool fast = false)
    {
        var info = new SKImageInfo(Width, Height, SKColorType.Bgra8888);
        unsafe
        {
            fixed (byte* ptr = Data)
            using (var pixmap = new SKPixmap(info, (IntPtr) ptr))
            using (var image = SKImage.FromPixels(pixmap))
            using (var bmp = SKBitmap.FromImage(image))
            {
                var width = maxWidth;
                var height = maxHeight;
                // Fits the image into maxWidth x maxHeight by first filling the height, then
                // fitting the width if the result is too wide. A 400x200 source in 300x300 first
                // gets width 600, then becomes 300x150.
                if (preserveAspectRatio)
                {
                    var srcRatio = (float) bmp.Width / bmp.Height;
                    width = (int) Math.Round(srcRatio * height);
                    if (width > maxWidth)
                    {
                        width = maxWidth;
                        height = (int) Math.Round(width / srcRatio);
                    }
                }

                // fast selects linear filtering with linear mipmaps; otherwise Mitchell cubic
                // resampling is used. The result keeps this image's Empty flag.
                using (var resized = bmp.Resize(new SKSizeI(width, height), fast
                           ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
                           : new SKSamplingOptions(SKCubicResampler.Mitchell))!)
                    return new SoftwareImage4(resized.Bytes!, width, height, Empty);
            }
        }
    }

    public static SoftwareImage4 DecodeFromBase64(string base64)
    {
        using (var bitmap = SKBitmap.Decode(Convert.FromBase64String(base64)))
            return new SoftwareImage4(bitmap.Bytes, bitmap.Width, bitmap.Height, false);
    }
    
    public static SoftwareImage4 ReadImage(SoftwareImagePNG image)
    {
        using (var bitmap = SKBitmap.Decode(image.Data))
            return new SoftwareImage4(bitmap.Bytes, bitmap.Width, bitmap.Height, false);
    }

    /// <summary>
    /// Takes a centred region scaled by the clamped factor. Math.Round rounds halves to even, so
    /// 101x50 at 0.5 gives 50x25 at (25, 12). A factor that rounds a side to 0 makes the other
    /// overload throw.
    /// </summary>
    public SoftwareImage4 Crop(float cropFactor)
    {
        cropFactor = Math.Clamp(cropFactor, 0f, 1f);
        var width = (int) Math.Round(Width * cropFactor);
        var height = (int) Math.Round(Height * cropFactor);
        var x = (Width - width) / 2;
        var y = (Height - height) / 2;
        return Crop(x, y, width, height);
    }

    /// <summary>
    /// Copies width * BytesPerPixel bytes per output row; the result's Empty flag is left unset.
    /// </summary>
    public SoftwareImage4 Crop(int x, int y, int width, int height)
    {
        if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > Width || y + height > Height)
            throw new ArgumentOutOfRangeException("The specified crop region is out of bounds.");

        var bytesPerPixel = BytesPerPixel;
        var croppedData = new byte[width * height * bytesPerPixel];

        var srcRowLength = Width * bytesPerPixel;
        var dstRowLength = width * bytesPerPixel;

        for (var row = 0; row < height; row++)
        {
            Array.Copy(Data, (y + row) * srcRowLength + x * bytesPerPixel, croppedData, row * dstRowLength,
                dstRowLength);
        }

        return new SoftwareImage4(croppedData, width, height);
    }
}
