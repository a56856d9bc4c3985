// Stand-in for UVtools.Core.Extensions' stream extensions (package not served): only ToArray.
namespace UVtools.Core.Extensions;

using System.IO;

public static class StreamExtensions
{

    /// <summary>Reads the stream from its current position to the end and returns the bytes.</summary>
    public static byte[] ToArray(this Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

}
