/*
 * Maps one XML color element, with shortname and mapping as attributes and the element text as its
 * value.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library.ColorScheme
{
    public class Color
    {
        [XmlAttribute("shortname")]
        public string ShortName { get; set; }

        [XmlAttribute("mapping")]
        public string Mapping { get; set; }

        [XmlText()]
        public string Value { get; set; }
    }
}
