/*
 * Codec entry for the given extension and id; its Encode produces no PNG, and it reports
 * UseBuiltin as true.
 */
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Dental.Utils.Graphics;

class TIFFCodec : ImageCodecImpl
{
    public TIFFCodec(string extension, Guid codecID) : base(extension, null, codecID) { }

    protected override SoftwareImagePNG Encode(SoftwareImage4 src, SKImageInfo info, bool fast)
    {
        return null;
    }

    protected override bool UseBuiltin => true;
}
