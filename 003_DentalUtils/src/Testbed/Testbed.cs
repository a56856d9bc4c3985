/*
 * Diagnostic routines that each exercise one library area and report through the RunningLog
 * singleton or through files under fixed local folders. The areas are common-prefix suffixing,
 * merging XAML icons, value converters, path handling, a task dispatcher, file and folder
 * creation, existence queries, name patching, image encoding round trips and DICOM windowing. The
 * routines share no state except RunningLog, and ReadImageAsync, which the image and round-trip
 * code uses for decoding. Order matters only inside each routine: files are written before they
 * are read back, and the merged icon file is written before any source is deleted.
 */
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Logic;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;

namespace Dental.Utils.Testbed
{
    public static class Testbed
    {
        public static bool Nonsense;
        static Testbed()
        {
        }

        /// <summary>
        /// Five input sets: one shared material name, alternating names, names starting with
        /// digits, an empty first item, and a one-character first item. The last two force the
        /// common root to be as short as possible.
        /// </summary>
        private static void SuffixTest()
        {
            TestTuples(new Tuple<string, string>[] { new("mat1", "col1"), new("mat1", "col2"), new("mat1", "col3"), new("mat1", "col4") });
            TestTuples(new Tuple<string, string>[] { new("mat1", "col1"), new("mat2", "col2"), new("mat2", "col3"), new("mat1", "col4") });
            TestTuples(new Tuple<string, string>[] { new("1mat1", "col1"), new("2mat2", "col2"), new("1mat2", "col3"), new("1mat1", "col4") });
            TestTuples(new Tuple<string, string>[] { new("1mat1", "col1"), new("", "col2"), new("1mat2", "col3"), new("1mat1", "col4") });
            TestTuples(new Tuple<string, string>[] { new("1mat1", "col1"), new("1", "col2"), new("1mat2", "col3"), new("1mat1", "col4") });
        }

        /// <summary>
        /// Takes the common root of the first items, then logs for each tuple the root and whatever
        /// follows it, joined to the second item by a hyphen. If the root were "mat", the pair
        /// ("mat1", "col1") would log "mat -- 1-col1". A first item equal to the root leaves an
        /// empty suffix and adds no hyphen, giving "mat1 -- col1".
        /// </summary>
        private static void TestTuples(Tuple<string, string>[] ts)
        {
            string CommonRoot = Extensions.GetCommonRoot(ts.Select(t => t.Item1).ToArray());
            RunningLog.Instance.WriteLine("Suffixing test");
            foreach (var t in ts)
            {
                // The slice needs the root to be no longer than each first item; a longer root
                // makes the range throw ArgumentOutOfRangeException.
                string matSuffix = t.Item1[CommonRoot.Length..];
                if (!string.IsNullOrEmpty(matSuffix))
                    matSuffix += "-";
                RunningLog.Instance.WriteLine("{0} -- {1}", CommonRoot, matSuffix + t.Item2);
            }
        }

