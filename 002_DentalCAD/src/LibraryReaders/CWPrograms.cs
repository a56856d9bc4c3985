/*
 * Maps a CuringWashingLibraryEntry XML root onto CWProgram items, each CuringWashingProgram
 * element becoming one list entry for XmlSerializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Dental.CAD.LibraryReaders.Items;
using Dental.Utils;
using Dental.VisLib.LibraryReaders;

namespace Dental.CAD.LibraryReaders
{
    [XmlRoot("CuringWashingLibraryEntry")]
    public class CWPrograms : LibraryItems<CWProgram>
    {
        [XmlElement("CuringWashingProgram")]
        public override List<CWProgram> AllItems { get; set; } = new List<CWProgram>();
    }
}
