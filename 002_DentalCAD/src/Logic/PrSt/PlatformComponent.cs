/*
 * Describes one platform component as read from XML: its dimensions, position, type, file name,
 * optional configuration and occluder flag. The Is* properties classify the component by comparing
 * Type, ignoring case, with the three constant names.
 */
using System;

using System.Xml.Serialization;

namespace Dental.CAD.Logic.PrSt
{
    public class PlatformComponent
    {
        private const string InnerPart = "InnerPart";
        private const string OuterPart = "OuterCollisionObject";
        private const string Base     = "Base";


        [XmlElement("Dimensions", typeof(PlatformComponentDimensions), IsNullable = false)]
        public PlatformComponentDimensions Dimensions { get; set; }


        [XmlElement("Position", typeof(PlatformLibraryPosition), IsNullable = false)]
        public PlatformLibraryPosition Position { get; set; }


        [XmlElement("Type", typeof(string))]
        public string Type { get; set; }


        [XmlElement("Filename", typeof(string))]
        public string Filename { get; set; }


        [XmlElement("Configuration", typeof(String), IsNullable = true)]
        public string Configuration { get; set; }


        [XmlElement("Occluder", typeof(Boolean?), IsNullable = true)]
        public bool? Occluder { get; set; }

        /// <summary>
        /// Type must be set before these are read; a null Type makes the Equals call throw a
        /// NullReferenceException.
        /// </summary>
        public bool IsOuterPart => Type.Equals(OuterPart, StringComparison.OrdinalIgnoreCase);
        public bool IsInnerPart => Type.Equals(InnerPart, StringComparison.OrdinalIgnoreCase);
        public bool IsBase => Type.Equals(Base, StringComparison.OrdinalIgnoreCase);
    }
}
