/*
 * XML root for a free-forming brush library entry, holding display text and the list of brushes.
 * Because BrushList uses XmlElement, each brush appears as a repeated FreeFormingBrush element
 * directly under the root, without a wrapper.
 */
using Dental.Utils.LibraryReaders;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Dental.CAD.LibraryReaders.Items;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD.LibraryReaders
{
    [XmlRoot("FreeFormingBrushLibraryEntry")]
    public class FreeFormingBrushes : Library
    {
        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }
        [XmlElement("FreeFormingBrush")]
        public List<FreeFormingBrush> BrushList { get; set; }

        public FreeFormingBrushes()
        {
        }

        public override void AddLibraryEntries(Library entriesToAdd)
        {
            throw new NotImplementedException();
        }
    }
}
