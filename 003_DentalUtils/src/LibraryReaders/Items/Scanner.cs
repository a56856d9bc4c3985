/*
 * Scanner application config that adds a file association flag and a multi-die template element to
 * the Appconfig fields.
 */
using System.Xml.Serialization;

namespace Dental.Utils.LibraryReaders.Items
{
    public class Scanner : Appconfig
    {
        [XmlElement(ElementName = "HasFileAssoc")]
        public bool HasFileAssoc { get; set; }

        [XmlElement(ElementName = "MultiDieTemplate")]
        public string MultiDieTemplate { get; set; }

        public override void AddLibraryEntries(Library entriesToAdd)
        {
            throw new NotImplementedException();
        }
    }
}
