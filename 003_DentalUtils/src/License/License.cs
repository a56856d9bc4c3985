/*
 * XML shape of a stored license: the key, the date it was validated and a signature.
 */
using System.Xml.Serialization;

namespace Dental.Utils.License;

[XmlRoot("License")]
public class License
{
	[XmlElement("Key")]
	public string Key;

	[XmlElement("ValidatedDate")]
	public DateTime ValidatedDate;

	[XmlElement("Signature")]
	public string Signature;
}
