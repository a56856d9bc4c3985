using System.Xml.Serialization;

namespace Dental.Utils.Library.ColorScheme
{
    /// <summary>
    /// This library has no Load override, so no files are read after deserialisation.
    /// </summary>
    [XmlRoot("Library")]
    public class ColorSchemeLibrary : LibraryBase
    {
        /// <summary>
        /// Get or set the known list of Colorschemes.
        /// </summary>
        [XmlArray(ElementName = "ColorSchemes")]
        [XmlArrayItem(ElementName = "ColorScheme", Type = typeof(ColorScheme))]
        public List<ColorScheme>? ColorSchemes { get; set; }
    }

    /// <summary>
    /// Nothing here enforces that only one scheme is marked default.
    /// </summary>
    public class ColorScheme
    {
        /// <summary>
        /// Determines whether the ColorScheme should be used by default.
        /// </summary>
        [XmlAttribute("default")] 
        public bool IsDefault { get; set; }

        /// <summary>
        /// The User-Visible name of the ColorScheme and also used as identifier inside the DstConfig.xml.
        /// </summary>
        [XmlElement(ElementName = "DisplayInformation")]
        public string? DisplayInformation { get; set; }

        /// <summary>
        /// The ShortName of the ColorScheme, used for saving, creating XML, etc.
        /// </summary>
        [XmlElement(ElementName = "ShortName")] 
        public string? ShortName { get; set; }
        
        /// <summary>
        /// Array containing the baseColors values a Colorscheme is build of.
        /// </summary>
        [XmlArray(ElementName = "Colors")]
        [XmlArrayItem(ElementName = "Color", Type = typeof(Color))]
        public List<Color>? Colors { get; set; }
    }
}
