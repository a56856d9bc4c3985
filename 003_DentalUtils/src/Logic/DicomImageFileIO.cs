using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.Utils.Logic
{
    /// <summary>
    /// Reads the image of a DICOM file: its 16-bit pixel volume with the rescale and window
    /// values needed to map the raw values to grey levels.
    /// </summary>
    public class DicomImageFileIO : DICOMBaseFileIO
    {
        public short[] Volume { get; private set; } = Array.Empty<short>();
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public double RescaleIntercept { get; private set; }
        public double RescaleSlope { get; private set; } = 1;
        public double WL { get; private set; }
        public double WW { get; private set; }

        public new async Task ImportAsync(string fileName)
        {
            await base.ImportAsync(fileName);
            PixelHeight = Find(0x0028, 0x0010)[0].US;
            PixelWidth = Find(0x0028, 0x0011)[0].US;
            // Rescale and window values are optional; without them raw values are shown as they are.
            RescaleIntercept = Find(0x0028, 0x1052, false).FirstOrDefault()?.DS ?? 0;
            RescaleSlope = Find(0x0028, 0x1053, false).FirstOrDefault()?.DS ?? 1;
            WL = Find(0x0028, 0x1050, false).FirstOrDefault()?.DSs.FirstOrDefault() ?? 0;
            WW = Find(0x0028, 0x1051, false).FirstOrDefault()?.DSs.FirstOrDefault() ?? 0;
            byte[] pixels = Find(0x7FE0, 0x0010)[0].Data;
            Volume = new short[pixels.Length / 2];
            Buffer.BlockCopy(pixels, 0, Volume, 0, Volume.Length * 2);
        }
    }
}
