/*
 * Round-trips the construction-info XML types through XmlSerializer, checking both the written
 * text and the values read back. RoundTrip serializes a value into a string, hands that text out
 * for inspection, and deserializes it with the same serializer.
 */
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;
using Dental.Utils.XMLUtils;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class ConstructionInfoXmlTests
    {
        private static T RoundTrip<T>(T value, out string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            xml = writer.ToString();
            return (T)serializer.Deserialize(new StringReader(xml));
        }

        [Fact]
        public void MarginLineIsWrittenAsPointsAndReadBack()
        {
            // The direction's third value comes back as Direction.Z, and only the first three
            // numbers of the second point are checked after reading.
            var margin = new XMLMargin(new[] { 0f, 0f, 1f, 9f }, new[] { new[] { 1f, 2f, 3f }, new[] { 4f, 5f, 6f, 7f } }) { Type = "Preparation" };

            var read = RoundTrip(margin, out var xml);

            // Line breaks and spaces are stripped, so the check does not depend on how the
            // serializer indents.
            Assert.Contains("<Points><Vec3><x>1</x><y>2</y><z>3</z></Vec3>", xml.Replace("\r", "").Replace("\n", "").Replace(" ", ""));
            Assert.Equal("Preparation", read.Type);
            Assert.Equal(1f, read.Direction.Z);
            Assert.Equal(new[] { 4f, 5f, 6f }, new[] { read.Margin[1].X, read.Margin[1].Y, read.Margin[1].Z });
        }

        [Fact]
        public void MatrixIsWrittenRowByRowAndReadBack()
        {
            var m = Matrix4x4.CreateScale(2) * Matrix4x4.CreateTranslation(5, 6, 7);
            // The array fills the matrix row by row: index 1 lands in _01 and index 4 in M21.
            var fromRows = new XMLMatrix(Enumerable.Range(0, 16).Select(i => (float)i).ToArray());
            Assert.Equal(1f, fromRows._01);
            Assert.Equal(4f, fromRows.Matrix.M21);

            var read = RoundTrip(new XMLMatrix(m), out var xml);
            // Field names use zero-based row and column, so _31 is M42, which scale 2 times
            // translation (5, 6, 7) sets to 6.
            Assert.Contains("<_31>6</_31>", xml);
            Assert.Equal(m, read.Matrix);
        }

        [Fact]
        public void ConstructionFileMatchesItsFileNameIgnoringCase()
        {
            var file = new XMLConstructionFile { Filename = "Crown_11.STL", ToothNumbers = new() { 11 } };
            // MatchFile ignores case but not the file name itself, so a different tooth number
            // fails.
            Assert.True(file.MatchFile("crown_11.stl"));
            Assert.False(file.MatchFile("crown_12.stl"));
            // A construction file with no Filename matches a null name.
            Assert.True(new XMLConstructionFile().MatchFile(null));
        }
    }
}
