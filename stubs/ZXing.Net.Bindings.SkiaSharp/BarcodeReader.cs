// Stand-in for ZXing.SkiaSharp.BarcodeReader (package not served): the code decodes raw pixel
// buffers only, which ZXing.Net's generic reader does.
namespace ZXing.SkiaSharp
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
    }
}
