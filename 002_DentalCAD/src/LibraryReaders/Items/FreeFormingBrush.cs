/*
 * XML mapping for a single free-forming brush, read under a FreeFormingBrush root element: its
 * asymmetric axis, display text, a file name and a Profile of float values.
 */
using Dental.Utils.LibraryReaders;
using System;
using System.Xml.Serialization;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD.LibraryReaders.Items
{
    [XmlRoot("FreeFormingBrush")]
    public class FreeFormingBrush : Library
    {
        [XmlElement("AxisAsymmetric")]
        public AxisAsymmetric AxisAsymmetric { get; set; }
        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }
        [XmlElement("Filename")]
        public string Filename { get; set; }
        [XmlElement("Profile")]
        public Profile Profile { get; set; }

        public override void AddLibraryEntries(Library entriesToAdd)
        {
            throw new NotImplementedException();
        }
    }
}
