using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ModelCreatorLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class ModelCreatorLibrary : LibraryBase
    {
        /// <summary>
        /// Gets or sets the list of known Model Creator software instances.
        /// </summary>
        [XmlElement("ModelCreator")]
        public List<ModelCreator>? ModelCreatorList { get; set; }

        /// <inheritdoc />
        public override async Task Load()
        {
            // ModelCreatorList must not be null here. A template that cannot be found leaves
            // TemplateContent empty.
            foreach (ModelCreator mc in ModelCreatorList!)
            {
                if (mc.HasTemplate)
                {
                    var file = await PathFolder.GetFileAsync(mc.TemplateFile);
                    if (file != null) mc.TemplateContent = await DataStorage.ReadTextFileAsync(file);
                }
            }
        }
    }
}
