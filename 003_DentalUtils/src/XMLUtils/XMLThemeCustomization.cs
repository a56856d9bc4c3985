using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.XMLUtils
{
    /// <summary>
    /// The theme customization file: accent colours by name, e.g. "CAD:AppAccentColor" for one app
    /// mode or "*:AppAccentColor" for every mode.
    /// </summary>
    [XmlRoot("ThemeCustomization")]
    public class XMLThemeCustomization
    {
        [XmlArray("AccentColorCustomizations")]
        [XmlArrayItem("AccentColorCustomization", Type = typeof(XMLAccentColorCustomization))]
        public List<XMLAccentColorCustomization> ListOfAccentColorCustomizations { get; set; }
    }

    public class XMLAccentColorCustomization
    {
        private string _name;

        [XmlAttribute("Name")]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                AllXMLEntities<XMLAccentColorCustomization>.Instance.Access(this, c => c._name);
            }
        }

        /// <summary>The colour as "#RRGGBB" or "#AARRGGBB".</summary>
        [XmlAttribute("Color")]
        public string ColorValue { get; set; }

        [XmlIgnore]
        public Windows.UI.Color? Color => ColorValue.ToColor();
    }
}
