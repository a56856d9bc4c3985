using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CAMLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class CAMLibrary : LibraryBase
    {
        /// <summary>
        /// Gets or sets the list of known CAM software instances.
        /// </summary>
        [XmlElement("CAM")]
        public List<CAM>? CAMList { get; set; }

        /// <summary>
        /// With onlyVisible false every CAM is returned. With it true, only entries whose Hidden is
        /// not true are returned, so a missing Hidden counts as visible.
        /// </summary>
        public IEnumerable<CAM> Cams(bool onlyVisible = true) => CAMList!.Where(c => !onlyVisible || c.Hidden != true);

        /// <inheritdoc />
        public override async Task Load()
        {
            // CAMList must not be null here. Each template file is looked up in PathFolder, and a
            // missing file leaves TemplateContent as it was.
            foreach (var cam in CAMList!)
            {
                if (cam.HasTemplate)
                {
                    var file = await PathFolder.GetFileAsync(cam.TemplateFile);
                    if (file != null) cam.TemplateContent = await DataStorage.ReadTextFileAsync(file);
                }
            }
        }
    }
}
