/*
 * A part type read from the XML child elements DisplayInformation and ShortName, both plain
 * strings.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library.PartType;

public class PartType
{
    [XmlElement(ElementName = "DisplayInformation")]
    public string DisplayInformation { get; set; }

    [XmlElement(ElementName = "ShortName")]
    public string ShortName { get; set; }
}
