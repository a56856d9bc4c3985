/*
 * Maps a geometry, stored in the XML attribute "Name", to a material name.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library.GeometryMaterialMappings;

public class GeometryMapping
{
    [XmlAttribute("Name")]
    public string Geometry { get; set; }

    [XmlAttribute("Material")]
    public string Material { get; set; }
}
