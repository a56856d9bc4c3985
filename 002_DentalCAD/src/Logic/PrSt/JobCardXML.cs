/*
 * Describes a job card for XmlSerializer: a JobCard root with a Version attribute defaulting to
 * "1.0" and a Platforms list. Each Platform carries name, material, manufacturer and size
 * attributes plus a Rings list of Ring elements made of id and color.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.CAD.Logic.PrSt;

public class PlungerXML
{
    [XmlAttribute(AttributeName = "id")] public string ID { get; set; }

    [XmlAttribute(AttributeName = "color")]
    public string Color { get; set; }
}

public class PlatformXML
{
    [XmlAttribute(AttributeName = "name")] public string Name { get; set; }

    [XmlAttribute(AttributeName = "material")]
    public string Material { get; set; }

    [XmlAttribute(AttributeName = "manufacturer")]
    public string Manufacturer { get; set; }

    [XmlAttribute(AttributeName = "size")] public string Size { get; set; }

    [XmlArray("Rings")]
    [XmlArrayItem(ElementName = "Ring", Type = typeof(PlungerXML))]
    public List<PlungerXML> Plungers
    {
        get => _plungers;
        // The setter copies into the existing readonly list instead of replacing it, so the getter
        // always returns the same instance. Assigning null leaves the list empty.
        set
        {
            _plungers.Clear();
            if (value == null) return;
            _plungers.AddRange(value);
        }
    }


    [XmlIgnore] private readonly List<PlungerXML> _plungers = new();
}

[XmlRoot("JobCard")]
public class JobCardXML
{
    [XmlAttribute(AttributeName = "Version")]
    public string Version { get; set; } = "1.0";

    [XmlArray(ElementName = "Platforms")]
    [XmlArrayItem(ElementName = "Platform", Type = typeof(PlatformXML))]
    public List<PlatformXML> Platforms
    {
        get => _platforms;
        // Same copy-in rule as Plungers: cleared first, left empty on null.
        set
        {
            _platforms.Clear();
            if (value == null) return;
            _platforms.AddRange(value);
        }
    }

    [XmlIgnore] private readonly List<PlatformXML> _platforms = new();
}
