using System.Xml.Serialization;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ExportCADLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class ExportCADLibrary : LibraryBase
    {
        /// <summary>Gets or sets the list of known ExportCAD software instances.</summary>
        [XmlElement("ExportCAD")]
        public List<ExportCAD>? ExportCADList { get; set; }
    }
}
