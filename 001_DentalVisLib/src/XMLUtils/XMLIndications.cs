/*
 * Root Indications element; its Indication and DefaultPreset children repeat directly under it,
 * with no wrapper elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    [XmlRootAttribute(ElementName = "Indications")]
    public class XMLIndications
    {
        [XmlElement("Indication")]
        public List<XMLIndication> Indications { get; set; }

        [XmlElement("DefaultPreset")]
        public List<XMLDefaultPreset> DefaultPresets { get; set; }
    }
}
