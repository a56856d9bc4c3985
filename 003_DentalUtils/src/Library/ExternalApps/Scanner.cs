using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ScannerLibrary.xml.
    /// </summary>
    public class Scanner : ExternalAppBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether the scanner has its own file association.
        /// </summary>
        [XmlElement(ElementName = "HasFileAssoc")]
        public bool HasFileAssoc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner has its own multi-die template.
        /// </summary>
        [XmlElement(ElementName = "MultiDieTemplate")]
        public string? MultiDieTemplate { get; set; }

        /// <summary>
        /// Gets a value indicating whether the scanner has its own multi-die template.
        /// </summary>
        public bool HasMultiDieTemplate { get => !String.IsNullOrEmpty(MultiDieTemplate); }

        /// <summary>
        /// Gets or sets the template content for the multi-die template.
        /// </summary>
        [XmlIgnore]
        public string? MultiDieTemplateContent { get; set; }
    }
}
