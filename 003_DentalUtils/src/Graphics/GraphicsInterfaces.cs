/*
 * Graphics contracts: a 3D app that can be asked to redraw and can hand out a disposable region
 * during which rendering is suspended, and an image codec that matches file paths and encodes or
 * writes four-channel images in BGRA or RGBA channel order.
 */
using Dental.Utils.Core.IO;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Graphics
{
    public interface ID3DApp
    {
        void RequestUpdate();
        /// <summary>
        /// The region comes back as an IDisposable, so a caller can scope it with a using block.
        /// </summary>
        IDisposable GetSuspendedRenderingRegion();
    }

    public interface IImageCodec
    {
        bool Matches(string path);

        /// <summary>
        /// Each encode and write method takes an optional fast flag that defaults to false; writes
        /// go to a folder plus a name without extension, to a file, or to a path.
        /// </summary>
        SoftwareImagePNG EncodeBGRAImage(SoftwareImage4 img, bool fast = false);
        SoftwareImagePNG EncodeRGBAImage(SoftwareImage4 img, bool fast = false);

        Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFolder folder, string nameWithoutExtension, bool fast = false);
        Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFile file, bool fast = false);
        Task WriteBGRAImageAsync(SoftwareImage4 img, string path, bool fast = false);

        Task WriteRGBAImageAsync(SoftwareImage4 img, LTSFolder folder, string nameWithoutExtension, bool fast = false);
        Task WriteRGBAImageAsync(SoftwareImage4 img, LTSFile file, bool fast = false);
        Task WriteRGBAImageAsync(SoftwareImage4 img, string path, bool fast = false);
    }
}
