/*
 * Converts a zip archive of numbered PNG layer images, two preview PNGs and a key:value settings
 * file into a CTBEncryptedFile written to the output path. The settings are read through
 * CtbConfig, with missing or unparsable keys becoming zero or the given defaults, and are copied
 * into the file's Settings block. The layer count comes from counting matching image entries, not
 * from the settings. The file is then sized, filled with layers and thumbnails, and saved, in that
 * order. Any exception anywhere turns into a false return with nothing reported.
 */
namespace FenneMex;

using System.IO;
using UVtools.Core.Extensions;
using UVtools.Core.FileFormats;
using UVtools.Core;
using UVtools.Core.Operations;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System.IO.Compression;
using System.Linq;
using System;
using System.Text.RegularExpressions;

public class EncryptedCtb
{

    public static bool ExportUsingConfigFile(FileSystemInfo zipArchive, FileSystemInfo output)
    {
        try
        {
            // Disposing the archive also closes the FileStream it was given, since the archive is
            // not told to leave it open.
            using (ZipArchive archive = new ZipArchive(new FileStream(zipArchive.FullName, FileMode.Open), ZipArchiveMode.Read))
            {
                Mat smallPreview = new Mat();
                Mat largePreview = new Mat();

                // Read config & preview images
                var configLink = archive.GetEntry(ZipArchiveConstants.ConfigFile)?.Open();
                // Without a config entry every setting below falls back to its default, so the
                // export still proceeds with zeros, 255 PWM and the default machine name.
                CtbConfig config = (configLink == null) ? new CtbConfig() : new CtbConfig(configLink);
                // The pattern's dot is unescaped, so an entry matches when its name contains
                // digits, then any character, then "png"; the preview names hold no digits and are
                // not counted.
                var layers = (from entry in archive.Entries
                              where Regex.Match(entry.FullName, "(\\d+)(.png)").Success
                              select entry).ToList();
                CvInvoke.Imdecode(archive.GetEntry(ZipArchiveConstants.SmallPreview)?.Open().ToArray(), ImreadModes.AnyColor, smallPreview);
                CvInvoke.Imdecode(archive.GetEntry(ZipArchiveConstants.LargePreview)?.Open().ToArray(), ImreadModes.AnyColor, largePreview);

                // Parse config parameters
                float normLayerExposure = config.GetFloatParam("normalExposureTime");
                float bottomLayerExposure = config.GetFloatParam("bottomLayerExposureTime");
                float layerHeight = config.GetFloatParam("layerHeight");
                float normLayerDropSpeed = config.GetFloatParam("normalLayerDropSpeed");
                float bottomLayerDropSpeed = config.GetFloatParam("bottomLayerDropSpeed");
                float bottomLayerDropSpeed2 = config.GetFloatParam("bottomLayerDropSpeed2");
                float normLayerLiftHeight = config.GetFloatParam("normalLayerLiftHeight");
                float normLayerLiftHeight2 = config.GetFloatParam("normalLayerLiftHeight2");
                float normLayerLiftSpeed = config.GetFloatParam("normalLayerLiftSpeed");
                float bottomLayerLiftHeight = config.GetFloatParam("bottomLayerLiftHeight");
                float bottomLayerLiftHeight2 = config.GetFloatParam("bottomLayerLiftHeight2");
                float bottomLightOffTime = config.GetFloatParam("bottomLightOffTime");
                float lightOffTime = config.GetFloatParam("lightOffTime");
                float bottomLayerLiftSpeed = config.GetFloatParam("bottomLayerLiftSpeed");

                // The layer count is taken from the matched images, e.g. 200 matching entries give
                // 200.
                uint layerCount = (uint)layers.Count;
                // Only the exact text "LCD_mirror" marks the projector as mirrored; any other
                // value or a missing key gives 0.
                uint isMirrored = config.GetStringParam("projectType") == "LCD_mirror" ? 1u : 0u;
                uint bottomLayerCount = config.GetUIntParam("bottomLayerCount");
                // PWM defaults to 255 when the key is missing or is not a valid ushort.
                ushort normLightPwm = config.GetUInt16Param("normalLightIntensityPWM", 255);
                ushort bottomLightPwm = config.GetUInt16Param("bottomLightIntensityPWM", 255);
                float normLayerDropHeight2 = config.GetFloatParam("normalLayerDropHeight2");
                float bottomLayerDropHeight2 = config.GetFloatParam("bottomLayerDropHeight2");
                float normLayerDropSpeed2 = config.GetFloatParam("normalLayerDropSpeed2");
                float normRestTimeBeforeLift = config.GetFloatParam("normalRestTimeBeforeLift");
                float bottomRestTimeBeforeLift = config.GetFloatParam("bottomRestTimeBeforeLift");
                float normRestTimeAfterLift = config.GetFloatParam("normalRestTimeAfterLift");
                float bottomRestTimeAfterLift = config.GetFloatParam("bottomRestTimeAfterLift");
                float normRestTimeAfterRetract = config.GetFloatParam("normalRestTimeAfterRetract");
                float bottomRestTimeAfterRetract = config.GetFloatParam("bottomRestTimeAfterRetract");
                // printWaitMode chooses which timing set reaches the file: 1 keeps the light-off
                // delays and zeroes the rest times, 0 does the reverse, and any other value zeroes
                // both.
                int printWaitMode = config.GetIntParam("printWaitMode");
                string machineName = config.GetStringParam("machineType", "ELEGOO SATURN 2");
                uint transitionLayerCount = config.GetUIntParam("transitionLayerCount");

                // Total height is layerHeight times the image count, e.g. 0.05 × 200 = 10. Each
                // lift height adds both stages, e.g. 5 + 3 gives BottomLiftHeight 8 while
                // BottomLiftHeight2 keeps 3. LastLayerIndex is one below the image count.
                CTBEncryptedFile file = new CTBEncryptedFile()
                {
                    Settings =
                    {
                        // Machine settings + sesssion values
                        DisplayWidth = config.GetFloatParam("machineWidth"),
                        DisplayHeight = config.GetFloatParam("machineDepth"),
                        MachineZ = config.GetFloatParam("machineHeight"),
                        TotalHeightMillimeter = layerHeight * layerCount,
                        LayerHeight = layerHeight,
                        ExposureTime = normLayerExposure,
                        BottomExposureTime = bottomLayerExposure,
                        LightOffDelay = printWaitMode == 1 ? lightOffTime : 0,
                        BottomLayerCount = bottomLayerCount,
                        ResolutionX = config.GetUIntParam("resolutionX"),
                        ResolutionY = config.GetUIntParam("resolutionY"),
                        LayerCount = layerCount,
                        PrintTime = 0,
                        ProjectorType = isMirrored,
                        BottomLiftHeight = bottomLayerLiftHeight + bottomLayerLiftHeight2,
                        BottomLiftSpeed = bottomLayerLiftSpeed,
                        LiftHeight = normLayerLiftHeight + normLayerLiftHeight2,
                        LiftSpeed = normLayerLiftSpeed,
                        RetractSpeed = normLayerDropSpeed,
                        MaterialMilliliters = 0,
                        MaterialGrams = 0,
                        MaterialCost = 0,
                        BottomLightOffDelay = printWaitMode == 1 ? bottomLightOffTime : 0,
                        LightPWM = normLightPwm,
                        BottomLightPWM = bottomLightPwm,
                        BottomLiftHeight2 = bottomLayerLiftHeight2,
                        BottomLiftSpeed2 = config.GetFloatParam("bottomLayerLiftSpeed2"),
                        LiftHeight2 = normLayerLiftHeight2,
                        LiftSpeed2 = config.GetFloatParam("normalLayerLiftSpeed2"),
                        RetractHeight2 = normLayerDropHeight2,
                        RetractSpeed2 = normLayerDropSpeed2,
                        RestTimeAfterLift = printWaitMode == 0 ? bottomRestTimeBeforeLift : 0,
                        PerLayerSettings = 0,
                        RestTimeAfterRetract = printWaitMode == 0 ? bottomRestTimeAfterRetract : 0,
                        RestTimeAfterLift2 = printWaitMode == 0 ? bottomRestTimeAfterLift : 0,
                        TransitionLayerCount = transitionLayerCount,
                        BottomRetractSpeed = bottomLayerDropSpeed,
                        BottomRetractSpeed2 = bottomLayerDropSpeed2,
                        RestTimeAfterRetract2 = printWaitMode == 0 ? normRestTimeAfterRetract : 0,
                        RestTimeAfterLift3 = printWaitMode == 0 ? normRestTimeAfterLift : 0,
                        RestTimeBeforeLift = printWaitMode == 0 ? normRestTimeBeforeLift : 0,
                        BottomRetractHeight2 = bottomLayerDropHeight2,
                        LastLayerIndex = layerCount - 1,
                        MachineName = machineName
                    }
                };
                // Init gets the same count the regex found, and it runs before any layers are
                // decoded into the file.
                file.Init((uint)layers.Count);
                // Layer images are matched by the same pattern used for counting and are taken as
                // numbered from zero.
                file.DecodeLayersFromZipRegex(archive, "(\\d+)(.png)", IndexStartNumber.Zero);
                // The large preview goes first in the thumbnail array, then the small one.
                file.SetThumbnails(new Mat[2] { largePreview, smallPreview });
                // Saving is the last step, so a failure in any earlier step skips the save.
                file.SaveAs(output.FullName);
                return true;
            }
        }
        catch (Exception) 
        {
            // Errors from opening, decoding or saving all end here; the exception is discarded and
            // the caller only sees false.
            return false;
        }
    }

}
