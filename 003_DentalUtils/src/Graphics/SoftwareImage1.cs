/*
 * A single-byte-per-pixel image used as a mask and grayscale buffer. It can be built with
 * zero-padded margins, filled in place from four-byte images by copying one channel or expanding
 * one 4-bit nibble, or copied from another mask of the same size. It can also be turned into a
 * float distance image. Nonzero bytes count as foreground. SEDT, Threshold, Invert and Negate
 * return new images and leave Data as it is. The ConvertFrom and CopyFrom methods overwrite Data
 * and need matching dimensions.
 */
namespace Dental.Utils.Graphics;

public class SoftwareImage1 : SoftwareImageByteBase
{
    public SoftwareImage1(byte[]? data, int width, int height, bool? empty = null) 
        : base(1, data, width, height, empty) { }
    
    /// <summary>
    /// The base receives the padded size, so the array built by Margin must be (width + 2*marginX)
    /// * (height + 2*marginY) bytes long.
    /// </summary>
    public SoftwareImage1(byte[] data, int width, int height, int marginX, int marginY, bool? empty = null)
        : base(1, Margin(data, width, height, marginX, marginY), width + marginX * 2, height + marginY * 2, empty) { }
        
    /// <summary>
    /// Places each source row at column marginX of destination row yo + marginY, leaving a zero
    /// border. For example, a 2x2 input with margins of 1 becomes 4x4, with the content at rows and
    /// columns 1..2.
    /// </summary>
    private static byte[] Margin(byte[] content, int widthO, int heightO, int marginX, int marginY)
    {
        // Zero margins skip the padding loop entirely.
        if (marginX == 0 && marginY == 0) return content.ToArrayCopy();

        var width = widthO + marginX * 2;
        var height = heightO + marginY * 2;

        var data = new byte[width * height];
        Array.Clear(data, 0, data.Length);
        for (var y = 0; y < height; y++)
        {
            var yo = y - marginY;
            // Rows inside the top or bottom margin stay zero.
            if (yo < 0 || yo >= heightO) continue;

            var xoS = -Math.Min(0, marginX);
            var xS = Math.Max(0, marginX);
            var xE = Math.Min(width, widthO);
            Array.Copy(content, xoS + yo * widthO, data, xS + y * width, xE);
        }

        return data;
    }

