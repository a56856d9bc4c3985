/*
 * Serializes one jaw as an element with a type attribute and any number of repeated margin
 * elements, with no wrapper element around them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

public class XMLJaw
{
    #region public properties

    [XmlAttribute("type")]
    public string Type { get; set; }

    [XmlElement("margin")]
    public List<XMLMargin> Margin { get; set; }

    #endregion
}
