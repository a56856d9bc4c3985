/*
 * Describes a placed implant for XML serialization: text identifiers, a float ZalnotorType, and
 * geometry as a matrix of sixteen floats. The serializer leaves out properties that are null.
 */
using System;
using System.Xml.Serialization;

namespace Dental.Utils.Core
{
    [XmlRoot("ImplantPosition")]
    public class ImplantPosition
    {
        [XmlElement("CoordinateSystem")]
        public string CoordinateSystem { get; set; }

        [XmlElement("ZalnotorLibrary")]
        public string ZalnotorLibrary { get; set; }

        [XmlElement("ZalnotorType")]
        public float ZalnotorType { get; set; }

        [XmlElement("Library")]
        public string Library { get; set; }

        [XmlElement("Type")]
        public string Type { get; set; }

        [XmlElement("Subtype")]
        public string Subtype { get; set; }

        [XmlElement("MatrixImplantGeometry")]
        public XMLMatrix MatrixImplantGeometry { get; set; }
    }

    public class XMLMatrix
    {
        /// <summary>
        /// With no XmlElement attributes, the serializer names each element after its property,
        /// from _00 through _33, one element per matrix entry.
        /// </summary>
        public float _00 { get; set; }
        public float _01 { get; set; }
        public float _02 { get; set; }
        public float _03 { get; set; }
        public float _10 { get; set; }
        public float _11 { get; set; }
        public float _12 { get; set; }
        public float _13 { get; set; }
        public float _20 { get; set; }
        public float _21 { get; set; }
        public float _22 { get; set; }
        public float _23 { get; set; }
        public float _30 { get; set; }
        public float _31 { get; set; }
        public float _32 { get; set; }
        public float _33 { get; set; }
    }
}
