/*
 * Library whose XML holds a PartTypeList element of PartType entries, on top of the shared library
 * fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.Library.PartType;

[XmlRoot("Library")]
public class PartTypeLibrary : LibraryBase
{
	[XmlArray(ElementName = "PartTypeList")]
	[XmlArrayItem(ElementName = "PartType", Type = typeof(PartType))]
	public List<PartType> PartTypes { get; set; }
}
