/*
 * XML shape of one work-type configuration entry: the element text is the file name, an optional
 * Application child carries a version range, and Conditions is kept as raw XML.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library.WorkTypes;

public class WorkTypeConfiguration
{
	[XmlAnyElement("Conditions")]
	public System.Xml.XmlNode Conditions { get; set; }

	[XmlElement("Application")]
	public WorkTypeApplication Application { get; set; }

	[XmlText]
	public string FileName { get; set; }
}

public class WorkTypeApplication
{
	[XmlAttribute("MinVersion")]
	public string MinVersion { get; set; }

	[XmlAttribute("MaxVersion")]
	public string MaxVersion { get; set; }

	[XmlAttribute("IsUWP")]
	public bool IsUWP { get; set; }

	[XmlText]
	public string Application { get; set; }
}
