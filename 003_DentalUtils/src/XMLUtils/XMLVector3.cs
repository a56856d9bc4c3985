using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils
{
    /// <summary>
    /// A point of a margin line, written as a Vec3 element with x, y and z child elements.
    /// </summary>
    public class XMLVector3
    {
        public XMLVector3()
        {
        }

        public XMLVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [XmlElement(ElementName = "x")]
        public float X { get; set; }
        [XmlElement(ElementName = "y")]
        public float Y { get; set; }
        [XmlElement(ElementName = "z")]
        public float Z { get; set; }
    }
}
