/*
 * Checks a range of data jobs through their public calls. These cover a PNG round trip, codec
 * lookup by file extension, and a dispatcher whose queue must keep moving after an operation
 * throws. Other tests read and merge external-app libraries from XML, write a collection holding a
 * null as JSON, read a number back under a comma-decimal culture, and read theme accent colours
 * from XML. The last checks that a file cache does not keep a failed read. Every input is built in
 * memory, except in the cache test, which writes a small uniquely named file to the working folder
 * and deletes it afterwards.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Core.IO;
using Dental.Utils.Export;
using Dental.Utils.Graphics;
using Dental.Utils.LibraryReaders;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.XMLUtils;
using Newtonsoft.Json;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    /// <summary>
    /// The data jobs of Dental.Utils: image codecs, library readers, work type settings.
    /// </summary>
    public class DataJobsTests
    {
        [Fact]
        public void PngImageIsEncodedAndDecodedBack()
        {
            // 2x2 opaque BGRA pixels
            var pixels = new byte[] { 10, 20, 30, 255, 40, 50, 60, 255, 70, 80, 90, 255, 100, 110, 120, 255 };

            // The encoded result carries its bytes in Data, and GetBGRAImage decodes them without
            // being told the format.
            var png = ImageFormats.Instance.PNG.EncodeBGRAImage(new SoftwareImage4(pixels, 2, 2));
            var read = ImageFormats.Instance.GetBGRAImage(png.Data);

            // The first four bytes must be the PNG file signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Data.Take(4));
            Assert.Equal((2, 2), (read.Width, read.Height));
            // PNG is lossless, so every BGRA byte must come back exactly.
            Assert.Equal(pixels, read.Data);
        }

        [Fact]
        public void CodecIsPickedByExtensionAndNonImagesDecodeToNull()
        {
            // The extension is matched regardless of case and whatever folder comes before it, and
            // "jpeg" maps to the JPEG codec.
            Assert.Same(ImageFormats.Instance.PNG, ImageFormats.Instance.GetCodec(@"C:\x\preview.PNG"));
            Assert.Same(ImageFormats.Instance.JPEG, ImageFormats.Instance.GetCodec("photo.jpeg"));
            Assert.Null(ImageFormats.Instance.GetCodec("notes.txt"));
            // Bytes that no codec recognises give null rather than an exception.
            Assert.Null(ImageFormats.Instance.GetBGRAImage(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public async Task DataServiceDispatcherReleasesTheOperationsQueuedBehindOneThatFails()
        {
            var dispatcher = new DataServiceDispatcher(() => true, typeof(DataJobsTests));
            var release = new TaskCompletionSource<bool>();
            // The first operation stays pending until release is completed, so the next two are
            // dispatched while it still runs.
            var first = new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.NoOperation, () => release.Task);
            // This delegate throws at once instead of returning a faulted task.
            var failing = new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.NoOperation, () => throw new InvalidOperationException());
            var behind = new DataServiceDispatcher.SyncPoint<bool>(DataServiceDispatcher.EOperation.NoOperation, () => Task.FromResult(true));

            dispatcher.Dispatch(first);
            dispatcher.Dispatch(failing);
            dispatcher.Dispatch(behind);
            // The release comes only after all three are queued, so the failing operation runs
            // after the first and before the one behind it.
            release.SetResult(true);

            var waited = behind.WaitAsync();
            // Task.WhenAny returns whichever task ends first, so the operation queued behind the
            // failure must complete within five seconds.
            Assert.Same(waited, await Task.WhenAny(waited, Task.Delay(5000)));
        }

        /// <summary>
        /// The XML root is ExternalProgramEntry, as both libraries below show.
        /// </summary>
        private static ExternalApps ReadLibrary(string xml) =>
            (ExternalApps)new XmlSerializer(typeof(ExternalApps)).Deserialize(new StringReader(xml));

        [Fact]
        public void ExternalAppsLibraryIsReadAndMerged()
        {
            var main = ReadLibrary(
                "<ExternalProgramEntry><SupportsLocalCache>true</SupportsLocalCache>" +
                "<CAD><Id>6f1c2d8e-0000-4000-8000-000000000001</Id><DisplayInformation>Lab CAD</DisplayInformation>" +
                "<Worktypes><Worktype>Crown</Worktype><Worktype>Bridge</Worktype></Worktypes></CAD>" +
                "<AutoInstallPackage>Base</AutoInstallPackage></ExternalProgramEntry>");
            var sub = ReadLibrary(
                "<ExternalProgramEntry><CAD><DisplayInformation>Other CAD</DisplayInformation></CAD></ExternalProgramEntry>");

            Assert.True(main.SupportsLocalCache);
            // The AutoInstallPackage element surfaces as the PackagesToAutoInstall list.
            Assert.Equal(new[] { "Base" }, main.PackagesToAutoInstall);
            var cad = Assert.Single(main.CADList);
            Assert.Equal("Lab CAD", cad.DisplayInformation);
            Assert.True(cad.SupportsWorkType("Crown"));
            // Work type names are compared with case taken into account, so "crown" does not match
            // "Crown".
            Assert.False(cad.SupportsWorkType("crown"));

            main.AddLibraryEntries(sub);
            // Merging appends the other library's CAD entries after the existing ones, keeping
            // their order.
            Assert.Equal(new[] { "Lab CAD", "Other CAD" }, main.CADList.Select(c => c.DisplayInformation));
        }

        [Fact]
        public void NullItemOfACompatibleCollectionIsWrittenAsJsonNull()
        {
            var collection = new CompatibleSynchronizedCollection<string>(new[] { "a", null });

            // The ICompatibleCollectionJSON converter must write the null item as a JSON null,
            // keeping its position in the array.
            Assert.Equal("[\"a\",null]", JsonConvert.SerializeObject(collection, new ICompatibleCollectionJSON()));
        }

        [Fact]
        public void RotationValueIsWrittenWithADotUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so a conversion that followed the current
            // culture would yield different text.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The value passes through Convert and then through Convert again on the result,
                // and it must still be 1.5.
                Assert.Equal((float?)1.5f, Position<float?>.Convert(Position<float?>.Convert((float?)1.5f)));
            }
            finally
            {
                // CurrentCulture is restored even if the assertion fails, so later tests on the
                // same thread keep their culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ThemeCustomizationIsWrittenAndReadBackWithItsAccentColours()
        {
            var theme = new XMLThemeCustomization
            {
                ListOfAccentColorCustomizations =
                [
                    new XMLAccentColorCustomization { Name = "CAD:AppAccentColor", ColorValue = "#102030" },
                    new XMLAccentColorCustomization { Name = "*:AppAccentColor", ColorValue = "blue" },
                ],
            };
            var serializer = new XmlSerializer(typeof(XMLThemeCustomization));
            var writer = new StringWriter();
            serializer.Serialize(writer, theme);
            var read = (XMLThemeCustomization)serializer.Deserialize(new StringReader(writer.ToString()));

            // ColorValue is written as an attribute named Color, next to Name, on an
            // AccentColorCustomization element.
            Assert.Contains("<AccentColorCustomization Name=\"CAD:AppAccentColor\" Color=\"#102030\" />", writer.ToString());
            Assert.Equal(new[] { "CAD:AppAccentColor", "*:AppAccentColor" }, read.ListOfAccentColorCustomizations.Select(c => c.Name));
            // "#RRGGBB" is read as opaque; a value that is no hex colour gives no colour.
            var colour = read.ListOfAccentColorCustomizations[0].Color.Value;
            // For "#102030", R is 0x10, G is 0x20 and B is 0x30, with alpha set to 255.
            Assert.Equal((255, 0x10, 0x20, 0x30), (colour.A, colour.R, colour.G, colour.B));
            Assert.Null(read.ListOfAccentColorCustomizations[1].Color);
        }

        [Fact]
        public async Task FileEntityCacheReadsAgainAfterAFailedRead()
        {
            // A random name keeps parallel or repeated runs from sharing a file.
            var path = "fec-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(path, "x");
            var file = await LTSFile.GetFileFromPathAsync(path);
            var reads = 0;
            // The reader counts its calls: the first throws IOException and the second returns the
            // count, 2.
            var cache = new FileEntityCache<int>(f => ++reads == 1 ? throw new IOException() : Task.FromResult(reads));

            await Assert.ThrowsAsync<IOException>(() => cache.GetAsync(file));
            // The file is unchanged, yet the failed read is not kept.
            Assert.Equal(2, await cache.GetAsync(file));
            File.Delete(path);
        }
    }
}
