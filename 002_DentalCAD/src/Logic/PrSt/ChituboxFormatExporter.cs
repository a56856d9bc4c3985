/*
 * Builds a Chitubox-style print file from the layer images gathered by the base exporter and
 * returns its bytes. ExportInternalAsync reads print parameters and the model image from
 * PrintStudioCore and picks magic, encryption and anti-aliasing values for the chosen variant. It
 * then fills the ChituboxFile sections, encodes every layer with that variant's encoder and hands
 * the finished file to ChituboxHelper.Serialize.
 */
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Graphics;
using SkiaSharp;

namespace Dental.CAD.Logic.PrSt
{
    public class ChituboxFormatExporter : FileFormats.BinaryFormatExporter
    {
        public enum FormatVariant
        {
            Cbddlp,
            Ctb
        }

        /// <summary>
        /// Fixed at construction; it decides the magic, encryption and layer encoding used for
        /// every export.
        /// </summary>
        private readonly FormatVariant _variant;

        public ChituboxFormatExporter(FormatVariant variant, Dental.Utils.Core.IO.LTSFile outputFile) : base(outputFile)
        {
            _variant = variant;
        }

        protected override async Task<byte[]> ExportInternalAsync()
        {
            var printStudioCore = PrintStudioCore.Instance;

            // The integer parameter is scaled by 0.001, so a value of 50 gives a thickness of
            // 0.05. This value sets both the layer height and the Z step between layers.
            var modelThickness = printStudioCore.GetIntParameter("ModelThickness", "0") * 0.001f;
            // The header's resolution is taken from the first layer image only.
            var imageWidth = LayerImages.FirstOrDefault().Width;
            var imageHeight = LayerImages.FirstOrDefault().Height;
            var thumbnailImage = printStudioCore.Image.Value.Resize(224, 120, false);

            uint layerCount = (uint)LayerImages.Count;

            // Each layer's Data is decoded into an SKBitmap so the encoders receive raw pixel
            // bytes through Bytes. The bitmaps are disposed after every layer has been encoded.
            var layerImages = LayerImages.Select(img =>
                SkiaSharp.SKBitmap.Decode(img.Data)
            ).ToList();

            var largePreviewImage = printStudioCore.Image.Value.Resize(400, 300, false);
            var smallPreviewImage = printStudioCore.Image.Value.Resize(200, 125, false);

            FormatVariant variant = _variant;
            uint encryptionKey, antiAlaisingLevel, magic, encryptionMode, projection;
            // Cbddlp uses anti-aliasing level 4, key 0 and encryption mode 0, while Ctb uses level
            // 1, key 100 and mode 15. The level also sets how many passes the layer loop below
            // makes.
            switch (variant)
            {
                case FormatVariant.Cbddlp:
                    magic = (uint)ChituboxFile.FileTypes.cbddlp;
                    encryptionKey = 0;
                    antiAlaisingLevel = 4;
                    encryptionMode = 0;
                    projection = 1;
                    break;
                case FormatVariant.Ctb:
                    magic = (uint)ChituboxFile.FileTypes.ctb;
                    encryptionKey = 100;
                    antiAlaisingLevel = 1;
                    encryptionMode = 15;
                    projection = 1;
                    break;
                default:
                    encryptionKey = 0;
                    antiAlaisingLevel = 0;
                    magic = 0;
                    encryptionMode = 0;
                    projection = 1;
                    break;
            }

            // The sections are get-only on ChituboxFile, so these nested initializers set
            // properties on the existing section objects instead of replacing them. ModelHeight is
            // thickness times image count; for example, 0.05 × 200 layers gives 10.
            var cbddlpFile = new ChituboxFile
            {
                Header =
                {
                    Magic = magic,
                    BedSizeX = (float)printStudioCore.YSizeMM.Value,
                    BedSizeY = (float)printStudioCore.XSizeMM.Value,
                    BedSizeZ = (float)printStudioCore.ZSizeMM.Value,
                    ModelHeight = modelThickness * layerCount,
                    LayerHeight = modelThickness,
                    NormalExposure = printStudioCore.GetFloatParameter("NormalExposure", "0"),
                    BottomExposure = printStudioCore.GetFloatParameter("BottomExposure", "0"),
                    NormalLightOffTime = printStudioCore.GetFloatParameter("NormalLightOffTime", "0"),
                    BottomLayerCount = (uint)printStudioCore.GetIntParameter("BottomLayerCount", "0"),
                    ResolutionX = (uint)imageWidth,
                    ResolutionY = (uint)imageHeight,
                    LayerTableCount = layerCount,
                    PrintTime = 0,
                    Projection = projection,
                    LevelSetCount = antiAlaisingLevel,
                    NormalPwmLevel = 0,
                    BottomPwmLevel = 0,
                    EncryptionKey = encryptionKey
                },
                PrintingConfig =
                {
                    BottomLiftHeight = printStudioCore.GetFloatParameter("BottomLiftHeight", "0"),
                    BottomLiftSpeed = printStudioCore.GetFloatParameter("BottomLiftSpeed", "0"),
                    NormalLiftHeight = printStudioCore.GetFloatParameter("NormalLiftHeight", "0"),
                    NormalLiftSpeed = printStudioCore.GetFloatParameter("NormalLiftSpeed", "0"),
                    RetractSpeed = printStudioCore.GetFloatParameter("RetractSpeed", "0"),
                    ResinVolume = 0,
                    ResinMass = 0,
                    ResinCost = 0,
                    BottomLightOffTime = printStudioCore.GetFloatParameter("BottomLightOffTime", "0"),
                    NormalLightOffTime = printStudioCore.GetFloatParameter("NormalLightOffTime", "0"),
                    BottomLayerCount = (uint)printStudioCore.GetIntParameter("BottomLayerCount", "0")
                },
                MachineConfig =
                {
                    EncryptionMode = encryptionMode,
                    AntiAliasingLevel = antiAlaisingLevel,
                    SoftwareVersion = ChituboxFile.DefaultSoftwareVersion,
                    MachineTypeString = "Unknown"
                },
                LargePreview =
                {
                    SizeX = (uint)largePreviewImage.Width,
                    SizeY = (uint)largePreviewImage.Height,
                    Data = FileFormats.ChituboxHelper.EncodePreview(largePreviewImage)
                },
                SmallPreview =
                {
                    SizeX = (uint)smallPreviewImage.Width,
                    SizeY = (uint)smallPreviewImage.Height,
                    Data = FileFormats.ChituboxHelper.EncodePreview(smallPreviewImage)
                }
            };

            // Every layer header gets the same ExposureTime, and its LightOffTime is taken from
            // the ExposureTimeBefore parameter.
            float exposureTime = printStudioCore.GetFloatParameter("ExposureTime", "0");
            float expisureTimeBeforeLayer = printStudioCore.GetFloatParameter("ExposureTimeBefore", "0");

            // Each anti-aliasing level makes one full pass over the images and appends one entry
            // per image, so the table holds level × image count entries, with Z restarting at 0 on
            // each pass. Example: 3 images at thickness 0.05 with Cbddlp level 4 give 12 entries,
            // with Z values 0, 0.05 and 0.1 repeated four times.
            for (uint level = 0; level < antiAlaisingLevel; level++)
            {
                float currentPrintHeight = 0;
                for (int i = 0; i < LayerImages.Count; i++)
                {
                    byte[] layerData;
                    switch (variant)
                    {
                        case FormatVariant.Cbddlp:
                            // The cbddlp encoder receives the current level and the total level
                            // count, so each pass encodes the same image for its own level.
                            layerData = FileFormats.PhotonWorkshopHelper.EncodeSingleLayerPws(layerImages[i].Bytes, level, antiAlaisingLevel, ChituboxFile.CbddlpMaxSequenceLength);
                            break;
                        case FormatVariant.Ctb:
                            // The ctb encoder receives the encryption key and the image's index i
                            // rather than the table position.
                            layerData = FileFormats.ChituboxHelper.EncodeCtb(layerImages[i].Bytes, encryptionKey, (uint)i);
                            break;
                        default:
                            layerData = null;
                            break;
                    }

                    // Entries are appended in pass order, which is also the order
                    // ChituboxFile.ComputeParameters lays out their data.
                    cbddlpFile.LayerTable.Add(new ChituboxFile.LayerHeaderSection()
                    {
                        ZPosition = currentPrintHeight,
                        ExposureTime = exposureTime,
                        LightOffTime = expisureTimeBeforeLayer,
                        // PaddingXXX not set
                        Data = layerData
                        // DataOffset and DataLength are computed
                    });

                    currentPrintHeight += modelThickness;
                }
            }
            // The decoded bitmaps are released only after the last pass, since every pass rereads
            // all of them.
            foreach (var bmp in layerImages)
                bmp?.Dispose();

            return FileFormats.ChituboxHelper.Serialize(cbddlpFile);
        }
    }
}
