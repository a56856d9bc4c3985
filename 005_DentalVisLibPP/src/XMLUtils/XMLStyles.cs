/*
 * Maps the root Styles element to three lists, built from repeated Color, Opacity and Style child
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLibPP.XMLUtils
{
    [XmlRoot("Styles")]
    public class XMLStyles
    {
        [XmlElement("Color")] public List<XMLColor> ListOfColors { get; set; }
        [XmlElement("Opacity")] public List<XMLOpacity> ListOfOpacities { get; set; }
        [XmlElement("Style")] public List<Style> ListOfStyles { get; set; }
    }
}
