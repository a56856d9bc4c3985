using System.Collections.Generic;
using Dental.Utils.Graphics;

namespace Dental.VisLibPP.Renderers;

public partial class UniversalMesh
{
    /// <summary>
    /// Fills the inside of the outlines drawn in the image with value: every pixel that cannot be
    /// reached from the image border without crossing a pixel of that value is set to it.
    /// </summary>
    private static void FillInterior(SoftwareImage1 image, byte value)
    {
        int w = image.Width, h = image.Height;
        var data = image.Data;
        var outside = new bool[w * h];
        var queue = new Queue<int>();

        void Visit(int i)
        {
            if (outside[i] || data[i] == value)
                return;
            outside[i] = true;
            queue.Enqueue(i);
        }

        for (int x = 0; x < w; x++)
        {
            Visit(x);
            Visit((h - 1) * w + x);
        }
        for (int y = 0; y < h; y++)
        {
            Visit(y * w);
            Visit(y * w + w - 1);
        }

        // 4-connected flood fill of the outside.
        while (queue.Count > 0)
        {
            int i = queue.Dequeue();
            int x = i % w, y = i / w;
            if (x > 0) Visit(i - 1);
            if (x < w - 1) Visit(i + 1);
            if (y > 0) Visit(i - w);
            if (y < h - 1) Visit(i + w);
        }

        for (int i = 0; i < data.Length && i < outside.Length; i++)
        {
            if (!outside[i])
                data[i] = value;
        }
    }
}
