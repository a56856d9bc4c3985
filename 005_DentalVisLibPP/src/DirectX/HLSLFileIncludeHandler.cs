using System.IO;
using SharpGen.Runtime;
using Vortice.Direct3D;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Resolves the #include files of a shader being compiled from the folder of its source file.
    /// </summary>
    public class HLSLFileIncludeHandler : CallbackBase, Include
    {
        private readonly string _directory;

        public HLSLFileIncludeHandler(string directory)
        {
            _directory = directory ?? string.Empty;
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            return File.OpenRead(Path.Combine(_directory, fileName));
        }

        public void Close(Stream stream)
        {
            stream.Dispose();
        }
    }
}
