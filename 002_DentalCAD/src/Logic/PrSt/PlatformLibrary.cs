/*
 * XML-bound dimension and position records for platform components. Dimensions default to -1 and
 * coordinates to 0, and these defaults remain whenever the matching element is absent from the
 * XML.
 */
using System.Xml.Serialization;

namespace Dental.CAD.Logic.PrSt
{
    public class PlatformComponentDimensions
    {
        /// <summary>
        /// A value of -1 remains when the element is missing, so a caller can tell an absent
        /// dimension from a real one.
        /// </summary>
        [XmlElement("Radius", typeof(decimal))]
        public decimal Radius { get; set; } = -1.0m;


        [XmlElement("Width", typeof(decimal))]
        public decimal Width { get; set; } = -1.0m;


        [XmlElement("Height", typeof(decimal))]
        public decimal Height { get; set; } = -1.0m;


        [XmlElement("Depth", typeof(decimal))]
        public decimal Depth { get; set; } = -1.0m;
    }


    public class PlatformLibraryPosition
    {
        [XmlElement("X", typeof(float))]
        public float X { get; set; } = 0;


        [XmlElement("Y", typeof(float))]
        public float Y { get; set; } = 0;


        [XmlElement("Z", typeof(float))]
        public float Z { get; set; } = 0;
    }
}
