/*
 * XML shape of a license server response: a signature and any number of Contact entries, each with
 * username, feature and a numeric date.
 */
using System.Xml.Serialization;

namespace Dental.Utils.License;

[XmlRoot("Root")]
public class LicenseServerXml
{
	[XmlElement("Signature")]
	public string Signature;

	[XmlElement("Contact")]
	public List<Contact> Contacts = new ();
}

public class Contact
{
	[XmlElement("Username")]
	public string Username;

	[XmlElement("Feature")]
	public string Feature;

	[XmlElement("Date")]
	public long Date;
}
