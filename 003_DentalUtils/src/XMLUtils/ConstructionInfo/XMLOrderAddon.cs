/*
 * Describes one order add-on: colour, geometry info, the tooth numbers it covers as int items,
 * part type and material. Part type and material start as empty strings rather than null, so they
 * serialize as empty elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

[XmlRoot("OrderAddon")]
public class XMLOrderAddon
{
	#region public properties

	[XmlElement("MaterialColor")]
	public string MaterialColor { get; set; }

	[XmlElement("GeometryInfo")]
	public string GeometryInfo { get; set; }

	[XmlArray(ElementName = "ToothNumbers")]
	[XmlArrayItem(ElementName = "int", Type = typeof(int))]
	public List<int> ToothNumbers { get; set; }

	[XmlElement("PartType")]
	public string PartType { get; set; } = "";

	[XmlElement("Material")]
	public string Material { get; set; } = "";
	#endregion
}
