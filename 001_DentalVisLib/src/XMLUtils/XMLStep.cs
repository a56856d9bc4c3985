using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    /// <summary>
    /// A step lists the tools it offers, in document order. Conditions is kept as raw XML.
    /// </summary>
    [XmlRootAttribute(ElementName = "Step")]
    public class XMLStep
    {
        [XmlElementAttribute(ElementName = "DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElementAttribute(ElementName = "HelpID")]
        public string HelpID { get; set; }

        [XmlElementAttribute(ElementName = "Tool")]
        public List<XMLTool> Tools { get; set; }

        [XmlAnyElementAttribute(Name = "Conditions")]
        public XElement Conditions { get; set; }
        /// <summary>
        /// This property shows, whether the current step in the module takes a snapshot of the
        /// history graph to make it possible to undo coming back from a later step
        /// to the current step
        /// </summary>
        [XmlElement(ElementName = "TakeHistorySnapShot", IsNullable = false)]
        public bool TakeHistorySnapShot { get; set; }
    }
}
