/*
 * A float image with one value per pixel, such as the distance image SEDT returns. It samples
 * bilinearly, scales in place and marks local maxima as a mask. It can also assign each pixel to a
 * marked seed by flowing outward from the seeds toward strictly lower values. LocalMaxima writes
 * seeds in the form MapDown reads, and Map looks up the index map that MapDown returns to turn a
 * pixel coordinate into its seed's coordinate.
 */
namespace Dental.Utils.Graphics;

public partial class SoftwareImageF : TypedSoftwareImage<float>
{
    public SoftwareImageF(float[] data, int width, int height) : base(data, width, height) { }
    
    /// <summary>
    /// Bilinear interpolation over the four surrounding pixels; Read returns 0 outside the image,
    /// so edges blend toward 0. At (1.25, 0.5) the weights are 0.375 for (1,0) and (1,1), and 0.125
    /// for (2,0) and (2,1).
    /// </summary>
    public float Sample(float x, float y)
    {
        var xi = (int) Math.Floor(x);
        var yi = (int) Math.Floor(y);
        x -= xi;
        y -= yi;

        var v00 = Read(xi, yi);
        var v01 = Read(xi, yi + 1);
        var v10 = Read(xi + 1, yi);

        return Read(xi + 1, yi + 1) * x * y + v01 * (1 - x) * y + v10 * x * (1 - y) + v00 * (1 - x) * (1 - y);
    }

    public void Scale(float factor)
    {
        unsafe
        {
            fixed (float* ptr = Data)
            {
                for (var i = 0; i < Data.Length; i++)
                {
                    var p = ptr + i;
                    *p *= factor;
                }
            }
        }
    }

    /// <summary>
    /// A pixel gets ccID when it is nonzero and none of its four neighbours is larger, so every
    /// pixel of a flat plateau is marked. Zero-valued pixels and all others get 0.
    /// </summary>
    public SoftwareImage1 LocalMaxima(byte ccID)
    {
        var width = Width;
        var height = Height;
        var dst = new SoftwareImage1(null, width, height, false);

        unsafe
        {
            fixed (float* pS = Data)
            fixed (byte* pD = dst.Data)
            {
                var i = 0;
                for (var j = 0; j < height; j++)
                for (var k = 0; k < width; k++)
                {
                    var v = pS[i];
                    var dd = v == 0 ? (byte) 0 : ccID;
                    if (k > 0 && v < pS[i - 1]) dd = 0;
                    if (j > 0 && v < pS[i - width]) dd = 0;
                    if (k + 1 < width && v < pS[i + 1]) dd = 0;
                    if (j + 1 < height && v < pS[i + width]) dd = 0;
                    pD[i] = dd; 
                    i++;
                }
            }
        }
        
        return dst;
    }
    
    /// <summary>
    /// Seeds are the pixels of from equal to ccID, and each maps to its own index. A breadth-first
    /// flood then gives every unassigned 4-neighbour with a strictly smaller value the label of the
    /// pixel it was reached from. from must match this image's size.
    /// </summary>
    public int[] MapDown(SoftwareImage1 from, byte ccID)
    {
        var width = Width;
        var height = Height;
        var data = new int[width * height];

        unsafe
        {
            // data is pinned as pMap, so writes through either name update the same map.
            fixed (float* pSrc = Data)
            fixed (int* pMap = data)
            {
                var queue = new Queue<int>();
                
                var i = 0;
                for (var j = 0; j < height; j++)
                for (var k = 0; k < width; k++)
                {
                    data[i] = -1;
                    if (from.Data[i] == ccID)
                    {
                        data[i] = i;
                        // Coordinates are packed as row << 16 plus column, so width and height
                        // must stay below 65536.
                        queue.Enqueue((j << 16) + k);
                    }
                    i++;
                }
                
                while (queue.TryDequeue(out var ij))
                {
                    var j = (ij >> 16) & 0xFFFF;
                    var k = ij & 0xFFFF;
                    var kj = k + width * j;
                    var srcV = pSrc[kj];
                    
                    if (k > 0 && srcV > pSrc[kj - 1] && -1 == pMap[kj - 1])
                    {
                        pMap[kj - 1] = pMap[kj];
                        queue.Enqueue((j << 16) + k - 1);
                    }
                    if (j > 0 && srcV > pSrc[kj - width] && -1 == pMap[kj - width])
                    {
                        pMap[kj - width] = pMap[kj];
                        queue.Enqueue(((j - 1) << 16) + k);
                    }
                    if (k + 1 < width && srcV > pSrc[kj + 1] && -1 == pMap[kj + 1])
                    {
                        pMap[kj + 1] = pMap[kj];
                        queue.Enqueue((j << 16) + k + 1);
                    }
                    if (j + 1 < height && srcV > pSrc[kj + width] && -1 == pMap[kj + width])
                    {
                        pMap[kj + width] = pMap[kj];
                        queue.Enqueue(((j + 1) << 16) + k);
                    }
                }

                // Follows label chains to a pixel that maps to itself. Pixels the flood never
                // reached still hold -1 and resolve to their own index, just like seeds.
                for (var k = 0; k < width * height; k++)
                {
                    var v2 = k;
                    while (v2 != pMap[v2])
                    {
                        if (-1 == pMap[v2]) break;
                        v2 = pMap[v2];
                    }
                    data[k] = v2;
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Returns the seed coordinates for (x, y) from a MapDown map. It returns (x, y) itself when
    /// the pixel is out of bounds, is its own label, or holds -1. With Width 10 and map[23] = 5,
    /// (3, 2) gives (5, 0).
    /// </summary>
    public Tuple<int, int> Map(int[] map, int x, int y) 
    {
        (int X, int Y)? Find(int cx, int cy)
        {
            if (cx < 0 || cy < 0 || cx >= Width || cy >= Height) return null;
            var i1 = cx + Width * cy;
            if (i1 == map[i1]) return null;
            i1 = map[i1];
            if (-1 == i1) return null; 
            return new ValueTuple<int, int>(i1 % Width - x, i1 / Width - y);
        }

        var c = Find(x, y);
        return c.HasValue ? new Tuple<int, int>(c.Value.X + x, c.Value.Y + y) : new Tuple<int, int>(x, y);
    }
}
