/*
 * XML root "Library" holding a GeometryMaterialMappings list of Geometry elements, each read as a
 * GeometryMapping.
 */
using System.Xml.Serialization;

namespace Dental.Utils.Library.GeometryMaterialMappings;

[XmlRoot("Library")]
public class GeometryMaterialMappingLibrary : LibraryBase
{
    [XmlArray(ElementName = "GeometryMaterialMappings")]
    [XmlArrayItem(ElementName = "Geometry", Type = typeof(GeometryMapping))]
    public List<GeometryMapping> GeometryMappings { get; set; }
}
