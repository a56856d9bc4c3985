/*
 * Byte images share in-place operations here: combining with a same-format image by max, min or
 * copy, per-pixel conversion driven by a callback, and value rewrites such as binarizing,
 * isolating one level, remapping and scaling. Empty is a three-state hint: true, false, or null
 * for unknown. Max and Min can only clear it, Set and the conversions set it from their source,
 * and the rewrites leave it alone. The pointer loops walk Data as a flat run of height * width *
 * BytesPerPixel bytes.
 */
namespace Dental.Utils.Graphics;

public class SoftwareImageByteBase : SoftwareImageBase<byte>
{
    public bool? Empty { get; private set; }

    public SoftwareImageByteBase(int bytesPerPixel, byte[] data, int width, int height, bool? empty = null)
        : base(bytesPerPixel, data, width, height) 
    {
        Empty = empty;
    }

    /// <summary>
    /// Keeps the larger byte per channel. Both images must share width, height and bytes per pixel,
    /// or ArgumentOutOfRangeException is thrown before anything changes.
    /// </summary>
    public void Max(SoftwareImageByteBase src)
    {
        ComplainIfDifferentFormat(src, true);
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            fixed (byte* pS = src.Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    pD[iIndex] = (pS[iIndex] > pD[iIndex]) ? pS[iIndex] : pD[iIndex];
                    iIndex++;
                }
            }
        }

        // Only a source known to be non-empty marks this image non-empty; an unknown or empty
        // source leaves the flag as it was.
        if (!(src.Empty ?? true)) Empty = false;
    }
    
    public void Min(SoftwareImageByteBase src)
    {
        ComplainIfDifferentFormat(src, true);
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            fixed (byte* pS = src.Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    pD[iIndex] = (pS[iIndex] < pD[iIndex]) ? pS[iIndex] : pD[iIndex];
                    iIndex++;
                }
            }
        }
        if (!(src.Empty ?? true)) Empty = false;
    }

    /// <summary>
    /// Overwrites Data with the source bytes and adopts the source's Empty flag.
    /// </summary>
    public void Set(SoftwareImageByteBase src)
    {
        ComplainIfDifferentFormat(src, true);
        src.Data.CopyTo(Data, 0);
        Empty = src.Empty;
    }
    
    /// <summary>
    /// Passing checkBPP as false allows conversions between images with different strides but the
    /// same pixel dimensions.
    /// </summary>
    private void ComplainIfDifferentFormat(SoftwareImageByteBase img, bool checkBPP)
    {
        if (img.Width != Width || img.Height != Height || (checkBPP && img.BytesPerPixel != BytesPerPixel))
            throw new ArgumentOutOfRangeException(nameof(img));
    }

    private void ComplainIfDifferentFormat<T>(TypedSoftwareImage<T> img) where T : unmanaged
    {
        if (img.Width != Width || img.Height != Height)
            throw new ArgumentOutOfRangeException(nameof(img));
    }

    /// <summary>
    /// Calls func once per pixel with the source and destination arrays and that pixel's byte
    /// offset in each; for a 1-byte source into a 4-byte target, the offsets advance by 1 and 4.
    /// Only dimensions are checked, so func must stay within its own pixel's bytes.
    /// </summary>
    protected void ConvertFromImage(SoftwareImageByteBase src, Action<byte[], int, byte[], int> func)
    {
        ComplainIfDifferentFormat(src, false);
        
        var width = Width;
        var height = Height;
        var thisBPP = BytesPerPixel;
        var srcBPP = src.BytesPerPixel;
        
        int iD = 0, iS = 0;
        for (var j = 0; j < height; j++)
        {
            for (var i = 0; i < width; i++)
            {
                func(src.Data, iS, Data, iD);
                iD += thisBPP;
                iS += srcBPP;
            }
        }
        // The converted pixels are as empty as the source, so its flag is copied.
        Empty = src.Empty;
    }
    
    /// <summary>
    /// Walks the int array one element per pixel. Only four-byte targets are accepted, and the
    /// result is always marked non-empty.
    /// </summary>
    protected void ConvertFromInt(int[] src, Action<int[], int, byte[], int> func)
    {
        var width = Width;
        var height = Height;
        var thisBPP = BytesPerPixel;
        if (thisBPP != 4) throw new ArgumentOutOfRangeException(nameof(src));
        
        int iD = 0, iS = 0;
        for (var j = 0; j < height; j++)
        {
            for (var i = 0; i < width; i++)
            {
                func(src, iS, Data, iD);
                iD += thisBPP;
                iS++;
            }
        }
        Empty = false;
    }

    protected void ConvertFromImage(SoftwareImageF src, Action<float[], int, byte[], int> func)
    {
        ComplainIfDifferentFormat(src);
        
        var width = Width;
        var height = Height;
        var thisBPP = BytesPerPixel;
        
        int iD = 0, iS = 0;
        for (var j = 0; j < height; j++)
        {
            for (var i = 0; i < width; i++)
            {
                func(src.Data, iS, Data, iD);
                iD += thisBPP;
                iS++;
            }
        }
        // The emptiness of a float source is not tracked, so the flag becomes unknown.
        Empty = null;
    }

    public void Binarize()
    {
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    // Any nonzero byte becomes 255, including the alpha bytes of a four-byte
                    // image.
                    pD[iIndex] = (pD[iIndex] > (byte) 0) ? (byte) 255 : (byte) 0;
                    iIndex++;
                }
            }
        }
    }
    
    public void Lock(byte level)
    {
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    // Per byte, exactly the given level becomes 255 and every other value becomes
                    // 0.
                    pD[iIndex] = (pD[iIndex] == level) ? (byte) 255 : (byte) 0;
                    iIndex++;
                }
            }
        }
    }

    public void Remap(byte from, byte to)
    {
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    pD[iIndex] = pD[iIndex] == from ? to : pD[iIndex];
                    iIndex++;
                }
            }
        }
    }

    public void Multiply(byte factor)
    {
        var width = Width;
        var height = Height;
        var bpp = BytesPerPixel;
        unsafe
        {
            fixed (byte* pD = Data)
            {
                var iIndex = 0;
                for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                for (var k = 0; k < bpp; k++)
                {
                    // Scales each byte by factor / 255 and truncates, so factor 128 on 200 gives
                    // 100. Factor 255 leaves values unchanged, and 0 clears them.
                    pD[iIndex] = (byte)((factor * pD[iIndex]) / 255f);
                    iIndex++;
                }
            }
        }
    }
}
