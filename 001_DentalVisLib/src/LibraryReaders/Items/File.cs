using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>Data of a specific file that is part of the library</para>
    /// </summary>
    public class File
    {
        [XmlElement("Jaw")]
        public string Jaw { get; set; }

        /// <summary>
        /// Deserialization fails if the element text is not an EFileTyp member name.
        /// </summary>
        [XmlElement("Type")]
        public EFileTyp Type { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }
    }
}
