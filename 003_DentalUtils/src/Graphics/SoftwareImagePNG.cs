/*
 * Holds an encoded PNG file rather than pixels: Data is the file bytes, and Width and Height come
 * from decoding only the header. Reading loads the file through DataStorage. Compression decodes
 * the file to a four-byte image, shrinks it by the ratio of the byte limit to the file size, and
 * re-encodes it.
 */
using Dental.Utils.Core.IO;
using SkiaSharp;

namespace Dental.Utils.Graphics;

public class SoftwareImagePNG : SoftwareImageByteBase
{
    public SoftwareImagePNG(byte[] data, int width, int height, bool? empty = null) 
        : base(4, data, width, height, empty) { }

    public string EncodeAsBase64() => Convert.ToBase64String(Data);
    
    public static async Task<SoftwareImagePNG?> ReadImageAsync(LTSFile f)
    {
        var raw = await DataStorage.ReadBinaryFileAsync(f, false, true);
        // A missing or empty file gives null instead of an image.
        if (raw is null || raw.Length == 0) return null;

        var info = SKBitmap.DecodeBounds(raw);
        return new SoftwareImagePNG(raw, info.Width, info.Height, false);
    }
    
    public static async Task<SoftwareImagePNG?> ReadAndCompressImageAsync(LTSFile f, int sizeLimit = 100000, bool fast = false)
    {
        var img = await ReadImageAsync(f);
        return img?.Compress(sizeLimit, fast);
    }
    
    private SoftwareImagePNG Compress(int sizeLimit, bool fast)
    {
        var sizeCurrent = Data.Length;
        // Files under the limit are not recompressed and yield null, so ReadAndCompressImageAsync
        // returns null for both unreadable and small files.
        if (sizeCurrent < sizeLimit) return null!;

        // The byte ratio is applied to each side, so a 400000-byte 2000x1000 file at limit 100000
        // becomes 500x250.
        var ratio = (float)sizeLimit / sizeCurrent;
        var newWidth = (int)Math.Round(Width * ratio);
        var newHeight =  (int)Math.Round(Height * ratio);

        return FromImage(SoftwareImage4.ReadImage(this).Resize(newWidth, newHeight, false, fast));
    }
    
    public static async Task CompressAsync(LTSFile f, int sizeLimit = 100000, bool fast = false)
    {
        var raw = await DataStorage.ReadBinaryFileAsync(f, false, true);
        if (raw is null || raw.Length == 0) return;

        var sizeCurrent = raw.Length;
        // Small files are left untouched in storage; larger ones are overwritten with the
        // re-encoded PNG.
        if (sizeCurrent < sizeLimit) return;
        
        var info = SKBitmap.DecodeBounds(raw);
        var img = new SoftwareImagePNG(raw, info.Width, info.Height, false);

        var ratio = (float)sizeLimit / sizeCurrent;
        var newWidth = (int)Math.Round(img.Width * ratio);
        var newHeight =  (int)Math.Round(img.Height * ratio);

        img = FromImage(SoftwareImage4.ReadImage(img).Resize(newWidth, newHeight, false, fast));
        await DataStorage.WriteFileAsync(f, img.Data); 
    }

    public static SoftwareImagePNG FromImage(SoftwareImage4 image, bool fast = false)
    {
        // fast uses no PNG filters and compression level 4; otherwise all filters and level 9 are
        // used.
        var opts = new SKPngEncoderOptions(fast ? SKPngEncoderFilterFlags.NoFilters : SKPngEncoderFilterFlags.AllFilters, fast ? 4 : 9);
        var info = new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888);
        unsafe
        {
            fixed (byte* ptr = image.Data)
            using (var data = new SKPixmap(info, (IntPtr) ptr))
            using (var encoded = data.Encode(opts))
                return new SoftwareImagePNG(encoded.ToArray(), image.Width, image.Height, image.Empty);
        }
    }
}
