/*
 * Generic image over an unmanaged element type, one element per pixel, with a stride equal to the
 * element's marshalled size. Read returns default outside the bounds, which bilinear sampling
 * relies on at the edges.
 */
namespace Dental.Utils.Graphics;

public class TypedSoftwareImage<T> : SoftwareImageBase<T> where T : unmanaged
{
    public TypedSoftwareImage(T[] data, int width, int height) : base(SizeOfUtils.SizeOf<T>(), data, width, height) { }
    
    public SoftwareImage1 Threshold(Func<T, bool> f) => new(Data.Select(v => (byte) (f(v) ? 255 : 0)).ToArray(), Width, Height);
    public SoftwareImage1 Convert(Func<T, byte> f) => new(Data.Select(f).ToArray(), Width, Height);
    public T Read(int x, int y) => x >= 0 && y >= 0 && x < Width && y < Height ? Data[x + Width * y] : default!;
}
