/*
 * Holds a 3D float triple that serializes as lowercase x, y and z child elements. The
 * parameterless constructor, which XmlSerializer needs, leaves all three at zero.
 */
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo
{
    /// <summary>
    /// Components of the X, Y, Z axis
    /// </summary>
    public class Axis
    {
        [XmlElement(ElementName = "x")]
        public float X { get; set; }
        [XmlElement(ElementName = "y")]
        public float Y { get; set; }
        [XmlElement(ElementName = "z")]
        public float Z { get; set; }

        public Axis()
        {
        }

        public Axis(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
