using Dental.Utils.Library.FileFilter;
using Dental.Utils.XMLUtils;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CAMLibrary.xml.
    /// </summary>
    public class CAM : ExternalAppBase
    {
        /// <summary>
        /// Gets or sets the different file filters which get applied to an in-house CAM folder and the associated source data from a project folder.
        /// </summary>
        [XmlArray("FileFilters")]
        [XmlArrayItem("Filter", Type = typeof(Filter))]
        public List<Filter>? FileFilters { get; set; }

        /// <summary>
        /// Gets or sets whether the CAM software should be opened with a cover shape.
        /// </summary>
        [XmlElement("CutCover", IsNullable = true)]
        public bool? CutCover { get; set; }

        /// <summary>
        /// Gets or sets whether the in-house CAM folder structure should use friendly names instead of GUIDs.
        /// </summary>
        [XmlElement("UserFriendlyProjectFolderName", IsNullable = true)]
        public bool? UserFriendlyProjectFolderName { get; set; }

        /// <summary>
        /// Gets or sets whether quarantined scans without an OKET should be sent to the in-house CAM software.
        /// </summary>
        [XmlElement("ToOKET", IsNullable = true)]
        public bool? ToOKET { get; set; }

        /// <summary>
        /// Gets or sets whether scan files should be sent to the in-house CAM software.
        /// </summary>
        [XmlElement("ToScans", IsNullable = true)]
        public bool? ToScans { get; set; }

        /// <summary>
        /// Gets or sets whether work is finished as blanks.
        /// </summary>
        [XmlElement("ToBlanks", IsNullable = true)]
        public bool? ToBlanks { get; set; }

        /// <summary>
        /// Gets or sets the XMLMatrix which was performed with the mandibular scan.
        /// </summary>
        [XmlElement("MatrixLower", IsNullable = true)]
        public XMLMatrix? MatrixL { get; set; }

        /// <summary>
        /// Gets or sets the XMLMatrix which was performed with the maxillary scan.
        /// </summary>
        [XmlElement("MatrixUpper", IsNullable = true)]
        public XMLMatrix? MatrixU { get; set; }

        /// <summary>
        /// Whether the CAM software should be hidden from the end users.
        /// This is used for special cases, e.g. a MillBox with external core repository.
        /// </summary>
        [XmlElement("Hidden", IsNullable = true)]
        public bool? Hidden { get; set; }

        /// <summary>
        /// Gets or sets whether the CAM software should be printed internally.
        /// </summary>
        [XmlElement("InternalPrinting", IsNullable = true)]
        public bool? InternalPrinting { get; set; }
    }
}
