/*
 * XML indication entry with a result name, a types rule, an optional file-name pattern and three
 * nullable flags. TypesRuleCast and FileNameRuleCast compile Rule and FileName into
 * case-insensitive regular expressions the first time they are read and then cache them.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    public class XMLIndication
    {
        // Used only for the cast
        private Regex _fileNameRule = null;
        private Regex _typesRule = null;

        public XMLIndication()
        {
            Indication = string.Empty;
            // FileName is not set here, so it stays null and FileNameRuleCast returns null unless
            // the XML supplies a value.
            Rule = string.Empty;
        }

        [XmlElement("Result")]
        public string Indication { get; set; }

        [XmlElement("Rule")]
        public string Rule { get; set; }
        [XmlElement("FileName")]
        public string FileName { get; set; }
        /// <summary>
        /// Stays null when the element is absent, which keeps "not given" distinct from false.
        /// </summary>
        [XmlElement("IsMultiTeeth", IsNullable = true)]
        public bool? IsMultiTeeth { get; set; }
        [XmlElement("IsSolid", IsNullable = true)]
        public bool? IsSolid { get; set; }

        [XmlElement("IsFullJaw", IsNullable = true)]
        public bool? IsFullJaw { get; set; }

        public Regex TypesRuleCast
        {
            get
            {
                // A null or empty Rule returns null instead of compiling an empty pattern, which
                // would match any input.
                if (string.IsNullOrEmpty(this.Rule)) { return null; }
                else
                {
                    if (_typesRule is not null) { return _typesRule; }

                    // Built once; later reads return this cached instance and do not compile the
                    // pattern again.
                    _typesRule = new Regex(Rule, RegexOptions.IgnoreCase);

                    return _typesRule;
                }
            }
        }

        public Regex FileNameRuleCast
        {
            get
            {
                // Same lazy, cached compilation as TypesRuleCast, applied to the FileName pattern.
                if (string.IsNullOrEmpty(this.FileName)) { return null; }

                if (_fileNameRule is not null) { return _fileNameRule; }

                _fileNameRule = new Regex(FileName, RegexOptions.IgnoreCase);

                return _fileNameRule;
            }
        }
    }
}
