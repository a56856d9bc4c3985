/*
 * Maps a Combination XML element to a library entry that carries display, family and teeth-shape
 * text, plus a display string for each jaw.
 */
using Dental.Utils.LibraryReaders;
using System;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
	[XmlRoot("Combination")]
	public class TeethmasterCombination : Library
	{
        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElement("FamilyName")]
        public string FamilyName { get; set; }

        [XmlElement("TeethShape")]
        public string TeethShape { get; set; }

        [XmlElement("UpperJawDisplayInformation")]
        public string UpperJawDisplayInformation { get; set; }

        [XmlElement("LowerJawDisplayInformation")]
        public string LowerJawDisplayInformation { get; set; }

        /// <summary>
        /// Adding entries to a combination is not supported; this method always throws
        /// NotSupportedException.
        /// </summary>
        public override void AddLibraryEntries(Library entriesToAdd) => throw new NotSupportedException();
    }
}
