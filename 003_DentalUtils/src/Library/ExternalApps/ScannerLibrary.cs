/*
 * Reads the text of each scanner's template and multi-die template files from PathFolder into the
 * scanner objects after the library is deserialized. If a file is not found, the content property
 * keeps its previous value.
 */
using System.Xml.Serialization;
using Dental.Utils.Core.IO;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the ScannerLibrary.xml.
    /// </summary>
    [XmlRoot("Library")]
    public class ScannerLibrary : LibraryBase
    {
        /// <summary>
        /// Gets or sets the list of known Scanner software instances.
        /// </summary>
        [XmlElement("Scanner")]
        public List<Scanner>? ScannerList { get; set; }

        /// <inheritdoc />
        public override async Task Load()
        {
            foreach (Scanner scanner in ScannerList!)
            {
                if (scanner.HasTemplate)
                {
                    var file = await PathFolder.GetFileAsync(scanner.TemplateFile);
                    if (file != null) scanner.TemplateContent = await DataStorage.ReadTextFileAsync(file);
                }

                // Checked independently of the main template, so a scanner can have either file,
                // both or none.
                if (scanner.HasMultiDieTemplate)
                {
                    var file = await PathFolder.GetFileAsync(scanner.MultiDieTemplate);
                    if (file != null) scanner.MultiDieTemplateContent = await DataStorage.ReadTextFileAsync(file);
                }
            }
        }
    }
}
