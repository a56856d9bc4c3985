/*
 * Reads an XML document rooted at TeethmasterLibraryEntry as a list of CustomTray items.
 */
using Dental.VisLib.LibraryReaders.Items;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders;

[XmlRoot("TeethmasterLibraryEntry")]
public class CustomTrays : BaseItems<CustomTray>
{
}
