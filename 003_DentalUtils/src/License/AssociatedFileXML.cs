/*
 * Maps an XML document rooted at a "Root" element onto public fields and properties for
 * XmlSerializer, and exposes the Password element as text decoded from Base64 into UTF-8.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.License {

	[System.Xml.Serialization.XmlRoot("Root")]
	public class AssociatedFileXml {
	
		[XmlElement("Version")]
		public string? Version { get; set; }

		[XmlElement("Origin")]
		public string? Origin;

		[XmlElement("Key")]
		public string? Key { get; set; }

		[XmlElement("ValidatedDate")]
		public long ValidatedDate;

		[XmlElement("Username")]
		public string? Username;

		[XmlElement("Password")]
		public string? Password;
		/// <summary>
		/// Decodes again on each read; Convert.FromBase64String throws if Password is null or is
		/// not valid Base64.
		/// </summary>
		public string? PasswordDecoded {
			get {
				byte[] arr = Convert.FromBase64String(Password!);
				string decoded = Encoding.UTF8.GetString(arr);
				return decoded;
			}
		}

		[XmlElement("SignatureAlgorithm")]
		public string? SignatureAlgorithm;

		[XmlElement("Signature")]
		public string? Signature;
	}

}
