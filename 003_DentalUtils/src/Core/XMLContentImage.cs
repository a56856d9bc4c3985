/*
 * Holds the XML form of a content image without the picture: a list of dental object strings
 * written as DentalObjects/DentalObject elements, plus a ResourceName element.
 */
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using System.Xml.Serialization;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Text;

namespace Dental.Utils.Core
{
    /// <summary>
    /// Darstellung einer ContentImage als XML - OHNE Bild
    /// </summary>
    public class XMLContentImage
    {
        [XmlArray("DentalObjects")]
        [XmlArrayItem(ElementName = "DentalObject")]
        public List<string> XMLDentalObjects { get; set; }

        [XmlElement("ResourceName")]
        public string XMLResourceName { get; set; }
    }
}
