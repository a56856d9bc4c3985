/*
 * XML-mapped library item naming an upper and a lower jaw file, each with its jaw information,
 * plus an asymmetric axis. Its GlobalID is the display name, so entries with equal names share one
 * ID.
 */
using Dental.VisLib.LibraryReaders.Items;
using System.Xml.Serialization;

namespace Dental.CAD.LibraryReaders
{
    public class BDKey : LibraryItem
    {
        public override string GlobalID => DisplayName;

        [XmlElement("AxisAsymmetric")]
        public AxisAsymmetric AxisAsymmetric { get; set; }

        [XmlElement("UpperJawFilename")]
        public string UpperJawFilename { get; set; }

        [XmlElement("LowerJawFilename")]
        public string LowerJawFilename { get; set; }
    
        [XmlElement("InformationUpperJaw")]
        public InformationJaw InformationUpperJaw { get; set; }
        
        [XmlElement("InformationLowerJaw")]
        public InformationJaw InformationLowerJaw { get; set; }

    }
}
