/*
 * Turns the sliced layer images into a Photon S print file. Each layer is decoded, then rotated a
 * quarter turn and scaled onto a fixed 1440 by 2560 canvas. The rotated pixels are encoded per
 * layer and gathered into a PhotonSFile, together with print settings read from PrintStudioCore
 * and a 224 by 120 preview thumbnail. The file is then serialized to the returned bytes.
 */
namespace Dental.CAD.Logic.PrSt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dental.CAD.Logic.PrSt.FileFormats;
    using Dental.Utils.Graphics;
    using Dental.Utils.Core.IO;
    using SkiaSharp;

    /// <summary>
    /// PhotonSFormatExporter
    /// </summary>
    public class PhotonSFormatExporter : BinaryFormatExporter
    {
        /// <summary>
        /// PhotonSFormatExporter constructor
        /// </summary>
        /// <param name="outputFile"></param>
        public PhotonSFormatExporter(LTSFile outputFile)
            : base(outputFile)
        {
        }

        /// <summary>
        /// ExportInternalAsync
        /// </summary>
        /// <returns></returns>
        protected override async System.Threading.Tasks.Task<byte[]> ExportInternalAsync()
        {
            var pla = PrintStudioCore.Instance;

            // prepare project data
            int XResolution = LayerImages.FirstOrDefault().Width;
            // Millimetres per pixel across the plate, taken from the first undecoded image's
            // width. For example, an XSizeMM of 120 over 2560 pixels gives about 0.047. An empty
            // LayerImages makes FirstOrDefault yield null, so the Width access throws.
            var RealPixelSize = (float)pla.XSizeMM.Value / XResolution;
            // The parameter is an integer in thousandths, so 50 becomes 0.05 here. LiftHeight
            // below is scaled by 0.001 in the same way.
            var RealLayerHeight = pla.GetIntParameter("ModelThickness", "0") * 0.001f;
            var ModelExpositionTimeBefore = pla.GetFloatParameter("ModelExposureTimeBefore", "0") * 0.001f;
            var preview = pla.Image.Value.Resize(224, 120, false);
            var layerImages = LayerImages.Select(img => SKBitmap.Decode(img.Data)).ToList();
            // Source width ends up along the 2560 side and height along the 1440 side, so the
            // smaller ratio keeps the whole image inside the canvas. For example, a 1280 by 720
            // image gives min(2, 2) = 2.
            var rotateToFit = Math.Min(1440f / layerImages.FirstOrDefault().Height, 2560f / layerImages.FirstOrDefault().Width);
            foreach (var layerImage in layerImages)
            {
                SKBitmap rotatedBitmap = new SKBitmap(1440, 2560, layerImage.ColorType, layerImage.AlphaType);
                using (SKCanvas canvas = new SKCanvas(rotatedBitmap))
                {
                    // Shifting to the right edge first makes the 90-degree turn map source point
                    // (x, y) to (1440 - y·s, x·s). Without the shift, the drawing would land at
                    // negative x, off the canvas.
                    canvas.Translate(rotatedBitmap.Width, 0);
                    canvas.RotateDegrees(90);
                    canvas.Scale(rotateToFit);
                    canvas.DrawBitmap(layerImage, 0, 0);
                    // Copies the rotated result back into the decoded layer bitmap, so the
                    // encoding loop below reads the rotated pixels rather than the originals.
                    rotatedBitmap.CopyTo(layerImage);
                }
                rotatedBitmap.Dispose();
            }

            // prepare data structures
            var photon = new PhotonSFile
            {
                Header =
                {
                    PixelSize = RealPixelSize,
                    LayerHeight = RealLayerHeight,
                    NormalExposureTime = pla.GetFloatParameter("NormalExposure", "0"),
                    UvLightOffTime = pla.GetFloatParameter("NormalLightOffTime", "0"),
                    BottomLayerExposureTime = pla.GetFloatParameter("BottomExposure", "0"),
                    BottomLayersNum = (uint)pla.GetIntParameter("BottomLayerCount", "0"),
                    LiftHeight = pla.GetFloatParameter("NormalLiftHeight", "0") * 0.001f,
                    LiftSpeed = pla.GetFloatParameter("NormalLiftSpeed", "0"),
                    DropSpeed = pla.GetFloatParameter("RetractSpeed", "0"),
                    Volume = 0,
                    PreviewResolutionX = (uint)preview.Width,
                    PreviewResolutionY = (uint)preview.Height,
                },
                LayerHeader = { Layers = new List<PhotonSFile.LayerDefinitionSection>() },
                Thumbnail = PhotonWorkshopHelper.EncodeThumbnail(preview),
            };
            foreach (var layer in layerImages)
            {
                // The raw pixel bytes of the rotated bitmap are encoded, and the encoded length
                // becomes DataSize.
                var compressedData = PhotonSFileHelper.EncodeLayer(layer.Bytes);
                var layerDefinitionSection = new PhotonSFile.LayerDefinitionSection
                {
                    ResolutionX = (uint)layer.Width,
                    ResolutionY = (uint)layer.Height,
                    DataSize = (uint)compressedData.Length,
                    Data = compressedData,
                };
                photon.LayerHeader.Layers.Add(layerDefinitionSection);
            }
            // The decoded bitmaps are released only after every layer has been encoded.
            foreach (var bmp in layerImages)
                bmp?.Dispose();

            // serialize resulting structures
            var data = PhotonSFileHelper.Serialize(photon);

            return data;
        }
    }
}
