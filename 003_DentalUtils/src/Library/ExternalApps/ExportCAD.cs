using System;
using System.Numerics;
using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ExportCADLibrary.xml.
    /// </summary>
    public class ExportCAD : ExternalAppBaseInfo
    {
        /// <summary>
        /// Whether the CAM software supports an additional marker scan.
        /// Used to determine whether the MarkerScanCapture should be shown.
        /// </summary>
        [XmlElement(ElementName = "IntegrateMarker", IsNullable = true)]
        public bool? IntegrateMarker { get; set; }

        /// <summary>
        /// Generates vectors for each defined axis (here: x,y,z). The order of the vectors is the same as in the axis tags.
        /// </summary>
        [XmlArray("CoordinateSystem")]
        [XmlArrayItem("Axis", Type = typeof(Axis))]
        public List<Axis>? Axes { get; set; }
        
        /// <summary>
        /// Axes are matched by name without regard to case; the first match wins. A missing axis
        /// falls back to the unit vector, so no CoordinateSystem gives the identity axes (1,0,0),
        /// (0,1,0), (0,0,1).
        /// </summary>
        [XmlIgnore]
        public Vector3 XAxis => this.Axes?.FirstOrDefault(x => x.Name.Equals("x", StringComparison.OrdinalIgnoreCase))?.Value ?? new Vector3(1f, 0f, 0f);
        
        [XmlIgnore]
        public Vector3 YAxis => this.Axes?.FirstOrDefault(x => x.Name.Equals("y", StringComparison.OrdinalIgnoreCase))?.Value ?? new Vector3(0f, 1f, 0f);
        
        [XmlIgnore]
        public Vector3 ZAxis => this.Axes?.FirstOrDefault(x => x.Name.Equals("z", StringComparison.OrdinalIgnoreCase))?.Value ?? new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Gets or sets the different export options, i.e. which file the export can give into the CAM software.
        /// </summary>
        [XmlArray("ExportItems")]
        [XmlArrayItem("ExportItem", Type = typeof(ExportItem))]
        public List<ExportItem>? ExportItems { get; set; }
    }

    /// <summary>
    /// Represents an Export item.
    /// </summary>
    [XmlRoot("ExportItem")]
    public class ExportItem
    {
        /// <summary>
        /// Gets or sets the type of the export item, e.g. OKET or scans.
        /// </summary>
        [XmlAttribute("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the export item is optional, i.e. whether it can be deactivated in the department settings.
        /// </summary>
        [XmlAttribute("optional")]
        public bool Optional { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the export item is enabled by default.
        /// </summary>
        [XmlAttribute("default")]
        public bool Default { get; set; }
    }

    /// <summary>
    /// Represents an Axis item.
    /// </summary>
    [XmlRoot("Axis")]
    public class Axis
    {
        /// <summary>
        /// Vector3 is a struct, so X, Y and Z write into this field directly, and Value returns a
        /// copy of it.
        /// </summary>
        [XmlIgnore]
        private Vector3 _value;

        /// <summary>
        /// Gets or sets the axis name, e.g. x, y or z.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; } = default!;

        /// <summary>
        /// Gets or sets the x value of the axis.
        /// </summary>
        [XmlAttribute("x")]
        public float X
        {
            // An attribute left out of the XML keeps 0, so name="x" y="1" gives (0,1,0).
            get => _value.X;
            set => _value.X = value;
        }

        /// <summary>
        /// Gets or sets the y value of the axis.
        /// </summary>
        [XmlAttribute("y")]
        public float Y
        {
            get => _value.Y;
            set => _value.Y = value;
        }

        /// <summary>
        /// Gets or sets the z value of the axis.
        /// </summary>
        [XmlAttribute("z")]
        public float Z
        {
            get => _value.Z;
            set => _value.Z = value;
        }

        /// <summary>
        /// Gets the encapsulated vector of the x, y and z values.
        /// </summary>
        public Vector3 Value { get => _value; }
    }
}
