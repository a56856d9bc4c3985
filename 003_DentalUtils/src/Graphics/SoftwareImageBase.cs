/*
 * Shared holder for a row-major pixel array together with its size and pixel stride; a null array
 * is replaced by a zeroed one of width * height * bytesPerPixel elements.
 */
namespace Dental.Utils.Graphics;

public class SoftwareImageBase<T>
{
    public readonly int BytesPerPixel;
    public readonly T[] Data;
    public readonly int Height;
    public readonly int Width;
    public SoftwareImageBase(int bytesPerPixel, T[] data, int width, int height)
    {
        BytesPerPixel = bytesPerPixel;
        Data = data ?? new T[width * height * BytesPerPixel];
        Width = width;
        Height = height;
    }
}
