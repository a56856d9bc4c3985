/*
 * Defines the object model that XmlSerializer maps to and from a part description rooted at a Part
 * element. That model holds a creator block, repeated restoration elements, a wrapped list of
 * teeth, part data and named user properties. Constructors fill in lists and defaults because
 * XmlSerializer calls the parameterless constructor before reading, so values missing from the
 * file keep those defaults. Each point is one text node of three space-separated numbers, which
 * XMLPoint converts to and from X, Y and Z. Static string fields hold type values for restorations
 * and margins and are not serialized.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Windows.Foundation;
using Newtonsoft.Json;
using System.Xml;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Hyperdent XML
    /// </summary>
    [XmlRoot("Part")]
    public class HyperDentXmlInfo
    {
        /// <summary>
        /// Creates the lists and a creator so AddRestauration and callers can add to them at once;
        /// Partdata stays null and is left out of the output until set.
        /// </summary>
        public HyperDentXmlInfo()
        {
            Userproperties = new List<XMLProptery>();
            Restaurations = new List<XMLRestauration>();
            Teeth = new List<XMLHDTooth>();
            Creator = new XMLCreator();
        }

        #region public properties
        [XmlElement("creator")]
        public XMLCreator Creator { get; set; }
        /// <summary>
        /// XmlElement on a list writes each item as its own restauration element directly under the
        /// root with no wrapper, unlike Teeth, which sits inside a teeth element.
        /// </summary>
        [XmlElement("restauration")]
        public List<XMLRestauration> Restaurations { get; set; }
        [XmlArray("teeth")]
        [XmlArrayItem("tooth")]
        public List<XMLHDTooth> Teeth { get; set; }

        [XmlElement("partdata")]
        public XMLPartData Partdata { get; set; }
        [XmlArray("userproperties")]
        [XmlArrayItem("property")]
        public List<XMLProptery> Userproperties { get; set; }
        #endregion


        public void AddRestauration(XMLRestauration restauration)
        {
            Restaurations.Add(restauration);
        }
    }

    public class XMLCreator
    {
        public XMLCreator()
        {
            Setup();
        }

        private void Setup()
        {
            var vs = Windows.ApplicationModel.Package.Current.Id.Version;
            Version = $"{vs.Major}.{vs.Minor}.{vs.Build}.{vs.Revision}";
            System = ("ObsaZoPlus.DentalCAD");
        }

        [XmlElement("system")]
        public string System { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }
    }

    public class XMLPartData
    {
        [XmlElement("blanktype")]
        public XMLBlankType BlankType { get; set; }

        /// <summary>
        /// Written as an attribute on the partdata element, unlike the child elements around it.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("covertype")]
        public string CoverType { get; set; }

        [XmlElement("material")]
        public string BlankMaterial { get; set; }
    }

    /// <summary>
    /// Serializes as a property element whose name attribute is Name and whose text is Value.
    /// </summary>
    public class XMLProptery
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class XMLBlankType
    {
        /// <summary>
        /// Defaults fixedpos to true and map to a fixed value; a file that gives these attributes
        /// overrides them when read.
        /// </summary>
        public XMLBlankType()
        {
            Fixedpos = true;
            Map = "ObsaZoPlus.Brivaza";
        }

        [XmlText]
        public string blanktypeText { get; set; }

        [XmlAttribute("fixedpos")]
        public bool Fixedpos { get; set; }

        [XmlAttribute("map")]
        public string Map { get; set; } 
    }

    public class XMLRestauration
    {
        /// <summary>
        /// Lists are created here so margins and plane points can be added without null checks;
        /// Direction and SecundaryDirection stay null and are omitted unless set.
        /// </summary>
        public XMLRestauration(string type)
        {
            Plane = new XMLPlane();
            Margin = new List<XMLMargin>();
            Type = type;
        }

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs; it leaves Type as an empty string.
        /// </summary>
        public XMLRestauration():this(string.Empty)
        {
        }

        [XmlElement("direction")]
        public XMLPoint Direction { get; set; }

        [XmlElement("secondarydirection")]
        public XMLPoint SecundaryDirection { get; set; }

        [XmlElement("margin")]
        public List<XMLMargin> Margin { get; set; }

        [XmlElement("plane")]
        public XMLPlane Plane { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// Static, so never serialized; these are values for the Type attribute.
        /// </summary>
        public static string UPPERJAW = "upperdenture_single";
        public static string LOWERJAW = "lowerdenture_single";
    }

    public class XMLPlane
    {
        public XMLPlane(string type)
        {
            Type = type;
            Points = new List<XMLPoint>();
        }

        /// <summary>
        /// Defaults the plane's type attribute to center.
        /// </summary>
        public XMLPlane()
        : this("center")
        {
        }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlArray("points")]
        [XmlArrayItem("p", Type = typeof(XMLPoint))]
        public List<XMLPoint> Points { get; set; }
    }

    [XmlRoot("p")]
    public class XMLPoint
    {
        /// <summary>
        /// Last text assigned through XMLPointText; the getter ignores it and rebuilds the text
        /// from X, Y and Z.
        /// </summary>
        string _xmlPointText;
        public XMLPoint():this(0, 0, 0)
        {
        }

        /// <summary>
        /// Private instance fields, so the serializer skips them; they separate and format the
        /// three coordinates.
        /// </summary>
        string space = " ";
        string format = "{0:0.####}";

        public XMLPoint(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Text form of the point uses up to four decimals, invariant culture and single spaces:
        /// X=1.23456, Y=2, Z=-0.5 gives 1.2346 2 -0.5, so writing and reading back loses precision
        /// past four decimals. Reading splits on spaces, ignores repeated spaces, and takes the
        /// first three tokens. A token that AsFileFloat turns into null becomes 0, and fewer than
        /// three tokens throws IndexOutOfRangeException.
        /// </summary>
        [XmlText]
        public string XMLPointText
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, X)
                    + space + string.Format(System.Globalization.CultureInfo.InvariantCulture, format, Y)
                    + space + string.Format(System.Globalization.CultureInfo.InvariantCulture, format, Z);
            }
            set
            {
                _xmlPointText = value; 
                var splitted = _xmlPointText.Split(new string[] { space }, StringSplitOptions.RemoveEmptyEntries);
                X = Conversions.AsFileFloat(splitted[0]).GetValueOrDefault();
                Y = Conversions.AsFileFloat(splitted[1]).GetValueOrDefault();
                Z = Conversions.AsFileFloat(splitted[2]).GetValueOrDefault();
            }
        }

        /// <summary>
        /// Ignored by the serializer; the coordinates travel only through XMLPointText.
        /// </summary>
        [XmlIgnore]
        public float X { get; set; }

        [XmlIgnore]
        public float Y { get; set; }

        [XmlIgnore]
        public float Z { get; set; }
    }

    public class XMLMargin
    {
        public XMLMargin()
        : this(string.Empty)
        {
        }

        public XMLMargin(string type)
        {
            Type = type;
            Points = new List<XMLPoint>();
        }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlArray("points")]
        [XmlArrayItem("p", Type = typeof(XMLPoint))]
        public List<XMLPoint> Points { get; set; }

        [XmlElement("direction")]
        public XMLPoint Direction { get; set; }

        /// <summary>
        /// Passes each point to CombineUniformIntoArray as a three-element X, Y, Z array.
        /// </summary>
        public float[] PointsAsFloatArray()
        {
            return Points.CombineUniformIntoArray(p => new[] { p.X, p.Y, p.Z });
        }

        /// <summary>
        /// Type values for a margin; static, so not serialized.
        /// </summary>
        public static string ALVEOLARRIDGE = "alveolarridge";
        public static string BASEPLATE = "baseplate";
        public static string POCKETLINE = "pocket";
        public static string OCCLUSALCORRECTION = "occlusalcorrection";
    }

    /// <summary>
    /// Each tooth entry holds one optional margin element.
    /// </summary>
    public class XMLHDTooth
    {
        public XMLHDTooth()
        {
        }

        [XmlElement("margin")]
        public XMLMargin Margin { get; set; }
    }
}
