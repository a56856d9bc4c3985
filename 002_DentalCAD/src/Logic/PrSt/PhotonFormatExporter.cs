/*
 * Builds a Photon Workshop print file from the base class's layer images and the print studio's
 * parameters, and returns it serialized. The resolution comes from the first layer image and the
 * preview from the studio image. Each layer is decoded with SkiaSharp and encoded for the chosen
 * variant. The header and one parameter entry per layer are filled from the same settings.
 */
using SkiaSharp;
using Dental.Utils.Core.IO;
using Dental.CAD.Logic.PrSt.FileFormats;

namespace Dental.CAD.Logic.PrSt
{
    public class PhotonFormatExporter : BinaryFormatExporter
    {
        public enum FormatVariant
        {
            Pws,
            Pw0
        }

        private readonly FormatVariant _variant;

        public PhotonFormatExporter(FormatVariant variant, LTSFile outputFile)
            : base(outputFile)
        {
            _variant = variant;
        }

        protected override async Task<byte[]> ExportInternalAsync()
        {
            var psCore = PrintStudioCore.Instance;

            // The thickness parameter is an integer scaled by 0.001, so 50 gives 0.05.
            float layerHeight = psCore.GetIntParameter("ModelThickness", "0") * 0.001f;
            // The first layer image sets the resolution; an empty LayerImages list makes this
            // null, and the Width read throws.
            var refThumbnail = LayerImages.FirstOrDefault();
            int resX = refThumbnail.Width;
            int resY = refThumbnail.Height;
            // Pixel size is 1000 × XSizeMM / resX, so 120 over 2560 pixels gives 46.875.
            float pixelSize = 1000f * (float)psCore.XSizeMM.Value / resX;
            // The preview is resized to 224×120 before encoding.
            var thumbnail = psCore.Image.Value.Resize(224, 120, false, false);
            var layers = LayerImages.Select(img => SKBitmap.Decode(img.Data)).ToList();

            var pws = new PhotonWorkshopFile();
            pws.Header.PixelSize = pixelSize;                                  //1000mm / xRes
            pws.Header.LayerHeight = layerHeight;
            pws.Header.NormalExposureTime = psCore.GetFloatParameter("NormalExposure", "0");
            pws.Header.UvLightOffTime = psCore.GetFloatParameter("NormalLightOffTime", "0");
            pws.Header.BottomLayerExposureTime = psCore.GetFloatParameter("BottomExposure", "0");
            pws.Header.BottomLayersNum = (uint)psCore.GetIntParameter("BottomLayerCount", "0");
            // Lift height is converted with the same 0.001 factor here and in the per-layer values
            // below.
            pws.Header.LiftHeight = psCore.GetFloatParameter("NormalLiftHeight", "0") * 0.001f;
            pws.Header.LiftSpeed = psCore.GetFloatParameter("NormalLiftSpeed", "0");
            pws.Header.DropSpeed = psCore.GetFloatParameter("RetractSpeed", "0");
            pws.Header.Volume = 0;
            pws.Header.AntiAliasingGrade = 4;
            pws.Header.ResolutionX = (uint)resX;
            pws.Header.ResolutionY = (uint)resY;
            pws.Header.Weight = 0;
            pws.Header.Price = 0;
            pws.Header.ResinType = 0;
            pws.Header.UseIndividualLayerParameters = 1;

            pws.Preview.ResolutionX = (uint)thumbnail.Width;
            pws.Preview.DpiResolution = 168;
            pws.Preview.ResolutionY = (uint)thumbnail.Height;
            pws.Preview.Data = PhotonWorkshopHelper.EncodeThumbnail(thumbnail);

            var pwsLayer = pws.LayerImage;

            // Pws layers are encoded with the header's anti-aliasing grade of 4, while Pw0 uses
            // single-layer encoding without it. Any other variant throws.
            pwsLayer.Data = _variant switch
            {
                FormatVariant.Pws => layers.Select(img => PhotonWorkshopHelper.EncodeLayer(img.Bytes, pws.Header.AntiAliasingGrade)).ToList(),
                FormatVariant.Pw0 => layers.Select(img => PhotonWorkshopHelper.EncodeSingleLayerPw0(img.Bytes)).ToList(),
                _ => throw new ArgumentOutOfRangeException()
            };
            // The decoded bitmaps are needed only for encoding and are disposed right after it.
            foreach (var bmp in layers)
                bmp?.Dispose();

            var pw = pws;
            pwsLayer = null;//Free some memory
            pws = null;

            // The per-layer exposure is read from ExposureTime, a different key from the header's
            // NormalExposure. Lift height and speed use the same keys and scaling as the header.
            float exposureNormal = psCore.GetFloatParameter("ExposureTime", "0");
            float liftHeightNormal = psCore.GetFloatParameter("NormalLiftHeight", "0") * 0.001f;
            float liftSpeedNormal = psCore.GetFloatParameter("NormalLiftSpeed", "0");

            // One parameter entry is added per layer image, so the definition count matches the
            // encoded layers.
            for (int i = 0; i < LayerImages.Count; ++i)
            {
                pw.LayerDefinition.Layers.Add(new PhotonWorkshopFile.LayerParameters
                {
                    LiftHeight = liftHeightNormal,
                    LiftSpeed = liftSpeedNormal,
                    ExposureTime = exposureNormal,
                    LayerHeight = layerHeight
                });
            }
            return PhotonWorkshopHelper.Serialize(pw);
        }
    }
}
