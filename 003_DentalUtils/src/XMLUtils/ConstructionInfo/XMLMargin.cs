/*
 * Serializes a margin line as a Direction axis and a Points list of Vec3 entries, with a type
 * attribute. The parameterless constructor starts with an empty point list, which the other
 * constructor then fills.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils.ConstructionInfo;

public class XMLMargin
{
    #region constructors

    public XMLMargin()
    {
        Margin = [];
    }

    /// <summary>
    /// Uses the first three floats of the direction and of each point; each array needs at least
    /// three entries, and any extra ones are ignored.
    /// </summary>
    public XMLMargin(float[] d, IEnumerable<float[]> ps) : this()
    {
        Direction = new Axis(d[0], d[1], d[2]);
        Margin.AddRange(ps.Select(p => new XMLVector3(p[0], p[1], p[2])));
    }

    #endregion

    #region public properties

    [XmlElement(ElementName = nameof(Direction))]
    public Axis Direction { get; set; }

    [XmlArray("Points")]
    [XmlArrayItem(ElementName = "Vec3", Type = typeof(XMLVector3))]
    public List<XMLVector3> Margin { get; set; }

    [XmlAttribute("type")]
    public string Type { get; set; }

    #endregion
}
