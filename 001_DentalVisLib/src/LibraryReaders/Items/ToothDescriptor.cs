/*
 * Adds a tooth name and a file path to the matrix data inherited from XMLMatrix.
 */
using Dental.Utils.XMLUtils;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    [XmlRoot("ToothDescriptor")]
    public class ToothDescriptor : XMLMatrix
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("FilePath")]
        public string FilePath { get; set; }
    }

}
