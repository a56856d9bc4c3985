/*
 * Float list read from repeated v elements with no wrapper element.
 */
using System.Xml.Serialization;

namespace Dental.CAD.LibraryReaders.Items
{
    [XmlRoot("Profile")]
    public class Profile
    {
        [XmlElement("v")]
        public float[] Values { get; set; }
    }
}
