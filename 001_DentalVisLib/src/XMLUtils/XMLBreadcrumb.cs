/*
 * XML breadcrumb holding display text, the steps read from repeated Step elements, and a
 * Conditions element kept as raw XML.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    [XmlRootAttribute(ElementName = "Breadcrumb")]
    public class XMLBreadcrumb
    {
        [XmlElementAttribute(ElementName = "DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElementAttribute(ElementName = "Step")]
        public List<XMLStep> Steps { get; set; }

        /// <summary>
        /// Kept as an XElement, so the conditions are stored but not deserialized.
        /// </summary>
        [XmlAnyElementAttribute(Name = "Conditions")]
        public XElement Conditions { get; set; }
    }
}
