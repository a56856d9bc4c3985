using System;
using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ExternalLibraries.xml.
    /// </summary>
    [XmlRoot("Libraries")]
    public class ExternalLibraries : LibraryBase
    {
        /// <summary>
        /// Gets or sets the known third-party libraries.
        /// </summary>
        [XmlElement("Library")]
        public List<ExternalLibrary>? Libraries;
    }

    /// <summary>
    /// Represents libraries and their relative path to another application.
    /// </summary>
    public class ExternalLibrary
    {
        /// <summary>
        /// Gets or sets the id of the library.
        /// </summary>
        [XmlElement("Id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the external program.
        /// </summary>
        [XmlElement("ProgramId")]
        public Guid ProgramId { get; set; }

        /// <summary>
        /// Gets or sets the display information of the library. Might be a key if it is read from a resource.
        /// Upon saving, a file will be created with this name.
        /// </summary>
        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }

        /// <summary>
        /// Gets or sets the library key. This is the key which the other application will use to retrieve the library from CaseManager's settings.
        /// </summary>
        [XmlElement("LibraryKey")]
        public string? LibraryKey { get; set; }

        /// <summary>
        /// Gets or sets the relative path of the library to CaseManager's installation folder. It should start with '\'.
        /// </summary>
        [XmlElement("LibraryRelativePath")]
        public string? LibraryRelativePath { get; set; }
    }
}
