/*
 * Converts the same kind of zip archive, with numbered PNG layers, two previews and a key:value
 * settings file, into an AnycubicFile saved at the output path. Unlike the CTB exporter, it reads
 * its settings from the work-type entry. It fills a header block and an extra block with lift and
 * retract values taken straight from the keys, and it stores layers as 24-bit PNG. Failures
 * anywhere return false.
 */
namespace FenneMex;

using Emgu.CV;
using Emgu.CV.CvEnum;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using UVtools.Core.Extensions;
using UVtools.Core.FileFormats;
using UVtools.Core;
using UVtools.Core.Operations;

public class PhotonUltra
{

    public static bool ExportUsingConfigFile(FileSystemInfo zipArchive, FileSystemInfo output)
    {
        try
        {
            // The file stream closes together with the archive that wraps it.
            using (ZipArchive archive = new ZipArchive(new FileStream(zipArchive.FullName, FileMode.Open), ZipArchiveMode.Read))
            {
                Mat smallPreview = new Mat();
                Mat largePreview = new Mat();

                var configLink = archive.GetEntry(ZipArchiveConstants.WorkTypeFile)?.Open();
                // A missing work-type entry yields an empty config, so every value below becomes
                // zero.
                CtbConfig config = (configLink == null) ? new CtbConfig() : new CtbConfig(configLink);

                // Counts layer entries by name pattern: digits, then any character, then "png".
                var layers = (from entry in archive.Entries
                              where Regex.Match(entry.FullName, "(\\d+)(.png)").Success
                              select entry).ToList();
                CvInvoke.Imdecode(archive.GetEntry(ZipArchiveConstants.SmallPreview)?.Open().ToArray(), ImreadModes.AnyColor, smallPreview);
                CvInvoke.Imdecode(archive.GetEntry(ZipArchiveConstants.LargePreview)?.Open().ToArray(), ImreadModes.AnyColor, largePreview);

                // Layer height is the ModelThickness value divided by 1000, e.g. 50 gives 0.05.
                // First-stage lift height, lift speed and retract speed read the same keys in both
                // blocks.
                AnycubicFile file = new AnycubicFile()
                {
                    HeaderSettings =
                    {
                        LayerHeight = config.GetFloatParam("ModelThickness") / 1000.0f,
                        ExposureTime = config.GetFloatParam("normalExposureTime"),
                        WaitTimeBeforeCure = 0,
                        BottomExposureTime = config.GetFloatParam("bottomLayerExposureTime"),
                        BottomLayersCount = config.GetUIntParam("bottomLayerCount"),
                        LiftHeight = config.GetFloatParam("normalLayerLiftHeight"),
                        LiftSpeed = config.GetFloatParam("normalLayerLiftSpeed"),
                        RetractSpeed = config.GetFloatParam("normalLayerDropSpeed"),
                        VolumeMl = 0,
                        AntiAliasing = config.GetUIntParam("bAntiAliasing"),
                        ResolutionX = config.GetUIntParam("YResolutionPX"),
                        ResolutionY = config.GetUIntParam("XResolutionPX"),
                        WeightG = 0,
                        Price = 0,
                        PerLayerOverride = false,
                        PrintTime = 0,
                        TransitionLayerCount = config.GetUIntParam("transitionLayerCount"),
                        TransitionLayerType = config.GetUIntParam("transitionLayerType")
                    },
                    ExtraSettings =
                    {
                        BottomLiftHeight1 = config.GetFloatParam("bottomLayerLiftHeight"),
                        BottomLiftSpeed1 = config.GetFloatParam("bottomLayerLiftSpeed"),
                        BottomRetractSpeed1 = config.GetFloatParam("bottomLayerDropSpeed"),
                        BottomLiftHeight2 = config.GetFloatParam("bottomLayerLiftHeight2"),
                        BottomLiftSpeed2 = config.GetFloatParam("bottomLayerLiftSpeed2"),
                        BottomRetractSpeed2 = config.GetFloatParam("bottomLayerDropSpeed2"),
                        LiftHeight1 = config.GetFloatParam("normalLayerLiftHeight"),
                        LiftSpeed1 = config.GetFloatParam("normalLayerLiftSpeed"),
                        RetractSpeed1 = config.GetFloatParam("normalLayerDropSpeed"),
                        LiftHeight2 = config.GetFloatParam("normalLayerLiftHeight2"),
                        LiftSpeed2 = config.GetFloatParam("normalLayerLiftSpeed2"),
                        RetractSpeed2 = config.GetFloatParam("normalLayerDropSpeed2")
                    }
                };

                // The file is sized to the matched image count before the image format is set and
                // the layers are decoded.
                file.Init((uint)layers.Count, false);
                // Layers are stored as 24-bit PNG for this format.
                file.LayerImageFormat = FileFormat.ImageFormat.Png24;
                file.DecodeLayersFromZipRegex(archive, "(\\d+)(.png)", IndexStartNumber.Zero);
                // Thumbnails follow the same large-then-small order as the CTB exporter.
                file.SetThumbnails(new[] { largePreview, smallPreview});
                file.SaveAs(output.FullName);
                return true;
            }
        }
        catch(Exception)
        {
            // Any exception is swallowed and reported to the caller only as false.
            return false;
        }
    }

}
