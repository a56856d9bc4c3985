using Dental.Utils.Core;
using Dental.VisLib.Core;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    /// <summary>
    /// Id defaults to the text "Null" when the XML has no Id element. Configurations and content
    /// images start as empty lists.
    /// </summary>
    [XmlRootAttribute(ElementName = "Tool")]
    public class XMLTool
    {
        public XMLTool()
        {
            Id = "Null";
            XMLConfigurations = new List<NumericParameter>();
            XMLContentImages = new List<XMLContentImage>();
        }

        [XmlElementAttribute(ElementName = "Id")]
        public string Id { get; set; }

        /// <summary>
        /// Missing means false, so the tool is required.
        /// </summary>
        [XmlElementAttribute(ElementName = "Optional", IsNullable = false)]
        public bool Optional { get; set; }

        /// <summary>
        /// Conditions is kept as raw XML and evaluated elsewhere.
        /// </summary>
        [XmlAnyElementAttribute(Name = "Conditions")]
        public XElement Conditions { get; set; }

        /// <summary>
        /// Holds the XML item to be parsed into "*Perfomers".
        /// Both of which are exposable to the UI to modify the properties of each tool
        /// </summary>
        [XmlArray("Configurations")]
        [XmlArrayItem(ElementName = "NumericParameter")]
        public List<NumericParameter> XMLConfigurations
        { get; set; }

        /// <summary>
        /// Holds the IDs for the input slots needed by the tool.
        /// </summary>
        [XmlArray("InputSlots")]
        [XmlArrayItem(ElementName = "InputSlot")]
        public List<InputSlot> InputSlots
        { get; set; }

        /// <summary>
        /// The tool objects used by this tool.
        /// </summary>
        [XmlArray("ToolObjects")]
        [XmlArrayItem(ElementName = "ToolObject")]
        public List<string> XMLToolObjects
        { get; set; }

        /// <summary>
        /// List of images\iconInfo and their appearance conditions to choose from
        /// for presentation in the UI 
        /// </summary>
        [XmlArrayAttribute("ContentImages")]
        [XmlArrayItemAttribute(ElementName = "ContentImage")]
        public List<XMLContentImage> XMLContentImages
        { get; set; }

        /// <summary>
        /// Missing means false, so the tool waits for the user.
        /// </summary>
        [XmlElement("AutoExec", IsNullable = false)]
        public bool AutoExec { get; set; }

        /// <summary>
        /// This property says what is the content of the slot. We look at this to update the history graph
        /// </summary>
        [XmlElement("Output", IsNullable = false)]
        public string Output { get; set; }
        /// <summary>
        /// hide objects of opposing dental objects
        /// </summary>
        [XmlElement(ElementName = "HideObjectsOnOrientation", IsNullable = true)]
        public bool? HideObjectsOnOrientation { get; set; }
    }
}
