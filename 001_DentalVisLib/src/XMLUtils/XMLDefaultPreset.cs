/*
 * Serializable default preset with four string fields: indication, support structures, support
 * platforms and carvings.
 */
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    public class XMLDefaultPreset
    {
        /// <summary>
        /// All four start as empty strings, so any element missing from the XML leaves an empty
        /// string rather than null.
        /// </summary>
        public XMLDefaultPreset()
        {
            Indication = string.Empty;
            SupportStructures = string.Empty;
            SupportPlatforms = string.Empty;
            Carvings = string.Empty;
        }

        [XmlElement("Indication")]
        public string Indication { get; set; }

        [XmlElement("SupportStructures")]
        public string SupportStructures { get; set; }

        [XmlElement("SupportPlatforms")]
        public string SupportPlatforms { get; set; }

        [XmlElement("Carvings")]
        public string Carvings { get; set; }
    }
}
