using System;
using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents generic information about an external application (CAD, CAM, etc.).
    /// </summary>
    public class ExternalAppBaseInfo
    {
        /// <summary>
        /// Gets or sets the id of the external application.
        /// </summary>
        [XmlElement("Id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the display information of the external application. Might be a key if it is read from a resource.
        /// </summary>
        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }

        /// <summary>
        /// An empty element with xsi:nil reads as null.
        /// </summary>
        [XmlElement("PackageName", IsNullable = true)]
        public string? PackageName { get; set; }
    }

    /// <summary>
    /// Represents generic information about an external application (CAD, CAM, etc.).
    /// </summary>
    public class ExternalAppBase : ExternalAppBaseInfo
    {
        /// <summary>
        /// Gets or sets the display information of the external application module. It will be placed behind the actual display information.
        /// </summary>
        [XmlElement("ModuleDisplayInformation")]
        public string? ModuleDisplayInformation { get; set; }

        /// <summary>
        /// Gets or sets the file extension of the external application.
        /// </summary>
        [XmlElement("FileExtension")]
        public string? FileExtension { get; set; }

        /// <summary>
        /// Starts empty, so HasTemplate is false until a TemplateFile element is read.
        /// </summary>
        private string _templateFile = string.Empty;

        /// <summary>
        /// Gets or sets the path to the template file of the external application.
        /// </summary>
        [XmlElement("TemplateFile")]
        public string? TemplateFile { get => _templateFile; set => _templateFile = value!; }

        /// <summary>
        /// An empty element with xsi:nil reads as null, which is distinct from false.
        /// </summary>
        [XmlElement("OldLaunchProcess", IsNullable = true)]
        public bool? OldLaunchProcess { get; set; }

        /// <summary>
        /// Gets a value indicating whether the external application is based on a template.
        /// </summary>
        public bool HasTemplate { get => !String.IsNullOrEmpty(TemplateFile);  }

        /// <summary>
        /// ModuleDisplayInformation is a resource key that is looked up and appended. For example,
        /// "Design" with a module key that resolves to "Bridge" gives "Design - Bridge".
        /// DisplayInformation itself is returned as is.
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get 
            {
                if (!String.IsNullOrWhiteSpace(ModuleDisplayInformation))
                {
                    // A blank module key leaves the bare DisplayInformation.
                    return $"{DisplayInformation} - {Resources.GetString(ModuleDisplayInformation)}";
                }
                return DisplayInformation;
            }
        }
        

        /// <summary>
        /// Gets or sets the template content for the external application.
        /// </summary>
        public string TemplateContent { get; set; } = string.Empty;
    }
}
