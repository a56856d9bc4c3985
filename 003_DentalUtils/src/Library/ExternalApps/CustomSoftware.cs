using Dental.Utils.Library.FileFilter;
using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CustomSoftwareLibrary.xml.
    /// </summary>
    public class CustomSoftware : ExternalAppBaseInfo
    {
        /// <summary>
        /// Gets or sets the resource name for the icon.
        /// This is only used on WPF applications, as the resource management will be different on WinUI.
        /// </summary>
        [XmlElement("IconResource", IsNullable = true)]
        public string? IconResource { get; set; }

        /// <summary>
        /// Gets or sets the display type. Known types at the moment are "File" and "Folder".
        /// </summary>
        [XmlElement("Type", IsNullable = true)]
        public string? Type { get; set; }

        /// <summary>
        /// Gets or sets the AppMode string which must contain a file stem of a "....Settings.xml" file.
        /// This will be called and shown to the user.
        /// If several settings files are available then the AppMode must be a semicolon separated list of the file stems.
        /// </summary>
        [XmlElement("AppMode", IsNullable = true)]
        public string? AppMode { get; set; }

        /// <summary>
        /// Gets or sets the different file filters which get applied to CustomSoftware folder.
        /// </summary>
        [XmlArray("FileFilters")]
        [XmlArrayItem("Filter", Type = typeof(Filter))]
        public List<Filter>? FileFilters { get; set; }

        /// <summary>
        /// Gets or sets the different file filters for launching the CustomSoftware.
        /// </summary>
        [XmlArray("OpenFilters")]
        [XmlArrayItem("Filter", Type = typeof(Filter))]
        public List<Filter>? OpenFilters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the software is hidden from the department settings.
        /// </summary>
        [XmlElement("IsHidden", IsNullable = true)]
        public bool? IsHidden { get; set; }
    }
}