        /// <summary>
        /// Reads every .xaml file under the theme folder and its subfolders. It keeps the files
        /// whose root is a Canvas with exactly one Path that has nonempty Data, and turns each such
        /// Path into a standalone element under a temporary root. It then writes them all as one
        /// resource dictionary file and deletes the sources it used. If the input folder is
        /// missing, it returns without doing anything.
        /// </summary>
        private async static Task ConvertIconsAsync()
        {
            LTSFolder inputFolder = await LTSFolder.TryGetFolderFromPathAsync(@"c:\ZALNOTOR\Dev\AppResources\Theme");
            if (inputFolder == null)
                return;
            var icons = await inputFolder.GetFilesAsync(depth: FolderDepth.Deep, extensions: new[] { ".xaml" });
            XDocument newDoc = new();
            XElement newRoot = new("root");
            newDoc.Add(newRoot);
            var pendingDeletes = new List<Func<Task>>();
            foreach (var file in icons)
            {
                string content = await DataStorage.ReadTextFileAsync(file);
                // Parse throws on malformed XML, which ends the whole run before anything is
                // written or deleted.
                var doc = XDocument.Parse(content);
                XElement root = doc.Root;
                if (root != null)
                {
                    if (root.Name.LocalName == "Canvas")
                    {
                        XElement rnd = root.Element("RenderTransform");
                        // Matching on LocalName ignores the XAML namespace, so Path children in
                        // the presentation namespace are found.
                        XElement[] paths = root.Elements().Where(e => e.Name.LocalName == "Path").ToArray();
                        if (paths.Length == 1)
                        {
                            XElement path = paths[0];
                            string pdata = path.Attribute("Data")?.Value;
                            string thick = path.Attribute("StrokeThickness")?.Value;
                            string mitlim = path.Attribute("StrokeMiterLimit")?.Value;
                            string linejoin = path.Attribute("StrokeLineJoin")?.Value;
                            string startcap = path.Attribute("StrokeStartLineCap")?.Value;
                            string endcap = path.Attribute("StrokeEndLineCap")?.Value;
                            var childrnd = path.Element("RenderTransform");
                            if (!string.IsNullOrEmpty(pdata))
                            {
                                // A file is converted only when at most one of the canvas and its
                                // path carries a RenderTransform; with both, the file is skipped
                                // and left on disk.
                                if (rnd == null || childrnd == null)
                                {
                                    // Removing all attributes also drops any fill, stroke brush or
                                    // namespace declaration on the path. Only the stroke settings
                                    // read above are put back, each only if it was nonempty.
                                    path.RemoveAttributes();
                                    // A name without a namespace lets the later text replacements
                                    // match "<Path". The element then takes the default namespace
                                    // that the ResourceDictionary tag declares.
                                    path.Name = "Path";
                                    path.SetAttributeValue("Data", pdata);
                                    if (!string.IsNullOrEmpty(thick))
                                        path.SetAttributeValue("StrokeThickness", thick);
                                    if (!string.IsNullOrEmpty(mitlim))
                                        path.SetAttributeValue("StrokeMiterLimit", mitlim);
                                    if (!string.IsNullOrEmpty(linejoin))
                                        path.SetAttributeValue("StrokeLineJoin", linejoin);
                                    if (!string.IsNullOrEmpty(startcap))
                                        path.SetAttributeValue("StrokeStartLineCap", startcap);
                                    if (!string.IsNullOrEmpty(endcap))
                                        path.SetAttributeValue("StrokeEndLineCap", endcap);
                                    // Every icon gets uniform stretch and a white fill. The canvas
                                    // width and height are copied onto the path so it keeps the
                                    // canvas size.
                                    path.SetAttributeValue("Stretch", "Uniform");
                                    path.SetAttributeValue("Fill", "#FFFFFFFF");
                                    XAttribute wid = root.Attribute("Width");
                                    if (wid != null)
                                        path.SetAttributeValue("Width", wid.Value);
                                    XAttribute heit = root.Attribute("Height");
                                    if (heit != null)
                                        path.SetAttributeValue("Height", heit.Value);
                                    path.SetAttributeValue("Tag", "Imported_" + file.DisplayName);
                                    // XName cannot hold a colon, so "xKey" is used here as a plain
                                    // attribute name and is turned into x:Key by the text
                                    // replacement after the loop. Tag and key both come from the
                                    // file's display name.
                                    path.SetAttributeValue("xKey", "Imported_" + file.DisplayName);
                                    if (rnd != null)
                                        path.SetElementValue("RenderTransform", rnd);
                                    if (childrnd != null)
                                        path.SetElementValue("RenderTransform", childrnd);

                                    // The path still belongs to the parsed source document, so Add
                                    // inserts a copy of it, taken after all the edits above.
                                    newRoot.Add(path);

                                    // The source file is deleted only after the merged file is
                                    // written, so a failure before then, such as a missing output
                                    // folder, leaves those icons on disk.
                                    pendingDeletes.Add(async () => await file.DeleteAsync(StorageDeleteOption.PermanentDelete));
                                }
                            }
                        }
                    }
                }
            }
            // Fixes the markup at the text level. The temporary root becomes a ResourceDictionary
            // that declares the default and x namespaces, xKey becomes x:Key, and line breaks go
            // before Stretch, Tag and each Path element for readability.
            string result = newDoc.ToString().Replace("xKey", "x:Key")
                .Replace("<root>", "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">")
                .Replace("</root>", "</ResourceDictionary>")
                .Replace("Stretch", "\r\nStretch")
                .Replace("Tag", "\r\nTag")
                .Replace("<Path", "\r\n<Path");
            LTSFolder test = await LTSFolder.TryGetFolderFromPathAsync(@"c:\Temp");
            if (test == null)
                return;
            await DataStorage.WriteFileAsync(test, "Merged Icons.xaml", result);
            // Deletes run one at a time in file order; an exception stops the remaining deletes.
            foreach (var pendingDelete in pendingDeletes)
                await pendingDelete();
        }

        private static void GuidTest()
        {
            Guid g = Guid.NewGuid();
            // Keeps the first four hex digits of a fresh GUID and masks everything else with a
            // fixed pattern, so a GUID starting "3f2a" logs as "3f2a-****-…".
            string gs = g.ToString().Substring(0, 4) + "-****-****-****-****-****-****-****";
            RunningLog.Instance.WriteLine("{0}->{1}", g, gs);
        }

        /// <summary>
        /// Feeds each converter a null, a value of its own type, a null nullable and a string of
        /// the wrong type. The results are discarded, so the test only shows whether Convert
        /// throws. A null double? boxes to plain null, so the first and third calls receive the
        /// same argument.
        /// </summary>
        private static void ConverterTest()
        {
            _ = new DoubleToStringConverter().Convert(null, typeof(string), null, null);
            _ = new DoubleToStringConverter().Convert(1.0, typeof(string), null, null);
            _ = new DoubleToStringConverter().Convert((double?)null, typeof(string), null, null);
            _ = new DoubleToStringConverter().Convert("interesting", typeof(string), null, null);
            _ = new BoolToStringConverter().Convert(null, typeof(string), null, null);
            _ = new BoolToStringConverter().Convert(true, typeof(string), null, null);
            _ = new BoolToStringConverter().Convert((bool?)null, typeof(string), null, null);
            _ = new BoolToStringConverter().Convert("interesting", typeof(string), null, null);
            _ = new SetVisibilityConverter().Convert(new Uri("//localhost"), typeof(Visibility), null, null);
            _ = new SetVisibilityConverter().Convert(null, typeof(Visibility), null, null);
        }

        /// <summary>
        /// A path with two leading forward slashes; the log shows whether Legacy treats it as
        /// rooted and how it renormalizes it.
        /// </summary>
        private static void UNCTest()
        {
            string X = @"//x-api/g.cs";
            bool Y = Legacy.IsPathRooted(X);
            string renormed = Legacy.Renormalize(X);
            RunningLog.Instance.WriteLine("{0}", Y);
            RunningLog.Instance.WriteLine("{0} -> {1}", X, renormed);
        }

        /// <summary>
        /// Queues two jobs, each with start, body and end delegates. Each body queues a nested job
        /// on the same dispatcher and waits for it to finish. The first body returns the waiting
        /// task directly, and the second awaits it inside an async lambda. The log order shows
        /// whether a body that waits on its own dispatcher completes or stalls. Both jobs log the
        /// same labels.
        /// </summary>
        private static void DispatcherDeadlockTest()
        {
            var tdispatch = new Core.Dispatching.AsyncTaskDispatcher(null);
            tdispatch.Add((_, __) =>
            {
                RunningLog.Instance.WriteLine("Start 1");
                return Task.CompletedTask;
            },
            (_, __) =>
            {
                RunningLog.Instance.WriteLine("Body 1");
                return tdispatch.AddAndWaitUntilFinishedAsync((_, __) =>
                {
                    RunningLog.Instance.WriteLine("Start 2");
                    return Task.CompletedTask;
                },
                (_, __) =>
                {
                    RunningLog.Instance.WriteLine("Body 2");
                    return Task.CompletedTask;
                },
                (_, __) =>
                {
                    RunningLog.Instance.WriteLine("End 2");
                    return Task.CompletedTask;
                });
            },
            (_, __) =>
            {
                RunningLog.Instance.WriteLine("End 1");
                return Task.CompletedTask;
            });
            tdispatch.Add((_, __) =>
            {
                RunningLog.Instance.WriteLine("Start 1");
                return Task.CompletedTask;
            },
            async (_, __) =>
            {
                RunningLog.Instance.WriteLine("Body 1");
                await tdispatch.AddAndWaitUntilFinishedAsync((_, __) =>
                {
                    RunningLog.Instance.WriteLine("Start 2");
                    return Task.CompletedTask;
                },
                (_, __) =>
                {
                    RunningLog.Instance.WriteLine("Body 2");
                    return Task.CompletedTask;
                },
                (_, __) =>
                {
                    RunningLog.Instance.WriteLine("End 2");
                    return Task.CompletedTask;
                });
            },
            (_, __) =>
            {
                RunningLog.Instance.WriteLine("End 1");
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Asks for the parent of a drive root, which has none. It then creates a file and a folder
        /// under the temp folder three ways each: replace, generate a unique name on the
        /// now-existing name, and open if it exists. The folder name uses non-ASCII characters to
        /// exercise Unicode names.
        /// </summary>
        private async static Task IODebugAsync()
        {
            _ = await (await LTSFolder.GetFolderFromPathAsync(@"c:\")).GetParentAsync();
            LTSFolder tempFolder = await LTSFolder.GetFolderFromPathAsync(@"c:\Temp\");
            _ = await tempFolder.CreateFileAsync("Emptiness.bin", Core.IO.CreationCollisionOption.ReplaceExisting);
            _ = await tempFolder.CreateFileAsync("Emptiness.bin", Core.IO.CreationCollisionOption.GenerateUniqueName);
            _ = await tempFolder.CreateFileAsync("HelloWorld.pdf", Core.IO.CreationCollisionOption.OpenIfExists);
            _ = await tempFolder.CreateFolderAsync("世代永承昌", Core.IO.CreationCollisionOption.ReplaceExisting);
            _ = await tempFolder.CreateFolderAsync("世代永承昌", Core.IO.CreationCollisionOption.GenerateUniqueName);
            _ = await tempFolder.CreateFolderAsync("Sym", Core.IO.CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// Queries existence for two folders with trailing separators and two files, one with an
        /// unusual extension. After ten seconds it triggers a refresh of all entries without
        /// waiting for it; the results are discarded.
        /// </summary>
        private async static Task FETestAsync()
        {
            _ = FSObjectExists.Query(@"c:\Temp\");
            _ = FSObjectExists.Query(@"c:\Temp\vcx\");
            _ = FSObjectExists.Query(@"c:\Temp\Test.obj");
            _ = FSObjectExists.Query(@"c:\Temp\Test.objZX");
            await Task.Delay(TimeSpan.FromSeconds(10));
            FSObjectExists.UpdateAllNoWait();
        }

        /// <summary>
        /// Patches names with no counter, a counter without a space, a counter with a space, a
        /// different counter, and text after the counter.
        /// </summary>
        private static void RegexTest()
        {
            _ = Extensions.PatchName("New file");
            _ = Extensions.PatchName("New file(2)");
            _ = Extensions.PatchName("New file (2)");
            _ = Extensions.PatchName("New file (3)");
            _ = Extensions.PatchName("New file (3) x");
        }

        /// <summary>
        /// Decodes one PNG into BGRA and writes it in each format, timing each write with a
        /// measurer that stops when its using block disposes it. The extra true argument is passed
        /// only for the variants labelled Fast or Lossy. It then reads every output back; those
        /// results are discarded, so only decoding is checked.
        /// </summary>
        private async static Task ImageTestAsync()
        {
            Graphics.SoftwareImage4 img = await ReadImageAsync(@"c:\Temp\test.png");
            using (new Core.RegionTimeMeasurer("BMP", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check.bmp");
            }
            using (new Core.RegionTimeMeasurer("GIF", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check.gif");
            }
            using (new Core.RegionTimeMeasurer("PNG", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check.png");
            }
            using (new Core.RegionTimeMeasurer("PNG-Fast", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check-fast.png", true);
            }
            using (new Core.RegionTimeMeasurer("JPEG", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check.jpeg");
            }
            using (new Core.RegionTimeMeasurer("JPEG-Lossy", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check-lossy.jpg", true);
            }
            using (new Core.RegionTimeMeasurer("TIFF", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check.tiff");
            }
            using (new Core.RegionTimeMeasurer("WEBP-Lossy", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check-lossy.webp", true);
            }
            using (new Core.RegionTimeMeasurer("WEBP", true, false))
            {
                await Graphics.ImageFormats.Instance.WriteBGRAImageAsync(img, @"c:\Temp\check-lossless.webp");
            }

            await ReadImageAsync(@"c:\Temp\check.bmp");
            await ReadImageAsync(@"c:\Temp\check.gif");
            await ReadImageAsync(@"c:\Temp\check.png");
            await ReadImageAsync(@"c:\Temp\check-fast.png");
            await ReadImageAsync(@"c:\Temp\check.jpeg");
            await ReadImageAsync(@"c:\Temp\check-lossy.jpg");
            await ReadImageAsync(@"c:\Temp\check.tiff");
            await ReadImageAsync(@"c:\Temp\check-lossy.webp");
            await ReadImageAsync(@"c:\Temp\check-lossless.webp");
        }

        /// <summary>
        /// Imports one DICOM file and maps its samples through rescale and window to 8-bit gray. It
        /// encodes them as a PNG with SkiaSharp and writes the result next to the input.
        /// </summary>
        private async static Task DICOMTestAsync()
        {
            DicomImageFileIO dicomIO = new();
            await dicomIO.ImportAsync(@"c:\Temp\DICOM\Tomography 000050.dcm");
            short[] scalarVolume = dicomIO.Volume;
            var w = dicomIO.PixelWidth;
            var h = dicomIO.PixelHeight;
            // One byte per pixel; the loop reads only the first width × height samples of the
            // volume.
            byte[] processed = new byte[w * h];
            double intercept = dicomIO.RescaleIntercept;
            double slope = dicomIO.RescaleSlope;
            double WL = dicomIO.WL;
            double WW = dicomIO.WW;
            for (int i = 0; i < w * h; i++)
            {
                double elem = scalarVolume[i];
                // The slope multiplies before the intercept is added. With intercept -1024 and
                // slope 1, a raw value of 1324 becomes 300.
                elem = elem * slope + intercept;
                // The window from WL - WW / 2 to WL + WW / 2 is spread over 0 to 255; without a
                // window width the values are kept as they are.
                if (WW > 0)
                    elem = (elem - (WL - WW / 2)) / WW * 255;
                // Clamps to 0–255 before the cast, which truncates. With WL 40 and WW 400 the
                // window is -160 to 240. A value of 300 gives 293.25 and is clamped to 255, and a
                // value of 40 gives 127.5 and becomes 127.
                elem = Math.Max(Math.Min(elem, 255d), 0);
                processed[i] = (byte)elem;
            }
            Graphics.SoftwareImage1 inImg = new(processed, w, h);
            // PNG encoding with all row filters tried and zlib level 9, the strongest compression.
            SkiaSharp.SKPngEncoderOptions options = new(SkiaSharp.SKPngEncoderFilterFlags.AllFilters, 9);
            // Gray8 stores one byte per pixel, matching the tightly packed processed array; the
            // pixels are marked opaque because there is no alpha channel.
            var smpBGRA = SkiaSharp.SKImageInfo.Empty.WithSize(inImg.Width, inImg.Height).WithColorType(SkiaSharp.SKColorType.Gray8);
            var smpGray = smpBGRA.WithAlphaType(SkiaSharp.SKAlphaType.Opaque);
            Graphics.SoftwareImagePNG encodedPNG;
            unsafe
            {
                // Pinning keeps the array from moving while the pixmap points into it. ToArray
                // copies the encoded bytes before the pixmap and the data are disposed at the end
                // of the block.
                fixed (byte* ptr = inImg.Data)
                {
                    using SkiaSharp.SKPixmap pix = new(smpGray, new IntPtr(ptr));
                    using var data = pix.Encode(options);
                    encodedPNG = new(data.ToArray(), inImg.Width, inImg.Height, inImg.Empty);
                }
            }
            await Core.IO.DataStorage.WriteFileAsync(@"c:\Temp\DICOM\result.png", encodedPNG.Data);
        }

        /// <summary>
        /// Reads the whole file into memory and decodes it to a BGRA image through the shared image
        /// format registry.
        /// </summary>
        internal async static Task<Graphics.SoftwareImage4> ReadImageAsync(string path)
        {
            byte[] d = await Core.IO.DataStorage.ReadBinaryFileAsync(path);
            return Graphics.ImageFormats.Instance.GetBGRAImage(d);
        }
    }
}
