/*
 * Maps a Tooth element to a named point, and ToArray returns its coordinates in X, Y, Z order.
 */
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    [XmlRoot("Tooth")]
    public class Tooth
    {
        [XmlElement("x")]
        public float X { get; set; }
        [XmlElement("y")]
        public float Y { get; set; }
        [XmlElement("z")]
        public float Z { get; set; }
        [XmlElement("Name")]
        public string Name { get; set; }

        public float[] ToArray() => new float[] { X, Y, Z };
    }
}
