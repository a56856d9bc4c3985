/*
 * XML description of a module, holding its breadcrumbs, display text, a version number and three
 * flags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    [XmlRootAttribute(ElementName = "Module")]
    public class XMLModule
    {
        /// <summary>
        /// Starts at 0 and is never set back to null by the setter.
        /// </summary>
        private int? _version = 0;

        public XMLModule()
        {
            // An empty list is created here, so a module with no Breadcrumb elements still has a
            // non-null list.
            Breadcrumbs = new List<XMLBreadcrumb>();
            Version = 0;
        }

        [XmlElementAttribute(ElementName = "Breadcrumb")]
        public List<XMLBreadcrumb> Breadcrumbs { get; set; }

        [XmlElementAttribute(ElementName = "DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElementAttribute(ElementName = "Version", IsNullable = true)]
        public int? Version { get => _version;
            set
            {
                // A null value is ignored, so a nil or absent Version keeps the previous value,
                // which starts at 0.
                if (!value.HasValue) { return; }

                _version = value;
            }
        }

        [XmlElementAttribute(ElementName = "Selectable")]
        public bool Selectable { get; set; }

        [XmlElementAttribute(ElementName = "Restartable", IsNullable = true)]
        public bool? Restartable { get; set; }

        [XmlElementAttribute(ElementName = "SilentHistory", IsNullable = true)]
        public bool? SilentHistory { get; set; }
    }
}
