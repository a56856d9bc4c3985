/*
 * Holds an opacity read from XML, given either directly as Value or through Name. The names
 * full/one and none/zero set 1 and 0 in any letter case. Any other name goes through Access, and
 * the opacity takes the Value of the entry it returns. Whichever setter runs last wins.
 */
using System.Xml.Serialization;

namespace Dental.VisLibPP.XMLUtils
{
    public class XMLOpacity
    {
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                switch (_name.ToLowerInvariant())
                {
                    case "full":
                    case "one":
                        _opacity = 1.0f;
                        return;

                    case "none":
                    case "zero":
                        _opacity = 0.0f;
                        return;
                }
                var baseOpacity = Utils.XMLUtils.AllXMLEntities<XMLOpacity>.Instance.Access(this, opacity => opacity._name);
                if (baseOpacity != null)
                {
                    Value = baseOpacity.Value;
                }
            }
        }

        [XmlAttribute("Value")]
        public float Value { get { return _opacity; } set { _opacity = value; } }

        [XmlIgnore]
        private string _name;

        [XmlIgnore]
        private float _opacity;
    }
}
