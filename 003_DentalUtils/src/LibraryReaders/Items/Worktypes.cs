/*
 * XML wrapper that collects each repeated Worktype element into Items.
 */
using System.Xml.Serialization;


namespace Dental.Utils.LibraryReaders.Items
{
    [XmlRoot("Worktypes")]
    public class Worktypes
    {
        [XmlElement("Worktype")]
        public List<string>? Items { get; set; }
    }
}
