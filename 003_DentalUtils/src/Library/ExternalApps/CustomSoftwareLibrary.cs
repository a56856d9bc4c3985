using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CustomSoftwareLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class CustomSoftwareLibrary : LibraryBase
    {
        /// <summary>
        /// Gets or sets the list of known custom software instances.
        /// </summary>
        [XmlElement("CustomSoftware")]
        public List<CustomSoftware>? CustomSoftwareList { get; set; }
    }
}
