using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils
{
    /// <summary>
    /// The optional library packages a module needs, each with the lowest version that will do.
    /// </summary>
    public class XMLRequiredLibraries
    {
        [XmlElement("RequiredLibrary")]
        public List<XMLRequiredLibrary> RequiredLibraryList { get; set; }
    }

    public class XMLRequiredLibrary
    {
        /// <summary>The package ID as the optional packages know it.</summary>
        [XmlElement("ID")]
        public string ID { get; set; }

        /// <summary>The lowest acceptable version, e.g. "1.2.0.0".</summary>
        [XmlElement("MinVersion")]
        public string MinVersion { get; set; }
    }
}
