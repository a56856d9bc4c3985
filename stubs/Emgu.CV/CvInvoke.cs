// Stand-in for Emgu.CV's CvInvoke (package not served): only Imdecode, handed on to SkiaSharp.
namespace Emgu.CV;

using System;
using System.IO;
using Emgu.CV.CvEnum;
using SkiaSharp;

public static class CvInvoke
{

    /// <summary>
    /// Decodes an encoded image (PNG, JPEG, ...) into <paramref name="dst"/>, keeping the colour type
    /// stored in the data. Null data throws ArgumentNullException; data that is no image throws
    /// InvalidDataException.
    /// </summary>
    public static void Imdecode(byte[] buf, ImreadModes mode, Mat dst)
    {
        ArgumentNullException.ThrowIfNull(buf);
        dst.Bitmap = SKBitmap.Decode(buf) ?? throw new InvalidDataException("The data is not a decodable image.");
    }

}
