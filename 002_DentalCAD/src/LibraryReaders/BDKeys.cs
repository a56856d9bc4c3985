/*
 * Maps a KeyLibraryEntry XML root onto BDKey items, one per Key element, through XmlSerializer
 * attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Dental.Utils;
using Dental.VisLib.LibraryReaders;

namespace Dental.CAD.LibraryReaders
{
    [XmlRoot("KeyLibraryEntry")]
    public class BDKeys : LibraryItems<BDKey>
    {
        [XmlElement("Key")]
        public override List<BDKey> AllItems { get; set; } = new List<BDKey>();
    }
}