    /// <summary>
    /// Copies byte offset 0 of each four-byte source pixel; the G, R and A variants below use
    /// offsets 1, 2 and 3.
    /// </summary>
    public void ConvertFrom4B(SoftwareImage4 img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = src[i];
        });
    }

    public void ConvertFrom4G(SoftwareImage4 img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = src[i + 1];
        });
    }

    public void ConvertFrom4R(SoftwareImage4 img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = src[i + 2];
        });
    }

    public void ConvertFrom4A(SoftwareImage4 img)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            dst[j] = src[i + 3];
        });
    }

    /// <summary>
    /// Each of the eight ConvertFrom8 variants reads one 4-bit nibble of the source pixel, taking
    /// the low and then the high nibble of bytes 0 to 3 in order. It multiplies the nibble by 255
    /// via (v &lt;&lt; 8) - v and shifts right by pow. For nibble 15 and pow 4 this gives 3825
    /// &gt;&gt; 4 = 239; for nibble 1 it gives 15. The byte cast keeps only the low eight bits when
    /// pow is small.
    /// </summary>
    public void ConvertFrom8_1(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i];
            var value = b & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_2(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i];
            var value = (b >> 4) & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_3(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 1];
            var value = b & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_4(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 1];
            var value = (b >> 4) & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_5(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 2];
            var value = b & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_6(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 2];
            var value = (b >> 4) & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_7(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 3];
            var value = b & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void ConvertFrom8_8(SoftwareImage4 img, int pow)
    {
        ConvertFromImage(img, (src, i, dst, j) =>
        {
            var b = src[i + 3];
            var value = (b >> 4) & 0xf;
            dst[j] = (byte) (((value << 8) - value) >> pow);
        });
    }

    public void CopyFrom1(SoftwareImage1 img) => Set(img);

    /// <summary>
    /// Computes, for every pixel, the Euclidean distance to the nearest nonzero pixel in two
    /// separable passes. The first builds a per-column 1-D distance g. The second builds, for each
    /// row, the lower envelope of the parabolas (x - i)^2 + g(i)^2. The square roots are returned
    /// as a float image of the same size.
    /// </summary>
    public SoftwareImageF SEDT()
    {
        var width = Width;
        var height = Height;
        // width + height exceeds any column distance, so it marks a top-row background pixel as
        // having no foreground above it.
        var max = width + height;
        
        /*
          First phase, scan along columns
          
          Input is bitmap, result is in g
        */
        var g = new float[width * height];
        var dat = new float[width * height];
        for (var x = 0; x < width; x++)
        {
            g[x] = Data[x] > 0 ? 0 : max;
            for (var y = 1; y < height; y++)
            {
                var pos = x + width * y;
                // The downward pass gives the distance to the nearest foreground pixel above; a
                // column 1,0,0 gives 0,1,2.
                g[pos] = Data[pos] > 0 ? 0 : 1 + g[pos - width];
            }

            // The upward pass keeps the smaller of that value and one more than the pixel below,
            // so g ends up holding the distance to the nearest foreground pixel in the column.
            for (var y = height - 2; y > -1; y--)
            {
                var pos = x + width * y;
                if (g[pos + width] < g[pos]) 
                    g[pos] = 1 + g[pos + width];
            }
        }
        
        /*
          Second phase, scan along rows
          
          Input is g, result is in dat
        */
        var sl1 = new int[width];
        // sl1 holds the column whose parabola owns each envelope segment, and sl2 holds the x
        // where that segment starts; l indexes the last segment.
        var sl2 = new int[width];
        for (var y = 0; y < height; y++)
        {
            // Scan
            var l = 0;

            sl1[0] = 0;
            sl2[0] = 0;
            var i = 1;
            
            while (i < width)
            {
                // Remove all obscured things
                while (l >= 0 && Ded(sl2[l], sl1[l], y) > Ded(sl2[l], i, y))
                    l--;

                if (l < 0)
                {
                    l = 0;
                    sl1[0] = i;
                }
                else
                {
                    // Dee is the crossing point of the parabolas of columns sl1[l] and i,
                    // truncated to int. Column i's segment begins one past it, and a start at or
                    // beyond width is not pushed because it would lie outside the row.
                    var w = 1 + Dee(sl1[l], i, y);
                    if (w < width)
                    {
                        l++;
                        sl1[l] = i;
                        sl2[l] = w;
                    }
                }

                i++;
            }
            
            // Fill
            for (var x = width - 1; x > -1; x--)
            {
                dat[x + width * y] = Ded(x, sl1[l], y);
                if (x == sl2[l]) l--;
            }
        }

        // dat holds squared distances up to here; a nearest foreground pixel 3 across and 4 down
        // gives 25, and hence 5.
        return new SoftwareImageF(dat.Select(dist => (float) Math.Sqrt(dist)).ToArray(), width, height);

        float Dec(int i, int y) => g[i + width * y];

        float Ded(int x, int i, int y)
        {
            var v1 = x - i;
            var v2 = Dec(i, y);
            return v1 * v1 + v2 * v2;
        }

        int Dee(int i, int u, int y) => (int) ((u * u - i * i + Dec(u, y) * Dec(u, y) - Dec(i, y) * Dec(i, y)) / (2 * (u - i)));
    }
    
    /// <summary>
    /// Threshold writes 255 where the predicate holds and 0 elsewhere. Negate uses it to mark
    /// exactly the zero pixels, unlike Invert, which maps each byte v to 255 - v.
    /// </summary>
    public SoftwareImage1 Threshold(Func<byte, bool> f) => new(Data.Select(v => (byte) (f(v) ? 255 : 0)).ToArray(), Width, Height);
    public SoftwareImage1 Invert() => new(Data.Select(v => (byte) (255 - v)).ToArray(), Width, Height);
    public SoftwareImage1 Negate() => Threshold(v => v == 0);

    /// <summary>
    /// Reads the row-major byte at x + Width*y with no per-axis check, so an x past the row end
    /// reads into the next row.
    /// </summary>
    public byte Sample(int x, int y) => Data[x + Width * y];
}
