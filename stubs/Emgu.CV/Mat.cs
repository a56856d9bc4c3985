// Stand-in for Emgu.CV's Mat (package not served): an image buffer that CvInvoke.Imdecode fills.
// The pixels are held in a SkiaSharp bitmap.
namespace Emgu.CV;

using SkiaSharp;

public class Mat
{

    /// <summary>The decoded image; null while the Mat is empty.</summary>
    internal SKBitmap Bitmap { get; set; }

}
