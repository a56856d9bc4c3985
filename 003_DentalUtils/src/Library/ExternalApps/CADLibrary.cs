using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CADLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class CADLibrary : LibraryBase
    {
        /// <summary>
        /// Gets or sets the list of known CAD software instances.
        /// </summary>
        [XmlElement("CAD")]
        public List<CAD>? CADList { get; set; }

        /// <inheritdoc />
        public override async Task Load()
        {
            // CADList must not be null here; a file without CAD elements throws. Templates are
            // read one after another, relative to PathFolder, and a missing file leaves
            // TemplateContent empty.
            foreach (CAD cad in CADList!)
            {
                if (cad.HasTemplate)
                {
                    var file = await PathFolder.GetFileAsync(cad.TemplateFile);
                    if (file != null) cad.TemplateContent = await DataStorage.ReadTextFileAsync(file);
                }
            }
        }
    }
}
