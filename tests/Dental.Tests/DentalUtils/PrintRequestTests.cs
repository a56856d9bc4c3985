/*
 * Writes a print request with one file and its placement matrix, then reads it back twice. One
 * pass goes through XmlSerializer and checks the XML element names; the other goes through
 * Json.NET. The JSON test also checks that a file entry without a placement reads as the identity
 * matrix.
 */
using System.IO;
using System.Numerics;
using System.Xml.Serialization;
using Dental.Utils.Logic.PrSt;
using Newtonsoft.Json;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class PrintRequestTests
    {
        /// <summary>
        /// The placement rotates about Z by 0.5 radians and then translates by (1, 2, 3), so no
        /// element is trivially zero or one.
        /// </summary>
        private static readonly Matrix4x4 Placement = Matrix4x4.CreateRotationZ(0.5f) * Matrix4x4.CreateTranslation(1, 2, 3);

        [Fact]
        public void XmlPrintRequestIsWrittenAndReadBackWithItsPlacement()
        {
            var request = new PrintRequestXML();
            request.Files.Add(new FileXML { Path = @"C:\cases\crown.stl", Material = "Resin", MaterialColor = "A2", M = Placement });

            var serializer = new XmlSerializer(typeof(PrintRequestXML));
            var writer = new StringWriter();
            serializer.Serialize(writer, request);
            Assert.Contains("<PrintRequest", writer.ToString());
            // In System.Numerics, M41 holds the translation x of 1, and the test expects it
            // written as an element named _30.
            Assert.Contains("<_30>1</_30>", writer.ToString());

            var read = (PrintRequestXML)serializer.Deserialize(new StringReader(writer.ToString()));
            // The read request exposes its files through ReadOnlyFiles, and the cast to FileXML
            // reaches the matrix.
            var file = Assert.Single(read.ReadOnlyFiles);
            Assert.Equal("Resin", file.Material);
            Assert.Equal(Placement, ((FileXML)file).M);
        }

        [Fact]
        public void JsonPrintRequestIsReadBackAndAMissingPlacementIsTheIdentity()
        {
            var request = new PrintRequestJSON();
            request.Files.Add(new FileJSON { Path = "bridge.stl", Material = "Zirconia", M = Placement });
            var read = JsonConvert.DeserializeObject<PrintRequestJSON>(JsonConvert.SerializeObject(request));
            Assert.Equal(Placement, Assert.Single(read.Files).M);

            var noPlacement = JsonConvert.DeserializeObject<PrintRequestJSON>("{\"Files\":[{\"Path\":\"a.stl\"}]}");
            // The JSON names only a path, so M takes Matrix4x4.Identity.
            Assert.Equal(Matrix4x4.Identity, Assert.Single(noPlacement.Files).M);
        }
    }
}
