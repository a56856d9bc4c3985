using Dental.Utils;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLibPP.Core;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.XMLUtils
{
    /// <summary>
    /// One possible result for a VM slot, written as a separator-joined list of dental object
    /// names.
    /// </summary>
    [XmlRootAttribute(ElementName = "Match")]
    public class XMLMatch
    {
        [XmlIgnore]
        private eDentalObject[] _parsedResult = null;

        [XmlIgnore]
        private string _result;

        /// <summary>
        /// Holds the IDs for the input slots needed by the tool.
        /// </summary>
        [XmlArray("InputSlots")]
        [XmlArrayItem(ElementName = "InputSlot")]
        public InputSlot[] InputSlots
        { get; set; }

        /// <summary>
        /// Holds a string to be sent to parser (to understand expression like and)
        /// </summary>
        [XmlAttribute("Result")]
        public string Result
        {
            get => _result;
            // Setting Result clears the cache and parses again at once, so an unknown name is
            // converted while deserializing.
            set
            {
                _result = value;

                _parsedResult = null;

                // Always reparse 
                ParsedResults();
            }
        }

        /// <summary>
        /// Splits on the Term separation tokens and drops empty pieces; an unknown name becomes the
        /// default enum value. A null Result gives an empty array, which is cached as well.
        /// </summary>
        public eDentalObject[] ParsedResults()
        {
            // The cache is only cleared by the Result setter.
            if (null != _parsedResult) { return _parsedResult; }

            var outputID = _result?.Split(Match<Term>.SeparationTokens, StringSplitOptions.RemoveEmptyEntries);

            _parsedResult = outputID?.Select(p => p.AsEnum<eDentalObject>().GetValueOrDefault()).ToArray() ?? Array.Empty<eDentalObject>();

            return _parsedResult;
        }
    }
}
